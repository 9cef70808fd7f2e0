/*
 * Exercises the phone-related menu items of the login and buddy pages end to end, and checks what
 * reached the device by reading a per-process log file. The log's path is passed on through an
 * environment variable that is set before any test of the class runs. Device reduces that log to
 * its SMS and CALL lines after a fixed 20-character time prefix. ClearDevice deletes the log so
 * each test sees only its own lines, and Notification and Answer fill in and confirm the soft-key
 * prompt the program opens. The Config and Exit tests touch settings and the main window that
 * other tests share, so they restore the settings or cancel the close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Tests.Support;
using static VelsaNix.Tests.Support.Jobs;
using VelsaNix.Utilities;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>
    /// The phone jobs (forgotten password, invite, activation, call a buddy) through the program's
    /// own pages down to the device stand-in, whose log tells what the device was asked; then
    /// About, Config and Exit.
    /// </summary>
    public class PhoneTests
    {
        #region Helpers
        /// <summary>The device log of this test process (the stand-in reads the variable at each call).</summary>
        private static readonly string m_Log = Path.Combine(Path.GetTempPath(), "velsanix-device-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".log");

        /// <summary>
        /// The static constructor runs before the first test of the class, so every device request
        /// made here goes to this process's file. The process id in the file name keeps test
        /// processes that run at the same time apart.
        /// </summary>
        static PhoneTests()
        {
            Environment.SetEnvironmentVariable("VELSANIX_DEVICE_LOG", m_Log);
        }

        /// <summary>The SMS and CALL lines of the device log, without their time.</summary>
        private static List<string> Device()
        {
            List<string> lines = new List<string>();
            // A missing file means nothing was sent and gives an empty list. Lines of 20
            // characters or fewer are skipped so Substring(20) cannot throw, and any other kind of
            // log line is dropped.
            if (File.Exists(m_Log))
                foreach (string line in File.ReadAllLines(m_Log))
                    if (line.Length > 20 && (line.Substring(20).StartsWith("SMS ") || line.Substring(20).StartsWith("CALL ")))
                        lines.Add(line.Substring(20));
            return lines;
        }

        private static void ClearDevice()
        {
            // File.Delete does nothing when the file is absent, so clearing an already empty log
            // is harmless.
            File.Delete(m_Log);
        }

        /// <summary>The open notification form that asks for the input named name.</summary>
        private static Form Notification(string input)
        {
            // LastOrDefault picks the most recently opened matching prompt, so an older one still
            // on screen does not shadow it. A null result makes Answer's NotNull fail.
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Name == "NotificationWithSoftKeys" && f.Visible
                && f.Controls.Find(input, true).Length > 0);
        }

        private static void Answer(string input, string value)
        {
            Form form = Notification(input);
            Assert.NotNull(form);
            // Fills the first control with that name, searched through nested children, then
            // clicks the left soft key to confirm the prompt.
            form.Controls.Find(input, true)[0].Text = value;
            ((Button)form.Controls.Find("btnLeftSoftKey", true)[0]).PerformClick();
        }

        private static MenuItem LoginMenu(string name)
        {
            return App.Field<MenuItem>(App.Page<VelsanixLoginPage>(), name);
        }
        #endregion

        #region Forgotten password, invite
        [Fact]
        public void ForgotPassword_SendsSmsWithTheId_EmptyAnswerSendsNothing()
        {
            App.Run(() =>
            {
                App.Reset();
                ClearDevice();
                // The ID box is filled first because the prompt is expected to open with that ID
                // already in it, which the next assertion checks.
                App.Field<Control>(App.Page<VelsanixLoginPage>(), "txtVelsanixID").Text = "alice";
                LoginMenu("mnuOptionsForgetPass").PerformClick();
                Form form = Notification("name");
                Assert.Equal("alice", form.Controls.Find("name", true)[0].Text);
                Answer("name", "alice");
                // Waiting for the success dialog orders the log read after the send has completed.
                Assert.True(App.WaitFor(() => App.Dialogs.Count > 0, 5000));
                Assert.Equal(new[] { "SMS via=cemapi to=8013 text=VELSANIX PASS alice" }, Device());
                Assert.Contains(Res("General_sSuccessSMS"), App.Dialogs[0]);

                // The link label opens the same prompt. An empty answer must log no second SMS, so
                // Single still finds only the first line.
                App.Click(App.Field<Control>(App.Page<VelsanixLoginPage>(), "llblForgotPass"));
                Answer("name", "");
                // Half a second of pumping gives a wrongly sent SMS time to appear in the log
                // before it is counted.
                App.Pump(500);
                Assert.Single(Device());
            });
        }

        [Fact]
        public void Invite_SendsSmsWithThePhoneNumber()
        {
            App.Run(() =>
            {
                App.Reset();
                ClearDevice();
                LoginMenu("mnuOptionsInvite").PerformClick();
                // The number typed into the prompt becomes the last word of the SMS text checked
                // below.
                Answer("phone", "5550199");
                Assert.True(App.WaitFor(() => App.Dialogs.Count > 0, 5000));
                Assert.Equal(new[] { "SMS via=cemapi to=8013 text=VELSANIX MOI 5550199" }, Device());
                Assert.Contains(Res("General_sSuccessSMS"), App.Dialogs[0]);
            });
        }

        /// <summary>
        /// Below OS major 5 the SMS goes through sms.dll, from 5 on through cemapi #48; both send
        /// the same number and text.
        /// </summary>
        [Fact]
        public void SmsPath_ChosenByOsVersion()
        {
            App.Run(() =>
            {
                App.Reset();
                ClearDevice();
                VelsanixUtil.SendSMS("5550123", "hello");
                Assert.True(App.WaitFor(() => App.Dialogs.Count > 0, 5000));
                // The expected route depends on the machine's major OS version: below 5 expects
                // sms, otherwise cemapi.
                string via = Environment.OSVersion.Version.Major < 5 ? "sms" : "cemapi";
                Assert.Equal("SMS via=" + via + " to=5550123 text=hello", Device().Single());

                // The private sms.dll sender is called directly by reflection. It logs via=sms on
                // any OS version and keeps the leading plus. Last is used because the first send's
                // line is still in the log.
                Assert.True((bool)App.Call(typeof(VelsanixUtil), "SendMessage_WM2k3", "+5550123", "hello"));
                Assert.Equal("SMS via=sms to=+5550123 text=hello", Device().Last());

                // Sends in quick succession each reach their own number with their own text.
                ClearDevice();
                // Five sends go to numbers ending in 0 to 4, each with text ending in the same
                // digit.
                for (int i = 0; i < 5; i++)
                    VelsanixUtil.SendSMS("555013" + i, "text " + i);
                Assert.True(App.WaitFor(() => Device().Count == 5, 5000));
                // The log is sorted because the sends may finish in any order. The expected lines
                // from Range(0, 5) are already sorted, since they differ only in those digits.
                Assert.Equal(Enumerable.Range(0, 5).Select(i => "SMS via=" + via + " to=555013" + i + " text=text " + i), Device().OrderBy(l => l));
            });
        }
        #endregion

        #region Activation, call
        [Fact]
        public void Activation_AskedOnceAfterLogIn_YesSendsTheSms()
        {
            Run(server =>
            {
                ClearDevice();
                // The device log is awaited rather than a dialog. If it times out, the recorded
                // dialogs become the failure message.
                Assert.True(App.Login("dave", "dave"));
                Assert.True(App.WaitFor(() => Device().Count > 0, 5000), string.Join("\n", App.Dialogs));
                Assert.Equal(new[] { "SMS via=cemapi to=8013 text=ACTIVE dave" }, Device());
                // Exactly one recorded dialog ends with the activation text, so the prompt was
                // shown once and not repeated.
                Assert.Equal(1, App.Dialogs.Count(d => d.EndsWith("|" + Res("VelsanixLoginPage_sActiveInfoText"))));

                // The same request again is not asked; another one is, and No sends nothing.
                int dialogs = App.Dialogs.Count;
                // Feeding the same sender and text as at log in must add no dialog.
                App.Tabs.OnActiveInformation("8013", "ACTIVE dave");
                App.Pump(300);
                Assert.Equal(dialogs, App.Dialogs.Count);
                // The queued No answers the next dialog. A new text is asked about, which adds one
                // dialog, yet no second SMS appears.
                App.Answers.Enqueue(DialogResult.No);
                App.Tabs.OnActiveInformation("8013", "ACTIVE dave 2");
                App.Pump(500);
                Assert.Equal(dialogs + 1, App.Dialogs.Count);
                Assert.Single(Device());
            });
        }

        [Fact]
        public void Call_BuddyWithPhoneIsDialled_WithoutPhoneGivesItsMessage()
        {
            Run(server =>
            {
                ClearDevice();
                // Clearing the account's cache makes the log in load the buddy list from the
                // server, and the second half of the test relies on that.
                App.ClearCache("alice");
                Assert.True(App.Login("alice", "alice"));
                Assert.True(App.WaitFor(() => Select("bob"), 5000));
                // mnuCall belongs to the row control of the selected buddy and is read by
                // reflection. The logged CALL carries the buddy's number and prompt=0.
                App.Field<MenuItem>(App.Field<BuddyPlus>(BuddyList, "buddy"), "mnuCall").PerformClick();
                Assert.Equal(new[] { "CALL to=555-0102 prompt=0" }, Device());

                // Bob clears his phone number; alice's next full list has none for him.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // Waiting for the type 65 line in the server log makes sure the peer's message
                    // was handled before the peer is disposed.
                    bob.Send(65, 2, "");
                    Assert.True(server.WaitForLog("type=65", 5000));
                }
                // Logging out, clearing the cache and logging in again forces a fresh full list
                // that has no number for the buddy.
                App.Logout();
                App.ClearCache("alice");
                Assert.True(App.Login("alice", "alice"));
                Assert.True(App.WaitFor(() => Select("bob"), 5000));
                int dialogs = App.Dialogs.Count;
                App.Field<MenuItem>(App.Field<BuddyPlus>(BuddyList, "buddy"), "mnuCall").PerformClick();
                // This time no call is made. Instead a dialog with the phone-number text appears,
                // and Single confirms the log still holds only the first CALL.
                Assert.True(App.WaitFor(() => App.Dialogs.Count > dialogs, 3000));
                Assert.Contains(Res("VelsanixBuddyPage_sPhoneNumber"), App.Dialogs.Last());
                Assert.Single(Device());
            });
        }

        /// <summary>
        /// Read by reflection on each use, so it always reflects the buddy page's current list
        /// control.
        /// </summary>
        private static ListBoxPlus BuddyList
        {
            get { return App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies"); }
        }

        /// <summary>
        /// Returns false until a buddy row with that nick exists, which lets it serve as a WaitFor
        /// condition. Group rows fail the `is Buddy` test. On a match it also applies the selection
        /// and pumps messages, so the row control is bound to that buddy before its menu is used.
        /// </summary>
        private static bool Select(string nick)
        {
            ListBoxPlus list = BuddyList;
            for (int i = 0; i < list.Items.Count; i++)
                if (list.Items[i] is Buddy && ((Buddy)list.Items[i]).Nick == nick)
                {
                    list.SelectedIndex = i;
                    list.UpdateSelectedItem();
                    App.Pump();
                    return true;
                }
            return false;
        }
        #endregion

        #region About, config, exit
        [Fact]
        public void About_ShowsTheAboutText()
        {
            App.Run(() =>
            {
                App.Reset();
                LoginMenu("mnuOptionsAbout").PerformClick();
                // The about text goes to a notification object kept in a private static field. Its
                // Text and Visible are read by reflection because its type is not referenced here.
                object ntf = App.Field<object>(typeof(VelsanixUtil), "ntfNotify");
                Assert.Equal(Res("VelsanixLoginPage_sAboutText"), (string)ntf.GetType().GetProperty("Text").GetValue(ntf, null));
                Assert.True((bool)ntf.GetType().GetProperty("Visible").GetValue(ntf, null));
            });
        }

        /// <summary>Opens frmConfig with the menu item and answers it with the given choices.</summary>
        private static void Config(MenuItem item, int theme, int lang, bool vibrate, bool ok)
        {
            // The handler is installed before the click so it is in place when frmConfig opens. It
            // sets the three choices, then closes the form with OK or Cancel.
            App.OnDialog = form =>
            {
                App.Field<ComboBox>(form, "cmbTheme").SelectedIndex = theme;
                App.Field<ComboBox>(form, "cmbLang").SelectedIndex = lang;
                App.Field<CheckBox>(form, "chkNotifyVibrate").Checked = vibrate;
                App.Field<MenuItem>(form, ok ? "mnuOK" : "mnuCancel").PerformClick();
            };
            item.PerformClick();
        }

        [Fact]
        public void Config_OkStoresThemeLanguageNotifications_CancelKeepsThem_FromLoginAndBuddyPage()
        {
            // The current settings are saved before the test and written back in finally, because
            // changes made here outlast the test.
            int theme = VelsanixUtil.ColorThemeChoice, color = VelsanixUtil.ColorTheme;
            string lang = VelsanixUtil.CultureProfile;
            bool vibrate = VelsanixUtil.NotificationVibrate;
            try
            {
                Run(server =>
                {
                    // Theme 2 and language 1 give the orchid theme and en-AU, the unaccented
                    // language. That is why the login button text has no accents.
                    Config(LoginMenu("mnuOptionsConfig"), 2, 1, true, true);
                    Assert.Equal(ControlPlusData.ColorThemeOrchid, ControlPlusData.DrawColor);
                    Assert.Equal("en-AU", App.Page<VelsanixLoginPage>().Culture.Name);
                    Assert.Equal("Dang nhap", App.Field<Control>(App.Page<VelsanixLoginPage>(), "btnLogIn").Text);
                    Assert.True(VelsanixUtil.NotificationVibrate);

                    // Cancel with different choices must leave the theme, the language and the
                    // vibrate setting as they were.
                    Config(LoginMenu("mnuOptionsConfig"), 3, 2, false, false);
                    Assert.Equal(ControlPlusData.ColorThemeOrchid, ControlPlusData.DrawColor);
                    Assert.Equal("en-AU", VelsanixUtil.CultureProfile);
                    Assert.True(VelsanixUtil.NotificationVibrate);

                    // From the buddy page, which then draws in the new theme; the choice is kept in the registry.
                    App.ClearCache("alice");
                    Assert.True(App.Login("alice", "alice"));
                    // Its menu is enabled once the buddy list is in.
                    MenuItem menu = App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenu");
                    Assert.True(App.WaitFor(() => menu.Enabled, 5000));
                    // The menus of the buddy and group rows (the library's texts) follow each language.
                    ListBoxPlus list = App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies");
                    Func<string> rowMenus = () => App.Field<MenuItem>(App.Field<BuddyPlus>(list, "buddy"), "mnuCall").Text + "|" + App.Field<MenuItem>(App.Field<GroupPlus>(list, "group"), "mnuRename").Text;
                    // The row menus still show the unaccented en-AU texts chosen at the start of
                    // the test.
                    Assert.Equal("Goi dien|Doi ten nhom", rowMenus());
                    Config(App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenuConfig"), 2, 2, true, true);
                    // Language 2 gives the accented texts. Then theme 1 with language 0 gives
                    // light green and the English texts.
                    Assert.Equal("Gọi điện|Đổi tên nhóm", rowMenus());
                    Config(App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenuConfig"), 1, 0, false, true);
                    Assert.Equal("Call|Rename group", rowMenus());
                    Assert.Equal(ControlPlusData.ColorThemeLightGreen, ControlPlusData.DrawColor);
                    Assert.False(VelsanixUtil.NotificationVibrate);
                    VelsanixUtil.CloseRegistry();
                    // Read after CloseRegistry, the stored theme choice is 1 and the stored colour
                    // is the light-green ARGB value.
                    Assert.Equal(1, VelsanixUtil.ColorThemeChoice);
                    Assert.Equal(ControlPlusData.ColorThemeLightGreen.ToArgb(), VelsanixUtil.ColorTheme);
                    Control status = App.Field<Control>(VelsanixBuddyPage.GetInstance(), "lblBuddyStatus");
                    using (Bitmap shot = new Bitmap(status.Width, status.Height))
                    {
                        status.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                        // A pixel two rows down, in the middle of the status label, is painted in
                        // the new theme colour.
                        Assert.Equal(ControlPlusData.ColorThemeLightGreen.ToArgb(), shot.GetPixel(shot.Width / 2, 2).ToArgb());
                    }
                });
            }
            finally
            {
                // This runs even when Run fails, and DrawColor is rebuilt from the restored theme
                // so later tests draw in the original colour.
                VelsanixUtil.ColorThemeChoice = theme;
                VelsanixUtil.ColorTheme = color;
                VelsanixUtil.CultureProfile = lang;
                VelsanixUtil.NotificationVibrate = vibrate;
                ControlPlusData.DrawColor = Color.FromArgb(VelsanixUtil.ColorTheme);
            }
        }

        [Fact]
        public void Exit_ClosesTheMainWindow()
        {
            App.Run(() =>
            {
                App.Reset();
                bool closing = false;
                // The close is cancelled here: the one main window serves the other tests too.
                FormClosingEventHandler keep = delegate(object sender, FormClosingEventArgs e) { closing = true; e.Cancel = true; };
                App.Main.FormClosing += keep;
                try
                {
                    LoginMenu("mnuExit").PerformClick();
                }
                finally
                {
                    App.Main.FormClosing -= keep;
                }
                // A set flag proves the exit item reached FormClosing. The handler was removed in
                // finally, so later tests can close normally.
                Assert.True(closing);
            });
        }
        #endregion

    }
}
