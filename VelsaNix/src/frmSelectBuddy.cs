/*
 * Shows the buddy page's groups as a tree of check boxes and collects the nicks of the checked
 * buddies. The constructor builds the controls, swaps in the texts for the current culture, and
 * then fills the tree once from the buddy list. tvBuddies_AfterCheck keeps m_arrBuddies in step
 * with the check boxes, and a group check spreads to its children. The OK item sets DialogResult,
 * and OnClosing keeps the form open while the selection is empty. Callers read SelectedBuddies
 * after the dialog returns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using VelsaNix.Controls;
using VelsaNix.Data;
using VelsaNix.Utilities;

namespace VelsaNix
{
    /// <summary>
    /// Lets the user select buddies from the buddy list.
    /// </summary>
    public class frmSelectBuddy : System.Windows.Forms.Form
    {        
        /// <summary>
        /// Holds nicks as strings rather than tree nodes, so the same buddy under two groups
        /// collapses to one entry. Only tvBuddies_AfterCheck adds or removes entries.
        /// </summary>
        private readonly List<string> m_arrBuddies = new List<string>();
        /// <summary>
        /// Returns a copy, so callers cannot change the selection.
        /// </summary>
        public string[] SelectedBuddies
        {
            get
            {
                return m_arrBuddies.ToArray();
            }
        }

        public frmSelectBuddy()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Runs after InitializeComponent because it overwrites the texts that ApplyResources
            // set there, and before that call the controls do not exist yet.
            this.UpdateLocale();

            // The tree shows the buddy list as it is when the form is built. Later changes to that
            // list are not picked up.
            this.PopularBuddyTree();
        }
        public void UpdateLocale()
        {
            // Replaces the designer-applied texts with the ones for VelsanixUtil.CurrentCulture.
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager(typeof(frmSelectBuddy));
            System.Globalization.CultureInfo Culture = VelsanixUtil.CurrentCulture;

            this.lblSelect.Text = manager.GetString("lblSelect.Text", Culture);
            this.mnuCancel.Text = manager.GetString("mnuCancel.Text", Culture);
            this.mnuOK.Text = manager.GetString("mnuOK.Text", Culture);                        
        }
        private void PopularBuddyTree()
        {
            // First clear treeview
            this.tvBuddies.Nodes.Clear();
            // The selection is cleared together with the tree so it never names a node that is no
            // longer shown.
            this.m_arrBuddies.Clear();

            BuddyList buddyList = VelsanixBuddyPage.GetInstance().BuddyList;
            // Groups and buddies keep the list's order. A group with no buddies still gets a root
            // node, and checking it adds nothing to the selection.
            foreach (Group group in buddyList.Groups)
            {
                TreeNode groupNode = new TreeNode(group.Name);
                this.tvBuddies.Nodes.Add(groupNode);

                foreach (Buddy buddy in group.Buddies)
                {
                    TreeNode buddyNode = new TreeNode(buddy.Nick);
                    groupNode.Nodes.Add(buddyNode);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // OK with nothing selected shows a message and keeps the dialog open. Cancel always
            // closes.
            if (this.DialogResult == DialogResult.OK && this.m_arrBuddies.Count <= 0)
            {
                MessageBox.Show(VelsanixUtil.GetResString("frmSelectBuddy_sSelectionRequired"));
                e.Cancel = true;
            }
        }
        	

        #region Events Handler

        private void mnuOK_Click(object sender, System.EventArgs e)
        {
            // When the form is shown with ShowDialog, setting DialogResult starts closing it,
            // which runs the empty-selection check in OnClosing.
            this.DialogResult = DialogResult.OK;
        }

        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel skips that check and leaves m_arrBuddies as it was, so callers should test
            // the dialog result before they use SelectedBuddies.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Only leaf nodes (buddies) reach m_arrBuddies. Checking a group sets each child's
        /// Checked, which raises this handler again for every child, so the whole group is added or
        /// removed.
        /// </summary>
        private void tvBuddies_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // The tree has only two levels, so a root node is a group and any node with a parent
            // is a buddy.
            if (e.Node.Parent == null)
            {
                foreach (TreeNode childNode in e.Node.Nodes)
                {                    
                    // Unchecking a group also unchecks every child, which drops buddies that were
                    // picked one by one under it. Checking a single buddy never checks its group.
                    childNode.Checked = e.Node.Checked;
                }                
            }
            else
            {
                // A nick is stored once even if it sits under several groups, so unchecking any
                // copy removes it.
                if (e.Node.Checked && !this.m_arrBuddies.Contains(e.Node.Text))
                {
                    this.m_arrBuddies.Add(e.Node.Text);
                }
                
                if (!e.Node.Checked && this.m_arrBuddies.Contains(e.Node.Text))
                {
                    this.m_arrBuddies.Remove(e.Node.Text);
                }
            }
        }
        #endregion



        #region Windows Form Designer generated code
        private IContainer components;
        private MainMenu mnuMain;
        private MenuItem mnuOK;
        private MenuItem mnuCancel;
        private Label lblSelect;
        private TreeView tvBuddies;
        private ImageList imgListStatus;        		

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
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
            // lblSelect
            // 
            resources.ApplyResources(this.lblSelect, "lblSelect");
            this.lblSelect.Name = "lblSelect";
            // 
            // tvBuddies
            // 
            this.tvBuddies.CheckBoxes = true;
            resources.ApplyResources(this.tvBuddies, "tvBuddies");
            this.tvBuddies.Name = "tvBuddies";
            this.tvBuddies.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvBuddies_AfterCheck);
            // 
            // imgListStatus
            // 
            this.imgListStatus.Images.Clear();
            this.imgListStatus.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imgListStatus.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imgListStatus.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            // 
            // frmSelectBuddy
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
        #endregion                          
    }
}
