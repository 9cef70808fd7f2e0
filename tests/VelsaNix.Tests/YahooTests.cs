/*
 * Drives the client's second network end to end against a test server. Each test logs the app in
 * as alice and signs yalice in through the Yahoo! tab. A Peer socket plays the other Yahoo user by
 * sending raw messages and expecting replies. Helpers reach private controls by field name through
 * App.Field, press buttons or menu items, then poll with App.WaitFor because server replies arrive
 * asynchronously. Run clears yalice's cached list first so every sign-in receives the full list,
 * while the last test drives two peers directly and restarts the server to check what yahoo.txt
 * keeps. Message fields are read with SerializerHelper in order, so each read consumes the next
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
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
    /// The second network (Yahoo) through the server: the Yahoo! tab, YahooHandler, TabManager,
    /// YahooBuddyPage and YahooChatPage against the server's Yahoo stand-in (yalice/alice123,
    /// ybob/bob123, each in the other's Friends group), with a Peer as the other Yahoo user.
    /// </summary>
    public class YahooTests
    {
        #region Helpers
        /// <summary>
        /// The sign-in message carries ID and password as Base64 of their UTF-8 bytes; for example
        /// "ab" becomes "YWI=".
        /// </summary>
        private static string B64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>Forgets the cached Yahoo list of the ID (checksum -1: the full list comes at the next log in).</summary>
        private static void ClearYahooCache(string id)
        {
            // The cache file sits beside the assembly that holds VelsanixUtil and is named per ID.
            // Deleting it and resetting the stored checksum to -1 together make the next sign-in
            // receive the whole list.
            string file = Path.Combine(Path.GetDirectoryName(typeof(VelsanixUtil).Assembly.Location), "BuddyList_Yahoo_" + id + ".dat");
            if (File.Exists(file)) File.Delete(file);
            VelsanixUtil.SetBuddyListCheckSum(1, id, -1);
        }

        /// <summary>Fills the Yahoo! tab and clicks Log in; true when the Yahoo buddy list takes its place.</summary>
        private static bool YahooLogin(string id, string password, int ms = 10000, bool invisible = false)
        {
            // The tab is selected before the fields are filled, so the login page is the current
            // one when its button is clicked.
            YahooLoginPage page = App.Page<YahooLoginPage>();
            App.Tabs.SelectedTab = page;
            App.Field<Control>(page, "txtID").Text = id;
            App.Field<Control>(page, "txtPassword").Text = password;
            App.Field<CheckBox>(page, "chkInvisible").Checked = invisible;
            // The dialog count taken before the click lets a new error dialog end the wait, which
            // an older dialog cannot do.
            int dialogs = App.Dialogs.Count;
            App.Click(App.Field<Control>(page, "btnLogIn"));
            // The wait ends either when the buddy page exists with its Contacts menu enabled, or
            // when a new dialog appears. The return only checks the buddy page, so a timeout also
            // yields false; with an empty field nothing happens and the short wait simply runs
            // out.
            App.WaitFor(() => (App.Page<YahooBuddyPage>() != null && Menu("mnuContacts").Enabled)
                || App.Dialogs.Count > dialogs, ms);
            return App.Page<YahooBuddyPage>() != null;
        }

        /// <summary>Signs the peer (already on Velsanix) in to Yahoo over commandType 20.</summary>
        private static void PeerYahooLogin(Peer peer, string id, string password, TestServer server)
        {
            // The last argument is the cached checksum, and -1 asks for the full list, as the last
            // test shows by passing a real checksum instead.
            peer.Send(61, 20, B64(id), B64(password), 1, "", -1);
            // Blocks on the type -5 reply on command 2, so anything the caller sends next follows
            // a finished sign-in.
            Got(peer, -5, 2, server);
        }

        private static Peer YahooPeer(TestServer server, string user, string id, string password)
        {
            // The Velsanix account uses the user name as its password too.
            Peer peer = Peer.LoggedIn(server.Port, user, user);
            PeerYahooLogin(peer, id, password, server);
            return peer;
        }

        /// <summary>The Yahoo page's buddy list.</summary>
        private static ListBoxPlus BuddyList
        {
            // Reads lstBuddies from the page's singleton instance, so it only works after a Yahoo
            // sign-in has created that page.
            get { return App.Field<ListBoxPlus>(YahooBuddyPage.Instance, "lstBuddies"); }
        }

        private static YahooChatPage ChatPageOf(string id)
        {
            // Chat pages are matched by BuddyName; before a page opens this returns null, which is
            // why callers poll on it.
            return App.Pages<YahooChatPage>().FirstOrDefault(p => p.BuddyName == id);
        }

        private static void Say(YahooChatPage page, string text)
        {
            // Sends the way a user does: fill txtChat, then press mnuSend.
            App.Field<Control>(page, "txtChat").Text = text;
            App.Field<MenuItem>(page, "mnuSend").PerformClick();
        }

        private static MenuItem Menu(string name)
        {
            return App.Field<MenuItem>(YahooBuddyPage.Instance, name);
        }

        /// <summary>The visible popup of the program with this text (frmNotification), or null.</summary>
        private static Form Popup(string text)
        {
            // Searches a copied list of open forms and matches on the private m_sUpperMess text;
            // LastOrDefault picks the most recently opened matching popup.
            return new List<Form>(Application.OpenForms.Cast<Form>()).LastOrDefault(f => f is frmNotification && f.Visible
                && App.Field<string>(f, "m_sUpperMess") == text);
        }

        /// <summary>The visible soft-key bubble (NotificationWithSoftKeys) whose left key reads as given, or null.</summary>
        private static Form Bubble(string leftKey)
        {
            // Bubbles are found by form Name and the text of their left soft key, since several
            // can be open at once.
            return new List<Form>(Application.OpenForms.Cast<Form>()).LastOrDefault(f => f.Name == "NotificationWithSoftKeys" && f.Visible
                && f.Controls["btnLeftSoftKey"].Text == leftKey);
        }

        private static void Run(Action<TestServer> body)
        {
            // Clearing the cache comes before App.Login so that the sign-in inside body starts
            // from checksum -1; the server log is the failure message.
            Jobs.Run(server =>
            {
                ClearYahooCache("yalice");
                Assert.True(App.Login("alice", "alice"), server.Log);
                body(server);
            });
        }
        #endregion

        #region Jobs
        [Fact]
        public void TwoUsers_SeeEachOther_ChatBothWays_Buzz_OfflineMessageAtNextLogin()
        {
            Run(server =>
            {
                // Buddy rows read as ID, state and status text joined by colons; these tests treat
                // state 1 as online and 0 as offline.
                Assert.True(YahooLogin("yalice", "alice123"));
                // Show offline (checked at first) lists bob in Friends while he is away; unchecked hides him.
                Assert.Equal(new[] { "[Friends]", "ybob:0:" }, Rows(BuddyList));
                // The menu item toggles the option, so the second click restores showing offline
                // buddies, which later asserts on "ybob:0:" rely on.
                Menu("mnuContactsShowOffline").PerformClick();
                Assert.Equal(new[] { "[Friends]" }, Rows(BuddyList));
                Menu("mnuContactsShowOffline").PerformClick();
                using (Peer bob = YahooPeer(server, "bob", "ybob", "bob123"))
                {
                    // bob's list came with yalice online (flat index 0).
                    Message online = Got(bob, 55, 2, server);
                    // The first int read is 1 and the second 0; each ReadInt consumes the next
                    // field of the message.
                    Assert.Equal(1, SerializerHelper.ReadInt(online.Data));
                    Assert.Equal(0, SerializerHelper.ReadInt(online.Data));
                    // alice sees bob come online.
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("ybob:1:"), 5000), string.Join(",", Rows(BuddyList)));

                    // bob writes first: the chat page opens on the message.
                    bob.Send(3, 20, "ybob", "yalice", "hello alice");
                    // Both conditions are checked because the page can exist before the message
                    // text has been appended to it.
                    Assert.True(App.WaitFor(() => ChatPageOf("ybob") != null && ChatText(ChatPageOf("ybob")).Contains("hello alice"), 5000));
                    YahooChatPage page = ChatPageOf("ybob");

                    // alice answers from the same page, opened from the list.
                    App.Call(YahooBuddyPage.Instance, "BuddyChat", "ybob");
                    Assert.Same(page, App.Selected);
                    Say(page, "hi bob");
                    // Type 3 on command 2 carries the sender, then a second string that this test
                    // skips, then the text.
                    Message m = Got(bob, 3, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(m.Data));
                    SerializerHelper.ReadString(m.Data);
                    Assert.Equal("hi bob", SerializerHelper.ReadString(m.Data));
                    Assert.Contains("hi bob", ChatText(page));

                    // Buzz both ways.
                    bob.Send(27, 20, "ybob", "yalice");
                    // An incoming type 27 shows as "BUZZ!!!" in the chat; mnuMenuBuzz sends one
                    // back, naming yalice as the sender.
                    Assert.True(App.WaitFor(() => ChatText(page).Contains("BUZZ!!!"), 5000), ChatText(page));
                    App.Field<MenuItem>(page, "mnuMenuBuzz").PerformClick();
                    Message buzz = Got(bob, 27, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(buzz.Data));

                    // bob leaves Yahoo: alice sees it offline and writes to it.
                    bob.Send(28, 20, "ybob");
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("ybob:0:"), 5000));
                    Say(page, "see you later");
                    // The server log shows the message arrived; after pumping, Expect returning
                    // null shows it was not delivered live to the offline bob.
                    Assert.True(server.WaitForLog("type=3 cmd=20", 3000));
                    App.Pump(300);
                    Assert.Null(bob.Expect(3, 2, 300));

                    // bob back on Yahoo gets it as an offline message.
                    PeerYahooLogin(bob, "ybob", "bob123", server);
                    // On bob's next sign-in the queued text comes as type 32, with the same
                    // three-string layout as a live message.
                    Message off = Got(bob, 32, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(off.Data));
                    SerializerHelper.ReadString(off.Data);
                    Assert.Equal("see you later", SerializerHelper.ReadString(off.Data));
                }
            });
        }

        [Fact]
        public void LogIn_EmptySendsNothing_WrongPasswordShowsMessage_SuccessRemembersCredentials()
        {
            Run(server =>
            {
                // With an empty password or ID the client sends nothing, so the 500 ms wait runs
                // out and no cmd=20 ever reaches the server log.
                Assert.False(YahooLogin("yalice", "", 500));
                Assert.False(YahooLogin("", "alice123", 500));
                Assert.DoesNotContain("cmd=20", server.Log);

                Assert.False(YahooLogin("yalice", "wrong"));
                // App.Dialogs records each dialog as caption and text joined by a bar.
                Assert.Equal(Res("General_sVelsanix") + "|" + string.Format(Res("LogInPage_sLogInFail"), "Yahoo!"), App.Dialogs.Last());
                Assert.NotNull(App.Page<YahooLoginPage>());

                // The padded, mixed-case ID succeeds and is remembered as "yalice", so the ID is
                // trimmed and lowercased before use.
                Assert.True(YahooLogin(" YAlice ", "alice123", invisible: true));
                Assert.Null(App.Page<YahooLoginPage>());
                Assert.Same(YahooBuddyPage.Instance, App.Selected);
                Assert.Equal("yalice", VelsanixUtil.YahooHostUser);
                Assert.Equal("alice123", VelsanixUtil.YahooHostPassword);
                // The registry value exists, but it never holds the password in plain text.
                Assert.DoesNotContain("alice123", (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Velsanix").GetValue("YahooHostPassword"));
                Assert.True(VelsanixUtil.YahooInvisibleChoice);

                // Log out (confirmed) brings the Yahoo! tab back, filled with what was remembered.
                App.Answers.Enqueue(DialogResult.Yes);
                Menu("mnuMenuLogOut").PerformClick();
                Assert.True(server.WaitForLog("type=28 cmd=20", 3000));
                YahooLoginPage page = App.Page<YahooLoginPage>();
                Assert.Same(page, App.Selected);
                Assert.Null(App.Page<YahooBuddyPage>());
                Assert.Equal("yalice", App.Field<Control>(page, "txtID").Text);
                Assert.Equal("alice123", App.Field<Control>(page, "txtPassword").Text);
                Assert.True(App.Field<CheckBox>(page, "chkInvisible").Checked);
                Assert.True(YahooLogin("yalice", "alice123"));
                // Signing in again without Invisible overwrites the remembered choice.
                Assert.False(VelsanixUtil.YahooInvisibleChoice);
            });
        }

        [Fact]
        public void StatusTexts_MineReachesBuddies_TheirsShowInTheYahooList()
        {
            Run(server =>
            {
                using (Peer bob = YahooPeer(server, "bob", "ybob", "bob123"))
                {
                    // Bob's status text is set before alice signs in, so it reaches her as part of
                    // the list.
                    bob.Send(8, 20, "on the road");
                    Assert.True(YahooLogin("yalice", "alice123"));
                    Assert.Equal(new[] { "[Friends]", "ybob:1:on the road" }, Rows(BuddyList));

                    // Bob first gets yalice's arrival as type 5. Clear drops it, so Got below
                    // reads the message produced by the status change.
                    Assert.NotNull(bob.Expect(5, 2));   // yalice came online
                    bob.Clear();
                    BuddyPage page = YahooBuddyPage.Instance;
                    App.Field<Control>(page, "txtStatus").Text = "in a meeting";
                    App.Click(App.Field<Control>(page, "btnStatusOK"));
                    Message m = Got(bob, 5, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(m.Data));
                    // Type 5 carries the ID, then 1, then the new status text.
                    Assert.Equal(1, SerializerHelper.ReadInt(m.Data));
                    Assert.Equal("in a meeting", SerializerHelper.ReadString(m.Data));

                    bob.Send(8, 20, "back home");
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("ybob:1:back home"), 5000), string.Join(",", Rows(BuddyList)));
                }
            });
        }

        [Fact]
        public void OfflineMessages_OpenTheChatPageAtTheNextLogIn()
        {
            Run(server =>
            {
                using (Peer bob = YahooPeer(server, "bob", "ybob", "bob123"))
                {
                    // Both messages are sent while yalice is signed out, so the server queues them
                    // instead of delivering them.
                    bob.Send(3, 20, "ybob", "yalice", "first");
                    bob.Send(3, 20, "ybob", "yalice", "second");
                    Assert.True(server.WaitForLog("type=3 cmd=20", 3000));
                    Assert.Null(ChatPageOf("ybob"));

                    Assert.True(YahooLogin("yalice", "alice123"));
                    Assert.True(App.WaitFor(() => ChatPageOf("ybob") != null && ChatText(ChatPageOf("ybob")).Contains("second"), 5000));
                    string text = ChatText(ChatPageOf("ybob"));
                    // The header containing "ybob (" comes first, then "first", then "second", so
                    // the queue is shown in sending order.
                    Assert.True(text.IndexOf("ybob (") < text.IndexOf("first") && text.IndexOf("first") < text.IndexOf("second"), text);
                }
            });
        }

        [Fact]
        public void AddRequest_ShowsAddKey_AddingBackMakesEachOthersContact_AddContactQueuesForOffline()
        {
            Run(server =>
            {
                // Adds two accounts to the server's data file before their peers sign in; each
                // line reads account, ID and password.
                File.AppendAllText(Path.Combine(server.DataFolder, "yahoo.txt"), "account|ycarol|carol123\naccount|ydan|dan123\n");
                Assert.True(YahooLogin("yalice", "alice123"));
                using (Peer carol = YahooPeer(server, "carol", "ycarol", "carol123"))
                {
                    // Type 77 names the target and the group the sender files them under, here
                    // "Pals".
                    carol.Send(77, 20, "yalice", "Pals");
                    Form bubble = null;
                    // Captures the bubble inside the lambda so it can be clicked once found.
                    Assert.True(App.WaitFor(() => (bubble = Bubble(Res("General_sAdd"))) != null, 5000));

                    string nick = null;
                    // OnDialog answers the add-friend form when it opens. It records the nick that
                    // was filled in from the request, then chooses Friends and adds.
                    App.OnDialog = f =>
                    {
                        nick = App.Field<Control>(f, "txtNick").Text;
                        App.Field<Control>(f, "cmbGroupName").Text = "Friends";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                    };
                    App.Click(bubble.Controls["btnLeftSoftKey"]);
                    Assert.Equal("ycarol", nick);
                    Assert.Equal(Res("General_sVelsanix") + "|" + Res("frmAddFriend_sAddFriendSuccess"), App.Dialogs.Last());

                    Message back = Got(carol, 77, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(back.Data));
                    string data = File.ReadAllText(Path.Combine(server.DataFolder, "yahoo.txt"));
                    // Both directions are stored: carol's entry uses her group Pals, and alice's
                    // uses the Friends group she chose.
                    Assert.Contains("contact|ycarol|Pals|yalice", data);
                    Assert.Contains("contact|yalice|Friends|ycarol", data);
                    // Added as the code does: offline in the chosen group, until its next status change.
                    Assert.Contains("ycarol:0:", Rows(BuddyList));

                    // Add contact from the menu: ydan is offline, so the request waits for him.
                    App.OnDialog = f =>
                    {
                        // "YDan" shows as "ydan" in the list, so typed IDs are lowercased.
                        App.Field<Control>(f, "txtNick").Text = "YDan";
                        App.Field<Control>(f, "cmbGroupName").Text = "Work";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                    };
                    Menu("mnuContactsAddContact").PerformClick();
                    Assert.Contains("[Work]", Rows(BuddyList));
                    Assert.Contains("ydan:0:", Rows(BuddyList));
                    // Because ydan is offline, the server writes a request line for him rather
                    // than delivering the request.
                    Assert.True(App.WaitFor(() => File.ReadAllText(Path.Combine(server.DataFolder, "yahoo.txt")).Contains("request|ydan|yalice|Work"), 3000));
                }
            });
        }

        [Fact]
        public void Invite_AsksFirst_YesSendsTheInviteToEachContact_ServerDropShowsItsMessage()
        {
            Run(server =>
            {
                using (Peer bob = YahooPeer(server, "bob", "ybob", "bob123"))
                {
                    Assert.True(YahooLogin("yalice", "alice123"));
                    // A No answer to the invite question must send nothing, checked by the absence
                    // of cmd=12 after pumping.
                    App.Answers.Enqueue(DialogResult.No);
                    Menu("mnuContactsInvite").PerformClick();
                    Assert.Equal(Res("General_sVelsanix") + "|" + string.Format(Res("BuddyPage_sInviteFriend"), "Yahoo!"), App.Dialogs.Last());
                    App.Pump(300);
                    Assert.DoesNotContain("cmd=12", server.Log);

                    // No answer is queued this time, and the invite goes out as an ordinary type 3
                    // chat message to each contact.
                    Menu("mnuContactsInvite").PerformClick();
                    Message m = Got(bob, 3, 2, server);
                    Assert.Equal("yalice", SerializerHelper.ReadString(m.Data));
                    SerializerHelper.ReadString(m.Data);
                    Assert.StartsWith("yalice invites you to Velsanix", SerializerHelper.ReadString(m.Data));

                    // The same Yahoo ID signed in elsewhere drops this one.
                    PeerYahooLogin(bob, "yalice", "alice123", server);
                    Assert.True(App.WaitFor(() => App.Page<YahooLoginPage>() != null, 5000));
                    Assert.Null(App.Page<YahooBuddyPage>());
                    Assert.Same(App.Page<YahooLoginPage>(), App.Selected);
                    Assert.NotNull(Popup(string.Format(Res("BonusService_sDisconnected"), "Yahoo!")));
                }
            });
        }
        #endregion

        #region Rules
        /// <summary>The stand-in sends the full list only when the client's cached checksum differs, and keeps offline messages in order until the next sign-in, once.</summary>
        [Fact]
        public void Server_ListOnlyOnChecksumChange_OfflineQueueDeliveredOnceInOrderAndKeptOnDisk()
        {
            // Uses App.Run with its own TestServer rather than Run, because this test needs no
            // client login and must stop and restart the server.
            App.Run(() =>
            {
                using (TestServer server = new TestServer())
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // The first sign-in with checksum -1 receives the list as type 6, then the
                    // checksum as type 56, then type 55.
                    bob.Send(61, 20, B64("ybob"), B64("bob123"), 1, "", -1);
                    Got(bob, 6, 2, server);
                    int sum = SerializerHelper.ReadInt(Got(bob, 56, 2, server).Data);
                    Got(bob, 55, 2, server);
                    // Bob signs out so that alice's messages are queued instead of delivered live.
                    bob.Send(28, 20, "ybob");

                    using (Peer alice = YahooPeer(server, "alice", "yalice", "alice123"))
                    {
                        alice.Send(3, 20, "yalice", "ybob", "one");
                        alice.Send(3, 20, "yalice", "ybob", "two");
                        // A message to an unknown ID is dropped, not queued, as the file check
                        // below confirms.
                        alice.Send(3, 20, "yalice", "nobody", "lost");
                        Assert.True(server.WaitForLog("type=3 cmd=20", 3000));
                        Assert.Null(bob.Expect(3, 2, 500));
                    }
                    Assert.Contains("offline|ybob|yalice|", File.ReadAllText(Path.Combine(server.DataFolder, "yahoo.txt")));
                    Assert.DoesNotContain("nobody", File.ReadAllText(Path.Combine(server.DataFolder, "yahoo.txt")));

                    // Restarted server, same checksum: no list, the queue in order, then nothing more.
                    server.Stop();
                    server.Start(server.Port);
                    using (Peer bob2 = Peer.LoggedIn(server.Port, "bob", "bob"))
                    {
                        // Sending back the same checksum gets it echoed as type 56 and no type 6
                        // list.
                        bob2.Send(61, 20, B64("ybob"), B64("bob123"), 1, "", sum);
                        Got(bob2, -5, 2, server);
                        Assert.Equal(sum, SerializerHelper.ReadInt(Got(bob2, 56, 2, server).Data));
                        Assert.Null(bob2.Expect(6, 2, 300));
                        foreach (string text in new[] { "one", "two" })
                        {
                            Message m = Got(bob2, 32, 2, server);
                            Assert.Equal("yalice", SerializerHelper.ReadString(m.Data));
                            SerializerHelper.ReadString(m.Data);
                            Assert.Equal(text, SerializerHelper.ReadString(m.Data));
                        }
                        // After both queued messages, nothing else comes, so delivery empties the
                        // queue.
                        Assert.Null(bob2.Expect(32, 2, 300));
                        bob2.Send(28, 20, "ybob");
                        // A different checksum, sum + 1, brings the full list back, and the
                        // already delivered queue is not sent a second time.
                        bob2.Send(61, 20, B64("ybob"), B64("bob123"), 1, "", sum + 1);
                        Got(bob2, 6, 2, server);
                        Assert.Null(bob2.Expect(32, 2, 300));
                    }
                }
            });
        }
        #endregion
    }
}
