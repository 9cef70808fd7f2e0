/*
 * Smoke-tests the user interface. One test logs in against a test server, opens every page and
 * form in turn inside the main window, and gathers any exception routed to
 * Application.ThreadException, asserting at the end that there were none. The other test checks
 * that every translated text keeps the placeholders and line breaks of its neutral text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using VelsaNix.Controls;
using VelsaNix.Tests.Support;
using VelsaNix.Utilities;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>
    /// Every form and page of the program is built from its own resources (layout and texts) and
    /// shown in the 240x294 main window without an exception.
    /// </summary>
    public class ScreensTests
    {
        [Fact]
        public void EveryFormAndPageIsCreatedAndShown()
        {
            App.Run(() =>
            {
                List<Exception> errors = new List<Exception>();
                // Exceptions thrown in UI handlers go to ThreadException instead of failing the
                // test directly. They are gathered here and asserted empty after the handler has
                // been removed.
                ThreadExceptionEventHandler onError = delegate(object sender, ThreadExceptionEventArgs e) { errors.Add(e.Exception); };
                Application.ThreadException += onError;
                try
                {
                    using (TestServer server = new TestServer())
                    {
                        // frmMain (after its splash) shows the login page.
                        App.Reset();
                        Assert.True(App.Main.Visible);
                        Assert.Same(App.Page<VelsanixLoginPage>(), App.Selected);
                        Assert.True(App.Selected.Visible);

                        // The pages reached after log-in use the buddy list the server sends.
                        Assert.True(App.Login("alice", "alice"));
                        // Each page is made through a factory, so its construction happens inside
                        // the loop. A single-instance page that the log in already opened is found
                        // by the Contains check and is not added twice.
                        Func<TabPage>[] pages =
                        {
                            () => VelsanixBuddyPage.GetInstance(),
                            () => YahooLoginPage.Instance,
                            () => YahooBuddyPage.Instance,
                            () => VelsanixChatPage.GetPage("bob"),
                            () => YahooChatPage.GetPage("yuki"),
                            () => VelsanixConfChatPage.GetPage("7"),
                            () => VelsanixConfInvitePage.Instance,
                            () => VelsanixSearchPage.Instance,
                            () => VelsanixDatingPage.Instance,
                            () => VelsanixEditProfilePage.Instance,
                            () => VelsanixIgnoreListPage.Instance,
                            () => new VelsanixBroadcastPage(),
                            () => VelsanixCaroPage.GetPage("3"),
                            () => VelsanixCaroRoomPage.GetInstance(),
                            () => VServicePage.Instance,
                            () => VelsanixCustomPage.GetPage(5),
                        };
                        List<TabPage> opened = new List<TabPage>();
                        foreach (Func<TabPage> make in pages)
                        {
                            TabPage page = make();
                            // Only pages added here are recorded, so closing them afterwards
                            // leaves the pages opened by the log in in place.
                            if (!App.Tabs.TabPages.Contains(page))
                            {
                                VelsanixUtil.AddTabPage(App.Tabs, page);
                                opened.Add(page);
                            }
                            App.Tabs.SelectedTab = page;
                            Assert.True(page.Visible, page.GetType().Name);
                            // Selecting a page puts its menu on the main window.
                            Assert.Same(((IVelsanixPage)page).Menu, App.Main.Menu);
                            // A short pump lets pending paint and layout messages run, so any
                            // exception they raise reaches the handler.
                            App.Pump(50);
                        }
                        foreach (TabPage page in opened)
                            ((IVelsanixPage)page).ClosePage();
                        // Back on the buddy page, whose menu logs out at the end.
                        App.Tabs.SelectedTab = VelsanixBuddyPage.GetInstance();

                        Func<Form>[] forms =
                        {
                            () => frmRegister.GetInstance(),
                            () => frmVelsanixAddFriend.GetInstance(),
                            () => new frmConfig(),
                            () => new frmSelectBuddy(),
                            () => new frmNotification("Velsanix", frmNotification.NotificationType.BuddyMessage, "bob", "hello"),
                            () => new frmSplash(),
                        };
                        foreach (Func<Form> make in forms)
                        {
                            Form form = make();
                            form.Show();
                            App.Pump(50);
                            Assert.True(form.Visible, form.GetType().Name);
                            // Each form is closed after its check, so the next one is shown alone.
                            form.Close();
                        }
                        // Reset puts the main window back in its starting state before the server
                        // is disposed.
                        App.Reset();
                    }
                }
                finally
                {
                    Application.ThreadException -= onError;
                }
                Assert.Empty(errors);
            });
        }

        /// <summary>
        /// Each text of the two Vietnamese languages (en-AU without accents, en-CA with them) keeps
        /// the placeholders and line breaks of its English text, or is the English text itself.
        /// </summary>
        [Fact]
        public void EveryLanguageKeepsThePlaceholdersOfEachText()
        {
            ResourceManager texts = new ResourceManager("VelsaNix.Utilities.ResString", typeof(VelsanixUtil).Assembly);
            // Reduces a text to its sorted {n} placeholders and [nl] breaks. Their order in the
            // text may differ between languages, but the set may not. For example, "{1} of {0}"
            // gives "{0} {1}".
            Func<string, string> marks = s => string.Join(" ", Regex.Matches(s, @"\{\d+\}|\[nl\]").Cast<Match>().Select(m => m.Value).OrderBy(m => m));
            // With tryParents false, the invariant resource set holds only the neutral texts, and
            // each key is checked against them. A missing translation falls back to the neutral
            // text through GetString, so it passes too.
            foreach (DictionaryEntry text in texts.GetResourceSet(CultureInfo.InvariantCulture, true, false))
            {
                foreach (string culture in new[] { "en-AU", "en-CA" })
                    Assert.Equal(marks((string)text.Value), marks(texts.GetString((string)text.Key, new CultureInfo(culture))));
            }
            // One accented text is compared literally, which the placeholder comparison alone
            // cannot catch.
            Assert.Equal("Bạn đã bị ngắt kết nối.", texts.GetString("General_sDisconnected", new CultureInfo("en-CA")));
        }
    }
}
