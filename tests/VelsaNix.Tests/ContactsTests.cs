/*
 * Drives the contact features through the buddy page and its dialogs. The program is logged in
 * against the TestServer that Jobs.Run supplies, and Peer clients play the other users. Helpers
 * find rows, menus and inputs by their private field names, and they turn the buddy list into
 * short strings, "[group]" or "nick:status" with the status as an int, so each test compares plain
 * lists. Modal forms are answered through App.OnDialog and confirmations through App.Answers, both
 * set before the click that opens them. Results are checked on the page, in what the Peers
 * receive, and in server.Accounts or server.Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The contact jobs (add a friend and answer a request, organise, broadcast, ignore list,
    /// edit profile, search) through the program's own pages against the server stand-in, then
    /// the rules they rest on.
    /// </summary>
    public class ContactsTests
    {
        #region Helpers
        private static ListBoxPlus BuddyList
        {
            // Reads the buddy page singleton's private lstBuddies afresh on each use, so it always
            // sees the current list.
            get { return App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies"); }
        }

        /// <summary>Rows of the buddy list as shown: "[group]" or "nick:status".</summary>
        private static List<string> Rows()
        {
            List<string> rows = new List<string>();
            foreach (SmartListItem item in BuddyList.Items)
            {
                // Groups and buddies share one flat list, with each buddy after its group's row,
                // so expected lists read like "[Friends]", "bob:0", "carol:0". The status is 0
                // before a buddy shows online and 1 after, as the add-friend test expects.
                if (item is Group) rows.Add("[" + ((Group)item).Name + "]");
                else rows.Add(((Buddy)item).Nick + ":" + (int)((Buddy)item).Status);
            }
            return rows;
        }

        /// <summary>Selects a row (buddy nick or "[group]") as a tap does.</summary>
        private static void Select(string row)
        {
            ListBoxPlus list = BuddyList;
            // Every match sets SelectedIndex, so if a row appears twice the last match wins. A row
            // that is not found leaves the selection as it was.
            for (int i = 0; i < list.Items.Count; i++)
            {
                object item = list.Items[i];
                if ((item is Buddy && ((Buddy)item).Nick == row) || (item is Group && "[" + ((Group)item).Name + "]" == row))
                    list.SelectedIndex = i;
            }
            // Calls UpdateSelectedItem, as a tap would, then Pump runs the queued UI work before a
            // menu is clicked.
            list.UpdateSelectedItem();
            App.Pump();
        }

        private static void BuddyMenu(string nick, string menu)
        {
            Select(nick);
            // Buddy menus hang on the list's private buddy control and group menus on its group
            // control, so the row has to be selected first.
            App.Field<MenuItem>(App.Field<BuddyPlus>(BuddyList, "buddy"), menu).PerformClick();
        }

        private static void GroupMenu(string group, string menu)
        {
            Select("[" + group + "]");
            App.Field<MenuItem>(App.Field<GroupPlus>(BuddyList, "group"), menu).PerformClick();
        }

        private static void Menu(string menu)
        {
            App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), menu).PerformClick();
            App.Pump();
        }

        /// <summary>Fills the input of the open notification bubble and presses its left key.</summary>
        private static void Submit(string value)
        {
            Form bubble = null;
            // Takes the last visible NotificationWithSoftKeys form that holds a text box, so a
            // bubble that only shows a message is never chosen. The assignment inside the lambda
            // carries the form out of WaitFor. The wait fails after 3000 ms with "no bubble open".
            Assert.True(App.WaitFor(() => (bubble = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Name == "NotificationWithSoftKeys" && f.Visible && Inputs(f).Count > 0)) != null, 3000), "no bubble open");
            Inputs(bubble)[0].Text = value;
            // The left soft key submits the typed value.
            App.Click(bubble.Controls["btnLeftSoftKey"]);
        }

        /// <summary>
        /// Collects text boxes depth first at every nesting level, in control order. Submit uses
        /// the first one.
        /// </summary>
        private static List<TextBox> Inputs(Control c)
        {
            List<TextBox> list = new List<TextBox>();
            foreach (Control child in c.Controls)
            {
                if (child is TextBox) list.Add((TextBox)child);
                list.AddRange(Inputs(child));
            }
            return list;
        }

        /// <summary>
        /// Dialogs are recorded as caption|text, so matching the ending ignores the caption. Any
        /// args are put into the resource text first.
        /// </summary>
        private static bool Said(string key, params object[] args)
        {
            string text = string.Format(Res(key), args);
            return App.Dialogs.Any(d => d.EndsWith("|" + text));
        }

        private static void Login(string user, string password)
        {
            // Calls App.ClearCache for the user before every login. It then waits up to 5000 ms
            // for at least one list row, so the tests never start on an empty list.
            App.ClearCache(user);
            // On failure the message lists every recorded dialog.
            Assert.True(App.Login(user, password), "login failed: " + string.Join("\n", App.Dialogs));
            Assert.True(App.WaitFor(() => Rows().Count > 0, 5000), "empty list");
        }

        #endregion

        #region Add a friend
        [Fact]
        public void AddFriend_ChecksFields_AskedUserAccepts_ListShowsRealStatus()
        {
            Run(server =>
            {
                Login("alice", "alice");
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                {
                    // One handler makes three tries on the add form: an empty nick, bob who is
                    // already listed, then " Eve ", which ends up added as eve.
                    App.OnDialog = f =>
                    {
                        // Empty nick, then a buddy already listed, then a new one.
                        App.Field<ComboBox>(f, "cmbGroupName").Text = "Friends";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                        App.Field<Control>(f, "txtNick").Text = "bob";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                        App.Field<Control>(f, "txtNick").Text = " Eve ";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                    };
                    Menu("mnuContactsAddContact");
                    Assert.True(Said("frmAddFriend_sEmptyFields"));
                    Assert.True(Said("frmAddFriend_sAlreadyAdd"));
                    Assert.True(Said("frmAddFriend_sAddFriendSuccess"));
                    // eve is listed at once with status 0, before she answers.
                    Assert.Contains("eve:0", Rows());

                    // Eve is asked and accepts; alice's list shows her online.
                    Message ask = Got(eve, 1009, 1001, server);
                    Assert.Equal("alice", SerializerHelper.ReadString(ask.Data));
                    // eve accepts with true, the asker's nick and the group.
                    eve.Send(1010, 1001, true, "alice", "Friends");
                    Assert.True(App.WaitFor(() => Rows().Contains("eve:1"), 5000), string.Join(",", Rows()));
                    // server.Accounts holds the saved accounts as text. A group line gives the
                    // name and then its buddies, separated by tabs.
                    Assert.Contains("group Friends\tbob\tcarol\teve", server.Accounts);
                }

                // Amy refuses: alice is told.
                using (Peer amy = Peer.LoggedIn(server.Port, "amy", "amy"))
                {
                    App.OnDialog = f =>
                    {
                        App.Field<Control>(f, "txtNick").Text = "amy";
                        App.Field<ComboBox>(f, "cmbGroupName").Text = "Work";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                    };
                    Menu("mnuContactsAddContact");
                    Got(amy, 1009, 1001, server);
                    amy.Send(1010, 1001, false, "alice", "");
                    Assert.True(App.WaitFor(() => Said("frmAddFriend_sAddFriendFail", "amy"), 5000), string.Join("\n", App.Dialogs));
                    // Looks only at the text before "user bob", which in this data holds alice's
                    // record, to show that the refusal saved nothing for her.
                    Assert.DoesNotContain("amy", server.Accounts.Substring(0, server.Accounts.IndexOf("user bob")));
                }
            });
        }

        [Fact]
        public void AddRequest_YesOpensFormInAnswerMode_NoRefuses_KnownAskerAnsweredByItself()
        {
            Run(server =>
            {
                Login("alice", "alice");
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                using (Peer amy = Peer.LoggedIn(server.Port, "amy", "amy"))
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    string nick = null;
                    // Records the nick that the add form opens with, then files the asker under
                    // Work.
                    App.OnDialog = f =>
                    {
                        nick = App.Field<Control>(f, "txtNick").Text;
                        App.Field<ComboBox>(f, "cmbGroupName").Text = "Work";
                        App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                    };
                    // eve's request reaches alice as 1009/1002, and alice's answer returns to eve
                    // as 1010/1001.
                    eve.Send(1009, 1002, "alice", "Friends");
                    Message answer = Got(eve, 1010, 1001, server);
                    Assert.Equal("eve", nick);
                    // A yes answer carries true, alice's nick and her full name, read in that
                    // order.
                    Assert.True(SerializerHelper.ReadBoolean(answer.Data));
                    Assert.Equal("alice", SerializerHelper.ReadString(answer.Data));
                    Assert.Equal("Alice Archer", SerializerHelper.ReadString(answer.Data));
                    Assert.True(App.WaitFor(() => Rows().Contains("eve:1"), 5000), string.Join(",", Rows()));
                    Assert.Contains("group Work\teve", server.Accounts);

                    // No refuses.
                    App.Answers.Enqueue(DialogResult.No);
                    amy.Send(1009, 1002, "alice", "Friends");
                    Message no = Got(amy, 1010, 1001, server);
                    Assert.False(SerializerHelper.ReadBoolean(no.Data));
                    Assert.Equal("alice", SerializerHelper.ReadString(no.Data));
                    Assert.DoesNotContain("amy:0", Rows());

                    // Bob is already in alice's list: the program answers by itself.
                    bob.Send(1009, 1002, "alice", "Friends");
                    Message yes = Got(bob, 1010, 1001, server);
                    Assert.True(SerializerHelper.ReadBoolean(yes.Data));
                    // For bob no confirmation or form appears, and only an information dialog
                    // names him.
                    Assert.True(Said("VelsanixBuddyPage_sSomeoneAddMe", "bob"));
                }
            });
        }
        #endregion

        #region Organise
        [Fact]
        public void Organise_MoveRenameDeleteContactAndGroup_NextLoginShowsTheSame()
        {
            Run(server =>
            {
                Login("alice", "alice");
                // The starting list for alice. Work has no buddies.
                Assert.Equal(new[] { "[Friends]", "bob:0", "carol:0", "[Work]" }, Rows());

                // The move dialog picks Pals, which does not exist yet. It is created at the end
                // of the list with bob under it, and Friends keeps only carol.
                App.OnDialog = f =>
                {
                    App.Field<ComboBox>(f, "cmbGroupName").Text = "Pals";
                    App.Field<MenuItem>(f, "mnuAdd").PerformClick();
                };
                BuddyMenu("bob", "mnuMoveTo");
                Assert.Equal(new[] { "[Friends]", "carol:0", "[Work]", "[Pals]", "bob:0" }, Rows());

                GroupMenu("Pals", "mnuRename");
                // The new name is typed into a bubble. Both the list row and the list's group
                // control take it.
                Submit("Mates");
                Assert.Contains("[Mates]", Rows());
                Assert.Equal("Mates", App.Field<GroupPlus>(BuddyList, "group").GroupName);

                // A group with buddies is not deleted.
                GroupMenu("Friends", "mnuDelete");
                // Deleting Friends while carol is in it gives the not-empty message and leaves the
                // group listed.
                Assert.True(Said("VelsanixBuddyPage_sGroupNotEmpty"));
                Assert.Contains("[Friends]", Rows());

                // Each Yes is queued just before the action whose confirmation it answers: first
                // the contact delete, then the group delete.
                App.Answers.Enqueue(DialogResult.Yes);
                BuddyMenu("carol", "mnuDeleteContact");
                App.Answers.Enqueue(DialogResult.Yes);
                GroupMenu("Friends", "mnuDelete");
                string[] shown = { "[Work]", "[Mates]", "bob:0" };
                Assert.Equal(shown, Rows());
                // Waits for the server to log the group delete, then Pump(300) runs the remaining
                // UI work before logging out.
                Assert.True(server.WaitForLog("type=13 cmd=2", 5000));
                App.Pump(300);

                App.Logout();
                Login("alice", "alice");
                // The second login shows the same rows, so every change was stored on the server.
                Assert.Equal(shown, Rows());
            });
        }
        #endregion

        #region Broadcast
        [Fact]
        public void Broadcast_ReachesOnlineBuddiesOfTickedGroups_EmptyTextOrNoGroupSendsNothing()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                {
                    Login("alice", "alice");
                    Menu("mnuContactsSendBroadcast");
                    VelsanixBroadcastPage page = App.Page<VelsanixBroadcastPage>();
                    Assert.Same(page, App.Selected);
                    TreeView groups = App.Field<TreeView>(page, "tvGroups");
                    // The groups tree lists alice's groups in list order.
                    Assert.Equal(new[] { "Friends", "Work" }, groups.Nodes.Cast<TreeNode>().Select(n => n.Text));

                    App.Field<Control>(page, "txtText").Text = "party at 8";
                    // Sending with no group ticked, and then with only spaces, sends nothing. The
                    // page stays open and the log has no type=79 line.
                    App.Field<MenuItem>(page, "mnuSend").PerformClick();
                    groups.Nodes[0].Checked = true;
                    App.Field<Control>(page, "txtText").Text = "   ";
                    App.Field<MenuItem>(page, "mnuSend").PerformClick();
                    App.Pump(300);
                    Assert.DoesNotContain("type=79", server.Log);
                    Assert.NotNull(App.Page<VelsanixBroadcastPage>());

                    App.Field<Control>(page, "txtText").Text = "party at 8";
                    App.Field<MenuItem>(page, "mnuSend").PerformClick();
                    foreach (Peer p in new[] { bob, carol })
                    {
                        // Both bob and carol, online in the ticked Friends group, get a 3/1
                        // message: the sender, a string the test skips, then the text.
                        Message m = Got(p, 3, 1, server);
                        Assert.Equal("alice", SerializerHelper.ReadString(m.Data));
                        SerializerHelper.ReadString(m.Data);
                        Assert.Equal("party at 8", SerializerHelper.ReadString(m.Data));
                    }
                    // A send that works closes the page.
                    Assert.Null(App.Page<VelsanixBroadcastPage>());
                }
            });
        }
        #endregion

        #region Ignore list
        [Fact]
        public void IgnoreList_ShowsServerList_AddBlocksChatBuzzInvite_RemoveLetsThrough()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    Login("carol", "carol");
                    Menu("mnuContactsIgnoreList");
                    VelsanixIgnoreListPage page = App.Page<VelsanixIgnoreListPage>();
                    ListBox list = App.Field<ListBox>(page, "lstIgnore");
                    // The list starts with eve, who is already on carol's ignore list on the
                    // server.
                    Assert.True(App.WaitFor(() => list.Items.Contains("eve"), 5000));

                    App.Field<MenuItem>(page, "mnuMenuAdd").PerformClick();
                    Submit("bob");
                    // An added name goes to the end of the list, and the server stores a
                    // "blacklist bob" line.
                    Assert.Equal(new object[] { "eve", "bob" }, list.Items.Cast<object>());
                    Assert.True(App.WaitFor(() => server.Accounts.Contains("blacklist bob"), 5000));

                    // Chat, buzz and a conference invite from bob no longer reach carol.
                    bob.Chat("carol", "hello?");
                    // Sends the buzz as 27/2 with the sender and the target.
                    bob.Send(27, 2, "bob", "carol");
                    bob.Send(1000, 1000, "talk", false, "");
                    Message conf = Got(bob, 1001, 1000, server);
                    string id = SerializerHelper.ReadString(conf.Data);
                    // The invite comes back to bob at once as carol's 1004 status. The id is read
                    // and skipped, then her nick is checked.
                    bob.Send(1002, 1000, id, 1, "carol");
                    Message refused = Got(bob, 1004, 1000, server);
                    SerializerHelper.ReadString(refused.Data);
                    Assert.Equal("carol", SerializerHelper.ReadString(refused.Data));
                    // After a second of pumping, no chat page has opened for bob's line.
                    App.Pump(1000);
                    Assert.Null(App.Page<VelsanixChatPage>());

                    // Remove: the same message toggles bob off the list; his chat arrives again.
                    list.SelectedItem = "bob";
                    App.Field<MenuItem>(page, "mnuMenuRemove").PerformClick();
                    Assert.Equal(new object[] { "eve" }, list.Items.Cast<object>());
                    // Only bob's entry goes and eve's stays.
                    Assert.True(App.WaitFor(() => !server.Accounts.Contains("blacklist bob"), 5000));
                    Assert.Contains("blacklist eve", server.Accounts);
                    bob.Chat("carol", "now?");
                    Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000));
                }
            });
        }
        #endregion

        #region Edit profile
        [Fact]
        public void EditProfile_NamePhoneAndPassword_WrongOldOrBadNewFails()
        {
            Run(server =>
            {
                Login("alice", "alice");
                Menu("mnuMenuEditProfile");
                VelsanixEditProfilePage page = App.Page<VelsanixEditProfilePage>();
                Assert.Equal("Alice Archer", App.Field<Control>(page, "txtFullName").Text);

                // Cancel keeps the name the server has (the change below is still sent).
                App.Field<Control>(page, "txtFullName").Text = "Alice Ace";
                App.Field<MenuItem>(page, "mnuCancel").PerformClick();
                Assert.Equal("Alice Archer", VelsanixBuddyPage.GetInstance().FullName);
                Menu("mnuMenuEditProfile");
                page = App.Page<VelsanixEditProfilePage>();

                // Password panel: mismatched, then empty new passwords; then a wrong old one.
                App.Click(App.Field<Control>(page, "llblChangePass"));
                App.Field<Control>(page, "txtOldPass").Text = "alice";
                App.Field<Control>(page, "txtNewPass").Text = "one";
                App.Field<Control>(page, "txtRetypePass").Text = "two";
                App.Field<MenuItem>(page, "mnuChange").PerformClick();
                App.Field<Control>(page, "txtNewPass").Text = App.Field<Control>(page, "txtRetypePass").Text = "";
                App.Field<MenuItem>(page, "mnuChange").PerformClick();
                // Both a mismatched pair and an empty pair give the invalid-password message.
                Assert.Equal(2, App.Dialogs.Count(d => d.EndsWith("|" + Res("VelsanixEditProfilePage_sInvalidPass"))));
                App.Field<Control>(page, "txtOldPass").Text = "wrong";
                App.Field<Control>(page, "txtNewPass").Text = App.Field<Control>(page, "txtRetypePass").Text = "secret";
                App.Field<MenuItem>(page, "mnuChange").PerformClick();
                Assert.True(App.WaitFor(() => Said("VelsanixEditProfilePage_sChangeFail"), 5000));
                // A wrong old password leaves the stored password as it was, and the page stays
                // open.
                Assert.Contains("password alice", server.Accounts);
                Assert.NotNull(App.Page<VelsanixEditProfilePage>());

                // Full name and phone.
                App.Click(App.Field<Control>(page, "llblChangePass"));
                App.Field<Control>(page, "txtFullName").Text = "Alice Ace";
                App.Field<Control>(page, "txtPhoneNum").Text = "5551234";
                App.Field<MenuItem>(page, "mnuChange").PerformClick();
                // A change that succeeds also closes the page.
                Assert.True(App.WaitFor(() => Said("VelsanixEditProfilePage_sChangeSuccess") && App.Page<VelsanixEditProfilePage>() == null, 5000));
                Assert.Equal("Alice Ace", VelsanixBuddyPage.GetInstance().FullName);
                // The server stores the new full name and phone as their own lines.
                Assert.True(App.WaitFor(() => server.Accounts.Contains("fullname Alice Ace") && server.Accounts.Contains("phone 5551234"), 5000));

                // Bob sees the new full name.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // bob's 6/1 buddy list after login carries the new name.
                    Message list = Got(bob, 6, 1, server);
                    Assert.Contains("Alice Ace", BuddyFullNames(list));
                }

                // The right old password: the next log in needs the new one.
                App.Dialogs.Clear();
                Menu("mnuMenuEditProfile");
                page = App.Page<VelsanixEditProfilePage>();
                App.Click(App.Field<Control>(page, "llblChangePass"));
                App.Field<Control>(page, "txtOldPass").Text = "alice";
                App.Field<Control>(page, "txtNewPass").Text = App.Field<Control>(page, "txtRetypePass").Text = "secret";
                App.Field<MenuItem>(page, "mnuChange").PerformClick();
                Assert.True(App.WaitFor(() => Said("VelsanixEditProfilePage_sChangeSuccess"), 5000));
                App.Logout();
                // After the change the old password no longer logs in.
                Assert.False(App.Login("alice", "alice"));
                Assert.True(App.Login("alice", "secret"));
            });
        }

        /// <summary>Full names in a (6,1) buddy list.</summary>
        private static List<string> BuddyFullNames(Message m)
        {
            List<string> names = new List<string>();
            // Walks the list as written: a group count, then for each group its name and a buddy
            // count, then for each buddy a string, an int and four more strings, of which the
            // third string (the fifth field) is the full name. Every field is read, even the
            // unused ones, to keep the stream in step.
            for (int g = SerializerHelper.ReadInt(m.Data); g > 0; g--)
            {
                SerializerHelper.ReadString(m.Data);
                for (int b = SerializerHelper.ReadInt(m.Data); b > 0; b--)
                {
                    SerializerHelper.ReadString(m.Data);
                    SerializerHelper.ReadInt(m.Data);
                    SerializerHelper.ReadString(m.Data);
                    SerializerHelper.ReadString(m.Data);
                    names.Add(SerializerHelper.ReadString(m.Data));
                    SerializerHelper.ReadString(m.Data);
                }
            }
            return names;
        }
        #endregion

        #region Search
        [Fact]
        public void Search_PagesNextPrevious_DetailAndAdd_EmptyKeywordSendsNothing()
        {
            Run(server =>
            {
                Login("alice", "alice");
                Menu("mnuMenuSearch");
                VelsanixSearchPage page = App.Page<VelsanixSearchPage>();
                Control keyword = App.Field<Control>(page, "txtSearch");
                Control label = App.Field<Control>(page, "lblResult");
                ListBox results = App.Field<ListBox>(page, "lstResult");
                Control next = App.Field<Control>(page, "btnNext"), previous = App.Field<Control>(page, "btnPrevious");

                // A keyword of only spaces sends no type=23.
                keyword.Text = "  ";
                App.Click(App.Field<Control>(page, "btnSearch"));
                App.Pump(300);
                Assert.DoesNotContain("type=23", server.Log);

                keyword.Text = "Walker";
                App.Click(App.Field<Control>(page, "btnSearch"));
                // Walker fills page 1 with 10 rows and page 2 with 5. Next is enabled only before
                // the last page and Previous only after the first.
                Assert.True(App.WaitFor(() => label.Text.Contains("1/2"), 5000), label.Text + "\n" + server.Log);
                Assert.Equal("-- Page 1/2 --", label.Text);
                Assert.Equal(10, results.Items.Count);
                Assert.True(next.Enabled);
                Assert.False(previous.Enabled);

                App.Click(next);
                Assert.True(App.WaitFor(() => label.Text.Contains("2/2"), 5000), label.Text);
                Assert.Equal(5, results.Items.Count);
                Assert.False(next.Enabled);
                Assert.True(previous.Enabled);
                App.Click(previous);
                Assert.True(App.WaitFor(() => label.Text.Contains("1/2"), 5000), label.Text);

                // Detail shows the user; Add opens the add form with the nick.
                results.SelectedIndex = 0;
                // Result items are Buddy objects, and the first one's nick is compared below.
                Buddy first = (Buddy)results.SelectedItem;
                App.Field<MenuItem>(page, "mnuDetail").PerformClick();
                // Reads VelsanixUtil's static ntfNotify and its Text through reflection to see the
                // detail that is shown.
                object ntf = App.Field<object>(typeof(VelsanixUtil), "ntfNotify");
                Assert.Contains("Walker", (string)ntf.GetType().GetProperty("Text").GetValue(ntf, null));
                string nick = null;
                // The add form is cancelled once its prefilled nick has been read.
                App.OnDialog = f =>
                {
                    nick = App.Field<Control>(f, "txtNick").Text;
                    App.Field<MenuItem>(f, "mnuCancel").PerformClick();
                };
                App.Field<MenuItem>(page, "mnuAdd").PerformClick();
                Assert.Equal(first.Nick, nick);

                // Nothing found.
                keyword.Text = "nobody-here";
                App.Click(App.Field<Control>(page, "btnSearch"));
                // No match gives the no-result message and a 0/0 page label.
                Assert.True(App.WaitFor(() => Said("VelsanixSearchPage_sNoResult"), 5000));
                Assert.Contains("0/0", label.Text);
            });
        }
        #endregion

        #region Rules
        [Fact]
        public void Rules_RequestAnsweredTwice_NonEmptyGroupKept_SearchPagingBounds()
        {
            // Runs on Peers only, with their own TestServer.
            App.Run(() =>
            {
                using (TestServer server = new TestServer())
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                using (Peer amy = Peer.LoggedIn(server.Port, "amy", "amy"))
                {
                    // A pending request answered twice gives the asker one answer.
                    eve.Send(1009, 1002, "amy", "Friends");
                    Got(amy, 1009, 1001, server);
                    // amy answers yes and then no. eve gets only the first answer, and amy joins
                    // eve's Friends group.
                    amy.Send(1010, 1001, true, "eve", "Friends");
                    amy.Send(1010, 1001, false, "eve", "");
                    Assert.True(SerializerHelper.ReadBoolean(Got(eve, 1010, 1001, server).Data));
                    Assert.Null(eve.Expect(1010, 1001, 500));
                    Assert.Contains("group Friends\tcarol\tamy", server.Accounts);

                    // Deleting a group that has buddies keeps it.
                    eve.Send(13, 2, "Friends");
                    // The 63/2 request and its 63/1 reply come after the delete, so the delete has
                    // been handled before Accounts is checked.
                    eve.Send(63, 2);
                    Got(eve, 63, 1, server);
                    Assert.Contains("group Friends\tcarol\tamy", server.Accounts);

                    // Search: the count only; pages clamp at the first and last.
                    amy.Send(23, 5, "walker");
                    // The search reply 25/1 holds the int 2, and no 26/1 page follows unasked.
                    Assert.Equal(2, SerializerHelper.ReadInt(Got(amy, 25, 1, server).Data));
                    Assert.Null(amy.Expect(26, 1, 500));
                    // Each case is the requested page, the expected page number and the expected
                    // item count. -1 and 0 both give page 0 with 10 items, and 1 and 9 both give
                    // page 1 with 4. A page below zero is raised to the first, and one past the
                    // end is lowered to the last.
                    foreach (long[] c in new[] { new long[] { -1, 0, 10 }, new long[] { 0, 0, 10 }, new long[] { 1, 1, 4 }, new long[] { 9, 1, 4 } })
                    {
                        amy.Send(24, 5, c[0]);
                        Message page = Got(amy, 26, 1, server);
                        Assert.Equal(c[1], SerializerHelper.ReadLong(page.Data));
                        Assert.Equal((int)c[2], SerializerHelper.ReadInt(page.Data));
                    }
                }
            });
        }
        #endregion
    }
}
