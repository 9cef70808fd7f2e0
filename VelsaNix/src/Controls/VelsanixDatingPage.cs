/*
 * Shows the dating list as a tab page, and only one page exists at a time. Instance creates the
 * page, ClosePage removes and disposes it, and both keep the static join flag in step. The page
 * starts on a waiting panel. DatingListRequest shows that panel again and sends a search.
 * OnDatingListComing stores the returned BuddyList, fills lstDating and shows the list. The other
 * public On* handlers keep that stored list up to date as buddies join, leave or change their
 * status text. Menu items and list events act on the selected Buddy: they open a chat tab, open
 * the add-contact dialog or send a game request.
 */
#define TRACE

using System;
using System.Globalization;
using System.Resources;
using GDIPlusLib.ControlPlus;
using System.Drawing;
using System.Windows.Forms;

using VelsaNix.Utilities;
using VelsaNix.Data;
using VelsaNix.Services;
using VelsaNix.Properties;
using GDIPlusLib.GetNameSpace;
using GDIPlusLib.OpenNetCF;

namespace VelsaNix.Controls
{
	/// <summary>
	/// Summary description for VelsanixDatingPage.
	/// </summary>
	public class VelsanixDatingPage : TabPage, IVelsanixPage
	{
		/// <summary>
		/// Single shared page. ClosePage sets it back to null, so the next Instance call builds a
		/// new page.
		/// </summary>
		private static VelsanixDatingPage m_Instance = null;
		/// <summary>
		/// Set to true only when Instance creates the page and to false in ClosePage, so Joined
		/// shows whether a page is open.
		/// </summary>
		private static bool		m_bJoined = false;
        private CultureInfo culture;
		/// <summary>
		/// Stays null until OnDatingListComing runs. Until then the join, leave and status handlers
		/// do nothing.
		/// </summary>
		private BuddyList       m_lsBuddies;
        /// <summary>
        /// Avatar data passed to every chat page opened from this list. It stays null until
        /// onChangeAvatarOf runs.
        /// </summary>
        private int[] Host_Avarta;
        /// <summary>
        /// Always the opposite of the last SwitchState argument, so it is true only while the list
        /// panel is showing.
        /// </summary>
        private static bool m_bHasFriendList = false;

        public static bool Joined
        {
            get
            {
                return m_bJoined;
            }
        }

        public static bool HasFriendList
        {
            get
            {
                return m_bHasFriendList;
            }
        }

		#region INITIALIZE GUI

		#region Component Designer generated code

        private System.Windows.Forms.MenuItem mnuClose;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuMenuAddContact;
        private System.Windows.Forms.MenuItem mnuMenuMoreContacts;
        private System.Windows.Forms.Panel pnlDating;
        private System.Windows.Forms.Panel pnlWaitting;
        private GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
        private System.Windows.Forms.Label lblWaitting;
        private ListBoxPlus lstDating;
        private System.Windows.Forms.MenuItem mnCaro;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mnuMain = null;

		/// <summary>
		/// InitializeComponent must run first, because UpdateLocale and the lines below use the
		/// controls it creates. The constructor ends in the waiting state and sends no request
		/// itself; the list appears only after OnDatingListComing.
		/// </summary>
		protected VelsanixDatingPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.UpdateLocale();

            this.lstDating.UseContextMenu = false;
            this.lstDating.BonusService = false;

            anmWaitting.Image = Resources.busy;
            lstDating.BackgroundImage = VelsanixAds.BackgroundImage;
            lstDating.OnBuddyEvent += new BuddyEventHandle(lstDating_OnBuddyEvent);
            lstDating.OnGroupStatusChanged += new GroupStatusChanged(lstDating_OnGroupStatusChanged);

            SwitchState(true);
		}

		/// <summary>
		/// Get an instance of singleton class VelsanixDatingPage
		/// </summary>
		public static VelsanixDatingPage Instance
		{
			get
			{
				// Creating the page here is the only place that sets m_bJoined to true.
				if (m_Instance == null)
				{
					m_Instance = new VelsanixDatingPage();
					m_bJoined = true;
				}
				return m_Instance;
			}
		}

