/*
 * Builds a tab page where the user types a message and ticks contact groups in a flat checkbox
 * tree, then sends the trimmed message to each ticked group and removes the page from its tab
 * control. The constructor creates the controls, applies localized text and fills the tree with
 * group names taken from the buddy page instance. Check events keep m_aGroups in step with the
 * ticks, and the Send handler reads that list. Send and Cancel both end in ClosePage.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Resources;
using System.Collections.Generic;
using System.Globalization;
using GDIPlusLib.ControlPlus;
using VelsaNix.Utilities;
using VelsaNix.Data;
using VelsaNix.Services;

namespace VelsaNix.Controls
{
    /// <summary>
    /// Sends one text message to every contact group the user ticks, then closes.
    /// </summary>
    public class VelsanixBroadcastPage : TabPage, IVelsanixPage
    { 
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.Label lblText;
        private TextBoxPlus txtText;
        private System.Windows.Forms.Label lblGroups;
        private System.Windows.Forms.TreeView tvGroups;
        private System.Windows.Forms.MenuItem mnuSend;
        private System.Windows.Forms.MenuItem mnuCancel;
        private CultureInfo culture;

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The resx values set the layout and the first text. UpdateLocale later overwrites the
        /// labels and menu text for the current culture.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixBroadcastPage));
            this.lblText = new System.Windows.Forms.Label();
            this.txtText = new TextBoxPlus();
            this.lblGroups = new System.Windows.Forms.Label();
            this.tvGroups = new System.Windows.Forms.TreeView();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuSend = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // lblText
            // 
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            // 
            // txtText
            // 
            resources.ApplyResources(this.txtText, "txtText");
            this.txtText.Name = "txtText";
            // 
            // lblGroups
            // 
            resources.ApplyResources(this.lblGroups, "lblGroups");
            this.lblGroups.Name = "lblGroups";
            // 
            // tvGroups
            // 
            resources.ApplyResources(this.tvGroups, "tvGroups");
            this.tvGroups.CheckBoxes = true;
            this.tvGroups.Name = "tvGroups";
            this.tvGroups.ShowLines = false;
            this.tvGroups.ShowPlusMinus = false;
            this.tvGroups.ShowRootLines = false;
            this.tvGroups.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvGroups_AfterCheck);
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuSend);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            // 
            // mnuSend
            // 
            resources.ApplyResources(this.mnuSend, "mnuSend");
            this.mnuSend.Click += new System.EventHandler(this.mnuSend_Click);
            // 
            // mnuCancel
            // 
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // VelsanixBroadcastPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tvGroups);
            this.Controls.Add(this.lblGroups);
            this.Controls.Add(this.txtText);
            this.Controls.Add(this.lblText);
            this.Name = "VelsanixBroadcastPage";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Names of the ticked groups, without duplicates. tvGroups_AfterCheck keeps this list in
        /// step with the tree checkboxes.
        /// </summary>
        readonly List<string> m_aGroups = new List<string>();

        public VelsanixBroadcastPage()
        {    
            InitializeComponent();
            // UpdateLocale must follow InitializeComponent because it writes to controls created
            // there. It also sets the culture field that the Culture property returns.
            UpdateLocale();
            PopularTree();
        }

        public void UpdateLocale()
        {
            // Calling this again after VelsanixUtil.CurrentCulture changes relabels the page for
            // the new culture.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(VelsanixBroadcastPage));
            culture = VelsanixUtil.CurrentCulture;
            // The title is chosen by exact culture name, and any other culture gets "Broadcast".
            this.Text = (culture.Name == "en-AU") ? "Gui tin" :
                (culture.Name == "en-CA") ? "Gửi tin" : "Broadcast";
            lblGroups.Text = rm.GetString("lblGroups.Text", culture);
            lblText.Text = rm.GetString("lblText.Text", culture);
            mnuCancel.Text = rm.GetString("mnuCancel.Text", culture);
            mnuSend.Text = rm.GetString("mnuSend.Text", culture);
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
            this.txtText.Focus();
        }

        public void ClosePage()
        {
            if (this.Parent is TabControl)
            {
                TabControl tc = (TabControl)this.Parent;
                // The first page is selected first: removing the selected last page fails under Mono.
                tc.SelectedIndex = 0;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }
            // Dispose runs even when the parent is not a TabControl, so the page is disposed
            // whether or not it was removed from a tab strip.
            base.Dispose();
        }

        #endregion

        private void PopularTree()
        {
            string[] names = VelsanixBuddyPage.GetInstance().GetGroupNames();
            // Clearing first stops repeated calls from adding duplicate nodes; each group becomes
            // one flat root node.
            tvGroups.Nodes.Clear();
            foreach (string name in names)
            {
                tvGroups.Nodes.Add(name);
            }
        }

        private void mnuSend_Click(object sender, EventArgs e)
        {
            // For example, the text "  hi  " with two groups ticked sends "hi" once to each group
            // and then closes the page.
            string s = this.txtText.Text.Trim();
            // Nothing is sent and the page stays open when the trimmed text is empty or no group
            // is ticked.
            if (s != string.Empty && m_aGroups.Count > 0)
            {
                foreach (string g in m_aGroups)
                {
                    // One send per group, in the order the groups were ticked.
                    VelsanixOutService.SendChatGroup(g, s);
                }
                Close();
            }
        }

        private void Close()
        {
            ClosePage();
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // Cancel closes the page without sending anything, and the ticked list is dropped
            // along with the page.
            Close();
        }

        private void tvGroups_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Groups are tracked by node text. If two nodes share a name they share one list
            // entry, so unticking either one removes it.
            string name = e.Node.Text;
            // The Contains checks make repeated check events harmless.
            if (e.Node.Checked && !m_aGroups.Contains(name))
            {
                m_aGroups.Add(name);
            }
            if (!e.Node.Checked && (m_aGroups.Contains(name)))
            {
                m_aGroups.Remove(name);
            }
        }
    }
}
