/*
 * Shows one caro game as a tab page and keeps a static registry of these pages keyed by game id;
 * GetPage creates a page on demand and the close and finish paths remove it. Incoming game events
 * (board state, moves, turns, players, chat, finish) update a CaroTable model, and the bitmap that
 * CaroTable returns is shown in a PictureBox inside a scrolling panel. Local arrow keys, Return
 * and taps move a cursor and send moves out through VelsanixOutService. A System.Threading.Timer
 * counts down the current turn and updates the labels on the UI thread through Invoke. A page
 * starts behind a wait animation and needs Init or OnJoinViewSuccess to build the board before any
 * move or board event is drawn.
 */
namespace VelsaNix.Controls {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using VelsaNix.Data;
    using VelsaNix.Properties;
    using VelsaNix.Services;
    using VelsaNix.Utilities;

    public class VelsanixCaroPage : TabPage, IVelsanixPage {
        private Panel pnCaroTable;
        private GDIPlusLib.ControlPlus.LabelPlus lbPlayer1;
        private GDIPlusLib.ControlPlus.LabelPlus lbPlayer2;
        private MenuItem mnMenu;
        private MenuItem mnClose;
        private GDIPlusLib.ControlPlus.LabelPlus lbChat;
        private GDIPlusLib.ControlPlus.TextBoxPlus tbChatBox;
        private PictureBox pbCaroTable;
        private Label label1;
        private Panel pnWait;
        private GDIPlusLib.OpenNetCF.AnimateCtl animateCtl1;
        private MenuItem mnChat;
        private MenuItem mnPlayAgain;
        private MenuItem mnRequesDraw;
        private MenuItem mnWhoView;
        private Panel pnChat;
        private CultureInfo culture;
        private string m_sPlayer1;
        private string m_sPlayer2;
        private CaroTable m_ctCaroTable;
        private Bitmap m_bmp;
        /// <summary>
        /// Registry shared by all pages, one page per game id. GetPage adds entries; ClosePage,
        /// OnGameFinish and the win paths remove them.
        /// </summary>
        private static Dictionary<string, VelsanixCaroPage> m_CaroPages = new Dictionary<string, VelsanixCaroPage>();
        /// <summary>
        /// Pixel side of one board cell, scaled from 12. It is used to size the table, place the
        /// cursor rectangle and set the scroll position.
        /// </summary>
        public static int CARO_CELL_SIZE = VelsanixUtil.GetScaledDistance(12, false);
        /// <summary>
        /// Names after the first two in the last player list. It stays null until
        /// OnPlayersInCaroGame runs, and mnMenu_Popup builds no viewer submenu while it is null.
        /// </summary>
        private string[] m_sViewers = null;
        /// <summary>
        /// Seconds left in the current turn. It is set from the turn message and decremented on the
        /// timer thread.
        /// </summary>
        private int m_timer = 0;
        /// <summary>
        /// 1 while player1 (X) is on turn and 2 otherwise. The expression 3 - value switches
        /// between the two.
        /// </summary>
        private int m_iCurrentTurn = 0;
        /// <summary>
        /// True only after a turn message names the host user. It is cleared once a local move is
        /// sent, so one turn allows one send.
        /// </summary>
        private bool m_isTurn = false;
        private System.Threading.TimerCallback timerDelegate;
        private System.Threading.Timer tPlayerTimer;
        /// <summary>
        /// Cursor cell in board coordinates 0..19, without CaroTable.MARGIN. CaroTable indices add
        /// MARGIN to these values.
        /// </summary>
        private int m_iCurrentX;
        private int m_iCurrentY;
        /// <summary>
        /// Pixel offsets that centre the board in the panel. They stay 0 on an axis where the panel
        /// is not larger than the board.
        /// </summary>
        private int m_iStartLocateX;
        private int m_iStartLocateY;
        public bool m_bEndGame = false;
        public string m_sGameID;
        public bool m_bIsView = false;
        /// <summary>
        /// Mark used for this client's own moves. It stays -1 until OnCaroMove sees the first move
        /// from the host user.
        /// </summary>
        public int m_iMyType = -1;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mMainMenu = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu (Menu with Chat, Play again, Request draw and Who view, plus Close), the
        /// board panel, wait panel and chat panel. Most texts and bounds come from resources. The X
        /// label is red and the O label is blue.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixCaroPage));
            this.mMainMenu = new System.Windows.Forms.MainMenu();
            this.mnMenu = new System.Windows.Forms.MenuItem();
            this.mnChat = new System.Windows.Forms.MenuItem();
            this.mnPlayAgain = new System.Windows.Forms.MenuItem();
            this.mnRequesDraw = new System.Windows.Forms.MenuItem();
            this.mnWhoView = new System.Windows.Forms.MenuItem();
            this.mnClose = new System.Windows.Forms.MenuItem();
            this.pnCaroTable = new System.Windows.Forms.Panel();
            this.pbCaroTable = new System.Windows.Forms.PictureBox();
            this.lbPlayer1 = new GDIPlusLib.ControlPlus.LabelPlus();
            this.lbPlayer2 = new GDIPlusLib.ControlPlus.LabelPlus();
            this.lbChat = new GDIPlusLib.ControlPlus.LabelPlus();
            this.tbChatBox = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.label1 = new System.Windows.Forms.Label();
            this.pnWait = new System.Windows.Forms.Panel();
            this.animateCtl1 = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.pnChat = new System.Windows.Forms.Panel();
            this.pnCaroTable.SuspendLayout();
            this.pnWait.SuspendLayout();
            this.pnChat.SuspendLayout();
            this.SuspendLayout();
            this.mMainMenu.MenuItems.Add(this.mnMenu);
            this.mMainMenu.MenuItems.Add(this.mnClose);
            this.mnMenu.MenuItems.Add(this.mnChat);
            this.mnMenu.MenuItems.Add(this.mnPlayAgain);
            this.mnMenu.MenuItems.Add(this.mnRequesDraw);
            this.mnMenu.MenuItems.Add(this.mnWhoView);
            resources.ApplyResources(this.mnMenu, "mnMenu");
            this.mnMenu.Popup += new EventHandler(this.mnMenu_Popup);
            resources.ApplyResources(this.mnChat, "mnChat");
            this.mnChat.Click += new EventHandler(this.mnChat_Click);
            resources.ApplyResources(this.mnPlayAgain, "mnPlayAgain");
            this.mnPlayAgain.Click += new EventHandler(this.mnPlayAgain_Click);
            resources.ApplyResources(this.mnRequesDraw, "mnRequesDraw");
            this.mnRequesDraw.Click += new EventHandler(this.mnRequesDraw_Click);
            resources.ApplyResources(this.mnWhoView, "mnWhoView");
            this.mnWhoView.Click += new EventHandler(this.mnWhoView_Click);
            resources.ApplyResources(this.mnClose, "mnClose");
            this.mnClose.Click += new EventHandler(this.mnClose_Click);
            resources.ApplyResources(this.pnCaroTable, "pnCaroTable");
            this.pnCaroTable.Controls.Add(this.pbCaroTable);
            this.pnCaroTable.Name = "pnCaroTable";
            resources.ApplyResources(this.pbCaroTable, "pbCaroTable");
            this.pbCaroTable.Name = "pbCaroTable";
            this.pbCaroTable.MouseUp += new MouseEventHandler(this.pbCaroTable_MouseUp);
            this.lbPlayer1.ForeColor = Color.Red;
            resources.ApplyResources(this.lbPlayer1, "lbPlayer1");
            this.lbPlayer1.Name = "lbPlayer1";
            resources.ApplyResources(this.lbPlayer2, "lbPlayer2");
            this.lbPlayer2.ForeColor = Color.FromArgb(0, 0, 0xc0);
            this.lbPlayer2.Name = "lbPlayer2";
            this.lbPlayer2.TextAlign = StringAlignment.Far;
            resources.ApplyResources(this.lbChat, "lbChat");
            this.lbChat.ForeColor = SystemColors.ActiveBorder;
            this.lbChat.Name = "lbChat";
            this.tbChatBox.BackColor = Color.FromArgb(0xff, 0xff, 0xc0);
            resources.ApplyResources(this.tbChatBox, "tbChatBox");
            this.tbChatBox.Name = "tbChatBox";
            this.tbChatBox.KeyUp += new KeyEventHandler(this.tbChatBox_KeyUp);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.pnWait.Controls.Add(this.animateCtl1);
            resources.ApplyResources(this.pnWait, "pnWait");
            this.pnWait.Name = "pnWait";
            this.animateCtl1.BackColor = SystemColors.AppWorkspace;
            this.animateCtl1.DelayInterval = 100;
            this.animateCtl1.FrameWidth = 0x10;
            resources.ApplyResources(this.animateCtl1, "animateCtl1");
            this.animateCtl1.Name = "animateCtl1";
            this.pnChat.Controls.Add(this.tbChatBox);
            this.pnChat.Controls.Add(this.lbChat);
            resources.ApplyResources(this.pnChat, "pnChat");
            this.pnChat.Name = "pnChat";
            this.Controls.Add(this.pnCaroTable);
            this.Controls.Add(this.pnWait);
            this.Controls.Add(this.lbPlayer1);
            this.Controls.Add(this.lbPlayer2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnChat);
            this.Name = "VelsanixCaroPage";
            resources.ApplyResources(this, "$this");
            this.pnCaroTable.ResumeLayout(false);
            this.pnWait.ResumeLayout(false);
            this.pnChat.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A new page shows only the wait animation, with the board hidden, until Init or viewer
        /// data arrives. The timer callback is prepared here, but the timer itself is only created
        /// in OnCaroPlayerTurn.
        /// </summary>
        public VelsanixCaroPage(string sGameID) {
            this.InitializeComponent();
            this.lbChat.Text = "";
            this.animateCtl1.Image = Resources.busy;
            m_sGameID = sGameID;
            tbChatBox.Visible = false;
            lbChat.Visible = true;
            timerDelegate = new System.Threading.TimerCallback(this.OnDecreaceTimer);
            // Key handling sits on the board panel because OnGotFocus and SetFocus keep focus
            // there.
            this.pnCaroTable.KeyUp += new KeyEventHandler(OnCaroTableKeyUp);
            m_isTurn = false;
            m_bEndGame = false;
            this.lbPlayer1.Text = string.Empty;
            this.lbPlayer2.Text = string.Empty;
            m_sPlayer1 = string.Empty;
            m_sPlayer2 = string.Empty;
            this.lbPlayer1.AutoScroll = true;
            this.lbPlayer2.AutoScroll = true;
            this.lbChat.AutoScroll = true;
            this.lbChat.Font = new Font("Tahoma", 9, FontStyle.Bold);
            this.tbChatBox.Font = new Font("Tahoma", 9, FontStyle.Bold);
            m_iMyType = -1;
            StartAnimate();
            UpdateLocale();
        }

