/*
 * Runs the server-driven features end to end. The test server's data files seed the ads and
 * notices, peers log in and chat, and the checks read private fields of pages, forms and the
 * internal ImageManager type through reflection. Data rewrites those files while the server runs,
 * and CountOf counts entries in the server log to tell how often a request was made. Some tests
 * call a timer tick or a paint handler directly instead of waiting for it. Tests that rely on the
 * shared static ad list or the image cache clear them first, because both outlive each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Tests.Support;
using static VelsaNix.Tests.Support.Jobs;
using VelsaNix.Utilities;
using Xunit;
using Message = VelsaNix.Networking.Message;

namespace VelsaNix.Tests
{
    /// <summary>
    /// VServices (server bots), ads, server notices, pictures and avatars and notifications through
    /// the program's own pages against the server stand-in, then the rules they rest on.
    /// </summary>
    public class ServicesTests
    {
        #region Helpers
        private static Type ImageManager
        {
            // The type is internal, so it is looked up by its full name in the assembly that holds
            // TabManager. All the reflection helpers below take this Type for static members.
            get { return typeof(TabManager).Assembly.GetType("VelsaNix.Controls.ImageManager"); }
        }

        private static List<T> OpenForms<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().ToList();
        }

        /// <summary>Writes a data file of the running server (the stand-in reads them on each use).</summary>
        private static void Data(TestServer server, string file, params string[] lines)
        {
            // WriteAllLines replaces the whole file, so each call sets that file's entire content.
            File.WriteAllLines(Path.Combine(server.DataFolder, file), lines);
        }

        private static int CountOf(string text, string part)
        {
            int n = 0;
            // The search restarts one character after each hit, so overlapping hits count too:
            // "aaa" with "aa" gives 2.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1))
                n++;
            return n;
        }

        #endregion

        #region VServices
        [Fact]
        public void VService_ListWelcomeAnswerFallback_StateGoesBack_EmptyRefused()
        {
            Run(server =>
            {
                Assert.True(App.Login("alice", "alice"));
                MenuItem services = App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenuVServices");
                // Waits until the server's list has filled the services menu with two entries.
                // Each entry's text is its number followed by its name.
                Assert.True(App.WaitFor(() => services.MenuItems.Count == 2, 5000));
                Assert.Equal("1 Weather", services.MenuItems[0].Text);

                services.MenuItems[0].PerformClick();
                // Clicking an entry opens the service page and selects it, which is awaited before
                // the page is used.
                Assert.True(App.WaitFor(() => App.Selected is VServicePage, 5000));
                VServicePage page = (VServicePage)App.Selected;
                Assert.Contains("Weather bot: type a city", ChatText(page));

                Control input = App.Field<Control>(page, "txtChat");
                // Input that is only spaces must not be sent. After it the log holds exactly one
                // type=60 cmd=14 line, so the blank text added none.
                input.Text = "   ";
                App.Call(page, "SendMessage");
                App.Pump(300);
                Assert.Equal(1, CountOf(server.Log, "type=60 cmd=14"));

                input.Text = "Weather in Hanoi?";
                App.Call(page, "SendMessage");
                // A known city gets its forecast. The page text is the failure message, so a wrong
                // reply is shown in the report.
                Assert.True(App.WaitFor(() => ChatText(page).Contains("Hanoi: 24 C"), 5000), ChatText(page));
                input.Text = "paris";
                App.Call(page, "SendMessage");
                // An unknown city gets the fallback line listing the cities the bot knows.
                Assert.True(App.WaitFor(() => ChatText(page).Contains("No forecast for \"paris\". Cities I know: hanoi, saigon, danang."), 5000), ChatText(page));
                // Once both questions are answered, the page's private state id must read 1:2.
                Assert.Equal("1:2", App.Field<string>(page, "m_sStateID"));
            });
        }
        #endregion

        #region Ads and notices
        [Fact]
        public void AdsAndNotices_PopupSlidesIn_BackgroundSaved_InlineFirstLine_AnnouncementUpdateBadWords()
        {
            Run(server =>
            {
                // The saved background is deleted first, so finding the file afterwards proves
                // this run saved it.
                File.Delete(VelsanixUtil.CurrentPath + "adsPic.png");
                // Both files are written before log in, so the server can send their ads and
                // notices while the login runs.
                Data(server, "ads.txt", "popup|4|2|-|Half price ringtones", "background|0|0|adbg.png|-",
                    "inline|0|0|-|Tip: Menu > VServices has a weather bot and a dictionary.");
                Data(server, "notices.txt", "badwords|damn crap stupid", "announce|Maintenance tonight at 22:00.",
                    "update|2.0|http://127.0.0.1/velsanix-2.0.cab");
                try
                {
                    Assert.True(App.Login("alice", "alice"));

                    // Announcement in a soft-key notification.
                    Assert.True(App.WaitFor(() => OpenForms<Form>().Any(f => f.Name == "NotificationWithSoftKeys" && f.Visible
                        && f.Text == Res("General_sAnnounce") && f.Controls["htmlView"].GetType().GetProperty("Html").GetValue(f.Controls["htmlView"]).ToString().Contains("Maintenance tonight")), 5000), "announcement");
                    // Update offer: asked (the answer Yes opens the address with the system's opener).
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("Velsanix|" + string.Format(Res("General_sUpdateClient"), "2.0")), 5000), string.Join("; ", App.Dialogs));
                    // The badwords notice's space-separated words become the static bad-word list,
                    // in their original order.
                    Assert.Equal(new[] { "damn", "crap", "stupid" }, StringValidation.strBadwords);

                    // The popup ad comes after its delay and slides to the right.
                    // (an ad of an earlier log in may still be on the screen: this one is told by its text)
                    Func<frmNotification, bool> isAd = f => f.Type == frmNotification.NotificationType.Advertisement && App.Field<string>(f, "m_sUpperMess") == "Half price ringtones";
                    Assert.True(App.WaitFor(() => OpenForms<frmNotification>().Any(isAd), 5000), "no popup ad");
                    frmNotification ad = OpenForms<frmNotification>().First(isAd);
                    int left = ad.Left;
                    // After 1.2 seconds of pumping, the ad has either moved right or already slid
                    // off and been disposed; either outcome passes.
                    App.Pump(1200);
                    Assert.True(ad.IsDisposed || ad.Left > left);

                    // The background picture is kept for the next start.
                    Assert.True(File.Exists(VelsanixUtil.CurrentPath + "adsPic.png"));
                    // The private cached image is cleared by reflection, so BackgroundImage is
                    // read again and must come out at 240 by 294.
                    typeof(VelsanixAds).GetField("m_imgBk", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                    Assert.Equal(new System.Drawing.Size(240, 294), VelsanixAds.BackgroundImage.Size);

                    // The inline ad is the first line of a new chat page; the bad words are masked.
                    using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                    {
                        // The line contains a listed bad word, and the chat line must show it as
                        // three asterisks.
                        bob.Chat("alice", "hi, that movie was crap");
                        Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000), "no chat page");
                        VelsanixChatPage page = App.Page<VelsanixChatPage>();
                        // The inline ad must be the page's first line, before the peer's message
                        // arrives.
                        Assert.StartsWith("Tip: Menu > VServices has a weather bot", ChatText(page));
                        Assert.True(App.WaitFor(() => ChatText(page).EndsWith("bob: hi, that movie was ***"), 5000), ChatText(page));
                    }
                    // The inline ads cached in the registry read back as they were.
                    List<string> cached = new List<string>();
                    VelsanixUtil.ReadStringList(cached, "VelsanixInlineAds");
                    // The list read back from the registry must equal the private in-memory list,
                    // element for element.
                    Assert.Equal(App.Field<List<string>>(typeof(VelsanixAds), "m_lsInlineAds"), cached);
                }
                finally
                {
                    // Every notification still open is closed, so later tests start without
                    // leftover popups.
                    foreach (frmNotification f in OpenForms<frmNotification>())
                        f.Close();
                }
            });
        }

        [Fact]
        public void PopupAdTiming_ShowsEveryDelayUntilAppearTimeHasPassed()
        {
            App.Run(() =>
            {
                App.Reset();
                // The private static ad list is emptied so the tick sees only the three ads added
                // below.
                List<AdsData> ads = App.Field<List<AdsData>>(typeof(VelsanixAds), "m_lsAds");
                ads.Clear();
                // Delay 2 s, appear 30 s: shown at 4 s, not at 3 s; gone after 70 s (more than a minute).
                ads.Add(new AdsData(0, "at four", null, 2, 30, DateTime.Now.AddSeconds(-4.2)));
                ads.Add(new AdsData(0, "at three", null, 2, 30, DateTime.Now.AddSeconds(-3.2)));
                ads.Add(new AdsData(0, "old", null, 2, 30, DateTime.Now.AddSeconds(-70.2)));
                // Calling the timer handler directly evaluates every ad at once, without waiting
                // for the real timer.
                App.Call(typeof(VelsanixAds), "m_timerAds_Tick", null, EventArgs.Empty);
                List<string> shown = OpenForms<frmNotification>().Select(f => App.Field<string>(f, "m_sUpperMess")).ToList();
                foreach (frmNotification f in OpenForms<frmNotification>())
                    f.Close();
                Assert.Contains("at four", shown);
                Assert.DoesNotContain("at three", shown);
                Assert.DoesNotContain("old", shown);
                // The ad more than a minute old is dropped from the list. The one not yet due
                // stays, and the original order is kept.
                Assert.Equal(new[] { "at four", "at three" }, ads.Select(a => a.Content).ToArray());
                ads.Clear();

                // An ad that has slid past the right edge closes and stops its timer.
                frmNotification slid = new frmNotification("Velsanix for PPC", "slid", null);
                slid.ShowAds();
                // The working area's width puts the ad just past the right edge, so a single tick
                // must close it and stop its timer.
                slid.Left = Screen.PrimaryScreen.WorkingArea.Width;
                App.Call(slid, "timerAds_Tick", null, EventArgs.Empty);
                Assert.True(slid.IsDisposed);
                Assert.False(App.Field<Timer>(slid, "timer").Enabled);
            });
        }
        #endregion

        #region Pictures and avatars
        [Fact]
        public void Avatars_PicturesRequestedAndSaved_ShownOnChatPage_AndInCustomPage()
        {
            Run(server =>
            {
                // The private image cache is emptied and the saved file deleted, so picture 1 has
                // to be fetched from the server again.
                System.Collections.Hashtable images = App.Field<System.Collections.Hashtable>(ImageManager, "images");
                images.Clear();
                File.Delete(VelsanixUtil.CurrentPath + "Avarta\\img1");
                Assert.True(App.Login("alice", "alice"));

                // My avatar items (white, 0, 0, picture 1 at x -24 y -56) came at log in: picture 1 is asked for and saved.
                Assert.True(App.WaitFor(() => images[1] != null && images[1] != App.Field<System.Drawing.Image>(ImageManager, "defaultImage"), 5000), server.Log);
                Assert.True(File.Exists(VelsanixUtil.CurrentPath + "Avarta\\img1"));

                // The chat page shows my avatar; Show/hide avatar toggles it.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    bob.Chat("alice", "hi");
                    Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000));
                    VelsanixChatPage chat = App.Page<VelsanixChatPage>();
                    ImageBox mine = App.Field<ImageBox>(chat, "MyAvarta");
                    // The four-int item array stored in the box must equal these exact values.
                    Assert.Equal(new[] { -1, 0, 0, -389545983 }, App.Field<int[]>(mine, "imgItems"));
                    Assert.Same(chat, mine.Parent);
                    // The picture (a blue circle) is drawn inside the box.
                    System.Drawing.Bitmap drawn = new System.Drawing.Bitmap(mine.Width, mine.Height);
                    mine.DrawToBitmap(drawn, new System.Drawing.Rectangle(0, 0, mine.Width, mine.Height));
                    // The pixel at (16, 12) of a full paint must carry the picture's blue.
                    Assert.Equal(System.Drawing.Color.FromArgb(0x33, 0x66, 0xCC), drawn.GetPixel(16, 12));
                    // A part repainted (the lower right quarter) puts the picture where the whole box has it.
                    System.Drawing.Bitmap part = new System.Drawing.Bitmap(mine.Width, mine.Height);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(part))
                        App.Call(mine, "OnPaint", new PaintEventArgs(g, new System.Drawing.Rectangle(mine.Width / 2, mine.Height / 2, mine.Width / 2, mine.Height / 2)));
                    // The same pixel must match the full paint, so a partial repaint places the
                    // picture where a full one does.
                    Assert.Equal(System.Drawing.Color.FromArgb(0x33, 0x66, 0xCC), part.GetPixel(16, 12));
                    // The chat page is selected first, so the box's Visible reflects the toggle
                    // rather than a hidden page.
                    App.Tabs.SelectedTab = chat;
                    App.Pump(100);
                    bool shown = mine.Visible;
                    App.Field<MenuItem>(chat, "mnuMenuInviAvatar").PerformClick();
                    // The menu item flips visibility whatever its starting state.
                    Assert.Equal(!shown, mine.Visible);
                }

                // An image list of a custom page shows the pictures.
                MemoryStream code = new MemoryStream();
                // The page description is written with the serializer, in the order the page
                // reader consumes. Web id 903 appears twice and is used later to find and remove
                // the page.
                foreach (int v in new[] { 4 }) SerializerHelper.WriteInt(v, code);
                SerializerHelper.WriteString("Gallery", code);
                SerializerHelper.WriteInt(903, code);
                SerializerHelper.WriteBoolean(true, code);
                SerializerHelper.WriteInt(6, code);
                SerializerHelper.WriteInt(903, code);
                SerializerHelper.WriteByte(8, code);
                SerializerHelper.WriteInt(-1, code);
                SerializerHelper.WriteByte(2, code);
                SerializerHelper.WriteInt(1, code);
                SerializerHelper.WriteInt(2, code);
                SerializerHelper.WriteInt(40, code);
                SerializerHelper.WriteInt(40, code);
                SerializerHelper.WriteBoolean(true, code);
                SerializerHelper.WriteInt(1, code);
                SerializerHelper.WriteInt(8, code);
                // The bytes are wrapped as message type 116 and handed straight to the tab
                // manager, without the network.
                App.Tabs.OnCodeComming(new Message(116, 1, code.ToArray()));
                App.Pump(200);
                VelsanixCustomPage gallery = VelsanixCustomPage.GetCustomPageFromWebID(903);
                ImageBox box = (ImageBox)gallery.GetComponentFromComID(1);
                // The box found by component id 1 lists pictures 1 and 2.
                Assert.Equal(new[] { 1, 2 }, App.Field<int[]>(box, "imgItems"));
                // Picture 2 is then fetched into the cache.
                Assert.True(App.WaitFor(() => images[2] != null && images[2] != App.Field<System.Drawing.Image>(ImageManager, "defaultImage"), 5000));
                // The page is removed by its web id so it does not remain for later tests.
                VelsanixCustomPage.RemovePageFromWebID(903);
            });
        }

        [Fact]
        public void BuddyAvatar_IdsAtLogIn_PictureSaved_ShownBesideTheSelectedBuddy()
        {
            Run(server =>
            {
                System.Collections.Hashtable images = App.Field<System.Collections.Hashtable>(ImageManager, "images");
                images.Clear();
                File.Delete(VelsanixUtil.CurrentPath + "Avarta\\img2");
                Assert.True(App.Login("alice", "alice"));

                // bob's avatar items (white, 0, 0, picture 2 at x -24 y -56) come after the list: picture 2 is asked for and saved.
                ListBoxPlus list = App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies");
                // A row counts as found only once its avatar array has four entries, since the ids
                // come after the buddy list.
                Func<int> bobRow = () => { for (int i = 0; i < list.Items.Count; i++) if (list.Items[i] is Buddy && ((Buddy)list.Items[i]).Nick == "bob" && ((Buddy)list.Items[i]).avatar.Length == 4) return i; return -1; };
                Assert.True(App.WaitFor(() => bobRow() >= 0, 5000), server.Log);
                Assert.True(App.WaitFor(() => images[2] != null && images[2] != App.Field<System.Drawing.Image>(ImageManager, "defaultImage"), 5000), server.Log);
                Assert.True(File.Exists(VelsanixUtil.CurrentPath + "Avarta\\img2"));

                // Selecting bob's row: the row carries his ids and the picture shows beside it.
                list.SelectedIndex = bobRow();
                list.UpdateSelectedItem();
                App.Pump(100);
                // Selecting the row hands the row control the buddy's four avatar ints.
                Assert.Equal(new[] { -1, 0, 0, -389545982 }, App.Field<BuddyPlus>(list, "buddy").Avarta);
                PictureBox shown = App.Field<PictureBox>(VelsanixBuddyPage.GetInstance(), "picAvatar");
                // His picture (an orange square) lies inside the 32x32 box.
                Assert.Equal(new System.Drawing.Size(32, 32), shown.Size);
                // The picture box keeps its 32 by 32 size, and its centre pixel is orange.
                Assert.Equal(System.Drawing.Color.FromArgb(0xCC, 0x66, 0x33), ((System.Drawing.Bitmap)shown.Image).GetPixel(16, 16));
            });
        }

        [Fact]
        public void ImageManager_AsksOnce_KeepsInMemoryAndOnDisk_MissingPictureGivesDefault()
        {
            Run(server =>
            {
                Assert.True(App.Login("alice", "alice"));
                System.Collections.Hashtable images = App.Field<System.Collections.Hashtable>(ImageManager, "images");
                System.Drawing.Image standard = App.Field<System.Drawing.Image>(ImageManager, "defaultImage");
                // The pictures of my avatar asked at log in have come.
                Assert.True(App.WaitFor(() => images[1] != null && images[1] != standard, 5000));
                // The pause lets other picture replies land before the cache is cleared, so they
                // do not change the baseline taken next.
                App.Pump(300);
                images.Clear();
                File.Delete(VelsanixUtil.CurrentPath + "Avarta\\img1");
                // Number of picture requests in the server log so far; the checks below compare
                // against it.
                int asked = CountOf(server.Log, "type=119");

                // With memory and disk both empty, getImage returns the default at once and asks
                // the server. The real picture replaces it later, and exactly one more request is
                // logged.
                Assert.Same(standard, App.Call(ImageManager, "getImage", 1));
                Assert.True(App.WaitFor(() => images[1] != standard, 5000));
                Assert.True(App.WaitFor(() => CountOf(server.Log, "type=119") == asked + 1, 2000));
                // A second call returns the cached instance itself.
                Assert.Same(images[1], App.Call(ImageManager, "getImage", 1));

                // From the disk once memory is empty: not asked again.
                images.Clear();
                // Only memory is cleared this time. The file saved by the fetch is loaded, 32
                // pixels wide, and the request count stays the same.
                System.Drawing.Image fromDisk = (System.Drawing.Image)App.Call(ImageManager, "getImage", 1);
                Assert.NotSame(standard, fromDisk);
                Assert.Equal(32, fromDisk.Width);
                App.Pump(300);
                Assert.Equal(asked + 1, CountOf(server.Log, "type=119"));

                // A picture the server does not have: the default, asked once.
                File.Delete(VelsanixUtil.CurrentPath + "Avarta\\img777");
                // Both calls for a picture the server lacks return the default, and no file is
                // ever written for it.
                Assert.Same(standard, App.Call(ImageManager, "getImage", 777));
                Assert.Same(standard, App.Call(ImageManager, "getImage", 777));
                Assert.True(server.WaitForLog("type=119", 1000));
                Assert.False(File.Exists(VelsanixUtil.CurrentPath + "Avarta\\img777"));
            });
        }
        #endregion

        #region Notifications
        [Fact]
        public void Notification_MessageOnPageNotSelected_VibratesAndPopsUpAsConfigSays()
        {
            // Fallback values captured outside Run, so finally can restore the settings even if
            // Run fails before reading them.
            bool vibrate = false, popup = true;
            Run(server =>
            {
                vibrate = VelsanixUtil.NotificationVibrate;
                popup = VelsanixUtil.NotificationPopup;
                Led led = App.Field<Led>(typeof(VelsanixUtil), "led");
                List<string> seen = new List<string>();
                // Polls the LED meanwhile.
                Timer watch = new Timer();
                watch.Interval = 10;
                watch.Tick += delegate
                {
                    string now = "led " + led.GetLedStatus(1);
                    if (seen.Count == 0 || seen[seen.Count - 1] != now) seen.Add(now);
                };
                // The message popup is up while the UI thread sleeps after showing it, so it is looked for from another thread.
                List<string> popups = new List<string>();
                System.Threading.Timer look = new System.Threading.Timer(delegate
                {
                    // The list is locked against the test's own reads. Exceptions from reading the
                    // forms off their thread are swallowed, so one failed sample is just skipped.
                    try { lock (popups) popups.AddRange(OpenForms<frmNotification>().Where(f => f.Type == frmNotification.NotificationType.BuddyMessage).Select(f => App.Field<string>(f, "m_sLowerMess"))); }
                    catch (Exception) { }
                }, null, 0, 10);

                // A taller notice made later leaves the icon of an earlier one as it was.
                frmNotification online = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OnlineBuddy, "bob is online", "");
                System.Drawing.Bitmap first = new System.Drawing.Bitmap(online.Width, online.Height), again = new System.Drawing.Bitmap(online.Width, online.Height);
                // The online notice is painted before and after a second notice is created; the
                // two paints must match pixel for pixel.
                App.Call(online, "PaintBuddies", first);
                frmNotification plain = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.BuddyMessage, "bob is writing", "");
                App.Call(online, "PaintBuddies", again);
                Assert.True(Enumerable.Range(0, online.Width * online.Height).All(i => first.GetPixel(i % online.Width, i / online.Width) == again.GetPixel(i % online.Width, i / online.Width)));
                // The lower line of a message is drawn right of the icon box only.
                frmNotification message = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.BuddyMessage, "bob is writing", "hi");
                System.Drawing.Bitmap upper = new System.Drawing.Bitmap(message.Width, message.Height), both = new System.Drawing.Bitmap(message.Width, message.Height);
                App.Call(plain, "PaintBuddies", upper);
                App.Call(message, "PaintBuddies", both);
                int right = App.Field<System.Drawing.Rectangle>(message, "rectStatus").Right;
                // Pixels left of rectStatus.Right must be equal with and without the lower text,
                // so that text is drawn only from that edge rightwards.
                Assert.True(Enumerable.Range(0, message.Width * message.Height).All(i => i % message.Width >= right || upper.GetPixel(i % message.Width, i / message.Width) == both.GetPixel(i % message.Width, i / message.Width)));
                online.Dispose(); plain.Dispose(); message.Dispose();
                try
                {
                    Assert.True(App.Login("alice", "alice"));
                    using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                    {
                        // The buddy page is selected, so the chat page that the message opens is
                        // not the selected one.
                        App.Tabs.SelectedTab = VelsanixBuddyPage.GetInstance();
                        VelsanixUtil.NotificationVibrate = true;
                        VelsanixUtil.NotificationPopup = true;
                        watch.Start();
                        bob.Chat("alice", "one crap");
                        // Waits up to 8 seconds for the LED to have been On and to end Off, a
                        // whole vibrate cycle. The recorded states are the failure message.
                        Assert.True(App.WaitFor(() => seen.Count > 0 && seen.Last() == "led Off" && seen.Contains("led On"), 8000), string.Join(", ", seen));
                        // The seeded notices give the bad-word list: the popup masks them as the chat line does.
                        lock (popups) Assert.Contains("one ***", popups);

                        // Settings off: neither.
                        VelsanixUtil.NotificationVibrate = false;
                        VelsanixUtil.NotificationPopup = false;
                        seen.Clear();
                        bob.Chat("alice", "two");
                        // The wait makes sure the message has arrived, and the pump gives a
                        // vibrate time to start before the check.
                        Assert.True(App.WaitFor(() => ChatText(App.Page<VelsanixChatPage>()).Contains("two"), 5000));
                        App.Pump(300);
                        Assert.DoesNotContain("led On", seen);

                        // On again, but the chat page is the selected one: nothing.
                        VelsanixUtil.NotificationVibrate = true;
                        VelsanixUtil.NotificationPopup = true;
                        // With the chat page selected, the same settings must produce no LED
                        // change and no popup for the message.
                        App.Tabs.SelectedTab = App.Page<VelsanixChatPage>();
                        seen.Clear();
                        bob.Chat("alice", "three");
                        Assert.True(App.WaitFor(() => ChatText(App.Page<VelsanixChatPage>()).Contains("three"), 5000));
                        App.Pump(300);
                        Assert.DoesNotContain("led On", seen);
                        lock (popups) Assert.True(!popups.Contains("three"), App.Tabs.SelectedIndex + " " + string.Join(",", App.Tabs.TabPages.Cast<TabPage>().Select(t => t.GetType().Name + ":" + t.Text)));
                    }
                }
                finally
                {
                    // Both timers stop here even on failure, so neither keeps sampling after the
                    // test.
                    watch.Dispose();
                    look.Dispose();
                    VelsanixUtil.NotificationVibrate = vibrate;
                    VelsanixUtil.NotificationPopup = popup;
                }
            });
        }
        #endregion
    }
}
