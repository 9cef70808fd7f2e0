/*
 * Builds the login tab from two panels: one with ID and password boxes and an invisible checkbox,
 * and one for waiting with a busy animation and a cancel button. The login button and the login
 * menu item both call LogIn, and SwitchState swaps which panel is shown. ConnectServer first
 * points the chat, dating, conference, add-friend and Yahoo handlers at the parent TabManager,
 * then opens the connection. Captions come from the resource file for the culture that
 * UpdateLocale reads, and the Culture property returns that culture.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using VelsaNix.Properties;
using VelsaNix.Networking;
using VelsaNix.Handlers;
using VelsaNix.Utilities;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;

namespace VelsaNix.Controls
{
    public partial class LoginPage : TabPage, IVelsanixPage
    {
        /// <summary>
        /// Set on each UpdateLocale call and used for the error texts in ConnectServer, so it
        /// follows the culture of the most recent UpdateLocale.
        /// </summary>
        private CultureInfo culture;
        private MainMenu mnuMain = null;
        #region Components

        protected Panel pnlLogin;
        protected Panel pnlWaitting;
        protected Label lblInvisible;
        protected Label lblNick;
        protected Label lblWaitting;
        protected CheckBox chkInvisible;
        protected ButtonPlus btnLogIn;
        protected TextBoxPlus txtPassword;
        protected Label lblPassword;
        protected TextBoxPlus txtID;
        protected Label lblID;
        protected ButtonPlus btnCancel;
        protected AnimateCtl anmWaitting;
        protected MenuItem mnuLogIn;

        #endregion

        #region Windows Form Designer generated code
        private IContainer components = null;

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginPage));
        	this.pnlLogin = new System.Windows.Forms.Panel();
        	this.chkInvisible = new System.Windows.Forms.CheckBox();
        	this.btnLogIn = new GDIPlusLib.ControlPlus.ButtonPlus();
        	this.txtPassword = new GDIPlusLib.ControlPlus.TextBoxPlus();
        	this.lblPassword = new System.Windows.Forms.Label();
        	this.txtID = new GDIPlusLib.ControlPlus.TextBoxPlus();
        	this.lblID = new System.Windows.Forms.Label();
        	this.pnlWaitting = new System.Windows.Forms.Panel();
        	this.btnCancel = new GDIPlusLib.ControlPlus.ButtonPlus();
        	this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
        	this.lblInvisible = new System.Windows.Forms.Label();
        	this.lblNick = new System.Windows.Forms.Label();
        	this.lblWaitting = new System.Windows.Forms.Label();
        	this.mnuMain = new System.Windows.Forms.MainMenu();
        	this.mnuLogIn = new System.Windows.Forms.MenuItem();
        	this.pnlLogin.SuspendLayout();
        	this.pnlWaitting.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// pnlLogin
        	// 
        	resources.ApplyResources(this.pnlLogin, "pnlLogin");
        	this.pnlLogin.Controls.Add(this.chkInvisible);
        	this.pnlLogin.Controls.Add(this.btnLogIn);
        	this.pnlLogin.Controls.Add(this.txtPassword);
        	this.pnlLogin.Controls.Add(this.lblPassword);
        	this.pnlLogin.Controls.Add(this.txtID);
        	this.pnlLogin.Controls.Add(this.lblID);
        	this.pnlLogin.Name = "pnlLogin";
        	// 
        	// chkInvisible
        	// 
        	resources.ApplyResources(this.chkInvisible, "chkInvisible");
        	this.chkInvisible.Name = "chkInvisible";
        	// 
        	// btnLogIn
        	// 
        	resources.ApplyResources(this.btnLogIn, "btnLogIn");
        	this.btnLogIn.Name = "btnLogIn";
        	this.btnLogIn.Click += new System.EventHandler(this.btnLogIn_Click);
        	// 
        	// txtPassword
        	// 
        	resources.ApplyResources(this.txtPassword, "txtPassword");
        	this.txtPassword.Name = "txtPassword";
        	// 
        	// lblPassword
        	// 
        	resources.ApplyResources(this.lblPassword, "lblPassword");
        	this.lblPassword.Name = "lblPassword";
        	// 
        	// txtID
        	// 
        	resources.ApplyResources(this.txtID, "txtID");
        	this.txtID.Name = "txtID";
        	// 
        	// lblID
        	// 
        	resources.ApplyResources(this.lblID, "lblID");
        	this.lblID.Name = "lblID";
        	// 
        	// pnlWaitting
        	// 
        	resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
        	this.pnlWaitting.Controls.Add(this.btnCancel);
        	this.pnlWaitting.Controls.Add(this.anmWaitting);
        	this.pnlWaitting.Controls.Add(this.lblInvisible);
        	this.pnlWaitting.Controls.Add(this.lblNick);
        	this.pnlWaitting.Controls.Add(this.lblWaitting);
        	this.pnlWaitting.Name = "pnlWaitting";
        	// 
        	// btnCancel
        	// 
        	resources.ApplyResources(this.btnCancel, "btnCancel");
        	this.btnCancel.Name = "btnCancel";
        	this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        	// 
        	// anmWaitting
        	// 
        	resources.ApplyResources(this.anmWaitting, "anmWaitting");
        	this.anmWaitting.Name = "anmWaitting";
        	// 
        	// lblInvisible
        	// 
        	resources.ApplyResources(this.lblInvisible, "lblInvisible");
        	this.lblInvisible.Name = "lblInvisible";
        	// 
        	// lblNick
        	// 
        	resources.ApplyResources(this.lblNick, "lblNick");
        	this.lblNick.Name = "lblNick";
        	// 
        	// lblWaitting
        	// 
        	resources.ApplyResources(this.lblWaitting, "lblWaitting");
        	this.lblWaitting.Name = "lblWaitting";
        	// 
        	// mnuMain
        	// 
        	this.mnuMain.MenuItems.Add(this.mnuLogIn);
        	// 
        	// mnuLogIn
        	// 
        	resources.ApplyResources(this.mnuLogIn, "mnuLogIn");
        	this.mnuLogIn.Click += new System.EventHandler(this.mnuLogIn_Click);
        	// 
        	// LoginPage
        	// 
        	resources.ApplyResources(this, "$this");
        	this.Controls.Add(this.pnlLogin);
        	this.Controls.Add(this.pnlWaitting);
        	this.Name = "LoginPage";
        	this.pnlLogin.ResumeLayout(false);
        	this.pnlWaitting.ResumeLayout(false);
        	this.ResumeLayout(false);
        }

        #endregion

        public LoginPage()
        {
            InitializeComponent();
            // UpdateLocale writes to the controls, so it must run after InitializeComponent has
            // created them.
            UpdateLocale();

            // These settings must be in place before SwitchState calls StartAnimation.
            anmWaitting.DelayInterval = 100;
            anmWaitting.FrameWidth = 16;
            anmWaitting.Image = Resources.busy;
        }

        /// <summary>
        /// Virtual so subclasses can add their own texts. It reloads every caption from the
        /// LoginPage resources for VelsanixUtil.CurrentCulture, so the page can change language
        /// without being rebuilt.
        /// </summary>
        public virtual void UpdateLocale()
        {
            ResourceManager resources = new ResourceManager(typeof(LoginPage));

            this.culture = VelsanixUtil.CurrentCulture;

            lblID.Text = resources.GetString("lblID.Text", this.culture);
            lblInvisible.Text = resources.GetString("lblInvisible.Text", this.culture);
            lblPassword.Text = resources.GetString("lblPassword.Text", this.culture);
            lblWaitting.Text = resources.GetString("lblWaitting.Text", this.culture);

            btnCancel.Text = resources.GetString("btnCancel.Text", this.culture);
            btnLogIn.Text = resources.GetString("btnLogIn.Text", this.culture);

            mnuLogIn.Text = resources.GetString("mnuLogIn.Text", this.culture);

            chkInvisible.Text = resources.GetString("chkInvisible.Text", this.culture);
        }

        public MainMenu Menu
        {
            get
            {
                return mnuMain;
            }
        }

        public CultureInfo Culture
        {
            get 
            {
                return culture;
            }
        }

        public void SetFocus()
        {
            txtID.Focus();
        }

        /// <summary>
        /// Empty here because the page holds nothing to release; subclasses may override it.
        /// </summary>
        public virtual void ClosePage()
        {

        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The null checks let this run before InitializeComponent has assigned the controls.
            // Each control is centred horizontally and keeps its Top; with Width 240 and
            // GetScaledDistance(16) returning 32, the animation gets Left 104 and is 32 pixels
            // square.
            if (anmWaitting != null)
            {
                int iAnmWidth = VelsanixUtil.GetScaledDistance(16);
                anmWaitting.Bounds = new Rectangle(Width / 2 - iAnmWidth / 2, anmWaitting.Top, iAnmWidth, iAnmWidth);
            }
            if (btnCancel != null)
            {
                btnCancel.Location = new Point(Width / 2 - btnCancel.Width / 2, btnCancel.Top);
            }
            if (btnLogIn != null)
            {
                btnLogIn.Location = new Point(Width / 2 - btnLogIn.Width / 2, btnLogIn.Top);
            }
        }

        /// <summary>
        /// The button and the menu item do the same thing through LogIn.
        /// </summary>
        private void btnLogIn_Click(object sender, EventArgs e)
        {
            LogIn();
        }

        private void mnuLogIn_Click(object sender, EventArgs e)
        {
            LogIn();
        }

        /// <summary>
        /// Only stops the animation and swaps the panels back; no network call is made here.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            SwitchState(false);
        }

        protected bool ConnectServer()
        {
            // Connect to VTS
            CNetwork connection = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // When already connected, nothing is rewired and true is returned at once.
            if (!connection.IsConnected)
            {
                try
                {
                    // Each handler gets the parent as its listener before the connection opens, so
                    // messages that arrive right after Connect already have a target. The cast
                    // throws if Parent is not a TabManager, and that ends in the catch below, just
                    // like a failed connect.
                    ChatHandler.GetInstance().Listener = (TabManager)Parent;
                    ChatHandler.GetInstance().SetMessageHandlers();
                    DatingHandler.GetInstance().Listener = (TabManager)Parent;
                    DatingHandler.GetInstance().SetMessageHandlers();
                    ConferenceHandler.GetInstance().Listener = (TabManager)Parent;
                    ConferenceHandler.GetInstance().SetMessageHandlers();
                    AddFriendHandler.GetInstance().Listener = (TabManager)Parent;
                    AddFriendHandler.GetInstance().SetMessageHandlers();
                    YahooHandler.Instance.Listener = (TabManager)Parent;
                    connection.InitConnection(VelsanixUtil.ServerIP, VelsanixUtil.ServerPort, false);
                    connection.Connect();
                }
                catch(Exception)
                {
                    // Any exception from the wiring, InitConnection or Connect shows the
                    // cannot-connect error, returns to the login panel and reports false.
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixLoginPage_sCannotConnect", culture), VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    SwitchState(false);
                    return false;
                }
            }
            return true;
        }

        protected virtual void SwitchState(bool toWaitting)
        {
            // Entering the wait state copies the typed ID into lblNick and shows lblInvisible only
            // when the checkbox is ticked.
            if (toWaitting)
            {
                anmWaitting.StartAnimation();
                lblNick.Text = txtID.Text;
                lblInvisible.Visible = this.chkInvisible.Checked;
            }
            else
                anmWaitting.StopAnimation();
            pnlWaitting.Visible = toWaitting;
            pnlLogin.Visible = !toWaitting;
            // The menu item is disabled while waiting, so a second login can't be started from it.
            mnuLogIn.Enabled = !toWaitting;
        }
    }
}