        /// <summary>
        /// Player1 is labelled X and player2 is labelled O. The board is built only on the first
        /// call; later calls relabel and hide the animation but keep the current board and its
        /// moves.
        /// </summary>
        public void Init(string player1, string player2) {
            m_sPlayer1 = player1;
            m_sPlayer2 = player2;

            lbPlayer1.Text = "X: " + player1;
            lbPlayer2.Text = "O: " + player2;
            if (m_ctCaroTable == null)
                drawTable();
            StopAnimate();
        }

        /// <summary>
        /// Resets the cursor to cell (10,10), centres the board and replaces the CaroTable, so all
        /// earlier moves are discarded. Example: a panel 300 px wide with a 240 px board gives
        /// m_iStartLocateX = round(60 / 2) = 30.
        /// </summary>
        public void drawTable() {
            m_iCurrentX = 10;
            m_iCurrentY = 10;
            int cellsize = CARO_CELL_SIZE;
            int caroTableSize = cellsize * CaroTable.PICTURE_CELLS;
            int pnlWidth = this.pnCaroTable.Size.Width;
            int pnlHeight = this.pnCaroTable.Size.Height;
            if (pnlWidth > caroTableSize) {
                m_iStartLocateX = (int)Math.Round(((double)pnlWidth - caroTableSize) / 2);
            }
            if (pnlHeight > caroTableSize) {
                m_iStartLocateY = (int)Math.Round(((double)pnlHeight - caroTableSize) / 2);
            }
            m_ctCaroTable = new CaroTable();

            //khoi tao ban co
            m_bmp = new Bitmap(m_ctCaroTable.InitCaroTable(cellsize, m_iStartLocateX, m_iStartLocateY, null));
            // Viewers never get the blue cursor rectangle.
            if (!m_bIsView)
                DrawRectangle();
            UpdateCaroTable();
            m_bEndGame = false;
            pnCaroTable.Focus();
        }


