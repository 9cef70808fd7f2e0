/*
 * Shows a tab page for chatting with one buddy. The page has a multiline input box, a chat history
 * box and an emoticon picker that can be shown or hidden, all driven by a two-item soft-key menu.
 * The constructor stores the buddy name before it builds the controls and loads the captions, then
 * posts an inline ad as the first system message. Pressing Enter or choosing Send calls
 * SendMessage, and Buzz, Close and Add Contact also call virtual methods. Those methods do nothing
 * here and are overridden by a subclass. The emoticon toggle and the soft input panel together
 * decide the chat frame's layout.
 */
namespace VelsaNix.Controls
{
	using GDIPlusLib.ControlPlus;
	using GDIPlusLib.OpenNetCF;
	using GDIPlusLib.OpenNetCF.Windows.Forms;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Resources;
	using System.Windows.Forms;
	using VelsaNix.Networking;
	using VelsaNix.Services;
	using VelsaNix.Utilities;

	public class ChatPage : TabPage, IVelsanixPage
	{
		private string m_sBuddyName;
		private CultureInfo culture;
		private IContainer components;
		private MainMenu mnuMain;
		protected TextBoxPlus txtChat;
		protected Splitter splitter1;
		protected MenuItem mnuMenu;
		protected MenuItem mnuSend;
		protected MenuItem mnuMenuEmoticons;
		protected MenuItem mnuMenuBuzz;
		protected MenuItem mnuMenuClose;
		protected ChatBoxPlus chatBox;
		protected Panel pnlChatFrame;
		protected Microsoft.WindowsCE.Forms.InputPanel inpPanel;
		protected SmileysPlus smileysPlus;
		protected MenuItem mnuMenuAddContact;
		protected MenuItem mnCaro;

		public string BuddyName
		{
			get { return m_sBuddyName; }
			set { m_sBuddyName = value; }
		}

		/// <summary>
		/// Caches VelsanixUtil's current culture, which Culture then returns, and reloads the menu
		/// captions in that culture. The tab caption is the buddy name, not a resource string.
		/// </summary>
		public virtual void UpdateLocale()
		{
			ResourceManager resources = new ResourceManager(typeof(ChatPage));

			this.culture = VelsanixUtil.CurrentCulture;

			this.Text = m_sBuddyName;
			this.mnuMenu.Text = resources.GetString("mnuMenu.Text", culture);
			this.mnuSend.Text = resources.GetString("mnuSend.Text", culture);
			this.mnuMenuEmoticons.Text = resources.GetString("mnuMenuEmoticons.Text", culture);
			this.mnuMenuBuzz.Text = resources.GetString("mnuMenuBuzz.Text", culture);
			this.mnuMenuClose.Text = resources.GetString("mnuMenuClose.Text", culture);
			this.mnuMenuAddContact.Text = resources.GetString("mnuMenuAddContact.Text", culture);
			this.mnCaro.Text = resources.GetString("mnCaro.Text", culture);
		}

		public MainMenu Menu
		{
			get { return this.mnuMain; }
		}

		public CultureInfo Culture
		{
			get { return culture; }
		}

		public virtual void SetFocus()
		{
			this.txtChat.Focus();
		}

		public void AddSysMessage(string sMess)
		{
			chatBox.AddSysMessage(sMess);
		}

		public virtual void NotifyStatus(bool isOnline)
		{
		}

        protected ChatPage( string sBuddyName )
		{
			m_sBuddyName = sBuddyName;
			InitializeComponent();

			UpdateLocale();
			AddSysMessage(VelsanixAds.GetInlineAds());
		}

		protected virtual void SendMessage()
		{
		}

		protected virtual void Buzz()
		{
		}
 
		public virtual void ClosePage()
		{
		}

		protected virtual void AddFriend()
		{
		}

		private void mnuOptionsBuzz_Click(object sender, EventArgs e)
		{
			Buzz();
		}

		private void txtChat_KeyPress(object sender, KeyPressEventArgs e)
		{
			// A carriage return sends the message. Marking the key handled stops the multiline box
			// from also inserting a line break.
			if(e.KeyChar == '\r')
			{
				SendMessage();
				e.Handled = true;
			}
		}

		private void mnuOptionsClose_Click(object sender, EventArgs e)
		{
			ClosePage();
		}

		private void mnuSend_Click(object sender, EventArgs e)
		{
			SendMessage();
		}
        
		/// <summary>
		/// When the picker is hidden and the soft keyboard is up, the frame is undocked and shrunk
		/// to the desktop height the keyboard leaves visible. Otherwise it fills the page.
		/// </summary>
		private void UpdatePnlChatFrame()
		{
			if (!mnuMenuEmoticons.Checked && this.inpPanel.Enabled)
			{
				this.pnlChatFrame.Dock = DockStyle.None;
				this.pnlChatFrame.Height = inpPanel.VisibleDesktop.Height;
			}
			else
			{
				this.pnlChatFrame.Dock = DockStyle.Fill;
			}
		}

		private void mnuMenuEmoticons_Click(object sender, EventArgs e)
		{
			// The new check state also sets the picker's visibility, so the menu and the picker
			// stay in step.
			this.smileysPlus.Visible = this.mnuMenuEmoticons.Checked = !this.mnuMenuEmoticons.Checked;
			UpdatePnlChatFrame();
		}

