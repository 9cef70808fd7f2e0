/*
 * These tests drive the program's own pages through the App helpers, one job at a time, against
 * the TestServer that Run hands to each test's callback. Peer clients log in beside the program as
 * the other users, so presence, status text, chats and buzzes can be checked from both ends. State
 * is shared across steps: the Velsanix registry key, the static VelsanixUtil settings, the single
 * buddy page from GetInstance and the server's account list. Order matters, because peers are
 * connected before alice logs in when the test needs them online first, and the buddy page is only
 * read after LogIn.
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
    /// The core jobs (log in, register, buddy list, my status, chat, log out, connection lost)
    /// through the program's own pages against the server stand-in, then the rules they rest on.
    /// </summary>
    public class CoreJobsTests
    {
        #region Helpers
        /// <summary>
        /// The list is looked up again on every access through GetInstance, so a test that logs out
        /// and back in reads the current page's list, not one held from before.
        /// </summary>
        private static ListBoxPlus BuddyList
        {
            get { return App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies"); }
        }

        /// <summary>
        /// Group header rows are skipped by the Buddy check. If a nick appears twice, the later row
        /// wins, and if it is absent the selection is left as it was.
        /// </summary>
        private static void Select(string nick)
        {
            ListBoxPlus list = BuddyList;
            for (int i = 0; i < list.Items.Count; i++)
                if (list.Items[i] is Buddy && ((Buddy)list.Items[i]).Nick == nick)
                    list.SelectedIndex = i;
            // The list has to take in the new index before a caller reads its selected buddy, as
            // the view-detail step does right after Select.
            list.UpdateSelectedItem();
            App.Pump();
        }

        /// <summary>Logs in through the login page; on failure the dialogs, pages and server log tell why.</summary>
        private static void LogIn(TestServer server, string user, bool invisible = false)
        {
            // Each account's password is its user name, the same as in the Peer logins throughout.
            bool ok = App.Login(user, user, invisible);
            // The message puts VelsanixUtil.ServerPort beside server.Port, so a failure shows at
            // once whether the program was aimed at this test's server.
            Assert.True(ok, "login of " + user + " failed; port " + VelsanixUtil.ServerPort + "/" + server.Port + "; pages " + string.Join(",", App.Pages<TabPage>().Select(x => x.GetType().Name))
                + "; dialogs " + string.Join(" / ", App.Dialogs) + "\n" + server.Log + string.Join("\n", App.Errors));
        }

        #endregion

        #region Log in
        [Fact]
        public void LogIn_FailsWithMessage_SendsNothingWhenEmpty_SucceedsToBuddyPage()
        {
            // Everything the test checks happens inside this callback, which receives the running
            // server.
            Run(server =>
            {
                // A password remembered in plain text before is still read.
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Velsanix").SetValue("HostPassword", "alice");
                // A value written straight to the registry reads back unchanged, so older settings
                // stay usable.
                Assert.Equal("alice", VelsanixUtil.HostPassword);

                // Empty password: nothing is sent, the page stays.
                Assert.False(App.Login("alice", "", ms: 1000));
                Assert.DoesNotContain("type=-1", server.Log);

                Assert.False(App.Login("alice", "wrong"));
                // Dialogs are recorded as caption and text joined by a bar, so EndsWith matches
                // the text whatever the caption.
                Assert.Contains(App.Dialogs, d => d.EndsWith("|" + Res("VelsanixLogInPage_sLogInFail")));
                Assert.NotNull(App.Page<VelsanixLoginPage>());
                Assert.Contains("login of alice failed", server.Log);

                // A capitalised id with a trailing space still reaches alice's account with
                // password alice, as the full name check below confirms.
                Assert.True(App.Login("Alice ", "alice"));
                Assert.Null(App.Page<VelsanixLoginPage>());
                // The password is remembered, but not as plain text in the registry.
                Assert.Equal("alice", VelsanixUtil.HostPassword);
                // After a successful login, the stored value no longer holds the password in plain
                // form, yet HostPassword above still returns it.
                Assert.DoesNotContain("alice", (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Velsanix").GetValue("HostPassword"));
                Assert.NotNull(App.Page<YahooLoginPage>());
                // GetServerIP, then the login on the connection it names.
                Assert.True(server.Log.IndexOf("type=-1 cmd=-1") < server.Log.LastIndexOf("type=1027 cmd=13"));
                // The full name only arrives after login, so the check polls for up to five
                // seconds.
                Assert.True(App.WaitFor(() => VelsanixBuddyPage.GetInstance().FullName == "Alice Archer", 5000));
            });
        }

        [Fact]
        public void LogIn_Invisible_HidesMe_ThenAvailableAndStatusTextReachOnlyWhoHasMe()
        {
            Run(server =>
            {
                // Both peers are connected before alice, so they are already online when her state
                // changes.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                {
                    LogIn(server, "alice", true);
                    Assert.True(server.WaitForLog("login of alice (invisible)", 3000));
                    // Expect gives null when nothing comes within the wait. Here that shows bob
                    // gets no (15, 1) while alice logs in invisible.
                    Assert.Null(bob.Expect(15, 1, 1000));

                    // Status menu: Available.
                    App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuStatusAvail").PerformClick();
                    // The data is read in order: first the nick, then the number. Reading in
                    // another order would mix the fields.
                    Message online = Got(bob, 15, 1, server);
                    Assert.Equal("alice", SerializerHelper.ReadString(online.Data));
                    // The number is 1 after Available and 0 after Invisible, as the end of this
                    // test shows.
                    Assert.Equal(1, SerializerHelper.ReadInt(online.Data));
                    // With it comes the status text alice had ("Available").
                    Assert.NotNull(bob.Expect(8, 1, 2000));

                    // Status text, sent with the OK button.
                    App.Field<Control>(VelsanixBuddyPage.GetInstance(), "txtStatus").Text = "at lunch";
                    App.Click(App.Field<Control>(VelsanixBuddyPage.GetInstance(), "btnStatusOK"));
                    Message text = Got(bob, 8, 1, server);
                    Assert.Equal("alice", SerializerHelper.ReadString(text.Data));
                    Assert.Equal("at lunch", SerializerHelper.ReadString(text.Data));

                    // A paste from the box's menu stops at its 100 characters.
                    Clipboard.SetDataObject(new string('x', 120));
                    // Index 4 is the paste entry of the box's context menu, so this step depends
                    // on that menu's order.
                    App.Field<Control>(VelsanixBuddyPage.GetInstance(), "txtStatus").ContextMenu.MenuItems[4].PerformClick();
                    App.Click(App.Field<Control>(VelsanixBuddyPage.GetInstance(), "btnStatusOK"));
                    text = Got(bob, 8, 1, server);
                    // This read skips the nick, so that the next read is the status text.
                    SerializerHelper.ReadString(text.Data);
                    // 120 characters are pasted, but only 100 arrive.
                    Assert.Equal(100, SerializerHelper.ReadString(text.Data).Length);

                    // Invisible again: bob sees alice go offline; eve (no alice in her list) hears nothing.
                    App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuStatusInvis").PerformClick();
                    Message gone = Got(bob, 15, 1, server);
                    SerializerHelper.ReadString(gone.Data);
                    Assert.Equal(0, SerializerHelper.ReadInt(gone.Data));
                    // Eve never added alice, so she gets neither the (15, 1) nor the (8, 1)
                    // message.
                    Assert.Null(eve.Expect(15, 1, 500));
                    Assert.Null(eve.Expect(8, 1, 100));
                }
            });
        }
        #endregion

        #region Register
        [Fact]
        public void Register_ChecksFields_NewNameFillsLoginPage_TakenNameFails()
        {
            Run(server =>
            {
                // Each call is one registration attempt: all four fields are set, then Register is
                // clicked.
                Action<Form, string, string, string, string> fill = (f, id, pass, again, name) =>
                {
                    App.Field<Control>(f, "txtVelsanixID").Text = id;
                    App.Field<Control>(f, "txtPassword").Text = pass;
                    App.Field<Control>(f, "txtPassConfirm").Text = again;
                    App.Field<Control>(f, "txtFullName").Text = name;
                    App.Field<MenuItem>(f, "mnuRegister").PerformClick();
                };
                // The handler runs on the registration form. Its attempts fail in turn on an empty
                // full name, a confirmation that does not match and a taken name, then succeed
                // with Zed.
                App.OnDialog = f =>
                {
                    fill(f, "zed", "pw", "pw", "");
                    fill(f, "zed", "pw", "px", "Zed Zane");
                    fill(f, "alice", "pw", "pw", "Alice Again");
                    // The taken-name attempt waits for a server reply. Waiting for three dialogs
                    // keeps its error ahead of the final success in the recorded list.
                    App.WaitFor(() => App.Dialogs.Count == 3, 5000);
                    fill(f, "Zed", "pw", "pw", "Zed Zane");
                };
                App.Click(App.Field<Control>(App.Page<VelsanixLoginPage>(), "llblRegister"));

                // Assert.Equal compares sequences, so both the texts and their order must match.
                Assert.Equal(new[]
                {
                    Res("General_sError") + "|" + Res("frmRegister_msgEmptyNick"),
                    Res("General_sError") + "|" + Res("frmRegister_msgNotMatchPass"),
                    Res("General_sVelsanix") + "|" + string.Format(Res("frmRegister_sRegisterFail"), "alice"),
                    Res("General_sVelsanix") + "|" + Res("frmRegister_sRegisterSuccess"),
                }, App.Dialogs);
                // The account is stored as zed although Zed was typed.
                Assert.Contains("user zed", server.Accounts);
                VelsanixLoginPage login = App.Page<VelsanixLoginPage>();
                // After success, the login page is filled with the new id in lower case and its
                // password.
                Assert.Equal("zed", App.Field<Control>(login, "txtVelsanixID").Text);
                Assert.Equal("pw", App.Field<Control>(login, "txtPassword").Text);
                // Registering leaves the program disconnected, so the user still has to log in.
                Assert.False(App.Connected);
            });
        }
        #endregion

        #region Buddy list
        [Fact]
        public void BuddyList_GroupsPresenceShowOfflineCollapseDetail()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // Bob sets his status text before alice logs in. ClearCache makes her list
                    // come from the server rather than a cache.
                    bob.Send(8, 2, "busy");
                    App.ClearCache("alice");
                    LogIn(server, "alice");
                    // Offline buddies are shown at first; Show offline hides them and shows them again.
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Count == 4, 5000), string.Join(",", Rows(BuddyList)));
                    Assert.Equal(new[] { "[Friends]", "bob:1:busy", "carol:0:", "[Work]" }, Rows(BuddyList));
                    // The menu item toggles: this click hides offline buddies, and the second
                    // click further down shows them again.
                    App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuContactsShowOffline").PerformClick();
                    Assert.Equal(new[] { "[Friends]", "bob:1:busy", "[Work]" }, Rows(BuddyList));

                    // Carol comes online, bob goes offline, while only online buddies are shown.
                    using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                    {
                        Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("carol:1:"), 5000), string.Join(",", Rows(BuddyList)));
                        bob.Logout();
                        // While offline buddies are hidden, bob's row disappears entirely rather
                        // than turning to state 0.
                        Assert.True(App.WaitFor(() => !Rows(BuddyList).Any(r => r.StartsWith("bob:")), 5000), string.Join(",", Rows(BuddyList)));
                    }
                    App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuContactsShowOffline").PerformClick();
                    // Either row passes, so the test does not fix whether bob's old status text is
                    // kept once he is offline.
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("bob:0:busy") || Rows(BuddyList).Contains("bob:0:"), 5000), string.Join(",", Rows(BuddyList)));

                    // Collapse Friends with a tap on its header.
                    BuddyList.SelectedIndex = 0;
                    BuddyList.UpdateSelectedItem();
                    GroupPlus header = App.Field<GroupPlus>(BuddyList, "group");
                    // Collapsing hides Friends' members but keeps both headers. Normal brings them
                    // back so that Select can find carol.
                    header.Status = GroupStatus.Collapsed;
                    App.Pump();
                    Assert.Equal(new[] { "[Friends]", "[Work]" }, Rows(BuddyList));
                    header.Status = GroupStatus.Normal;
                    App.Pump();

                    // View detail of carol.
                    Select("carol");
                    App.Field<MenuItem>(App.Field<BuddyPlus>(BuddyList, "buddy"), "mnuViewDetail").PerformClick();
                    // The notification is reached through a static field and its Text property by
                    // reflection.
                    object ntf = App.Field<object>(typeof(VelsanixUtil), "ntfNotify");
                    Assert.Contains("Carol Cooper", (string)ntf.GetType().GetProperty("Text").GetValue(ntf, null));
                }
            });
        }

        [Fact]
        public void BuddyList_CachedWhenChecksumMatches_AndMessagesStillFindTheBuddy()
        {
            Run(server =>
            {
                // After a fresh download the cached list must have a checksum, which the test
                // expects to differ from -1.
                App.ClearCache("alice");
                LogIn(server, "alice");
                App.WaitFor(() => Rows(BuddyList).Count > 0, 5000);
                int sum = VelsanixUtil.GetBuddyListCheckSum(0, "alice");
                Assert.NotEqual(-1, sum);
                // Logging out frees the alice account for the Peer logins below.
                App.Logout();

                // The server skips the full list (6,1) for a matching checksum, sends it otherwise.
                using (Peer p = Peer.LoggedIn(server.Port, "alice", "alice", checksum: sum))
                {
                    // With the matching checksum, (55, 1) still arrives but no full list does
                    // within 300 ms.
                    Assert.NotNull(p.Expect(55, 1));
                    Assert.Null(p.Expect(6, 1, 300));
                }
                // Any other checksum, here one more than the real one, brings the full list.
                using (Peer p = Peer.LoggedIn(server.Port, "alice", "alice", checksum: sum + 1))
                    Assert.NotNull(p.Expect(6, 1));

                // The program logs in with its cached list and still knows bob when he writes.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // This login sends the cached checksum, so the program works from its stored
                    // list.
                    LogIn(server, "alice");
                    Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("bob:1:"), 5000), string.Join(",", Rows(BuddyList)));
                    // A message from a buddy taken from the cached list must still open a chat
                    // page.
                    bob.Chat("alice", "still there?");
                    Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000));
                    Assert.Contains("still there?", ChatText(App.Page<VelsanixChatPage>()));
                }
            });
        }
        #endregion

        #region Chat
        [Fact]
        public void Chat_SendReceiveSmileyBuzz_PageOpensByItself_VibratesWhenNotSelected()
        {
            Run(server =>
            {
                // The two settings are saved here and restored in finally, so later tests see the
                // original values.
                bool vibrate = VelsanixUtil.NotificationVibrate, popup = VelsanixUtil.NotificationPopup;
                VelsanixUtil.NotificationVibrate = true;
                VelsanixUtil.NotificationPopup = false;
                try
                {
                    using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                    {
                        LogIn(server, "alice");
                        Assert.True(App.WaitFor(() => Rows(BuddyList).Contains("bob:1:"), 5000), string.Join(",", Rows(BuddyList)));

                        // An incoming message opens the page by itself; not selected, so it vibrates.
                        Led led = App.Field<Led>(typeof(VelsanixUtil), "led");
                        // The first known smiley code is sent, and ChatText shows it as [img].
                        string smiley = TreeDict.Instance.Codes.First();
                        bob.Chat("alice", "hello " + smiley);
                        // Both conditions are polled together. LED 1 being on is the vibration,
                        // which comes because the new page is not selected.
                        Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null && led.GetLedStatus(1) == Led.LedState.On, 5000), "page " + (App.Page<VelsanixChatPage>() != null) + ", led " + led.GetLedStatus(1));
                        VelsanixChatPage page = App.Page<VelsanixChatPage>();
                        Assert.NotSame(page, App.Selected);
                        Assert.Contains("bob: hello [img]", ChatText(page));

                        // Send from the page, as the user does.
                        App.Tabs.SelectedTab = page;
                        App.Field<Control>(page, "txtChat").Text = "hi bob";
                        App.Field<MenuItem>(page, "mnuSend").PerformClick();
                        // The message data holds the sender, one field this test skips, and then
                        // the text.
                        Message m = Got(bob, 3, 1, server);
                        Assert.Equal("alice", SerializerHelper.ReadString(m.Data));
                        SerializerHelper.ReadString(m.Data);
                        Assert.Equal("hi bob", SerializerHelper.ReadString(m.Data));
                        Assert.Contains("alice: hi bob", ChatText(page));

                        // An empty text is not sent.
                        App.Field<MenuItem>(page, "mnuSend").PerformClick();
                        // The box is empty after the earlier send, so this click must send nothing
                        // within 300 ms.
                        Assert.Null(bob.Expect(3, 1, 300));

                        // Buzz both ways.
                        App.Field<MenuItem>(page, "mnuMenuBuzz").PerformClick();
                        Assert.NotNull(bob.Expect(27, 1));
                        string before = ChatText(page);
                        // The buzz names sender and receiver. Only the growth of the chat text is
                        // checked, not the wording of the line.
                        bob.Send(27, 2, "bob", "alice");
                        Assert.True(App.WaitFor(() => ChatText(page).Length > before.Length, 5000), "no buzz line: " + before + server.Log);
                    }
                }
                finally
                {
                    // Restoring in finally happens even when an assertion above fails.
                    VelsanixUtil.NotificationVibrate = vibrate;
                    VelsanixUtil.NotificationPopup = popup;
                }
            });
        }

        [Fact]
        public void Chat_OfflineMessagesShownAtNextLogIn()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // Alice is offline, so the server logs type=3 cmd=2 for this message.
                    bob.Chat("alice", "while you were out");
                    Assert.True(server.WaitForLog("type=3 cmd=2", 3000));
                }
                // Once bob disconnects, the server lists the message waiting as offline bob.
                Assert.True(App.WaitFor(() => server.Accounts.Contains("offline bob"), 3000));

                LogIn(server, "alice");
                Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000), server.Log);
                Assert.Contains("while you were out", ChatText(App.Page<VelsanixChatPage>()));
                // Delivering it at login removes that entry while alice's account stays.
                Assert.True(App.WaitFor(() => server.Accounts.Contains("user alice") && !server.Accounts.Contains("offline bob"), 3000));
            });
        }
        #endregion

        #region Log out, connection lost
        [Fact]
        public void LogOut_TellsServer_BackToLoginPage_ShowsCost()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    LogIn(server, "alice");
                    // Clear drops what bob received so far, so the next Got reads the message the
                    // logout caused.
                    bob.Clear();
                    App.Logout();
                    Assert.NotNull(App.Page<VelsanixLoginPage>());
                    Assert.Null(App.Page<VelsanixBuddyPage>());
                    Assert.True(server.WaitForLog("type=43 cmd=2", 3000), server.Log);
                    Assert.True(server.WaitForLog("logout of alice", 3000));
                    string cost = Res("General_sCost");
                    // General_sCost holds a placeholder, so only the text before its first brace
                    // is matched. The resource must contain a brace, or Substring gets -1 and
                    // throws.
                    Assert.Contains(App.Dialogs, d => d.StartsWith("Velsanix for PPC|" + cost.Substring(0, cost.IndexOf('{'))));
                    // Bob sees alice go offline.
                    Message gone = Got(bob, 15, 1, server);
                    Assert.Equal("alice", SerializerHelper.ReadString(gone.Data));
                    Assert.Equal(0, SerializerHelper.ReadInt(gone.Data));
                }
            });
        }

        [Fact]
        public void ConnectionLost_BackToLoginPage()
        {
            Run(server =>
            {
                LogIn(server, "alice");
                // Stopping the server cuts the program's connection. The program is given up to
                // ten seconds to notice and return to the login page.
                server.Stop();
                Assert.True(App.WaitFor(() => App.Page<VelsanixLoginPage>() != null, 10000));
                Assert.Null(App.Page<VelsanixBuddyPage>());
                Assert.False(App.Connected);
                // The loss is reported through a visible notification form, not a dialog.
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is frmNotification && f.Visible);
                // The server is back: logging in works again.
                server.Start(server.Port);
                LogIn(server, "alice");
            });
        }
        #endregion
    }
}
