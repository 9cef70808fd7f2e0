/*
 * Runs the sign-in tab: the user enters an ID and password, picks the invisible and dating
 * options, and starts a connection. The page is a lazily created singleton. A login click is
 * checked, then LogInVelsanix shows the wait panel and stores the credentials in VelsanixUtil. If
 * no connection is open, it wires the message handlers and starts a background thread that
 * connects and asks for the server IP; otherwise it sends Login at once. Results come back through
 * OnLogInFail and OnLogInSuccess. On success the page hands the tab control over to the buddy,
 * Yahoo and optional dating pages, then clears the singleton and disposes itself.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using VelsaNix.Networking;
using VelsaNix.Utilities;
using VelsaNix.Data;
using System.Resources;
using VelsaNix.Services;
using VelsaNix.Handlers;
using System.Drawing;

namespace VelsaNix.Controls
{
    /// <summary>
    /// Tab page holding two panels that swap visibility: pnlLogIn for input and pnlWait with a busy
    /// animation and cancel button while a sign-in is pending.
    /// </summary>
    public class VelsanixLoginPage : TabPage, IVelsanixPage
    {
        #region Static

        /// <summary>
        /// Shared page instance. It is reset to null by ClosePage and OnLogInSuccess, so the next
        /// GetInstance call builds a fresh page.
        /// </summary>
        private static VelsanixLoginPage m_Instance = null;

        /// <summary>
        /// Creates the page on the first call and returns the same object afterwards until
        /// m_Instance is cleared.
        /// </summary>
        public static VelsanixLoginPage GetInstance()
        {
            if (m_Instance == null)
                m_Instance = new VelsanixLoginPage();
            return m_Instance;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Culture captured by UpdateLocale; every resource string on this page is looked up with
        /// it.
        /// </summary>
        private CultureInfo culture;

        #region Notification

        /// <summary>
        /// Notifications are created on first use and then reused, so each one has its
        /// ResponseSubmitted handler attached only once.
        /// </summary>
        private GDIPlusLib.Notification.NotificationWithSoftKeys m_ntfInviteFriend = null;
        private GDIPlusLib.Notification.NotificationWithSoftKeys m_ntfForgetPass = null;

        #endregion

        #endregion

        #region Designer Generated Code

        #region Fields

        private System.Windows.Forms.MainMenu mnuMain;
        private System.Windows.Forms.MenuItem mnuOptions;
        private System.Windows.Forms.MenuItem mnuOptionsLogIn;
        private System.Windows.Forms.MenuItem mnuOptionsForgetPass;
        private System.Windows.Forms.MenuItem mnuOptionsBreak;
        private System.Windows.Forms.MenuItem mnuOptionsRegister;
        private System.Windows.Forms.MenuItem mnuExit;
        private System.Windows.Forms.MenuItem mnuOptionsInvite;
        private System.Windows.Forms.MenuItem mnuOptionsConfig;
        private System.Windows.Forms.MenuItem mnuOptionsAbout;
        private System.Windows.Forms.Panel pnlLogIn;
        private System.Windows.Forms.CheckBox chkDating;
        private System.Windows.Forms.LinkLabel llblRegister;
        private System.Windows.Forms.CheckBox chkInvisible;
        private System.Windows.Forms.LinkLabel llblForgotPass;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private GDIPlusLib.ControlPlus.TextBoxPlus txtVelsanixID;
        private System.Windows.Forms.Label lblVelsanixID;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Panel pnlWait;
        private GDIPlusLib.ControlPlus.ButtonPlus btnCancel;
        private System.Windows.Forms.PictureBox picLogoLogIn;
        private System.Windows.Forms.Label lblWaitting;
        private GDIPlusLib.OpenNetCF.AnimateCtl animate;
        private GDIPlusLib.ControlPlus.ButtonPlus btnLogIn;
        private System.Windows.Forms.Label lblLogInState;

        #endregion

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the two notification fields are not
            // part of it.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixLoginPage));
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.mnuOptions = new System.Windows.Forms.MenuItem();
            this.mnuOptionsLogIn = new System.Windows.Forms.MenuItem();
            this.mnuOptionsRegister = new System.Windows.Forms.MenuItem();
            this.mnuOptionsForgetPass = new System.Windows.Forms.MenuItem();
            this.mnuOptionsBreak = new System.Windows.Forms.MenuItem();
            this.mnuOptionsInvite = new System.Windows.Forms.MenuItem();
            this.mnuOptionsConfig = new System.Windows.Forms.MenuItem();
            this.mnuOptionsAbout = new System.Windows.Forms.MenuItem();
            this.pnlLogIn = new System.Windows.Forms.Panel();
            this.btnLogIn = new GDIPlusLib.ControlPlus.ButtonPlus();
            this.chkDating = new System.Windows.Forms.CheckBox();
            this.llblRegister = new System.Windows.Forms.LinkLabel();
            this.chkInvisible = new System.Windows.Forms.CheckBox();
            this.llblForgotPass = new System.Windows.Forms.LinkLabel();
            this.txtPassword = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtVelsanixID = new GDIPlusLib.ControlPlus.TextBoxPlus();
            this.lblVelsanixID = new System.Windows.Forms.Label();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.pnlWait = new System.Windows.Forms.Panel();
            this.lblLogInState = new System.Windows.Forms.Label();
            this.animate = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.btnCancel = new GDIPlusLib.ControlPlus.ButtonPlus();
            this.picLogoLogIn = new System.Windows.Forms.PictureBox();
            this.pnlLogIn.SuspendLayout();
            this.pnlWait.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuExit);
            this.mnuMain.MenuItems.Add(this.mnuOptions);
            // 
            // mnuExit
            // 
            resources.ApplyResources(this.mnuExit, "mnuExit");
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuOptions
            // 
            this.mnuOptions.MenuItems.Add(this.mnuOptionsLogIn);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsRegister);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsForgetPass);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsBreak);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsInvite);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsConfig);
            this.mnuOptions.MenuItems.Add(this.mnuOptionsAbout);
            resources.ApplyResources(this.mnuOptions, "mnuOptions");
            // 
            // mnuOptionsLogIn
            // 
            resources.ApplyResources(this.mnuOptionsLogIn, "mnuOptionsLogIn");
            this.mnuOptionsLogIn.Click += new System.EventHandler(this.mnuOptionsLogIn_Click);
            // 
            // mnuOptionsRegister
            // 
            resources.ApplyResources(this.mnuOptionsRegister, "mnuOptionsRegister");
            this.mnuOptionsRegister.Click += new System.EventHandler(this.Register_Click);
            // 
            // mnuOptionsForgetPass
            // 
            resources.ApplyResources(this.mnuOptionsForgetPass, "mnuOptionsForgetPass");
            this.mnuOptionsForgetPass.Click += new System.EventHandler(this.ForgetPass_Click);
            // 
            // mnuOptionsBreak
            // 
            resources.ApplyResources(this.mnuOptionsBreak, "mnuOptionsBreak");
            // 
            // mnuOptionsInvite
            // 
            resources.ApplyResources(this.mnuOptionsInvite, "mnuOptionsInvite");
            this.mnuOptionsInvite.Click += new System.EventHandler(this.mnuOptionsInvite_Click);
            // 
            // mnuOptionsConfig
            // 
            resources.ApplyResources(this.mnuOptionsConfig, "mnuOptionsConfig");
            this.mnuOptionsConfig.Click += new System.EventHandler(this.mnuOptionsConfig_Click);
            // 
            // mnuOptionsAbout
            // 
            resources.ApplyResources(this.mnuOptionsAbout, "mnuOptionsAbout");
            this.mnuOptionsAbout.Click += new System.EventHandler(this.mnuOptionsAbout_Click);
            // 
            // pnlLogIn
            // 
            resources.ApplyResources(this.pnlLogIn, "pnlLogIn");
            this.pnlLogIn.BackColor = System.Drawing.Color.Transparent;
            this.pnlLogIn.Controls.Add(this.btnLogIn);
            this.pnlLogIn.Controls.Add(this.chkDating);
            this.pnlLogIn.Controls.Add(this.llblRegister);
            this.pnlLogIn.Controls.Add(this.chkInvisible);
            this.pnlLogIn.Controls.Add(this.llblForgotPass);
            this.pnlLogIn.Controls.Add(this.txtPassword);
            this.pnlLogIn.Controls.Add(this.lblPassword);
            this.pnlLogIn.Controls.Add(this.txtVelsanixID);
            this.pnlLogIn.Controls.Add(this.lblVelsanixID);
            this.pnlLogIn.Controls.Add(this.picLogo);
            this.pnlLogIn.Name = "pnlLogIn";
            // 
            // btnLogIn
            // 
            resources.ApplyResources(this.btnLogIn, "btnLogIn");
            this.btnLogIn.Name = "btnLogIn";
            this.btnLogIn.Click += new System.EventHandler(this.mnuOptionsLogIn_Click);
            // 
            // chkDating
            // 
            this.chkDating.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.chkDating, "chkDating");
            this.chkDating.Name = "chkDating";
            // 
            // llblRegister
            // 
            resources.ApplyResources(this.llblRegister, "llblRegister");
            this.llblRegister.Name = "llblRegister";
            this.llblRegister.Click += new System.EventHandler(this.Register_Click);
            // 
            // chkInvisible
            // 
            resources.ApplyResources(this.chkInvisible, "chkInvisible");
            this.chkInvisible.Name = "chkInvisible";
            // 
            // llblForgotPass
            // 
            resources.ApplyResources(this.llblForgotPass, "llblForgotPass");
            this.llblForgotPass.Name = "llblForgotPass";
            this.llblForgotPass.Click += new System.EventHandler(this.ForgetPass_Click);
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
            // txtVelsanixID
            // 
            resources.ApplyResources(this.txtVelsanixID, "txtVelsanixID");
            this.txtVelsanixID.Name = "txtVelsanixID";
            // 
            // lblVelsanixID
            // 
            resources.ApplyResources(this.lblVelsanixID, "lblVelsanixID");
            this.lblVelsanixID.Name = "lblVelsanixID";
            // 
            // picLogo
            // 
            resources.ApplyResources(this.picLogo, "picLogo");
            this.picLogo.Name = "picLogo";
            // 
            // pnlWait
            // 
            this.pnlWait.BackColor = System.Drawing.Color.Transparent;
            this.pnlWait.Controls.Add(this.lblLogInState);
            this.pnlWait.Controls.Add(this.animate);
            this.pnlWait.Controls.Add(this.lblWaitting);
            this.pnlWait.Controls.Add(this.btnCancel);
            this.pnlWait.Controls.Add(this.picLogoLogIn);
            resources.ApplyResources(this.pnlWait, "pnlWait");
            this.pnlWait.Name = "pnlWait";
            // 
            // lblLogInState
            // 
            resources.ApplyResources(this.lblLogInState, "lblLogInState");
            this.lblLogInState.Name = "lblLogInState";
            // 
            // animate
            // 
            this.animate.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.animate.DelayInterval = 100;
            this.animate.FrameWidth = 16;
            resources.ApplyResources(this.animate, "animate");
            this.animate.Name = "animate";
            // 
            // lblWaitting
            // 
            resources.ApplyResources(this.lblWaitting, "lblWaitting");
            this.lblWaitting.Name = "lblWaitting";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // picLogoLogIn
            // 
            resources.ApplyResources(this.picLogoLogIn, "picLogoLogIn");
            this.picLogoLogIn.Name = "picLogoLogIn";
            // 
            // VelsanixLoginPage
            // 
            this.Controls.Add(this.pnlLogIn);
            this.Controls.Add(this.pnlWait);
            this.Name = "VelsanixLoginPage";
            resources.ApplyResources(this, "$this");
            this.pnlLogIn.ResumeLayout(false);
            this.pnlWait.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region Constructor & Methods

        /// <summary>
        /// Protected so callers go through GetInstance. InitializeComponent must run before
        /// UpdateLocale, because UpdateLocale writes Text on the controls it creates.
        /// </summary>
        protected VelsanixLoginPage() : base()
        {
            InitializeComponent();
            UpdateLocale();
            // Prefills the form with the values saved by the last attempt or the last successful
            // sign-in.
            this.txtVelsanixID.Text = VelsanixUtil.HostUser;
            this.txtPassword.Text = VelsanixUtil.HostPassword;
            this.chkInvisible.Checked = VelsanixUtil.InvisibleChoice;
            this.chkDating.Checked = VelsanixUtil.DatingChoice;
            #region Control Loadings

            // Frames come from the busy resource; the designer sets FrameWidth to 16 and a 100 ms
            // delay.
            animate.Image = VelsaNix.Properties.Resources.busy;

            #endregion
        }

        /// <summary>
        /// Centres the animation, cancel button and login button horizontally and keeps their Top
        /// values, so the layout follows width changes such as rotation.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            #region Resize Controls

            if (animate != null)
            {
                // The animation is a square whose side is the scaled form of 16. With a scaled
                // size of 32 and a page width of 240, Left is 120 - 16 = 104.
                int size = VelsanixUtil.GetScaledDistance(16, true);
                this.animate.Bounds = new Rectangle(this.Width / 2 - size / 2, this.animate.Top, size, size);
            }

            if (btnCancel != null)
            {
                this.btnCancel.Location = new Point(this.Width / 2 - this.btnCancel.Width / 2, this.btnCancel.Top);
            }

            if (btnLogIn != null)
            {
                this.btnLogIn.Location = new Point(this.Width / 2 - this.btnLogIn.Width / 2, this.btnLogIn.Top);
            }

            #endregion
        }

        #region IVelsanixPage Members

        /// <summary>
        /// Reloads every visible string from resources in VelsanixUtil.CurrentCulture. It runs from
        /// the constructor and again for every page after the config dialog closes.
        /// </summary>
        public void UpdateLocale()
        {
            // Reads the same resources the designer applies, using the "control.Text" keys, but
            // for the chosen culture rather than the UI default.
            ResourceManager rm = new ResourceManager(typeof(VelsanixLoginPage));
            this.culture = VelsanixUtil.CurrentCulture;

            #region Controls

            #region Main Menu

            // The tab caption is fixed and is not localized.
            this.Text = "Velsanix";
            this.mnuOptions.Text = rm.GetString("mnuOptions.Text", this.culture);
            this.mnuExit.Text = rm.GetString("mnuExit.Text", this.culture);
            this.mnuOptionsAbout.Text = rm.GetString("mnuOptionsAbout.Text", this.culture);
            this.mnuOptionsConfig.Text = rm.GetString("mnuOptionsConfig.Text", this.culture);
            this.mnuOptionsForgetPass.Text = rm.GetString("mnuOptionsForgetPass.Text", this.culture);
            this.mnuOptionsInvite.Text = rm.GetString("mnuOptionsInvite.Text", this.culture);
            this.mnuOptionsLogIn.Text = rm.GetString("mnuOptionsLogIn.Text", this.culture);
            this.mnuOptionsRegister.Text = rm.GetString("mnuOptionsRegister.Text", this.culture);

            #endregion

            #region Panel Login

            this.lblVelsanixID.Text = rm.GetString("lblVelsanixID.Text", this.culture);
            this.lblPassword.Text = rm.GetString("lblPassword.Text", this.culture);
            this.llblRegister.Text = rm.GetString("llblRegister.Text", this.culture);
            this.llblForgotPass.Text = rm.GetString("llblForgotPass.Text", this.culture);
            this.chkInvisible.Text = rm.GetString("chkInvisible.Text", this.culture);
            this.chkDating.Text = rm.GetString("chkDating.Text", this.culture);
            this.btnLogIn.Text = rm.GetString("btnLogIn.Text", this.culture);
            this.btnCancel.Text = rm.GetString("btnCancel.Text", this.culture);

            #endregion

            #endregion
        }

        /// <summary>
        /// Exposes mnuMain through IVelsanixPage so the owner can show this page's menu.
        /// </summary>
        public System.Windows.Forms.MainMenu Menu
        {
            get { return this.mnuMain; }
        }

        public CultureInfo Culture
        {
            get { return this.culture; }
        }

        /// <summary>
        /// Puts the caret in the ID box, which is the first field the user fills.
        /// </summary>
        public void SetFocus()
        {
            txtVelsanixID.Focus();
        }

        /// <summary>
        /// Removes the page from its TabControl when it has one. It then clears the singleton
        /// before disposing, so a later GetInstance does not return a disposed page.
        /// </summary>
        public void ClosePage()
        {
            if (this.Parent is TabControl)
            {
                TabControl tc = (TabControl)this.Parent;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }
            m_Instance = null;
            base.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on a background thread so the blocking Connect does not freeze the UI. Any
        /// exception shows an error and returns the page to the input panel.
        /// </summary>
        private void LogInThread()
        {
            try
            {
                CNetwork Network = CNetwork.GetInstance(NetworkInstance.Velsanix);
                Network.Connect();
                VelsanixOutService.GetServerIP();
            }
            catch (Exception)
            {
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixLoginPage_sCannotConnect", this.culture),
                VelsanixUtil.GetResString("General_sError", this.culture), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                EventHandler handler = new EventHandler(ConnectFailHandler);
                Object[] args = { null, null };
                // Controls belong to the UI thread, so the panel switch is marshalled there
                // through Invoke with a sender and args of null.
                this.Invoke(handler, args);
            }
        }

        /// <summary>
        /// Has EventHandler's signature only so it can be passed to Invoke. It just restores the
        /// input panel.
        /// </summary>
        private void ConnectFailHandler(Object obj, EventArgs e)
        {
            Waitting2LogIn();
        }

        /// <summary>
        /// Starts a sign-in. The order matters: the UI switches first, the credentials are saved to
        /// VelsanixUtil, and only then does the network step run, which reads them from
        /// VelsanixUtil.
        /// </summary>
        private void LogInVelsanix()
        {
            LogIn2Waitting();
            CNetwork Network = CNetwork.GetInstance(NetworkInstance.Velsanix);

            // The ID is lower-cased and trimmed and written back to the box, so " Abc " becomes
            // "abc" for both the saved HostUser and OnLogInSuccess.
            this.txtVelsanixID.Text = this.txtVelsanixID.Text.ToLower().Trim();

            // Stores the normalized ID as HostUser and keeps a local copy for the friend-list
            // lookup below.
            String owner = VelsanixUtil.HostUser = this.txtVelsanixID.Text;
            VelsanixUtil.HostPassword = this.txtPassword.Text;
            // Read by the Login that TabManager sends after the server IP comes back.
            VelsanixUtil.InvisibleChoice = this.chkInvisible.Checked;

            // If no friend list is stored for this owner, the checksum is set to -1. Login reads
            // that value through GetBuddyListCheckSum. The list is disposed after the check.
            using (BuddyList friendList = VelsanixUtil.ReadFriendList(0, owner))
                if (friendList == null)
                    VelsanixUtil.SetBuddyListCheckSum(0, owner, -1);

            // Without a connection, each handler is pointed at the parent TabManager before
            // connecting. A parent that is not a TabManager raises InvalidCastException, which the
            // catch below turns into the connect-error message.
            if (Network.IsConnected == false)
            {
                try
                {
                    ChatHandler.GetInstance().Listener = (TabManager)this.Parent;
                    ChatHandler.GetInstance().SetMessageHandlers();

                    DatingHandler.GetInstance().Listener = (TabManager)this.Parent;
                    DatingHandler.GetInstance().SetMessageHandlers();

                    AddFriendHandler.GetInstance().Listener = (TabManager)this.Parent;
                    AddFriendHandler.GetInstance().SetMessageHandlers();

                    ConferenceHandler.GetInstance().Listener = (TabManager)this.Parent;
                    ConferenceHandler.GetInstance().SetMessageHandlers();

                    YahooHandler.Instance.Listener = (TabManager)this.Parent;

                    // The connection is set up from the stored server address and port. The actual
                    // Connect then runs on the worker thread.
                    Network.InitConnection(VelsanixUtil.ServerIP, VelsanixUtil.ServerPort, false);

                    Thread t = new Thread(new ThreadStart(LogInThread));
                    // As a background thread it does not keep the process alive if the form closes
                    // during a connect.
                    t.IsBackground = true;
                    t.Start();

                }
                catch (Exception)
                {
                    // Setup failures show the same message as a failed connect and bring back the
                    // input panel.
                    MessageBox.Show(VelsanixUtil.GetResString("VelsanixLoginPage_sCannotConnect", this.culture),
                        VelsanixUtil.GetResString("General_sError", this.culture), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    Waitting2LogIn();

                }
            }
            else
            {
              // On an open connection, the invisible choice comes from the setting saved above.
              VelsanixOutService.Login(VelsanixUtil.HostUser, VelsanixUtil.HostPassword,
                    VelsanixUtil.InvisibleChoice ? BuddyStatus.Invisible : BuddyStatus.Online,
                    (int)ConnectionType.CONNECTION_TYPE_VELSANIX, VelsanixUtil.GetBuddyListCheckSum(0, VelsanixUtil.HostUser));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Log In event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuOptionsLogIn_Click(object sender, EventArgs e)
        {
            // The ID is checked after trimming, but the password is not. An ID of "   " is
            // rejected and focus returns to it; a password of spaces is accepted.
            if (String.IsNullOrEmpty(this.txtVelsanixID.Text.Trim()) || String.IsNullOrEmpty(this.txtPassword.Text))
            {
                this.txtVelsanixID.Focus();
                return;
            }
            LogInVelsanix();
            
        }

        /// <summary>
        /// Register
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Register_Click(object sender, EventArgs e)
        {
            // Shows the wait cursor only while the register form is fetched and wired. A Listener
            // is assigned only when this page has a parent.
            Cursor.Current = Cursors.WaitCursor;
            frmRegister frmRegister = frmRegister.GetInstance();
            if (this.Parent != null)
            {
                frmRegister.Listener = (TabManager)this.Parent;
            }
            Cursor.Current = Cursors.Default;
            // On OK, the new nickname and password are copied into the fields so the user can sign
            // in straight away. The form is disposed afterwards either way.
            if (frmRegister.ShowDialog() == DialogResult.OK)
            {
                this.txtVelsanixID.Text = frmRegister.sRegisteredNickname;
                this.txtPassword.Text = frmRegister.sRegisteredPass;
            }
            this.txtVelsanixID.Focus();
            frmRegister.Dispose();
        }

        /// <summary>
        /// Forget password event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForgetPass_Click(object sender, EventArgs e)
        {
            // Rebuilds the form text on every click, so the input named "name" is prefilled with
            // whatever ID is currently typed.
            if (m_ntfForgetPass == null)
            {
                m_ntfForgetPass = new GDIPlusLib.Notification.NotificationWithSoftKeys();
                m_ntfForgetPass.ResponseSubmitted += new ResponseSubmittedEventHandler(m_ntfForgetPass_ResponseSubmitted);
                m_ntfForgetPass.Critical = false;
            }

            m_ntfForgetPass.Caption = VelsanixUtil.GetResString("VelsanixLoginPage_sForgetPassCaption", this.culture);
            m_ntfForgetPass.Text = "<form>" +
                VelsanixUtil.GetResString("VelsanixLoginPage_sForgetPassText", this.culture) + "<br/>" +
                "<input name=\"name\" type=\"text\" value=\"" + this.txtVelsanixID.Text + "\" />" +
                "</form>";
            m_ntfForgetPass.LeftSoftKey = new GDIPlusLib.Notification.NotificationSoftKey(
                GDIPlusLib.Notification.SoftKeyType.Accept,
                VelsanixUtil.GetResString("VelsanixLoginPage_sForgetPassLeftKey", this.culture));
            m_ntfForgetPass.RightSoftKey = new GDIPlusLib.Notification.NotificationSoftKey(
              GDIPlusLib.Notification.SoftKeyType.Clear,
              VelsanixUtil.GetResString("VelsanixLoginPage_sForgetPassRightKey", this.culture));
            // Uses a long display duration so the form stays up until the user answers with a soft
            // key.
            m_ntfForgetPass.InitialDuration = 99999;
            m_ntfForgetPass.Visible = true;
        }
        /// <summary>
        /// The response holds name=value; one that ends in "=" means the field was left empty, so
        /// no SMS is sent. Otherwise everything after the first "=" is the value, e.g. "name=abc"
        /// sends "VELSANIX PASS abc".
        /// </summary>
        private static void m_ntfForgetPass_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
        {
            String response = e.Response;
            if (!response.EndsWith("="))
            {
                // With no "=" at all, IndexOf gives -1, Substring starts at 0, and the whole
                // response is sent.
                response = response.Substring(response.IndexOf("=") + 1);
                VelsanixUtil.SendSMS("8013", "VELSANIX PASS " + response);
            }
        }

        /// <summary>
        /// Same pattern as the forgotten-password form, but the "phone" input starts empty.
        /// </summary>
        private void mnuOptionsInvite_Click(object sender, EventArgs e)
        {
            if (m_ntfInviteFriend == null)
            {
                m_ntfInviteFriend = new GDIPlusLib.Notification.NotificationWithSoftKeys();
                m_ntfInviteFriend.ResponseSubmitted += new ResponseSubmittedEventHandler(m_ntfInviteFriend_ResponseSubmitted);
                m_ntfInviteFriend.Critical = false;
            }

            m_ntfInviteFriend.Caption = VelsanixUtil.GetResString("VelsanixLoginPage_sInviteCaption", this.culture);
            m_ntfInviteFriend.Text = "<form>" + VelsanixUtil.GetResString("VelsanixLoginPage_sInviteText", this.culture) +
                "<br/>" + "<input name=\"phone\" type=\"text\" /></form>";
            m_ntfInviteFriend.LeftSoftKey = new GDIPlusLib.Notification.NotificationSoftKey(
                GDIPlusLib.Notification.SoftKeyType.Accept,
                VelsanixUtil.GetResString("VelsanixLoginPage_sInviteLeftKey", this.culture));
            m_ntfInviteFriend.RightSoftKey = new GDIPlusLib.Notification.NotificationSoftKey(
              GDIPlusLib.Notification.SoftKeyType.Clear,
              VelsanixUtil.GetResString("VelsanixLoginPage_sInviteRightKey", this.culture));
            m_ntfInviteFriend.InitialDuration = 99999;
            m_ntfInviteFriend.Visible = true;
        }
        /// <summary>
        /// Same parsing as the forgotten-password reply: "phone=0901" sends "VELSANIX MOI 0901", and
        /// an empty field sends nothing.
        /// </summary>
        private static void m_ntfInviteFriend_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
        {
            String response = e.Response;
            if (!response.EndsWith("="))
            {
                // "phone=0901" keeps "0901"; a response without "=" is kept whole, because IndexOf
                // returns -1.
                response = response.Substring(response.IndexOf("=") + 1);
                VelsanixUtil.SendSMS("8013", "VELSANIX MOI " + response);
            }
        }
        /// <summary>
        /// User config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuOptionsConfig_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so the locale refresh runs only after it closes. Every
            // IVelsanixPage tab of the parent, including this one, then redraws its text in the
            // possibly changed culture.
            frmConfig frm = new frmConfig();
            frm.ShowDialog();
            foreach (TabPage page in ((TabControl)this.Parent).TabPages)
            {
                if (page is IVelsanixPage)
                    ((IVelsanixPage)page).UpdateLocale();
            }
        }

        /// <summary>
        /// Show about text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuOptionsAbout_Click(object sender, EventArgs e)
        {
            // Shows the about text in a non-critical notification for 20000 ms.
            VelsanixUtil.ShowNotification(VelsanixUtil.GetResString("VelsanixLoginPage_sAboutText", this.culture), 20000, false);
        }

        /// <summary>
        /// Only switches back to the input panel. It does not touch the connection or the worker
        /// thread.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Waitting2LogIn();
        }

        /// <summary>
        /// Closes the form that hosts the parent tab control, which ends the app's main window.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e)
        {
            (((TabControl)this.Parent).Parent as Form).Close();
        }

        /// <summary>
        /// Public so callers outside this page can show the wait state. The status line reads "sign
        /// in" plus the trimmed ID on a second line. The invisible-state label shows only when
        /// invisible is checked. Both menus are disabled so the user cannot start another sign-in
        /// or exit while one is pending.
        /// </summary>
        public void LogIn2Waitting()
        {
            this.lblWaitting.Text = VelsanixUtil.GetResString("VelsanixLoginPage_sSignIn", this.culture) + "\n" + this.txtVelsanixID.Text.Trim();
            this.lblLogInState.Text = VelsanixUtil.GetResString("VelsanixLoginPage_sLogInState", this.culture);
            this.lblLogInState.Visible = this.chkInvisible.Checked;

            this.mnuOptions.Enabled = this.mnuExit.Enabled = false;
            this.animate.StartAnimation();

            this.pnlWait.Visible = true;
            this.pnlLogIn.Visible = false;
        }

        /// <summary>
        /// Reverses LogIn2Waitting. Cancel, a connect failure, a rejected login and a successful
        /// login all call it.
        /// </summary>
        public void Waitting2LogIn()
        {
            this.animate.StopAnimation();
            this.mnuOptions.Enabled = this.mnuExit.Enabled = true;
            this.pnlLogIn.Visible = true;
            this.pnlWait.Visible = false;
            this.txtVelsanixID.Focus();
        }

        /// <summary>
        /// After the error, the ID text is selected so typing replaces it.
        /// </summary>
        public void OnLogInFail(Object sender, EventArgs e)
        {
            MessageBox.Show(VelsanixUtil.GetResString("VelsanixLogInPage_sLogInFail", this.culture),
                VelsanixUtil.GetResString("General_sVelsanix", this.culture), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            Waitting2LogIn();
            txtVelsanixID.SelectAll();
            this.txtVelsanixID.Focus();
        }

        /// <summary>
        /// Cancel is disabled while tabs are being rearranged, so the user cannot return to the
        /// input panel halfway through.
        /// </summary>
        public void OnLogInSuccess(Object sender, EventArgs e)
        {


            this.btnCancel.Enabled = false;
          
            // The bot request, sent in the current app language, comes before the choices are
            // saved.
            VelsanixOutService.SendBotRequestAllService(VelsanixUtil.Language);
            // The confirmed credentials and both options are saved so the next launch prefills
            // them in the constructor.
            VelsanixUtil.HostUser = this.txtVelsanixID.Text;
            VelsanixUtil.HostPassword = this.txtPassword.Text;
            
            VelsanixUtil.InvisibleChoice = this.chkInvisible.Checked;
            VelsanixUtil.DatingChoice = this.chkDating.Checked;
            
            VelsanixBuddyPage.GetInstance().Invisible = this.chkInvisible.Checked;

            if (this.Parent is TabManager)
            {
                TabManager tab = (TabManager)this.Parent;
                
                // Puts the buddy page into its waiting state before it is shown.
                VelsanixBuddyPage.GetInstance().Buddies2Waitting();
                VelsanixUtil.AddTabPage(tab, VelsanixBuddyPage.GetInstance());
                VelsanixUtil.AddTabPage(tab, YahooLoginPage.Instance);
                // This page is removed only after the buddy and Yahoo pages are added, so the tab
                // control is never left without pages. The buddy page is selected first: removing
                // the selected page leaves the next one hidden under Mono.
                tab.SelectedIndex = tab.TabPages.IndexOf(VelsanixBuddyPage.GetInstance());
                tab.TabPages.RemoveAt(tab.TabPages.IndexOf(this));
                // After the removal, the first tab is selected.
                tab.SelectedIndex = 0;
                if (this.chkDating.Checked)
                {
                    VelsanixDatingPage datingPage = VelsanixDatingPage.Instance;
                    // The dating page is added only if missing, so signing in again does not
                    // duplicate it. Its list is requested either way.
                    if (!tab.TabPages.Contains(datingPage))
                        VelsanixUtil.AddTabPage(tab, datingPage);

                    datingPage.DatingListRequest();
                }
            }
            // Restores the buttons and panel before disposal. Clearing m_Instance makes
            // GetInstance build a new login page for the next sign-in.
            this.btnCancel.Enabled = true;
            Waitting2LogIn();
            
            m_Instance = null;
            base.Dispose();
        }

        #endregion

        #endregion
    }
}
