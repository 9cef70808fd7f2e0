/*
 * Edit-profile tab page for a Windows CE device, kept as a single lazily created instance, that
 * lets the user change the full name, optionally the password, and a phone number. ChangeProfile
 * checks the password fields, sends a change request for each changed item through
 * VelsanixOutService, and swaps the form for a busy panel. OnChangeRespone is expected to be
 * called once per answer; it counts answers against m_iRequestSent and, once all are in, either
 * reports success and closes or reports failure and returns to the form. Close removes the page
 * from its parent TabControl, disposes it and clears the singleton, so the next Instance access
 * builds a new page.
 */
using System;
using System.Windows.Forms;
using VelsaNix.Managers;
using VelsaNix.Services;
using VelsaNix.Utilities;
using System.Net.Sockets;
using GDIPlusLib.ControlPlus;
using System.Globalization;
using System.Resources;
using VelsaNix.Properties;
using Microsoft.WindowsCE.Forms;

namespace VelsaNix.Controls
{
    public class VelsanixEditProfilePage : System.Windows.Forms.TabPage, IVelsanixPage
    {
        #region Singleton
        /// <summary>
        /// Cleared by Close, so a closed page is not handed out again; Instance then builds a new
        /// one, which rereads the buddy page's full name.
        /// </summary>
        private static VelsanixEditProfilePage m_Instance;
        public static VelsanixEditProfilePage Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new VelsanixEditProfilePage();
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// Failure flag for a round: any false response clears it, and it is set back to true only
        /// after a failed round has been reported.
        /// </summary>
        bool isOK = true;

        /// <summary>
        /// Protected, so pages come only from Instance. The name box starts with the buddy page's
        /// current full name, and SwitchState(false) shows the form with the busy animation
        /// stopped.
        /// </summary>
        protected VelsanixEditProfilePage()
        {
            InitializeComponent();
            anmChanging.Image = Resources.busy;
            this.UpdateLocale();
            txtFullName.Text = VelsanixBuddyPage.GetInstance().FullName; 
            SwitchState(false);
            
        }
        #endregion
        /// <summary>
        /// Number of answers the current round waits for. Each ChangeProfile call recounts it from
        /// zero, and OnChangeRespone compares m_iResponeCount against it.
        /// </summary>
        int m_iRequestSent = 0;
        int m_iResponeCount = 0;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (this.anmChanging != null)
            {
                // Keeps the busy animation a scaled 16-pixel square centred horizontally at its
                // current top; e.g. a width of 240 and a scaled size of 16 put its left edge at
                // 112. The null check covers resizes raised before InitializeComponent has created
                // the control.
                int iSize = VelsanixUtil.GetScaledDistance(16);
                this.anmChanging.Bounds = new System.Drawing.Rectangle((this.Width / 2 - iSize / 2), this.anmChanging.Top, iSize, iSize);
            }
        }

        #region IVelsanixPage Members
        CultureInfo culture;
        public void UpdateLocale()
        {
            // Reads each label and menu caption from this type's resources for
            // VelsanixUtil.CurrentCulture and stores that culture, which Culture and the later
            // message boxes use. Only the tab title comes from literals chosen by culture name,
            // with Edit Profile for any other culture.
            ResourceManager resManager = new ResourceManager(typeof(VelsanixEditProfilePage));
            culture = VelsanixUtil.CurrentCulture;
            this.Text = (culture.Name == "en-AU" ? "Sua ho so" : culture.Name == "en-CA" ? "Sửa hồ sơ" : "Edit Profile");
            this.llblChangePass.Text = resManager.GetString("llblChangePass.Text", culture);
            this.lblChanging.Text = resManager.GetString("lblChanging.Text", culture);
            this.lblNewPass.Text = resManager.GetString("lblNewPass.Text", culture);
            this.lblNick.Text = resManager.GetString("lblNick.Text", culture);
            this.lblOldPass.Text = resManager.GetString("lblOldPass.Text", culture);
            this.lblPhoneHint.Text = resManager.GetString("lblPhoneHint.Text", culture);
            this.lblPhoneNum.Text = resManager.GetString("lblPhoneNum.Text", culture);
            this.lblRetype.Text = resManager.GetString("lblRetype.Text", culture);
            this.mnuCancel.Text = resManager.GetString("mnuCancel.Text", culture);
            this.mnuChange.Text = resManager.GetString("mnuChange.Text", culture);
        }

