/*
 * A user control that shows one contact in a list: a status picture, a nick label that can also
 * show the real name, a status line, and Chat, Add and menu controls that appear only while the
 * item is selected. Clicks on those buttons and on context-menu items all become a single
 * OnBuddyEvent carrying the nick and a BuddyEventType, and selecting the item also requests an
 * avatar through the same event. The hosting list reports selection through SelectedChanged.
 * UseContextMenu and BonusService decide whether the menu picture or the Add button shows, and
 * ViewStyle switches between a 20-pixel compact row and a 40-pixel detail row. The constructor
 * runs UpdateLocale and UseContextMenu only after InitializeComponent, because both use the
 * designer-built menu and child controls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using System.Resources;
using System.Globalization;

using GDIPlusLib.Properties;

namespace GDIPlusLib.ControlPlus
{
	public class BuddyPlus : System.Windows.Forms.UserControl, IExtendedListItem
	{
		#region Status Constants
		/// <summary>
		/// Status codes understood by the Status setter; any other int is still stored but only
		/// logged.
		/// </summary>
		public const int STATUS_OFFLINE = 0;
		public const int STATUS_ONLINE = 1;
		public const int STATUS_INVISIBLE = 2;
		public const int STATUS_BOT = 3;
		#endregion

		#region Member Event & EventHandler
		public event BuddyEventHandle OnBuddyEvent;
		#endregion

		#region Public Property
		public bool Invisible
		{
			get{ return this.m_bInvisible; }
			set {
				this.m_bInvisible = value;
				// Both fonts are rebuilt from their current name and size, so any other style such
				// as bold is dropped; true gives italic and false gives regular.
				lblNick.Font = new Font(lblNick.Font.Name, lblNick.Font.Size, value ? FontStyle.Italic : FontStyle.Regular);
				lblStatus.Font = new Font(lblStatus.Font.Name, lblStatus.Font.Size, value ? FontStyle.Italic : FontStyle.Regular);
			}
		}
		public string StatusString
		{
			get{ return this.lblStatus.Text; }
			// Custom status text is kept only for an online buddy, so set Status before
			// StatusString; for any other status the value is ignored.
			set{ if(this.Status == STATUS_ONLINE) this.lblStatus.Text = value; }
		}

		
		public int Status
		{ 
			get { return m_bdStatus; }
			set
			{
				// The value is stored before the switch, so an unknown code is still returned by
				// the getter and counts as not online in HTMLString.
				m_bdStatus = value;
				switch(m_bdStatus)
				{
					// Offline and invisible share the offline icon and also wipe the status text.
					// Online only swaps the icon and keeps any text set earlier. The bot code
					// leaves both the picture and the text as they were.
					case STATUS_OFFLINE:
					case STATUS_INVISIBLE:		// 기본값은 오프라인...
						picStatus.Image = Resources.off_user16;
						lblStatus.Text = string.Empty;
						break;
					case STATUS_ONLINE:
						picStatus.Image = Resources.user16;
						break;
					case STATUS_BOT:
						break;
					default:
						Debug.WriteLine("Unknown BuddyStatus Code: " + m_bdStatus);
						break;

				}
			}
		}

		/// <summary>
		/// 메뉴 컨텍스트를 사용하는지 
		/// </summary>
		public bool UseContextMenu
		{
			get { return this.m_bUseContextMenu; }
			set
			{
				this.m_bUseContextMenu = value;
		
				// Turning the menu off removes it from the control itself and, in the next step,
				// from both labels, so right-clicking them shows nothing.
				this.ContextMenu = this.m_bUseContextMenu ? mnuContext : null;
		
				// BuddyPlus는 기본적으로 모든 컴포넌트가 메뉴 컨텍스트를 따라감.
				this.lblNick.ContextMenu = this.lblStatus.ContextMenu = this.ContextMenu;

				// An unselected item ends with both controls hidden; a selected one shows the menu
				// picture when menus are on and the Add button when they are off.
				this.picMenu.Visible = this.m_bSelected && this.m_bUseContextMenu;
				this.btnAdd.Visible = this.m_bSelected && !this.m_bUseContextMenu;
			}
		}

		/// <summary>
		/// 서비스 Cue 기능을 사용하는지 
		/// </summary>
		public bool BonusService
		{
			get { return this.m_bBonusService; }
			set
			{
				this.m_bBonusService = value;
				// Warning : 이 기능을 사용할 경우 메뉴를 사용하지 않는다.
				if(this.m_bBonusService) UseContextMenu = false;
				// The Add button needs a selected item, menus off and the bonus service off, so
				// with BonusService true it stays hidden.
				this.btnAdd.Visible = this.m_bSelected && !this.m_bUseContextMenu && !this.m_bBonusService;
			}
		}

		/// <summary>
		/// Locale에 따른 텍스트 출력
		/// </summary>
		public CultureInfo Culture
		{
			get { return this.culture; }
			set 
			{
				this.culture = value;
				// Changing the culture reloads the menu texts at once; a null culture is stored,
				// but UpdateLocale then changes nothing.
				UpdateLocale();
			}
		}

		
		public string RealName
		{
			get { return this.m_sRealName; }
			set 
			{
				// With a real name set, the label reads "Real (nick)": for example "Kim" and "k01"
				// give "Kim (k01)". With an empty real name only the nick shows.
				this.m_sRealName = value;
				if (this.m_sRealName != string.Empty)
					this.lblNick.Text = this.m_sRealName + " (" + this.m_sNick + ")";
				else
					this.lblNick.Text = this.m_sNick;
			}				

		}
		public string NickName
		{
			get { return this.m_sNick; }
			set 
			{
				this.m_sNick = value;

				if ( this.m_sRealName != string.Empty)
					this.lblNick.Text = this.m_sRealName + " (" + this.m_sNick + ")";
				else
					this.lblNick.Text = this.m_sNick;
			}			  
		}
		
		
		public string PhoneNumber
		{
			get { return this.m_sPhoneNumber; }
			set { this.m_sPhoneNumber = value; }
		}
		
		public string Email
		{
			get { return this.m_sEmail; }
			set { this.m_sEmail = value; }
		}
		public string Data
		{
			get { return this.m_sData; }
			set { this.m_sData = value; }
		}

		public string GroupName
		{
			get { return this.m_sGroupName; }
			set { this.m_sGroupName = value; }
		}

		public int[] Avarta
		{
			get { return this.m_arrAvarta; }
			set { this.m_arrAvarta = value; }
		}

		public BuddyViewStyle ViewStyle
		{
			get{ return this.m_ViewStyle; }
			set
			{
				m_ViewStyle = value;
				// Detail always applies the large layout. Compact shrinks only an unselected item,
				// so a selected item keeps the large layout until SelectedChanged deselects it.
				if(this.m_ViewStyle == BuddyViewStyle.Detail) this.ChangeViewStyle(false);
				else if(!this.m_bSelected)			    this.ChangeViewStyle(true);
			}
		}

		public string HTMLString
		{
			get 	
			{
				// Every text field is HTML-encoded before it is placed between tags. The status
				// word is Online only for STATUS_ONLINE, so invisible and bot buddies read as
				// Offline.
				StringBuilder sb = new StringBuilder();

				sb.Append("- Velsanix ID: <b>");
				sb.Append(HtmlEncode(m_sNick));
				sb.Append("</b><br />");
				sb.Append("- Full Name: ");
				sb.Append(HtmlEncode(m_sRealName));
				sb.Append("<br />");
				sb.Append("- Phone Number: ");
				sb.Append(HtmlEncode(m_sPhoneNumber));
				sb.Append("<br />");
				sb.Append("- Email: ");
				sb.Append(HtmlEncode(m_sEmail));
				sb.Append("<br />");
				sb.Append(HtmlEncode(m_sNick));
				sb.Append(" is now <b>");
				sb.Append(m_bdStatus == STATUS_ONLINE ? "Online" : "Offline");
				sb.Append("</b><br />");
				
				return sb.ToString();			
			}
		}

		private static string HtmlEncode(string value)
		{
			// Null or empty input comes back unchanged, and StringBuilder.Append adds nothing for
			// a null string.
			if (string.IsNullOrEmpty(value)) return value;
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				// Each of the five characters that are special in HTML text or attribute values
				// becomes its entity; for example a<b&c becomes a&lt;b&amp;c.
				switch (c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					case '"': sb.Append("&quot;"); break;
					case '\'': sb.Append("&#39;"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}
		#endregion

		#region Change View Style
		private void ChangeViewStyle(bool toCompact)
		{
			// When the height actually changes, setting Height below raises OnResize, which lays
			// out every child again from the new height.
			if(toCompact)	// 컴팩트 뷰로
			{
				this.picStatus.Location = new Point(20, 2);
				this.lblNick.Location = new Point(40, 2);
				this.Height = 20;
			}
			else			// 일반 뷰로
			{
				this.picStatus.Location = new Point(42, 4);
				this.lblNick.Location = new Point(63, 4);
				this.Height = 40;
			}
		}
		#endregion
		/// <summary>
		/// Set by InitForCaroEntry; once it is true, SelectedChanged no longer shows or hides the
		/// Chat, Add and menu controls.
		/// </summary>
		bool m_bIsCaroEntry = false;
		#region Constructor
		public BuddyPlus(bool useContextMenu, CultureInfo culture)
		{
			InitializeComponent();
			
			// The flag is set only after InitializeComponent, so resizes made while the designer
			// code builds the control skip the custom layout in OnResize.
			this.m_bInitialized = true;

			this.culture = culture;
			UpdateLocale();

			// This goes through the property rather than the field so that the label menus and
			// button visibility are also set.
			UseContextMenu = useContextMenu;
			// Label scrolling starts off; SelectedChanged switches it on only for the selected
			// item.
			this.lblNick.AutoScroll = this.lblStatus.AutoScroll = false;
			ListItemVisible = true;

			this.picStatus.BackColor = Color.Transparent;
			this.picMenu.Image = Resources.button_right;
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuddyPlus));
			this.mnuContext = new System.Windows.Forms.ContextMenu();
			this.mnuViewDetail = new System.Windows.Forms.MenuItem();
			this.mnCaro = new System.Windows.Forms.MenuItem();
			this.mnuCall = new System.Windows.Forms.MenuItem();
			this.mnuInviteConf = new System.Windows.Forms.MenuItem();
			this.mnuBreak = new System.Windows.Forms.MenuItem();
			this.mnuMoveTo = new System.Windows.Forms.MenuItem();
			this.mnuDeleteContact = new System.Windows.Forms.MenuItem();
			this.btnAdd = new GDIPlusLib.ControlPlus.ButtonPlus();
			this.btnChat = new GDIPlusLib.ControlPlus.ButtonPlus();
			this.lblStatus = new GDIPlusLib.ControlPlus.LabelPlus();
			this.lblNick = new GDIPlusLib.ControlPlus.LabelPlus();
			this.picMenu = new GDIPlusLib.ControlPlus.PictureBoxEx();
			this.picStatus = new GDIPlusLib.ControlPlus.PictureBoxEx();
			((System.ComponentModel.ISupportInitialize)(this.picMenu)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// mnuContext
			// 
			this.mnuContext.MenuItems.Add(this.mnuViewDetail);
			this.mnuContext.MenuItems.Add(this.mnCaro);
			this.mnuContext.MenuItems.Add(this.mnuCall);
			this.mnuContext.MenuItems.Add(this.mnuInviteConf);
			this.mnuContext.MenuItems.Add(this.mnuBreak);
			this.mnuContext.MenuItems.Add(this.mnuMoveTo);
			this.mnuContext.MenuItems.Add(this.mnuDeleteContact);
			// 
			// mnuViewDetail
			// 
			resources.ApplyResources(this.mnuViewDetail, "mnuViewDetail");
			this.mnuViewDetail.Click += new System.EventHandler(this.mnu_Click);
			// 
			// mnCaro
			// 
			resources.ApplyResources(this.mnCaro, "mnCaro");
			this.mnCaro.Click += new System.EventHandler(this.mnu_Click);
			// 
			// mnuCall
			// 
			resources.ApplyResources(this.mnuCall, "mnuCall");
			this.mnuCall.Click += new System.EventHandler(this.mnu_Click);
			// 
			// mnuInviteConf
			// 
			resources.ApplyResources(this.mnuInviteConf, "mnuInviteConf");
			this.mnuInviteConf.Click += new System.EventHandler(this.mnu_Click);
			// 
			// mnuBreak
			// 
			resources.ApplyResources(this.mnuBreak, "mnuBreak");
			// 
			// mnuMoveTo
			// 
			resources.ApplyResources(this.mnuMoveTo, "mnuMoveTo");
			this.mnuMoveTo.Click += new System.EventHandler(this.mnu_Click);
			// 
			// mnuDeleteContact
			// 
			resources.ApplyResources(this.mnuDeleteContact, "mnuDeleteContact");
			this.mnuDeleteContact.Click += new System.EventHandler(this.mnu_Click);
			// 
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.OwnDrawColor = System.Drawing.Color.White;
			this.btnAdd.UseOwnColor = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnChat
			// 
			resources.ApplyResources(this.btnChat, "btnChat");
			this.btnChat.Name = "btnChat";
			this.btnChat.OwnDrawColor = System.Drawing.Color.White;
			this.btnChat.UseOwnColor = false;
			this.btnChat.Click += new System.EventHandler(this.btnChat_Click);
			// 
			// lblStatus
			// 
			resources.ApplyResources(this.lblStatus, "lblStatus");
			this.lblStatus.ContextMenu = this.mnuContext;
			this.lblStatus.Name = "lblStatus";
			// 
			// lblNick
			// 
			resources.ApplyResources(this.lblNick, "lblNick");
			this.lblNick.ContextMenu = this.mnuContext;
			this.lblNick.Name = "lblNick";
			// 
			// picMenu
			// 
			resources.ApplyResources(this.picMenu, "picMenu");
			this.picMenu.ContextMenu = this.mnuContext;
			this.picMenu.Name = "picMenu";
			this.picMenu.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picMenu_MouseUp);
			// 
			// picStatus
			// 
			resources.ApplyResources(this.picStatus, "picStatus");
			this.picStatus.Name = "picStatus";
			// 
			// BuddyPlus
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ContextMenu = this.mnuContext;
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.picMenu);
			this.Controls.Add(this.btnChat);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblNick);
			this.Controls.Add(this.picStatus);
			this.Name = "BuddyPlus";
			((System.ComponentModel.ISupportInitialize)(this.picMenu)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picStatus)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region Locale Support
		public void UpdateLocale()
		{
			if(this.culture == null) return;
			// Menu texts are looked up by their designer resource keys in the requested culture,
			// with the usual resource fallback; the separator is not relabelled.
			ResourceManager rm = new ResourceManager(typeof(BuddyPlus));
			this.mnuCall.Text = rm.GetString("mnuCall.Text", this.culture);
			this.mnuDeleteContact.Text = rm.GetString("mnuDeleteContact.Text", this.culture);
			this.mnuInviteConf.Text = rm.GetString("mnuInviteConf.Text", this.culture);			
			this.mnuMoveTo.Text = rm.GetString("mnuMoveTo.Text", this.culture);			
			this.mnuViewDetail.Text = rm.GetString("mnuViewDetail.Text", this.culture);
			this.mnCaro.Text = rm.GetString("mnCaro.Text", this.culture);
		}
		#endregion

		#region Handle Events
		protected override void OnResize(System.EventArgs e)
		{
			if(this.m_bInitialized)
			{
				// The layout is derived from the control's size. With a height of 40 and a width
				// of 200, ImageSize is 20, so the status picture is 20x20 at (2,2). Both labels
				// start at x 24, are 176 wide and 18 high, and sit at y 2 and y 22. The menu
				// picture is at x 178, Add at x 158 and Chat at x 116, and both buttons are 40
				// wide.
				int BORDER = 2;				// 경계 여백
				int ImageSize = this.Height / 2;
				// 초기화 후 다시 Resize 될 때만 작동한다.
				this.picStatus.Bounds = new Rectangle(BORDER, BORDER, ImageSize, ImageSize);
				this.lblNick.Bounds   = new Rectangle(ImageSize + 2 * BORDER, BORDER, this.Width - ImageSize - 2 * BORDER, ImageSize - BORDER);
				this.lblStatus.Bounds = new Rectangle(ImageSize + 2 * BORDER, ImageSize + BORDER, this.Width - ImageSize - 2 * BORDER, ImageSize - BORDER);
				this.picMenu.Bounds   = new Rectangle(this.Width - BORDER - ImageSize, BORDER, ImageSize, ImageSize);
				this.btnAdd.Bounds    = new Rectangle(this.Width - BORDER - this.Height, BORDER, this.Height, ImageSize - BORDER);
				this.btnChat.Bounds   = new Rectangle(this.Width - 2 * (BORDER + this.Height), BORDER, this.Height, ImageSize - BORDER);
			}
			base.OnResize (e);
		}

		/// <summary>
		/// Raises BuddyAdd with the nick; nothing happens when no handler is attached.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// Invite Conference
			if(this.OnBuddyEvent != null)
				this.OnBuddyEvent(this, new BuddyEventArgs(this.m_sNick, BuddyEventType.BuddyAdd));
		}

		private void btnChat_Click(object sender, System.EventArgs e)
		{
			// 혼자 대화
			if(this.OnBuddyEvent != null)
				this.OnBuddyEvent(this, new BuddyEventArgs(this.m_sNick, BuddyEventType.BuddyChat));
		}

		private void mnu_Click(object sender, System.EventArgs e)
		{
			// Only the six wired menu items map to an event type; any other MenuItem returns
			// without raising anything.
			if(this.OnBuddyEvent == null || !(sender is MenuItem)) return;
			
			BuddyEventType bet;
			if		(sender == this.mnuViewDetail)	bet = BuddyEventType.BuddyViewDetail;
			else if	(sender == this.mnuInviteConf)	bet = BuddyEventType.InviteConf;
			else if	(sender == this.mnuCall)		bet = BuddyEventType.BuddyCall;
			else if	(sender == this.mnuMoveTo)		bet = BuddyEventType.BuddyMoveToGroup;
			else if	(sender == this.mnuDeleteContact)bet = BuddyEventType.Delete;
			else if	(sender == this.mnCaro)		bet = BuddyEventType.BuddyInviteCaro;
			else return;

			this.OnBuddyEvent(this, new BuddyEventArgs(this.m_sNick, bet));
		}

		private void picMenu_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The menu opens at the mouse position relative to the menu picture, and only while
			// menus are enabled.
			if(this.m_bUseContextMenu && sender == this.picMenu)
			mnuContext.Show((Control)sender, new Point(e.X, e.Y));
		}
		#endregion		

		#region Implements IExtendedListItem
		private	bool m_bListItemVisible;


		public bool ListItemVisible
		{
			get
			{
				return this.m_bListItemVisible;
			}
			set
			{
				m_bListItemVisible = value;
			}
		}

		public void SelectedChanged(bool isSelected)
		{
			// Every call with true requests the avatar, even if the item was already selected, and
			// the background colour is reapplied each time. The rest runs only when the selection
			// really changes.
			if(isSelected)
			{
				if(OnBuddyEvent != null)
					OnBuddyEvent(this, new BuddyEventArgs(m_sNick, BuddyEventType.BuddyAvatar));  // Avatar를 Request한다.
			}
			this.BackColor = isSelected ? Color.FromArgb(204, 204, 255) : Color.White;

			if(m_bSelected != isSelected) // Status가 변경되었으면
			{
				if(!m_bIsCaroEntry)
				{
					this.btnChat.Visible = isSelected;
					this.btnAdd.Visible = isSelected && !this.m_bUseContextMenu && !this.m_bBonusService;
					this.picMenu.Visible = isSelected && this.m_bUseContextMenu;
				}
				this.lblNick.AutoScroll = isSelected;
				this.lblStatus.AutoScroll = isSelected;
				if(isSelected)
				{
					if(m_ViewStyle == BuddyViewStyle.Compact)	this.ChangeViewStyle(false);
					// The nick label is narrowed to end 4 pixels before the Chat button. When the
					// item is deselected, the label stretches to 8 pixels short of the Add
					// button's right edge, and hidden buttons keep their bounds.
					this.lblNick.Size = new Size(this.btnChat.Left - this.lblNick.Left - 4, this.lblNick.Height);
				}
				else
				{
					if(m_ViewStyle == BuddyViewStyle.Compact)	this.ChangeViewStyle(true);
					this.lblNick.Size = new Size(this.btnAdd.Right - this.lblNick.Left - 8, this.lblNick.Height);
				}
				// Recorded last, so the comparison above sees the previous state on the next call.
				m_bSelected = isSelected;
			}		
		}
		/// <summary>
		/// Required by IExtendedListItem; a position change has no effect on this control.
		/// </summary>
		public void PositionChanged(int index)
		{
		}
		#endregion

		public void InitForCaroEntry()
		{
			// This only sets the flag, so call it before the item is first selected; controls
			// already made visible are not hidden again.
			m_bIsCaroEntry = true;
			// 원래는 btnChat, btnAdd가 visible = false가 된다
		}

		#region Private Fields
		private int m_bdStatus;						// BuddyStatus
		private string m_sNick;					// NickName
		private string m_sRealName;				// RealName
		private string m_sPhoneNumber;				// PhoneNumber
		private string m_sGroupName;				// GroupName
		private string m_sEmail;					// eMail
		private string m_sData;					// Data
		public int[] m_arrAvarta;					// Avarta
		private BuddyViewStyle m_ViewStyle;		// View Style
	
		private System.Windows.Forms.ContextMenu mnuContext;
		private System.Windows.Forms.MenuItem mnuViewDetail;
		private System.Windows.Forms.MenuItem mnuCall;
		private System.Windows.Forms.MenuItem mnuInviteConf;
		private System.Windows.Forms.MenuItem mnuBreak;
		private System.Windows.Forms.MenuItem mnuMoveTo;
		private System.Windows.Forms.MenuItem mnuDeleteContact;
		private GDIPlusLib.ControlPlus.PictureBoxEx picStatus;
		private GDIPlusLib.ControlPlus.LabelPlus lblNick;
		private GDIPlusLib.ControlPlus.LabelPlus lblStatus;
		private GDIPlusLib.ControlPlus.ButtonPlus btnChat;
		private GDIPlusLib.ControlPlus.PictureBoxEx picMenu;
		private System.Windows.Forms.MenuItem mnCaro;
		private GDIPlusLib.ControlPlus.ButtonPlus btnAdd;
	
		private System.Globalization.CultureInfo culture;		// Locale
		#endregion
		
		private bool m_bInvisible = false;
		/// <summary>
		/// Readonly and false until the constructor sets it after InitializeComponent; it gates the
		/// layout in OnResize.
		/// </summary>
		private readonly bool m_bInitialized;
		private bool m_bBonusService;
		private bool m_bUseContextMenu;
		/// <summary>
		/// The last selection state applied by SelectedChanged; the UseContextMenu, BonusService
		/// and ViewStyle setters also read it.
		/// </summary>
		private bool m_bSelected;
	}
	
	#region EventArgs
	public class BuddyEventArgs : EventArgs 
	{
		/// <summary>
		/// Every raiser in BuddyPlus passes m_sNick, so this holds the nick as it was when the
		/// event fired.
		/// </summary>
		public readonly string Name;
		public readonly BuddyEventType EventType;

		public BuddyEventArgs(string name, BuddyEventType type)
		{
			this.Name = name;
			this.EventType = type;
		}
	}
	#endregion
}
