/*
 * Drives conferences from end to end. The signed-in program is worked through App helpers that
 * read private fields by name and click its menu items, and it talks to a TestServer. Peer clients
 * log in as the other members and send or wait for raw messages. Payloads are read field by field
 * with SerializerHelper, in the order they were written, and a chat page is read back as text from
 * its ChatBoxPlus rows. Most tests run inside Jobs.Run, which supplies the server. The last test
 * uses App.Run with its own TestServer and only Peers, so it pins the server's rules without the
 * UI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using VelsaNix.Controls;
using VelsaNix.Handlers;
using VelsaNix.Networking;
using VelsaNix.Tests.Support;
using static VelsaNix.Tests.Support.Jobs;
using VelsaNix.Utilities;
using Xunit;
using Message = VelsaNix.Networking.Message;

namespace VelsaNix.Tests
{
    /// <summary>
    /// Conferences (create, invite, accept or refuse, chat, invite more, leave) through the
    /// program's own pages and ConferenceHandler against the server stand-in, then the server's
    /// rules for them.
    /// </summary>
    public class ConferenceTests
    {
        #region Helpers
        /// <summary>
        /// Rebuilds the transcript from the page's private chatBox field. Image runs add nothing.
        /// Each row ends with a newline, so a phrase passed to Shows has to fit on a single row at
        /// the box's width.
        /// </summary>
        private static string Text(ChatPage page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<ChatBoxPlus.Run> row in App.Field<ChatBoxPlus>(page, "chatBox").Rows)
            {
                foreach (ChatBoxPlus.Run run in row)
                    sb.Append(run.Text);
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Polls for up to 5000 ms because lines sent by Peers reach the page asynchronously.
        /// </summary>
        private static bool Shows(ChatPage page, string text)
        {
            return App.WaitFor(() => Text(page).Contains(text), 5000);
        }

        /// <summary>
        /// Passes 1000 as the second message number. Every conference message in this file carries
        /// it, for example new Message(1001, 1000).
        /// </summary>
        private static Message Got(Peer peer, int type, TestServer server)
        {
            return Jobs.Got(peer, type, 1000, server);
        }

        /// <summary>
        /// Each read advances m.Data. The n strings therefore have to be the first fields in their
        /// written order, and anything after them stays unread for the caller.
        /// </summary>
        private static string[] Strings(Message m, int n)
        {
            string[] s = new string[n];
            for (int i = 0; i < n; i++)
                s[i] = SerializerHelper.ReadString(m.Data);
            return s;
        }

        /// <summary>The (1004,1000) a member gets: id, nick, action.</summary>
        private static string Status(Peer peer, TestServer server)
        {
            // After the id and nick comes the action as an int. The tests show 1 after an accept,
            // 0 after a refusal or an offline invitee, and 2 after a member leaves.
            Message m = Got(peer, 1004, server);
            string[] s = Strings(m, 2);
            return s[0] + "," + s[1] + "," + SerializerHelper.ReadInt(m.Data);
        }

        private static void Ok(TabPage page)
        {
            // Pump runs the UI work queued by the click before the caller checks the page.
            App.Field<MenuItem>(page, "mnuOK").PerformClick();
            App.Pump();
        }

        private static void Tick(TreeView tree, string nick)
        {
            // Searches only two levels, group nodes and the buddy nodes under them, and ticks
            // every node whose text matches the nick.
            foreach (TreeNode group in tree.Nodes)
                foreach (TreeNode node in group.Nodes)
                    if (node.Text == nick)
                        node.Checked = true;
            App.Pump();
        }

        /// <summary>Contacts → Conference, title, tick the buddies, OK: the conference chat page.</summary>
        private static VelsanixConfChatPage Create(string title, params string[] nicks)
        {
            // Starts from the buddy page's Conference menu. The invite page first shows its title
            // step, and after OK it switches to the buddy step, which shows pnlInvite.
            App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuContactsConference").PerformClick();
            VelsanixConfInvitePage invite = App.Page<VelsanixConfInvitePage>();
            Assert.NotNull(invite);
            App.Field<Control>(invite, "txtTitle").Text = title;
            Ok(invite);
            // Waits up to 5000 ms for the buddy step before ticking. Ticking earlier would act on
            // a tree that is not shown yet.
            Assert.True(App.WaitFor(() => App.Field<Panel>(invite, "pnlInvite").Visible, 5000));
            foreach (string nick in nicks)
                Tick(App.Field<TreeView>(invite, "tvInvite"), nick);
            Ok(invite);
            Assert.True(App.WaitFor(() => App.Page<VelsanixConfChatPage>() != null, 5000));
            // The new chat page must also be the selected and visible tab, not merely exist.
            Assert.Same(App.Page<VelsanixConfChatPage>(), App.Selected);
            Assert.True(App.Selected.Visible);
            return App.Page<VelsanixConfChatPage>();
        }

        #endregion

        #region Jobs
        [Fact]
        public void Create_EmptyTitleAndNoTickGiveMessages_OkInvitesAndOpensChatPage()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                {
                    Assert.True(App.Login("alice", "alice"));

                    // The buddy row's Invite conf opens the same page at its title step.
                    App.Call(VelsanixBuddyPage.GetInstance(), "lstBuddies_BuddyEventHandler", new object[] { null, new GDIPlusLib.ControlPlus.BuddyEventArgs("bob", GDIPlusLib.ControlPlus.BuddyEventType.Type_GroupChat) });
                    VelsanixConfInvitePage invite = App.Page<VelsanixConfInvitePage>();
                    Assert.Same(invite, App.Selected);
                    Ok(invite);
                    // OK with an empty title gives an error dialog, recorded as caption|text, and
                    // the page stays at its title panel.
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains(Res("General_sError") + "|" + Res("VelsanixConfInvitePage_sEmptyTitle")), 3000));
                    Assert.True(App.Field<Panel>(invite, "pnlTitle").Visible);

                    App.Field<Control>(invite, "txtTitle").Text = "plans";
                    Ok(invite);
                    Assert.True(App.WaitFor(() => App.Field<Panel>(invite, "pnlInvite").Visible, 5000));
                    Assert.Equal("plans", invite.Text);
                    TreeView tree = App.Field<TreeView>(invite, "tvInvite");
                    // The tree lists alice's groups. Friends comes first, with her two buddies bob
                    // and carol under it.
                    Assert.Equal("Friends", tree.Nodes[0].Text);
                    Assert.Equal(2, tree.Nodes[0].Nodes.Count);

                    Ok(invite);
                    // With nothing ticked, OK gives the empty-list message under any caption, and
                    // no chat page is made.
                    Assert.True(App.WaitFor(() => App.Dialogs.Exists(d => d.EndsWith("|" + Res("VelsanixConfInvitePage_sEmptyList"))), 3000));
                    Assert.Null(App.Page<VelsanixConfChatPage>());

                    // Ticking the group ticks its buddies.
                    tree.Nodes[0].Checked = true;
                    // Pump runs the UI work queued by checking the group node before OK is
                    // pressed.
                    App.Pump();
                    Ok(invite);
                    Assert.True(App.WaitFor(() => App.Page<VelsanixConfChatPage>() != null, 5000));
                    Assert.Null(App.Page<VelsanixConfInvitePage>());
                    VelsanixConfChatPage page = App.Page<VelsanixConfChatPage>();
                    Assert.Same(page, App.Selected);
                    foreach (Peer p in new[] { bob, carol })
                    {
                        // Each invitee gets a 1006 whose first three strings are the conference
                        // id, the title and the inviter's nick.
                        string[] inv = Strings(Got(p, 1006, server), 3);
                        Assert.Equal(new[] { page.ConferenceID, "plans", "alice" }, inv);
                    }
                    // The tab text is the title, then " - CF", then the id.
                    Assert.Equal("plans - CF" + page.ConferenceID, page.Text);
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sInviteFriend"), "bob")));
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sInviteFriend"), "carol")));
                    page.ClosePage();
                }
            });
        }

        [Fact]
        public void CreateFailure_ReturnsToTitleStep()
        {
            Run(server =>
            {
                Assert.True(App.Login("alice", "alice"));
                App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuContactsConference").PerformClick();
                VelsanixConfInvitePage invite = App.Page<VelsanixConfInvitePage>();

                // The server's "no conference" reply: an empty id.
                Message fail = new Message(1001, 1000);
                // Writes two empty strings. Position then goes back to 0, because without that the
                // handler would start reading at the end of the stream.
                SerializerHelper.WriteString("", fail.Data);
                SerializerHelper.WriteString("", fail.Data);
                fail.Data.Position = 0;
                // Hands the reply straight to ConferenceHandler.ProcessMessage for the Velsanix
                // network instance. The failure path is reached without the server producing such
                // a reply.
                App.Call(ConferenceHandler.GetInstance(), "ProcessMessage", CNetwork.GetInstance(NetworkInstance.Velsanix), new NetworkMessageArgs(fail));
                Assert.True(App.WaitFor(() => App.Dialogs.Contains(Res("General_sError") + "|" + Res("VelsanixConfInvitePage_sCreateFail")), 3000));
                Assert.True(App.Field<Panel>(invite, "pnlTitle").Visible);
                Assert.False(App.Field<Panel>(invite, "pnlInvite").Visible);
                // After the failure the page is back at the title step with OK enabled again.
                // Cancel then removes the page.
                Assert.True(App.Field<MenuItem>(invite, "mnuOK").Enabled);
                App.Field<MenuItem>(invite, "mnuCancel").PerformClick();
                Assert.Null(App.Page<VelsanixConfInvitePage>());
            });
        }

        [Fact]
        public void Invited_YesJoinsWithMemberList_NoRefuses_OthersSeeIt()
        {
            Run(server =>
            {
                using (Peer alice = Peer.LoggedIn(server.Port, "alice", "alice"))
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    Assert.True(App.Login("carol", "carol"));
                    // Send takes the type, then 1000, then the payload fields in order. Here alice
                    // creates a conference titled "plans".
                    alice.Send(1000, 1000, "plans", false, "");
                    // The first string of the 1001 reply is the new conference id, which the later
                    // invites and joins use.
                    string id = Strings(Got(alice, 1001, server), 1)[0];
                    alice.Send(1002, 1000, id, 1, "bob");
                    Got(bob, 1006, server);
                    // bob accepts: true, an empty string, then the inviter's nick.
                    bob.Send(1003, 1000, id, true, "", "alice");
                    // Drains the 1004 that alice gets for bob's join, so that the Status reads
                    // below see carol's.
                    Got(alice, 1004, server);

                    // Yes: the page opens with the members already there.
                    App.Answers.Enqueue(DialogResult.Yes);
                    alice.Send(1002, 1000, id, 1, "carol");
                    Assert.True(App.WaitFor(() => App.Page<VelsanixConfChatPage>() != null, 5000));
                    Assert.Contains(Res("General_sVelsanix") + "|" + string.Format(Res("General_sInviteConf"), "alice", "plans"), App.Dialogs);
                    VelsanixConfChatPage page = App.Page<VelsanixConfChatPage>();
                    Assert.Same(page, App.Selected);
                    Assert.Equal("plans - CF" + id, page.Text);
                    // Both existing members get carol's join with action 1.
                    Assert.Equal(id + ",carol,1", Status(alice, server));
                    Assert.Equal(id + ",carol,1", Status(bob, server));
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "alice")));
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "bob")));
                    // bob joined before carol was invited, yet he is already in ConferenceList.
                    // The page therefore arrives knowing the earlier members.
                    Assert.Contains("bob", page.ConferenceList);

                    // No: the server is told, no page opens.
                    alice.Send(1000, 1000, "later", false, "");
                    string id2 = Strings(Got(alice, 1001, server), 1)[0];
                    App.Answers.Enqueue(DialogResult.No);
                    alice.Send(1002, 1000, id2, 1, "carol");
                    // A refusal reaches the inviter as action 0, and the number of chat pages
                    // stays at one.
                    Assert.Equal(id2 + ",carol,0", Status(alice, server));
                    Assert.Single(App.Pages<VelsanixConfChatPage>());
                    page.ClosePage();
                }
            });
        }

        [Fact]
        public void Chat_LineReachesEveryOtherMemberWithSender_JoinAndLeaveLinesShow()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                {
                    Assert.True(App.Login("alice", "alice"));
                    VelsanixConfChatPage page = Create("plans", "bob", "carol");
                    // Reads the id from bob's invite and drains carol's, so that both queues
                    // afterwards hold only what the chat sends.
                    string id = Strings(Got(bob, 1006, server), 1)[0];
                    Got(carol, 1006, server);
                    bob.Send(1003, 1000, id, true, "", "alice");
                    carol.Send(1003, 1000, id, true, "", "alice");
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "bob")));
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "carol")));

                    // Selects the page before typing, as a user does, and then sends through its
                    // own menu item.
                    App.Tabs.SelectedTab = page;
                    App.Field<Control>(page, "txtChat").Text = "meet at 5";
                    App.Field<MenuItem>(page, "mnuSend").PerformClick();
                    foreach (Peer p in new[] { bob, carol })
                        Assert.Equal(new[] { id, "meet at 5", "alice" }, Strings(Got(p, 1005, server), 3));
                    Assert.True(Shows(page, "alice: meet at 5"));

                    bob.Send(1005, 1000, id, "fine");
                    Assert.True(Shows(page, "bob: fine"));
                    Assert.Equal(new[] { id, "fine", "bob" }, Strings(Got(carol, 1005, server), 3));
                    // The server does not echo a line to its own sender, so bob gets no 1005
                    // within 300 ms.
                    Assert.Null(bob.Expect(1005, 1000, 300));

                    // A 1008 carrying only the id is a leave. The page shows carol's leave line
                    // and drops her from ConferenceList.
                    carol.Send(1008, 1000, id);
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sLeaveConfString"), "carol")));
                    Assert.DoesNotContain("carol", page.ConferenceList);
                    page.ClosePage();
                }
            });
        }

        [Fact]
        public void AddContact_NeedsOneChosen_InvitesOnlyTheChosen()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                {
                    Assert.True(App.Login("alice", "alice"));
                    VelsanixConfChatPage page = Create("plans", "bob", "carol");
                    string id = Strings(Got(carol, 1006, server), 1)[0];
                    Got(bob, 1006, server);
                    // carol refuses the first invite, so she is no member and can be invited again
                    // through the page.
                    carol.Send(1003, 1000, id, false, "", "alice");
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sDenyString"), "carol")));

                    bool checkedEmpty = false;
                    // Answers the modal frmSelectBuddy. OK with nothing ticked must give the
                    // selection-required message while the form stays visible. The handler then
                    // ticks carol and presses OK. The result of the first check is kept in
                    // checkedEmpty and asserted after the dialog has closed.
                    App.OnDialog = form =>
                    {
                        Assert.IsType<frmSelectBuddy>(form);
                        App.Field<MenuItem>(form, "mnuOK").PerformClick();
                        // The selection-required dialog is recorded with an empty caption, hence
                        // the leading "|".
                        checkedEmpty = App.WaitFor(() => App.Dialogs.Contains("|" + Res("frmSelectBuddy_sSelectionRequired")), 3000) && form.Visible;
                        Tick(App.Field<TreeView>(form, "tvBuddies"), "carol");
                        App.Field<MenuItem>(form, "mnuOK").PerformClick();
                    };
                    App.Field<MenuItem>(page, "mnuMenuAddContact").PerformClick();
                    Assert.True(checkedEmpty);
                    // Only carol gets the new invite. bob, already a member, gets no 1006 within
                    // 300 ms.
                    Assert.Equal(new[] { id, "plans", "alice" }, Strings(Got(carol, 1006, server), 3));
                    Assert.Null(bob.Expect(1006, 1000, 300));
                    // carol is listed as soon as she is invited, before she answers.
                    Assert.Contains("carol", page.ConferenceList);

                    carol.Send(1003, 1000, id, true, "", "alice");
                    // On joining, carol gets a 1007 holding only the id.
                    Assert.Equal(new[] { id }, Strings(Got(carol, 1007, server), 1));
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "carol")));
                    page.ClosePage();
                }
            });
        }

        [Fact]
        public void Close_LeavesConference_OthersSeeIt()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    Assert.True(App.Login("alice", "alice"));
                    VelsanixConfChatPage page = Create("plans", "bob");
                    string id = Strings(Got(bob, 1006, server), 1)[0];
                    bob.Send(1003, 1000, id, true, "", "alice");
                    Assert.True(Shows(page, string.Format(Res("VelsanixConfChatPage_sAcceptString"), "bob")));

                    // Closed as the user does: the page selected, its text box focused.
                    App.Tabs.SelectedTab = page;
                    // Setting ActiveControl on the main form puts the focus in txtChat before the
                    // close menu is clicked.
                    App.Main.ActiveControl = App.Field<Control>(page, "txtChat");
                    App.Pump();
                    App.Field<MenuItem>(page, "mnuMenuClose").PerformClick();
                    Assert.Null(App.Page<VelsanixConfChatPage>());
                    // HasConference is static. Closing the page also takes the id out of the
                    // conferences the program knows about.
                    Assert.False(VelsanixConfChatPage.HasConference(id));
                    // bob sees alice leave with action 2.
                    Assert.Equal(id + ",alice,2", Status(bob, server));
                }
            });
        }
        #endregion

        #region Server rules
        [Fact]
        public void Server_OfflineInviteeRefuses_NonMemberIsNotHeard_LastToLeaveEndsIt()
        {
            // Uses App.Run and its own TestServer instead of Jobs.Run. The program is never logged
            // in here, and only Peers talk.
            App.Run(() =>
            {
                using (TestServer server = new TestServer())
                using (Peer alice = Peer.LoggedIn(server.Port, "alice", "alice"))
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                {
                    alice.Send(1000, 1000, "plans", false, "");
                    // The create reply carries two strings, and only the first, the id, is used.
                    string id = Strings(Got(alice, 1001, server), 2)[0];

                    // carol is offline: the inviter sees her refuse.
                    alice.Send(1002, 1000, id, 2, "carol", "bob");
                    // carol is not logged in, so alice gets action 0 for her right away, while
                    // bob, the second nick, still gets his invite.
                    Assert.Equal(id + ",carol,0", Status(alice, server));
                    Got(bob, 1006, server);
                    bob.Send(1003, 1000, id, true, "", "alice");
                    // The joiner gets a 1007 with the id. alice's 1004 for bob's join is then
                    // drained.
                    Assert.Equal(new[] { id }, Strings(Got(bob, 1007, server), 1));
                    Got(alice, 1004, server);

                    // eve is no member: her line reaches nobody.
                    eve.Send(1005, 1000, id, "spam");
                    // Waits 300 ms on alice, then 0 on bob, because the first wait already covers
                    // delivery to both.
                    Assert.Null(alice.Expect(1005, 1000, 300));
                    Assert.Null(bob.Expect(1005, 1000, 0));

                    alice.Send(1008, 1000, id);
                    Assert.Equal(id + ",alice,2", Status(bob, server));
                    bob.Send(1008, 1000, id);
                    // Bob's leave is checked in the server log, since no member remains to receive
                    // a message about it.
                    Assert.True(App.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(server.Log, "type=1008 cmd=1000 len=\\d+ user=bob"), 3000));
                    // Ended: a join to it gets nothing.
                    eve.Send(1003, 1000, id, true, "", "alice");
                    Assert.Null(eve.Expect(1007, 1000, 500));
                }
            });
        }
        #endregion
    }
}
