/*
 * Shows a search tab page where the user enters a contact name, waits while the request is out,
 * and then pages through matching buddies. A search click switches to the waiting panel and sends
 * the name to VelsanixOutService; the reply comes back in two steps, first a total page count
 * through OnSearchResultCount and then one page of buddies through OnSearchResult. The user sees
 * pages numbered from 1, while SearchNext and SearchResult.Page count from 0. The page is a single
 * shared instance: ClosePage clears it, and both reply handlers return early once it is gone.
 */
namespace VelsaNix.Controls
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using GDIPlusLib.ControlPlus;
    using GDIPlusLib.OpenNetCF;
    
    
    public class VelsanixSearchPage : System.Windows.Forms.TabPage, IVelsanixPage
    {
        private System.Windows.Forms.Panel pnlHeader;

        private TextBoxPlus txtSearch;

        private ButtonPlus btnSearch;

        private System.Windows.Forms.Label lblSearch;

        private System.Windows.Forms.Panel pnlResult;

        private ButtonPlus btnNext;

        private ButtonPlus btnPrevious;

        private System.Windows.Forms.Label lblResult;

        private System.Windows.Forms.ListBox lstResult;

        private System.Windows.Forms.Panel pnlWaitting;

        private AnimateCtl anmWaitting;

        private System.Windows.Forms.Label lblWaitting;

        private System.Windows.Forms.MenuItem mnuMenu;

        private System.Windows.Forms.MenuItem mnuClose;

        private System.Windows.Forms.MenuItem mnuDetail;

        private System.Windows.Forms.MenuItem mnuAdd;
        
        private System.ComponentModel.IContainer components = null;
        
        private System.Windows.Forms.MainMenu mnuMain = null;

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

        // singleton pattern: 

        private static VelsanixSearchPage m_Instance = null;

        /// <summary>
        /// Protected so that pages are created only through Instance. At this point the total page
        /// count is still 0, so SwitchState(false) leaves Next and Previous disabled.
        /// </summary>
        protected VelsanixSearchPage()
        {
            InitializeComponent();
            UpdateLocale();

            SwitchState(false);
        }

        /// <summary>
        /// Creates the page on first use and again after ClosePage has cleared the instance.
        /// </summary>
        public static VelsanixSearchPage Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new VelsanixSearchPage();
                return m_Instance;
            }
        }
        // -- end of singleton patten.--- //

        private CultureInfo culture;
        /// <summary>
        /// Number of result pages for the current search, set from the count reply; 0 means there
        /// is nothing to page through.
        /// </summary>
        private int m_iTotalPages;
        /// <summary>
        /// Page number on screen, counted from 1, taken from the last result reply.
        /// </summary>
        private int m_iViewingPage;
        /// <summary>
        /// Format placeholders are the viewing page and the total, so page 2 of 5 reads "-- Page
        /// 2/5 --".
        /// </summary>
        private const string PAGEFMT_EN = "-- Page {0}/{1} --";
        private const string PAGEFMT_VN = "-- Trang {0}/{1} --";
        /// <summary>
        /// Buddies for the page now on screen; each one is added to the list box as it stands.
        /// </summary>
        private VelsaNix.Data.Buddy[] m_aResult;

        /// <summary>
        /// Update all strings with current locale info
        /// </summary>
        public void UpdateLocale()
        {
            ResourceManager resmg = new ResourceManager(typeof(VelsanixSearchPage));
            culture = Utilities.VelsanixUtil.CurrentCulture;

            // The tab title comes from fixed literals picked by culture name rather than from the
            // resource file, and falls back to "Search" for any other culture.
            this.Text = culture.Name == "en-AU" ? "TIm kiem" :
                        culture.Name == "en-CA" ? "Tìm kiếm" : "Search";
            lblResult.Text = resmg.GetString("lblResult.Text", culture);
            lblSearch.Text = resmg.GetString("lblSearch.Text", culture);
            lblWaitting.Text = resmg.GetString("lblWaitting.Text", culture);
            mnuClose.Text = resmg.GetString("mnuClose.Text", culture);
            mnuMenu.Text = resmg.GetString("mnuMenu.Text", culture);
            mnuDetail.Text = resmg.GetString("mnuDetail.Text", culture);
            mnuAdd.Text = resmg.GetString("mnuAdd.Text", culture);

            btnSearch.Text = resmg.GetString("btnSearch.Text", culture);
        }

        /// <summary>
        /// Gets menu control associated with this page
        /// </summary>
        public System.Windows.Forms.MainMenu Menu
        {
            get { return mnuMain; }
        }

        /// <summary>
        /// Gets culture info associated with this page
        /// </summary>
        public CultureInfo Culture
        {
            get { return culture; }
        }

        /// <summary>
        /// Set input focus to this page
        /// </summary>
        public void SetFocus()
        {
            txtSearch.Focus();
        }

        /// <summary>
        /// Closes this page (remove from TabControl, and release resources)
        /// </summary>
        public void ClosePage()
        {
            // The page is removed from its TabControl only when it is hosted in one.
            if (this.Parent is TabControl)
            {
                TabControl tab = (TabControl)this.Parent;
                tab.TabPages.RemoveAt(tab.TabPages.IndexOf(this));
            }

            m_aResult = null;

            Dispose();

            // Clearing the instance makes the next Instance call build a fresh page, and makes
            // reply handlers that arrive after closing do nothing.
            m_Instance = null;
        }

        /// <summary>
        /// Raised when size of this page is changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize (e);

            // The check skips resizing while the animation field is still unassigned.
            if (anmWaitting != null)
            {
                int iAnimateSize = Utilities.VelsanixUtil.GetScaledDistance(16, true);
                // Centres a square of 16 scaled units horizontally and keeps its current top.
                anmWaitting.Bounds = new Rectangle(this.Width / 2 - iAnimateSize / 2, anmWaitting.Top, iAnimateSize, iAnimateSize);
            }
        }

        /// <summary>
        /// Show details about selected buddy
        /// </summary>
        private void ShowDetails()
        {
            if (lstResult.SelectedItem != null)
            {
                VelsaNix.Data.Buddy b = (VelsaNix.Data.Buddy)lstResult.SelectedItem;
                VelsaNix.Utilities.VelsanixUtil.ShowNotification(b.ToHTMLString(), 6000, false);
            }
        }

        /// <summary>
        /// Prepares the shared add-friend form with its three flags turned off, the group names
        /// from the buddy page and the selected nick, then shows it modally.
        /// </summary>
        private void mnuAdd_Click(object sender, EventArgs e)
        {
            if (lstResult.SelectedItem != null)
            {
                VelsaNix.Data.Buddy b = (VelsaNix.Data.Buddy)lstResult.SelectedItem;

                frmVelsanixAddFriend frm = frmVelsanixAddFriend.GetInstance();
                frm.IsMoving = false;
                frm.IsResponse = false;
                frm.BonusService = false;
                frm.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
                frm.SetContactName(b.Nick);
                frm.ShowDialog();
            }
        }

        private void mnuDetail_Click(object sender, EventArgs e)
        {
            ShowDetails();
        }

        private void lstResult_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter shows the selected buddy's details.
            if (e.KeyChar == '\r') ShowDetails();
        }

        private void mnuClose_Click(object sender, EventArgs e)
        {
            ClosePage();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            GetResultPage(m_iViewingPage - 1);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            GetResultPage(m_iViewingPage + 1);
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            string sContact = txtSearch.Text.Trim();
            // Text that is empty after trimming sends no request.
            if (sContact != string.Empty)
            {
                SwitchState(true);
                VelsaNix.Services.VelsanixOutService.Search(sContact);
            }
        }

        /// <summary>
        /// Moves between the waiting state and the results state. While a request is out, the
        /// search box, the search button and the menu stay disabled, so no second search can be
        /// sent.
        /// </summary>
        private void SwitchState(bool toWaitting)
        {
            pnlWaitting.Visible = toWaitting;
            pnlResult.Visible = !toWaitting;

            mnuMenu.Enabled =
                     lblSearch.Enabled =
                     txtSearch.Enabled =
                     btnSearch.Enabled = !toWaitting;

            if (toWaitting)
            {
                anmWaitting.StartAnimation();
            }
            else
            {
                anmWaitting.StopAnimation();
            }

            // With no results, both navigation buttons are disabled. Otherwise they follow the
            // page number: on page 1 of 3, Next is enabled and Previous is disabled; on page 3 of
            // 3 it is the other way round.
            if (!toWaitting && (m_iTotalPages == 0 || m_aResult == null))
            {
                btnNext.Enabled =
                btnPrevious.Enabled = false;
            }
            else
            {
                btnNext.Enabled = m_iViewingPage != m_iTotalPages;
                btnPrevious.Enabled = m_iViewingPage != 1;
            }
        }

        private void ShowNoResult()
        {
            // Only en-US gets the English format; every other culture uses the second format.
            lblResult.Text = string.Format(culture.Name == "en-US" ? PAGEFMT_EN : PAGEFMT_VN, 0, 0);
            lstResult.Items.Clear();
            SwitchState(false);
        }

        private void ShowResult()
        {
            lblResult.Text = string.Format(culture.Name == "en-US" ? PAGEFMT_EN : PAGEFMT_VN, m_iViewingPage, m_iTotalPages);
            lstResult.Items.Clear();
            if (m_aResult != null)
            {
                foreach (VelsaNix.Data.Buddy b in m_aResult)
                {
                    lstResult.Items.Add(b);
                }
            }
            SwitchState(false);
        }

        /// <summary>
        /// Turns the 1-based page number the user sees into the 0-based index the service expects,
        /// so page 1 requests index 0.
        /// </summary>
        private void GetResultPage(int page)
        {
            SwitchState(true);
            VelsaNix.Services.VelsanixOutService.SearchNext(page - 1);
        }

        public void OnSearchResultCount(object count, EventArgs e)
        {
            // Replies that arrive after ClosePage are ignored.
            if (m_Instance == null) return;

            m_iTotalPages = (int) count;
            // A zero count shows a message and an empty list; any other count requests the first
            // page right away.
            if (m_iTotalPages == 0)
            {
                System.Windows.Forms.MessageBox.Show(Utilities.VelsanixUtil.GetResString("VelsanixSearchPage_sNoResult", culture));
                ShowNoResult();
            }
            else
            {
                GetResultPage(1);
            }
        }

        public void OnSearchResult(object searchRet, EventArgs e)
        {
            if (m_Instance == null) return;

            TabManager.SearchResult sr = (TabManager.SearchResult) searchRet;
            m_aResult = sr.Buddies;
            // SearchResult.Page counts from 0, so a reply for index 0 is shown as page 1.
            m_iViewingPage = sr.Page + 1;
            ShowResult();
        }

        #region Windows Forms Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixSearchPage));
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.txtSearch = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.btnSearch = new GDIPlusLib.ControlPlus.ButtonPlus();
            this.lblSearch = new System.Windows.Forms.Label();
            this.pnlResult = new System.Windows.Forms.Panel();
            this.lblResult = new System.Windows.Forms.Label();
            this.lstResult = new System.Windows.Forms.ListBox();
            this.btnNext = new GDIPlusLib.ControlPlus.ButtonPlus();
            this.btnPrevious = new GDIPlusLib.ControlPlus.ButtonPlus();
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuDetail = new System.Windows.Forms.MenuItem();
            this.mnuAdd = new System.Windows.Forms.MenuItem();
            this.pnlHeader.SuspendLayout();
            this.pnlResult.SuspendLayout();
            this.pnlWaitting.SuspendLayout();
            this.SuspendLayout();
            //
            // pnlHeader
            //
            this.pnlHeader.Controls.Add(this.txtSearch);
            this.pnlHeader.Controls.Add(this.btnSearch);
            this.pnlHeader.Controls.Add(this.lblSearch);
            resources.ApplyResources(this.pnlHeader, "pnlHeader");
            this.pnlHeader.Name = "pnlHeader";
            //
            // txtSearch
            //
            resources.ApplyResources(this.txtSearch, "txtSearch");
            this.txtSearch.Name = "txtSearch";
            //
            // btnSearch
            //
            resources.ApplyResources(this.btnSearch, "btnSearch");
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            //
            // lblSearch
            //
            resources.ApplyResources(this.lblSearch, "lblSearch");
            this.lblSearch.Name = "lblSearch";
            //
            // pnlResult
            //
            this.pnlResult.Controls.Add(this.lblResult);
            this.pnlResult.Controls.Add(this.lstResult);
            this.pnlResult.Controls.Add(this.btnNext);
            this.pnlResult.Controls.Add(this.btnPrevious);
            resources.ApplyResources(this.pnlResult, "pnlResult");
            this.pnlResult.Name = "pnlResult";
            //
            // lblResult
            //
            resources.ApplyResources(this.lblResult, "lblResult");
            this.lblResult.Name = "lblResult";
            //
            // lstResult
            //
            resources.ApplyResources(this.lstResult, "lstResult");
            this.lstResult.Name = "lstResult";
            this.lstResult.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lstResult_KeyPress);
            //
            // btnNext
            //
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Name = "btnNext";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            //
            // btnPrevious
            //
            resources.ApplyResources(this.btnPrevious, "btnPrevious");
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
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
            this.mnuMenu.MenuItems.Add(this.mnuDetail);
            this.mnuMenu.MenuItems.Add(this.mnuAdd);
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            //
            // mnuDetail
            //
            resources.ApplyResources(this.mnuDetail, "mnuDetail");
            this.mnuDetail.Click += new System.EventHandler(this.mnuDetail_Click);
            //
            // mnuAdd
            //
            resources.ApplyResources(this.mnuAdd, "mnuAdd");
            this.mnuAdd.Click += new System.EventHandler(this.mnuAdd_Click);
            //
            // VelsanixSearchPage
            //
            this.Controls.Add(this.pnlResult);
            this.Controls.Add(this.pnlWaitting);
            this.Controls.Add(this.pnlHeader);
            this.Name = "VelsanixSearchPage";
            resources.ApplyResources(this, "$this");
            this.pnlHeader.ResumeLayout(false);
            this.pnlResult.ResumeLayout(false);
            this.pnlWaitting.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