        /// <summary>
        /// Shows the wait panel and hides the board so that no input reaches the board while
        /// players are unknown.
        /// </summary>
        public void StartAnimate() {
            this.pnWait.Visible = true;
            this.animateCtl1.StartAnimation();
            this.pnCaroTable.Visible = false;
        }

        public void StopAnimate() {
            this.animateCtl1.StopAnimation();
            this.pnWait.Visible = false;
            this.pnCaroTable.Visible = true;
        }

        /// <summary>
        /// Passes focus on to the board panel so that arrow and Return keys reach OnCaroTableKeyUp.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            this.pnCaroTable.Focus();
        }

        /// <summary>
        /// The null checks keep this handler from failing if it runs before the controls exist.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (this.lbChat != null) {
                // The chat label takes the text box bounds so the two can replace each other in
                // the same place when mnChat_Click toggles them.
                this.lbChat.Bounds = this.tbChatBox.Bounds;
            }
            if (this.lbPlayer2 != null) {
                // The player labels split the width in halves. Example: a width of 240 puts X at
                // 0..120 and O at 120..240.
                this.lbPlayer2.Bounds = new Rectangle(Width / 2, 0, Width / 2, lbPlayer2.Height);
            }
            if (this.lbPlayer1 != null) {
                this.lbPlayer1.Bounds = new Rectangle(0, 0, Width / 2, lbPlayer1.Height);
            }

            if (this.animateCtl1 != null) {
                // The busy animation is kept square at a scaled 16 px and centred horizontally.
                int animationSize = VelsanixUtil.GetScaledDistance(16, true);
                this.animateCtl1.Bounds = new Rectangle(Width / 2 - animationSize / 2, animateCtl1.Top, animationSize, animationSize);
            }
        }

        #region Public methods

        /// <summary>
        /// Tim room cu voi room id
        /// </summary>
        /// <param name="gameID">room id</param>
        /// <returns>true neu room da ton tai</returns>
        public static bool isCreatedID(string gameID) {
            return m_CaroPages.ContainsKey(gameID);
        }

        /// <summary>
        /// Creates the page lazily. Every caller that asks for the same id gets the same instance
        /// until the id is removed from the registry.
        /// </summary>
        public static VelsanixCaroPage GetPage(string gameID) {
            if (!m_CaroPages.ContainsKey(gameID)) {
                m_CaroPages.Add(gameID, new VelsanixCaroPage(gameID));
            }
            return m_CaroPages[gameID];
        }

        /// <summary>
        /// Returns the live registry, not a copy, so any change a caller makes affects lookups
        /// here.
        /// </summary>
        public static Dictionary<string, VelsanixCaroPage> GetListCaroID() {
            return m_CaroPages;
        }

        /// <summary>
        /// set thuoc tinh cho user khi vao view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnJoinViewSuccess(object sender, EventArgs e) {
            this.m_bIsView = true;
            String myRoomid = sender.ToString();
            mnMenu.MenuItems.Remove(mnPlayAgain);
            mnMenu.MenuItems.Remove(mnRequesDraw);
            mnRequesDraw.Dispose();
            drawTable();
        }

        /// <summary>
        /// update ban co mo phong sau khi tinh toan day du
        /// </summary>
        private void UpdateCaroTable() {
            // Sizing the picture box to the bitmap lets the panel scroll when the board is larger
            // than the panel.
            pbCaroTable.Image = m_bmp;
            pbCaroTable.Size = m_bmp.Size;
        }

        /// <summary>
        /// Cap nhat ban co mo phong
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnGameCaroBoardCome(object sender, EventArgs e) {
            // The sender is the whole board state as a byte array. The viewer flag is copied to
            // the table before the state is rendered.
            if (this.m_bIsView)
                m_ctCaroTable.bIsView = true;
            m_bmp = new Bitmap(m_ctCaroTable.setTableCaroState(((byte[])sender)));
            UpdateCaroTable();
        }

        /// <summary>
        /// Nhan sự kiện chat
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCaroGameChat(object sender, EventArgs e) {
            BuddyMessage bm = (BuddyMessage)sender;
            // Only the latest chat line is shown; each new message replaces the previous one.
            this.lbChat.Text = bm.Nick + ": " + bm.Message;
        }

        /// <summary>
        /// Nhan move cua ngươoi choi (chu phong hoac nguoi tham gia choi)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCaroMove(object sender, EventArgs e) {
            try {
                BuddyMessage msg = (BuddyMessage)sender;
                // An OfflineMess of true means mark 1, and false means mark 2.
                int iMoverType = ((msg.OfflineMess) ? 1 : 2);
                String userName = msg.Nick;
                // The first move seen from the host user fixes m_iMyType, the mark this client draws
                // for its own local moves. After that, echoes of the host's moves are dropped
                // because the local key or tap handler already drew them.
                if (m_iMyType == -1) {
                    if (userName == VelsanixUtil.HostUser) m_iMyType = iMoverType;
                } else {
                    if (userName == VelsanixUtil.HostUser) return;
                }
                // Coordinates arrive as strings in Message and Time, in board coordinates.
                // Example: "3" and "7" check iCaroTable[3 + MARGIN, 7 + MARGIN]. A parse failure
                // or bad cast ends in the empty catch, so the move is dropped.
                short x = short.Parse(msg.Message);
                short y = short.Parse(msg.Time);
                // A move on an occupied cell is ignored, which also drops repeated messages for
                // the same move.
                if (this.m_ctCaroTable.iCaroTable[x + CaroTable.MARGIN, y + CaroTable.MARGIN] != 0)
                    return;
                m_bmp = new Bitmap(m_ctCaroTable.PlayerHit(iMoverType, x, y, userName));
                if (m_ctCaroTable.isFinish) {
                    // Reports the start of the winning line, converted back by subtracting MARGIN,
                    // its direction windx and windy, and the last move.
                    VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN, m_ctCaroTable.windx, m_ctCaroTable.windy, x, y);
                    // The page leaves the registry here only if OnGameFinish already ran.
                    // OnGameFinish covers the opposite order.
                    if (m_bEndGame) m_CaroPages.Remove(m_sGameID);
                } else {
                    if (!m_bIsView) DrawRectangle();
                }
                UpdateCaroTable();
            } catch (Exception) { }
        }

        /// <summary>
        /// Nhan cac user khac khi view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPlayersInCaroGame(object sender, EventArgs e) {
            // The sender lists the two players first and any viewers after them. Example:
            // ["a","b","c"] gives players a and b and one viewer, c. Lists with fewer than two
            // names are ignored.
            if (this.m_bEndGame == true) return;
            string[] sPlayers = (string[])sender;
            if (sPlayers.Length < 2) return;
            // Names are only set when both are still empty, which is how a viewer learns who is
            // playing.
            if (this.m_sPlayer1.Equals(string.Empty) && this.m_sPlayer2.Equals(string.Empty)) {
                Init(sPlayers[0], sPlayers[1]);
                StopAnimate();
            }
			string[] sView = new string[sPlayers.Length - 2];
			for (int i = 2; i < sPlayers.Length; i++) {
				sView[i - 2] = sPlayers[i];
			}

            lbChat.Text = string.Format(VelsanixUtil.GetResString("VelsanixCaroPage_sIsViewing"), sView.Length);
            m_sViewers = sView;
        }

        /// <summary>
        /// tạo game caro mới (menu mời đi chơi cờ)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCreateNewCaroGame(object sender, EventArgs e) {
            // The sender is an Invite item whose parent item's Text is a viewer name, as built in
            // mnMenu_Popup.
            MenuItem mnBuddy = (MenuItem)sender;
            string userName = ((MenuItem)mnBuddy.Parent).Text;
            VelsanixOutService.GameCaroRequestInfo(userName);
            MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation"));
        }

        /// <summary>
        /// Khi đồng ý chơi game caro và hoan tat game
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAcceptPlayCaro(object sender, EventArgs e) {
            // The sender becomes player1 (X) and the host user becomes player2 (O). The table flag
            // is set after Init because Init may be the call that creates the table.
            this.m_bIsView = false;
            Init((string)sender, VelsanixUtil.HostUser);
            m_ctCaroTable.bIsView = false;
        }

        /// <summary>
        /// tao thoi gian cho luot di
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnCaroPlayerTurn(object sender, EventArgs e) {
            // The message Nick is the player on turn and Message gives its seconds. Any name other
            // than player1 counts as turn 2.
            if (this.m_bEndGame == true) return;
            System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false);
            BuddyMessage bm = (BuddyMessage)sender;
            String userName = bm.Nick;
            m_timer = short.Parse(bm.Message);
            if (userName == m_sPlayer1) {
                m_iCurrentTurn = 1;
            } else {
                m_iCurrentTurn = 2;
            }
            if (userName == VelsanixUtil.HostUser)
                m_isTurn = true;
            else m_isTurn = false;
            // The old timer is disposed first so that only one countdown runs at a time.
            if (tPlayerTimer != null)
                tPlayerTimer.Dispose();
            // The timer fires at once and then every 1000 ms on a thread-pool thread. The first
            // tick already decrements, so a turn of "30" first shows 29.
            tPlayerTimer = new System.Threading.Timer(this.timerDelegate, autoEvent, 0, 1000);
        }


        /// <summary>
        /// Runs on the UI thread through Invoke and puts the remaining seconds after the name of
        /// the player on turn. At 0 both labels lose their counter.
        /// </summary>
        public void DecreaseTime(object sender, EventArgs e) {
            if (m_sPlayer1.Equals(string.Empty) && this.m_sPlayer2.Equals(string.Empty)) return;
            if (m_iCurrentTurn == 1) {
                lbPlayer1.Text = "X :" + m_sPlayer1 + "(" + m_timer + ")";
                lbPlayer2.Text = "O :" + m_sPlayer2;
            } else {
                lbPlayer1.Text = "X :" + m_sPlayer1;
                lbPlayer2.Text = "O :" + m_sPlayer2 + "(" + m_timer + ")";
            }
            if (m_timer == 0) {
                lbPlayer1.Text = "X :" + m_sPlayer1;
                lbPlayer2.Text = "O :" + m_sPlayer2;
            }
        }

        /// <summary>
        /// tinh thoi gian cho luot DI
        /// </summary>
        /// <param name="StatusInfo"></param>
        public void OnDecreaceTimer(object StatusInfo) {
            if (this.tPlayerTimer == null) {
                return;
            }
            System.Threading.AutoResetEvent autoEvent = (System.Threading.AutoResetEvent)StatusInfo;
            m_timer--;
            try {
                // If Invoke throws, for example after the page is gone, the tick ends before the
                // zero check, so no skip is sent for that tick.
                this.Invoke(new EventHandler(this.DecreaseTime), new Object[2]);
            } catch (Exception) {
                return;
            }
            // Only an exact 0 stops the timer. It sends a skip for the turn and switches the local
            // turn: 1 becomes 2 and 2 becomes 1.
            if (m_timer == 0) {
                this.tPlayerTimer.Dispose();
                autoEvent.Reset();
                VelsanixOutService.GameCaroSkip(m_sGameID);
                m_iCurrentTurn = 3 - m_iCurrentTurn;
            }
        }

        /// <summary>
        /// Stops the countdown, removes the counters from the labels and takes Chat, Request draw
        /// and Who view out of the menu. A viewer's menu is also blanked and disabled.
        /// </summary>
        public void OnGameFinish(object sender, EventArgs e) {
            this.m_bEndGame = true;
            try {
                if (tPlayerTimer != null) tPlayerTimer.Dispose();
            } catch (Exception) {
            }
            lbPlayer1.Text = "X :" + m_sPlayer1;
            lbPlayer2.Text = "O :" + m_sPlayer2;
            this.mnMenu.MenuItems.Remove(mnChat);
            this.mnMenu.MenuItems.Remove(mnRequesDraw);
            this.mnMenu.MenuItems.Remove(mnWhoView);
            if (this.m_bIsView) {
                this.mnMenu.Text = "";
                this.mnMenu.Enabled = false;
            }
            // The page leaves the registry only if the local table saw the win. Otherwise it stays
            // until ClosePage, or until a later winning move in OnCaroMove or a local move removes
            // it.
            if (m_ctCaroTable != null && m_ctCaroTable.isFinish)
                m_CaroPages.Remove(m_sGameID);
        }

        /// <summary>
        /// Reloads the page's texts for VelsanixUtil.CurrentCulture and skips any menu item field
        /// that is null.
        /// </summary>
        public void UpdateLocale() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VelsanixCaroPage));
            this.culture = VelsanixUtil.CurrentCulture;

            this.Text = "Caro game ";
            mnClose.Text = resources.GetString("mnClose.Text", culture);
            if (mnPlayAgain != null) mnPlayAgain.Text = resources.GetString("mnPlayAgain.Text", culture);
            if (mnWhoView != null) mnWhoView.Text = resources.GetString("mnWhoView.Text", culture);
            if (mnRequesDraw != null) mnRequesDraw.Text = resources.GetString("mnRequesDraw.Text", culture);
        }

        #endregion

        #region Properties
        public System.Windows.Forms.MainMenu Menu {
            get {
                return mMainMenu;
            }
        }

        public System.Globalization.CultureInfo Culture {
            get {
                return culture;
            }
        }

        public void SetFocus() {
            this.pnCaroTable.Focus();
        }

        /// <summary>
        /// Removes the page from the registry before disposing it. Only players, not viewers, tell
        /// the server they are quitting.
        /// </summary>
        public void ClosePage() {
            m_CaroPages.Remove(m_sGameID);
            if (!m_bIsView)
                VelsanixOutService.GameCaroQuit(m_sGameID);
            if (tPlayerTimer != null)
                tPlayerTimer.Dispose();
            base.Dispose();
        }

        #endregion

        private void mnClose_Click(object sender, EventArgs e) {
            this.ClosePage();
        }

        /// <summary>
        /// Return in the chat box sends the text through the same toggle as the Chat menu item.
        /// </summary>
        private void tbChatBox_KeyUp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return)
                mnChat_Click(sender, e);
        }

        /// <summary>
        /// The viewer submenu is rebuilt each time the menu opens, from m_sViewers. Each viewer
        /// item gets Chat and Invite children, whose handlers read the viewer name from the parent
        /// item's Text.
        /// </summary>
        private void mnMenu_Popup(object sender, EventArgs e) {
            if (this.m_sViewers == null) return;
            if (mnWhoView == null) {
                mnWhoView = new MenuItem();
                mnWhoView.Text = VelsanixUtil.GetResString("VelsanixCaroRoomPage_sWhoIsView");
                mnMenu.MenuItems.Add(mnWhoView);
            }
            mnWhoView.MenuItems.Clear();

            for (int i = 0; i < m_sViewers.Length; i++) {
                MenuItem miViewer = new MenuItem(); ;
                miViewer.Text = m_sViewers[i].ToString();
                MenuItem miChat = new MenuItem();
                miChat.Text = "Chat";
                miChat.Click += new EventHandler(this.OnBuddyChat);
                MenuItem miInvite = new MenuItem();
                miInvite.Text = VelsanixUtil.GetResString("VelsanixCaroPage_sInviteCaro"); ;
                miInvite.Click += new EventHandler(this.OnCreateNewCaroGame);
                miViewer.MenuItems.Add(miChat);
                miViewer.MenuItems.Add(miInvite);
                mnWhoView.MenuItems.Add(miViewer);
            }
        }

        /// <summary>
        /// Assumes the page's parent is a TabManager. Opens or reuses that user's chat page, marks
        /// it NewBuddy when the user is not in the buddy list, adds the tab if it is missing and
        /// selects it.
        /// </summary>
        private void OnBuddyChat(object sender, EventArgs e) {
            MenuItem mBuddy = (MenuItem)sender;
            String userName = ((MenuItem)mBuddy.Parent).Text;
            TabManager tabs = (TabManager)this.Parent;
            VelsanixChatPage page = VelsanixChatPage.GetPage(userName);
            page.NewBuddy = !VelsanixBuddyPage.GetInstance().FindBuddy(userName);

            int idx = tabs.TabPages.IndexOf(page);
            if (idx < 0) {
                VelsanixUtil.AddTabPage(tabs, page);
                idx = tabs.TabPages.Count - 1;
            }
            tabs.SelectedIndex = idx;
        }

        /// <summary>
        /// Starts from a clone of the table's bmpTemp so that earlier cursor rectangles don't pile
        /// up, and disposes the previous bitmap first. Any drawing error is swallowed and leaves
        /// m_bmp as it is.
        /// </summary>
        private void DrawRectangle() {
            try {
                m_bmp.Dispose();
                m_bmp = (Bitmap)m_ctCaroTable.bmpTemp.Clone();
                using (Graphics gph = Graphics.FromImage(m_bmp)) {
                    // Cell to pixel: (cell + MARGIN) * CARO_CELL_SIZE + start offset, so the
                    // rectangle lines up with the table's margin cells.
                    int x = (m_iCurrentX + CaroTable.MARGIN) * CARO_CELL_SIZE + m_iStartLocateX;
                    int y = (m_iCurrentY + CaroTable.MARGIN) * CARO_CELL_SIZE + m_iStartLocateY;
                    Rectangle ractx = new Rectangle(x, y, CARO_CELL_SIZE, CARO_CELL_SIZE);
                    gph.DrawRectangle(new Pen(Color.Blue, 2), ractx);
                }
            } catch {
            }
        }

        private void OnCaroTableKeyUp(object sender, KeyEventArgs e) {
            if (m_ctCaroTable == null) return;
            if (m_bEndGame || m_bIsView) return;
            // The arrow keys move the cursor within 0..19 and scroll the panel so the cursor cell
            // sits at its top left. Example: cell (5,3) with 12 px cells scrolls to (60,36).
            if (e.KeyCode == Keys.Left) {
                if (m_iCurrentX == 0)
                    return;
                m_iCurrentX--;
                DrawRectangle();
                pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
                UpdateCaroTable();
            }
            if (e.KeyCode == Keys.Right) {
                if (m_iCurrentX == 19)
                    return;
                m_iCurrentX++;
                DrawRectangle();
                pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
                UpdateCaroTable();
            }
            if (e.KeyCode == Keys.Up) {
                if (m_iCurrentY == 0)
                    return;
                m_iCurrentY--;
                DrawRectangle();
                pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
                UpdateCaroTable();
            }
            if (e.KeyCode == Keys.Down) {
                if (m_iCurrentY == 19)
                    return;
                m_iCurrentY++;
                DrawRectangle();
                pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
                UpdateCaroTable();
            }
            if (e.KeyCode == Keys.Return) {
                // A move is accepted only during this client's turn and only on an empty cell.
                if (!m_isTurn)
                    return;
                if (this.m_ctCaroTable.iCaroTable[m_iCurrentX + CaroTable.MARGIN, m_iCurrentY + CaroTable.MARGIN] != 0)
                    return;
                // The move is always sent to the server. It is drawn locally only once m_iMyType is
                // known; until then the board waits for the echoed move in OnCaroMove.
                VelsanixOutService.GameCaroMove(m_iCurrentX, m_iCurrentY, m_sGameID);
                if (m_iMyType != -1) {
                    m_bmp = (Bitmap)m_ctCaroTable.PlayerHit(m_iMyType, m_iCurrentX, m_iCurrentY, VelsanixUtil.HostUser).Clone();
                    if (m_ctCaroTable.isFinish) {
                        VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN, m_ctCaroTable.windx, m_ctCaroTable.windy, m_iCurrentX, m_iCurrentY);
                        if (m_bEndGame) m_CaroPages.Remove(m_sGameID);
                    } else {
                        if (!m_bIsView) DrawRectangle();
                    }
                    UpdateCaroTable();
                }
                // Cleared even when the move was not drawn, so a second Return cannot send again
                // before the next turn message.
                m_isTurn = false;
            }
        }

        /// <summary>
        /// A tap places a move directly. It goes through the same checks, send, local draw and win
        /// report as Return.
        /// </summary>
        private void pbCaroTable_MouseUp(object sender, MouseEventArgs e) {
            if (m_ctCaroTable == null) return;
            if (!m_isTurn || m_bIsView || this.m_bEndGame == true) return;
            // CellAt gives table indices that include the margin. After MARGIN is subtracted, only
            // cells in 0..19 are accepted.
            int x = m_ctCaroTable.CellAt(e.X, e.Y).X;
            int y = m_ctCaroTable.CellAt(e.X, e.Y).Y;
            x -= CaroTable.MARGIN;
            y -= CaroTable.MARGIN;
            if (x > 19 || y > 19 || x < 0 || y < 0)
                return;
            m_iCurrentX = x;
            m_iCurrentY = y;
            if (this.m_ctCaroTable.iCaroTable[m_iCurrentX + CaroTable.MARGIN, m_iCurrentY + CaroTable.MARGIN] != 0)
                return;
            VelsanixOutService.GameCaroMove(m_iCurrentX, m_iCurrentY, m_sGameID);
            if (m_iMyType != -1) {
                m_bmp = (Bitmap)m_ctCaroTable.PlayerHit(m_iMyType, m_iCurrentX, m_iCurrentY, VelsanixUtil.HostUser).Clone();
                if (m_ctCaroTable.isFinish) {
                    VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN, m_ctCaroTable.windx, m_ctCaroTable.windy, m_iCurrentX, m_iCurrentY);
                    if (m_bEndGame) m_CaroPages.Remove(m_sGameID);
                } else {
                    if (!m_bIsView) DrawRectangle();
                }
                UpdateCaroTable();
            }
            m_isTurn = false;
            // Gives focus back to the board panel so the keys keep working after a tap.
            this.SetFocus();
        }

        /// <summary>
        /// Sends a new invitation to the opponent, which is whichever of the two players is not the
        /// host user.
        /// </summary>
        private void mnPlayAgain_Click(object sender, EventArgs e) {
            if (m_sPlayer1.Equals(VelsanixUtil.HostUser))
                VelsanixOutService.GameCaroRequestInfo(m_sPlayer2);
            else VelsanixOutService.GameCaroRequestInfo(m_sPlayer1);
        }

        private void mnRequesDraw_Click(object sender, EventArgs e) {
            String question = VelsanixUtil.GetResString("ViltalkCaroPageQuestion_sRequestDraw");
            // The draw request is sent only after the user answers Yes.
            if (MessageBox.Show(question, "Requesting Draw", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                VelsanixOutService.GameCaroRequestDraw(m_sGameID);
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_sRequestDrawSent"));
            }
        }

        /// <summary>
        /// Asks for the running games; the list opens the room page (TabManager.OnGameCaroPlayingList).
        /// </summary>
        private void mnWhoView_Click(object sender, EventArgs e) {
            VelsanixOutService.GameCaroRequestPlayingList();
        }

        /// <summary>
        /// Toggles the chat area. While the label is visible, the first press shows an empty text
        /// box. The next press sends the text, shows it as the host's own line and returns focus to
        /// the board.
        /// </summary>
        private void mnChat_Click(object sender, EventArgs e) {
            if (lbChat.Visible == false) {
                String nick = VelsanixUtil.HostUser;
                VelsanixOutService.GameCaroChat(nick, this.tbChatBox.Text, m_sGameID);
                this.lbChat.Text = nick + ": " + tbChatBox.Text;
                this.lbChat.Font = new Font("Tahoma", 9, FontStyle.Regular);
                this.tbChatBox.Text = "";
                this.lbChat.Visible = true;
                this.tbChatBox.Visible = false;
                this.pnCaroTable.Focus();
            } else {
                this.tbChatBox.Visible = true;
                this.tbChatBox.Text = string.Empty;
                this.tbChatBox.Font = new Font("Tahoma", 9, FontStyle.Regular);
                this.lbChat.Visible = false;
                this.lbChat.Text = string.Empty;
                this.tbChatBox.Focus();
            }
        }
    }
}
