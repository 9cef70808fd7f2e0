/*
 * Lets the user tick buddies in a checkbox tree built from the buddy list held by
 * VelsanixBuddyPage. Each group becomes a root node with one child per buddy nick. Checking a
 * group cascades to its children, and child checks keep m_arrBuddies in step. Choosing OK with
 * nothing selected shows a message and cancels the close. Callers read SelectedBuddies afterwards.
 */
using System;
using System.Windows.Forms;

using VelsaNix.Utilities;
using VelsaNix.Data;

namespace VelsaNix
{
    public class frmSelectBuddy : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.MenuItem mnuOK;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Label lblSelect;
        private System.Windows.Forms.TreeView tvBuddies;
        private System.Windows.Forms.ImageList imgListStatus;
        private System.ComponentModel.IContainer components = null;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSelectBuddy));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuOK = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.lblSelect = new System.Windows.Forms.Label();
            this.tvBuddies = new System.Windows.Forms.TreeView();
            this.imgListStatus = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuOK);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            //
            //mnuOK
            //
            resources.ApplyResources(this.mnuOK, "mnuOK");
            this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
            //
            //mnuCancel
            //
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            //
            //lblSelect
            //
            resources.ApplyResources(this.lblSelect, "lblSelect");
            this.lblSelect.Name = "lblSelect";
            //
            //tvBuddies
            //
            this.tvBuddies.CheckBoxes = true;
            resources.ApplyResources(this.tvBuddies, "tvBuddies");
            this.tvBuddies.Name = "tvBuddies";
            this.tvBuddies.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvBuddies_AfterCheck);
            // 
            // imgListStatus
            // 
            this.imgListStatus.Images.Clear();
            this.imgListStatus.Images.Add((System.Drawing.Image)(resources.GetObject("resource")));
            this.imgListStatus.Images.Add((System.Drawing.Image)(resources.GetObject("resource1")));
            this.imgListStatus.Images.Add((System.Drawing.Image)(resources.GetObject("resource2")));
            //
            //frmSelectBuddy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tvBuddies);
            this.Controls.Add(this.lblSelect);
            this.KeyPreview = true;
            this.Menu = this.mnuMain;
            this.MinimizeBox = false;
            this.Name = "frmSelectBuddy";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Holds nicks, not nodes, so the same nick in two groups shares one entry. The Contains
        /// checks keep duplicates out.
        /// </summary>
        readonly System.Collections.Generic.List<string> m_arrBuddies = new System.Collections.Generic.List<string>();
        public string[] SelectedBuddies
        {
            // ToArray returns a new array each time, so callers cannot change the selection
            // through it.
            get { return m_arrBuddies.ToArray(); }
        }

        public frmSelectBuddy()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the texts for VelsanixUtil.CurrentCulture replace
            // the ones ApplyResources set.
            UpdateLocale();

            PopularBuddyTree();
        }
        public void UpdateLocale()
        {

            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSelectBuddy));
            System.Globalization.CultureInfo culture = VelsanixUtil.CurrentCulture;

            lblSelect.Text = resources.GetString("lblSelect.Text", culture);
            mnuCancel.Text = resources.GetString("mnuCancel.Text", culture);
            mnuOK.Text = resources.GetString("mnuOK.Text", culture);
        }

        void PopularBuddyTree()
        {
            // Both the tree and the list are cleared so they start out consistent, with nothing
            // checked and nothing selected.
            tvBuddies.Nodes.Clear();
            m_arrBuddies.Clear();

            BuddyList buddyList = VelsaNix.Controls.VelsanixBuddyPage.GetInstance().BuddyList;

            foreach (Group g in buddyList.Groups)
            {
                TreeNode groupNode = new TreeNode(g.Name);
                tvBuddies.Nodes.Add(groupNode);

                foreach (Buddy b in g.Buddies)
                {
                    TreeNode buddyNode = new TreeNode(b.Nick);
                    groupNode.Nodes.Add(buddyNode);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancel never triggers this check. An OK with an empty selection keeps the form open.
            if (DialogResult == DialogResult.OK && m_arrBuddies.Count <= 0)
            {
                MessageBox.Show(VelsanixUtil.GetResString("frmSelectBuddy_sSelectionRequired"));
                e.Cancel = true;
            }
        }

        void mnuOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        void mnuCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        void tvBuddies_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (e.Node.Parent == null)
            {
                // Setting Checked on each child raises AfterCheck for it. That call goes to the
                // else branch and updates m_arrBuddies.
                foreach (TreeNode n in e.Node.Nodes)
                    n.Checked = e.Node.Checked;
            }
            else
            {
                // The node text is the buddy's nick, set in PopularBuddyTree.
                if (e.Node.Checked && !m_arrBuddies.Contains(e.Node.Text))
                    m_arrBuddies.Add(e.Node.Text);
                if (!e.Node.Checked && m_arrBuddies.Contains(e.Node.Text))
                    m_arrBuddies.Remove(e.Node.Text);
            }
        }
    }
}