        public MainMenu Menu
        {
            get { return this.mnuMain; }
        }

        public CultureInfo Culture
        {
            get { return culture; }
        }
        public void SetFocus()
        {
            // Focus goes to the name box only while the form, and not the busy panel, is showing.
            if (this.pnlEditProfile.Visible)
            {
                this.txtFullName.Focus();
            }
        }

        public void ClosePage()
        {
            this.Close();
        }
        #endregion

        #region Local Events
        private void inpPanel_EnabledChanged(object sender, EventArgs e)
        {
            // While the soft input panel is up, the form shrinks to the visible desktop height so
            // the keyboard does not cover it; otherwise it fills the page.
            this.pnlEditProfile.Height = this.inpPanel.Enabled ?
                this.inpPanel.VisibleDesktop.Height :
                this.Height;
        }

        private void llblChangePass_Click(object sender, EventArgs e)
        {
            // Toggling this panel also decides whether ChangeProfile validates and sends a
            // password change.
            this.pnlPass.Visible = !this.pnlPass.Visible;
        }

        private void mnuChange_Click(object sender, EventArgs e)
        {
            ChangeProfile();
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Local functions
        /// <summary>
        /// Clears the password boxes, detaches the page from a parent TabControl, disposes the
        /// input panel and the page, and clears the singleton. The page cannot be used afterwards;
        /// callers must go through Instance again.
        /// </summary>
        void Close()
        {
            this.SwitchState(false);
            this.txtOldPass.Text = this.txtNewPass.Text = this.txtRetypePass.Text = string.Empty;
            if (this.Parent is TabControl)
            {
                TabControl mainTabs = this.Parent as TabControl;
                mainTabs.TabPages.RemoveAt(mainTabs.TabPages.IndexOf(this));
            }
            inpPanel.Dispose();
            m_Instance = null;
            base.Dispose();
        }

        /// <summary>
        /// Shows exactly one of the busy panel and the form, and starts or stops the animation to
        /// match.
        /// </summary>
        void SwitchState(bool toChanging)
        {
            if (toChanging)
            {
                this.anmChanging.StartAnimation();
            }
            else
            {
                this.anmChanging.StopAnimation();
            }
            this.pnlChanging.Visible = toChanging;
            this.pnlEditProfile.Visible = !toChanging;
        }

        void ChangeProfile()
        {
            string newFullname = this.txtFullName.Text;
            string strOldPass = string.Empty;
            string strNewPass = string.Empty;
            string phonenum = this.txtPhoneNum.Text;
            if (this.pnlPass.Visible)
            {
                // With the password panel open, a new password that is empty or differs from the
                // retyped one stops the method before anything is sent, and the page stays on the
                // form.
                if (this.txtNewPass.Text != this.txtRetypePass.Text || this.txtNewPass.Text == string.Empty)
                {
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixEditProfilePage_sInvalidPass", culture),
                        VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1);
                    this.txtOldPass.Focus();
                    return;
                }
                strOldPass = this.txtOldPass.Text;
                strNewPass = this.txtNewPass.Text;
            }

            // Each request answered through OnChangeRespone adds one. The name is sent only when
            // it differs from the buddy page's name, with empty password parts, and a password
            // change is sent with an empty name; e.g. a new name plus a password makes the count
            // 2.
            m_iRequestSent = 0;
            if (VelsanixBuddyPage.GetInstance().FullName != newFullname)
            {
                m_iRequestSent++;
                VelsanixOutService.SendChangeInfo(newFullname, "", "");
            }

            if (this.pnlPass.Visible)
            {
                m_iRequestSent++;
                VelsanixOutService.SendChangeInfo("", strOldPass, strNewPass);
            }

            // A non-empty phone number is sent on its own and is not added to the count.
            if (phonenum != string.Empty)
            {
                VelsanixOutService.SendChangePhoneNumber(phonenum);
            }

            // With nothing counted there is no reply to wait for, so the page closes at once;
            // otherwise the busy panel stays until every counted response arrives.
            if (m_iRequestSent > 0)
            {
                this.SwitchState(true);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Event-handler shaped: the sender argument carries the outcome and must be a boxed bool,
        /// or the cast throws.
        /// </summary>
        public void OnChangeRespone(object success, EventArgs e)
        {
            m_iResponeCount++;
            if (!(bool)success)
            {
                isOK = false;
            }

            // Acts only when the count reaches the number sent; e.g. with 2 sent, the first call
            // only records its outcome and the second shows the result.
            if (m_iResponeCount == m_iRequestSent)
            {
                m_iResponeCount = 0;

                if (isOK)
                {
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixEditProfilePage_sChangeSuccess", culture), VelsanixUtil.GetResString("General_sVelsanix", culture));
                    // The name is written back only once the server took it; a cancel or failure keeps
                    // the old one.
                    VelsanixBuddyPage.GetInstance().FullName = this.txtFullName.Text;
                    this.Close();
                }
                else
                {
                    // Reset before the message so the next round starts clean, and the form comes
                    // back so the user can edit and try again.
                    isOK = true;
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixEditProfilePage_sChangeFail", culture),
                        VelsanixUtil.GetResString("General_sError", culture),
                        MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1);
                    this.SwitchState(false);
                    this.txtFullName.Focus();
                } 
            }
        }
        #endregion

        #region Form Designer Generated Code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.Panel pnlEditProfile;
        private TextBoxPlus txtFullName;
        private System.Windows.Forms.Label lblNick;
        private System.Windows.Forms.MenuItem mnuChange;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Panel pnlChanging;
        private GDIPlusLib.OpenNetCF.AnimateCtl anmChanging;
        private System.Windows.Forms.Label lblChanging;
        private Microsoft.WindowsCE.Forms.InputPanel inpPanel;
        private System.Windows.Forms.Label lblPhoneHint;
        private System.Windows.Forms.LinkLabel llblChangePass;
        private System.Windows.Forms.Panel pnlPass;
        private System.Windows.Forms.Label lblOldPass;
        private TextBoxPlus txtOldPass;
        private System.Windows.Forms.Label lblNewPass;
        private System.Windows.Forms.Label lblRetype;
        private TextBoxPlus txtNewPass;
        private TextBoxPlus txtRetypePass;
        private TextBoxPlus txtPhoneNum;
        private System.Windows.Forms.Label lblPhoneNum;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixEditProfilePage));
            this.pnlEditProfile = new System.Windows.Forms.Panel();
            this.txtPhoneNum = new TextBoxPlus();
            this.lblPhoneHint = new System.Windows.Forms.Label();
            this.llblChangePass = new System.Windows.Forms.LinkLabel();
            this.pnlPass = new System.Windows.Forms.Panel();
            this.txtNewPass = new TextBoxPlus();
            this.txtRetypePass = new TextBoxPlus();
            this.lblOldPass = new System.Windows.Forms.Label();
            this.txtOldPass = new TextBoxPlus();
            this.lblNewPass = new System.Windows.Forms.Label();
            this.lblRetype = new System.Windows.Forms.Label();
            this.lblPhoneNum = new System.Windows.Forms.Label();
            this.txtFullName = new TextBoxPlus();
            this.lblNick = new System.Windows.Forms.Label();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuChange = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.pnlChanging = new System.Windows.Forms.Panel();
            this.anmChanging = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblChanging = new System.Windows.Forms.Label();
            this.inpPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.pnlEditProfile.SuspendLayout();
            this.pnlPass.SuspendLayout();
            this.pnlChanging.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlEditProfile
            // 
            resources.ApplyResources(this.pnlEditProfile, "pnlEditProfile");
            this.pnlEditProfile.Controls.Add(this.txtPhoneNum);
            this.pnlEditProfile.Controls.Add(this.lblPhoneHint);
            this.pnlEditProfile.Controls.Add(this.llblChangePass);
            this.pnlEditProfile.Controls.Add(this.pnlPass);
            this.pnlEditProfile.Controls.Add(this.lblPhoneNum);
            this.pnlEditProfile.Controls.Add(this.txtFullName);
            this.pnlEditProfile.Controls.Add(this.lblNick);
            this.pnlEditProfile.Name = "pnlEditProfile";
            // 
            // txtPhoneNum
            // 
            resources.ApplyResources(this.txtPhoneNum, "txtPhoneNum");
            this.txtPhoneNum.Name = "txtPhoneNum";
            // 
            // lblPhoneHint
            // 
            resources.ApplyResources(this.lblPhoneHint, "lblPhoneHint");
            this.lblPhoneHint.Name = "lblPhoneHint";
            // 
            // llblChangePass
            // 
            resources.ApplyResources(this.llblChangePass, "llblChangePass");
            this.llblChangePass.Name = "llblChangePass";
            this.llblChangePass.Click += new System.EventHandler(this.llblChangePass_Click);
            // 
            // pnlPass
            // 
            resources.ApplyResources(this.pnlPass, "pnlPass");
            this.pnlPass.Controls.Add(this.txtNewPass);
            this.pnlPass.Controls.Add(this.txtRetypePass);
            this.pnlPass.Controls.Add(this.lblOldPass);
            this.pnlPass.Controls.Add(this.txtOldPass);
            this.pnlPass.Controls.Add(this.lblNewPass);
            this.pnlPass.Controls.Add(this.lblRetype);
            this.pnlPass.Name = "pnlPass";
            // 
            // txtNewPass
            // 
            resources.ApplyResources(this.txtNewPass, "txtNewPass");
            this.txtNewPass.Name = "txtNewPass";
            // 
            // txtRetypePass
            // 
            resources.ApplyResources(this.txtRetypePass, "txtRetypePass");
            this.txtRetypePass.Name = "txtRetypePass";
            // 
            // lblOldPass
            // 
            resources.ApplyResources(this.lblOldPass, "lblOldPass");
            this.lblOldPass.Name = "lblOldPass";
            // 
            // txtOldPass
            // 
            resources.ApplyResources(this.txtOldPass, "txtOldPass");
            this.txtOldPass.Name = "txtOldPass";
            // 
            // lblNewPass
            // 
            resources.ApplyResources(this.lblNewPass, "lblNewPass");
            this.lblNewPass.Name = "lblNewPass";
            // 
            // lblRetype
            // 
            resources.ApplyResources(this.lblRetype, "lblRetype");
            this.lblRetype.Name = "lblRetype";
            // 
            // lblPhoneNum
            // 
            resources.ApplyResources(this.lblPhoneNum, "lblPhoneNum");
            this.lblPhoneNum.Name = "lblPhoneNum";
            // 
            // txtFullName
            // 
            resources.ApplyResources(this.txtFullName, "txtFullName");
            this.txtFullName.Name = "txtFullName";
            // 
            // lblNick
            // 
            resources.ApplyResources(this.lblNick, "lblNick");
            this.lblNick.Name = "lblNick";
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuChange);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            // 
            // mnuChange
            // 
            resources.ApplyResources(this.mnuChange, "mnuChange");
            this.mnuChange.Click += new System.EventHandler(this.mnuChange_Click);
            // 
            // mnuCancel
            // 
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // pnlChanging
            // 
            resources.ApplyResources(this.pnlChanging, "pnlChanging");
            this.pnlChanging.Controls.Add(this.anmChanging);
            this.pnlChanging.Controls.Add(this.lblChanging);
            this.pnlChanging.Name = "pnlChanging";
            // 
            // anmChanging
            // 
            this.anmChanging.DelayInterval = 100;
            this.anmChanging.FrameWidth = 16;
            resources.ApplyResources(this.anmChanging, "anmChanging");
            this.anmChanging.Name = "anmChanging";
            // 
            // lblChanging
            // 
            resources.ApplyResources(this.lblChanging, "lblChanging");
            this.lblChanging.Name = "lblChanging";
            // 
            // inpPanel
            // 
            this.inpPanel.EnabledChanged += new System.EventHandler(this.inpPanel_EnabledChanged);
            // 
            // VelsanixEditProfilePage
            // 
            this.Controls.Add(this.pnlEditProfile);
            this.Controls.Add(this.pnlChanging);
            this.Name = "VelsanixEditProfilePage";
            resources.ApplyResources(this, "$this");
            this.pnlEditProfile.ResumeLayout(false);
            this.pnlPass.ResumeLayout(false);
            this.pnlChanging.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
