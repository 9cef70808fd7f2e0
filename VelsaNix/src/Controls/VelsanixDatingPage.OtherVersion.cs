/*
 * Shows a tab page listing people returned by a dating search, with a busy panel while the search
 * is pending. Only one page exists at a time, reached through Instance, and ClosePage clears it so
 * the next access builds a fresh one. DatingListRequest switches to the busy panel and sends the
 * search. OnDatingListComing stores the returned BuddyList, fills the list box and shows it. The
 * join, leave and status handlers then edit that stored list, and they do nothing until it has
 * arrived.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Text;
using GDIPlusLib;
using System.Resources;
using GDIPlusLib.ControlPlus;
using System.Globalization;
using VelsaNix.Services;
using VelsaNix.Utilities;
using VelsaNix.Data;
using VelsaNix.Properties;

namespace VelsaNix.Controls
{
    public class VelsanixDatingPage : TabPage, IVelsanixPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mnuMain;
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

        /// <summary>
        /// The single page, created lazily by Instance and reset to null by ClosePage.
        /// </summary>
        private static VelsanixDatingPage m_Instance;
        /// <summary>
        /// Set to true when Instance creates the page and back to false in ClosePage, so it tells
        /// whether the page currently exists.
        /// </summary>
        private static bool m_bJoined;
        /// <summary>
        /// Kept in step by SwitchState: true only while the list panel, not the busy panel, is
        /// visible.
        /// </summary>
        private static bool m_bHasFriendList;
        private CultureInfo culture;
        /// <summary>
        /// Stays null until OnDatingListComing stores the search result. Group collapse state and
        /// live join, leave and status updates are written here before the list box is repopulated
        /// from it.
        /// </summary>
        private BuddyList m_lsBuddies;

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

        /// <summary>
        /// Protected so that pages come from Instance. InitializeComponent must run before
        /// UpdateLocale and the settings below, because they use the controls it creates. The page
        /// starts in the busy state and stays there until a list arrives.
        /// </summary>
        protected VelsanixDatingPage():base()
        {
           
            InitializeComponent();
            UpdateLocale();
            lstDating.UseContextMenu = false;
            lstDating.BonusService = false;
            anmWaitting.Image = Resources.busy;
            lstDating.BackgroundImage = VelsanixAds.BackgroundImage;
            lstDating.OnBuddyEvent +=new BuddyEventHandle(lstDating_OnBuddyEvent);
            lstDating.OnGroupStatusChanged += new GroupStatusChanged(lstDating_OnGroupStatusChanged);
            SwitchState(true);
        }

        public static VelsanixDatingPage Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    // m_bJoined is set only when a new page is built, not on every access.
                    m_Instance = new VelsanixDatingPage();
                    m_bJoined = true;
                }
                return m_Instance;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (anmWaitting != null)
            {
                // Centres a square busy animation of 16 scaled units and keeps its current Top. At
                // a width of 240 with w = 16, the left edge is 120 - 8 = 112.
                int w = VelsanixUtil.GetScaledDistance(16, true);
                anmWaitting.Bounds = new Rectangle((this.Width / 2) - (w / 2), anmWaitting.Top, w, w);
            }
        }

        public void UpdateLocale()
        {
            // Menu and label texts come from this page's own resources in the current culture. The
            // tab title comes from VelsanixUtil instead.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(VelsanixDatingPage));
            culture = VelsanixUtil.CurrentCulture;
            lstDating.Culture = culture;
            this.Text = VelsanixUtil.GetResString("VelsanixDatingPage_sText", culture);
            mnuClose.Text = rm.GetString("mnuClose.Text", culture);
            mnuMenuAddContact.Text = rm.GetString("mnuMenuAddContact.Text", culture);
            mnuMenuMoreContacts.Text = rm.GetString("mnuMenuMoreContacts.Text", culture);
            lblWaitting.Text = rm.GetString("lblWaitting.Text", culture);
            lstDating.ViewStyle = VelsanixUtil.BuddyListStyle;
        }

        #region IVelsanixPage Members

        public System.Windows.Forms.MainMenu Menu
        {
            get { return mnuMain; }
        }

        public CultureInfo Culture
        {
            get { return culture; }
        }

        public void SetFocus()
        {
            this.pnlDating.Focus();
        }

        public void ClosePage()
        {
            // The tab is removed only when the parent is a TabControl. The static fields are reset
            // in either case before the page disposes itself.
            if (this.Parent != null && this.Parent is TabControl)
            {
                TabControl tc = (TabControl)this.Parent;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }
            m_bJoined = false;
            m_Instance = null;
            base.Dispose();
        }

        #endregion

        private void SwitchState(bool toWaitting)
        {
            // The busy and list panels are always set to opposite visibility. The animation runs
            // only while the busy panel is shown.
            m_bHasFriendList = !toWaitting;
            if (toWaitting)
            {
                anmWaitting.StartAnimation();
            }
            else
            {
                anmWaitting.StopAnimation();
            }
            pnlDating.Visible = !toWaitting;
            pnlWaitting.Visible = toWaitting;
        }

        /// <summary>
        /// Fills the add-friend dialog with the nick and the group names of the buddy page, then
        /// blocks in ShowDialog until the user closes it.
        /// </summary>
        private static void AddContact(string sNick)
        {
            frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();
            f.IsResponse = false;
            f.IsMoving = false;
            f.BonusService = false;
            f.SetContactName(sNick);
            f.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
            f.ShowDialog();
        }

        private void mnuClose_Click(object sender, EventArgs e)
        {   
            ClosePage();
        }

        private void mnuCaro_Click(object sender, EventArgs e)
        {
            // Acts only when a row is selected and that row is a Buddy. Group headers and an empty
            // selection (-1) fall through with no message.
            int index = lstDating.SelectedIndex;
            if (index >= 0 && index < lstDating.Items.Count)
            {
                SmartListItem item = lstDating.Items[index];
                if (item is Buddy)
                {
                    // The invitation goes out under the selected buddy's nick, and a resource
                    // message then confirms it was sent.
                    VelsanixOutService.GameCaroRequestInfo(((Buddy)item).Nick);
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation"));
                }
            }
        }

        private void mnuMenuAddContact_Click(object sender, EventArgs e)
        {
            // Uses the same selection check as the menu handler above, so only a selected Buddy
            // row opens the add-friend dialog.
            int index = lstDating.SelectedIndex;
            if (index >= 0 && index < lstDating.Items.Count)
            {
                SmartListItem item = lstDating.Items[index];
                if (item is Buddy)
                {
                    AddContact(((Buddy)item).Nick);
                }
            }
        }

        private void mnuMenuMoreContacts_Click(object sender, EventArgs e)
        {
            DatingListRequest();
        }

        private void lstDating_OnBuddyEvent(object sender, BuddyEventArgs e)
        {
            switch (e.EventType)
            {
                case BuddyEventType.Click:
                    // The sender is the BuddyPlus item that raised the event, so its NickName
                    // identifies the person.
                    BuddyChat(((BuddyPlus)sender).NickName);
                    break;
                case BuddyEventType.BooKmark:
                    AddContact(((BuddyPlus)sender).NickName);
                    break;
            }
        }

        private void BuddyChat(string bdNick)
        {
            // Expects Parent to be a TabManager, since the cast throws for any other parent.
            TabManager tc = (TabManager)this.Parent;
            VelsanixChatPage p = VelsanixChatPage.GetPage(bdNick);
            // The chat is marked as new when the nick is not found on the buddy page.
            p.NewBuddy = !VelsanixBuddyPage.GetInstance().FindBuddy(bdNick);
            int index = tc.TabPages.IndexOf(p);
            if (index < 0)
            {
                VelsanixUtil.AddTabPage(tc, p);
                // After AddTabPage the new page is taken to be the last tab, and that tab is then
                // selected.
                index = tc.TabPages.Count - 1;
            }
            tc.SelectedIndex = index;
        }

        private void lstDating_OnGroupStatusChanged(object sender, bool isCollapsed)
        {
            string groupName = ((GroupPlus)sender).GroupName;
            // Saving the collapsed or expanded flag into the stored list keeps it when
            // PopulateBuddyList rebuilds the view from that list.
            foreach (Group g in m_lsBuddies.Groups)
            {
                if (g.Name == groupName)
                {
                    g.Status = isCollapsed ? GroupStatus.Collapsed : GroupStatus.Expanded;
                    break;
                }
            }
            lstDating.PopulateBuddyList(m_lsBuddies, true);
        }

        private void pnlWaitting_Resize(object sender, EventArgs e)
        {
            // Keeps the animation horizontally centred in the busy panel whenever that panel is
            // resized.
            anmWaitting.Location = new Point(
                pnlWaitting.Width / 2 - anmWaitting.Width / 2,
                anmWaitting.Top);
        }
        
        #region Dating Services Connectors
        public void DatingListRequest()
        {
            // The busy panel stays up until OnDatingListComing switches it back.
            SwitchState(true);
            // The search text is itself a localized resource string in the page's culture.
            VelsanixOutService.SearchWhere(VelsanixUtil.GetResString("VelsanixDatingPage_sDatingRequest", culture));
        }

        public void OnDatingListComing(object buddies, EventArgs e)
        {
            // The event payload is passed as object and must be a BuddyList.
            m_lsBuddies = (BuddyList)buddies;
            lstDating.PopulateBuddyList(m_lsBuddies, true);
            SwitchState(false);
        }

        public void OnDatingJoin(object buddy, EventArgs e)
        {
            if (m_lsBuddies != null)
            {
                Buddy b = (Buddy)buddy;
                // Each person who joins is added to the first group of the stored list.
                m_lsBuddies.Groups[0].AddBuddy(b);
                lstDating.PopulateBuddyList(m_lsBuddies, true);
                if (VelsanixChatPage.IsChattedWith(b.Nick))
                {
                    VelsanixChatPage.GetPage(b.Nick).NotifyStatus(true);
                }
            }
        }

        public void OnDatingLeft(object buddyNick, EventArgs e)
        {
            if (m_lsBuddies != null)
            {
                string nick = (string)buddyNick;
                // Removal is by nick, and the view is then rebuilt from the stored list.
                m_lsBuddies.RemoveBuddy(nick);
                lstDating.PopulateBuddyList(m_lsBuddies, true);
                if (VelsanixChatPage.IsChattedWith(nick))
                {
                    VelsanixChatPage.GetPage(nick).NotifyStatus(false);
                }
            }
        }

        public void OnDatingStatusString(object buddy, EventArgs e)
        {
            if (m_lsBuddies != null)
            {
                Buddy b = (Buddy)buddy;
                m_lsBuddies.ChangeBuddyStatusString(b.Nick, b.StatusString);
                // A status string change only redraws the list box and refreshes the selected
                // item, instead of rebuilding the whole list.
                lstDating.Invalidate();
                lstDating.UpdateSelectedItem();
            }
        }
        #endregion
    }
}
