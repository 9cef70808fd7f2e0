/*
 * Hosts a sign-in form as a tab page with two panels: the login form, and a waiting panel with an
 * animation and a cancel button. SwitchState flips between the two panels. In the Yahoo subclass,
 * LogIn checks the input and switches to waiting. It then calls ConnectServer, which points the
 * message handlers at the parent TabManager and opens the server connection. Finally it sends the
 * login request with the stored buddy-list checksum. The result arrives through OnLoginSuccess,
 * which swaps this tab for the buddy page and drops the singleton, or through OnLoginFail, which
 * returns to the form.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Globalization;

using GDIPlusLib.ControlPlus;
using GDIPlusLib.OpenNetCF;

using VelsaNix.Data;
using VelsaNix.Utilities;
using VelsaNix.Services;
using VelsaNix.Networking;
using VelsaNix.Handlers;

namespace VelsaNix.Controls
{
	public partial class LoginPage : System.Windows.Forms.TabPage , IVelsanixPage
	{
		#region // components
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mnuMain;
		protected System.Windows.Forms.Panel pnlLogin;
		protected System.Windows.Forms.Panel pnlWaitting;
		protected System.Windows.Forms.Label lblInvisible;
		protected System.Windows.Forms.Label lblNick;
		protected System.Windows.Forms.Label lblWaitting;
		protected System.Windows.Forms.CheckBox chkInvisible;
		protected ButtonPlus btnLogIn;
		protected TextBoxPlus txtPassword;
		protected System.Windows.Forms.Label lblPassword;
		protected TextBoxPlus txtID;
		protected System.Windows.Forms.Label lblID;
		protected GDIPlusLib.ControlPlus.ButtonPlus btnCancel;
		protected GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
		protected System.Windows.Forms.MenuItem mnuLogIn;
		#endregion

		#region // members
		/// <summary>
		/// Filled by UpdateLocale; used for the message-box texts shown on connection or login
		/// failure.
		/// </summary>
		private CultureInfo culture;
		#endregion

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null) 
				components.Dispose();
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code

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
		
		#region // constructors
		public LoginPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// UpdateLocale is virtual, so a subclass override runs here, before the subclass
			// constructor body.
			UpdateLocale();
			
			// The animation strip is cut into 16-pixel frames, shown 100 ms apart; OnResize scales
			// this width for the screen.
			anmWaitting.DelayInterval = 100;
			anmWaitting.FrameWidth = 16;
			anmWaitting.Image = VelsaNix.Properties.Resources.busy;
		}
		#endregion
		
		#region // public event handlers
		/// <summary>
		/// Reads each caption again from the resources for the current culture, so it can be called
		/// again after the language changes.
		/// </summary>
		public virtual void UpdateLocale()
		{
			ResourceManager res = new System.Resources.ResourceManager(typeof(LoginPage));
			culture = VelsanixUtil.CurrentCulture;
			this.lblID.Text = res.GetString("lblID.Text", culture);
			this.lblInvisible.Text = res.GetString("lblInvisible.Text", culture);
			this.lblPassword.Text = res.GetString("lblPassword.Text", culture);
			this.lblWaitting.Text = res.GetString("lblWaitting.Text", culture);
			this.btnCancel.Text = res.GetString("btnCancel.Text", culture);
			this.btnLogIn.Text = res.GetString("btnLogIn.Text", culture);
			this.mnuLogIn.Text = res.GetString("mnuLogIn.Text", culture);
			this.chkInvisible.Text = res.GetString("chkInvisible.Text", culture);
		}
		#endregion

		#region // properties
		public MainMenu Menu
		{
			get { return this.mnuMain; }
		}

		public System.Globalization.CultureInfo Culture
		{
			get	{ return this.culture; }
		}
		#endregion

		#region // public methods
		public void SetFocus()
		{
			this.txtID.Focus();
		}
		
		public virtual void ClosePage()
		{}
		#endregion
		
		#region // event handler
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// Each control is null-checked so that a resize arriving before the controls exist
			// does nothing.
			if (this.anmWaitting != null)
			{
				// Centres the square animation horizontally. For example, with a width of 240 and
				// a scaled size of 16, the left edge is 120 - 8 = 112.
				int anmSize = VelsanixUtil.GetScaledDistance(this.anmWaitting.FrameWidth, true);
				this.anmWaitting.Bounds = new Rectangle(this.Width/2 - anmSize/2, 
					this.anmWaitting.Top, 
					anmSize, 
					anmSize);
			} //if
			
			if (this.btnCancel != null)
			{
				this.btnCancel.Location = new Point(this.Width/2 - this.btnCancel.Width/2, 
					this.btnCancel.Top);	
			} 

			if (this.btnLogIn != null)
			{
				this.btnLogIn.Location = new Point(this.Width/2 - this.btnLogIn.Width/2, 
					this.btnLogIn.Top);
			} //if
		} // OnResize

		private void btnLogIn_Click(object sender, System.EventArgs e)
		{
			LogIn();
		}

		private void mnuLogIn_Click(object sender, System.EventArgs e)
		{
			LogIn();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			SwitchState(false);
		}
		#endregion

		#region // protected methods
		protected bool ConnectServer()
		{
			//check connection
			CNetwork connection = CNetwork.GetInstance(NetworkInstance.Velsanix);
			// When already connected, no handlers are set and true is returned at once.
			if (!connection.IsConnected)
			{
				//set handlers
				try
				{
					// The listeners are set before connecting so that incoming messages have a
					// target. The casts need the parent to be a TabManager; otherwise the
					// exception is caught below and reported as a connection failure.
					ChatHandler.GetInstance().Listener = (TabManager)this.Parent;
					ChatHandler.GetInstance().SetMessageHandlers();
					DatingHandler.GetInstance().Listener = (TabManager)this.Parent;
					DatingHandler.GetInstance().SetMessageHandlers();
					ConferenceHandler.GetInstance().Listener = (TabManager)this.Parent;
					ConferenceHandler.GetInstance().SetMessageHandlers();
					AddFriendHandler.GetInstance().Listener = (TabManager)this.Parent;
					AddFriendHandler.GetInstance().SetMessageHandlers();
					YahooHandler.Instance.Listener = (TabManager)this.Parent;

					//initialize connection
					connection.InitConnection(VelsanixUtil.ServerIP, VelsanixUtil.ServerPort, false);

					//connect server
					connection.Connect();
				}
				catch (Exception)
				{
					// On any failure the user sees the error, the page goes back to the login
					// panel, and the caller gets false and skips the login request.
					MessageBox.Show(VelsanixUtil.GetResString("VelsanixLoginPage_sCannotConnect", this.culture), 
						VelsanixUtil.GetResString("General_sError", this.culture), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error, 
						MessageBoxDefaultButton.Button1);		
					SwitchState(false);
					return false;
				} //catch
			}
			return true;
		}
		
		/// <summary>
		/// Signs in to the page's network; the page of each network does it its own way.
		/// </summary>
		protected virtual void LogIn()
		{
		}

		/// <summary>
		/// While waiting, the nick label shows the entered ID and the invisible note follows the
		/// checkbox. The login menu is disabled so that a second login cannot start.
		/// </summary>
		protected virtual void SwitchState(bool toWaitting)
		{
			if (toWaitting)
			{
				this.anmWaitting.StartAnimation();
				this.lblNick.Text = this.txtID.Text;
				this.lblInvisible.Visible = this.chkInvisible.Checked;
			} 
			else
			{
				this.anmWaitting.StopAnimation();
			}
			
			this.pnlWaitting.Visible = toWaitting;
			this.pnlLogin.Visible = !toWaitting;
			this.mnuLogIn.Enabled = !toWaitting;
		}
		#endregion
	}


	#region // class YahooLoginPage
	internal class YahooLoginPage : LoginPage
	{
		/// <summary>
		/// Created lazily by Instance and cleared when the page closes or login succeeds, so the
		/// next access builds a new page.
		/// </summary>
		private static YahooLoginPage m_Instance;
		#region // constructors
		protected YahooLoginPage()
		{
			// Prefills the form from the values saved by the last successful login.
			this.txtID.Text = VelsanixUtil.YahooHostUser;
			this.txtPassword.Text = VelsanixUtil.YahooHostPassword;
			this.chkInvisible.Checked = VelsanixUtil.YahooInvisibleChoice;
		}

		#endregion

		#region // properties
		public static YahooLoginPage Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new YahooLoginPage();
				} //if
				return m_Instance;
			}
		}
		#endregion

		#region // overrides
		public override void UpdateLocale()
		{
			base.UpdateLocale ();
			this.Text = "Yahoo!";
			// The resource caption is a format string; its placeholder receives the network name.
			// The caption is re-read first on every call, so the placeholder is always there.
			this.lblID.Text = string.Format(this.lblID.Text, "Yahoo!");
		}
		
		protected override void LogIn()
		{
			// The normalized ID is written back to the box, so later reads, and the saved user
			// after success, use the trimmed lowercase form.
			this.txtID.Text = this.txtID.Text.Trim().ToLower();
			string id = this.txtID.Text;
			string pass = this.txtPassword.Text;
			if (id!=string.Empty && 
				pass!=string.Empty)
			{
				this.SwitchState(true);
				if (this.ConnectServer())
				{
					// When no friend list is stored for this ID, the checksum is set to -1 before
					// being sent. The list is disposed when the block ends.
					using (BuddyList friends = VelsanixUtil.ReadFriendList(IMNetwork.Yahoo, id))
					{
						if (friends == null)
						{
							VelsanixUtil.SetBuddyListCheckSum(IMNetwork.Yahoo, id, -1);
						} //if
					} //using
					VelsanixOutService.Login(this.txtID.Text, 
						this.txtPassword.Text, 
						this.chkInvisible.Checked ?	BuddyStatus.Invisible : BuddyStatus.Available, 
						0, 
						VelsanixUtil.GetBuddyListCheckSum(IMNetwork.Yahoo, id));	
				} //if
			} 
			else
			{
				// An empty ID or password starts no connection and only returns focus to the ID
				// box.
				this.txtID.Focus();
			} //else
		}
		#endregion
		
		public override void ClosePage()
		{
			// Removes the tab from its container if it has one, then forgets the singleton and
			// disposes the page.
			if (this.Parent is TabControl)
			{
				TabControl container = (TabControl)this.Parent;
				// The first page is selected first: removing the selected last page fails under Mono.
				container.SelectedIndex = 0;
				container.TabPages.RemoveAt(container.TabPages.IndexOf(this));
			} //if

			m_Instance = null;
			base.Dispose();
		} //ClosePage

		#region // event handlers
		public void OnLoginSuccess(object sender, EventArgs e)
		{
			// The credentials are saved only after the server accepts them.
			VelsanixUtil.YahooHostUser = this.txtID.Text;
			VelsanixUtil.YahooHostPassword = this.txtPassword.Text;
			VelsanixUtil.YahooInvisibleChoice = this.chkInvisible.Checked;
		
			//switch to yahoo page
			YahooBuddyPage buddyPage = YahooBuddyPage.Instance;
			buddyPage.Scale(VelsanixUtil.GetScaledFactor());
			buddyPage.LoggedIn = true;
			buddyPage.SwitchState(true);
			buddyPage.Invisible = this.chkInvisible.Checked;
			buddyPage.FullName = this.txtID.Text;
			
			// If the parent is not a TabManager, the buddy page is configured but not shown, and
			// this page is still disposed.
			if (this.Parent is TabManager)
			{
				TabManager mainTab = (TabManager)this.Parent;
				mainTab.TabPages.Insert(mainTab.TabPages.IndexOf(this) + 1, buddyPage);
				// Selected before this page goes: removing the selected page leaves the next one
				// hidden (and without a window) under Mono.
				mainTab.SelectedIndex = mainTab.TabPages.IndexOf(buddyPage);
				mainTab.TabPages.RemoveAt(mainTab.TabPages.IndexOf(this));
				// Removing this page shifts the buddy page down one index, so it is selected
				// again. For example, if this page is at 2, the buddy page is inserted at 3; after
				// removal it sits at 2.
				mainTab.SelectedIndex = mainTab.TabPages.IndexOf(buddyPage);
			} //if
			
			m_Instance = null;
			base.Dispose ();
			return;
		}
		
		public void OnLoginFail(object sender, EventArgs e)
		{
			// The failure text is a format string filled with the network name.
			MessageBox.Show(string.Format(VelsanixUtil.GetResString("LogInPage_sLogInFail", this.Culture), "Yahoo!"),
				VelsanixUtil.GetResString("General_sVelsanix", this.Culture),
				MessageBoxButtons.OK, 
				MessageBoxIcon.Error, 
				MessageBoxDefaultButton.Button1);
			// Returns to the form with the ID selected, ready to be retyped.
			this.SwitchState(false);
			this.txtID.SelectAll();
			this.txtID.Focus();
		}
		#endregion
	}
	#endregion
}
