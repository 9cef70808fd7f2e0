/*
 * Shows a single add-contact dialog that sends a friend request or answers an incoming one. When
 * IsMoving is set, it only collects a nick and group for the caller to read. GetInstance creates
 * the form once, and OnClosing clears that instance, so the next call after a close builds a fresh
 * form. The caller sets the mode through IsMoving, IsResponse and BonusService and fills the
 * fields with SetGroupList, SetContactName and SetGroupName. On Add the form checks the input,
 * swaps the input panel for an animated waiting panel, calls VelsanixOutService, updates
 * VelsanixBuddyPage and then closes with OK.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using VelsaNix.Utilities;
using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Services;
using GDIPlus = System.Drawing;
using GDIPlusLib.OpenNetCF;
using GDIPlusLib.ControlPlus;

namespace VelsaNix
{
	/// <summary>
	/// frmVelsanixAddFriend Class
	/// </summary>
	public class frmVelsanixAddFriend : Form
	{
		// Required designer variable.
		private System.ComponentModel.IContainer components;
		private MainMenu mnuMain;
		private Panel pnlWaitting;
		private AnimateCtl anmAdding;
		private Label lblAdding;
		private Panel pnlAddFriend;
		private ComboBox cmbGroupName;
		private Label lblGroup;
		private TextBoxPlus txtNick;
		private Label lblNick;
		private MenuItem mnuAdd;
		private MenuItem mnuCancel;
		/// <summary>
		/// Read once in the constructor and used for every resource string the form shows.
		/// </summary>
		private readonly System.Globalization.CultureInfo culture;

		// Singleton Instance.
		private static frmVelsanixAddFriend m_Instance;
		/// <summary>
		/// When true, Add returns the typed nick and group through ContactName and NewGroupName
		/// without calling the service.
		/// </summary>
		private bool m_IsMoving = false;
		
		// new group name
		private string m_sNewGroup;
		private string m_sContactName;
		private bool m_bBonusService;
		/// <summary>
		/// When true, Add answers a pending request through RespondAddFriend instead of sending a
		/// new AddFriend.
		/// </summary>
		private bool m_bIsResponse;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmVelsanixAddFriend));
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuAdd = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.pnlWaitting = new System.Windows.Forms.Panel();
			this.anmAdding = new GDIPlusLib.OpenNetCF.AnimateCtl();
			this.lblAdding = new System.Windows.Forms.Label();
			this.pnlAddFriend = new System.Windows.Forms.Panel();
			this.cmbGroupName = new System.Windows.Forms.ComboBox();
			this.lblGroup = new System.Windows.Forms.Label();
			this.txtNick = new GDIPlusLib.ControlPlus.TextBoxPlus();
			this.lblNick = new System.Windows.Forms.Label();
			this.pnlWaitting.SuspendLayout();
			this.pnlAddFriend.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuAdd);
			this.mnuMain.MenuItems.Add(this.mnuCancel);
			// 
			// mnuAdd
			// 
			resources.ApplyResources(this.mnuAdd, "mnuAdd");
			this.mnuAdd.Click += new System.EventHandler(this.mnuAdd_Click);
			// 
			// mnuCancel
			// 
			resources.ApplyResources(this.mnuCancel, "mnuCancel");
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// pnlWaitting
			// 
			resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
			this.pnlWaitting.BackColor = System.Drawing.Color.Transparent;
			this.pnlWaitting.Controls.Add(this.anmAdding);
			this.pnlWaitting.Controls.Add(this.lblAdding);
			this.pnlWaitting.Name = "pnlWaitting";
			// 
			// anmAdding
			// 
			resources.ApplyResources(this.anmAdding, "anmAdding");
			this.anmAdding.DelayInterval = 100;
			this.anmAdding.FrameWidth = 16;
			this.anmAdding.Name = "anmAdding";
			// 
			// lblAdding
			// 
			resources.ApplyResources(this.lblAdding, "lblAdding");
			this.lblAdding.Name = "lblAdding";
			// 
			// pnlAddFriend
			// 
			resources.ApplyResources(this.pnlAddFriend, "pnlAddFriend");
			this.pnlAddFriend.BackColor = System.Drawing.Color.Transparent;
			this.pnlAddFriend.Controls.Add(this.cmbGroupName);
			this.pnlAddFriend.Controls.Add(this.lblGroup);
			this.pnlAddFriend.Controls.Add(this.txtNick);
			this.pnlAddFriend.Controls.Add(this.lblNick);
			this.pnlAddFriend.Name = "pnlAddFriend";
			// 
			// cmbGroupName
			// 
			resources.ApplyResources(this.cmbGroupName, "cmbGroupName");
			this.cmbGroupName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			this.cmbGroupName.Name = "cmbGroupName";
			// 
			// lblGroup
			// 
			resources.ApplyResources(this.lblGroup, "lblGroup");
			this.lblGroup.Name = "lblGroup";
			// 
			// txtNick
			// 
			resources.ApplyResources(this.txtNick, "txtNick");
			this.txtNick.Name = "txtNick";
			// 
			// lblNick
			// 
			resources.ApplyResources(this.lblNick, "lblNick");
			this.lblNick.Name = "lblNick";
			// 
			// frmVelsanixAddFriend
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.pnlAddFriend);
			this.Controls.Add(this.pnlWaitting);
			this.Menu = this.mnuMain;
			this.Name = "frmVelsanixAddFriend";
			this.pnlWaitting.ResumeLayout(false);
			this.pnlAddFriend.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Instance Properties

		/// <summary>
		/// IsMoving
		/// </summary>
		public bool IsMoving
		{
			get{ return m_IsMoving; }
			set 
			{
				m_IsMoving = value;
				// IsMoving and IsResponse both set txtNick.Enabled, so whichever was set last
				// decides whether the nick can be edited.
				txtNick.Enabled = !value;
			}
		}

		public bool IsResponse
		{
			get{ return m_bIsResponse; }
			set 
			{
				m_bIsResponse = value;
				txtNick.Enabled = !value;
			}
		}
	
		/// <summary>
		/// Set only when Add is clicked, so it is null before that; it holds the trimmed combo box
		/// text, which may name a group not in the list because the box accepts typing.
		/// </summary>
		public string NewGroupName
		{
			get { return m_sNewGroup; }
		}

		public bool BonusService
		{
			set { m_bBonusService = value; }
			get { return m_bBonusService; }
		}

		public string ContactName
		{
			get { return m_sContactName; }
		}
		#endregion

		#region Ctor
		/// <summary>
		/// Ctor
		/// </summary>
		protected frmVelsanixAddFriend()
		{
			// InitializeComponent must run before UpdateLocale so the labels and menus exist, and
			// culture must be set first because UpdateLocale reads it.
			culture = VelsanixUtil.CurrentCulture;
			InitializeComponent();
			UpdateLocale();
			Waitting2Add();
		}
		#endregion

		#region Instance
		/// <summary>
		/// Get Instance
		/// </summary>
		public static frmVelsanixAddFriend GetInstance()
		{
			// A new form is made only after OnClosing has set m_Instance back to null.
			if (m_Instance == null)
			{
				m_Instance = new frmVelsanixAddFriend();
			}
			return m_Instance;
		}
		#endregion

		#region UpdateLocale
		/// <summary>
		/// Update Locale
		/// </summary>
		public void UpdateLocale()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmVelsanixAddFriend));
			this.lblAdding.Text = resources.GetString("lblAdding.Text", culture);
			this.lblGroup.Text = resources.GetString("lblGroup.Text", culture);
			this.lblNick.Text = resources.GetString("lblNick.Text", culture);
			this.mnuAdd.Text = resources.GetString("mnuAdd.Text", culture);
			this.mnuCancel.Text = resources.GetString("mnuCancel.Text", culture);
		}

	
		/// <summary>
		/// OnResize
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Centers the animation horizontally in the waiting panel and keeps its Top; for
			// example a panel width of 240 and an animation width of 16 give x = 112.
			anmAdding.Location = new Point(pnlWaitting.ClientSize.Width/2 - anmAdding.Width/2, anmAdding.Top);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// OnClosing
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			txtNick.Text = string.Empty;
			Waitting2Add();
			// After this, GetInstance builds a new form instead of returning the closing one.
			m_Instance = null; // Clear Singleton Instance
			base.OnClosing(e);
		}

		/// <summary>
		/// Add
		/// </summary>
		private void mnuAdd_Click(object sender, System.EventArgs e)
		{
			// The nick is trimmed and lower-cased, matching how Buddy stores it, while the group
			// is only trimmed; both are saved before the IsMoving check so the caller can read
			// them.
			m_sContactName = txtNick.Text.Trim().ToLower();
			m_sNewGroup = cmbGroupName.Text.Trim();
			if (IsMoving)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}
			
			// Type 0 is the bonus service and type 1 is a Velsanix buddy.
			AddFriend(m_sContactName, m_sNewGroup, m_bBonusService ? 0 : 1);
		}

		/// <summary>
		/// Cancel
		/// </summary>
		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			// Sends a refusal with an empty group and nick on every cancel, whether or not the
			// form was opened to answer a request.
			VelsaNix.Services.VelsanixOutService.RespondAddFriend(false, "", "");
			DialogResult = DialogResult.Cancel;
			this.Close();
		}
		
		#endregion

		#region Private Methods
		/// <summary>
		/// Is Already Added
		/// </summary>
		private static bool IsAlreadyAdded(string sNick, int type)
		{
			// Type 1 checks the Velsanix list. Any other type checks the Yahoo list.
			if (type == 1)
			{
				return VelsanixBuddyPage.GetInstance().FindBuddy(sNick);
			}
			else
			{
				return YahooBuddyPage.Instance.FindBuddy(sNick);
			}
		}

		/// <summary>
		/// Add Friend
		/// </summary>
		private void AddFriend(string sNick, string sGroup, int type)
		{
			// Checks run in order: first that both fields are filled, then that the nick is not
			// already listed; the waiting panel appears only after both pass.
			if (sNick == string.Empty || sGroup == string.Empty)
			{ // Empty Values
				MessageBox.Show(VelsanixUtil.GetResString("frmAddFriend_sEmptyFields", culture), VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				txtNick.Focus();
				return;
			}

			if (IsAlreadyAdded(sNick, type))
			{ // Already Added
				MessageBox.Show(VelsanixUtil.GetResString("frmAddFriend_sAlreadyAdd", culture), VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				txtNick.Focus();
				return;
			}
			
			Add2Waitting();

			// 0 : bonus service
			if (type == 0)
			{
				// The bonus service path skips the local list and reports success right after the
				// call.
				VelsanixOutService.AddFriend(sNick, sGroup, type);
				MessageBox.Show(VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), VelsanixUtil.GetResString("General_sVelsanix", culture));
				DialogResult = DialogResult.OK;
				this.Close();
				return;
			}

			// Velsanix Buddy
			if (type == 1)
			{
				// A nick already in BuddyList skips the request and the success message but still
				// closes with OK.
				if (!VelsanixBuddyPage.GetInstance().BuddyList.IsBuddyExist(sNick))
				{
					if (!m_bIsResponse)
					{
						VelsanixOutService.AddFriend(sNick, sGroup, type);
					}
					else
					{
						VelsanixOutService.RespondAddFriend(true, sGroup, sNick);
					}
					// Adds the contact locally as offline with only the nick and group filled, so
					// it appears in VelsanixBuddyPage right after the request is sent.
					Buddy newbuddy = new Buddy(sNick, string.Empty, string.Empty, string.Empty, BuddyStatus.STATUS_OFFLINE, string.Empty);
					newbuddy.GroupName = sGroup;
					VelsanixBuddyPage.GetInstance().OnAddFriendSuccess(newbuddy, null);
					MessageBox.Show(VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), VelsanixUtil.GetResString("General_sVelsanix", culture));
				}

				DialogResult = DialogResult.OK;
				this.Close();
				return;
			}
		}

		/// <summary>
		/// Waitting 2 Add
		/// </summary>
		private void Waitting2Add()
		{	
			// Shows the input panel and stops the animation; runs at construction and on closing
			// so the form opens ready for input.
			anmAdding.StopAnimation();
			pnlAddFriend.Visible = true;
			pnlWaitting.Visible = false;
			txtNick.Focus();
		}

		/// <summary>
		/// Add 2 Waitting
		/// </summary>
		private void Add2Waitting()
		{
			anmAdding.StartAnimation();
			pnlWaitting.Visible = true;
			pnlAddFriend.Visible = false;
		}

		#endregion

		public void SetGroupList(string[] aGroups)
		{
			// Replaces all items; aGroups must not be null, because foreach reads it.
			cmbGroupName.Items.Clear();
			foreach (string s in aGroups)
			{
				cmbGroupName.Items.Add(s);
			}
		}

		public void SetContactName(string sNick)
		{
			txtNick.Text = sNick;
		}

		public void SetGroupName(string sGroup)
		{
			cmbGroupName.Text = sGroup;
		}

		/// <summary>
		/// Has an event handler signature so it can be attached to a success event; closing here
		/// runs OnClosing, which resets the form.
		/// </summary>
		public void OnAddFriendSuccess(object sender, EventArgs e)
		{	
			MessageBox.Show(VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), VelsanixUtil.GetResString("General_sVelsanix", culture));
			this.Close();
		}
	}
}
