/*
 * Tests the dating room from the client side, with a TestServer and Peer connections acting as
 * other users. Peers log in, send the room request text and status messages, and the tests read
 * the room's rows from the dating page's lstDating list. Rows, Select and OpenRoom read and drive
 * the page through App.Field, and each test body runs through Run. The last test uses peers alone
 * to check the server's room rules: entering twice and leaving when the connection drops.
 */
using System;
using System.Collections.Generic;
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
    /// The dating room (J19): the dating page and DatingHandler against the server stand-in's room,
    /// then the room's rules (entering twice, leaving by a lost connection).
    /// </summary>
    public class DatingTests
    {
        #region Helpers
        /// <summary>The request text the page sends, as peers send it too.</summary>
        private static string RoomText
        {
            // Lower-cased so it matches what peers send. The room rules test shows "Dating" and
            // "dating" are both answered.
            get { return VelsanixUtil.GetResString("VelsanixDatingPage_sDatingRequest").ToLower(); }
        }

        private static ListBoxPlus DatingList
        {
            // Looks the field up on the current dating page by name, so the page must already be
            // open.
            get { return App.Field<ListBoxPlus>(App.Page<VelsanixDatingPage>(), "lstDating"); }
        }

        /// <summary>Rows of the room as shown: "nick:status text" (group rows left out).</summary>
        private static List<string> Rows()
        {
            List<string> rows = new List<string>();
            // Group rows are SmartListItems that are not Buddy and are skipped. An empty status
            // gives "nick:" with nothing after the colon.
            foreach (SmartListItem item in DatingList.Items)
                if (item is Buddy)
                    rows.Add(((Buddy)item).Nick + ":" + ((Buddy)item).StatusString);
            return rows;
        }

        /// <summary>Selects a user's row, which shows the row's own buttons.</summary>
        private static BuddyPlus Select(string nick)
        {
            ListBoxPlus list = DatingList;
            // If the nick appears more than once the last match wins; if it is absent the
            // selection stays as it was.
            for (int i = 0; i < list.Items.Count; i++)
                if (list.Items[i] is Buddy && ((Buddy)list.Items[i]).Nick == nick)
                    list.SelectedIndex = i;
            // UpdateSelectedItem and the pump let the list build the row control before
            // GetSelBuddy returns it.
            list.UpdateSelectedItem();
            App.Pump();
            return list.GetSelBuddy();
        }

        private static void OpenRoom()
        {
            // The room counts as open only once HasFriendList turns true after the server answers.
            App.Field<MenuItem>(VelsanixBuddyPage.GetInstance(), "mnuMenuDating").PerformClick();
            Assert.True(App.WaitFor(() => VelsanixDatingPage.HasFriendList, 5000), "the dating page stays waiting");
        }

        #endregion

        #region Jobs
        [Fact]
        public void EnterRoom_ListsUsersWithStatusText_JoinStatusAndLeaveShowWhileOpen()
        {
            Run(server =>
            {
                // Peers log in before alice so they can be in the room when she enters.
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                {
                    bob.Send(8, 2, "looking around");
                    // bob enters and waits for the room reply before alice logs in, so his row is
                    // there on first show.
                    bob.Send(36, 8, RoomText);
                    Assert.NotNull(bob.Expect(36, 3));
                    Assert.True(App.Login("alice", "alice"));

                    OpenRoom();
                    Assert.Same(App.Selected, App.Page<VelsanixDatingPage>());
                    Assert.Equal(new[] { "bob:looking around" }, Rows());
                    // bob hears alice join.
                    Message join = bob.Expect(10, 3);
                    Assert.Equal("alice", SerializerHelper.ReadString(join.Data));

                    carol.Send(36, 8, RoomText);
                    // Rows follow the room while the page is open: carol joins with an empty
                    // status, bob's text changes, and carol's logout removes her row.
                    Assert.True(App.WaitFor(() => Rows().Contains("carol:"), 5000));
                    bob.Send(8, 2, "back soon");
                    Assert.True(App.WaitFor(() => Rows().Contains("bob:back soon"), 5000));

                    carol.Logout();
                    Assert.True(App.WaitFor(() => !Rows().Contains("carol:"), 5000));
                    Assert.Equal(new[] { "bob:back soon" }, Rows());
                }
            });
        }

        [Fact]
        public void RoomRow_TapChatsAsNewBuddy_BookmarkAndMenuAddContactOpenForm_MenuCaroInvites()
        {
            Run(server =>
            {
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                {
                    eve.Send(36, 8, RoomText);
                    Assert.True(App.Login("alice", "alice"));
                    OpenRoom();
                    VelsanixDatingPage page = App.Page<VelsanixDatingPage>();

                    // A tap on the row's chat button: a chat page with eve, marked as a new buddy.
                    BuddyPlus row = Select("eve");
                    Assert.NotNull(row);
                    App.Click(App.Field<Control>(row, "btnChat"));
                    // The chat button opens a chat page for eve and selects it.
                    VelsanixChatPage chat = App.Selected as VelsanixChatPage;
                    Assert.NotNull(chat);
                    Assert.True(chat.NewBuddy);

                    // The bookmark and Menu > Add contact open the add form for eve.
                    App.Tabs.SelectedTab = page;
                    List<string> asked = new List<string>();
                    // Each add form records the nick it opened with and is closed at once.
                    // OnDialog is set again before the second open.
                    App.OnDialog = f => { asked.Add(App.Field<Control>(f, "txtNick").Text); f.Close(); };
                    App.Click(App.Field<Control>(Select("eve"), "btnAdd"));
                    App.OnDialog = f => { asked.Add(App.Field<Control>(f, "txtNick").Text); f.Close(); };
                    App.Field<MenuItem>(page, "mnuMenuAddContact").PerformClick();
                    Assert.Equal(new[] { "eve", "eve" }, asked);

                    // Menu > Caro: eve is invited.
                    App.Field<MenuItem>(page, "mnCaro").PerformClick();
                    // The invite data holds a string first, then the inviter's nick, so the first
                    // read only skips ahead.
                    Message invite = eve.Expect(1091, 1);
                    Assert.NotNull(invite);
                    SerializerHelper.ReadString(invite.Data);
                    Assert.Equal("alice", SerializerHelper.ReadString(invite.Data));
                }
            });
        }

        [Fact]
        public void DatingTickOnLogin_OpensRoomAtLogIn()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    bob.Send(36, 8, RoomText);
                    // Logs in through the form with the dating box ticked, so the room opens
                    // without OpenRoom.
                    VelsanixLoginPage login = App.Page<VelsanixLoginPage>();
                    App.Field<Control>(login, "txtVelsanixID").Text = "alice";
                    App.Field<Control>(login, "txtPassword").Text = "alice";
                    App.Field<CheckBox>(login, "chkDating").Checked = true;
                    App.Click(App.Field<Control>(login, "btnLogIn"));

                    Assert.True(App.WaitFor(() => App.Page<VelsanixDatingPage>() != null && VelsanixDatingPage.HasFriendList, 10000));
                    Assert.Equal(new[] { "bob:" }, Rows());
                    Assert.Equal("alice", SerializerHelper.ReadString(bob.Expect(10, 3).Data));
                    // Cleared so later logins do not open the room.
                    VelsanixUtil.DatingChoice = false;
                }
            });
        }
        #endregion

        #region Room rules
        [Fact]
        public void Room_EnteringTwiceJoinsOnce_LostConnectionLeaves()
        {
            // Talks to the server only through peers, without the app.
            using (TestServer server = new TestServer())
            using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
            using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
            {
                bob.Send(36, 8, "dating");
                Assert.NotNull(bob.Expect(36, 3));
                carol.Send(36, 8, "Dating");
                carol.Send(36, 8, "dating");
                // Each request is answered with the others in the room, never the asker.
                for (int i = 0; i < 2; i++)
                {
                    Message list = carol.Expect(36, 3);
                    Assert.Equal(1, SerializerHelper.ReadInt(list.Data));
                    Assert.Equal("dating", SerializerHelper.ReadString(list.Data));
                    Assert.Equal(1, SerializerHelper.ReadInt(list.Data));
                    Assert.Equal("bob", SerializerHelper.ReadString(list.Data));
                }
                // Two requests from carol give bob exactly one join. The second Expect times out
                // after 500 ms and returns null.
                Assert.NotNull(bob.Expect(10, 3));
                Assert.Null(bob.Expect(10, 3, 500));

                // carol's connection drops: bob hears her leave.
                carol.Dispose();
                Message left = bob.Expect(15, 3);
                Assert.NotNull(left);
                Assert.Equal("carol", SerializerHelper.ReadString(left.Data));
                Assert.Equal(0, SerializerHelper.ReadInt(left.Data));
            }
        }
        #endregion
    }
}
