/*
 * Walks the user through creating a conference in three steps: type a title, wait while the server
 * creates it, then tick buddies to invite. The InviteStep setter is the single switch for the
 * screen: it shows one panel, enables or disables OK and runs the busy animation, and mnuOK_Click
 * reads it to decide whether OK creates or invites. CreateConf starts the request. The server
 * answers through OnCreateConfSuccess, which fills the buddy tree, or through OnCreateConfFail,
 * which returns to the title step. InviteFriends hands the ticked nicks to the conference chat
 * page, and Close clears the singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using GDIPlusLib;
using GDIPlusLib.ControlPlus;
using VelsaNix.Data;
using VelsaNix.Services;
using VelsaNix.Utilities;
using VelsaNix.Properties;

namespace VelsaNix.Controls
{
	public class VelsanixConfInvitePage : TabPage, IVelsanixPage
	{
		private IContainer components = null;		

		private MainMenu mnuMain = null;
		private MenuItem mnuOK;
		private MenuItem mnuCancel;

		private Panel pnlTitle;
		private TextBoxPlus txtTitle;
		private Label lblTitle;

		private Panel pnlWaitting;
		private GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
		private Label lblWaitting;

		private Panel pnlInvite;
		private TreeView tvInvite;
		private Label lblInvite;
		private ImageList imgListStatus;
		
		private CultureInfo culture;
		
		private static VelsanixConfInvitePage m_Instance;
		private readonly List<string> m_arrInviteFriends = new List<string>();
		
		private VelsanixConfInvitePage.InviteSteps m_InviteStep;
		
		private string		m_sConfID;
		private string		m_sConfTitle;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixConfInvitePage));
			this.mnuMain = new MainMenu();
			this.mnuOK = new MenuItem();
			this.mnuCancel = new MenuItem();
			this.pnlTitle = new Panel();
			this.txtTitle = new TextBoxPlus();
			this.lblTitle = new Label();
			this.pnlWaitting = new Panel();
			this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
			this.lblWaitting = new Label();
			this.pnlInvite = new Panel();
			this.tvInvite = new TreeView();
			this.lblInvite = new Label();
			this.imgListStatus = new ImageList();
			this.pnlTitle.SuspendLayout();
			this.pnlWaitting.SuspendLayout();
			this.pnlInvite.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			//
			mnuMain.MenuItems.Add(mnuOK);
			mnuMain.MenuItems.Add(mnuCancel);
			// 
			// mnuOK
			//
			resources.ApplyResources(this.mnuOK, "mnuOK");
			this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
			// 
			// mnuCancel
			//
			resources.ApplyResources(this.mnuCancel, "mnuCancel");
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// pnlTitle
			//
			this.pnlTitle.Controls.Add(this.txtTitle);
			this.pnlTitle.Controls.Add(this.lblTitle);
			resources.ApplyResources(this.pnlTitle, "pnlTitle");
			this.pnlTitle.Name = "pnlTitle";
			// 
			// txtTitle
			//
			resources.ApplyResources(this.txtTitle, "txtTitle");
			this.txtTitle.Name = "txtTitle";
			// 
			// lblTitle
			//
			resources.ApplyResources(this.lblTitle, "lblTitle");
			this.lblTitle.Name = "lblTitle";
			// 
			// pnlWaitting
			//
			this.pnlWaitting.Controls.Add(this.anmWaitting);
			this.pnlWaitting.Controls.Add(this.lblWaitting);
			resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
			this.pnlWaitting.Name = "pnlWaitting";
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
			// pnlInvite
			//
			this.pnlInvite.Controls.Add(this.tvInvite);
			this.pnlInvite.Controls.Add(this.lblInvite);
			resources.ApplyResources(this.pnlInvite, "pnlInvite");
			this.pnlInvite.Name = "pnlInvite";
			// 
			// tvInvite
			//
			this.tvInvite.CheckBoxes = true;
			resources.ApplyResources(this.tvInvite, "tvInvite");
			this.tvInvite.Name = "tvInvite";
			this.tvInvite.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvInvite_AfterCheck);
			// 
			// lblInvite
			//
			resources.ApplyResources(this.lblInvite, "lblInvite");
			this.lblInvite.Name = "lblInvite";
			// 
			// imgListStatus
			//
			this.imgListStatus.Images.Clear();
			this.imgListStatus.Images.Add(((Image)(resources.GetObject("resource"))));
			this.imgListStatus.Images.Add(((Image)(resources.GetObject("resource1"))));
			this.imgListStatus.Images.Add(((Image)(resources.GetObject("resource2"))));
			// 
			// VelsanixConfInvitePage
			//
			this.Controls.Add(this.pnlInvite);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.pnlWaitting);
			this.Name = "VelsanixConfInvitePage";
			resources.ApplyResources(this, "$this");
			this.pnlTitle.ResumeLayout(false);
			this.pnlWaitting.ResumeLayout(false);
			this.pnlInvite.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion Component Designer generated code

		protected VelsanixConfInvitePage.InviteSteps InviteStep
		{
			get { return m_InviteStep; }
			set
			{
				m_InviteStep = value;
				
				// Exactly one of the three panels is visible for any step value. OK is disabled
				// only while waiting, so the busy screen cannot send a second create request from
				// the menu.
				pnlTitle.Visible = m_InviteStep == InviteSteps.Title;
				pnlWaitting.Visible = m_InviteStep == InviteSteps.Waitting;
				pnlInvite.Visible = m_InviteStep == InviteSteps.Invite;
				
				mnuOK.Enabled = (m_InviteStep != InviteSteps.Waitting);
				if (m_InviteStep == InviteSteps.Title)
				{
					Text = (culture.Name == "en-AU" ? "Chat nhom" : culture.Name == "en-CA" ? "Chat nhóm" : "Conference");
					txtTitle.Text = string.Empty;
				}
				if (m_InviteStep == InviteSteps.Waitting)
					anmWaitting.StartAnimation();
				else
					anmWaitting.StopAnimation();
			}
		}

		public static VelsanixConfInvitePage Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new VelsanixConfInvitePage();

				return m_Instance;
			}
		}
		protected VelsanixConfInvitePage()
		{
			InitializeComponent();
			UpdateLocale();
			// UpdateLocale must run before the first InviteStep assignment. The Title branch of
			// the setter reads culture.Name, and culture is null until UpdateLocale sets it.
			InviteStep = InviteSteps.Title;
			anmWaitting.Image = Resources.busy;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (anmWaitting != null)
			{
				int iconSize = VelsanixUtil.GetScaledDistance(16, true);
				// Centres the icon horizontally and keeps its top. For example, Width 240 and a
				// scaled size of 16 put its left edge at 120 - 8 = 112.
				anmWaitting.Bounds = new Rectangle(Width / 2 - iconSize / 2, anmWaitting.Top, iconSize, iconSize);
			}
		}

		public void UpdateLocale()
		{
			ResourceManager resources = new ResourceManager(GetType());
			culture = VelsanixUtil.CurrentCulture;

			Text = (culture.Name == "en-AU" ? "Chat nhom" : culture.Name == "en-CA" ? "Chat nhóm" : "Conference");
			mnuOK.Text = resources.GetString("mnuOK.Text", culture);
			mnuCancel.Text = resources.GetString("mnuCancel.Text", culture);
			lblInvite.Text = resources.GetString("lblInvite.Text", culture);
			lblTitle.Text = resources.GetString("lblTitle.Text", culture);
			lblWaitting.Text = resources.GetString("lblWaitting.Text", culture);
		}

		public MainMenu Menu 
		{ 
			get { return mnuMain; }
		}

		public CultureInfo Culture 
		{ 
			get { return culture; }
		}

		public void SetFocus()
		{
			if (m_InviteStep == InviteSteps.Title)
				txtTitle.Focus();
			else if (m_InviteStep == InviteSteps.Invite)
				pnlInvite.Focus();
		}

		public void ClosePage()
		{
			Close();
		}

		/// <summary>
		/// Use to close the current page
		/// </summary>
		private void Close()
		{
			// Resetting to Title first stops the busy animation before the page is removed and
			// disposed.
			InviteStep = InviteSteps.Title;

			if (Parent is TabControl)
			{
				TabControl TabStrip = (TabControl)Parent;
				TabStrip.TabPages.RemoveAt(TabStrip.TabPages.IndexOf(this));
			}
			// Clearing the singleton makes the next Instance call build a new page rather than
			// return this disposed one.
			m_Instance = null;
			base.Dispose();
		}

		protected enum InviteSteps
		{
			Title, 
			Waitting, 
			Invite
		}

		#region Button Events

		/// <summary>
		/// Use to process the event generated by Menu Create.
		/// </summary>
		private void CreateConf()
		{
			string sTitle = txtTitle.Text.Trim();

			if (sTitle != string.Empty)
			{
				// The step leaves Waitting only when OnCreateConfSuccess or OnCreateConfFail is
				// called.
				InviteStep = InviteSteps.Waitting;
				VelsanixOutService.CreateConf(sTitle);
			}
			else
			{
				MessageBox.Show(VelsanixUtil.GetResString("VelsanixConfInvitePage_sEmptyTitle", culture),
								VelsanixUtil.GetResString("General_sError", culture));
				txtTitle.Focus();
			}
		}

		/// <summary>
		/// Use to process the event generated by Menu Invite
		/// </summary>
		private void InviteFriends()
		{
            if (m_arrInviteFriends.Count == 0)
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixConfInvitePage_sEmptyList", culture));
            else
            {
    			// m_sConfID and m_sConfTitle come from OnCreateConfSuccess, which is the only path
    			// into the Invite step where mnuOK_Click calls this method.
    			VelsanixConfChatPage confPage = VelsanixConfChatPage.GetPage(m_sConfID);
        		confPage.ConferenceTitle = m_sConfTitle;
    			confPage.InviteFriends(m_arrInviteFriends);
                VelsanixUtil.AddTabPage(this, confPage);
                // Shown before this page goes, so its handle (and the Invoke of its callbacks) is the UI thread's.
                ((TabControl)Parent).SelectedTab = confPage;
    			Close();
            }
		}

		#endregion Button Events
		
		/// <summary>
		/// This method is attached to the Click event of mnuOK.
		/// </summary>
		/// <param name="sender">The object signs for this event.</param>
		/// <param name="e">Event arguments.</param>
		private void mnuOK_Click(object sender, System.EventArgs e)
		{
			switch (InviteStep)
			{
				case InviteSteps.Title:
					CreateConf();
					break;
				case InviteSteps.Invite:
					InviteFriends();
					break;
			}
		}
		/// <summary>
		/// This method is attached to the Click event of mnuCancel.
		/// </summary>
		/// <param name="sender">The object signs for this event.</param>
		/// <param name="e">Event arguments.</param>
		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void tvInvite_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if (e.Node.Parent == null)	//Check group
			{
				// Setting each child's Checked raises AfterCheck again for that child, so the else
				// branch below is what actually adds or removes nicks. Group nodes never enter the
				// list.
				foreach (TreeNode node in e.Node.Nodes)
					node.Checked = e.Node.Checked;
			}	
			else	//Check someone
			{
				// The list is keyed by node text and holds each nick at most once, because a nick
				// already present is not added again.
				if (e.Node.Checked && !m_arrInviteFriends.Contains(e.Node.Text))
					m_arrInviteFriends.Add(e.Node.Text);
				if (!e.Node.Checked && m_arrInviteFriends.Contains(e.Node.Text))
					m_arrInviteFriends.Remove(e.Node.Text);
			}
		}

		private void PopularBuddyTree()
		{
			// The tree and the invite list are rebuilt together, so the list never keeps nicks
			// from an earlier tree. Every new node starts unchecked.
			tvInvite.Nodes.Clear();
			m_arrInviteFriends.Clear();

			BuddyList buddyList = VelsanixBuddyPage.GetInstance().BuddyList;
			
			TreeNode groupNode;
			TreeNode buddyNode;
			
			foreach (Group group in buddyList.Groups)
			{
				groupNode = new TreeNode(group.Name);
				tvInvite.Nodes.Add(groupNode);
				foreach (Buddy buddy in group.Buddies)
				{
					buddyNode = new TreeNode(buddy.Nick);
					groupNode.Nodes.Add(buddyNode);
				}
			}
        }

		public void OnCreateConfSuccess(object confInfo, EventArgs e)
		{
			string sConfInfo = (string)confInfo;
			// confInfo is split at the first tab. For the text 42, a tab, then Team, the ID is
			// "42" and the title is "Team"; any later tabs stay in the title.
			m_sConfID = sConfInfo.Substring(0, sConfInfo.IndexOf("\t"));
			m_sConfTitle = sConfInfo.Substring(sConfInfo.IndexOf("\t") + 1);

			// The tree is filled before switching to Invite, so the panel is complete when it
			// becomes visible.
			PopularBuddyTree();
			
			Text = m_sConfTitle;
			
			// Change to Invite Step
			InviteStep = InviteSteps.Invite;
		}
		/// <summary>
		/// This method is called when the request to create conference failed.
		/// </summary>
		/// <param name="sender">The object calling this event.</param>
		/// <param name="e">Some more info about the event.</param>
		public void OnCreateConfFail(object sender, EventArgs e)
		{
			// After a failure the page goes back to the Title step.
			InviteStep = InviteSteps.Title;
			MessageBox.Show(VelsanixUtil.GetResString("VelsanixConfInvitePage_sCreateFail", culture),
							VelsanixUtil.GetResString("General_sError", culture));
		}
	}
}
