/*
 * Provides one shared add-contact dialog for two contact kinds. BonusService picks type 0, which
 * is checked against YahooBuddyPage and sent directly, or type 1, which is checked against
 * VelsanixBuddyPage and sent either as a new request or as an accepted response. Callers get the
 * form from GetInstance, set the nick, groups and flags, call ShowDialog and read ContactName and
 * NewGroupName after an OK. While a request is sent, the waiting panel with its animation replaces
 * the input panel. Closing resets the fields and drops the shared instance, so the next
 * GetInstance builds a new form.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
namespace VelsaNix
{
    public class frmVelsanixAddFriend : Form
    {
        #region "   Design Code    "

        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
	        if (disposing && (components != null)){
		        components.Dispose();
	        }
	        base.Dispose(disposing);
        }
        private MainMenu mnuMain;
        private System.Windows.Forms.Panel pnlWaitting;
        private GDIPlusLib.OpenNetCF.AnimateCtl anmAdding;
        private Label lblAdding;
        private Panel pnlAddFriend;
        private ComboBox cmbGroupName;
        private Label lblGroup;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtNick;
        private Label lblNick;
        private MenuItem mnuAdd;
        private MenuItem mnuCancel;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmVelsanixAddFriend));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuAdd = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.anmAdding = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblAdding = new System.Windows.Forms.Label();
            this.pnlAddFriend = new System.Windows.Forms.Panel();
            this.cmbGroupName = new System.Windows.Forms.ComboBox();
            this.lblGroup = new System.Windows.Forms.Label();
            this.txtNick = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.lblNick = new System.Windows.Forms.Label();
            this.pnlWaitting.SuspendLayout();
            this.pnlAddFriend.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuAdd);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            // 
            // mnuAdd
            // 
            resources.ApplyResources(this.mnuAdd, "mnuAdd");
            this.mnuAdd.Click += new System.EventHandler(this.mnuAdd_Click);
            // 
            // mnuCancel
            // 
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // pnlWaitting
            // 
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.BackColor = System.Drawing.Color.Transparent;
            this.pnlWaitting.Controls.Add(this.anmAdding);
            this.pnlWaitting.Controls.Add(this.lblAdding);
            this.pnlWaitting.Name = "pnlWaitting";
            // 
            // anmAdding
            // 
            resources.ApplyResources(this.anmAdding, "anmAdding");
            this.anmAdding.DelayInterval = 100;
            this.anmAdding.FrameWidth = 16;
            this.anmAdding.Name = "anmAdding";
            // 
            // lblAdding
            // 
            resources.ApplyResources(this.lblAdding, "lblAdding");
            this.lblAdding.Name = "lblAdding";
            // 
            // pnlAddFriend
            // 
            resources.ApplyResources(this.pnlAddFriend, "pnlAddFriend");
            this.pnlAddFriend.BackColor = System.Drawing.Color.Transparent;
            this.pnlAddFriend.Controls.Add(this.cmbGroupName);
            this.pnlAddFriend.Controls.Add(this.lblGroup);
            this.pnlAddFriend.Controls.Add(this.txtNick);
            this.pnlAddFriend.Controls.Add(this.lblNick);
            this.pnlAddFriend.Name = "pnlAddFriend";
            // 
            // cmbGroupName
            // 
            resources.ApplyResources(this.cmbGroupName, "cmbGroupName");
            this.cmbGroupName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cmbGroupName.Name = "cmbGroupName";
            // 
            // lblGroup
            // 
            resources.ApplyResources(this.lblGroup, "lblGroup");
            this.lblGroup.Name = "lblGroup";
            // 
            // txtNick
            // 
            resources.ApplyResources(this.txtNick, "txtNick");
            this.txtNick.Name = "txtNick";
            // 
            // lblNick
            // 
            resources.ApplyResources(this.lblNick, "lblNick");
            this.lblNick.Name = "lblNick";
            // 
            // frmVelsanixAddFriend
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.pnlAddFriend);
            this.Controls.Add(this.pnlWaitting);
            this.Menu = this.mnuMain;
            this.Name = "frmVelsanixAddFriend";
            this.pnlWaitting.ResumeLayout(false);
            this.pnlAddFriend.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region "   Private Variables    "

        /// <summary>
        /// Captured once in the constructor from the app's current culture; a culture change only
        /// reaches a form built after this one closes.
        /// </summary>
        private readonly CultureInfo culture;
        private static frmVelsanixAddFriend m_Instance;
        /// <summary>
        /// When set, Add only returns OK with the captured nick and group and sends nothing.
        /// </summary>
        private bool m_IsMoving;
        private string m_sNewGroup;
        private string m_sContactName;
        private bool m_bBonusService;
        private bool m_bIsResponse;
        #endregion
        #region "   Public properties    "
        /// <summary>
        /// IsMoving and IsResponse both drive txtNick.Enabled, so whichever is set last decides;
        /// YahooBuddyPage sets both false, leaving the box editable.
        /// </summary>
        public bool IsMoving
        {
            get { return m_IsMoving; }
            set 
            { 
                m_IsMoving = value;
                txtNick.Enabled = !value;
            }
        }
        public bool IsResponse
        {
            get { return m_bIsResponse; }
            set
            {
                m_bIsResponse = value;
                txtNick.Enabled = !value;
            }
        }
        /// <summary>
        /// Filled only when Add is pressed, so it stays null if the form is cancelled first.
        /// </summary>
        public string NewGroupName
        {
            get { return m_sNewGroup; }
        }
        public bool BonusService
        {
            set { m_bBonusService = value; }
            get { return m_bBonusService; }
        }
        /// <summary>
        /// Trimmed and lowercased when Add is pressed: " Alice " becomes "alice".
        /// </summary>
        public string ContactName
        {
            get { return m_sContactName; }
        }
        #endregion
        #region "   Constructors    "

        /// <summary>
        /// Starts on the input panel with the animation stopped.
        /// </summary>
        protected frmVelsanixAddFriend()
        {
            this.culture = VelsaNix.Utilities.VelsanixUtil.CurrentCulture;
            InitializeComponent();
            UpdateLocale();
            Waitting2Add();
        }
        #endregion
        #region "   Public Methods    "

        public static frmVelsanixAddFriend GetInstance()
        {
            if (m_Instance == null) m_Instance = new frmVelsanixAddFriend();
            return frmVelsanixAddFriend.m_Instance;
        }
        public void UpdateLocale()
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(frmVelsanixAddFriend));
            this.lblAdding.Text = rm.GetString("lblAdding.Text", this.culture);
            this.lblGroup.Text = rm.GetString("lblGroup.Text", this.culture);
            this.lblNick.Text = rm.GetString("lblNick.Text", this.culture);
            this.mnuAdd.Text = rm.GetString("mnuAdd.Text", this.culture);
            this.mnuCancel.Text = rm.GetString("mnuCancel.Text", this.culture);
        }
        #endregion


        /// <summary>
        /// Centres the animation horizontally in the waiting panel and keeps its top: a panel width
        /// of 240 and an animation width of 16 give x = 112.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            anmAdding.Location = new Point(pnlWaitting.ClientSize.Width/2 - anmAdding.Width/2,anmAdding.Top);
        }

        /// <summary>
        /// Any close, including one after OK, clears the nick, returns to the input panel and drops
        /// the shared instance.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            txtNick.Text = string.Empty;
            Waitting2Add();
            m_Instance = null;
            base.OnClosing(e);
        }

        #region "   Form's event handlers    "
        private void mnuAdd_Click(object sender, EventArgs e)
        {
            m_sContactName = txtNick.Text.Trim().ToLower();
            m_sNewGroup = cmbGroupName.Text.Trim();
            // A move skips validation and service calls; otherwise BonusService true maps to type
            // 0 and false to type 1.
            if (IsMoving)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
                AddFriend(m_sContactName, m_sNewGroup, m_bBonusService ? 0 : 1);
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // Cancel always sends a declined response with empty group and nick, even when the
            // form was opened for a plain add.
            VelsaNix.Services.VelsanixOutService.RespondAddFriend(false,string.Empty,string.Empty);
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion
        #region "   Private Methods    "
        /// <summary>
        /// type 1 searches VelsanixBuddyPage; any other value searches the Yahoo page.
        /// </summary>
        private static bool IsAlreadyAdded(string sNick, int type)
        {
            if (type == 1)
                return VelsaNix.Controls.VelsanixBuddyPage.GetInstance().FindBuddy(sNick);
            else
                return VelsaNix.Controls.YahooBuddyPage.Instance.FindBuddy(sNick);
        }

        /// <summary>
        /// An empty nick or group, or an existing contact, gets an error box and leaves the form
        /// open with focus on the nick. Otherwise the waiting panel shows; type 0 sends the add,
        /// confirms it and closes with OK.
        /// </summary>
        private void AddFriend(string sNick, string sGroup, int type)
        {
            if (sNick == string.Empty || sGroup == string.Empty)
            {
                MessageBox.Show(Utilities.VelsanixUtil.GetResString("frmAddFriend_sEmptyFields", culture), Utilities.VelsanixUtil.GetResString("General_sError", culture),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                txtNick.Focus();
            }
            else if (IsAlreadyAdded(sNick,type))
            {
                MessageBox.Show(Utilities.VelsanixUtil.GetResString("frmAddFriend_sAlreadyAdd", culture), Utilities.VelsanixUtil.GetResString("General_sError", culture),
                            MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                txtNick.Focus();
            }
            else
            {
                Add2Waitting();
                if (type == 0)
                {
                    VelsaNix.Services.VelsanixOutService.AddFriend(sNick, sGroup, type);
                    MessageBox.Show(Utilities.VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), Utilities.VelsanixUtil.GetResString("General_sVelsanix", culture));
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // For type 1 the request and the local insert happen only when the list lacks
                    // the nick; the form still closes with OK either way.
                    if (!VelsaNix.Controls.VelsanixBuddyPage.GetInstance().BuddyList.IsBuddyExist(sNick))
                    {
                        // IsResponse true answers a pending request with acceptance instead of
                        // sending a new one.
                        if (!m_bIsResponse)
                            VelsaNix.Services.VelsanixOutService.AddFriend(sNick, sGroup, type);
                        else
                            VelsaNix.Services.VelsanixOutService.RespondAddFriend(true, sGroup, sNick);
                        VelsaNix.Data.Buddy bd = new VelsaNix.Data.Buddy(sNick, string.Empty, string.Empty, string.Empty, VelsaNix.Data.BuddyStatus.STATUS_OFFLINE, string.Empty);
                        bd.GroupName = sGroup;
                        // The local entry starts offline in the chosen group and is passed to the
                        // page as if the service had confirmed it.
                        VelsaNix.Controls.VelsanixBuddyPage.GetInstance().OnAddFriendSuccess(bd, null);
                        MessageBox.Show(Utilities.VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), Utilities.VelsanixUtil.GetResString("General_sVelsanix", culture));
                    }
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }

        }
        /// <summary>
        /// Called at construction and on close, so a reused form always opens on the editable input
        /// panel.
        /// </summary>
        private void Waitting2Add()
        {
            this.anmAdding.StopAnimation();
            this.pnlAddFriend.Visible = true;
            this.pnlWaitting.Visible = false;
            this.txtNick.Focus();
        }
        private void Add2Waitting()
        {
            this.anmAdding.StartAnimation();
            this.pnlWaitting.Visible = true;
            this.pnlAddFriend.Visible = false;
        }
        #endregion
        #region "   Public Methods    "

        public void SetGroupList(string[] aGroups)
        {
            // Replaces the existing items; the combo keeps its editable text box, so a group name
            // not in the list can still be typed.
            cmbGroupName.Items.Clear();
            foreach (string sGroup in aGroups)
                cmbGroupName.Items.Add(sGroup);
        }

        public void SetContactName(string sNick)
        {
            txtNick.Text = sNick;
        }

        public void SetGroupName(string sGroup)
        {
            cmbGroupName.Text = sGroup;
        }
        /// <summary>
        /// Confirms success and closes without setting DialogResult.
        /// </summary>
        public void OnAddFriendSuccess(object sender, EventArgs e)
        {
            MessageBox.Show(Utilities.VelsanixUtil.GetResString("frmAddFriend_sAddFriendSuccess", culture), Utilities.VelsanixUtil.GetResString("General_sVelsanix", culture));
            Close();
        }
        #endregion
    }
}