		private void inpPanel_EnabledChanged(object sender, EventArgs e)
		{
			UpdatePnlChatFrame();
		}

		/// <summary>
		/// Replaces the selected text with the smiley and puts the caret after it. For example, "hi
		/// there" with "there" selected (start 3, length 5) and ":)" becomes "hi :)" with the caret
		/// at 5.
		/// </summary>
		private void smileysPlus_SmileyChoosen(String sSmiley)
		{
			String sTextAll = txtChat.Text;
			int selectStart = txtChat.SelectionStart;
			int selectPos = txtChat.SelectionStart + txtChat.SelectionLength;
			txtChat.Text = sTextAll.Substring(0, selectStart) + sSmiley + sTextAll.Substring(selectPos);
			txtChat.Select(selectStart+sSmiley.Length, 0);
		}

		private void smileysPlus_CloseButtonClicked(object sender, EventArgs e)
		{
			// Closing goes through the menu handler so that the menu check is cleared and the
			// layout is redone too.
			mnuMenuEmoticons_Click(this, EventArgs.Empty);
		}

		private void mnuMenuAddContact_Click(object sender, EventArgs e)
		{
			AddFriend();
		}

		private void mnCaro_Click(object sender, EventArgs e)
		{
			VelsanixOutService.GameCaroRequestInfo(this.m_sBuddyName);
			System.Windows.Forms.MessageBox.Show( VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation") );
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChatPage));
			this.txtChat = new TextBoxPlus();
			this.splitter1 = new Splitter();
			this.mnuMain = new MainMenu();
			this.mnuMenu = new MenuItem();
			this.mnuMenuEmoticons = new MenuItem();
			this.mnuMenuBuzz = new MenuItem();
			this.mnuMenuAddContact = new MenuItem();
			this.mnCaro = new MenuItem();
			this.mnuMenuClose = new MenuItem();
			this.mnuSend = new MenuItem();
			this.chatBox = new ChatBoxPlus();
			this.pnlChatFrame = new Panel();
			this.inpPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.smileysPlus = new SmileysPlus();
			this.pnlChatFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtChat
			// 
			resources.ApplyResources(this.txtChat, "txtChat");
			this.txtChat.Multiline = true;
			this.txtChat.Name = "txtChat";
			this.txtChat.ScrollBars = ScrollBars.Vertical;
			this.txtChat.KeyPress += new KeyPressEventHandler(this.txtChat_KeyPress);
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
			this.mnuMenu.MenuItems.Add(this.mnCaro);
			this.mnuMenu.MenuItems.Add(this.mnuMenuClose);
			resources.ApplyResources(this.mnuMenu, "mnuMenu");
			// 
			// mnuMenuEmoticons
			// 
			resources.ApplyResources(this.mnuMenuEmoticons, "mnuMenuEmoticons");
			this.mnuMenuEmoticons.Click += new EventHandler(this.mnuMenuEmoticons_Click);
			// 
			// mnuMenuBuzz
			// 
			resources.ApplyResources(this.mnuMenuBuzz, "mnuMenuBuzz");
			this.mnuMenuBuzz.Click += new EventHandler(this.mnuOptionsBuzz_Click);
			// 
			// mnuMenuAddContact
			// 
			resources.ApplyResources(this.mnuMenuAddContact, "mnuMenuAddContact");
			this.mnuMenuAddContact.Click += new EventHandler(this.mnuMenuAddContact_Click);
			// 
			// mnCaro
			// 
			resources.ApplyResources(this.mnCaro, "mnCaro");
			this.mnCaro.Click += new EventHandler(this.mnCaro_Click);
			// 
			// mnuMenuClose
			// 
			resources.ApplyResources(this.mnuMenuClose, "mnuMenuClose");
			this.mnuMenuClose.Click += new EventHandler(this.mnuOptionsClose_Click);
			// 
			// mnuSend
			// 
			resources.ApplyResources(this.mnuSend, "mnuSend");
			this.mnuSend.Click += new EventHandler(this.mnuSend_Click);
			// 
			// chatBox
			// 
			this.chatBox.BorderStyle = BorderStyle.Fixed3D;
			resources.ApplyResources(this.chatBox, "chatBox");
			this.chatBox.Name = "chatBox";
			// 
			// pnlChatFrame
			// 
			this.pnlChatFrame.BackColor = SystemColors.InactiveCaption;
			this.pnlChatFrame.Controls.Add(this.splitter1);
			this.pnlChatFrame.Controls.Add(this.chatBox);
			this.pnlChatFrame.Controls.Add(this.txtChat);
			resources.ApplyResources(this.pnlChatFrame, "pnlChatFrame");
			this.pnlChatFrame.Name = "pnlChatFrame";
			// 
			// inpPanel
			// 
			this.inpPanel.EnabledChanged += new EventHandler(this.inpPanel_EnabledChanged);
			// 
			// smileysPlus
			// 
			resources.ApplyResources(this.smileysPlus, "smileysPlus");
			this.smileysPlus.Name = "smileysPlus";
			this.smileysPlus.CloseButtonClicked += new EventHandler(this.smileysPlus_CloseButtonClicked);
			this.smileysPlus.SmileyChoosen += new SmileyChoosenEventHandler(this.smileysPlus_SmileyChoosen);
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
	}
}
