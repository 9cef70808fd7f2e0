/*
 * Provides a single tab page that shows and edits the user's ignore list. Building the page
 * creates the controls, sets their texts for the current culture and enters the waiting state.
 * Entering that state sends a request for the list and starts an animation. When the list arrives,
 * OnIgnoreListComing fills the list box and switches to the list view. Adding shows a notification
 * form whose submitted nick is sent to the service and added to the list, and removing sends the
 * selected name through the same service call. ClosePage takes the page out of its tab control and
 * clears the shared instance, so the next Instance access builds a fresh page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using VelsaNix.Controls;
using VelsaNix.Services;
using VelsaNix.Utilities;
using GDIPlusLib.Notification;
using GDIPlusLib.OpenNetCF;
using System.Globalization;

namespace VelsaNix.Controls
{
    public class VelsanixIgnoreListPage : TabPage, IVelsanixPage
    {
        #region Controls

        private IContainer components;
        private MainMenu mnuMain;
        private Panel pnlWaitting;
        private AnimateCtl anmWaitting;
        private Label lblWaitting;
        private Panel pnlIgnoreList;
        private Label lblIgnore;
        private ListBox lstIgnore;
        private MenuItem mnuMenu;
        private MenuItem mnuMenuAdd;
        private MenuItem mnuMenuRemove;
        private MenuItem mnuClose;

        #endregion

        #region Private variables

        private CultureInfo culture;
        /// <summary>
        /// Cleared by ClosePage so that a closed, disposed page is not handed out again.
        /// </summary>
        private static VelsanixIgnoreListPage m_Instance;
        /// <summary>
        /// Created on the first Add click and reused afterwards, with its texts reset each time it
        /// is shown.
        /// </summary>
        private NotificationWithSoftKeys ntfAdd;

        #endregion

        #region Constructor

        #region Singleton & Update locale

        /// <summary>
        /// InitializeComponent must run first because UpdateLocale writes into the controls it
        /// creates; SwitchState(true) then asks the service for the list at once.
        /// </summary>
        protected VelsanixIgnoreListPage()
            : base()
        {
            InitializeComponent();
            UpdateLocale();
            SwitchState(true);
        }
       
        public static VelsanixIgnoreListPage Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new VelsanixIgnoreListPage();
                }
                return m_Instance;
            }
        }

        public void UpdateLocale()
        {
            ResourceManager resource = new ResourceManager(typeof(VelsanixIgnoreListPage));
            culture = VelsanixUtil.CurrentCulture;
            // Only the tab title is chosen here by culture name, with "Ignore List" for any other
            // culture; every other text comes from the resource file for the current culture.
            if (culture.Name == "en-AU")
            {
                Text = "DS tu choi";
            }
            else if(culture.Name == "en-CA")
            {
                Text ="DS từ chối";
            }
            else Text = "Ignore List";
            lblIgnore.Text = resource.GetString("lblIgnore.Text", culture);
            lblWaitting.Text = resource.GetString("lblWaitting.Text", culture);
            mnuClose.Text = resource.GetString("mnuClose.Text", culture);   
            mnuMenu.Text = resource.GetString("mnuMenu.Text", culture);          
            mnuMenuAdd.Text = resource.GetString("mnuMenuAdd.Text", culture);           
            mnuMenuRemove.Text = resource.GetString("mnuMenuRemove.Text", culture);
        }

        #endregion

        #endregion

        #region Properties

        public MainMenu Menu
        {
            get { return mnuMain; }
        }

        public CultureInfo Culture
        {
            get { return culture; }
        }

        #endregion

        #region Public Methods

        public void SetFocus()
        {
            lstIgnore.Focus();
        }

        public void ClosePage()
        {
            if (Parent is TabControl)
            {
                TabControl tabCtl = (TabControl)Parent;
                // The first page is selected first: removing the selected last page fails under Mono.
                tabCtl.SelectedIndex = 0;
                tabCtl.TabPages.RemoveAt(tabCtl.TabPages.IndexOf(this));
            }
            m_Instance = null;
            this.Dispose();
        }

        #endregion

        #region Overriden methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The null check covers a resize that arrives before InitializeComponent has created
            // the animation control.
            if (this.anmWaitting != null)
            {
                // Centres the animation horizontally and keeps its top. Example: if the scaled
                // size is 16 and the page is 240 wide, the left edge is 120 - 8 = 112.
                int size = VelsanixUtil.GetScaledDistance(16, true);
                this.anmWaitting.Bounds = new Rectangle(this.Width / 2 - size / 2, anmWaitting.Top, size, size);            
            }
        }

        #endregion

        #region Event handlings

        #region Add contact

        private void mnuMenuAdd_Click(object sender, EventArgs e)
        {
            if (ntfAdd == null)
            {
                ntfAdd = new NotificationWithSoftKeys();
                ntfAdd.ResponseSubmitted += new Microsoft.WindowsCE.Forms.ResponseSubmittedEventHandler(ntfAdd_ResponseSubmitted);
            }
            ntfAdd.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
            // The form has one text input named nick, and its value comes back in the response as
            // "nick=...".
            ntfAdd.Text = "<form>" + VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddContact", culture) + "<br/><input name=\"nick\" type=\"text\" /></form>";
            ntfAdd.InitialDuration = 99999;
            ntfAdd.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Submit, VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddOK", culture));
            ntfAdd.RightSoftKey = new NotificationSoftKey(SoftKeyType.Dismiss, VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddCancel", culture));

            ntfAdd.Visible = true;
        }

        /// <summary>
        /// A response ending in "=" means the field was left empty, so nothing is sent or added.
        /// Otherwise the text after the first "=" is the name, so "nick=bob" gives "bob".
        /// </summary>
        private void ntfAdd_ResponseSubmitted(object sender, Microsoft.WindowsCE.Forms.ResponseSubmittedEventArgs e)
        {
            String name = e.Response;
            if(!name.EndsWith("="))
            {
                name = name.Substring(name.IndexOf("=") + 1);
                // A name that is already listed is only selected, so the service is not called a
                // second time for it.
                if (!lstIgnore.Items.Contains(name))
                {
                    VelsanixOutService.sendBlackUser(VelsanixUtil.HostUser, name);
                    lstIgnore.Items.Add(name);
                }
                else
                {
                    lstIgnore.SelectedIndex = lstIgnore.Items.IndexOf(name);
                }
            }
            // The notification is hidden after every submitted response, whether or not a name was
            // taken.
            ntfAdd.Visible = false;
        }

        #endregion

        #region Remove Contact

        private void mnuMenuRemove_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing.
            if (lstIgnore.SelectedIndex >= 0)
            {
                String name = lstIgnore.SelectedItem.ToString();
                VelsanixOutService.sendBlackUser(VelsanixUtil.HostUser, name);
                lstIgnore.Items.Remove(name);
            }
        }

        #endregion

        #region Buttons

        private void mnuClose_Click(object sender, EventArgs e)
        {
            ClosePage();
        }

        #endregion

        #endregion

        #region Show/Hide Waitting Panel
        /// <summary>
        /// Passing true shows the waiting panel and sends a new list request each time; passing
        /// false shows the list and stops the animation.
        /// </summary>
        private void SwitchState(bool toWaitting)
        {
            this.pnlWaitting.Visible = toWaitting;
            this.pnlIgnoreList.Visible = !toWaitting;
            if (toWaitting)
            {
                VelsanixOutService.SendRequestBlackList();
                this.anmWaitting.StartAnimation();
            }
            else
            {
                this.anmWaitting.StopAnimation();
            }
        }
        /// <summary>
        /// The sender argument must be a List&lt;String&gt;, because the cast throws otherwise. The
        /// list box is cleared first, so a repeated response replaces the list instead of appending
        /// to it.
        /// </summary>
        public void OnIgnoreListComing(object bdlist, EventArgs e)
        { 
            List<String> list = (List<String>)bdlist;
            this.lstIgnore.Items.Clear();
            foreach(string item in list)
            {
                this.lstIgnore.Items.Add(item);
            }
            SwitchState(false);

        }
        #endregion

        #region Generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every child control and the menu, applies layout and texts from the resource
        /// file, and wires the Close, Add and Remove click handlers. mnuMenu has no handler of its
        /// own and only holds Add and Remove.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixIgnoreListPage));
            this.pnlWaitting = new Panel();
            this.anmWaitting = new AnimateCtl();
            this.lblWaitting = new Label();
            this.pnlIgnoreList = new Panel();
            this.lstIgnore = new ListBox();
            this.lblIgnore = new Label();
            this.mnuMain = new MainMenu();
            this.mnuClose = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.mnuMenuAdd = new MenuItem();
            this.mnuMenuRemove = new MenuItem();
            this.pnlWaitting.SuspendLayout();
            this.pnlIgnoreList.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlWaitting
            // 
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.Controls.Add(this.anmWaitting);
            this.pnlWaitting.Controls.Add(this.lblWaitting);
            this.pnlWaitting.Name = "pnlWaitting";
            // 
            // anmWaitting
            // 
            resources.ApplyResources(this.anmWaitting, "anmWaitting");
            this.anmWaitting.DelayInterval = 100;
            this.anmWaitting.FrameWidth = 16;
            this.anmWaitting.Name = "anmWaitting";
            // 
            // lblWaitting
            // 
            resources.ApplyResources(this.lblWaitting, "lblWaitting");
            this.lblWaitting.Name = "lblWaitting";
            // 
            // pnlIgnoreList
            // 
            resources.ApplyResources(this.pnlIgnoreList, "pnlIgnoreList");
            this.pnlIgnoreList.Controls.Add(this.lstIgnore);
            this.pnlIgnoreList.Controls.Add(this.lblIgnore);
            this.pnlIgnoreList.Name = "pnlIgnoreList";
            // 
            // lstIgnore
            // 
            resources.ApplyResources(this.lstIgnore, "lstIgnore");
            this.lstIgnore.Name = "lstIgnore";
            // 
            // lblIgnore
            // 
            resources.ApplyResources(this.lblIgnore, "lblIgnore");
            this.lblIgnore.Name = "lblIgnore";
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
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            this.mnuMenu.MenuItems.Add(this.mnuMenuAdd);
            this.mnuMenu.MenuItems.Add(this.mnuMenuRemove);
            // 
            // mnuMenuAdd
            // 
            resources.ApplyResources(this.mnuMenuAdd, "mnuMenuAdd");
            this.mnuMenuAdd.Click += new System.EventHandler(this.mnuMenuAdd_Click);
            // 
            // mnuMenuRemove
            // 
            resources.ApplyResources(this.mnuMenuRemove, "mnuMenuRemove");
            this.mnuMenuRemove.Click += new System.EventHandler(this.mnuMenuRemove_Click);
            // 
            // VelsanixIgnoreListPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pnlIgnoreList);
            this.Controls.Add(this.pnlWaitting);
            this.Name = "VelsanixIgnoreListPage";
            this.pnlWaitting.ResumeLayout(false);
            this.pnlIgnoreList.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
