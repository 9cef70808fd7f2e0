using System;
using VelsaNix.Networking;
using System.Windows.Forms;
using VelsaNix.Utilities;
using VelsaNix.Services;
using VelsaNix.Data;
using VelsaNix.Handlers;

namespace VelsaNix.Controls
{
    /// <summary>
    /// Singleton login page for Yahoo!; ClosePage and OnLoginSuccess reset the instance, so the
    /// next access builds a fresh page.
    /// </summary>
    class YahooLoginPage : LoginPage
    {
        private static YahooLoginPage m_Instance;

        protected YahooLoginPage()
            : base()
        {
            // Saved credentials are filled in again each time a new instance is created.
            txtID.Text = VelsanixUtil.YahooHostUser;
			txtPassword.Text = VelsanixUtil.YahooHostPassword;
			chkInvisible.Checked = VelsanixUtil.YahooInvisibleChoice;
        }

		public static YahooLoginPage Instance
		{
            get
			{
				if (m_Instance == null)
					m_Instance = new YahooLoginPage();

				return m_Instance;
			}
		}

        public override void UpdateLocale()
		{
            base.UpdateLocale();
			Text = "Yahoo!";
			// lblID.Text is used as a format template with {0} filled in, so this works only once
			// per base UpdateLocale call that restores the template.
			lblID.Text = String.Format(lblID.Text, "Yahoo!");
		}

		#region Override Method

		/// <summary>
		/// This method overrides LogIn of the parent.
		/// This method does the login thing.
		/// </summary>
		protected override void LogIn()
		{
			// Remove spaces and convert to lower case
			txtID.Text = txtID.Text.Trim().ToLower();
			//Get the input
			string sID = txtID.Text;
			string sPassword = txtPassword.Text;
			// The loop runs at most once, because the break always follows; it acts as a block
			// that can be left early.
			bool breakLoop = false;

			while (!breakLoop)
			{
				// An empty ID or password only moves focus back, and no connection is attempted.
				if (sID != String.Empty && sPassword != String.Empty)
				{
					//Disable all controls.
					SwitchState(true);
					//Connect the server
					if (ConnectServer())
					{
						using (BuddyList buddylist = VelsanixUtil.ReadFriendList(IMNetwork.Yahoo, sID))
						{
							// With no stored friend list, the checksum is reset to -1 so the
							// server sends the whole list again.
							if (buddylist == null)
								VelsanixUtil.SetBuddyListCheckSum(IMNetwork.Yahoo, sID, -1);
						}
						VelsanixOutService.Login(txtID.Text, txtPassword.Text, (chkInvisible.Checked) ? BuddyStatus.INVISIBLE : BuddyStatus.ON_LINE,
									//Get chechsum of the current friend list
											   0, VelsanixUtil.GetBuddyListCheckSum(IMNetwork.Yahoo, sID));
					}
				}
				else
					txtID.Focus();
				
				break;
			}
		}

        public override void ClosePage() 
        {
            if (Parent is TabControl)
            {
                TabControl tabStrip = (TabControl)Parent;
                // The page has to be removed from the tab strip before disposal, so the control is
                // not left holding a disposed page.
                tabStrip.TabPages.RemoveAt(tabStrip.TabPages.IndexOf(this));
            }
            m_Instance = null;
            base.Dispose();
        }

		#endregion Override Methods
        #region Internal Events Method
		/// <summary>
		/// This method is attached to OnLoginSucces event of Buddy list page.
		/// It close the current page, show the new page and dispose.
		/// </summary>
		/// <param name="sender">The object calling this event.</param>
		/// <param name="e">Some more info about the event.</param>
        public void OnLoginSuccess(object sender, EventArgs e)
		{
			VelsanixUtil.YahooHostUser = txtID.Text;
			VelsanixUtil.YahooHostPassword = txtPassword.Text;
			VelsanixUtil.YahooInvisibleChoice = chkInvisible.Checked;

            YahooBuddyPage yahoo = YahooBuddyPage.Instance;
            yahoo.Scale(VelsanixUtil.GetScaledFactor());
            yahoo.LoggedIn = true;
			yahoo.SwitchState(true);
            yahoo.Invisible = chkInvisible.Checked;
            yahoo.FullName = txtID.Text;

			if(Parent is TabManager)
			{
				TabManager tabControl = (TabManager)this.Parent;
                // The buddy page is inserted right after this page before this page is removed, so
                // it takes over the same tab position.
                tabControl.TabPages.Insert(tabControl.TabPages.IndexOf(this) + 1, yahoo);
                tabControl.TabPages.RemoveAt(tabControl.TabPages.IndexOf(this));
				tabControl.SelectedIndex = tabControl.TabPages.IndexOf(yahoo);
			}

            // Cleared before disposal so Instance never hands out a disposed page.
            m_Instance = null;
			base.Dispose();
		}
		/// <summary>
		/// This method is attached to OnLoginFail event of Velsanix.
		/// </summary>
		/// <param name="sender">The object calling this event.</param>
		/// <param name="e">Some more info about the event.</param>
        public void OnLoginFail(object sender, EventArgs e)
		{
			MessageBox.Show(String.Format(VelsanixUtil.GetResString("LogInPage_sLogInFail", Culture), "Yahoo!")
							, VelsanixUtil.GetResString("General_sVelsanix", Culture),
							  MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			SwitchState(false);
			txtID.SelectAll();
			txtID.Focus();
		}


		#endregion Internal Events Method

    }
}
