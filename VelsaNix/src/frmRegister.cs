/*
 * Registration form, kept as a single instance, that checks the entered ID and passwords, opens
 * the shared Velsanix connection when needed and sends the registration request. While a request
 * is pending, the form swaps its entry panel for a waiting panel with an animation and a cancel
 * link. The outcome arrives through the public OnRegisterSuccess and OnRegisterFail methods. On
 * success, the normalized ID and the password are left in sRegisteredNickname and sRegisteredPass,
 * and the dialog closes with DialogResult.OK. Every close also drops the shared connection.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using VelsaNix.Utilities;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Handlers;
using GDIPlusLib.OpenNetCF;

namespace VelsaNix
{
    public class frmRegister : Form
    {
        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.MenuItem mnuRegister;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Label lblVelsanixID;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtVelsanixID;
        private System.Windows.Forms.Label lblPassword;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtPassword;
        private System.Windows.Forms.Label lblPassConfirm;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtPassConfirm;
        private System.Windows.Forms.Label lblFullName;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtFullName;
        private System.Windows.Forms.Label lblInvite;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtInvite;
        private System.Windows.Forms.Panel pnlRegister;
        private System.Windows.Forms.Panel pnlWaitting;
        private GDIPlusLib.OpenNetCF.AnimateCtl animate;
        private System.Windows.Forms.Label lblWaitting;
        private System.Windows.Forms.LinkLabel llblCancel;
        /// <summary>
        /// Filled only on success, so they hold meaningful values only after a DialogResult of OK.
        /// </summary>
        public string sRegisteredNickname;
        public string sRegisteredPass;
        private static frmRegister m_Instance = null;
        private readonly Microsoft.WindowsCE.Forms.InputPanel m_inpPnl;
        private System.ComponentModel.IContainer components = null;
        private IVelsanixInService m_Listener = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
            // Clearing the singleton lets GetInstance build a fresh form after this one is
            // disposed.
            m_Instance = null;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRegister));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuRegister = new System.Windows.Forms.MenuItem();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.lblVelsanixID = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblPassConfirm = new System.Windows.Forms.Label();
            this.lblFullName = new System.Windows.Forms.Label();
            this.lblInvite = new System.Windows.Forms.Label();
            this.txtInvite = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.txtFullName = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.txtPassConfirm = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.txtPassword = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.txtVelsanixID = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.pnlRegister = new System.Windows.Forms.Panel();
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.llblCancel = new System.Windows.Forms.LinkLabel();
            this.animate = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.pnlRegister.SuspendLayout();
            this.pnlWaitting.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuRegister);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            // 
            // mnuRegister
            // 
            resources.ApplyResources(this.mnuRegister, "mnuRegister");
            this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
            // 
            // mnuCancel
            // 
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // lblVelsanixID
            // 
            resources.ApplyResources(this.lblVelsanixID, "lblVelsanixID");
            this.lblVelsanixID.Name = "lblVelsanixID";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // lblPassConfirm
            // 
            resources.ApplyResources(this.lblPassConfirm, "lblPassConfirm");
            this.lblPassConfirm.Name = "lblPassConfirm";
            // 
            // lblFullName
            // 
            resources.ApplyResources(this.lblFullName, "lblFullName");
            this.lblFullName.Name = "lblFullName";
            // 
            // lblInvite
            // 
            resources.ApplyResources(this.lblInvite, "lblInvite");
            this.lblInvite.Name = "lblInvite";
            // 
            // txtInvite
            // 
            resources.ApplyResources(this.txtInvite, "txtInvite");
            this.txtInvite.Name = "txtInvite";
            // 
            // txtFullName
            // 
            resources.ApplyResources(this.txtFullName, "txtFullName");
            this.txtFullName.Name = "txtFullName";
            // 
            // txtPassConfirm
            // 
            resources.ApplyResources(this.txtPassConfirm, "txtPassConfirm");
            this.txtPassConfirm.Name = "txtPassConfirm";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // txtVelsanixID
            // 
            resources.ApplyResources(this.txtVelsanixID, "txtVelsanixID");
            this.txtVelsanixID.Name = "txtVelsanixID";
            // 
            // pnlRegister
            // 
            resources.ApplyResources(this.pnlRegister, "pnlRegister");
            this.pnlRegister.Controls.Add(this.lblVelsanixID);
            this.pnlRegister.Controls.Add(this.txtInvite);
            this.pnlRegister.Controls.Add(this.txtVelsanixID);
            this.pnlRegister.Controls.Add(this.lblInvite);
            this.pnlRegister.Controls.Add(this.lblPassword);
            this.pnlRegister.Controls.Add(this.txtFullName);
            this.pnlRegister.Controls.Add(this.txtPassword);
            this.pnlRegister.Controls.Add(this.lblFullName);
            this.pnlRegister.Controls.Add(this.lblPassConfirm);
            this.pnlRegister.Controls.Add(this.txtPassConfirm);
            this.pnlRegister.Name = "pnlRegister";
            // 
            // pnlWaitting
            // 
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.Controls.Add(this.llblCancel);
            this.pnlWaitting.Controls.Add(this.animate);
            this.pnlWaitting.Controls.Add(this.lblWaitting);
            this.pnlWaitting.Name = "pnlWaitting";
            // 
            // llblCancel
            // 
            resources.ApplyResources(this.llblCancel, "llblCancel");
            this.llblCancel.Name = "llblCancel";
            this.llblCancel.Click += new System.EventHandler(this.llblCancel_Click);
            // 
            // animate
            // 
            this.animate.DelayInterval = 100;
            this.animate.FrameWidth = 16;
            this.animate.Image = ((System.Drawing.Image)(resources.GetObject("animate.Image")));
            resources.ApplyResources(this.animate, "animate");
            this.animate.Name = "animate";
            // 
            // lblWaitting
            // 
            resources.ApplyResources(this.lblWaitting, "lblWaitting");
            this.lblWaitting.Name = "lblWaitting";
            // 
            // frmRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.pnlRegister);
            this.Controls.Add(this.pnlWaitting);
            this.Menu = this.mnuMain;
            this.MinimizeBox = false;
            this.Name = "frmRegister";
            this.pnlRegister.ResumeLayout(false);
            this.pnlWaitting.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public IVelsanixInService Listener
        {
            get { return m_Listener; }
            set { m_Listener = value; }
        }

        protected frmRegister()
        {
            // UpdateLocale must follow InitializeComponent because it writes into the controls
            // created there. The busy image then replaces the one loaded from resources.
            InitializeComponent();
            this.UpdateLocale();
            this.animate.Image = global::VelsaNix.Properties.Resources.busy;
            m_inpPnl = new Microsoft.WindowsCE.Forms.InputPanel();
            m_inpPnl.EnabledChanged += new EventHandler(m_inpPnl_EnabledChanged);
        }

        private void m_inpPnl_EnabledChanged(object sender, EventArgs e)
        {
            // Fits the entry panel to the screen area that the soft input panel leaves visible, so
            // the fields stay reachable while the panel is shown.
            pnlRegister.Height = m_inpPnl.VisibleDesktop.Height;
        }

        public static frmRegister GetInstance()
        {
            if (m_Instance == null)
                m_Instance = new frmRegister();
            return m_Instance;
        }

        public void UpdateLocale()
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(frmRegister));
            
			// Strings follow VelsanixUtil.CurrentCulture rather than the thread culture, so
			// calling this again picks up the current app language.
			System.Globalization.CultureInfo ci = VelsanixUtil.CurrentCulture;
            lblFullName.Text = rm.GetString("lblFullName.Text", ci);
            lblInvite.Text = rm.GetString("lblInvite.Text", ci);
            lblPassConfirm.Text = rm.GetString("lblPassConfirm.Text", ci);
            lblPassword.Text = rm.GetString("lblPassword.Text", ci);
            lblVelsanixID.Text = rm.GetString("lblVelsanixID.Text", ci);
            mnuCancel.Text = rm.GetString("mnuCancel.Text", ci);
            mnuRegister.Text = rm.GetString("mnuRegister.Text", ci);
            lblWaitting.Text = rm.GetString("lblWaitting.Text", ci);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (animate != null)
            {
                // Centers the animation horizontally: a 240-pixel-wide form and a 16-pixel-wide
                // animation give Left 112.
                this.animate.Left = this.Width / 2 - this.animate.Width / 2;
            }
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // OnClosed also drops the connection, so cancelling needs nothing more.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void mnuRegister_Click(object sender, EventArgs e)
        {
            Register();
        }

        /// <summary>
        /// Closes the shared Velsanix connection only if it is open, so this can be called from any
        /// exit path without checking first.
        /// </summary>
        private static void CloseConnection()
        {
            if (CNetwork.GetInstance(NetworkInstance.Velsanix).IsConnected)
            {
                CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Every exit path, including success and cancel, ends with the connection closed. The
            // IsConnected check in CloseConnection makes repeated calls do nothing further.
            CloseConnection();
            m_inpPnl.Dispose();
            base.OnClosed(e);
        }

        private void llblCancel_Click(object sender, EventArgs e)
        {
            // Dropping the connection abandons the pending request. The next Register finds no
            // connection and reconnects.
            CloseConnection();
            Waitting2Register();
        }

        private void Register2Waitting()
        {
            animate.StartAnimation();
            // The menu items stay disabled while waiting, so the link is the only way out of this
            // state.
            mnuRegister.Enabled = mnuCancel.Enabled = false;
            pnlWaitting.Visible = true;
            pnlRegister.Visible = false;
        }

        private void Waitting2Register()
        {
            animate.StopAnimation();
            mnuRegister.Enabled = mnuCancel.Enabled = true;
            pnlRegister.Visible = true;
            pnlWaitting.Visible = false;
            this.txtVelsanixID.Focus();
        }

        private void Register()
        {
			System.Globalization.CultureInfo ci = VelsanixUtil.CurrentCulture;
            // The normalized ID is written back so that OnRegisterSuccess later reads the same
            // lowercase, trimmed value that was sent.
            txtVelsanixID.Text = txtVelsanixID.Text.ToLower().Trim();
            String nickname = txtVelsanixID.Text;
            String passwd = txtPassword.Text.Trim();
            String passCfm = txtPassConfirm.Text.Trim();
			// The invitation field is optional, but ID, password and full name must each be
			// non-blank after trimming.
			if (nickname == string.Empty || passwd == String.Empty || txtFullName.Text.Trim() == string.Empty)
			{
				MessageBox.Show(VelsanixUtil.GetResString("frmRegister_msgEmptyNick",ci), VelsanixUtil.GetResString("General_sError",ci), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				txtVelsanixID.Focus();
			}
			else if(passwd != passCfm)
			{
				// Both passwords are compared after trimming, so leading or trailing spaces in
				// either field do not cause a mismatch.
				MessageBox.Show(VelsanixUtil.GetResString("frmRegister_msgNotMatchPass",ci), VelsanixUtil.GetResString("General_sError",ci), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				txtPassword.Focus();
			}
			else
			{
				CNetwork netReg = CNetwork.GetInstance(NetworkInstance.Velsanix);
				if (!netReg.IsConnected)
				{
					try
					{
                        // Handlers are bound to the listener before connecting, so replies that
                        // arrive right after Connect already have subscribers. Without a listener,
                        // the handlers keep whatever listener they already had.
                        if (m_Listener != null)
                        {
                            ChatHandler.GetInstance().Listener = m_Listener;
                            DatingHandler.GetInstance().Listener = m_Listener;
                            ChatHandler.GetInstance().SetMessageHandlers();
                            DatingHandler.GetInstance().SetMessageHandlers();
                            AddFriendHandler.GetInstance().Listener = m_Listener;
                            AddFriendHandler.GetInstance().SetMessageHandlers();
                            ConferenceHandler.GetInstance().Listener = m_Listener;
                            ConferenceHandler.GetInstance().SetMessageHandlers();
                        }

                        netReg.InitConnection(VelsanixUtil.ServerIP, VelsanixUtil.ServerPort, false);
						netReg.Connect();
					}
					catch (Exception)
					{
						// A failure anywhere in wiring or connecting leaves the form on its entry
						// panel with nothing sent.
						MessageBox.Show(VelsanixUtil.GetResString("frmRegister_sCannotConnect",ci), VelsanixUtil.GetResString("General_sError",ci), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
						return;
					}
				}

                // Sends the request, then switches to waiting. The reply comes back through
                // OnRegisterSuccess or OnRegisterFail.
                VelsanixOutService.Register(nickname, passwd, txtFullName.Text.Trim(), txtInvite.Text.ToLower().Trim());
                Register2Waitting();
            }
        }

        public void OnRegisterSuccess(object sender, EventArgs e)
        {
			System.Globalization.CultureInfo ci = VelsanixUtil.CurrentCulture;
            animate.StopAnimation();
			MessageBox.Show(VelsanixUtil.GetResString("frmRegister_sRegisterSuccess",ci), VelsanixUtil.GetResString("General_sVelsanix",ci));
            // Captured before Close so the values are available once the dialog ends with OK.
            sRegisteredNickname = txtVelsanixID.Text;
            sRegisteredPass = txtPassword.Text;
            CloseConnection();
            DialogResult = DialogResult.OK;
            Close();
        }

        public void OnRegisterFail(object sender, EventArgs e)
        {
            System.Globalization.CultureInfo ci = VelsanixUtil.CurrentCulture;
            MessageBox.Show(String.Format(VelsanixUtil.GetResString("frmRegister_sRegisterFail", ci), txtVelsanixID.Text), VelsanixUtil.GetResString("General_sVelsanix", ci));
            // Returns to the entry panel for another try. The connection is closed here, so the
            // next Register opens a new one.
            Waitting2Register();
            txtVelsanixID.Focus();
            CloseConnection();
        }
    }
}
