/*
 * Drives the client through its UI pages while Peer objects act as other logged-in users on the
 * test server, exchanging typed messages. Got and Expect return a message of a given type received
 * by a peer. Str and Int then read its fields one by one from the message's Data stream, so these
 * calls must follow the order in which the fields were written, and each call moves past the field
 * it read. Array initializers run left to right, which lets one line read several fields in order.
 * Page fields are read by name through App.Field, and WaitFor polls a condition until a timeout,
 * returning whether it became true.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Tests.Support;
using static VelsaNix.Tests.Support.Jobs;
using VelsaNix.Utilities;
using Xunit;
using Message = VelsaNix.Networking.Message;

namespace VelsaNix.Tests
{
    /// <summary>
    /// Caro (J22, J23): invite, play, win, draw, chat, quit and watch through the caro page,
    /// the room page and TabManager against the server stand-in's game server, then the game
    /// server's rules. CaroTable's own rules are in CaroTableTests.
    /// </summary>
    public class CaroTests
    {
        #region Helpers
        /// <summary>
        /// Each call consumes one length-prefixed string from m.Data, so two calls on the same
        /// message return two successive fields.
        /// </summary>
        private static string Str(Message m)
        {
            return SerializerHelper.ReadString(m.Data);
        }

        /// <summary>
        /// Consumes the next 4 bytes of m.Data as a big-endian int.
        /// </summary>
        private static int Int(Message m)
        {
            return SerializerHelper.ReadInt(m.Data);
        }

        /// <summary>Buddy row Caro on the buddy page (the row's menu).</summary>
        private static void InviteFromBuddyRow(string nick)
        {
            ListBoxPlus list = App.Field<ListBoxPlus>(VelsanixBuddyPage.GetInstance(), "lstBuddies");
            // Returns the index of the online buddy row with this nick, or -1. It is evaluated on
            // each WaitFor poll and again to pick the row.
            Func<int> row = () =>
            {
                for (int i = 0; i < list.Items.Count; i++)
                    if (list.Items[i] is Buddy && ((Buddy)list.Items[i]).Nick == nick && ((Buddy)list.Items[i]).Status == BuddyStatus.STATUS_ONLINE)
                        return i;
                return -1;
            };
            Assert.True(App.WaitFor(() => row() >= 0, 5000), nick + " is not online in the buddy list");
            list.SelectedIndex = row();
            // Applying the selection makes the list's buddy field hold the chosen row, whose own
            // menu carries the Caro item.
            list.UpdateSelectedItem();
            BuddyPlus selected = App.Field<BuddyPlus>(list, "buddy");
            Assert.Equal(nick, selected.NickName);
            App.Field<MenuItem>(selected, "mnCaro").PerformClick();
        }

        /// <summary>The opponent answers the invitation; returns the game id.</summary>
        private static string Answer(Peer opponent, bool agree, TestServer server)
        {
            // The invitation's fields are the game id, then the inviter's name, read in that
            // order.
            Message invite = Got(opponent, 1091, 1, server);
            string id = Str(invite);
            Assert.Equal("alice", Str(invite));
            // The reply sends the same game id back together with the answer.
            opponent.Send(1092, 25, id, agree);
            return id;
        }

        /// <summary>alice invites from the buddy row, the opponent accepts; the page once both players show.</summary>
        private static VelsanixCaroPage Game(Peer opponent, TestServer server)
        {
            InviteFromBuddyRow(opponent.User);
            string id = Answer(opponent, true, server);
            // The page can exist before the opponent's name is filled in, so waiting for a
            // non-empty m_sPlayer2 means the acceptance has been applied.
            Assert.True(App.WaitFor(() => VelsanixCaroPage.isCreatedID(id) && App.Field<string>(VelsanixCaroPage.GetPage(id), "m_sPlayer2") != "", 5000));
            return VelsanixCaroPage.GetPage(id);
        }

        private static int Cell(VelsanixCaroPage page, int x, int y)
        {
            // The board array has a two-cell margin, so cell (3, 3) is iCaroTable[5, 5]. In these
            // tests 1 is the inviter's mark and 2 the opponent's.
            return App.Field<CaroTable>(page, "m_ctCaroTable").iCaroTable[x + 2, y + 2];
        }

        private static bool MyTurn(VelsanixCaroPage page)
        {
            // Polls the page's m_isTurn flag for up to 5 s and returns false if the turn never
            // comes.
            return App.WaitFor(() => App.Field<bool>(page, "m_isTurn"), 5000);
        }

        private static void Raise(Control c, string method, EventArgs e)
        {
            // OnMouseUp and OnKeyUp are protected on Control, so they are invoked through
            // reflection. Pumping afterwards lets pending window messages be processed before the
            // test checks the result.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
            App.Pump();
        }

        /// <summary>A tap in the middle of board cell (x, y).</summary>
        private static void Tap(VelsanixCaroPage page, int x, int y)
        {
            Assert.True(MyTurn(page));
            int cell = VelsanixCaroPage.CARO_CELL_SIZE;
            // Adds the same two-cell margin plus half a cell. With cell size c, x = 3 lands at
            // m_iStartLocateX + 5c + c/2, the centre of column 3.
            int px = App.Field<int>(page, "m_iStartLocateX") + (x + 2) * cell + cell / 2;
            int py = App.Field<int>(page, "m_iStartLocateY") + (y + 2) * cell + cell / 2;
            Raise(App.Field<Control>(page, "pbCaroTable"), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, px, py, 0));
        }

        private static void Key(VelsanixCaroPage page, Keys key)
        {
            // Key events go to the panel, not to the picture box that takes taps.
            Raise(App.Field<Control>(page, "pnCaroTable"), "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>Waits until the peer gets a move (1097) of the given player.</summary>
        private static void MoveReached(Peer peer, string mover, TestServer server)
        {
            Message m;
            do
            {
                // Str(m) first discards the game id, then the loop condition reads the mover's
                // name, so moves by other players are skipped.
                m = Got(peer, 1097, 1, server);
                Str(m);
            } while (Str(m) != mover);
        }

        /// <summary>Menu > Chat opens the line, a second Chat sends it.</summary>
        private static void ChatLine(VelsanixCaroPage page, string text)
        {
            App.Field<MenuItem>(page, "mnChat").PerformClick();
            App.Field<Control>(page, "tbChatBox").Text = text;
            App.Field<MenuItem>(page, "mnChat").PerformClick();
        }

        /// <summary>bob invites carol, carol accepts, bob moves (1, 1); returns the game id.</summary>
        private static string PeerGame(Peer bob, Peer carol, TestServer server)
        {
            // Clearing first keeps earlier messages from satisfying the waits below.
            bob.Clear();
            carol.Clear();
            bob.Send(1089, 25, "carol");
            // bob's confirmation (1093) carries the new game id, which both sides then use.
            string id = Str(Got(bob, 1093, 1, server));
            Got(carol, 1091, 1, server);
            carol.Send(1092, 25, id, true);
            // bob gets 1095 with the game id before he moves, so his move at (1, 1) comes in turn;
            // both players then receive it as 1097.
            Message turn = Got(bob, 1095, 1, server);
            Assert.Equal(id, Str(turn));
            bob.Send(1098, 25, id, 1, 1);
            Got(carol, 1097, 1, server);
            Got(bob, 1097, 1, server);
            return id;
        }

        private static void Run(Action<TestServer> body)
        {
            Jobs.Run(server =>
            {
                // The cache is cleared before login so each job starts alice from the same state.
                // body runs only after the login assertion passes.
                App.ClearCache("alice");
                Assert.True(App.Login("alice", "alice"));
                body(server);
            });
        }
        #endregion

        #region Jobs
        [Fact]
        public void Invite_RefusalShowsMessage_YesOpensBoardOnBothSidesInviterX()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    // Buddy row Caro, refused.
                    InviteFromBuddyRow("bob");
                    Answer(bob, false, server);
                    // Contains needs an entry equal to '|' plus the formatted text, while the
                    // EndsWith checks elsewhere accept anything before the '|'.
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + string.Format(Res("VelsanixCaroPage_DeclineInvitation"), "bob")), 5000));

                    // The chat page's Menu > Caro, accepted: alice is X.
                    bob.Chat("alice", "hi");
                    Assert.True(App.WaitFor(() => App.Page<VelsanixChatPage>() != null, 5000));
                    App.Field<MenuItem>(App.Page<VelsanixChatPage>(), "mnCaro").PerformClick();
                    string id = Answer(bob, true, server);
                    // Waiting for m_sPlayer2 == "bob", not just a non-empty name, confirms that
                    // the chat page's invitation went to bob.
                    Assert.True(App.WaitFor(() => VelsanixCaroPage.isCreatedID(id) && App.Field<string>(VelsanixCaroPage.GetPage(id), "m_sPlayer2") == "bob", 5000));
                    VelsanixCaroPage page = VelsanixCaroPage.GetPage(id);
                    Assert.Same(page, App.Selected);
                    Assert.Equal("alice", App.Field<string>(page, "m_sPlayer1"));
                    Assert.True(App.Field<Control>(page, "pnCaroTable").Visible);

                    // bob invites alice: she is asked, answers Yes, and plays O.
                    bob.Send(1089, 25, "alice");
                    // bob's confirmation gives the new id. alice's reply (1094) then carries that
                    // id, her name and true, read in that order.
                    string id2 = Str(Got(bob, 1093, 1, server));
                    Message yes = Got(bob, 1094, 1, server);
                    Assert.Equal(id2, Str(yes));
                    Assert.Equal("alice", Str(yes));
                    Assert.True(SerializerHelper.ReadBoolean(yes.Data));
                    Assert.Contains(App.Dialogs, d => d.EndsWith("|" + string.Format(Res("Tabmanager_sInviteRequest"), "bob")));
                    VelsanixCaroPage page2 = VelsanixCaroPage.GetPage(id2);
                    // Accepting switches the selected page to the new game, with bob as player 1
                    // because he invited.
                    Assert.Same(page2, App.Selected);
                    Assert.Equal("bob", App.Field<string>(page2, "m_sPlayer1"));
                    Assert.Equal("alice", App.Field<string>(page2, "m_sPlayer2"));
                }
            });
        }

        [Fact]
        public void Play_TapAndEnterPlaceMarks_TurnCountsDown_FiveInARowWinsForBoth()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    VelsanixCaroPage page = Game(bob, server);
                    string id = page.m_sGameID;
                    Assert.True(MyTurn(page));
                    // lbPlayer1 starts with the X mark and alice's name. The text after the
                    // parenthesis changes as the turn counts down, so only the prefix is checked.
                    Assert.True(App.WaitFor(() => App.Field<Control>(page, "lbPlayer1").Text.StartsWith("X :alice("), 3000));

                    Tap(page, 3, 3);
                    Message moved = Got(bob, 1097, 1, server);
                    Assert.Equal(id, Str(moved));
                    Assert.Equal("alice", Str(moved));
                    // The move's remaining fields are x, y and mark: alice's tap at (3, 3) puts
                    // mark 1 there.
                    Assert.Equal(new[] { 3, 3, 1 }, new[] { Int(moved), Int(moved), Int(moved) });
                    Assert.True(App.WaitFor(() => Cell(page, 3, 3) == 1, 3000));

                    // On each pass bob moves at (i, 0), then alice marks (4 + i, 3). With her
                    // first mark at (3, 3) she fills columns 3 to 7 of row 3, which is five in a
                    // row after i = 3. Even passes tap. Odd passes use the keys: for i = 1, Right
                    // moves from the tapped (4, 3) to (5, 3), and for i = 3 from (6, 3) to (7, 3).
                    for (int i = 0; i < 4; i++)
                    {
                        bob.Send(1098, 25, id, i, 0);
                        Assert.True(App.WaitFor(() => Cell(page, i, 0) == 2, 3000));
                        if (i % 2 == 0)
                            Tap(page, 4 + i, 3);
                        else
                        {
                            // The cursor is on the last tapped cell: Right, then Enter.
                            Assert.True(MyTurn(page));
                            Key(page, Keys.Right);
                            Key(page, Keys.Return);
                        }
                        // Checked without waiting, because the mark is already set when Tap or Key
                        // returns.
                        Assert.Equal(1, Cell(page, 4 + i, 3));
                        // bob moves once alice's move reached him (her client spaces its messages).
                        MoveReached(bob, "alice", server);
                    }
                    // After the fifth mark the finish message (1100) names alice as winner; the
                    // dialog and m_bEndGame then follow on her side.
                    Message finish = Got(bob, 1100, 1, server);
                    Assert.Equal(id, Str(finish));
                    Assert.Equal("alice", Str(finish));
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + string.Format(Res("Tabmanager_sWin"), "alice")), 5000));
                    Assert.True(App.WaitFor(() => page.m_bEndGame, 3000));
                }
            });
        }

        [Fact]
        public void TimedOutTurn_SendsSkipAndPassesTurn()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    VelsanixCaroPage page = Game(bob, server);
                    Assert.True(MyTurn(page));
                    // Setting the private countdown m_timer to 2 makes the turn run out quickly.
                    // The page then sends 1101 and hands the turn to player 2.
                    typeof(VelsanixCaroPage).GetField("m_timer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, 2);
                    // server.Log records each message the server receives, so the skip is checked
                    // there rather than at bob.
                    Assert.True(App.WaitFor(() => server.Log.Contains("recv type=1101 cmd=25"), 5000));
                    Assert.Equal(2, App.Field<int>(page, "m_iCurrentTurn"));
                }
            });
        }

        [Fact]
        public void Chat_PlayAgain_RequestDraw_AskedDraw_Close()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                {
                    VelsanixCaroPage page = Game(bob, server);
                    string id = page.m_sGameID;

                    ChatLine(page, "good luck");
                    Message line = Got(bob, 1112, 1, server);
                    // A chat line's fields are sender, game id and text.
                    Assert.Equal(new[] { "alice", id, "good luck" }, new[] { Str(line), Str(line), Str(line) });
                    bob.Send(1112, 25, "bob", id, "thanks");
                    // An incoming line is shown as "sender: text".
                    Assert.True(App.WaitFor(() => App.Field<Control>(page, "lbChat").Text == "bob: thanks", 3000));

                    // Play again invites bob again.
                    App.Field<MenuItem>(page, "mnPlayAgain").PerformClick();
                    Answer(bob, false, server);

                    // Request draw (confirmed): bob is asked; his answer ends the game as a draw for alice.
                    App.Field<MenuItem>(page, "mnRequesDraw").PerformClick();
                    // The request reaches bob as 1104 with the game id and alice's name. The
                    // question alice was shown to confirm it is checked next.
                    Message asked = Got(bob, 1104, 1, server);
                    Assert.Equal(new[] { id, "alice" }, new[] { Str(asked), Str(asked) });
                    Assert.Contains(App.Dialogs, d => d.EndsWith("|" + Res("ViltalkCaroPageQuestion_sRequestDraw")));
                    bob.Send(1105, 25, id);
                    // bob's 1105 ends the game: the draw dialog shows, and the page is removed
                    // from both the id lookup and App.Pages.
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + Res("Tabmanager_sDraw")) && !VelsanixCaroPage.isCreatedID(id), 5000));
                    Assert.DoesNotContain(page, App.Pages<VelsanixCaroPage>());

                    // bob asks alice for a draw: she answers, both see the draw.
                    App.Dialogs.Clear();
                    // Dialogs were cleared just above so that the draw text from the last game
                    // cannot satisfy the checks for this one.
                    page = Game(bob, server);
                    id = page.m_sGameID;
                    // She answers No first: no draw, the game goes on.
                    App.Answers.Enqueue(DialogResult.No);
                    bob.Send(1103, 25, id);
                    // The queue empties once the question has been asked and answered No. After
                    // that, no 1104 reaches bob within 1.5 s and the game stays open.
                    Assert.True(App.WaitFor(() => App.Answers.Count == 0, 5000));
                    Assert.Null(bob.Expect(1104, 1, 1500));
                    Assert.True(VelsanixCaroPage.isCreatedID(id) && !App.Dialogs.Contains("|" + Res("Tabmanager_sDraw")));
                    // With no answer queued, the second request goes through: bob gets 1104, and
                    // alice sees the request text with bob's name.
                    bob.Send(1103, 25, id);
                    Message draw = Got(bob, 1104, 1, server);
                    Assert.Equal(new[] { id, "alice" }, new[] { Str(draw), Str(draw) });
                    Assert.Contains(App.Dialogs, d => d.EndsWith("|" + string.Format(Res("Tabmanager_sRequestDraw"), "bob")));
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + Res("Tabmanager_sDraw")) && !VelsanixCaroPage.isCreatedID(id), 5000));

                    // Close quits: bob wins.
                    page = Game(bob, server);
                    id = page.m_sGameID;
                    // Closing counts as quitting: the finish message names bob as winner, and the
                    // page is gone.
                    App.Field<MenuItem>(page, "mnClose").PerformClick();
                    Message finish = Got(bob, 1100, 1, server);
                    Assert.Equal(new[] { id, "bob" }, new[] { Str(finish), Str(finish) });
                    Assert.DoesNotContain(page, App.Pages<VelsanixCaroPage>());

                    // bob closes his page: alice is told she won.
                    page = Game(bob, server);
                    // bob's 1102 for the game leaves alice as winner; her page stays but is marked
                    // as ended.
                    bob.Send(1102, 25, page.m_sGameID);
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + string.Format(Res("Tabmanager_sWin"), "alice")) && page.m_bEndGame, 5000));
                }
            });
        }

        [Fact]
        public void Watch_RoomFromWhoIsViewing_FinishedGameDenied_ViewShowsBoardMovesAndChat()
        {
            Run(server =>
            {
                using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
                using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
                using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
                {
                    // PeerGame leaves bob and carol in a game with bob's mark at (1, 1).
                    string first = PeerGame(bob, carol, server);
                    // alice's own game page (an invitation to eve, still open) has Who is viewing.
                    VelsanixOutService.GameCaroRequestInfo("eve");
                    // eve only has to receive the invitation, without answering it, for alice's
                    // new page to be selected.
                    Got(eve, 1091, 1, server);
                    Assert.True(App.WaitFor(() => App.Selected is VelsanixCaroPage, 5000));
                    App.Field<MenuItem>(App.Selected, "mnWhoView").PerformClick();
                    Assert.True(App.WaitFor(() => App.Selected is VelsanixCaroRoomPage, 5000));
                    VelsanixCaroRoomPage room = (VelsanixCaroRoomPage)App.Selected;
                    ListBoxPlus matches = App.Field<ListBoxPlus>(room, "lsCaroMatchs");
                    // The list holds two rows. Row 1 is the bob-carol game, with its id in
                    // RealName and a viewer count of 0 in StatusString.
                    Assert.Equal(2, matches.Items.Count);
                    Buddy row = (Buddy)matches.Items[1];
                    Assert.Equal("bob - carol", row.Nick);
                    Assert.Equal(first, row.RealName);
                    Assert.Equal(string.Format(Res("VelsanixCaroPage_sIsViewing"), 0), row.StatusString);

                    // The game ends before alice views it: denied.
                    bob.Send(1102, 25, first);
                    Got(carol, 1100, 1, server);
                    matches.SelectedIndex = 1;
                    matches.UpdateSelectedItem();
                    App.Field<MenuItem>(room, "mnView").PerformClick();
                    Assert.True(App.WaitFor(() => App.Dialogs.Contains("|" + Res("Tabmanager_sViewDenied")), 5000));

                    // A new game: More matches lists it, View joins it with its board.
                    string second = PeerGame(bob, carol, server);
                    App.Field<MenuItem>(room, "mnMoreMatches").PerformClick();
                    // More matches refreshes the list; waiting for row 1's id makes sure it shows
                    // the second game, not the finished one.
                    Assert.True(App.WaitFor(() => matches.Items.Count == 2 && ((Buddy)matches.Items[1]).RealName == second, 5000));
                    matches.SelectedIndex = 1;
                    matches.UpdateSelectedItem();
                    App.Field<MenuItem>(room, "mnView").PerformClick();
                    Assert.True(App.WaitFor(() => VelsanixCaroPage.isCreatedID(second) && App.Selected == VelsanixCaroPage.GetPage(second)
                        && App.Field<string>(App.Selected, "m_sPlayer1") == "bob", 5000));
                    VelsanixCaroPage view = VelsanixCaroPage.GetPage(second);
                    // The viewer's page has m_bIsView set and shows bob's earlier move at (1, 1).
                    Assert.True(view.m_bIsView);
                    Assert.True(App.Field<Control>(view, "pnCaroTable").Visible);
                    Assert.Equal(1, Cell(view, 1, 1));
                    // The players hear of their viewer.
                    Message players;
                    // Player-list updates (1096) carry the game id, a count and the names. Earlier
                    // updates are skipped until the count reaches 3, and the names then follow as
                    // bob, carol, alice.
                    do
                    {
                        players = Got(bob, 1096, 1, server);
                        Assert.Equal(second, Str(players));
                    } while (Int(players) != 3);
                    Assert.Equal(new[] { "bob", "carol", "alice" }, new[] { Str(players), Str(players), Str(players) });

                    // carol's move also reaches the viewer, as mark 2 at (2, 2).
                    carol.Send(1098, 25, second, 2, 2);
                    Assert.True(App.WaitFor(() => Cell(view, 2, 2) == 2, 3000));

                    // A viewer's chat line goes to both players with the same fields as a player's
                    // line.
                    ChatLine(view, "nice move");
                    foreach (Peer p in new[] { bob, carol })
                    {
                        Message line = Got(p, 1112, 1, server);
                        Assert.Equal(new[] { "alice", second, "nice move" }, new[] { Str(line), Str(line), Str(line) });
                    }
                }
            });
        }
        #endregion

        #region Game server rules
        [Fact]
        public void Server_IgnoresMoveOutOfTurnOrOnTakenCell_AndSecondMoveAndWin()
        {
            // Runs against TestServer alone, without logging alice in.
            using (TestServer server = new TestServer())
            using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
            using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
            {
                string id = PeerGame(bob, carol, server);
                bob.Clear();
                carol.Clear();

                // bob (X) moved; a second move of his, and carol's move on his cell, are ignored.
                bob.Send(1098, 25, id, 5, 5);
                carol.Send(1098, 25, id, 1, 1);
                Assert.Null(carol.Expect(1097, 1, 500));
                carol.Send(1098, 25, id, 2, 1);
                Message moved = Got(bob, 1097, 1, server);
                // carol's valid move at (2, 1) reaches bob with mark 2.
                Assert.Equal(new object[] { id, "carol", 2, 1, 2 }, new object[] { Str(moved), Str(moved), Int(moved), Int(moved), Int(moved) });

                // The first move-and-win ends the game for the last mover; the second is ignored.
                bob.Send(1099, 25, id, 1, 1, 1, 0);
                carol.Send(1099, 25, id, 1, 1, 1, 0);
                Message finish = Got(bob, 1100, 1, server);
                Assert.Equal(new[] { id, "carol" }, new[] { Str(finish), Str(finish) });
                // No second finish message arrives, and a move sent after the game has ended is
                // not passed on.
                Assert.Null(bob.Expect(1100, 1, 500));
                bob.Send(1098, 25, id, 9, 9);
                Assert.Null(bob.Expect(1097, 1, 300));
            }
        }

        [Fact]
        public void Server_ViewerGetsBoardLayout_ViewerQuittingLeavesGameRunning_UnknownGameDenied()
        {
            using (TestServer server = new TestServer())
            using (Peer bob = Peer.LoggedIn(server.Port, "bob", "bob"))
            using (Peer carol = Peer.LoggedIn(server.Port, "carol", "carol"))
            using (Peer eve = Peer.LoggedIn(server.Port, "eve", "eve"))
            {
                string id = PeerGame(bob, carol, server);
                // carol moves at x = 19, the board's last column, so the layout's edge is checked.
                carol.Send(1098, 25, id, 19, 2);
                Got(bob, 1097, 1, server);

                eve.Send(1108, 25, id);
                Assert.Equal(id, Str(Got(eve, 1109, 1, server)));
                // The board (1111) comes after the join reply (1109). It holds one byte per cell,
                // 20 by 20, indexed y * 20 + x, so (1, 1) is index 21 and (19, 2) is index 59.
                Message board = Got(eve, 1111, 1, server);
                Assert.Equal(id, Str(board));
                byte[] cells = SerializerHelper.ReadBytes(board.Data);
                Assert.Equal(400, cells.Length);
                Assert.Equal(1, cells[1 * 20 + 1]);
                Assert.Equal(2, cells[2 * 20 + 19]);
                // Only those two cells are non-zero.
                Assert.Equal(2, cells.Length - Array.FindAll(cells, b => b == 0).Length);
                bob.Clear();

                // A viewer's 1102 only changes the player list, whose count drops back to 2; no
                // finish message is sent.
                eve.Send(1102, 25, id);
                Message players = Got(bob, 1096, 1, server);
                Str(players);
                Assert.Equal(2, Int(players));
                Assert.Null(bob.Expect(1100, 1, 300));

                // Asking to join an id the server does not know is answered with 1110.
                eve.Send(1108, 25, "no such game");
                Assert.NotNull(eve.Expect(1110, 1));
            }
        }
        #endregion
    }
}