		/// <summary>
		/// Keeps the busy animation square and centred across the page width. For example, if the
		/// scaled size is 16 on a page 240 pixels wide, the left edge is 240/2 - 16/2 = 112.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (this.anmWaitting != null)
			{
                int size = VelsanixUtil.GetScaledDistance(16, true);
                this.anmWaitting.Bounds = new Rectangle(this.Width / 2 - size / 2, this.anmWaitting.Top, size, size);
			}
		}

		#endregion

		#region IVelsanixPage Members

		/// <summary>
		/// Takes the page title from VelsanixUtil and the menu and label texts from this class's
		/// resources. mnuMenu and mnCaro are not set here, so they keep the texts applied in
		/// InitializeComponent.
		/// </summary>
		public void UpdateLocale()
		{
			ResourceManager res = new ResourceManager(typeof(VelsanixDatingPage));
			this.culture = VelsanixUtil.CurrentCulture;

            lstDating.Culture = this.culture;
            this.Text = VelsanixUtil.GetResString("VelsanixDatingPage_sText", culture);
            this.mnuClose.Text = res.GetString("mnuClose.Text", culture);
			this.mnuMenuAddContact.Text = res.GetString("mnuMenuAddContact.Text", culture);
			this.mnuMenuMoreContacts.Text = res.GetString("mnuMenuMoreContacts.Text", culture);
			this.lblWaitting.Text = res.GetString("lblWaitting.Text", culture);

            lstDating.ViewStyle = VelsanixUtil.BuddyListStyle;
		}

		public MainMenu Menu
		{
			get
			{
				return this.mnuMain;
			}
		}

		public CultureInfo Culture
		{
			get
			{
				return this.culture;
			}
		}

		public void SetFocus()
		{
			this.pnlDating.Focus();
		}

		/// <summary>
		/// Removes the page from its parent TabControl, if that is its parent. It then clears both
		/// static fields so Instance will build a fresh page, and disposes this one.
		/// </summary>
		public void ClosePage()
		{
            if (this.Parent != null)
            {
                if (this.Parent is TabControl)
                {
                    TabControl tc = (TabControl)this.Parent;
                    tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
                } 
            }

			m_bJoined = false;
			m_Instance = null;
			base.Dispose();
		}

		#endregion

        /// <summary>
        /// Shows exactly one of the two panels, and runs the busy animation only while the waiting
        /// panel is visible.
        /// </summary>
        private void SwitchState(bool toWaitting)
        {
			m_bHasFriendList = !toWaitting;
            
            if (toWaitting)
                this.anmWaitting.StartAnimation();
            else
                this.anmWaitting.StopAnimation();

            pnlDating.Visible = !toWaitting;
            pnlWaitting.Visible = toWaitting;
        }

		/// <summary>
		/// Reuses the shared add-friend dialog. It fills in the nick and the group names from the
		/// buddy page, then shows the dialog modally.
		/// </summary>
		private static void AddContact(string sNick)
		{
			frmVelsanixAddFriend dlg = frmVelsanixAddFriend.GetInstance();
			dlg.IsResponse = false;
			dlg.IsMoving = false;
			dlg.BonusService = false;
			dlg.SetContactName(sNick);
			dlg.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
			dlg.ShowDialog();
		}

		private void mnuClose_Click(object sender, EventArgs e)
		{
			this.ClosePage();
		}

        private void mnuCaro_Click(object sender, EventArgs e)
        {
            // Acts only when the selection is a valid index and a Buddy. Other rows, such as group
            // headers, are ignored.
            int index = lstDating.SelectedIndex;
            if (index >= 0 && index < lstDating.Items.Count)
            {
                if (lstDating.Items[index] is Buddy)
                {
                    VelsanixOutService.GameCaroRequestInfo(((Buddy)lstDating.Items[index]).Nick);
                }
            } 
        }

        private void mnuMenuAddContact_Click(object sender, EventArgs e)
        {
            int index = lstDating.SelectedIndex;
            if (index >= 0 && index < lstDating.Items.Count)
            {
                if (lstDating.Items[index] is Buddy)
                {
                    AddContact(((Buddy)lstDating.Items[index]).Nick);
                } 
            }
        }

		private void mnuMenuMoreContacts_Click(object sender, EventArgs e)
		{
			DatingListRequest();
		}

		/// <summary>
		/// The sender is the BuddyPlus row that raised the event, and its NickName picks the buddy.
		/// Event types other than these two are ignored.
		/// </summary>
		private void lstDating_OnBuddyEvent(object sender, BuddyEventArgs e)
		{
			switch (e.EventType)
			{
				case BuddyEventType.EVENT_TYPE_DOUBLE_CLICK:
					BuddyChat(((GDIPlusLib.ControlPlus.BuddyPlus)sender).NickName, this.Host_Avarta);
					break;
				case BuddyEventType.EVENT_TYPE_ADD_BUDDY:
					AddContact(((GDIPlusLib.ControlPlus.BuddyPlus)sender).NickName);
					break;
			}
		}

		/// <summary>
		/// Assumes the page sits in a TabManager. It gets or creates the chat page for the buddy
		/// and marks it as new when the nick is not on the buddy page. If the chat page is not yet
		/// a tab, it is added and is taken to be the last tab before being selected.
		/// </summary>
		private void BuddyChat(string bdNick, int[] HostAvarta)
		{
			TabManager tc = (TabManager)this.Parent;
            VelsanixChatPage newPage = VelsanixChatPage.GetPage(m_lsBuddies.getBuddy(bdNick), HostAvarta);
			newPage.NewBuddy = !VelsanixBuddyPage.GetInstance().FindBuddy(bdNick);
			int index = tc.TabPages.IndexOf(newPage);
			if (index < 0)
			{
				VelsanixUtil.AddTabPage(tc, newPage);
				index = tc.TabPages.Count - 1;
			}
			tc.SelectedIndex = index;

		}

        /// <summary>
        /// Finds the group by name and saves its collapse state in m_lsBuddies. It then rebuilds
        /// the list, so the change survives later repopulation.
        /// </summary>
        private void lstDating_OnGroupStatusChanged(object sender, bool isCollapsed)
		{
			string groupName = ((GroupPlus)sender).GroupName;
			foreach (Group group in m_lsBuddies.Groups)
			{
				if (group.Name == groupName)
				{
					group.Status = isCollapsed ? GroupStatus.STATUS_COLLAPSE : GroupStatus.STATUS_EXPAND;
					break;
				}
			}

			this.lstDating.PopulateBuddyList(m_lsBuddies, true);
		}

        private void pnlWaitting_Resize(object sender, EventArgs e)
        {
            this.anmWaitting.Location = new Point(this.pnlWaitting.Width / 2 - this.anmWaitting.Width / 2, this.anmWaitting.Top);
        }

		#region Networking
		/// <summary>
		/// Shows the waiting panel first. The list stays hidden until OnDatingListComing delivers
		/// the result.
		/// </summary>
		public void DatingListRequest()
		{
			this.SwitchState(true);
			VelsanixOutService.SearchWhere(VelsanixUtil.GetResString("VelsanixDatingPage_sDatingRequest", culture));
		}

		/// <summary>
		/// Expects a BuddyList. It replaces any earlier list, redraws, then shows the list panel.
		/// </summary>
		public void OnDatingListComing(object buddies, EventArgs e)
		{
			m_lsBuddies = (BuddyList)buddies;
			this.lstDating.PopulateBuddyList(m_lsBuddies, true);
            this.SwitchState(false);
		}

		/// <summary>
		/// Adds the buddy to the first group. If a chat with that nick exists, the chat page is
		/// told the buddy is online.
		/// </summary>
		public void OnDatingJoin(object buddy, EventArgs e)
		{
			if (m_lsBuddies != null)
			{
				Buddy bdd = (Buddy)buddy;
				m_lsBuddies.Groups[0].AddBuddy(bdd);
				this.lstDating.PopulateBuddyList(m_lsBuddies, true);

                if (VelsanixChatPage.IsChattedWith(bdd.Nick))
					VelsanixChatPage.GetPage(bdd.Nick).NotifyStatus(true);
			}
		}

		/// <summary>
		/// Removes the buddy by nick. An open chat with that buddy is told the buddy has gone
		/// offline.
		/// </summary>
		public void OnDatingLeft(object buddyNick, EventArgs e)
		{
			if (m_lsBuddies != null)
			{
				string nick = (string)buddyNick;
				m_lsBuddies.RemoveBuddy(nick);
				this.lstDating.PopulateBuddyList(m_lsBuddies, true);

                if (VelsanixChatPage.IsChattedWith(nick))
					VelsanixChatPage.GetPage(nick).NotifyStatus(false);
			}
		}

		/// <summary>
		/// Only the status text changes, so the list is redrawn in place rather than rebuilt.
		/// </summary>
		public void OnDatingStatusString(object buddy, EventArgs e)
		{
			if (m_lsBuddies != null)
			{
				Buddy bdd = (Buddy)buddy;
				m_lsBuddies.ChangeBuddyStatusString(bdd.Nick, bdd.StatusString);

				this.lstDating.Invalidate();
				this.lstDating.UpdateSelectedItem();
			}
		}

        /// <summary>
        /// The sender is expected to be an int array. It is stored for the chat pages opened later.
        /// </summary>
        public void onChangeAvatarOf(object sender, EventArgs e)
        {
            Host_Avarta = (int[])sender;
        }

        #endregion

        #region Code automatically generated by CF Designer, DO NOT MODIFY
        /// <summary>
        /// Disposes designer components, then lets the base class dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixDatingPage));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuMenuAddContact = new System.Windows.Forms.MenuItem();
            this.mnuMenuMoreContacts = new System.Windows.Forms.MenuItem();
            this.pnlDating = new System.Windows.Forms.Panel();
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.mnCaro = new System.Windows.Forms.MenuItem();
            this.lstDating = new ListBoxPlus(false);
            this.pnlDating.SuspendLayout();
            this.pnlWaitting.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuClose);
            this.mnuMain.MenuItems.Add(this.mnuMenu);
            // 
            // mnuClose
            // 
            resources.ApplyResources(this.mnuClose, "mnuClose");
            this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMenuAddContact);
            this.mnuMenu.MenuItems.Add(this.mnuMenuMoreContacts);
            this.mnuMenu.MenuItems.Add(this.mnCaro);
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            // 
            // mnuMenuAddContact
            // 
            resources.ApplyResources(this.mnuMenuAddContact, "mnuMenuAddContact");
            this.mnuMenuAddContact.Click += new System.EventHandler(this.mnuMenuAddContact_Click);
            // 
            // mnuMenuMoreContacts
            // 
            resources.ApplyResources(this.mnuMenuMoreContacts, "mnuMenuMoreContacts");
            this.mnuMenuMoreContacts.Click += new System.EventHandler(this.mnuMenuMoreContacts_Click);
            // 
            // pnlDating
            // 
            resources.ApplyResources(this.pnlDating, "pnlDating");
            this.pnlDating.Controls.Add(this.lstDating);
            this.pnlDating.Name = "pnlDating";
            // 
            // lstDating
            // 
            this.lstDating.BackgroundImage = null;
            resources.ApplyResources(this.lstDating, "lstDating");
            this.lstDating.Name = "lstDating";
            // 
            // pnlWaitting
            // 
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.Controls.Add(this.anmWaitting);
            this.pnlWaitting.Controls.Add(this.lblWaitting);
            this.pnlWaitting.Name = "pnlWaitting";
            this.pnlWaitting.Resize += new System.EventHandler(this.pnlWaitting_Resize);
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
            // mnCaro
            // 
            resources.ApplyResources(this.mnCaro, "mnCaro");
            this.mnCaro.Click += new System.EventHandler(this.mnuCaro_Click);
            // 
            // VelsanixDatingPage
            // 
            this.Controls.Add(this.pnlWaitting);
            this.Controls.Add(this.pnlDating);
            this.Name = "VelsanixDatingPage";
            resources.ApplyResources(this, "$this");
            this.pnlDating.ResumeLayout(false);
            this.pnlWaitting.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }

    #endregion
}
