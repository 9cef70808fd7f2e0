/*
 * A tab page that shows the user's buddy list, a status label with a context menu, and an editable
 * status line, plus a second panel with a busy animation and Cancel button that replaces the list
 * while waiting. Menu clicks, buddy-list events and status edits all end in empty virtual hooks
 * such as AddFriend, LogOut, BuddyChat, RequestChangeStatus and RequestChangeStatusString, which
 * derived pages override to do the real work. The protected m_lsBuddies is not assigned in this
 * class, so a derived page must set it before the Show Offline toggle, group collapsing or
 * FindBuddy run. The sStatus field holds the status text taken when the text box gains focus, so
 * an edit is sent only when the text really changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;
using Microsoft.WindowsCE.Forms;

using VelsaNix.Data;
using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
	public class BuddyPage : TabPage, IVelsanixPage
	{
		#region Locale

		/// <summary>
		/// Reloads every visible string from this class's resources for VelsanixUtil.CurrentCulture
		/// and reapplies the shared list view style. It writes to controls, so it works only after
		/// InitializeComponent has created them.
		/// </summary>
		public virtual void UpdateLocale()
		{
			// The resource type is fixed to BuddyPage, so a derived page still resolves these keys
			// against this class's resources rather than its own.
			ResourceManager rm = new ResourceManager(typeof(BuddyPage));
			culture = VelsanixUtil.CurrentCulture;

			// Form
			this.Text = "Velsanix";

			// Menu
			BuddyListStyle = VelsanixUtil.BuddyListStyle;
			// The buddy list keeps its own culture, so it is handed the same one that the menus
			// use.
			lstBuddies.Culture = culture;

			mnuContacts.Text = rm.GetString("mnuContacts.Text", culture);
			mnuContactsAddContact.Text = rm.GetString("mnuContactsAddContact.Text", culture);
			mnuContactsChatWith.Text = rm.GetString("mnuContactsChatWith.Text", culture);
			mnuContactsInvite.Text = rm.GetString("mnuContactsInvite.Text", culture);
			mnuContactsShowOffline.Text = rm.GetString("mnuContactsShowOffline.Text", culture);
			mnuMenuLogOut.Text = rm.GetString("mnuMenuLogOut.Text", culture);

			// Context Menu
			mnuStatusAvail.Text = rm.GetString("mnuStatusAvail.Text", culture);
			mnuStatusInvis.Text = rm.GetString("mnuStatusInvis.Text", culture);
			mnuStatusLogOut.Text = rm.GetString("mnuStatusLogOut.Text", culture);

			lblWaitting.Text = rm.GetString("lblWaitting.Text", culture);
			btnCancel.Text = rm.GetString("btnCancel.Text", culture);
		}

		public MainMenu Menu
		{
			get { return this.mnuMain; }
		}
		private CultureInfo culture;
		public CultureInfo Culture
		{
			get { return this.culture; }
		}
		#endregion

		#region Data
		private bool m_bInvisible;
		/// <summary>
		/// Setting this updates only the label and the two menu checks. Unlike SetStatus, it sends
		/// no request and leaves lstBuddies.Invisible unchanged.
		/// </summary>
		public bool Invisible
		{
			get { return m_bInvisible; }
			set
			{
				m_bInvisible = value;
				lblBuddyStatus.Status = value ? StatusType.Invisible : StatusType.Online;
				mnuStatusAvail.Checked = !value;
				mnuStatusInvis.Checked = value;
			}
		}

		private bool m_bLoggedIn;
		public bool LoggedIn
		{
			get { return m_bLoggedIn; }
			set { m_bLoggedIn = value; }
		}

		public string FullName
		{
			get { return this.lblBuddyStatus.Text; }
			set { this.lblBuddyStatus.Text = value; }
		}

		private BuddyViewStyle m_BuddyListStyle;
		public BuddyViewStyle BuddyListStyle
		{
			get { return m_BuddyListStyle; }
			// The chained assignment stores the style and pushes it to the list control in one
			// step, so the two cannot differ.
			set { lstBuddies.ViewStyle = m_BuddyListStyle = value; }
		}

		/// <summary>
		/// The soft input panel is enabled only while the status text box has focus.
		/// </summary>
		protected readonly InputPanel inpPnl;

		protected BuddyList m_lsBuddies;
		public BuddyList BuddyList
		{
			get { return m_lsBuddies; }
		}

		#endregion

		private System.ComponentModel.IContainer components = null;
		private MainMenu mnuMain = null;
		protected MenuItem mnuMenuLogOut;
		protected MenuItem mnuContacts;
		protected MenuItem mnuContactsAddContact;
		protected MenuItem mnuContactsBreak1;
		protected MenuItem mnuContactsChatWith;
		protected MenuItem mnuContactsInvite;
		protected MenuItem mnuContactsBreak2;
		protected MenuItem mnuContactsShowOffline;
		protected PictureBox picAvatar;
		protected BuddyStatusPlus lblBuddyStatus;
		protected TextBoxPlus txtStatus;
		protected Panel pnlBuddies;
		protected ContextMenu mnuStatus;
		protected MenuItem mnuStatusAvail;
		protected MenuItem mnuStatusInvis;
		protected MenuItem mnuStatusBreak;
		protected MenuItem mnuStatusLogOut;
		protected ListBoxPlus lstBuddies;
		protected Panel pnlWaitting;
		protected System.Windows.Forms.Label lblWaitting;
		protected AnimateCtl anmWaitting;
		protected ButtonPlus btnStatusOK;
		private ButtonPlus btnCancel;

		/// <summary>
		/// InitializeComponent must come first, because UpdateLocale and the lines below
		/// dereference the controls it creates.
		/// </summary>
		protected BuddyPage()
		{
			InitializeComponent();
			UpdateLocale();
			inpPnl = new InputPanel();

			lstBuddies.UseContextMenu = false;
			lstBuddies.BonusService = true;

			lstBuddies.OnBuddyEvent += new BuddyEventHandle(lstBuddies_OnBuddyEvent);
			lstBuddies.OnGroupStatusChanged += new GroupStatusChanged(lstBuddies_OnGroupStatusChanged);

			lstBuddies.BackgroundImage = VelsanixAds.BackgroundImage;
			anmWaitting.Image = Properties.Resources.busy;
			picAvatar.Image = Properties.Resources.avatar32;
			txtStatus.BackColor = Color.LightCyan;
		}
		/// <summary>
		/// Centres the busy animation and the Cancel button horizontally and keeps their vertical
		/// positions. The null checks cover resizes that happen before the controls exist.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (anmWaitting != null)
			{
				// For example, if the scaled size is 32 on a 240-pixel-wide page, the animation
				// gets bounds of 32 by 32 with its left edge at 120 - 16 = 104.
				int w = VelsanixUtil.GetScaledDistance(16);
				anmWaitting.Bounds = new Rectangle(this.Width/2 - w/2, anmWaitting.Top, w, w);
			}
			if (btnCancel != null)
			{
				btnCancel.Location = new Point(this.Width / 2 - btnCancel.Width / 2, btnCancel.Top);
			}
		}

		#region Interface Functions
		public virtual void SetFocus()
		{
		}
		public virtual void ClosePage()
		{
		}
		protected virtual void AddFriend()
		{
		}
		protected virtual void LogOut()
		{
		}
		protected virtual void ChatWith()
		{
		}
		protected virtual void InviteFriend()
		{
		}
		protected virtual void BuddyChat(string bdNick)
		{
		}
		protected virtual void RequestChangeStatusString(string strStatus)
		{
		}
		protected virtual void RequestChangeStatus(BuddyStatus status)
		{
		}
		#endregion
		private void mnuContactsAddContact_Click(object sender, EventArgs e)
		{
			AddFriend();
		}
		private void mnuContactsInvite_Click(object sender, EventArgs e)
		{
			InviteFriend();
		}

		private void mnuContactsChatWith_Click(object sender, EventArgs e)
		{
			ChatWith();
		}

		private void mnuMenuLogOut_Click(object sender, EventArgs e)
		{
			LogOut();
		}

		private void mnuContactsShowOffline_Click(object sender, EventArgs e)
		{
			// The check is flipped first, so the repopulated list uses the new setting.
			mnuContactsShowOffline.Checked = !mnuContactsShowOffline.Checked;
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}
		/// <summary>
		/// Holds the text at the moment editing began, or the last text that was sent.
		/// </summary>
		string sStatus;

		/// <summary>
		/// Entering edit mode shows the OK button, shrinks the box to end 5 pixels before it,
		/// changes the background colour and enables the input panel.
		/// </summary>
		private void txtStatus_GotFocus(object sender, EventArgs e)
		{
			btnStatusOK.Visible = true;
			txtStatus.Width = btnStatusOK.Left - txtStatus.Left - 5;
			txtStatus.BackColor = this.BackColor;
			inpPnl.Enabled = true;
			sStatus = txtStatus.Text;
		}
		/// <summary>
		/// Leaves edit mode by widening the box back to the OK button's right edge. Because focus
		/// then moves to the status label, this runs a second time through LostFocus. sStatus is
		/// already updated at that point, so the second pass sends nothing.
		/// </summary>
		private void UpdateStatusString()
		{
			btnStatusOK.Visible = false;
			txtStatus.Width = btnStatusOK.Right - txtStatus.Left;
			txtStatus.BackColor = Color.LightCyan;
			inpPnl.Enabled = false;
			if (txtStatus.Text != sStatus)
			{
				// A status message is sent only while Online. In any other state, the edit is
				// discarded and the box is cleared.
				if (lblBuddyStatus.Status == StatusType.Online)
				{
					sStatus = txtStatus.Text;
					RequestChangeStatusString(sStatus);
				}
				else
				{
					sStatus = txtStatus.Text = string.Empty;
				}
			}
			lblBuddyStatus.Focus();
		}
		private void txtStatus_LostFocus(object sender, EventArgs e)
		{
			UpdateStatusString();
		}

		private void txtStatus_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				UpdateStatusString();
			}
		}
		private void btnStatusOK_Click(object sender, EventArgs e)
		{
			UpdateStatusString();
		}
		/// <summary>
		/// Updates the menu checks, the list and the label before sending the request. Any status
		/// other than Online also clears a non-empty status message on the server, so no message
		/// stays up while the user is invisible.
		/// </summary>
		private void SetStatus(BuddyStatus status)
		{
			mnuStatusAvail.Checked = (status == BuddyStatus.STATUS_ONLINE);
			mnuStatusInvis.Checked = (status == BuddyStatus.STATUS_INVISIBLE);
			lstBuddies.Invisible = (status == BuddyStatus.STATUS_INVISIBLE);
			lblBuddyStatus.Status = (status == BuddyStatus.STATUS_ONLINE)
				? StatusType.Online : StatusType.Invisible;

			RequestChangeStatus(status);
			lblBuddyStatus.MenuShowed = false;
			if (status != BuddyStatus.STATUS_ONLINE &&
				txtStatus.Text != string.Empty)
			{
				txtStatus.Text = string.Empty;
				RequestChangeStatusString(string.Empty);
			}
		}
		private void mnuStatusAvail_Click(object sender, EventArgs e)
		{
			SetStatus(BuddyStatus.STATUS_ONLINE);
		}
		private void mnuStatusInvis_Click(object sender, EventArgs e)
		{
			SetStatus(BuddyStatus.STATUS_INVISIBLE);
		}
		private void mnuStatusLogOut_Click(object sender, EventArgs e)
		{
			LogOut();
		}
		/// <summary>
		/// Records the collapsed or expanded state on the first group whose name matches, then
		/// rebuilds the list. If no group matches, the list is still rebuilt.
		/// </summary>
		private void lstBuddies_OnGroupStatusChanged(object sender, bool isCollapsed)
		{
			string name = ((GroupPlus)sender).GroupName;
			foreach (Group g in m_lsBuddies.Groups)
			{
				if (g.Name == name)
				{
					g.Status = isCollapsed ? GroupStatus.Collapsed : GroupStatus.Expanded;
					break;
				}
			}
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}
		private void lstBuddies_OnBuddyEvent(object sender, BuddyEventArgs e)
		{
			// Only events raised by buddy rows are handled. Group events are only written to the
			// debug output.
			if (sender is BuddyPlus)
				lstBuddies_BuddyEventHandler((BuddyPlus)sender, e);
			else if (sender is GroupPlus)
				Debug.WriteLine("Group Events is not used in Bonus Serivce!");
		}
		private void lstBuddies_BuddyEventHandler(BuddyPlus bd, BuddyEventArgs e)
		{
			// A Chat event opens a chat with that buddy's nickname. Every other event type is
			// ignored.
			switch (e.EventType)
			{
				case BuddyEventType.Chat:
					BuddyChat(bd.NickName);
					return;
				default:
					Debug.WriteLine("Other buddy events isn't used in Bonus Service!");
					return;
			}
		}
		private void btnCancel_Click(object sender, EventArgs e)
		{
			SwitchState(false);
		}

		/// <summary>
		/// Waiting mode hides the buddy panel, shows the busy panel and disables the Contacts and
		/// Log Out menu items. The Cancel button calls this with false to restore the list.
		/// </summary>
		public virtual void SwitchState(bool toWaitting)
		{
			if (toWaitting) anmWaitting.StartAnimation();
			else anmWaitting.StopAnimation();
			pnlBuddies.Visible = !toWaitting;
			pnlWaitting.Visible = toWaitting;
			mnuContacts.Enabled = mnuMenuLogOut.Enabled = !toWaitting;
		}

		/// <summary>
		/// Does something only when the page sits in a TabControl. The page is added once if it is
		/// absent, and then selected in either case.
		/// </summary>
		protected virtual void OpenPage(TabPage page)
		{
			if (this.Parent is TabControl)
			{
				TabControl tb = (TabControl)this.Parent;
				if (!tb.TabPages.Contains(page))
				{
					VelsanixUtil.AddTabPage(tb, page);
				}
				tb.SelectedIndex = tb.TabPages.IndexOf(page);
			}
		}

		public string[] GetGroupNames()
		{
			return lstBuddies.GetGroupNames();
		}

		public bool FindBuddy(string sNick)
		{
			// Checks the data list held in m_lsBuddies, not the rows shown on screen, so it also
			// finds buddies hidden by the Show Offline setting.
			return m_lsBuddies.IsBuddyExist(sNick);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer auto-generated code
		/// <summary> 
		/// Required method for Designer support - do not change 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// Resources
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuddyPage));

			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuMenuLogOut = new System.Windows.Forms.MenuItem();
			this.mnuContacts = new System.Windows.Forms.MenuItem();
			this.mnuContactsAddContact = new System.Windows.Forms.MenuItem();
			this.mnuContactsBreak1 = new System.Windows.Forms.MenuItem();
			this.mnuContactsChatWith = new System.Windows.Forms.MenuItem();
			this.mnuContactsInvite = new System.Windows.Forms.MenuItem();
			this.mnuContactsBreak2 = new System.Windows.Forms.MenuItem();
			this.mnuContactsShowOffline = new System.Windows.Forms.MenuItem();
			this.picAvatar = new System.Windows.Forms.PictureBox();
			this.lblBuddyStatus = new GDIPlusLib.ControlPlus.BuddyStatusPlus();
			this.mnuStatus = new System.Windows.Forms.ContextMenu();
			this.mnuStatusAvail = new System.Windows.Forms.MenuItem();
			this.mnuStatusInvis = new System.Windows.Forms.MenuItem();
			this.mnuStatusBreak = new System.Windows.Forms.MenuItem();
			this.mnuStatusLogOut = new System.Windows.Forms.MenuItem();
			this.txtStatus = new GDIPlusLib.ControlPlus.TextBoxPlus();
			this.pnlBuddies = new System.Windows.Forms.Panel();
			this.btnStatusOK = new GDIPlusLib.ControlPlus.ButtonPlus();
			this.lstBuddies = new ListBoxPlus(false);
			this.pnlWaitting = new System.Windows.Forms.Panel();
			this.btnCancel = new GDIPlusLib.ControlPlus.ButtonPlus();
			this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
			this.lblWaitting = new System.Windows.Forms.Label();
			this.pnlBuddies.SuspendLayout();
			this.pnlWaitting.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuMenuLogOut);
			this.mnuMain.MenuItems.Add(this.mnuContacts);
			// 
			// mnuMenuLogOut
			// 
			resources.ApplyResources(this.mnuMenuLogOut, "mnuMenuLogOut");
			this.mnuMenuLogOut.Click += new System.EventHandler(this.mnuMenuLogOut_Click);
			// 
			// mnuContacts
			// 
			this.mnuContacts.MenuItems.Add(this.mnuContactsAddContact);
			this.mnuContacts.MenuItems.Add(this.mnuContactsBreak1);
			this.mnuContacts.MenuItems.Add(this.mnuContactsChatWith);
			this.mnuContacts.MenuItems.Add(this.mnuContactsInvite);
			this.mnuContacts.MenuItems.Add(this.mnuContactsBreak2);
			this.mnuContacts.MenuItems.Add(this.mnuContactsShowOffline);
			resources.ApplyResources(this.mnuContacts, "mnuContacts");
			// 
			// mnuContactsAddContact
			// 
			resources.ApplyResources(this.mnuContactsAddContact, "mnuContactsAddContact");
			this.mnuContactsAddContact.Click += new System.EventHandler(this.mnuContactsAddContact_Click);
			// 
			// mnuContactsBreak1
			// 
			resources.ApplyResources(this.mnuContactsBreak1, "mnuContactsBreak1");
			// 
			// mnuContactsChatWith
			// 
			resources.ApplyResources(this.mnuContactsChatWith, "mnuContactsChatWith");
			this.mnuContactsChatWith.Click += new System.EventHandler(this.mnuContactsChatWith_Click);
			// 
			// mnuContactsInvite
			// 
			resources.ApplyResources(this.mnuContactsInvite, "mnuContactsInvite");
			this.mnuContactsInvite.Click += new System.EventHandler(this.mnuContactsInvite_Click);
			// 
			// mnuContactsBreak2
			// 
			resources.ApplyResources(this.mnuContactsBreak2, "mnuContactsBreak2");
			// 
			// mnuContactsShowOffline
			// 
			this.mnuContactsShowOffline.Checked = true;
			resources.ApplyResources(this.mnuContactsShowOffline, "mnuContactsShowOffline");
			this.mnuContactsShowOffline.Click += new System.EventHandler(this.mnuContactsShowOffline_Click);
			// 
			// picAvatar
			// 
			resources.ApplyResources(this.picAvatar, "picAvatar");
			this.picAvatar.Name = "picAvatar";
			// 
			// lblBuddyStatus
			// 
			resources.ApplyResources(this.lblBuddyStatus, "lblBuddyStatus");
			this.lblBuddyStatus.Menu = this.mnuStatus;
			this.lblBuddyStatus.Name = "lblBuddyStatus";
			// 
			// mnuStatus
			// 
			this.mnuStatus.MenuItems.Add(this.mnuStatusAvail);
			this.mnuStatus.MenuItems.Add(this.mnuStatusInvis);
			this.mnuStatus.MenuItems.Add(this.mnuStatusBreak);
			this.mnuStatus.MenuItems.Add(this.mnuStatusLogOut);
			// 
			// mnuStatusAvail
			// 
			resources.ApplyResources(this.mnuStatusAvail, "mnuStatusAvail");
			this.mnuStatusAvail.Click += new System.EventHandler(this.mnuStatusAvail_Click);
			// 
			// mnuStatusInvis
			// 
			resources.ApplyResources(this.mnuStatusInvis, "mnuStatusInvis");
			this.mnuStatusInvis.Click += new System.EventHandler(this.mnuStatusInvis_Click);
			// 
			// mnuStatusBreak
			// 
			resources.ApplyResources(this.mnuStatusBreak, "mnuStatusBreak");
			// 
			// mnuStatusLogOut
			// 
			resources.ApplyResources(this.mnuStatusLogOut, "mnuStatusLogOut");
			this.mnuStatusLogOut.Click += new System.EventHandler(this.mnuStatusLogOut_Click);
			// 
			// txtStatus
			// 
			resources.ApplyResources(this.txtStatus, "txtStatus");
			this.txtStatus.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.txtStatus.MaxLength = 100;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.GotFocus += new System.EventHandler(this.txtStatus_GotFocus);
			this.txtStatus.LostFocus += new System.EventHandler(this.txtStatus_LostFocus);
			this.txtStatus.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtStatus_KeyPress);
			// 
			// pnlBuddies
			// 
			this.pnlBuddies.Controls.Add(this.btnStatusOK);
			this.pnlBuddies.Controls.Add(this.lstBuddies);
			this.pnlBuddies.Controls.Add(this.picAvatar);
			this.pnlBuddies.Controls.Add(this.lblBuddyStatus);
			this.pnlBuddies.Controls.Add(this.txtStatus);
			resources.ApplyResources(this.pnlBuddies, "pnlBuddies");
			this.pnlBuddies.Name = "pnlBuddies";
			// 
			// btnStatusOK
			// 
			resources.ApplyResources(this.btnStatusOK, "btnStatusOK");
			this.btnStatusOK.Name = "btnStatusOK";
			this.btnStatusOK.OwnDrawColor = System.Drawing.Color.White;
			this.btnStatusOK.UseOwnColor = false;
			this.btnStatusOK.Click += new System.EventHandler(this.btnStatusOK_Click);
			// 
			// lstBuddies
			// 
			resources.ApplyResources(this.lstBuddies, "lstBuddies");
			this.lstBuddies.BackgroundImage = null;
			this.lstBuddies.Name = "lstBuddies";
			// 
			// pnlWaitting
			// 
			this.pnlWaitting.Controls.Add(this.btnCancel);
			this.pnlWaitting.Controls.Add(this.anmWaitting);
			this.pnlWaitting.Controls.Add(this.lblWaitting);
			resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
			this.pnlWaitting.Name = "pnlWaitting";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.OwnDrawColor = System.Drawing.Color.White;
			this.btnCancel.UseOwnColor = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// anmWaitting
			// 
			this.anmWaitting.DelayInterval = 100;
			this.anmWaitting.FrameWidth = 16;
			resources.ApplyResources(this.anmWaitting, "anmWaitting");
			this.anmWaitting.Name = "anmWaitting";
			// 
			// lblWaitting
			// 
			resources.ApplyResources(this.lblWaitting, "lblWaitting");
			this.lblWaitting.Name = "lblWaitting";
			// 
			// BuddyPage
			// 
			this.Controls.Add(this.pnlBuddies);
			this.Controls.Add(this.pnlWaitting);
			this.Name = "BuddyPage";
			resources.ApplyResources(this, "$this");
			this.pnlBuddies.ResumeLayout(false);
			this.pnlWaitting.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
