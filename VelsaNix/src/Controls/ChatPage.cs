namespace VelsaNix.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Data;
    using System.Text;
    using GDIPlusLib.ControlPlus;
    using System.Drawing;
    using System.Resources;
    using System.Globalization;
    using VelsaNix.Properties;
    using VelsaNix.Utilities;
    using VelsaNix.Services;

    public class ChatPage : TabPage, IVelsanixPage
    {
        string m_sBuddyName;

        #region Locale resource
        /// <summary>
        /// Indicates the buddy's name to which this page belongs.
        /// </summary>
        public string BuddyName
        {
            get
            {
                return this.m_sBuddyName;
            }

            set
            {
                this.m_sBuddyName = value;
            }
        }

        CultureInfo culture;

        /// <summary>
        /// Update locale of contents component after the current culture is changed
        /// </summary>
        public virtual void UpdateLocale()
        {
            ResourceManager resources = new ResourceManager(typeof(ChatPage));

            //culture is used for other class to access the culture information stored inside an object
            this.culture = VelsanixUtil.CurrentCulture;

            // The tab caption is the buddy name itself and is not translated.
            this.Text = BuddyName;

            // Only the menu captions are reloaded; other controls keep the text applied when the
            // page was built.
            this.mnuMenu.Text = resources.GetString("mnuMenu.Text", this.culture);
            mnuSend.Text = resources.GetString("mnuSend.Text", culture);
            this.mnuMenuEmoticons.Text = resources.GetString("mnuMenuEmoticons.Text", this.culture);
            this.mnuMenuBuzz.Text = resources.GetString("mnuMenuBuzz.Text", this.culture);
            this.mnuMenuClose.Text = resources.GetString("mnuMenuClose.Text", this.culture);
            this.mnuMenuAddContact.Text = resources.GetString("mnuMenuAddContact.Text", this.culture);
            this.mnCaro.Text = resources.GetString("mnCaro.Text", this.culture);
            this.mnuMenuInviAvatar.Text = resources.GetString("mnuMenuInviAvatar.Text", this.culture);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private MainMenu mnuMain = null;

        /// <summary>
        /// Provide access to main menu.
        /// </summary>
        public MainMenu Menu
        {
            get { return this.mnuMain; }
        }

        /// <summary>
        /// Gets current locale set of chat page.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return this.culture;
            }
        }

        /// <summary>
        /// Set focus to text input field of chat page.
        /// </summary>
        public virtual void SetFocus()
        {
            this.txtChat.Focus();
        }

        /// <summary>
        /// Add system message into chat box
        /// </summary>
        /// <param name="sMess"></param>
        public void AddSysMessage(string sMess)
        {
            this.chatBox.AddSysMessage(sMess);
        }

        /// <summary>
        /// Notify status changing for the buddies, intend to be overrided.
        /// </summary>
        public virtual void NotifyStatus(bool isOnline)
        {
        }

        /// <summary>
        /// This constructor sets neither bd nor HostAvarta, so the page is built without avatar
        /// boxes.
        /// </summary>
        protected ChatPage(string sBuddyName)
        {
            this.m_sBuddyName = sBuddyName;
            this.InitializeComponent();
            this.UpdateLocale();
            // The inline ad is always the first system message on a new page.
            this.AddSysMessage(VelsanixAds.GetInlineAds());
        }

        private VelsaNix.Data.BuddyList buddylist = null;
        private VelsaNix.Data.Buddy bd = null;
        private int[] HostAvarta = null;
        /// <summary>
        /// bd and HostAvarta are set before InitializeComponent because that method reads them to
        /// decide whether to add the avatar boxes.
        /// </summary>
        protected ChatPage(VelsaNix.Data.Buddy buddy, int[] hostAvarta)
        {
            this.m_sBuddyName = buddy.Nick;
            this.bd = buddy;
            this.HostAvarta = hostAvarta;
            this.InitializeComponent();
            this.UpdateLocale();
            this.AddSysMessage(VelsanixAds.GetInlineAds());
        }

        /// <summary>
        /// HostAvarta is set before InitializeComponent for the same reason; bd stays null here, so
        /// no buddy avatar is added.
        /// </summary>
        protected ChatPage(string sBuddyName, int[] HostAvarta)
        {
            this.m_sBuddyName = sBuddyName;
            this.HostAvarta = HostAvarta;
            this.InitializeComponent();
            this.UpdateLocale();
            this.AddSysMessage(VelsanixAds.GetInlineAds());
        }

        /// <summary>
        /// Send content of text input field to chat-buddy.
        /// Intend to be overrided.
        /// </summary>
        protected virtual void SendMessage()
        {
        }

        /// <summary>
        /// Send BUZZ to buddy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuOptionsBuzz_Click(object sender, System.EventArgs e)
        {
            this.Buzz();
        }

        /// <summary>
        /// Action handler of sending BUZZ.
        /// Intend to be overrided.
        /// </summary>
        protected virtual void Buzz()
        {
        }

        /// <summary>
        /// Abstract handler of close chat button.
        /// Intend to be overrided.
        /// </summary>
        public virtual void ClosePage()
        {
        }

        /// <summary>
        /// Action handler of add-buddy button.
        /// Intend to be overrided.
        /// </summary>
        protected virtual void AddFriend()
        {
        }

        /// <summary>
        /// Each click flips the two avatars independently, so one that starts hidden shows while
        /// the other hides; they stay in step only if both start with the same visibility.
        /// </summary>
        private void mnuMenuInviAvatar_Click(object sender, EventArgs e)
        {
            BuddyAvarta.Visible = !BuddyAvarta.Visible;
            MyAvarta.Visible = !MyAvarta.Visible;
        }

        /// <summary>
        /// The chat box is multiline, so Enter would otherwise add a line break; marking the key
        /// handled keeps '\r' out of the text after sending.
        /// </summary>
        private void txtChat_KeyPress(object sender, KeyPressEventArgs e)
        {
            // when press ENTER, sends a message, not generates a new line text
            if (e.KeyChar == '\r')
            {
                this.SendMessage();
                e.Handled = true;
            }
        }

        private void mnuOptionsClose_Click(object sender, System.EventArgs e)
        {
            this.ClosePage();
        }

        private void mnuSend_Click(object sender, System.EventArgs e)
        {
            this.SendMessage();
        }

        /// <summary>
        /// Calculates size of chat-frame according to status changing between Emoticons or Softkeyboard.
        /// </summary>
        private void UpdatePnlChatFrame()
        {
            // The host avatar is only added to the page when HostAvarta has at least two entries,
            // so only then is there something to repaint.
            if (HostAvarta != null && HostAvarta.Length >= 2)
            {
                MyAvarta.Invalidate();
            }
            // With the soft keyboard up and no emoticon panel, the chat frame is undocked and cut
            // to the visible desktop height so the keyboard does not cover the input field;
            // otherwise it fills the page.
            if ((!this.mnuMenuEmoticons.Checked) && (this.inpPanel.Enabled)) //Show soft-keyboard
            {
                this.pnlChatFrame.Dock = DockStyle.None;
                this.pnlChatFrame.Height = this.inpPanel.VisibleDesktop.Height;
            }
            else
                this.pnlChatFrame.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Action handler of emoticons menu, which shows / hides emoticons panel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuMenuEmoticons_Click(object sender, System.EventArgs e)
        {
            // One chained assignment keeps the panel's visibility equal to the menu check mark;
            // setting them separately could let them drift apart.
            this.smileysPlus.Visible = this.mnuMenuEmoticons.Checked = !this.mnuMenuEmoticons.Checked;
            // Showing or hiding the emoticon panel changes the space left over, so the frame is
            // sized again.
            this.UpdatePnlChatFrame();
        }

        /// <summary>
        /// Shows / hides SIP, which calls form redraw.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void inpPanel_EnabledChanged(object sender, System.EventArgs e)
        {
            this.UpdatePnlChatFrame();
        }

        /// <summary>
        /// Action handler of emoticons choosing.
        /// </summary>
        /// <param name="sSmiley"></param>
        private void smileysPlus_SmileyChoosen(string sSmiley)
        {
            // Replaces the current selection with the smiley and puts the caret right after it.
            // Example: text "hello", selection start 2, length 1, smiley ":)" gives "he:)lo" with
            // the caret at 4.
            string str = this.txtChat.Text;
            int start = this.txtChat.SelectionStart;
            int sel = this.txtChat.SelectionStart + this.txtChat.SelectionLength;

            this.txtChat.Text = str.Substring(0, this.txtChat.SelectionStart) +
                sSmiley + str.Substring(sel);
            // Setting Text resets the caret, so the position is restored from the start value
            // saved before the change.
            this.txtChat.Select(start + sSmiley.Length, 0);
        }

        /// <summary>
        /// Action hander of close button clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void smileysPlus_CloseButtonClicked(object sender, System.EventArgs e)
        {
            // Goes through the menu handler so the check mark, the panel visibility and the frame
            // size all change together.
            this.mnuMenuEmoticons_Click(this, System.EventArgs.Empty);
        }

        private void mnuMenuAddContact_Click(object sender, System.EventArgs e)
        {
            this.AddFriend();
        }

        private void mnCaro_Click(object sender, System.EventArgs e)
        {
            VelsanixOutService.GameCaroRequestInfo(m_sBuddyName);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatPage));
            this.txtChat = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuMenuEmoticons = new System.Windows.Forms.MenuItem();
            this.mnuMenuBuzz = new System.Windows.Forms.MenuItem();
            this.mnuMenuAddContact = new System.Windows.Forms.MenuItem();
            this.mnCaro = new System.Windows.Forms.MenuItem();
            this.mnuMenuClose = new System.Windows.Forms.MenuItem();
            this.mnuSend = new System.Windows.Forms.MenuItem();
            this.mnuMenuInviAvatar = new System.Windows.Forms.MenuItem();
            this.chatBox = new VelsaNix.Controls.ChatBoxPlus();
            this.pnlChatFrame = new System.Windows.Forms.Panel();
            this.inpPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.smileysPlus = new VelsaNix.Controls.SmileysPlus();
            this.avartaFrame = new System.Windows.Forms.Panel();
            this.avarta = new System.Windows.Forms.PictureBox();
            this.BuddyAvarta = new Controls.ImageBox();
            this.MyAvarta = new Controls.ImageBox();
            this.pnlChatFrame.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtChat
            // 
            resources.ApplyResources(this.txtChat, "txtChat");
            this.txtChat.Multiline = true;
            this.txtChat.Name = "txtChat";
            this.txtChat.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtChat.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtChat_KeyPress);
            // 
            // splitter1
            // 
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.Name = "splitter1";
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuMenu);
            this.mnuMain.MenuItems.Add(this.mnuSend);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMenuEmoticons);
            this.mnuMenu.MenuItems.Add(this.mnuMenuBuzz);
            this.mnuMenu.MenuItems.Add(this.mnuMenuAddContact);
            this.mnuMenu.MenuItems.Add(this.mnuMenuInviAvatar);
            this.mnuMenu.MenuItems.Add(this.mnCaro);
            this.mnuMenu.MenuItems.Add(this.mnuMenuClose);
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            // 
            // mnuMenuEmoticons
            // 
            resources.ApplyResources(this.mnuMenuEmoticons, "mnuMenuEmoticons");
            this.mnuMenuEmoticons.Click += new System.EventHandler(this.mnuMenuEmoticons_Click);
            // 
            // mnuMenuBuzz
            // 
            resources.ApplyResources(this.mnuMenuBuzz, "mnuMenuBuzz");
            this.mnuMenuBuzz.Click += new System.EventHandler(this.mnuOptionsBuzz_Click);
            // 
            // mnuMenuAddContact
            // 
            resources.ApplyResources(this.mnuMenuAddContact, "mnuMenuAddContact");
            this.mnuMenuAddContact.Click += new System.EventHandler(this.mnuMenuAddContact_Click);
            // 
            // mnCaro
            // 
            resources.ApplyResources(this.mnCaro, "mnCaro");
            this.mnCaro.Click += new System.EventHandler(this.mnCaro_Click);
            // 
            // mnuMenuClose
            // 
            resources.ApplyResources(this.mnuMenuClose, "mnuMenuClose");
            this.mnuMenuClose.Click += new System.EventHandler(this.mnuOptionsClose_Click);
            // 
            // mnuMenuInviAvatar
            // 
            resources.ApplyResources(this.mnuMenuInviAvatar, "mnuMenuInviAvatar");
            this.mnuMenuInviAvatar.Click += new System.EventHandler(this.mnuMenuInviAvatar_Click);
            // 
            // mnuSend
            // 
            resources.ApplyResources(this.mnuSend, "mnuSend");
            this.mnuSend.Click += new System.EventHandler(this.mnuSend_Click);
            // 
            // chatBox
            // 
            this.chatBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.chatBox, "chatBox");
            this.chatBox.Name = "chatBox";
            // 
            // pnlChatFrame
            // 
            this.pnlChatFrame.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.pnlChatFrame.Controls.Add(this.splitter1);
            this.pnlChatFrame.Controls.Add(this.chatBox);
            this.pnlChatFrame.Controls.Add(this.txtChat);
            resources.ApplyResources(this.pnlChatFrame, "pnlChatFrame");
            this.pnlChatFrame.Name = "pnlChatFrame";
            // 
            // inpPanel
            // 
            this.inpPanel.EnabledChanged += new System.EventHandler(this.inpPanel_EnabledChanged);
            // 
            // smileysPlus
            // 
            resources.ApplyResources(this.smileysPlus, "smileysPlus");
            this.smileysPlus.Name = "smileysPlus";
            this.smileysPlus.CloseButtonClicked+=new System.EventHandler(this.smileysPlus_CloseButtonClicked);
            this.smileysPlus.SmileyChoosen+=new VelsaNix.Controls.SmileyChoosenEventHandler(this.smileysPlus_SmileyChoosen);
            this.avarta.Image = global::VelsaNix.Properties.Resources.logo;
            this.BuddyAvarta.Size = new Size(50, 105);
            this.MyAvarta.Size = new Size(50, 105);
            this.avartaFrame.Size = new System.Drawing.Size(50, 100);
            this.avartaFrame.Name = "avartaFrame";
            if (this.bd != null)
            {
                if (bd.avatar != null && bd.Avarta.Length >= 2)
                {
                    this.BuddyAvarta.setImageItems(bd.Avarta);
                    BuddyAvarta.Location = new System.Drawing.Point(this.Width - BuddyAvarta.Width + 25, this.Top + 2);
                    this.Controls.Add(BuddyAvarta);
                }
            }
            if (HostAvarta != null)
            {
                if (HostAvarta.Length >= 2)
                {
                    this.MyAvarta.setImageItems(HostAvarta);
                    MyAvarta.Location = new System.Drawing.Point(this.Width - this.MyAvarta.Width + 25, 110);
                    this.Controls.Add(MyAvarta);
                }
            }

            // 
            // ChatPage
            // 
            this.Controls.Add(this.pnlChatFrame);
            this.Controls.Add(this.smileysPlus);
            this.Name = "ChatPage";
            resources.ApplyResources(this, "$this");
            this.pnlChatFrame.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Text box for contents to be sent.
        /// </summary>
        protected GDIPlusLib.ControlPlus.TextBoxPlus txtChat;

        /// <summary>
        /// Splitter between Chat-box and content-input field
        /// </summary>
        protected System.Windows.Forms.Splitter splitter1;

        /// <summary>
        /// Menu item holding the options of chat-page.
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenu;

        /// <summary>
        /// Send message menu.
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuSend;

        /// <summary>
        /// Menu item to show/hide emoticons panel.
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenuEmoticons;

        /// <summary>
        /// Menu item to send BUZZ.
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenuBuzz;

        /// <summary>
        /// Menu item to close chat page
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenuClose;

        /// <summary>
        /// Menu item to show/hide avatars
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenuInviAvatar;

        /// <summary>
        /// Chat box to display all chat-messages.
        /// </summary>
        protected ChatBoxPlus chatBox;

        /// <summary>
        /// Panel for chat-frame contents.
        /// </summary>
        protected System.Windows.Forms.Panel pnlChatFrame;

        /// <summary>
        /// Soft input panel (soft-keyboard).
        /// </summary>
        protected Microsoft.WindowsCE.Forms.InputPanel inpPanel;

        /// <summary>
        /// Panel of smileys, initially unchecked.
        /// </summary>
        protected SmileysPlus smileysPlus;

        /// <summary>
        /// Menu item to add the chatting buddy to friend-list.
        /// </summary>
        protected System.Windows.Forms.MenuItem mnuMenuAddContact;

        /// <summary>
        /// Menu item to request a caro game
        /// </summary>
        protected System.Windows.Forms.MenuItem mnCaro;

        protected System.Windows.Forms.Panel avartaFrame;
        protected System.Windows.Forms.PictureBox avarta;
        protected ImageBox BuddyAvarta;
        protected ImageBox MyAvarta;
    }
}
