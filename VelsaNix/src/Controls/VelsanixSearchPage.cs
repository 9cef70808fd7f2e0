/*
 * Runs a paged buddy search inside a tab page. A search click trims the keyword, shows the waiting
 * panel and calls VelsanixOutService.Search. The reply comes back later through
 * OnSearchResultCount, which either shows an empty result or asks for page 1 through
 * GetResultPage. OnSearchResult then stores that page's buddies, and ShowResult fills the list.
 * SwitchState swaps the waiting and result panels and enables the navigation buttons from the
 * shared page counters. One instance is shared through Instance. ClosePage clears that instance,
 * so both callbacks do nothing once the page is closed.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Resources;
using System.Globalization;

using VelsaNix.Data;
using VelsaNix.Services;
using VelsaNix.Utilities;

using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;

namespace VelsaNix.Controls
{
    public class VelsanixSearchPage : TabPage, IVelsanixPage
    {
        #region Controls
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MainMenu mnuMain;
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
        #endregion

        /// <summary>
        /// Page label formats, where {0} is the one-based page being viewed and {1} is the total
        /// page count.
        /// </summary>
        private const string PAGEFMT_EN = "-- Page {0}/{1} --";
        private const string PAGEFMT_VN = "-- Trang {0}/{1} --";

        #region Singleton functions
        /// <summary>
        /// Created on first use by Instance and set back to null by ClosePage; the search callbacks
        /// return early while it is null.
        /// </summary>
        private static VelsanixSearchPage m_Instance;
        private CultureInfo culture;
        #endregion Singleton functions
        /// <summary>
        /// Total page count from the count callback; zero means the search found nothing.
        /// </summary>
        private int m_iTotalPages;
        /// <summary>
        /// One-based number of the page shown, converted from the zero-based Page in
        /// OnSearchResult.
        /// </summary>
        private int m_iViewingPage;
        /// <summary>
        /// Buddies of the current page only, replaced on every page reply.
        /// </summary>
        private Buddy[] m_aResult;

        #region Control methods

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

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixSearchPage));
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

        /// <summary>
        /// UpdateLocale runs before SwitchState so culture and the label texts are set first;
        /// SwitchState(false) with zero total pages starts with both navigation buttons disabled.
        /// </summary>
        protected VelsanixSearchPage()
        {
            InitializeComponent();

            UpdateLocale();
            SwitchState(false);
        }

        /// <summary>
        /// Get a new instance
        /// </summary>
        public static VelsanixSearchPage Instance
        {
            get
            {
                // There is no lock, so this assumes UI-thread access; after ClosePage the next
                // access builds a fresh page.
                if (m_Instance == null)
                {
                    m_Instance = new VelsanixSearchPage();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Update resources locale
        /// </summary>
        public void UpdateLocale()
        {
            ResourceManager resources = new ResourceManager(typeof(VelsanixSearchPage));
            // The culture stored here chooses the page label format and the no-result message, so
            // it must be set before any result is shown.
            culture = VelsanixUtil.CurrentCulture;

            this.Text = culture.Name == "en-AU" ? "TIm kiem" : culture.Name == "en-CA" ?"Tìm kiếm" : "Search";
            // Each text is looked up by its resource key for the stored culture; ResourceManager
            // falls back to neutral resources when a culture has no entry.
            lblResult.Text = resources.GetString("lblResult.Text", culture);
            lblSearch.Text = resources.GetString("lblSearch.Text", culture);
            lblWaitting.Text = resources.GetString("lblWaitting.Text", culture);
            mnuClose.Text = resources.GetString("mnuClose.Text", culture);
            mnuMenu.Text = resources.GetString("mnuMenu.Text", culture);
            mnuDetail.Text = resources.GetString("mnuDetail.Text", culture);
            mnuAdd.Text = resources.GetString("mnuAdd.Text", culture);
            btnSearch.Text = resources.GetString("btnSearch.Text", culture);
        }
        /// <summary>
        /// Get associated menu
        /// </summary>
        public MainMenu Menu
        {
            get
            {
                return this.mnuMain;
            }
        }
        /// <summary>
        /// Get associated CultureInfo
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return this.culture;
            }
        }

        /// <summary>
        /// Set focus to some where 
        /// </summary>
        public void SetFocus()
        {
            this.txtSearch.Focus();
        }

        /// <summary>
        /// Perform a graceful disposal
        /// </summary>
        public void ClosePage()
        {
            // The page is removed from its tab strip only when hosted in a TabControl; otherwise
            // it is just disposed.
            if (this.Parent is TabControl)
            {
                TabControl owner = (TabControl)this.Parent;
                // The first page is selected first: removing the selected last page fails under Mono.
                owner.SelectedIndex = 0;
                owner.TabPages.RemoveAt(owner.TabPages.IndexOf(this));
            }

            m_aResult = null;

            // Component.Dispose calls Dispose(true), which also disposes the designer components
            // container.
            base.Dispose();

            // Set instance to null after all disposal procedures have done.
            m_Instance = null;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Correct animation width & position
            // Keep size is 16 in Windows. 
            if (anmWaitting != null)
            {
                // As a worked case, if GetScaledDistance returns 32 on a page 240 wide, the
                // animation is 32 by 32 with its left edge at 120 - 16 = 104.
                int pixel = VelsanixUtil.GetScaledDistance(16, true);

                anmWaitting.Bounds = new Rectangle(this.Width / 2 - (pixel / 2), anmWaitting.Top, pixel, pixel);
            }
        }

        private void ShowDetails()
        {
            // With nothing selected, nothing is shown.
            if (this.lstResult.SelectedItem != null)
            {
                // The cast holds because ShowResult only adds Buddy objects to the list.
                Buddy currentBuddy = (Buddy)this.lstResult.SelectedItem;
                VelsanixUtil.ShowNotification(currentBuddy.ToHTMLString(), 6000, false);
            }
        }
        #endregion

        #region Event handlers
        private void mnuAdd_Click(object sender, EventArgs e)
        {
            // Opens the add-friend dialog for the selected buddy's nick, filled with the group
            // names from the buddy page; with no selection it does nothing.
            if (this.lstResult.SelectedItem != null)
            {
                Buddy currentBuddy = (Buddy)this.lstResult.SelectedItem;
                frmVelsanixAddFriend frm = frmVelsanixAddFriend.GetInstance();
                frm.IsMoving = false;
                frm.IsResponse = false;
                frm.BonusService = false;
                frm.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
                frm.SetContactName(currentBuddy.Nick);
                frm.ShowDialog();
            }
        }

        private void mnuDetail_Click(object sender, EventArgs e)
        {
            ShowDetails();
        }

        private void lstResult_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the Enter key, which arrives as a carriage return, opens the details.
            if (e.KeyChar == '\r')
            {
                ShowDetails();
            }
        }

        private void mnuClose_Click(object sender, EventArgs e)
        {
            ClosePage();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            // SwitchState disables this button on page 1 and Next on the last page, so button
            // clicks keep the page between 1 and the total.
            GetResultPage(this.m_iViewingPage - 1);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            GetResultPage(this.m_iViewingPage + 1);
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            // A keyword that is empty or only whitespace starts no search and leaves the page
            // interactive.
            string keyword = this.txtSearch.Text.Trim();
            if(keyword != string.Empty)
            {
                SwitchState(true);
                // The outcome arrives asynchronously through OnSearchResultCount.
                VelsanixOutService.Search(keyword);
            }
        }

        #endregion

        #region Implemented functions

        /// <summary>
        /// Search result page
        /// </summary>
        private void SwitchState(bool toWaitting)
        {
            // The waiting panel and the result panel are never visible at the same time.
            this.pnlWaitting.Visible = toWaitting;
            this.pnlResult.Visible = !toWaitting;
            // The chained assignment disables the menu and all search inputs while waiting and
            // enables them again afterwards.
            this.mnuMenu.Enabled = this.lblSearch.Enabled = this.txtSearch.Enabled = btnSearch.Enabled = !toWaitting;

            if (toWaitting)
            {
                anmWaitting.StartAnimation();
            }
            else
            {
                anmWaitting.StopAnimation();
            }

            if (!toWaitting)
            {
                // Without counts or results, both navigation buttons stay disabled and the page
                // checks below are skipped.
                if (m_iTotalPages == 0 || m_aResult == null)
                {
                    this.btnNext.Enabled = this.btnPrevious.Enabled = false;
                    return;
                }
            }


            // For example, on page 1 of 3 Next is enabled and Previous is disabled; on page 3 of 3
            // Next is disabled.
            this.btnNext.Enabled = m_iViewingPage == m_iTotalPages ? false : true;
            this.btnPrevious.Enabled = m_iViewingPage == 1 ? false : true;
        }

        private void ShowNoResult()
        {
            // English arrives as the specific culture "en-US" and gets the English format; the
            // Vietnamese cultures use the Vietnamese one. With no results the label reads "Page 0/0".
            this.lblResult.Text = string.Format(culture.Name == "en-US" ? PAGEFMT_EN : PAGEFMT_VN, 0, 0);
            // Clears the previous search's buddies so the "0/0" label matches an empty list.
            this.lstResult.Items.Clear();

            SwitchState(false);
        }

        private void ShowResult()
        {
            // For example, page 2 of 5 in English reads "-- Page 2/5 --".
            this.lblResult.Text = string.Format(culture.Name == "en-US" ? PAGEFMT_EN : PAGEFMT_VN, this.m_iViewingPage, this.m_iTotalPages);
            this.lstResult.Items.Clear();

            if (m_aResult != null)
            {
                foreach (Buddy buddy in m_aResult)
                {
                    // The ListBox shows each Buddy through its ToString because no display member
                    // is set.
                    this.lstResult.Items.Add(buddy);
                }
            }

            SwitchState(false);
        }

        /// <summary>
        /// Pages here are one-based and the service's are zero-based, so page 1 is requested as
        /// SearchNext(0).
        /// </summary>
        private void GetResultPage(int page)
        {
            SwitchState(true);
            VelsanixOutService.SearchNext(page - 1);
        }

        #endregion

        #region Implemented IVelsanixTabPage
        public void OnSearchResultCount(object count, EventArgs e)
        {
            if (m_Instance == null) return;
            
            // The count arrives boxed; the unboxing cast throws InvalidCastException if it is not
            // an int.
            this.m_iTotalPages = (int)count;

            if (this.m_iTotalPages == 0)
            {
                // The message box blocks until dismissed, and only then is the list cleared.
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixSearchPage_sNoResult", culture));
                ShowNoResult();
                return;
            }

            // Asking for the first page shows the waiting state again until OnSearchResult
            // arrives.
            this.GetResultPage(1);
        }

        public void OnSearchResult(object searchRet, EventArgs e)
        {
            if (m_Instance == null) return;

            TabManager.SearchResult ret = (TabManager.SearchResult)searchRet;

            this.m_aResult = ret.Buddies;
            // Page is zero-based in the reply, so Page 0 becomes viewing page 1.
            this.m_iViewingPage = ret.Page + 1;

            ShowResult();
        }

        #endregion
    }
}
