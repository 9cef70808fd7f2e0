/*
 * Shows the signed-in user's contact list, own status and status text as a tab page, and turns
 * menu picks, list events and server callbacks into server requests and screen updates.
 * GetInstance keeps one page, which starts on a waiting panel with its menus disabled.
 * OnFullListComing, OnFullListComing2 or OnOnlineListComing fills m_lsBuddies and switches to the
 * buddy panel. Most user commands call VelsanixOutService first, then change m_lsBuddies and
 * rebuild lstBuddies with PopulateBuddyList, passing the Show Offline check state. Logging out
 * closes every IVelsanixPage tab, this one included, and puts the login page back.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.Notification;
using VelsaNix.Data;
using System.Resources;
using VelsaNix.Networking;
using VelsaNix.Utilities;
using VelsaNix.Services;
using VelsaNix.Properties;
using Microsoft.WindowsCE.Forms;
using GDIPlusLib.OpenNetCF;

namespace VelsaNix.Controls {
    /// <summary>
    /// Implements IVelsanixPage, so the logout loop finds and closes it along with the other pages;
    /// m_Instance holds the one live instance.
    /// </summary>
    public class VelsanixBuddyPage : System.Windows.Forms.TabPage, IVelsanixPage {

        // Controls
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Top-level menu returned by the Menu property; its two items, Contacts and Menu, are
        /// enabled only while the buddy panel is showing.
        /// </summary>
        private System.Windows.Forms.MainMenu mnuMain = null;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuMenuSearch;
        private System.Windows.Forms.MenuItem mnuMenuDating;
        /// <summary>
        /// Gets no click handler in InitializeComponent; OnVServiceList adds child items, and each
        /// child routes its click to mnuMenuVServices_Click.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuMenuVServices;
        private System.Windows.Forms.MenuItem mnuMenuBreak1;
        private System.Windows.Forms.MenuItem mnuMenuEditProfile;
        private System.Windows.Forms.MenuItem mnuMenuConfig;
        private System.Windows.Forms.MenuItem mnuMenuBreak2;
        private System.Windows.Forms.MenuItem mnuMenuLogOut;
        private System.Windows.Forms.MenuItem mnuContacts;
        private System.Windows.Forms.MenuItem mnuContactsAddContact;
        private System.Windows.Forms.MenuItem mnuContactsBreak1;
        private System.Windows.Forms.MenuItem mnuContactsChatWith;
        private System.Windows.Forms.MenuItem mnuContactsSendBroadcast;
        private System.Windows.Forms.MenuItem mnuContactsConference;
        private System.Windows.Forms.MenuItem mnuContactsBreak2;
        /// <summary>
        /// Its Checked state is the show-offline flag passed to every PopulateBuddyList call in
        /// this class; it starts checked.
        /// </summary>
        private System.Windows.Forms.MenuItem mnuContactsShowOffline;
        private System.Windows.Forms.MenuItem mnuContactsIgnoreList;
        private System.Windows.Forms.PictureBox picAvatar;
        /// <summary>
        /// Its Text holds the full name (see FullName), and its Status is what UpdateStatusString
        /// reads to decide whether an edited status text is sent.
        /// </summary>
        private GDIPlusLib.ControlPlus.BuddyStatusPlus lblBuddyStatus;
        /// <summary>
        /// The user's own status text, limited to 100 characters; gaining and losing focus switches
        /// it in and out of edit mode.
        /// </summary>
        private GDIPlusLib.ControlPlus.TextBoxPlus txtStatus;
        private System.Windows.Forms.Panel pnlBuddies;
        private System.Windows.Forms.ContextMenu mnuStatus;
        private System.Windows.Forms.MenuItem mnuStatusAvail;
        private System.Windows.Forms.MenuItem mnuStatusInvis;
        private System.Windows.Forms.MenuItem mnuStatusBreak;
        private System.Windows.Forms.MenuItem mnuStatusLogOut;
        /// <summary>
        /// Draws m_lsBuddies; after structural changes to the data list it is rebuilt with
        /// PopulateBuddyList, after text-only changes it is just invalidated.
        /// </summary>
        private ListBoxPlus lstBuddies;
        /// <summary>
        /// Shown in place of pnlBuddies from construction until a buddy list arrives.
        /// </summary>
        private System.Windows.Forms.Panel pnlWaitting;
        private System.Windows.Forms.Label lblWaitting;
        private GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
        /// <summary>
        /// Visible only while txtStatus is being edited; clicking it commits the edit.
        /// </summary>
        private GDIPlusLib.ControlPlus.ButtonPlus btnStatusOK;

        /// <summary>
        /// Set by UpdateLocale and used for every resource string this page looks up.
        /// </summary>
        private CultureInfo culture;
        /// <summary>
        /// Single instance returned by GetInstance; ClosePage sets it back to null.
        /// </summary>
        private static VelsanixBuddyPage m_Instance;
        private readonly GDIPlusLib.Notification.NotificationWithSoftKeys ntfAddMe = new GDIPlusLib.Notification.NotificationWithSoftKeys();
        /// <summary>
        /// Null until one of the list callbacks assigns it; OnUpdateBuddyStatus and
        /// OnUpdateBuddyStatusString check for null, while the other users read it directly.
        /// </summary>
        private VelsaNix.Data.BuddyList m_lsBuddies;
        /// <summary>
        /// Backing field for Invisible; the on-screen state is kept in step by SetStatus.
        /// </summary>
        private bool m_bInvisible;
        /// <summary>
        /// On-screen keyboard, enabled while the status text is edited and disabled again in
        /// UpdateStatusString; ClosePage disposes it.
        /// </summary>
        private readonly Microsoft.WindowsCE.Forms.InputPanel inpPnl;
        /// <summary>
        /// Status text as it was when editing began or as last sent; UpdateStatusString compares
        /// against it so an unchanged text is not sent again.
        /// </summary>
        private string sStatus;

        /// <summary>
        /// Disposes the designer container when disposing, then lets the base TabPage release its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixBuddyPage));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuContacts = new System.Windows.Forms.MenuItem();
            this.mnuContactsAddContact = new System.Windows.Forms.MenuItem();
            this.mnuContactsBreak1 = new System.Windows.Forms.MenuItem();
            this.mnuContactsChatWith = new System.Windows.Forms.MenuItem();
            this.mnuContactsSendBroadcast = new System.Windows.Forms.MenuItem();
            this.mnuContactsConference = new System.Windows.Forms.MenuItem();
            this.mnuContactsBreak2 = new System.Windows.Forms.MenuItem();
            this.mnuContactsShowOffline = new System.Windows.Forms.MenuItem();
            this.mnuContactsIgnoreList = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuMenuSearch = new System.Windows.Forms.MenuItem();
            this.mnuMenuDating = new System.Windows.Forms.MenuItem();
            this.mnuMenuVServices = new System.Windows.Forms.MenuItem();
            this.mnuMenuBreak1 = new System.Windows.Forms.MenuItem();
            this.mnuMenuEditProfile = new System.Windows.Forms.MenuItem();
            this.mnuMenuConfig = new System.Windows.Forms.MenuItem();
            this.mnuMenuBreak2 = new System.Windows.Forms.MenuItem();
            this.mnuMenuLogOut = new System.Windows.Forms.MenuItem();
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
            this.lstBuddies = new VelsaNix.Controls.ListBoxPlus(false);
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.pnlBuddies.SuspendLayout();
            this.pnlWaitting.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuContacts);
            this.mnuMain.MenuItems.Add(this.mnuMenu);
            // 
            // mnuContacts
            // 
            this.mnuContacts.MenuItems.Add(this.mnuContactsAddContact);
            this.mnuContacts.MenuItems.Add(this.mnuContactsBreak1);
            this.mnuContacts.MenuItems.Add(this.mnuContactsChatWith);
            this.mnuContacts.MenuItems.Add(this.mnuContactsSendBroadcast);
            this.mnuContacts.MenuItems.Add(this.mnuContactsConference);
            this.mnuContacts.MenuItems.Add(this.mnuContactsBreak2);
            this.mnuContacts.MenuItems.Add(this.mnuContactsShowOffline);
            this.mnuContacts.MenuItems.Add(this.mnuContactsIgnoreList);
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
            // mnuContactsSendBroadcast
            // 
            resources.ApplyResources(this.mnuContactsSendBroadcast, "mnuContactsSendBroadcast");
            this.mnuContactsSendBroadcast.Click += new System.EventHandler(this.mnuContactsSendBroadcast_Click);
            // 
            // mnuContactsConference
            // 
            resources.ApplyResources(this.mnuContactsConference, "mnuContactsConference");
            this.mnuContactsConference.Click += new System.EventHandler(this.mnuContactsConference_Click);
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
            // mnuContactsIgnoreList
            // 
            resources.ApplyResources(this.mnuContactsIgnoreList, "mnuContactsIgnoreList");
            this.mnuContactsIgnoreList.Click += new System.EventHandler(this.mnuContactsIgnoreList_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMenuSearch);
            this.mnuMenu.MenuItems.Add(this.mnuMenuDating);
            this.mnuMenu.MenuItems.Add(this.mnuMenuVServices);
            this.mnuMenu.MenuItems.Add(this.mnuMenuBreak1);
            this.mnuMenu.MenuItems.Add(this.mnuMenuEditProfile);
            this.mnuMenu.MenuItems.Add(this.mnuMenuConfig);
            this.mnuMenu.MenuItems.Add(this.mnuMenuBreak2);
            this.mnuMenu.MenuItems.Add(this.mnuMenuLogOut);
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            // 
            // mnuMenuSearch
            // 
            resources.ApplyResources(this.mnuMenuSearch, "mnuMenuSearch");
            this.mnuMenuSearch.Click += new System.EventHandler(this.mnuMenuSearch_Click);
            // 
            // mnuMenuDating
            // 
            resources.ApplyResources(this.mnuMenuDating, "mnuMenuDating");
            this.mnuMenuDating.Click += new System.EventHandler(this.mnuMenuDating_Click);
            // 
            // mnuMenuVServices
            // 
            resources.ApplyResources(this.mnuMenuVServices, "mnuMenuVServices");
            // 
            // mnuMenuBreak1
            // 
            resources.ApplyResources(this.mnuMenuBreak1, "mnuMenuBreak1");
            // 
            // mnuMenuEditProfile
            // 
            resources.ApplyResources(this.mnuMenuEditProfile, "mnuMenuEditProfile");
            this.mnuMenuEditProfile.Click += new System.EventHandler(this.mnuMenuEditProfile_Click);
            // 
            // mnuMenuConfig
            // 
            resources.ApplyResources(this.mnuMenuConfig, "mnuMenuConfig");
            this.mnuMenuConfig.Click += new System.EventHandler(this.mnuMenuConfig_Click);
            // 
            // mnuMenuBreak2
            // 
            resources.ApplyResources(this.mnuMenuBreak2, "mnuMenuBreak2");
            // 
            // mnuMenuLogOut
            // 
            resources.ApplyResources(this.mnuMenuLogOut, "mnuMenuLogOut");
            this.mnuMenuLogOut.Click += new System.EventHandler(this.mnuMenuLogOut_Click);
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
            this.lstBuddies.Name = "lstBuddies";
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
            // VelsanixBuddyPage
            // 
            this.Controls.Add(this.pnlBuddies);
            this.Controls.Add(this.pnlWaitting);
            this.Name = "VelsanixBuddyPage";
            resources.ApplyResources(this, "$this");
            this.pnlBuddies.ResumeLayout(false);
            this.pnlWaitting.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region Properties

        /// <summary>
        /// Setting this changes only the local display; the status menu handlers call
        /// VelsanixOutService.SetStatus before setting it.
        /// </summary>
        public bool Invisible {
            get {
                return m_bInvisible;
            }
            set {
                m_bInvisible = value;
                // The label status is also set inside SetStatus, so both paths leave it the same.
                this.lblBuddyStatus.Status = value ? BuddyStatusPlus.BuddyStatus.BUDDY_INVIS : BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE;
                SetStatus(value);
            }
        }

        /// <summary>
        /// No separate field: the name lives only in the label's text.
        /// </summary>
        public string FullName {
            get {
                return lblBuddyStatus.Text;
            }
            set {
                lblBuddyStatus.Text = value;
            }
        }

        /// <summary>
        /// Backing field for BuddyListStyle.
        /// </summary>
        private BuddyViewStyle m_BuddyListStyle;
        public BuddyViewStyle BuddyListStyle {
            get {
                return m_BuddyListStyle;
            }
            set {
                // The chained assignment stores the style in the field and pushes it to the list
                // control in one step.
                lstBuddies.ViewStyle = m_BuddyListStyle = value;
            }
        }

        /// <summary>
        /// Read-only; the list callbacks replace the whole object rather than change it in place.
        /// </summary>
        public VelsaNix.Data.BuddyList BuddyList {
            get {
                return m_lsBuddies;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Protected so that instances come from GetInstance. InitializeComponent must run first,
        /// because UpdateLocale and the lines below write to the controls it creates.
        /// </summary>
        protected VelsanixBuddyPage() {
            InitializeComponent();

            // Fills menu texts and the list style from the current culture before the page is
            // first shown.
            UpdateLocale();

            // Assigned here because the field is readonly; ClosePage disposes this object.
            inpPnl = new InputPanel();

            lstBuddies.UseContextMenu = true;
            lstBuddies.BonusService = false;
            lstBuddies.OnBuddyEvent += new BuddyEventHandle(lstBuddies_OnBuddyEvent);
            lstBuddies.OnGroupStatusChanged += new GroupStatusChanged(lstBuddies_OnGroupStatusChanged);
            // The list draws over the shared background image supplied by VelsanixAds.
            lstBuddies.BackgroundImage = VelsanixAds.BackgroundImage;
            anmWaitting.Image = Resources.busy;
            picAvatar.Image = Resources.avatar32;
            picAvatar.SizeMode = PictureBoxSizeMode.Normal;
            // LightCyan replaces the designer's AppWorkspace color and marks the not-editing
            // state, the same color UpdateStatusString restores after an edit.
            txtStatus.BackColor = Color.LightCyan;

            // Starts on the waiting panel with the menus disabled until a list callback calls
            // Waitting2Buddies.
            Buddies2Waitting();
        }

        

        /// <summary>
        /// Creates the page on first use; after ClosePage clears m_Instance, the next call builds a
        /// fresh page.
        /// </summary>
        public static VelsanixBuddyPage GetInstance() {
            if(m_Instance == null)
                m_Instance = new VelsanixBuddyPage();
            return m_Instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Providing resize for custom controls, since default events don't even work.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e) {

            // The base call runs first so the page already has its new size when the children are
            // placed.
            base.OnResize(e);

            // The null checks skip controls that have not been created yet, so the method does
            // nothing for them.
            if(anmWaitting != null) {
                int sz = VelsanixUtil.GetScaledDistance(16);
                // Centers a square animation horizontally and keeps its Top; if the scaled size is
                // 16 on a 240-pixel-wide page, Left = 120 - 8 = 112.
                anmWaitting.Bounds = new Rectangle(this.Width / 2 - sz / 2, anmWaitting.Top, sz, sz); 
            }
            if(lblBuddyStatus != null) {
                // Lines the status label up with the left edge of txtStatus, leaving its vertical
                // position as it is.
                lblBuddyStatus.Location = new Point(txtStatus.Left, lblBuddyStatus.Top);
            }
        }

        /// <summary>
        /// Runs from the constructor and again after the configuration dialog, so every menu text
        /// follows the culture chosen there.
        /// </summary>
        public void UpdateLocale() {
            // Builds a new ResourceManager on each call, reading from the resources stored for
            // this class.
            ResourceManager resources = new ResourceManager(typeof(VelsanixBuddyPage));

            culture = VelsanixUtil.CurrentCulture;

            // The tab caption is a fixed string and is not localized.
            this.Text = "Velsanix";

            // Goes through the property so that both the field and the list control get the new
            // style.
            BuddyListStyle = VelsanixUtil.BuddyListStyle;
            // The list control gets the culture too, so its own texts match the menus.
            lstBuddies.Culture = culture;

            mnuContacts.Text = resources.GetString("mnuContacts.Text", culture);
            mnuContactsAddContact.Text = resources.GetString("mnuContactsAddContact.Text", culture);
            mnuContactsChatWith.Text = resources.GetString("mnuContactsChatWith.Text", culture);
            mnuContactsConference.Text = resources.GetString("mnuContactsConference.Text", culture);
            mnuContactsIgnoreList.Text = resources.GetString("mnuContactsIgnoreList.Text", culture);
            mnuContactsSendBroadcast.Text = resources.GetString("mnuContactsSendBroadcast.Text", culture);
            mnuContactsShowOffline.Text = resources.GetString("mnuContactsShowOffline.Text", culture);
            mnuMenu.Text = resources.GetString("mnuMenu.Text", culture);
            mnuMenuConfig.Text = resources.GetString("mnuMenuConfig.Text", culture);
            mnuMenuDating.Text = resources.GetString("mnuMenuDating.Text", culture);
            mnuMenuVServices.Text = resources.GetString("mnuMenuVServices.Text", culture);
            mnuMenuEditProfile.Text = resources.GetString("mnuMenuEditProfile.Text", culture);
            mnuMenuLogOut.Text = resources.GetString("mnuMenuLogOut.Text", culture);
            mnuMenuSearch.Text = resources.GetString("mnuMenuSearch.Text", culture);
            mnuStatusAvail.Text = resources.GetString("mnuStatusAvail.Text", culture);
            mnuStatusInvis.Text = resources.GetString("mnuStatusInvis.Text", culture);
            mnuStatusLogOut.Text = resources.GetString("mnuStatusLogOut.Text", culture);
            // The separator items are not re-localized here; only items that show text are.
            lblWaitting.Text = resources.GetString("lblWaitting.Text", culture);
        }

        /// <summary>
        /// Returns mnuMain to whoever shows this page's menu.
        /// </summary>
        public MainMenu Menu {
            get {
                return mnuMain;
            }
        }
        /// <summary>
        /// The culture set by the last UpdateLocale call.
        /// </summary>
        public CultureInfo Culture {
            get {
                return culture;
            }
        }

        /// <summary>
        /// Empty body: calling it has no effect on focus.
        /// </summary>
        public void SetFocus() { }

        /// <summary>
        /// Removes the page's own tab first, then disposes the input panel and the page, and
        /// finally clears the singleton so GetInstance builds a new one.
        /// </summary>
        public void ClosePage() {
            if(this.Parent is TabControl) {
                TabControl tc = (TabControl)this.Parent;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }

            ((IDisposable)inpPnl).Dispose();
            this.Dispose();
            // Cleared last, so a later GetInstance never returns the disposed page.
            m_Instance = null;
        }

        #region Control Event Handlers

        // User Menu Commands
        private void mnuContactsAddContact_Click(object sender, EventArgs e) {
            // The add-contact dialog is a shared instance, so every flag is set again here; other
            // callers leave it with different settings.
            frmVelsanixAddFriend frmAdd = frmVelsanixAddFriend.GetInstance();
            frmAdd.IsMoving = false;
            frmAdd.IsResponse = false;
            frmAdd.BonusService = false;
            // Group names come from the list control here, whereas other dialog callers use
            // GetGroupNames over m_lsBuddies.
            frmAdd.SetGroupList(lstBuddies.GetGroupNames());
            frmAdd.ShowDialog();
        }
        /// <summary>
        /// Built on first use, with its handler attached once, and reused for every later Chat With
        /// request.
        /// </summary>
        private GDIPlusLib.Notification.NotificationWithSoftKeys ntfChatWith;
        private void mnuContactsChatWith_Click(object sender, EventArgs e) {
            if(ntfChatWith == null) {
                ntfChatWith = new NotificationWithSoftKeys();
                ntfChatWith.ResponseSubmitted += new ResponseSubmittedEventHandler(this.ntfChatWith_ResponseSubmitted);
            }
            ntfChatWith.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
            // The text is a small HTML form with one input named nick, so the submitted response
            // comes back as "nick=" followed by the typed value.
            ntfChatWith.Text = "<form>" + VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithText", culture) + "<br/><input name=\"nick\" type=\"text\" /></form>";
            ntfChatWith.InitialDuration = 99999;
            ntfChatWith.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Accept, VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithLeftKey", culture));
            ntfChatWith.RightSoftKey = new NotificationSoftKey(SoftKeyType.Cancel, VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithRightKey", culture));
            // Only shows the prompt; the answer arrives later in ntfChatWith_ResponseSubmitted.
            ntfChatWith.Visible = true;
        }

        private void ntfChatWith_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e) {
            // For a response "nick=abc", IndexOf finds '=' at 3 and Substring(4) gives "abc".
            string resp = e.Response;

            // The response has the form "nick=value"; a trailing '=' means the field was left
            // empty, so nothing is opened. Everything after the first '=' is taken as the nick.
            if(!resp.EndsWith("=")) {
                resp = resp.Substring(resp.IndexOf("=") + 1);
                // A nick not in the list still gets a chat: a temporary Buddy is built from the
                // nick alone so a stranger can be messaged.
                if(m_lsBuddies.getBuddy(resp) == null) {
                    VelsaNix.Data.Buddy stranger = new VelsaNix.Data.Buddy(resp, "", 0, "", null, 0, 0);
                    // Host_Avarta is null here if onChangeAvatarOf has not fired yet.
                    BuddyChat(stranger, Host_Avarta);
                } else
                    BuddyChat(m_lsBuddies.getBuddy(resp), Host_Avarta);
            }
        }
        private void mnuContactsSendBroadcast_Click(object sender, EventArgs e) {
            // A new broadcast page is built on each pick, so OpenPage never finds it already in
            // the tabs and adds another tab.
            OpenPage(new VelsanixBroadcastPage());
        }

        private void mnuContactsConference_Click(object sender, EventArgs e) {
            // The conference page is a shared instance, so OpenPage reuses its tab if it is
            // already open.
            OpenPage(VelsanixConfInvitePage.Instance);
        }

        private void mnuContactsShowOffline_Click(object sender, EventArgs e) {
            // The check is flipped first, so the rebuild uses the new setting.
            mnuContactsShowOffline.Checked = !mnuContactsShowOffline.Checked;
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
        }

        private void mnuContactsIgnoreList_Click(object sender, EventArgs e) {
            OpenPage(VelsanixIgnoreListPage.Instance);
        }

        private void mnuMenuSearch_Click(object sender, EventArgs e) {
            OpenPage(VelsanixSearchPage.Instance);
        }

        private void mnuMenuDating_Click(object sender, EventArgs e) {
            // The dating page is opened first; its friend list is requested only if it does not
            // have one yet, so reopening does not ask again.
            OpenPage(VelsanixDatingPage.Instance);
            if (!VelsanixDatingPage.HasFriendList) {
                VelsanixDatingPage.Instance.DatingListRequest();
            }
        }

        /// <summary>
        /// Parse failure of any kind yields false with val left at 0.
        /// </summary>
        private static bool Str2Int(string s, out int val) {
            // Set before the try, because an out parameter must be assigned on every path, the
            // catch included.
            val = 0;
            try {
                val = int.Parse(s);
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Shared click handler for every service child item added by OnVServiceList.
        /// </summary>
        private void mnuMenuVServices_Click(object sender, EventArgs e) {
            // Ignores any sender that is not a menu item.
            if(!(sender is MenuItem)) return;

            MenuItem mnuService = (MenuItem)sender;

            // Menu text is built in OnVServiceList as "<ServiceType> <Name>", so the part before
            // the first space is the numeric service id. Text with no space makes IndexOf return
            // -1 and Substring throw.
            string sServiceID = mnuService.Text.Substring(0, mnuService.Text.IndexOf(" "));
            int idService;
            // For an item text "12 News", sServiceID is "12" and idService becomes 12; text that
            // does not parse as a number does nothing.
            if(Str2Int(sServiceID, out idService)) {
                // One shared page serves every service; ServiceID records which service it
                // currently holds.
                VServicePage plService = VServicePage.Instance;
                // A new id asks the server for that service and records it; picking the service
                // already shown only brings its page to the front.
                if(plService.ServiceID != idService) {
                    VelsanixOutService.SendBotGetService(VelsanixUtil.Language, idService);
                    plService.ServiceID = idService;
                } else {
                    // This branch only runs for the service already held; the branch above sends
                    // the request and records the id, but does not open or select the tab.
                    if(this.Parent is TabControl) {
                        TabControl tc = (TabControl)this.Parent;
                        if(!tc.TabPages.Contains(plService)) {
                            VelsanixUtil.AddTabPage(tc, plService);
                        }
                        tc.SelectedIndex = tc.TabPages.IndexOf(plService);
                    }
                }
            }
        }

        private void mnuMenuEditProfile_Click(object sender, EventArgs e) {
            OpenPage(VelsanixEditProfilePage.Instance);
        }

        private void mnuMenuConfig_Click(object sender, EventArgs e) {
            // A new configuration dialog each time; UpdateLocale afterwards applies any language
            // change made in it.
            frmConfig f = new frmConfig();
            f.ShowDialog();
            UpdateLocale();
        }

        private void mnuMenuLogOut_Click(object sender, EventArgs e) {
            // Goes through the confirmation prompt, unlike DoLogOutVelsanix, which logs out at
            // once.
            LogOutVelsanix();
        }

        private void LogOutVelsanix() {
            // Button2 makes No the default answer, so confirming with the default key does not log
            // out.
            if(MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sLogOutPrompt", culture), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                DoLogOutVelsanix();
            }
        }

        private void DoLogOutVelsanix() {
            // Counters are read before the connection is closed so the totals reported and shown
            // below cover the whole session.
            int sentbytes = CNetwork.GetInstance(NetworkInstance.Velsanix).SentBytes;
            int recvbytes = CNetwork.GetInstance(NetworkInstance.Velsanix).ReceivedBytes;

            // The server gets the combined total, e.g. 12 345 sent plus 45 678 received gives 58
            // 023.
            VelsanixOutService.SendTotalsoftheDataTransferred(sentbytes + recvbytes);
            VelsanixOutService.Logout(VelsanixUtil.HostUser, 1);

            // The second service page is logged out as well when it is signed in.
            if(YahooBuddyPage.Instance.LoggedIn)
                YahooBuddyPage.Instance.LogOutYahoo();

            // Closing happens after Logout has been queued so the logout message is sent on this
            // connection.
            CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);

            // The parent is taken before the loop, because this page removes itself from the tabs
            // during it.
            TabControl tc = (TabControl)this.Parent;
            if(tc != null) {
                // Walks backwards because ClosePage removes its own tab; a forward loop would skip
                // the page after each removal. This page closes itself too, so the parent is
                // captured first.
                for(int i = tc.TabPages.Count - 1; i >= 0; i--) {
                    // Only tabs that implement IVelsanixPage are closed; any other tab stays open.
                    if(tc.TabPages[i] is IVelsanixPage) {
                        ((IVelsanixPage)tc.TabPages[i]).ClosePage();
                    }
                }
                // The login page is added only after every IVelsanixPage is gone, so index 0 then
                // refers to it.
                VelsanixUtil.AddTabPage(tc, VelsanixLoginPage.GetInstance());
                tc.SelectedIndex = 0;
            }

            // The notification and the message box below still show when the page had no parent.
            frmNotification notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy,
                                                                    VelsanixUtil.GetResString("General_sDisconnected", culture), "");
            notification.Show(3000);
            // Shown sizes round up by a whole K: 12 345 bytes is reported as 1 + 12 = 13 K.
            MessageBox.Show(string.Format(VelsanixUtil.GetResString("General_sCost", culture), 1 + sentbytes / 1000, 1 + recvbytes / 1000, CalcCost(sentbytes, recvbytes)), "Velsanix for PPC");

        }

        /// <summary>
        /// Calculates the cost of data transfers.
        /// </summary>
        /// <param name="sent">the residual of sent data in bytes</param>
        /// <param name="recv">the residual of recieved data in bytes</param>
        /// <returns></returns>
        private static int CalcCost(int sent, int recv) {
            // Cost is two fixed units plus one per whole 1000 bytes each way, times 10. With 12
            // 345 sent and 45 678 received: 2 + 12 + 45 = 59, so 590.
            int total = 2 * 1  // one prepay plus one after sending data & total bytes
                        + sent / 1000 + recv / 1000; // prepay per K Bytes
            return 10 * total;
        }

        /// <summary>
        /// Enters edit mode: shows the OK button, narrows the box, changes its color and enables
        /// the keyboard.
        /// </summary>
        private void txtStatus_GotFocus(object sender, EventArgs e) {
            this.btnStatusOK.Visible = true;
            // Narrows the box to leave a 5-pixel gap before the OK button while editing;
            // UpdateStatusString widens it back to the button's right edge.
            this.txtStatus.Width = this.btnStatusOK.Left - this.txtStatus.Left - 5;
            // Takes the page background color, so the box looks different from the LightCyan used
            // when not editing.
            this.txtStatus.BackColor = BackColor;
            this.inpPnl.Enabled = true;
            // Keeps the text as it was on entry, so leaving the box sends to the server only when
            // the text really changed.
            this.sStatus = this.txtStatus.Text;
        }

        /// <summary>
        /// I need this for using it in two different ways
        /// </summary>
        private void UpdateStatusString() {
            // Runs from LostFocus, Enter and the OK button, so it may run twice for one edit; the
            // compare against sStatus makes the second call send nothing.
            btnStatusOK.Visible = false;
            // Widens the box back to the OK button's right edge, the reverse of the narrowing in
            // txtStatus_GotFocus.
            this.txtStatus.Width = this.btnStatusOK.Right - this.txtStatus.Left;
            this.txtStatus.BackColor = Color.LightCyan;
            // Hides the on-screen keyboard when editing ends.
            this.inpPnl.Enabled = false;
            if(this.txtStatus.Text != this.sStatus) {
                // A status string is sent only while online; when invisible the edit is thrown
                // away and the box cleared.
                if(this.lblBuddyStatus.Status == BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE) {
                    sStatus = txtStatus.Text;
                    VelsanixOutService.SetStatusString(sStatus, 1);
                } else {
                    // The chained assignment clears the box and the stored text together, so the
                    // next compare starts from empty.
                    sStatus = txtStatus.Text = string.Empty;
                }
            }
            // Moving focus away closes the edit state; LostFocus then calls this method again,
            // which the sStatus check makes harmless.
            lblBuddyStatus.Focus();
        }


        /// <summary>
        /// Leaving the box commits the edit.
        /// </summary>
        private void txtStatus_LostFocus(object sender, System.EventArgs e) {
            UpdateStatusString();
        }

        private void txtStatus_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            // '\r' is the character Enter produces, so Enter commits the edit the same way the OK
            // button does.
            if(e.KeyChar == '\r') {
                UpdateStatusString();
            }
        }

        /// <summary>
        /// Commits the edit; the Focus call inside UpdateStatusString then raises LostFocus, which
        /// runs it once more with nothing to send.
        /// </summary>
        private void btnStatusOK_Click(object sender, System.EventArgs e) {
            UpdateStatusString();
        }

        /// <summary>
        /// Keeps menu checks, list and label in line with one flag. Going invisible also clears any
        /// status string on the server, because a status text is only kept while online.
        /// </summary>
        void SetStatus(bool bInvis) {
            // The two status menu items are checked as opposites, so exactly one of them is
            // checked.
            mnuStatusAvail.Checked = !bInvis;
            mnuStatusInvis.Checked = bInvis;
            lstBuddies.Invisible = bInvis;
            lblBuddyStatus.Status = bInvis ? BuddyStatusPlus.BuddyStatus.BUDDY_INVIS : BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE;
            // Resets the label's MenuShowed flag after a status change.
            lblBuddyStatus.MenuShowed = false;
            if(bInvis && txtStatus.Text != string.Empty) {
                txtStatus.Text = string.Empty;
                // Sends an empty status string so the server drops the old text as well.
                VelsanixOutService.SetStatusString(string.Empty, 1);
            }
        }
        /// <summary>
        /// The server is told first, then the Invisible setter updates the UI through SetStatus.
        /// </summary>
        private void mnuStatusAvail_Click(object sender, System.EventArgs e) {
            VelsanixOutService.SetStatus(BuddyStatus.STATUS_ONLINE);
            Invisible = false;
        }

        private void mnuStatusInvis_Click(object sender, System.EventArgs e) {
            // Same order as going available: the server is told first, then Invisible updates the
            // UI.
            VelsanixOutService.SetStatus(BuddyStatus.STATUS_INVISIBLE);
            Invisible = true;
        }

        private void mnuStatusLogOut_Click(object sender, System.EventArgs e) {
            // Same confirmation path as the main menu's Log Out item.
            LogOutVelsanix();
        }

        // ListBox Event Handlers
        private void lstBuddies_OnGroupStatusChanged(object sender, bool isCollapsed) {
            // Group state lives in the data list, not the control, so the collapse flag is stored
            // there and the list rebuilt from it.
            string grpName = ((GroupPlus)sender).GroupName;
            // The first group whose name matches is updated; an unknown name changes no data, but
            // the list is still rebuilt.
            foreach(VelsaNix.Data.Group g in m_lsBuddies.Groups) {
                if(g.Name == grpName) {
                    g.Status = isCollapsed ? GDIPlusLib.ControlPlus.GroupStatus.Collapsed : GDIPlusLib.ControlPlus.GroupStatus.Normal;
                    break;
                }
            }
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
        }

        /// <summary>
        /// Splits list events by the kind of item that raised them; any other sender is ignored.
        /// </summary>
        void lstBuddies_OnBuddyEvent(object sender, BuddyEventArgs e) {
            if(sender is BuddyPlus)
                lstBuddies_BuddyEventHandler((BuddyPlus)sender, e);
            else if(sender is GroupPlus)
                lstBuddies_GroupEventHandler((GroupPlus)sender, e);
        }

        /// <summary>
        /// Finds the group in the data list by name; a name that is not there returns without any
        /// prompt.
        /// </summary>
        void DeleteGroup(string sGroupName) {
            VelsaNix.Data.Group del_grp = null;
            foreach(VelsaNix.Data.Group g in m_lsBuddies.Groups) {
                if(g.Name == sGroupName) {
                    del_grp = g;
                    break;
                }
            }
            if(del_grp == null)
                return;

            // Only an empty group can be deleted; a group with buddies shows an error and stays.
            if(del_grp.Buddies.Count > 0)
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sGroupNotEmpty", culture),
                                VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK,
                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            else if(MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sDelGroupPrompt", culture), del_grp.Name)
                                    , VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo
                                   , MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
                // Server, local data, then the list control are updated in that order, only after
                // the user says Yes.
                VelsanixOutService.DeleteGroup(del_grp.Name);
                m_lsBuddies.RemoveGroup(del_grp.Name);
                lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            }
        }

        /// <summary>
        /// Built on first use and reused; its handler is attached once.
        /// </summary>
        private GDIPlusLib.Notification.NotificationWithSoftKeys ntfRenameGrp;
        /// <summary>
        /// Old name of the group being renamed, set in RenameGroup and read when the answer
        /// arrives.
        /// </summary>
        private string m_sOldGroupName;
        void RenameGroup(GroupPlus grp) {
            if(ntfRenameGrp == null) {
                ntfRenameGrp = new NotificationWithSoftKeys();
                ntfRenameGrp.ResponseSubmitted += new ResponseSubmittedEventHandler(this.ntfRenameGrp_ResponseSubmitted);
            }
            // Kept in a field because the answer arrives later in ntfRenameGrp_ResponseSubmitted,
            // which needs the old name.
            m_sOldGroupName = grp.GroupName;
            ntfRenameGrp.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
            // The current name is prefilled as the input's value, so the user edits it rather than
            // typing from scratch.
            ntfRenameGrp.Text = "<form>" + VelsanixUtil.GetResString("VelsanixBuddyPage_sRenameGrpText", culture) + "<br/><input name=\"name\" type=\"text\" value=\"" + grp.GroupName + "\" /></form>";
            ntfRenameGrp.InitialDuration = 99999;
            ntfRenameGrp.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Accept, VelsanixUtil.GetResString("General_sRename", culture));
            ntfRenameGrp.RightSoftKey = new NotificationSoftKey(SoftKeyType.Cancel, VelsanixUtil.GetResString("General_sNo", culture));
            // Only shows the prompt; the rename itself happens in ntfRenameGrp_ResponseSubmitted.
            ntfRenameGrp.Visible = true;
        }


        private void ntfRenameGrp_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e) {
            string resp = e.Response;

            if(!resp.EndsWith("=")) {
                // An empty or unchanged name is ignored. The server is told only if the local
                // rename succeeded.
                resp = resp.Substring(resp.IndexOf("=") + 1).Trim();
                if(resp != string.Empty && resp != m_sOldGroupName) {
                    if(m_lsBuddies.RenameGroup(m_sOldGroupName, resp)) {
                        // The list is redrawn instead of rebuilt, because only a group's name
                        // changed.
                        lstBuddies.Invalidate();
                        lstBuddies.UpdateSelectedItem();
                        VelsanixOutService.RenameGroup(m_sOldGroupName, resp);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles the menu commands on a group header; event types not listed here are ignored.
        /// </summary>
        void lstBuddies_GroupEventHandler(GroupPlus grp, BuddyEventArgs e) {
            switch(e.EventType) {
                // Group Chat
                case BuddyEventType.Type_DeleteGroup:
                    DeleteGroup(grp.GroupName);
                    break;
                case BuddyEventType.Type_InviteGroup:
                    // Same dialog setup as Add Contact, with the chosen group preselected so the
                    // new contact goes into it.
                    frmVelsanixAddFriend frmAdd = frmVelsanixAddFriend.GetInstance();
                    frmAdd.IsResponse = false;
                    frmAdd.IsMoving = false;
                    frmAdd.BonusService = false;
                    frmAdd.SetGroupList(lstBuddies.GetGroupNames());
                    frmAdd.SetGroupName(grp.GroupName);
                    frmAdd.ShowDialog();
                    break;
                case BuddyEventType.Type_RenameGroup:
                    RenameGroup(grp);
                    break;
                case BuddyEventType.Type_GroupChat:
                    OpenPage(VelsanixConfInvitePage.Instance);
                    break;
            }
        }
        /// <summary>
        /// Own avatar data set by onChangeAvatarOf and passed to each chat page opened from here.
        /// </summary>
        int[] Host_Avarta;
        /// <summary>
        /// Handles the per-buddy commands from the list's context menu; event types not listed here
        /// are ignored.
        /// </summary>
        void lstBuddies_BuddyEventHandler(BuddyPlus bd, BuddyEventArgs e) {
            switch(e.EventType) {
                // Adding a buddy shouldn't occur on this page anymore
                case BuddyEventType.Type_AddBuddy:
                    Debug.WriteLine("ERROR: BuddyAdd in VelsanixBuddyPage! :O");
                    break;
                case BuddyEventType.Type_BuddyCall:
                    BuddyCall(bd);
                    break;
                case BuddyEventType.Type_BuddyChat:
                    // The list item gives only the nick, so the full Buddy record is looked up in
                    // the data list before the chat opens.
                    BuddyChat(m_lsBuddies.getBuddy(bd.NickName), Host_Avarta);
                    break;
                case BuddyEventType.Type_MoveBuddy:
                    BuddyMove2Group(bd);
                    break;
                case BuddyEventType.Type_DeleteBuddy:
                    DeleteBuddy(bd);
                    break;
                case BuddyEventType.Type_GroupChat:
                    OpenPage(VelsanixConfInvitePage.Instance);
                    break;
                case BuddyEventType.Type_BuddyStatus:
                    // Shows the buddy's details as an HTML notification.
                    VelsanixUtil.ShowNotification(bd.HTMLString, 100000, false);
                    break;
                case BuddyEventType.Type_BuddyChatGame:
                    // Sends the game request by nick and does not open a page here.
                    VelsanixOutService.GameCaroRequestInfo(bd.NickName);
                    break;
                case BuddyEventType.Type_BuddyAvarta:
                    // Fewer than four values are treated as no picture and the default avatar is
                    // shown.
                    pic = new ImageBox();
                    int[] Buddy_Avarta = m_lsBuddies.getAvarta(bd.NickName);
                    if (Buddy_Avarta == null || Buddy_Avarta.Length < 4)
                        picAvatar.Image = Resources.avatar32;
                    else
                    {
                        // The avatar values are handed to the ImageBox, and the image it returns
                        // is put in picAvatar.
                        pic.setImageItems(Buddy_Avarta);
                        picAvatar.Image = pic.getImage();
                    }
                    break;
            }
        }
        /// <summary>
        /// Holds the ImageBox built for the avatar shown last.
        /// </summary>
        ImageBox pic;

        /// <summary>
        /// Asks first, with No as the default; after Yes the server, the data list and then the
        /// control are updated, in that order.
        /// </summary>
        void DeleteBuddy(BuddyPlus bd) {
            if(MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sDelBuddyPrompt", culture), bd.NickName),
                                VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo
                                , MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;
            VelsanixOutService.DeleteFriend(bd.GroupName, bd.NickName);
            m_lsBuddies.RemoveBuddy(bd.NickName);
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
        }

        /// <summary>
        /// Only an empty number is refused with a message; any other string is handed to MakeCall
        /// unchanged.
        /// </summary>
        void BuddyCall(BuddyPlus bd) {
            if(bd.PhoneNumber == string.Empty)
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sPhoneNumber", culture),
                                VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.OK,
                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            else VelsanixUtil.MakeCall(bd.PhoneNumber);
        }

        void BuddyChat(VelsaNix.Data.Buddy buddy, int[] HostAvarta) {
            // The parent is cast to TabManager rather than checked with is, as OpenPage does.
            TabManager tc = (TabManager)this.Parent;
            // GetPage is called twice when no tab exists; the new page is appended, so its index
            // is Count - 1.
            int idx = tc.TabPages.IndexOf(VelsanixChatPage.GetPage(buddy, HostAvarta));
            if(idx < 0) {
                VelsanixUtil.AddTabPage(this, VelsanixChatPage.GetPage(buddy, HostAvarta));
                idx = tc.TabPages.Count - 1;
            }

            // Brings the chat tab to the front whether it was already open or just added.
            tc.SelectedIndex = idx;
        }

        void BuddyMove2Group(BuddyPlus bd) {
            // The using block disposes the dialog from GetInstance when it closes, unlike the
            // other places that show the same form.
            using(frmVelsanixAddFriend frmAdd = frmVelsanixAddFriend.GetInstance()) {
                frmAdd.IsMoving = true;
                frmAdd.BonusService = false;
                frmAdd.IsResponse = false;
                // Group names come from m_lsBuddies, and the buddy's current group is preselected
                // in the dialog.
                frmAdd.SetGroupList(GetGroupNames());
                frmAdd.SetContactName(bd.NickName);
                frmAdd.SetGroupName(bd.GroupName);
                if(frmAdd.ShowDialog() == DialogResult.OK) {
                    // Read while the dialog is still alive, before the using block disposes it.
                    string newGrpName = frmAdd.NewGroupName;
                    // The move is applied on the server and locally only when the dialog returns
                    // OK.
                    VelsanixOutService.ChangeGroup(bd.NickName, bd.GroupName, newGrpName);
                    m_lsBuddies.ChangeGroup(bd.NickName, bd.GroupName, newGrpName);
                    // The list is rebuilt so the buddy shows under its new group.
                    lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
                }
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// The menus are enabled only while the buddy panel shows, so no command runs before a list
        /// is loaded.
        /// </summary>
        internal void Waitting2Buddies() {
            anmWaitting.StopAnimation();
            pnlBuddies.Visible = true;
            pnlWaitting.Visible = false;
            mnuContacts.Enabled = mnuMenu.Enabled = true;
        }

        /// <summary>
        /// The reverse of Waitting2Buddies: animation on, buddy panel hidden, menus disabled.
        /// </summary>
        internal void Buddies2Waitting() {
            anmWaitting.StartAnimation();
            pnlWaitting.Visible = true;
            pnlBuddies.Visible = false;
            mnuContacts.Enabled = mnuMenu.Enabled = false;
        }

        /// <summary>
        /// Does nothing unless the parent is a TabControl; a page already in the tabs is selected
        /// rather than added again.
        /// </summary>
        private void OpenPage(TabPage page) {
            if(this.Parent is TabControl) {
                TabControl tc = (TabControl)this.Parent;
                if(!tc.TabPages.Contains(page))
                    VelsanixUtil.AddTabPage(tc, page);
                tc.SelectedIndex = tc.TabPages.IndexOf(page);
            }
        }

        /// <summary>
        /// Names come out in the data list's group order; a list with no groups gives an empty
        /// array.
        /// </summary>
        public string[] GetGroupNames() {
            List<string> asGrpName = new List<string>();
            foreach(VelsaNix.Data.Group g in m_lsBuddies.Groups)
                asGrpName.Add(g.Name);
            return asGrpName.ToArray();
        }

        /// <summary>
        /// Answers from the data list, not from the control.
        /// </summary>
        public bool FindBuddy(string sNick) {
            return m_lsBuddies.IsBuddyExist(sNick);
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Last activation string handled, so a repeat of it shows no prompt.
        /// </summary>
        private string m_sOldActiveStr;
        /// <summary>
        /// The same activation string arriving again is ignored, so the SMS prompt shows once per
        /// distinct text.
        /// </summary>
        public void OnActiveInformation(object sender, EventArgs e) {
            // The string is passed in sender rather than in the event args, as in the other
            // callbacks here.
            string activeStr = (string)sender;
            if(m_sOldActiveStr != activeStr) {
                // Expected form is "phone\tmessage"; with no tab IndexOf gives -1 and Substring
                // throws.
                string phoneNumber = activeStr.Substring(0, activeStr.IndexOf("\t"));
                // For "123\thello", phoneNumber is "123" and the message starts after the tab:
                // "hello".
                string messageText = activeStr.Substring(phoneNumber.Length + 1);
                // Yes is the default answer here, unlike the delete and log-out prompts.
                if(MessageBox.Show(VelsanixUtil.GetResString("VelsanixLoginPage_sActiveInfoText", culture), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                    try {
                        VelsanixUtil.SendSMS(phoneNumber, messageText);

                    } catch {
                        // Maybe user may not have that sim card currently
                    }
                }
                // Recorded whether the user answered Yes or No, so a declined prompt is not shown
                // again for the same text.
                m_sOldActiveStr = activeStr;
            }
        }

        public void OnInfoComing(object sender, EventArgs e) {
            string info = (string)sender;
            // Only the part before the first tab is used as the display name.
            FullName = info.Substring(0, info.IndexOf("\t"));
        }

        public void OnFullListComing(object sender, EventArgs e) {
            // The whole list object is replaced; any earlier list is dropped.
            m_lsBuddies = (VelsaNix.Data.BuddyList)sender;
            // Only this path caches the list; OnOnlineListComing later reads it back from that
            // cache.
            VelsanixUtil.CacheFriendList(0, VelsanixUtil.HostUser, m_lsBuddies);
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            Waitting2Buddies();
        }

        /// <summary>
        /// Same as OnFullListComing except that the list is not written to the cache.
        /// </summary>
        public void OnFullListComing2(object sender, EventArgs e)
        {
            m_lsBuddies = (VelsaNix.Data.BuddyList)sender;
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            Waitting2Buddies();
        }

        public void OnOnlineListComing(object buddies, EventArgs e) {

            // The online list carries only indexes into the cached full list, so the cache must be
            // read first.
            m_lsBuddies = VelsanixUtil.ReadFriendList(0, VelsanixUtil.HostUser);
            if(m_lsBuddies == null) {
                // force recache
                VelsanixUtil.SetBuddyListCheckSum(0, VelsanixUtil.HostUser, -1);
                MessageBox.Show(VelsanixUtil.GetResString("General_sReadDataError", culture), "Velsanix", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                // Without a usable list this page cannot work, so the session is ended.
                DoLogOutVelsanix();
                return;
            }
            // Each entry points into the cached list by index, not by nick.
            List<OnlineBuddy> olbuddies = (List<OnlineBuddy>)buddies;
            foreach(OnlineBuddy olbuddy in olbuddies) {
                // Entries in the cache start from the state it was saved with; only the indexed
                // buddies are set online here.
                m_lsBuddies.ChangeBuddyStatus(olbuddy.Index, BuddyStatus.STATUS_ONLINE);
                // An empty status string leaves the text from the cache as it was.
                if(olbuddy.StatusString != string.Empty)
                    m_lsBuddies.ChangeBuddyStatusString(olbuddy.Index, olbuddy.StatusString);
            }
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            Waitting2Buddies();
        }

        /// <summary>
        /// A new notification is built for each message and has only one soft key to close it.
        /// </summary>
        public void OnSysMessComing(object sender, EventArgs e) {
            string sysMess = (string)sender;
            NotificationWithSoftKeys ntf = new NotificationWithSoftKeys();
            ntf.Caption = VelsanixUtil.GetResString("General_sAnnounce", culture);
            ntf.Text = sysMess;
            ntf.InitialDuration = 99999;
            ntf.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Cancel, "OK");
            ntf.Visible = true;
        }

        public void OnUpdateBuddyStatus(object sender, EventArgs e) {
            // Status updates arriving before any list is loaded are dropped.
            if(m_lsBuddies != null) {
                VelsaNix.Data.Buddy b = (VelsaNix.Data.Buddy)sender;
                // An open chat with this buddy is told whether the buddy is now online.
                if(VelsanixChatPage.IsChattedWith(b.Nick))
                    VelsanixChatPage.GetPage(b.Nick).NotifyStatus(b.Status == BuddyStatus.STATUS_ONLINE);
                frmNotification notification;
                if(b.Status == BuddyStatus.STATUS_ONLINE) {
                    notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OnlineBuddy,
                        b.Nick + VelsanixUtil.GetResString("BuddyPage_sOnlineBuddy", culture), ""
                        );
                } else {
                    notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy,
                        b.Nick + VelsanixUtil.GetResString("BuddyPage_sOfflineBuddy", culture), ""
                        );
                }
                notification.Show(3000);
                // The data is changed after the notification, and the list is then rebuilt so the
                // buddy moves between the online and offline views.
                m_lsBuddies.ChangeBuddyStatus(b.Nick, b.Status);
                lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            }
        }

        /// <summary>
        /// Only the text changes, so the list is redrawn and the selected item refreshed rather
        /// than the whole list rebuilt.
        /// </summary>
        public void OnUpdateBuddyStatusString(object sender, EventArgs e) {
            if(m_lsBuddies != null) {
                VelsaNix.Data.Buddy b = (VelsaNix.Data.Buddy)sender;
                m_lsBuddies.ChangeBuddyStatusString(b.Nick, b.StatusString);
                lstBuddies.Invalidate();
                lstBuddies.UpdateSelectedItem();
            }
        }

        /// <summary>
        /// Called when the server confirms an add; the buddy is placed in the group named on the
        /// Buddy record.
        /// </summary>
        public void OnAddFriendSuccess(object sender, EventArgs e) {
            VelsaNix.Data.Buddy b = (VelsaNix.Data.Buddy)sender;
            // A buddy already present is only refreshed, not added twice.
            if(!m_lsBuddies.IsBuddyExist(b.Nick)) {
                m_lsBuddies.AddBuddyToGroup(b.GroupName, b);
                lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            } else {
                m_lsBuddies.ChangeBuddyStatus(b.Nick, b.Status);
                m_lsBuddies.ChangeBuddyStatusString(b.Nick, b.StatusString);
                lstBuddies.Invalidate();
            }
        }

        /// <summary>
        /// Nick of the person who last asked to add this user, kept until the response is sent.
        /// </summary>
        private string sAdderNick;
        public void OnSomeOneAddMe(object sender, EventArgs e) {
            VelsaNix.Data.Buddy adder = (VelsaNix.Data.Buddy)sender;
            sAdderNick = adder.Nick;
            // Someone already on the list is accepted at once into the group that holds them; only
            // strangers are asked about.
            if(m_lsBuddies.IsBuddyExist(sAdderNick)) {
                // If no group reports the nick, the loop ends and no response is sent from here.
                foreach(VelsaNix.Data.Group g in m_lsBuddies.Groups) {
                    if(g.IsBuddyExist(adder.Nick)) {
                        string sMess = string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sSomeoneAddMe", Culture), sAdderNick);
                        MessageBox.Show(sMess, VelsanixUtil.GetResString("General_sAnnounce", Culture),
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            // Accepts the request into the group that already holds the person.
                            VelsanixOutService.RespondAddFriend(true, g.Name, adder.Nick);
                        return;
                    }
                }
            } else {
                if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sSomeoneAddMeQuestion", Culture), sAdderNick, adder.RealName),
                    VelsanixUtil.GetResString("General_sAnnounce", Culture),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                        ntfAddMe.Visible = false;
                        frmVelsanixAddFriend frmAdd = frmVelsanixAddFriend.GetInstance();
                        // IsResponse is true only here, so the dialog answers the add request
                        // instead of starting a new one.
                        frmAdd.IsResponse = true;
                        frmAdd.SetContactName(sAdderNick);
                        frmAdd.SetGroupList(GetGroupNames());
                        frmAdd.IsMoving = false;
                        frmAdd.BonusService = false;
                        frmAdd.ShowDialog();
                } else {
                    ntfAddMe.Visible = false;
                    // A refusal carries an empty group name.
                    VelsanixOutService.RespondAddFriend(false, "", sAdderNick);
                }
            }
        }

        /// <summary>
        /// Each call appends more items to the services submenu without removing the ones already
        /// added.
        /// </summary>
        public void OnVServiceList(object services, EventArgs e) {
            List<VelsaNix.Data.VService> lsService = (List<VelsaNix.Data.VService>)services;
            MenuItem mnuService;
            foreach(VelsaNix.Data.VService service in lsService) {
                mnuService = new MenuItem();
                // The text is built as "<ServiceType> <Name>", and mnuMenuVServices_Click parses
                // the id back from the part before the first space.
                mnuService.Text = service.ServiceType + " " + service.Name;
                mnuService.Click += new EventHandler(mnuMenuVServices_Click);
                mnuMenuVServices.MenuItems.Add(mnuService);
            }
        }
        /// <summary>
        /// Stored for chat pages opened later; it stays null until this event fires.
        /// </summary>
        public void onChangeAvatarOf(object sender, EventArgs e) {
            // The sender carries the int array itself; the array is stored as is.
            Host_Avarta = (int[])sender;
        }

        #endregion
    }
}
