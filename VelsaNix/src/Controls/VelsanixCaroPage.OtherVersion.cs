using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

using VelsaNix.Services;
using VelsaNix.Data;

using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
	public class VelsanixCaroPage : TabPage, IVelsanixPage
	{
        /// <summary>
        /// Size of a cell of the caro board
        /// </summary>
        public static int CARO_CELL_SIZE = VelsanixUtil.GetScaledDistance(12, false);

        /************************************************************************/
        /* DECLARE A CARO OBJECT CALLED PAGES */
        /************************************************************************/
        #region -- Pages for CaroGame --
        /// <summary>
        /// using this to check out the page contain Caro Game or not 
        /// Each page is made as an item of the dictionary
        /// Value is an object with page type = Caro
        /// </summary>
        private static readonly Dictionary<string, VelsanixCaroPage> m_CaroPages = new Dictionary<string, VelsanixCaroPage>();
        #endregion

        #region -- Components --
        /// <summary>
        /// The components
        /// </summary>
        private IContainer components;
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region -- Design code --
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixCaroPage));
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
            this.tbChatBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pnWait = new System.Windows.Forms.Panel();
            this.animateCtl1 = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.pnChat = new System.Windows.Forms.Panel();
            this.pnCaroTable.SuspendLayout();
            this.pnWait.SuspendLayout();
            this.pnChat.SuspendLayout();
            this.SuspendLayout();
            // 
            // mMainMenu
            // 
            this.mMainMenu.MenuItems.Add(this.mnMenu);
            this.mMainMenu.MenuItems.Add(this.mnClose);
            // 
            // mnMenu
            // 
            this.mnMenu.MenuItems.Add(this.mnChat);
            this.mnMenu.MenuItems.Add(this.mnPlayAgain);
            this.mnMenu.MenuItems.Add(this.mnRequesDraw);
            this.mnMenu.MenuItems.Add(this.mnWhoView);
            resources.ApplyResources(this.mnMenu, "mnMenu");
            this.mnMenu.Popup += new System.EventHandler(this.mnMenu_Popup);
            // 
            // mnChat
            // 
            resources.ApplyResources(this.mnChat, "mnChat");
            this.mnChat.Click += new System.EventHandler(this.mnChat_Click);
            // 
            // mnPlayAgain
            // 
            resources.ApplyResources(this.mnPlayAgain, "mnPlayAgain");
            this.mnPlayAgain.Click += new System.EventHandler(this.mnPlayAgain_Click);
            // 
            // mnRequesDraw
            // 
            resources.ApplyResources(this.mnRequesDraw, "mnRequesDraw");
            this.mnRequesDraw.Click += new System.EventHandler(this.mnRequesDraw_Click);
            // 
            // mnWhoView
            // 
            resources.ApplyResources(this.mnWhoView, "mnWhoView");
            this.mnWhoView.Click += new System.EventHandler(this.mnWhoView_Click);
            // 
            // mnClose
            // 
            resources.ApplyResources(this.mnClose, "mnClose");
            this.mnClose.Click += new System.EventHandler(this.mnClose_Click);
            // 
            // pnCaroTable
            // 
            resources.ApplyResources(this.pnCaroTable, "pnCaroTable");
            this.pnCaroTable.Controls.Add(this.pbCaroTable);
            this.pnCaroTable.Name = "pnCaroTable";
            // 
            // pbCaroTable
            // 
            resources.ApplyResources(this.pbCaroTable, "pbCaroTable");
            this.pbCaroTable.Name = "pbCaroTable";
            this.pbCaroTable.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCaroTable_MouseUp);
            // 
            // lbPlayer1
            // 
            this.lbPlayer1.ForeColor = System.Drawing.Color.Red;
            resources.ApplyResources(this.lbPlayer1, "lbPlayer1");
            this.lbPlayer1.Name = "lbPlayer1";
            // 
            // lbPlayer2
            // 
            resources.ApplyResources(this.lbPlayer2, "lbPlayer2");
            this.lbPlayer2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.lbPlayer2.Name = "lbPlayer2";
            this.lbPlayer2.TextAlign = System.Drawing.StringAlignment.Far;
            // 
            // lbChat
            // 
            resources.ApplyResources(this.lbChat, "lbChat");
            this.lbChat.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.lbChat.Name = "lbChat";
            // 
            // tbChatBox
            // 
            this.tbChatBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            resources.ApplyResources(this.tbChatBox, "tbChatBox");
            this.tbChatBox.Name = "tbChatBox";
            this.tbChatBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbChatBox_KeyUp);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnWait
            // 
            this.pnWait.Controls.Add(this.animateCtl1);
            resources.ApplyResources(this.pnWait, "pnWait");
            this.pnWait.Name = "pnWait";
            // 
            // animateCtl1
            // 
            this.animateCtl1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.animateCtl1.DelayInterval = 100;
            this.animateCtl1.FrameWidth = 16;
            resources.ApplyResources(this.animateCtl1, "animateCtl1");
            this.animateCtl1.Name = "animateCtl1";
            // 
            // pnChat
            // 
            this.pnChat.Controls.Add(this.tbChatBox);
            this.pnChat.Controls.Add(this.lbChat);
            resources.ApplyResources(this.pnChat, "pnChat");
            this.pnChat.Name = "pnChat";
            // 
            // VelsanixCaroPage
            // 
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

		private MainMenu mMainMenu;
        private Panel pnCaroTable;
        private GDIPlusLib.ControlPlus.LabelPlus lbPlayer1;
        private GDIPlusLib.ControlPlus.LabelPlus lbPlayer2;
        private MenuItem mnMenu;
        private MenuItem mnClose;
        private GDIPlusLib.ControlPlus.LabelPlus lbChat;
        private TextBox tbChatBox;
        private PictureBox pbCaroTable;
        private Label label1;
        private Panel pnWait;
        private GDIPlusLib.OpenNetCF.AnimateCtl animateCtl1;
        private MenuItem mnChat;
        private MenuItem mnPlayAgain;
        private MenuItem mnRequesDraw;
        private MenuItem mnWhoView;
        private CultureInfo culture;
        private Panel pnChat;
        #endregion


        #region -- Variables --
        /// <summary>
        /// First Player, automatically the host 
        /// The host choose to start first or not 
        /// </summary>
        private String m_sPlayer1;
        /// <summary>
        /// Second Player
        /// </summary>
        private String m_sPlayer2;
        #endregion

        #region -- Init Caro Objects --
        /// <summary>
        /// Create new Caro Table 
        /// </summary>
        private Data.CaroTable m_ctCaroTable;
        /// <summary>
        /// Bitmap to paint 
        /// </summary>
        private Bitmap m_bmp;
        /// <summary>
        /// Array of viewers got from the server 
        /// </summary>
        private String[] m_sViewers = null;
        #endregion

        #region -- Init Caro Playing Objects --

        /// <summary>
        /// Remaining seconds of the current turn
        /// </summary>
        private int m_timer;
        /// <summary>
        /// Which player is turn to play now? Player 1 or Player 2 
        /// </summary>
        private int m_iCurrentTurn;
        /// <summary>
        /// Check the host is allow to play or not 
        /// If the host is allowed to play, this value will be set to true, enable the keybroard for the host 
        /// </summary>
        private bool m_isTurn;

        #region -- Declare for Interval Timer --
        /// <summary>
        /// A Callback function for the Decrement Timer 
        /// </summary>
        private TimerCallback timerDelegate;
        /// <summary>
        /// We use this timer to perform an decrement timer action 
        /// </summary>
        private System.Threading.Timer tPlayerTimer;
        #endregion
        #endregion

        #region -- Init Positions of Caro Board --
        /// <summary>
        /// Current Position X on table in the local computer
        /// </summary>
        private int m_iCurrentX;
        /// <summary>
        /// Current Position Y on table in the local computer
        /// </summary>
        private int m_iCurrentY;
        /// <summary>
        /// SkippedX 
        /// </summary>
        private int m_iStartLocateX;
        /// <summary>
        /// Skipped Y 
        /// </summary>
        private int m_iStartLocateY;
        #endregion
        #region -- Init Types of player to display sign when playing 
        /// <summary>
        /// Types of this player, -1 while unknown 
        /// Move flagged as offline message : 1
        /// Otherwise : 2
        /// </summary>
        public int m_iMyType = -1;
        #endregion

        #region -- Init Objects for End Game --
        /// <summary>
        /// If the tournament finish, this will set to be true 
        /// When this is set to be true, all other actions is disable 
        /// </summary>
        public bool m_bEndGame = false;
        #endregion

        #region -- Init Game Information --
        /// <summary>
        /// The identification of this game 
        /// </summary>
        public string m_sGameID;

        /// <summary>
        /// The identify to see by the caro viewer or caro player 
        /// </summary>
        public bool m_bIsView = false;
        #endregion

        /// <summary>
        /// Initialize the VelsanixCaroPage
        /// </summary>
        /// <param name="sGameID">Id of the game</param>
        public VelsanixCaroPage(string sGameID)
        {
            InitializeComponent();
            lbChat.Text = "";
            animateCtl1.Image = Properties.Resources.busy;
            m_sGameID = sGameID;

			// The chat starts in label mode. mnChat_Click uses lbChat.Visible to decide whether to
			// open the box or send.
			this.tbChatBox.Visible = false;
			this.lbChat.Visible = true;
			timerDelegate = new TimerCallback(OnDecreaceTimer);
			// Arrow and Enter keys for the board are handled on the panel, which is why focus is
			// always returned to it.
			this.pnCaroTable.KeyUp += new KeyEventHandler(OnCaroTableKeyUp);

            m_isTurn = false;
            m_bEndGame = false;
            lbPlayer1.AutoScroll = true;
            lbPlayer2.AutoScroll = true;
            lbChat.AutoScroll = true;

			UpdateLocale();		
		}

        /// <param name="player1">Hon co X</param>
        /// <param name="player2">Hon co O</param>
        public void Init(string player1, string player2)
        {
            m_sPlayer1 = player1;
            m_sPlayer2 = player2;
            lbPlayer1.Text = ("X: " + player1);
            lbPlayer2.Text = ("O: " + player2);

            drawTable();
        }

        /// <summary>
        /// Khoi tao ban co tu ten tran dau
        /// </summary>
        /// <param name="sMatchName">Ten tran dau</param>
        public void Init(string sMatchName)
        {
            /**
             * Cat chuoi sMatchName de lay player1, player2
             * Format: player1 - player2 
             */
            lbChat.Text = "";
            char[] delimiter = new char[] { '-' };
            // sMatchName must contain at least one '-'. Otherwise words[1] throws. Only the first
            // two segments are used.
            string[] words = sMatchName.Split(delimiter);
            m_sPlayer1 = words[0].TrimEnd();
            m_sPlayer2 = words[1].TrimStart();

            lbPlayer1.Text = ("X: " + m_sPlayer1);
            lbPlayer2.Text = ("O: " + m_sPlayer2);

            drawTable();
        }

        public void drawTable()
        {
            m_iCurrentX = 10;/*bat dau con tro chuot tu vi tri ngay giua chieu ngang ban co*/
            m_iCurrentY = 10;/*bat dau con tro chuot tu vi tri ngay giua chieu doc ban co*/

            int cellSize = CARO_CELL_SIZE;
            // The bitmap spans 23 cells: the 20 playable cells plus the margin. With a 12 px cell
            // that is 276 px, so a 300 px wide panel gives an X offset of (300 - 276) / 2 = 12.
            int picSize = cellSize * CaroTable.PICTURE_CELLS; 

            // When the panel is not larger than the board, the offset keeps its previous value.
            if (pnCaroTable.Size.Width > picSize) 
                m_iStartLocateX = (int)Math.Round((Double)(pnCaroTable.Size.Width - picSize) / 2);
            if (pnCaroTable.Size.Height > picSize) 
                m_iStartLocateY = (int)Math.Round((Double)(pnCaroTable.Size.Height - picSize) / 2);

            /*neu ko the full dc 1 ban co thi skip no di de hien thi vao giua man hinh*/

            m_ctCaroTable = new Data.CaroTable();
            // A fresh CaroTable is created for every new board, so flags such as bIsView must be
            // set again after each drawTable.
            m_bmp = new Bitmap(m_ctCaroTable.InitCaroTable(cellSize, m_iStartLocateX, m_iStartLocateY, null));

            if (!m_bIsView)
                DrawRectangle();

            UpdateCaroTable();

            // Cleared so a rematch board accepts input again after a finished game.
            m_bEndGame = false;

            /*
            * Initital focus to be on the Caro Table 
            */
            this.pnCaroTable.Focus();
        }

        public void StartAnimate() 
        {
            pnWait.Visible = true;
            animateCtl1.StartAnimation();
            pnCaroTable.Visible = false;
        }

        public void StopAnimate()
        {
            animateCtl1.StopAnimation();
            pnWait.Visible = false;
            pnCaroTable.Visible = true;
        }

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
            // Passes focus on to the board panel so key presses reach OnCaroTableKeyUp.
            this.pnCaroTable.Focus();
		}

        #region -- UI Events --

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
			/* 
			 * Size in Size List Box is changed, So change the size of other components also 
			 */
            if (lbChat != null)
                lbChat.Bounds = tbChatBox.Bounds;

            /* 
			 * If player name's label is exsit, adjust it 
			 */
			if (lbPlayer2 != null)
				lbPlayer2.Bounds = new Rectangle(Width / 2, 0, Width / 2, lbPlayer2.Height);

            /* 
             * If player name's label is exsit, adjust it 
             */
			if (lbPlayer1 != null)
                lbPlayer1.Bounds = new Rectangle(0, 0, Width / 2, lbPlayer1.Height);

            /*
             * If animateCtl is exsit, adjust it 
             */
            const int ANIMATE_WIDTH = 16;
            if (animateCtl1 != null)
            {
				int animateWidth = VelsanixUtil.GetScaledDistance(ANIMATE_WIDTH, true);
                // Centers the scaled animation horizontally on the page.
                animateCtl1.Bounds = new Rectangle(Width / 2 - animateWidth / 2, animateCtl1.Top, animateWidth, animateWidth);
            }
        }
        #endregion

        #region -- Crucial Functions to Manager Caro Pages --
        
        /// <summary>
        /// Kiem tra xem id duoc khoi tao chua
        /// </summary>
        /// <param name="gameID">id cua game</param>
        /// <returns>True : Neu game duoc da khoi tao</returns>
        public static bool isCreatedID(string gameID)
        {
            return m_CaroPages.ContainsKey(gameID);
        }

        /// <summary>
        /// Lay trang Caro Game 
        /// Neu trang chua duoc khoi tao thi khoi tao trang moi
        /// </summary>
        /// <param name="gameID">id of Caro game</param>
        /// <returns></returns>
        public static VelsanixCaroPage GetPage(string gameID)
        {
            if (!m_CaroPages.ContainsKey(gameID))
            {
                // Pages are created lazily and cached per game id, so the same id always returns
                // the same instance.
                m_CaroPages.Add(gameID, new VelsanixCaroPage(gameID));
            }
            return m_CaroPages[gameID];
        }

        /// <summary>
        /// Tra ve danh sach cac trang Caro Game
        /// </summary>
        /// <returns>Dictionary cac trang</returns>
        public static Dictionary<string, VelsanixCaroPage> GetListCaroID()
        {
            // This returns the live registry, not a copy, so changes made by callers affect
            // lookups.
            return m_CaroPages;
        }
        #endregion

        #region -- Caro Game Events --

        /// <summary>
        /// Player is now viewing tournament but not playing 
        /// </summary>
        /// <param name="sender">contain the match id</param>
        /// <param name="e">as input</param>
        public void OnJoinViewSuccess(object sender, EventArgs e)
        {
            // Set before Init so drawTable skips the cursor rectangle for viewers.
            m_bIsView = true;

            string matchID = sender.ToString();
            // Viewers cannot rematch or request a draw, so these entries are removed.
            mnMenu.MenuItems.Remove(mnPlayAgain);
            mnMenu.MenuItems.Remove(mnRequesDraw);
            
            mnRequesDraw.Dispose();

            this.Init(VelsanixCaroRoomPage.GetInstance().GetBuddyName(matchID));
        }

        /// <summary>
        /// Update lai bang Caro
        /// </summary>
        private void UpdateCaroTable()
        {
            pbCaroTable.Image = m_bmp;
            // The picture box is resized to the bitmap so the panel can scroll over the full
            // board.
            pbCaroTable.Size = m_bmp.Size;
        }

        /// <summary>
        /// Fill the caro table and repaint it  
        /// </summary>
        /// <param name="sender">send a byte array as input to fill in the caro table</param>
        /// <param name="e"></param>
        public void OnGameCaroBoardCome(object sender, EventArgs e)
        {
            if (m_bIsView)
            {
                // Set before applying the state so the table knows it is rendering for a viewer.
                m_ctCaroTable.bIsView = true;
            }

            m_bmp = new Bitmap(m_ctCaroTable.setTableCaroState((byte[])sender));
            UpdateCaroTable();

            // The first full board state ends the waiting animation and shows the table.
            StopAnimate();
        }

        /// <summary>
        /// Show the chat between buddy and host 
        /// </summary>
        /// <param name="sender">contain the struct of message wrapup</param>
        /// <param name="e"></param>
        public void OnCaroGameChat(object sender, EventArgs e)
        {
            BuddyMessage ChatMsg = (BuddyMessage)sender;
            lbChat.Text = (ChatMsg.Nick + ": " + ChatMsg.Message);
        }

        /// <summary>
        ///  Paint a position where the player clicked
        /// </summary>
        /// <param name="sender">contain a struct to set the position on Caro table for this player</param>
        /// <param name="e"></param>
        public void OnCaroMove(object sender, EventArgs e)
        {
            try
            {
                BuddyMessage msg = (BuddyMessage)sender;
                // The sign drawn for a move depends only on the OfflineMess flag: 1 when set, 2
                // otherwise.
                int iMoverType = (msg.OfflineMess) ? 1 : 2;
                string userName = msg.Nick;

                /*
                 * Check to see two players have got the type for the
                 * caro table 
                 */
                if (m_iMyType != -1)
                {
                    if (userName == VelsanixUtil.HostUser)
                        return;
                }
                else
                {
                    if (userName == VelsanixUtil.HostUser)
                        m_iMyType = iMoverType;
                }

                // Message and Time carry the column and row as text. A non-numeric value, or one
                // outside the board, throws and is swallowed by the empty catch below, so the move
                // is ignored.
                int iCurrentX = short.Parse(msg.Message);
                int iCurrentY = short.Parse(msg.Time);

                // Board cells are stored with a two-cell margin, so logical move (x, y) in 0..19
                // lives at iCaroTable[x + 2, y + 2]. A nonzero entry means the cell is taken, and
                // a repeated move for it is dropped.
                if (m_ctCaroTable.iCaroTable[iCurrentX + CaroTable.MARGIN, iCurrentY + CaroTable.MARGIN] != 0)
                    return;
                /*
                 * Ve lai ban co 
                 */
                m_bmp = new Bitmap(m_ctCaroTable.PlayerHit(iMoverType, iCurrentX, iCurrentY, userName));

                /*
                 * Neu danh truoc day la dat long 
                 */
                if (m_ctCaroTable.isFinish)
                {
                    // pStartWin is in margin coordinates, so 2 is subtracted to report the win
                    // start in 0..19 board coordinates, the same space as m_iCurrentX/Y.
                    VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN
                       , m_ctCaroTable.windx, m_ctCaroTable.windy, iCurrentX, iCurrentY);
                    // The page is unregistered here only if the finish notice has already set
                    // m_bEndGame.
                    if (m_bEndGame == true)
                        m_CaroPages.Remove(m_sGameID);
                }
                else if (!m_bIsView)
                {
                    DrawRectangle();
                }

                UpdateCaroTable();

            }
            catch (Exception)
            {
            }
		}

        /// <summary>
        /// Get the nicks of players got by server 
        /// </summary>
        /// <param name="sender">Contain string array, caroboard of username of online players</param>
        /// <param name="e"></param>
        public void OnPlayersInCaroGame(object sender, EventArgs e)
        {
            // Viewer updates that arrive after the game ends are ignored.
            if (m_bEndGame)
                return;
            string[] sViewers = (string[])sender;
            lbChat.Text = String.Format(VelsanixUtil.GetResString("VelsanixCaroPage_sIsViewing"), sViewers.Length);

            // This list is stored for mnMenu_Popup, which builds a chat and invite entry for each
            // viewer.
            m_sViewers = sViewers;
        }

        /// <summary>
        /// Tạo trò chơi mới
        /// </summary>
        /// <param name="sender">string</param>
        /// <param name="e">EvenArgs</param>
        public void OnCreateNewCaroGame(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // The nick is the text of the parent entry built in mnMenu_Popup for each viewer.
            string nick = ((MenuItem)item.Parent).Text;
            VelsanixOutService.GameCaroRequestInfo(nick);

            MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation"));
        }

        public void OnAcceptPlayCaro(object sender, EventArgs e)
        {
            m_bIsView = false;
            // The inviting buddy plays X and the host plays O.
            Init((string)sender, VelsanixUtil.HostUser);
            // Set after Init because drawTable has just replaced m_ctCaroTable.
            m_ctCaroTable.bIsView = false;
        }

        /// <summary>
        /// Enabling the Host to choose the position by clicking and update the buddy
        /// </summary>
        /// <param name="sender">the caro picture box</param>
        /// <param name="e">position of the click</param>
        private void pbCaroTable_MouseUp(object sender, MouseEventArgs e)
        {
            if (!m_isTurn || m_bIsView || m_bEndGame)
                return;

            /*x, y tu hien thi chuyen sang vi tri tren t co*/
            int x = (e.X - m_iStartLocateX) / CARO_CELL_SIZE;
            // Converts the tap to a cell index. With a cell of 12 px and no offset, a tap at X =
            // 150 gives 150 / 12 = 12, then 10 after the margin is removed below.
            int y = (e.Y - m_iStartLocateY) / CARO_CELL_SIZE;
            /*x - 2, y - 2*/
            x -= CaroTable.MARGIN;
            // Removes the two-cell margin the table draws above and to the left of the playable
            // area.
            y -= CaroTable.MARGIN;

            // Only the 20x20 playable area (0..19) accepts moves. Taps on the margin or beyond do
            // nothing.
            if (x > 19 || y > 19 || x < 0 || y < 0)
                return;
            /*them x, y vao vi tri con tro hien tai*/

            m_iCurrentX = x;
            m_iCurrentY = y;

            /*===================Gui thong tin==================*/
            if (m_ctCaroTable.iCaroTable[m_iCurrentX + CaroTable.MARGIN, m_iCurrentY + CaroTable.MARGIN] != 0)
                return;

            VelsanixOutService.GameCaroMove(m_iCurrentX, m_iCurrentY, m_sGameID);

            /* Check neu != -1, ve lai bang -> Check finish 
             */
			if (m_iMyType != -1)
			{

				// Cloned so m_bmp is separate from the table's bitmap, since DrawRectangle
				// disposes m_bmp before replacing it.
				m_bmp = (Bitmap)m_ctCaroTable.PlayerHit(m_iMyType, m_iCurrentX, m_iCurrentY, VelsanixUtil.HostUser).Clone();

				if (m_ctCaroTable.isFinish)
				{
					VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN
					   , m_ctCaroTable.windx, m_ctCaroTable.windy, m_iCurrentX, m_iCurrentY);
					if (m_bEndGame == true)
						m_CaroPages.Remove(m_sGameID);
				}
				else if (!m_bIsView)
				{
					DrawRectangle();
				}

				UpdateCaroTable();

			}

            // Input stays locked after a move until the next turn message sets m_isTurn again.
            this.m_isTurn = false;
            this.SetFocus();
        }

        /// <summary>
        /// Update Timer for the player 
        /// </summary>
        /// <param name="sender">Contain information about the player and the number of times which the player is allowed to play</param>
        /// <param name="e"></param>
        public void OnCaroPlayerTurn(object sender, EventArgs e)
        {
            if (m_bEndGame) return;

            AutoResetEvent myAutoResetEvent = new AutoResetEvent(false);

            BuddyMessage msg = (BuddyMessage)sender;
            string nick = msg.Nick;

            /* 
             * Lay gia tri m_timer tu thong diep
             */
            this.m_timer = short.Parse(msg.Message);

            // Any nick other than m_sPlayer1, including a viewer, is treated as player 2's turn.
            if (nick == m_sPlayer1)
                /*
                 * Chuyen luot danh sang cho nguoi choi Player1
                 */
                m_iCurrentTurn = 1;
            else
                /*
                 * Chuyen luot danh sang cho nguoi choi Player2
                 */
                m_iCurrentTurn = 2;

            if (nick == VelsanixUtil.HostUser)
                /*
                 * Kich hoat ban phim cho phep user nay co the thao tac tren ban co
                 */
                m_isTurn = true;
            else
                m_isTurn = false;

			// The previous countdown is disposed first, so only one timer ever decrements m_timer.
			if(tPlayerTimer != null)
			    tPlayerTimer.Dispose();
			// Due time 0 makes the first tick run at once, so a turn of 30 shows 29 immediately
			// and then counts down once per second.
			tPlayerTimer = new System.Threading.Timer(timerDelegate, myAutoResetEvent, 0, 1000);
		}

        /// <summary>
        /// Update the label's text for current player
        /// </summary>
        /// <param name="sender">information about the player</param>
        /// <param name="e"></param>
        public void DecreaseTime(object sender, EventArgs e)
        {
            if (m_iCurrentTurn == 1)
            {
                lbPlayer1.Text = ("X :" + m_sPlayer1 + "(" + m_timer + ")");
                lbPlayer2.Text = ("O :" + m_sPlayer2);
            }
            else
            {
                lbPlayer1.Text = ("X :" + m_sPlayer1);
                lbPlayer2.Text = ("O :" + m_sPlayer2 + "(" + m_timer + ")");
            }

            if (m_timer == 0)
            {
                /*
                 * refresh the text for the two players 
                 */
                lbPlayer1.Text = ("X :" + m_sPlayer1);
                lbPlayer2.Text = ("O :" + m_sPlayer2);
            }
        }
        
        /// <summary>
        /// CallBack function for the Timer class 
        /// </summary>
        /// <param name="StatusInfo">Contains the System Event in Win API</param>
        public void OnDecreaceTimer(Object StatusInfo)
        {
			if (tPlayerTimer == null) return;

			// This callback runs on a thread-pool thread, so label updates must go through Invoke
			// to the UI thread.
			AutoResetEvent myAutoResetEvent = (AutoResetEvent)StatusInfo;
			--m_timer;

            try
            {
                /*
                 * Change the text of the player's name which has his turn
                 * Make a call to the Event Handler to deal with this job 
                 */
                // If Invoke fails, for example after the page is disposed, the tick ends without
                // checking for timeout, so no skip is sent.
                this.Invoke(new EventHandler(this.DecreaseTime), new object[] { null, null });
                
            }
            catch (Exception)
            {
                return;
            }

            /*
             * Kiem tra xem tang m_timer da tro thanh 0 chua 
             * Neu da la 0 thi nhan gui don skip 
             */
            if (m_timer == 0)
            {
                // Disposing the timer at zero guarantees that a single skip is sent per timed-out
                // turn.
                tPlayerTimer.Dispose();
                myAutoResetEvent.Reset();

                VelsanixOutService.GameCaroSkip(m_sGameID);
                // Flips between players 1 and 2: 3 - 1 = 2 and 3 - 2 = 1.
                m_iCurrentTurn = 3 - m_iCurrentTurn;
            }
        }

        /// <summary>
        /// Hiện thông báo kết thúc trò chơi
        /// </summary>
        /// <param name="sender">string</param>
        /// <param name="e">EvenArgs</param>
        public void OnGameFinish(object sender, EventArgs e)
        {
            m_bEndGame = true;

            try
            {
                if (tPlayerTimer != null)
                {
                    tPlayerTimer.Dispose();
                }
            }
            catch (Exception)
            {
                /*
                 * A fail timer's delegate function cannot exist with disposing time
                 */
            }

            lbPlayer1.Text = ("X :" + m_sPlayer1);
            lbPlayer2.Text = ("O :" + m_sPlayer2);

            // Once the game is over, chat, draw and viewer list are removed, leaving only the
            // options still valid after the end.
            mnMenu.MenuItems.Remove(mnChat);
            mnMenu.MenuItems.Remove(mnRequesDraw);
            mnMenu.MenuItems.Remove(mnWhoView);

            // A viewer has nothing left to do after the end, so the whole menu is disabled.
            if (m_bIsView)
            {
                mnMenu.Text = "";
                mnMenu.Enabled = false;
            }

            // The page is dropped from the registry only when the local board detected the win
            // itself. Otherwise it stays until ClosePage.
            if (m_ctCaroTable != null && m_ctCaroTable.isFinish)
                m_CaroPages.Remove(m_sGameID);
        }
        #endregion

        #region -- Localization --
        public void UpdateLocale()
        {
            ResourceManager resources = new ResourceManager(typeof(VelsanixCaroPage));
            culture = VelsanixUtil.CurrentCulture;
            
            this.Text = "Caro game :" + m_sGameID.ToString();

            // Menu
            mnClose.Text = resources.GetString("mnClose.Text", culture);
            // These null checks allow for menu items that may no longer exist.
            if (mnPlayAgain != null)
                mnPlayAgain.Text = resources.GetString("mnPlayAgain.Text", culture);
            if (mnWhoView != null)
                mnWhoView.Text = resources.GetString("mnWhoView.Text", culture);
            if (mnRequesDraw != null)
                mnRequesDraw.Text = resources.GetString("mnRequesDraw.Text", culture);
        }
        #endregion

        #region -- IVelsanixPage Members --
        public MainMenu Menu
        {
			get { return mMainMenu; }
        }
        
        public CultureInfo Culture
        {
            get { return culture; }
        }

        public void SetFocus()
        {
            this.pnCaroTable.Focus();
        }

        public void ClosePage()
        {
            // The page is unregistered before quitting, so GetPage creates a fresh page for this
            // id afterwards.
            m_CaroPages.Remove(m_sGameID);
            VelsanixOutService.GameCaroQuit(m_sGameID);
            // Disposed so that no timer tick calls Invoke on the disposed page.
            if (tPlayerTimer != null)
                tPlayerTimer.Dispose();
            Dispose();
        }
        #endregion

        #region -- Control Events --
        private void mnClose_Click(object sender, EventArgs e)
		{
			ClosePage();
		}

        private void tbChatBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the chat box sends the message, like the Chat menu item.
            if (e.KeyCode == Keys.Enter)
                mnChat_Click(sender, e);
        }

        /// <summary>
        /// Hien thi danh sach nguoi xem
        /// </summary>
        /// <param name="sender">MenuItem</param>
        /// <param name="e">EventArgs</param>
        private void mnMenu_Popup(object sender, EventArgs e)
        {
            // There is nothing to show until the server has sent the viewer list.
            if (m_sViewers == null)
                return;

            if (mnWhoView == null)
            {
                mnWhoView = new MenuItem();
                mnWhoView.Text = VelsanixUtil.GetResString("VelsanixCaroRoomPage_sWhoIsView");
                mnMenu.MenuItems.Add(mnWhoView);
            }

            // The submenu is rebuilt on every popup, so it is cleared first to avoid duplicate
            // entries.
            mnWhoView.MenuItems.Clear();
            for (int k = 0; k < m_sViewers.Length; k++)
            {
                MenuItem miViewer = new MenuItem();
                miViewer.Text = m_sViewers[k].ToString();

                MenuItem miChat = new MenuItem();
                miChat.Text = "Chat";
                miChat.Click += new System.EventHandler(this.OnBuddyChat);

                MenuItem miInvite = new MenuItem();
                miInvite.Text = VelsanixUtil.GetResString("VelsanixCaroPage_sInviteCaro");
                miInvite.Click += new System.EventHandler(this.OnCreateNewCaroGame);
                
                miViewer.MenuItems.Add(miChat);
                miViewer.MenuItems.Add(miInvite);
                mnWhoView.MenuItems.Add(miViewer);
            }
        }

        private void OnBuddyChat(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            string nick = ((MenuItem)item.Parent).Text;

            // This assumes the page is hosted directly in a TabManager.
            TabManager tabManager = (TabManager)this.Parent;

            VelsanixChatPage page = VelsanixChatPage.GetPage(nick);
            page.NewBuddy = !VelsanixBuddyPage.GetInstance().FindBuddy(nick);
            int index = tabManager.TabPages.IndexOf(page);
            if (index < 0)
            {
                VelsanixUtil.AddTabPage(tabManager, page);
                // A tab added by AddTabPage is expected at the end of the list.
                index = tabManager.TabPages.Count - 1;
            }
            tabManager.SelectedIndex = index;
        }
        #endregion

        #region -- Caro event functions
        /// <summary>
        /// Draw the rectangle for the cell of caroboard to chosen for now
        /// </summary>
        private void DrawRectangle()
        {
            /*truoc khi ve thi phai to mau lai ban co da*/
            try
            {
                // Replaces the frame with a clean copy of the board, so only one cursor rectangle
                // is ever visible.
                m_bmp.Dispose();
                m_bmp = (Bitmap)m_ctCaroTable.bmpTemp.Clone();

                using (Graphics g = Graphics.FromImage(m_bmp))
                {
                    /*
                     * Skip 2  o cua ban co ( phu tren, trai )
                     */
                    int x = ((m_iCurrentX + CaroTable.MARGIN) * CARO_CELL_SIZE) + m_iStartLocateX;
                    // Pixel position of the cursor cell. For cell 10 with a 12 px cell and a 12 px
                    // offset: (10 + 2) * 12 + 12 = 156.
                    int y = ((m_iCurrentY + CaroTable.MARGIN) * CARO_CELL_SIZE) + m_iStartLocateY;

                    Rectangle re = new Rectangle(x, y, CARO_CELL_SIZE, CARO_CELL_SIZE);
                    g.DrawRectangle(new Pen(Color.Blue, 2), re);


                }
                
            }
            catch
            {}
        }
		 /// <summary>
		/// Handles key buttons in the caro table
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCaroTableKeyUp(object sender, KeyEventArgs e)
		{
			if (m_bEndGame) return;

			if (m_bIsView)	return;

			if (e.KeyCode == Keys.Left)
			{
				// The keyboard cursor is kept within 0..19 on both axes, matching the tap bounds.
				if (m_iCurrentX == 0)
					return;

				--m_iCurrentX;
				DrawRectangle();

				pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
				UpdateCaroTable();
			}

			if (e.KeyCode == Keys.Right)
			{
				if (m_iCurrentX == 19)
					return;

				++m_iCurrentX;
				DrawRectangle();
				pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);
				UpdateCaroTable();
			}

			if (e.KeyCode == Keys.Up)
			{
				if (m_iCurrentY == 0)
					return;

				--m_iCurrentY;
				DrawRectangle();
				pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);

				UpdateCaroTable();
			}

			if (e.KeyCode == Keys.Down)
			{
				if (m_iCurrentY == 19)
					return;

				++m_iCurrentY;
				DrawRectangle();
				pnCaroTable.AutoScrollPosition = new Point(m_iCurrentX * CARO_CELL_SIZE, m_iCurrentY * CARO_CELL_SIZE);

				UpdateCaroTable();
			}

			if (e.KeyCode == Keys.Enter)
			{
				// Arrow keys move the cursor at any time, but Enter places a stone only on the
				// host's turn and only on an empty cell.
				if (!m_isTurn)
					return;

				if (m_ctCaroTable.iCaroTable[m_iCurrentX + CaroTable.MARGIN, m_iCurrentY + CaroTable.MARGIN] != 0)
					return;

				/*
				 * Send gui thong tin den server
				 */
				VelsanixOutService.GameCaroMove(m_iCurrentX, m_iCurrentY, m_sGameID);

				if (m_iMyType != -1)
				{
                    m_bmp = (Bitmap)m_ctCaroTable.PlayerHit(m_iMyType, m_iCurrentX, m_iCurrentY, VelsanixUtil.HostUser).Clone();
                    if (m_ctCaroTable.isFinish)
                    {
                        /* truyen kem x,y: vi sao ? do pStartWin la so 2*/
                        VelsanixOutService.GameCaroMoveAndWin(m_sGameID, m_ctCaroTable.pStartWin.X - CaroTable.MARGIN, m_ctCaroTable.pStartWin.Y - CaroTable.MARGIN
                            , m_ctCaroTable.windx, m_ctCaroTable.windy, m_iCurrentX, m_iCurrentY);
                        if (m_bEndGame == true)
                            m_CaroPages.Remove(m_sGameID);
                    }
                    else if(!m_bIsView)
                    {
                        DrawRectangle();
                    }

                    UpdateCaroTable();
                }

                this.m_isTurn = false;

            }
        }
        #endregion

        #region -- Mobile Control Events and Functions --
        private void mnPlayAgain_Click(object sender, EventArgs e)
        {
            // Invites whichever player is not the host. This requires Init to have set both names.
            if (m_sPlayer1.Equals(VelsanixUtil.HostUser))
                VelsanixOutService.GameCaroRequestInfo(m_sPlayer2);
            else
                VelsanixOutService.GameCaroRequestInfo(m_sPlayer1);

            MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation"));
        }

        private void mnRequesDraw_Click(object sender, EventArgs e)
        {
            string message = VelsanixUtil.GetResString("ViltalkCaroPageQuestion_sRequestDraw");
            if (MessageBox.Show(message, "Requesting Draw", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                VelsanixOutService.GameCaroRequestDraw(m_sGameID);
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_sRequestDrawSent"));
            }
        }

        private void mnWhoView_Click(object sender, EventArgs e)
        {
            return;
        }

        private void mnChat_Click(object sender, EventArgs e)
        {
            // One menu item toggles the chat. When the label is hidden, the text box is open, so
            // this press sends the text and switches back.
            if (lbChat.Visible == false)
            {
                /*
                 * Gui tin nhan dang noi trong luc choi co
                 */
                {
                    string nick = VelsanixUtil.HostUser;
                    
                    // The text is sent even when empty, and it is echoed locally because the
                    // host's own chat line is not shown otherwise.
                    VelsanixOutService.GameCaroChat(nick, tbChatBox.Text, m_sGameID);
                    lbChat.Text = (nick + ": " + tbChatBox.Text);
                    lbChat.Font = new Font("Tahoma", 9, FontStyle.Regular);
                    tbChatBox.Text = "";
                }
                lbChat.Visible = true;
                tbChatBox.Visible = false;

                this.pnCaroTable.Focus();
            }
            else
            {
                tbChatBox.Visible = true;
                tbChatBox.Text = string.Empty;
                tbChatBox.Font = new Font("Tahoma", 9, FontStyle.Regular);

                lbChat.Visible = false;
                lbChat.Text = string.Empty;
                tbChatBox.Focus();
            }
        }
        #endregion
    }
}
