/*
 * Shows the signed-in user's buddy list as a tab page, together with the menus, status controls
 * and server event handlers around it. GetInstance creates one shared page, which starts on a
 * waiting panel with its menus disabled. OnFullListComing or OnOnlineListComing later fills
 * m_lsBuddies and switches to the list. Menu items and list events open other pages in the parent
 * tab control, show dialogs, or send changes to VelsanixOutService before updating m_lsBuddies and
 * redrawing lstBuddies. Logging out sends the traffic totals, closes every IVelsanixPage tab (this
 * one included, which clears the shared instance), adds the login page and shows the traffic
 * totals and cost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using GDIPlusLib.Controls;
using GDIPlusLib.ControlPlus;
using GDIPlusLib.Notification;
using Microsoft.WindowsCE.Forms;
using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Properties;
using VelsaNix.Services;
using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
    /// <summary>
	/// Summary description for BuddyPage.
	/// </summary>
	public class VelsanixBuddyPage : TabPage, IVelsanixPage
	{
		#region Declarations

		#region Controls
		private MainMenu mnuMain;
		private MenuItem mnuMenu;
		private MenuItem mnuMenuSearch;
		private MenuItem mnuMenuDating;
		private MenuItem mnuMenuVServices;
		private MenuItem mnuMenuBreak1;
		private MenuItem mnuMenuEditProfile;
		private MenuItem mnuMenuConfig;
		private MenuItem mnuMenuBreak2;
		private MenuItem mnuMenuLogOut;
		private MenuItem mnuContacts;
		private MenuItem mnuContactsAddContact;
		private MenuItem mnuContactsBreak1;
		private MenuItem mnuContactsChatWith;
		private MenuItem mnuContactsSendBroadcast;
		private MenuItem mnuContactsConference;
		private MenuItem mnuContactsBreak2;
		private MenuItem mnuContactsShowOffline;
		private MenuItem mnuContactsIgnoreList;
		private PictureBox picAvatar;
		private BuddyStatusPlus lblBuddyStatus;
		private TextBoxPlus txtStatus;
		private Panel pnlBuddies;
		private ContextMenu mnuStatus;
		private MenuItem mnuStatusAvail;
		private MenuItem mnuStatusInvis;
		private MenuItem mnuStatusBreak;
		private MenuItem mnuStatusLogOut;
		private ListBoxPlus lstBuddies;
        /// <summary>
        /// Shown while the buddy list is loading; Buddies2Waitting and Waitting2Buddies switch
        /// between this panel and pnlBuddies.
        /// </summary>
        private Panel pnlWaitting;
        private Label lblWaitting;
        private IContainer components;
		private GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
		private ButtonPlus btnStatusOK;
        #endregion

        private CultureInfo culture;
		/// <summary>
		/// Shared instance handed out by GetInstance; ClosePage sets it back to null so the next
		/// GetInstance builds a fresh page.
		/// </summary>
		private static VelsanixBuddyPage m_Instance;
		/// <summary>
		/// Buddy list model. It stays null until OnFullListComing or OnOnlineListComing assigns it,
		/// and each PopulateBuddyList call redraws lstBuddies from it.
		/// </summary>
		private BuddyList m_lsBuddies;
		private bool m_bInvisible;
		
		/// <summary>
		/// Soft input panel, enabled only while txtStatus is being edited.
		/// </summary>
		private readonly InputPanel inpPnl;

		private BuddyViewStyle m_BuddyListStyle;
        

		private readonly NotificationWithSoftKeys ntfAddMe = new NotificationWithSoftKeys();
        
		/// <summary>
		/// Created on first use by mnuContactsChatWith_Click and reused afterwards, so its
		/// ResponseSubmitted handler is attached only once.
		/// </summary>
		private NotificationWithSoftKeys ntfChatWith;
		/// <summary>
		/// Status string as it stood when txtStatus gained focus, or as last committed.
		/// UpdateStatusString compares against it so an unchanged text is not sent again.
		/// </summary>
		private string sStatus;

		/// <summary>
		/// Created lazily by RenameGroup, with its handler attached once.
		/// </summary>
		private NotificationWithSoftKeys ntfRenameGrp;
		/// <summary>
		/// Name of the group being renamed. It is stored before the form is shown because the
		/// response handler receives only the new name.
		/// </summary>
		private string m_sOldGroupName;

		/// <summary>
		/// Last active-information string already shown, so a repeated identical message does not
		/// prompt again.
		/// </summary>
		private string m_sOldActiveStr;
		/// <summary>
		/// Nick of the user who sent the latest add-friend request.
		/// </summary>
		private string sAdderNick;

        #endregion

        #region InitializeComponent

		protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the designer container; the base class is disposed in
			// both cases.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VelsanixBuddyPage));
            this.mnuMain = new MainMenu();
            this.mnuContacts = new MenuItem();
            this.mnuContactsAddContact = new MenuItem();
            this.mnuContactsBreak1 = new MenuItem();
            this.mnuContactsChatWith = new MenuItem();
            this.mnuContactsSendBroadcast = new MenuItem();
            this.mnuContactsConference = new MenuItem();
            this.mnuContactsBreak2 = new MenuItem();
            this.mnuContactsShowOffline = new MenuItem();
            this.mnuContactsIgnoreList = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.mnuMenuSearch = new MenuItem();
            this.mnuMenuDating = new MenuItem();
            this.mnuMenuVServices = new MenuItem();
            this.mnuMenuBreak1 = new MenuItem();
            this.mnuMenuEditProfile = new MenuItem();
            this.mnuMenuConfig = new MenuItem();
            this.mnuMenuBreak2 = new MenuItem();
            this.mnuMenuLogOut = new MenuItem();
            this.picAvatar = new PictureBox();
            this.lblBuddyStatus = new BuddyStatusPlus();
            this.mnuStatus = new ContextMenu();
            this.mnuStatusAvail = new MenuItem();
            this.mnuStatusInvis = new MenuItem();
            this.mnuStatusBreak = new MenuItem();
            this.mnuStatusLogOut = new MenuItem();
            this.txtStatus = new TextBoxPlus();
            this.pnlBuddies = new Panel();
            this.btnStatusOK = new ButtonPlus();
            this.lstBuddies = new ListBoxPlus(false);
            this.pnlWaitting = new Panel();
            this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new Label();
            this.pnlBuddies.SuspendLayout();
            this.pnlWaitting.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuContacts);
            this.mnuMain.MenuItems.Add(this.mnuMenu);
            // 
            // mnuContacts
            // 
            this.mnuContacts.MenuItems.Add(this.mnuContactsAddContact);
            this.mnuContacts.MenuItems.Add(this.mnuContactsBreak1);
            this.mnuContacts.MenuItems.Add(this.mnuContactsChatWith);
            this.mnuContacts.MenuItems.Add(this.mnuContactsSendBroadcast);
            this.mnuContacts.MenuItems.Add(this.mnuContactsConference);
            this.mnuContacts.MenuItems.Add(this.mnuContactsBreak2);
            this.mnuContacts.MenuItems.Add(this.mnuContactsShowOffline);
            this.mnuContacts.MenuItems.Add(this.mnuContactsIgnoreList);
            resources.ApplyResources(this.mnuContacts, "mnuContacts");
            // 
            // mnuContactsAddContact
            // 
            resources.ApplyResources(this.mnuContactsAddContact, "mnuContactsAddContact");
            this.mnuContactsAddContact.Click += new EventHandler(this.mnuContactsAddContact_Click);
            // 
            // mnuContactsBreak1
            // 
            resources.ApplyResources(this.mnuContactsBreak1, "mnuContactsBreak1");
            // 
            // mnuContactsChatWith
            // 
            resources.ApplyResources(this.mnuContactsChatWith, "mnuContactsChatWith");
            this.mnuContactsChatWith.Click += new EventHandler(this.mnuContactsChatWith_Click);
            // 
            // mnuContactsSendBroadcast
            // 
            resources.ApplyResources(this.mnuContactsSendBroadcast, "mnuContactsSendBroadcast");
            this.mnuContactsSendBroadcast.Click += new EventHandler(this.mnuContactsSendBroadcast_Click);
            // 
            // mnuContactsConference
            // 
            resources.ApplyResources(this.mnuContactsConference, "mnuContactsConference");
            this.mnuContactsConference.Click += new EventHandler(this.mnuContactsConference_Click);
            // 
            // mnuContactsBreak2
            // 
            resources.ApplyResources(this.mnuContactsBreak2, "mnuContactsBreak2");
            // 
            // mnuContactsShowOffline
            // 
            this.mnuContactsShowOffline.Checked = true;
            resources.ApplyResources(this.mnuContactsShowOffline, "mnuContactsShowOffline");
            this.mnuContactsShowOffline.Click += new EventHandler(this.mnuContactsShowOffline_Click);
            // 
            // mnuContactsIgnoreList
            // 
            resources.ApplyResources(this.mnuContactsIgnoreList, "mnuContactsIgnoreList");
            this.mnuContactsIgnoreList.Click += new EventHandler(this.mnuContactsIgnoreList_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMenuSearch);
            this.mnuMenu.MenuItems.Add(this.mnuMenuDating);
            this.mnuMenu.MenuItems.Add(this.mnuMenuVServices);
            this.mnuMenu.MenuItems.Add(this.mnuMenuBreak1);
            this.mnuMenu.MenuItems.Add(this.mnuMenuEditProfile);
            this.mnuMenu.MenuItems.Add(this.mnuMenuConfig);
            this.mnuMenu.MenuItems.Add(this.mnuMenuBreak2);
            this.mnuMenu.MenuItems.Add(this.mnuMenuLogOut);
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            // 
            // mnuMenuSearch
            // 
            resources.ApplyResources(this.mnuMenuSearch, "mnuMenuSearch");
            this.mnuMenuSearch.Click += new EventHandler(this.mnuMenuSearch_Click);
            // 
            // mnuMenuDating
            // 
            resources.ApplyResources(this.mnuMenuDating, "mnuMenuDating");
            this.mnuMenuDating.Click += new EventHandler(this.mnuMenuDating_Click);
            // 
            // mnuMenuVServices
            // 
            resources.ApplyResources(this.mnuMenuVServices, "mnuMenuVServices");
            // 
            // mnuMenuBreak1
            // 
            resources.ApplyResources(this.mnuMenuBreak1, "mnuMenuBreak1");
            // 
            // mnuMenuEditProfile
            // 
            resources.ApplyResources(this.mnuMenuEditProfile, "mnuMenuEditProfile");
            this.mnuMenuEditProfile.Click += new EventHandler(this.mnuMenuEditProfile_Click);
            // 
            // mnuMenuConfig
            // 
            resources.ApplyResources(this.mnuMenuConfig, "mnuMenuConfig");
            this.mnuMenuConfig.Click += new EventHandler(this.mnuMenuConfig_Click);
            // 
            // mnuMenuBreak2
            // 
            resources.ApplyResources(this.mnuMenuBreak2, "mnuMenuBreak2");
            // 
            // mnuMenuLogOut
            // 
            resources.ApplyResources(this.mnuMenuLogOut, "mnuMenuLogOut");
            this.mnuMenuLogOut.Click += new EventHandler(this.mnuMenuLogOut_Click);
            // 
            // picAvatar
            // 
            resources.ApplyResources(this.picAvatar, "picAvatar");
            this.picAvatar.Name = "picAvatar";
            // 
            // lblBuddyStatus
            // 
            resources.ApplyResources(this.lblBuddyStatus, "lblBuddyStatus");
            this.lblBuddyStatus.Menu = this.mnuStatus;
            this.lblBuddyStatus.Name = "lblBuddyStatus";
            // 
            // mnuStatus
            // 
            this.mnuStatus.MenuItems.Add(this.mnuStatusAvail);
            this.mnuStatus.MenuItems.Add(this.mnuStatusInvis);
            this.mnuStatus.MenuItems.Add(this.mnuStatusBreak);
            this.mnuStatus.MenuItems.Add(this.mnuStatusLogOut);
            // 
            // mnuStatusAvail
            // 
            resources.ApplyResources(this.mnuStatusAvail, "mnuStatusAvail");
            this.mnuStatusAvail.Click += new EventHandler(this.mnuStatusAvail_Click);
            // 
            // mnuStatusInvis
            // 
            resources.ApplyResources(this.mnuStatusInvis, "mnuStatusInvis");
            this.mnuStatusInvis.Click += new EventHandler(this.mnuStatusInvis_Click);
            // 
            // mnuStatusBreak
            // 
            resources.ApplyResources(this.mnuStatusBreak, "mnuStatusBreak");
            // 
            // mnuStatusLogOut
            // 
            resources.ApplyResources(this.mnuStatusLogOut, "mnuStatusLogOut");
            this.mnuStatusLogOut.Click += new EventHandler(this.mnuStatusLogOut_Click);
            // 
            // txtStatus
            // 
            resources.ApplyResources(this.txtStatus, "txtStatus");
            this.txtStatus.BackColor = SystemColors.AppWorkspace;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.MaxLength = 100;
            this.txtStatus.GotFocus += new EventHandler(this.txtStatus_GotFocus);
            this.txtStatus.LostFocus += new EventHandler(this.txtStatus_LostFocus);
            this.txtStatus.KeyPress += new KeyPressEventHandler(this.txtStatus_KeyPress);
            // 
            // pnlBuddies
            // 
            this.pnlBuddies.Controls.Add(this.btnStatusOK);
            this.pnlBuddies.Controls.Add(this.lstBuddies);
            this.pnlBuddies.Controls.Add(this.picAvatar);
            this.pnlBuddies.Controls.Add(this.lblBuddyStatus);
            this.pnlBuddies.Controls.Add(this.txtStatus);
            resources.ApplyResources(this.pnlBuddies, "pnlBuddies");
            this.pnlBuddies.Name = "pnlBuddies";
            // 
            // btnStatusOK
            // 
            resources.ApplyResources(this.btnStatusOK, "btnStatusOK");
            this.btnStatusOK.Name = "btnStatusOK";
            this.btnStatusOK.OwnDrawColor = Color.White;
            this.btnStatusOK.UseOwnColor = false;
            this.btnStatusOK.Click += new EventHandler(this.btnStatusOK_Click);
            // 
            // lstBuddies
            // 
            resources.ApplyResources(this.lstBuddies, "lstBuddies");
            this.lstBuddies.Name = "lstBuddies";
            // 
            // pnlWaitting
            // 
            this.pnlWaitting.Controls.Add(this.anmWaitting);
            this.pnlWaitting.Controls.Add(this.lblWaitting);
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.Name = "pnlWaitting";
            // 
            // anmWaitting
            // 
            this.anmWaitting.DelayInterval = 100;
            this.anmWaitting.FrameWidth = 16;
            resources.ApplyResources(this.anmWaitting, "anmWaitting");
            this.anmWaitting.Name = "anmWaitting";
            // 
            // lblWaitting
            // 
            resources.ApplyResources(this.lblWaitting, "lblWaitting");
            this.lblWaitting.Name = "lblWaitting";
            // 
            // VelsanixBuddyPage
            // 
            this.Controls.Add(this.pnlBuddies);
            this.Controls.Add(this.pnlWaitting);
            this.Name = "VelsanixBuddyPage";
            resources.ApplyResources(this, "$this");
            this.pnlBuddies.ResumeLayout(false);
            this.pnlWaitting.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #endregion

        #region Buddy List Events Handling
        /// <summary>
        /// Copies the collapsed or expanded state from the clicked group control into the model
        /// group with the same name, then rebuilds the list. The rebuild reads group state from
        /// m_lsBuddies, so without the model update it would undo the change.
        /// </summary>
        private void lstBuddies_OnGroupStatusChanged(object sender, bool isCollapsed)
		{
			string	groupName = ((GroupPlus)sender).GroupName;

			foreach (Group grp in m_lsBuddies.Groups)
			{
				if (grp.Name == groupName)
				{
					grp.Status = isCollapsed ? GroupStatus.Collapsed : GroupStatus.Expanded;
					break;
				}
			}
			
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}

		/// <summary>
		/// Dispatches list events by the kind of row that raised them. Senders that are neither
		/// BuddyPlus nor GroupPlus are ignored.
		/// </summary>
		private void lstBuddies_OnBuddyEvent(object sender, BuddyEventArgs e)
		{
			if (sender is BuddyPlus)
			{
				lstBuddies_BuddyEventHandler((BuddyPlus)sender, e);
			}
			else if (sender is GroupPlus)
			{
				lstBuddies_GroupEventHandler((GroupPlus)sender, e);
			}
		}

		/// <summary>
		/// Removes a group only if it exists in the model, has no buddies and the user confirms.
		/// The confirmation defaults to No (Button2). The server is told first, then the model is
		/// changed and the list rebuilt.
		/// </summary>
		private void DeleteGroup(string sGroupName)
		{
			Group	delGroup = null;

			foreach (Group grp in m_lsBuddies.Groups)
			{
				if (grp.Name == sGroupName)
				{
					delGroup = grp;
					break;
				}
			}

			if (delGroup == null) return;

			if (delGroup.Buddies.Count > 0)
			{
				MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sGroupNotEmpty", culture), VelsanixUtil.GetResString("General_sError", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}

			// The prompt resource is a format string whose {0} receives the group name.
			if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sDelGroupPrompt", culture), delGroup.Name), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;

			VelsanixOutService.DeleteGroup(delGroup.Name);
			m_lsBuddies.RemoveGroup(delGroup.Name);
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}

		/// <summary>
		/// Shows a form notification whose text field is pre-filled with the current group name.
		/// The reply arrives asynchronously in ntfRenameGrp_ResponseSubmitted.
		/// </summary>
		private void RenameGroup(GroupPlus grp)
		{
			if (ntfRenameGrp == null)
			{
				ntfRenameGrp = new NotificationWithSoftKeys();
				ntfRenameGrp.ResponseSubmitted += ntfRenameGrp_ResponseSubmitted;
			}
            m_sOldGroupName = grp.GroupName;
            ntfRenameGrp.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
			ntfRenameGrp.Text = "<form>" + VelsanixUtil.GetResString("VelsanixBuddyPage_sRenameGrpText", culture) + "<br/><input name=\"name\" type=\"text\" value=\"" + grp.GroupName + "\" /></form>";
			ntfRenameGrp.InitialDuration = 99999;
			ntfRenameGrp.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Default, VelsanixUtil.GetResString("General_sRename", culture));
			ntfRenameGrp.RightSoftKey = new NotificationSoftKey(SoftKeyType.Back, VelsanixUtil.GetResString("General_sNo", culture));
			ntfRenameGrp.Visible = true;
		}

		/// <summary>
		/// The response is the submitted form as name=value. If it ends with "=", the field was
		/// empty and nothing happens. Otherwise the text after the first "=" is trimmed. For
		/// example, "name=Friends " gives "Friends". The rename proceeds only when the name is
		/// non-empty and different, and the server is told only after the model rename returns
		/// true.
		/// </summary>
		private void ntfRenameGrp_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
			string	response = e.Response;
			if (!response.EndsWith("="))
			{
				response = response.Substring(response.IndexOf("=") + 1).Trim();
				if (response != string.Empty && response != m_sOldGroupName)
				{
					if (m_lsBuddies.RenameGroup(m_sOldGroupName, response))
					{
						lstBuddies.Invalidate();
						VelsanixOutService.RenameGroup(m_sOldGroupName, response);
					}
				}
			}
		}

		/// <summary>
		/// Handles context actions on a group row. AddBuddy opens the shared add-friend form with
		/// this group preselected.
		/// </summary>
		private void lstBuddies_GroupEventHandler(GroupPlus grp, BuddyEventArgs e)
		{
			switch (e.EventType)
			{
				case BuddyEventType.Delete:
					DeleteGroup(grp.GroupName);
					break;
				case BuddyEventType.AddBuddy:
					frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();
					f.IsResponse = false;
					f.IsMoving = false;
					f.BonusService = false;
					f.SetGroupList(lstBuddies.GetGroupNames());
					f.SetGroupName(grp.GroupName);
					
					f.ShowDialog();
					break;
				case BuddyEventType.RenameGroup:
					RenameGroup(grp);
					break;
				case BuddyEventType.Conf:
                    OpenPage(VelsanixConfInvitePage.Instance);
					break;
			}
		}

		/// <summary>
		/// Handles context actions on a buddy row. PlayGameCaro sends the game request and then
		/// confirms to the user that the invitation went out.
		/// </summary>
		private void lstBuddies_BuddyEventHandler(BuddyPlus bd, BuddyEventArgs e)
		{
			switch (e.EventType)
			{
				case BuddyEventType.Call:
					BuddyCall(bd);
					break;
				case BuddyEventType.Chat:
					BuddyChat(bd.NickName);
					break;
				case BuddyEventType.MoveTo:
					BuddyMove2Group(bd);
					break;
				case BuddyEventType.Delete:
					DeleteBuddy(bd);
					break;
				case BuddyEventType.Conf:
                    OpenPage(VelsanixConfInvitePage.Instance);
					break;
				case BuddyEventType.VServicestat:
					VelsanixUtil.ShowNotification(bd.HTMLString, 100000, false);
					break;
				case BuddyEventType.PlayGameCaro:
					VelsanixOutService.GameCaroRequestInfo(bd.NickName);
					MessageBox.Show(VelsanixUtil.GetResString("VelsanixCaroPage_SendInvitation"));
					break;
			}
		}

		/// <summary>
		/// Confirms with No as the default button, then removes the friend on the server, removes
		/// it from the model and rebuilds the list.
		/// </summary>
		private void DeleteBuddy(BuddyPlus bd)
		{
			if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sDelBuddyPrompt", culture), bd.NickName), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;

			VelsanixOutService.DeleteFriend(bd.GroupName, bd.NickName);
			m_lsBuddies.RemoveBuddy(bd.NickName);
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}

		/// <summary>
		/// An empty phone number only shows a message; no call is attempted.
		/// </summary>
		private void BuddyCall(BuddyPlus bd)
		{
			if (bd.PhoneNumber == string.Empty)
			{
				MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sPhoneNumber", culture), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}
			VelsanixUtil.MakeCall(bd.PhoneNumber);
		}

		/// <summary>
		/// Selects the chat tab for the nick, adding it first if it is not open. A newly added page
		/// is assumed to be the last tab, so its index is Count - 1.
		/// </summary>
		private void BuddyChat(string bdNick)
		{
            TabManager tc = (TabManager)Parent;
            int index = tc.TabPages.IndexOf(VelsanixChatPage.GetPage(bdNick));
			if (index < 0)
			{
                VelsanixUtil.AddTabPage(this, VelsanixChatPage.GetPage(bdNick));
				index = tc.TabPages.Count - 1;
			}
			tc.SelectedIndex = index;
		}

		/// <summary>
		/// Reuses the add-friend form in moving mode with the buddy's current group preselected.
		/// The server and the model are changed only when the dialog returns OK.
		/// </summary>
		private void BuddyMove2Group(BuddyPlus bd)
		{
			using (frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance())
			{
				f.IsMoving = true;
				f.BonusService = false;
				f.IsResponse = false;
				f.SetGroupList(GetGroupNames());
				f.SetContactName(bd.NickName);
				f.SetGroupName(bd.GroupName);

				if (f.ShowDialog() == DialogResult.OK)
				{
					string	newGrpName = f.NewGroupName;
					VelsanixOutService.ChangeGroup(bd.NickName, bd.GroupName, newGrpName);
					m_lsBuddies.ChangeGroup(bd.NickName, bd.GroupName, newGrpName);
					lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
				}
			}
		}
		#endregion

		#region Status handler
		/// <summary>
		/// Leaves the loading state. The animation stops and both top-level menus are re-enabled.
		/// </summary>
		internal void Waitting2Buddies()
		{
			anmWaitting.StopAnimation();
			pnlBuddies.Visible = true;
			pnlWaitting.Visible = false;
			mnuContacts.Enabled = mnuMenu.Enabled = true;
		}

		/// <summary>
		/// Enters the loading state. The menus are disabled so no command runs against a list that
		/// is not loaded.
		/// </summary>
		internal void Buddies2Waitting()
		{
			anmWaitting.StartAnimation();
			pnlWaitting.Visible = true;
			pnlBuddies.Visible = false;
			mnuContacts.Enabled = mnuMenu.Enabled = false;
		}

		/// <summary>
		/// Opens a page in the parent tab control, adding it only if it is not already there, and
		/// selects it. Nothing happens when the parent is not a TabControl.
		/// </summary>
		private void OpenPage(TabPage page)
		{
		    if (Parent is TabControl)
		    {
                TabControl tc = (TabControl)Parent;
                if (!tc.TabPages.Contains(page)) VelsanixUtil.AddTabPage(tc, page);
		        tc.SelectedIndex = tc.TabPages.IndexOf(page);
		    }
		}

	    /// <summary>
	    /// Group names taken in model order from m_lsBuddies.
	    /// </summary>
	    public string[] GetGroupNames()
		{
			List<string>	names = new List<string>();
			foreach (Group grp in m_lsBuddies.Groups)
			{
				names.Add(grp.Name);
			}
			return names.ToArray();
		}

		public bool FindBuddy(string sNick)
		{
			return m_lsBuddies.IsBuddyExist(sNick);
		}

		#region Properties
		/// <summary>
		/// Setting this value updates the status label and, through SetStatus, the menu checks, the
		/// list and the status string. The server status is sent separately by the status menu
		/// handlers.
		/// </summary>
		public bool Invisible
		{
			set 
			{
				m_bInvisible = value;
				lblBuddyStatus.Status	= value ? BuddyStatusPlus.BuddyStatus.BUDDY_INVIS : BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE;
				SetStatus(value);
			}
			get
			{
				return m_bInvisible;
			}
		}
		public string FullName
		{
			set
			{
				lblBuddyStatus.Text = value;
			}
			get
			{
				return lblBuddyStatus.Text;
			}
		}
		public BuddyViewStyle BuddyListStyle
		{
			get { return m_BuddyListStyle; }
			// Stores the style and applies it to lstBuddies in one assignment.
			set { lstBuddies.ViewStyle = m_BuddyListStyle = value; }
		}
		public BuddyList BuddyList
		{
			get { return m_lsBuddies; }
		}
		#endregion

		#endregion

		#region VelsanixGUI eventHandler
		/// <summary>
		/// The sender string is "number\tmessage" and must contain a tab. For example,
		/// "0123\tHello" gives the number "0123" and the message "Hello". If the user answers Yes,
		/// the message is sent by SMS and any failure is swallowed. The string is remembered either
		/// way, so the same information is not offered twice in a row.
		/// </summary>
		public void OnActiveInformation(object sender, EventArgs e)
		{
			string	activeInfo = (string)sender;
			if (m_sOldActiveStr != activeInfo)
			{
				string	mobilenum = activeInfo.Substring(0, activeInfo.IndexOf("\t"));
				string	message = activeInfo.Substring(mobilenum.Length + 1);
				
				string	prompt = VelsanixUtil.GetResString("VelsanixLoginPage_sActiveInfoText", culture) + "\r\n\r\n" + mobilenum + "\r\n" + message;
				if (MessageBox.Show(prompt, VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					try
					{
						VelsanixUtil.SendSMS(mobilenum, message);
					}
					catch {}
				}
				m_sOldActiveStr = activeInfo;
			}
		}
		public void OnInfoComing(object sender, EventArgs e)
		{
			string	info = (string)sender;
			// The full name is the text before the first tab, and a tab must be present.
			FullName = info.Substring(0, info.IndexOf("\t"));
		}
		/// <summary>
		/// Receives the complete list, caches it through VelsanixUtil.CacheFriendList, shows it and
		/// leaves the waiting state.
		/// </summary>
		public void OnFullListComing(object sender, EventArgs e)
		{
			m_lsBuddies = (BuddyList) sender;
			VelsanixUtil.CacheFriendList(0, VelsanixUtil.HostUser, m_lsBuddies);
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
			Waitting2Buddies();
		}

		/// <summary>
		/// Reloads the cached list and marks the buddies listed by index as online, along with any
		/// non-empty status strings. If the cache cannot be read, the stored checksum is set to -1,
		/// the user is told and the session is logged out without a prompt.
		/// </summary>
		public void OnOnlineListComing(object buddies, EventArgs e)
		{
			m_lsBuddies = VelsanixUtil.ReadFriendList(0, VelsanixUtil.HostUser);
			if (m_lsBuddies == null)
			{
				VelsanixUtil.SetBuddyListCheckSum(0, VelsanixUtil.HostUser, -1);
				MessageBox.Show(VelsanixUtil.GetResString("General_sReadDataError", culture), "Velsanix", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				DoLogOutVelsanix();
				return;
			}

			List<OnlineBuddy>	onlines = (List<OnlineBuddy>) buddies;
			foreach (OnlineBuddy bd in onlines)
			{
				m_lsBuddies.ChangeBuddyStatus(bd.Index, BuddyStatus.STATUS_ONLINE);
				if (bd.StatusString != string.Empty) m_lsBuddies.ChangeBuddyStatusString(bd.Index, bd.StatusString);
			}
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
			
			Waitting2Buddies();
		}

		/// <summary>
		/// Each system message gets its own notification that stays up until dismissed with OK.
		/// </summary>
		public void OnSysMessComing(object sender, EventArgs e)
		{
			string mess = (string) sender;
			NotificationWithSoftKeys	notification = new NotificationWithSoftKeys();
			notification.Caption = VelsanixUtil.GetResString("General_sAnnounce", culture);
			notification.Text = mess;
			notification.InitialDuration = 99999;
			notification.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Back, "OK");
			notification.Visible = true;
		}
		
		/// <summary>
		/// Ignored until a list is loaded. An open chat with the buddy is told the new state, a
		/// toast is shown for 3 seconds, and then the model is changed and the list repainted in
		/// place rather than rebuilt.
		/// </summary>
		public void OnUpdateBuddyStatus(object sender, EventArgs e)
		{
			if (m_lsBuddies != null)
			{
				Buddy bd = (Buddy)sender;
				if (VelsanixChatPage.IsChattedWith(bd.Nick)) VelsanixChatPage.GetPage(bd.Nick).NotifyStatus(bd.Status == BuddyStatus.STATUS_ONLINE);
				frmNotification	notification;
				if (bd.Status == BuddyStatus.STATUS_ONLINE)
				{
                    notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OnlineBuddy, bd.Nick + VelsanixUtil.GetResString("BuddyPage_sOnlineBuddy", culture), "");
				}
				else
				{
                    notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, bd.Nick + VelsanixUtil.GetResString("BuddyPage_sOfflineBuddy", culture), "");
				}
				notification.Show(3000);
				m_lsBuddies.ChangeBuddyStatus(bd.Nick, bd.Status);
				lstBuddies.Invalidate();
				lstBuddies.UpdateSelectedItem();
			}
		}

		/// <summary>
		/// Updates only the status text, with the same null guard and in-place repaint as status
		/// changes.
		/// </summary>
		public void OnUpdateBuddyStatusString(object sender, EventArgs e)
		{
			if (m_lsBuddies != null)
			{
				Buddy bd = (Buddy)sender;
				m_lsBuddies.ChangeBuddyStatusString(bd.Nick, bd.StatusString);
				lstBuddies.Invalidate();
				lstBuddies.UpdateSelectedItem();
			}
		}

		/// <summary>
		/// A new buddy is added to its group and the list rebuilt. An existing buddy only has its
		/// status and status string refreshed, without a redraw.
		/// </summary>
		public void OnAddFriendSuccess(object sender, EventArgs e)
		{
			Buddy	bd = (Buddy)sender;
			if (!m_lsBuddies.IsBuddyExist(bd.Nick))
			{
				m_lsBuddies.AddBuddyToGroup(bd.GroupName, bd);
				lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
			}
			else
			{
				m_lsBuddies.ChangeBuddyStatus(bd.Nick, bd.Status);
				m_lsBuddies.ChangeBuddyStatusString(bd.Nick, bd.StatusString);
			}
		}
		/// <summary>
		/// If the requester is already a buddy, the request is accepted automatically with the
		/// group that holds them. Otherwise the user is asked: Yes opens the add-friend form in
		/// response mode to choose a group, and No sends a refusal with an empty group name.
		/// </summary>
		public void OnSomeOneAddMe(object sender, EventArgs e)
		{
			Buddy				bd = (Buddy) sender;
			sAdderNick = bd.Nick;

			if (m_lsBuddies.IsBuddyExist(sAdderNick))
			{
				foreach (Group grp in m_lsBuddies.Groups)
				{
					if (grp.IsBuddyExist(bd.Nick))
					{
						string	mesg = string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sSomeoneAddMe", Culture), sAdderNick);
						MessageBox.Show(mesg, VelsanixUtil.GetResString("General_sAnnounce", Culture), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
						VelsanixOutService.RespondAddFriend(true, grp.Name, bd.Nick);
						return;
					}
				}
			}
			else
			{
				if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("VelsanixBuddyPage_sSomeoneAddMeQuestion", Culture), sAdderNick, bd.RealName), VelsanixUtil.GetResString("General_sAnnounce", Culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					ntfAddMe.Visible	= false;
					frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();
				    f.IsResponse = true;
					f.SetContactName(sAdderNick);
					f.SetGroupList(GetGroupNames());
					f.IsMoving = false;
					f.BonusService = false;
					
					f.ShowDialog();
				}
				else
				{
					ntfAddMe.Visible = false;
					VelsanixOutService.RespondAddFriend(false, "", sAdderNick);
				}
			}
		}

		/// <summary>
		/// Appends one item per service under the services menu. Each item's text is "ServiceType
		/// Name", which mnuMenuVServices_Click parses back to get the service id.
		/// </summary>
		public void OnVServiceList(object services, EventArgs e)
		{
			List<VService>	sers = (List<VService>) services;
			MenuItem		vitem;
			foreach (VService ser in sers)
			{
				vitem = new MenuItem();
				vitem.Text = ser.ServiceType + " " + ser.Name;
				vitem.Click+= mnuMenuVServices_Click;
				mnuMenuVServices.MenuItems.Add(vitem);
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Construction is reached through GetInstance. UpdateLocale must run after
		/// InitializeComponent because it writes to the created controls. The page ends in the
		/// waiting state until a list arrives.
		/// </summary>
		protected VelsanixBuddyPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			UpdateLocale();
			inpPnl = new InputPanel();

			lstBuddies.UseContextMenu = true;
			lstBuddies.BonusService = false;
			lstBuddies.OnBuddyEvent += lstBuddies_OnBuddyEvent;
			lstBuddies.OnGroupStatusChanged += lstBuddies_OnGroupStatusChanged;

			lstBuddies.BackgroundImage = Utilities.VelsanixAds.BackgroundImage;
			anmWaitting.Image = Resources.busy;
            picAvatar.Image = Resources.avatar32;
			txtStatus.BackColor = Color.LightCyan;
			
			Buddies2Waitting();
		}
		
		public static VelsanixBuddyPage GetInstance()
		{
			if (m_Instance == null) m_Instance = new VelsanixBuddyPage();

			return m_Instance;
		}
		#endregion

		/// <summary>
		/// Centres the busy animation horizontally at a scaled 16-pixel size. For example, with
		/// Width 240 and size 16, Left = 120 - 8 = 112. The null checks cover resize calls made
		/// before the controls exist.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			if (anmWaitting != null)
			{
				int size = VelsanixUtil.GetScaledDistance(16, true);
				anmWaitting.Bounds = new Rectangle(Width / 2 - size / 2, anmWaitting.Top, size, size);
			}
			if (lblBuddyStatus != null)
			{
				lblBuddyStatus.Location = new Point(txtStatus.Left, lblBuddyStatus.Top);
			}
		}

		/// <summary>
		/// Reapplies the current culture to menu texts, the waiting label and the list, and
		/// reapplies the configured list style. It is also called after the settings dialog closes.
		/// </summary>
		public void UpdateLocale()
		{
			ResourceManager resMan = new ResourceManager(typeof(VelsanixBuddyPage));
			culture = VelsanixUtil.CurrentCulture;
			Text = "Velsanix";
            BuddyListStyle = VelsanixUtil.BuddyListStyle;
			lstBuddies.Culture = culture;
		    mnuContacts.Text = resMan.GetString("mnuContacts.Text", culture);
		    mnuContactsAddContact.Text = resMan.GetString("mnuContactsAddContact.Text", culture);
		    mnuContactsChatWith.Text = resMan.GetString("mnuContactsChatWith.Text", culture);
		    mnuContactsConference.Text = resMan.GetString("mnuContactsConference.Text", culture);
		    mnuContactsIgnoreList.Text = resMan.GetString("mnuContactsIgnoreList.Text", culture);
		    mnuContactsSendBroadcast.Text = resMan.GetString("mnuContactsSendBroadcast.Text", culture);
		    mnuContactsShowOffline.Text = resMan.GetString("mnuContactsShowOffline.Text", culture);
		    mnuMenu.Text = resMan.GetString("mnuMenu.Text", culture);
		    mnuMenuConfig.Text = resMan.GetString("mnuMenuConfig.Text", culture);
		    mnuMenuDating.Text = resMan.GetString("mnuMenuDating.Text", culture);
		    mnuMenuVServices.Text = resMan.GetString("mnuMenuVServices.Text", culture);
		    mnuMenuEditProfile.Text = resMan.GetString("mnuMenuEditProfile.Text", culture);
		    mnuMenuLogOut.Text = resMan.GetString("mnuMenuLogOut.Text", culture);
		    mnuMenuSearch.Text = resMan.GetString("mnuMenuSearch.Text", culture);
		    mnuStatusAvail.Text = resMan.GetString("mnuStatusAvail.Text", culture);
		    mnuStatusInvis.Text = resMan.GetString("mnuStatusInvis.Text", culture);
		    mnuStatusLogOut.Text = resMan.GetString("mnuStatusLogOut.Text", culture);
		    lblWaitting.Text = resMan.GetString("lblWaitting.Text", culture);
		}

		#region Contacts SubMenu EventHandler
		private void mnuContactsAddContact_Click(object sender, EventArgs e)
		{
			frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();
			f.IsMoving = false;
			f.IsResponse = false;
			f.BonusService = false;
			f.SetGroupList(lstBuddies.GetGroupNames());
			f.ShowDialog();
		}

		/// <summary>
		/// Shows a form asking for a nick; the reply is handled in ntfChatWith_ResponseSubmitted.
		/// </summary>
		private void mnuContactsChatWith_Click(object sender, EventArgs e)
		{
			if (ntfChatWith == null)
			{
				ntfChatWith = new NotificationWithSoftKeys();
				ntfChatWith.ResponseSubmitted += ntfChatWith_ResponseSubmitted;
			}
            ntfChatWith.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
            ntfChatWith.Text = "<form>" + VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithText", culture) + "<br/><input name=\"nick\" type=\"text\" /></form>";
			ntfChatWith.InitialDuration = 99999;
			ntfChatWith.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Default, VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithLeftKey", culture));
			ntfChatWith.RightSoftKey = new NotificationSoftKey(SoftKeyType.Back, VelsanixUtil.GetResString("VelsanixBuddyPage_sChatWithRightKey", culture));
			ntfChatWith.Visible = true;
		}

		/// <summary>
		/// Takes the untrimmed text after the first "=". For example, "nick=alice" opens a chat
		/// with "alice". An empty field ends with "=" and is ignored.
		/// </summary>
		private void ntfChatWith_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
			string	response = e.Response;
			if (!response.EndsWith("="))
			{
				response = response.Substring(response.IndexOf("=") + 1);
				BuddyChat(response);
			}
		}

		private void mnuContactsSendBroadcast_Click(object sender, EventArgs e)
		{
			OpenPage(new VelsanixBroadcastPage());
		}

		private void mnuContactsConference_Click(object sender, EventArgs e)
		{
			OpenPage(VelsanixConfInvitePage.Instance);
		}

		/// <summary>
		/// The check state is the show-offline flag passed to every PopulateBuddyList call; it
		/// starts checked.
		/// </summary>
		private void mnuContactsShowOffline_Click(object sender, EventArgs e)
		{
			mnuContactsShowOffline.Checked = !mnuContactsShowOffline.Checked;
			lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
		}
		
		private void mnuContactsIgnoreList_Click(object sender, EventArgs e)
		{
			OpenPage(VelsanixIgnoreListPage.Instance);
		}
		#endregion

		#region Menu SubMenu EventHandler
		private void mnuMenuSearch_Click(object sender, EventArgs e)
		{
			OpenPage(VelsanixSearchPage.Instance);
		}

		/// <summary>
		/// The dating list is requested only when the dating page does not already have one.
		/// </summary>
		private void mnuMenuDating_Click(object sender, EventArgs e)
		{
			OpenPage(VelsanixDatingPage.Instance);
			if (!VelsanixDatingPage.HasFriendList)
			{
			    VelsanixDatingPage.Instance.DatingListRequest();
			}
		}

		/// <summary>
		/// Returns false instead of throwing when int.Parse fails; val is 0 in that case.
		/// </summary>
		private static bool Str2Int(string s, out int val)
		{
			val = 0;
			try
			{
				val = int.Parse(s);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the service id from the menu text before the first space. For example, "12
		/// Weather" gives 12. A different id is sent to the server and stored without opening the
		/// page; clicking the same id again opens or selects the service page.
		/// </summary>
		private void mnuMenuVServices_Click(object sender, EventArgs e)
		{
			if (!(sender is MenuItem)) return;
			MenuItem	mnuClick = (MenuItem)sender;
			string		sServiceID = mnuClick.Text.Substring(0, mnuClick.Text.IndexOf(" "));
			int			serID;
			if (Str2Int(sServiceID, out serID))
			{
				VServicePage	vp = VServicePage.Instance;
				if (vp.ServiceID != serID)
				{
					VelsanixOutService.SendBotGetService(VelsanixUtil.Language, serID);
					vp.ServiceID = serID;
				}
				else if (Parent is TabControl)
				{
					TabControl	tc = (TabControl)Parent;
					if (!tc.TabPages.Contains(vp))
					{
						VelsanixUtil.AddTabPage(tc, vp);
					}
					tc.SelectedIndex = tc.TabPages.IndexOf(vp);
				}
			}
		}

		private void mnuMenuEditProfile_Click(object sender, EventArgs e)
		{
			OpenPage(VelsanixEditProfilePage.Instance);
		}

		/// <summary>
		/// The settings dialog is modal, so UpdateLocale runs only after it closes and picks up any
		/// change of language or list style.
		/// </summary>
		private void mnuMenuConfig_Click(object sender, EventArgs e)
		{
		    frmConfig f = new frmConfig();
			f.ShowDialog();
			UpdateLocale();
		}

		private void mnuMenuLogOut_Click(object sender, EventArgs e)
		{
			LogOutVelsanix();
		}
		#endregion

		/// <summary>
		/// Asks for confirmation, with No as the default button, before logging out.
		/// </summary>
		private void LogOutVelsanix()
		{
			if (MessageBox.Show(VelsanixUtil.GetResString("VelsanixBuddyPage_sLogOutPrompt", culture), VelsanixUtil.GetResString("General_sVelsanix", culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No) return;

			DoLogOutVelsanix();
		}

		/// <summary>
		/// Traffic counters are read before the connection is closed. The tabs are walked from the
		/// end because ClosePage removes each page from the collection. This page is one of them,
		/// so Parent is held in tc before the loop.
		/// </summary>
		private void DoLogOutVelsanix()
		{
			int	bytesToHost = CNetwork.GetInstance(NetworkInstance.Velsanix).SentBytes;
			int bytesReceived = CNetwork.GetInstance(NetworkInstance.Velsanix).ReceivedBytes;
			VelsanixOutService.SendTotalsoftheDataTransferred(bytesToHost + bytesReceived);
			VelsanixOutService.Logout(VelsanixUtil.HostUser, 1);

			if (YahooBuddyPage.Instance.LoggedIn) YahooBuddyPage.Instance.LogOutYahoo();

			CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);
			TabControl tc = (TabControl)Parent;
			if (tc != null)
			{
				for (int i = tc.TabPages.Count - 1; i >= 0; i--)
				{
					if (tc.TabPages[i] is IVelsanixPage)
					{
						((IVelsanixPage)tc.TabPages[i]).ClosePage();
					}
				}
			    
				VelsanixUtil.AddTabPage(tc, VelsanixLoginPage.GetInstance());
				tc.SelectedIndex = 0;
			}
            frmNotification	notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, VelsanixUtil.GetResString("General_sDisconnected", culture), "");
			notification.Show(3000);

			// Shown sizes are 1 + bytes / 1000. For example, 2500 bytes sent shows as 3.
			string	strCost = string.Format(VelsanixUtil.GetResString("General_sCost", culture), (1 + bytesToHost / 1000), (1 + bytesReceived / 1000), CalcCost(bytesToHost, bytesReceived));
			MessageBox.Show(strCost, "Velsanix for PPC");
		}

		/// <summary>
		/// Integer division drops partial thousands. For example, sent 2500 and received 4999 give
		/// toPay = 2 + 2 + 4 = 8, so the result is 80.
		/// </summary>
		private static int CalcCost(int sent, int recv)
		{
			int	toPay = 2 + sent / 1000 + recv / 1000;
			return 10 * toPay;
		}

		#region Status and Status String EventHandler
		private void txtStatus_GotFocus(object sender, EventArgs e)
		{
			btnStatusOK.Visible = true;
			// The box shrinks to leave a 5-pixel gap before the OK button. UpdateStatusString restores its width
			// to the button's right edge.
			txtStatus.Width	= btnStatusOK.Left - txtStatus.Left - 5;
			txtStatus.BackColor = BackColor;
			inpPnl.Enabled = true;
			// Remembers the text at the start of editing so UpdateStatusString can tell whether it
			// changed.
			sStatus = txtStatus.Text;
		}

		/// <summary>
		/// Ends editing and restores the full width. A changed text is sent only while the shown
		/// status is online; otherwise the text is cleared. Moving focus to the label can raise
		/// LostFocus and call this method again, but by then sStatus equals the text, so nothing is
		/// sent twice.
		/// </summary>
		private void UpdateStatusString()
		{
			btnStatusOK.Visible = false;
			txtStatus.Width = btnStatusOK.Right - txtStatus.Left;
			txtStatus.BackColor = Color.LightCyan;
			inpPnl.Enabled = false;
			if (txtStatus.Text != sStatus)
			{
			    if (lblBuddyStatus.Status == BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE)
			    {
			        sStatus = txtStatus.Text;
			        VelsanixOutService.SetStatusString(sStatus, 1);
			    }
			    else
			    {
			        sStatus = txtStatus.Text = string.Empty;
			    }
			}
			lblBuddyStatus.Focus();
		}

		private void txtStatus_LostFocus(object sender, EventArgs e)
		{
			UpdateStatusString();
		}

		private void txtStatus_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter commits the status string.
			if (e.KeyChar == '\r') UpdateStatusString();
		}

		private void btnStatusOK_Click(object sender, EventArgs e)
		{
			UpdateStatusString();
		}

		/// <summary>
		/// Keeps the menu checks, the list and the status label in step with the invisible flag.
		/// Going invisible also clears a non-empty status string locally and on the server.
		/// </summary>
		private void SetStatus(bool bInvis)
		{
			mnuStatusAvail.Checked	= !bInvis;
			mnuStatusInvis.Checked	= bInvis;

			lstBuddies.Invisible = bInvis;
			lblBuddyStatus.Status = bInvis ? BuddyStatusPlus.BuddyStatus.BUDDY_INVIS : BuddyStatusPlus.BuddyStatus.BUDDY_ONLINE;
			lblBuddyStatus.MenuShowed = false;
			if (bInvis && txtStatus.Text != string.Empty)
			{
				txtStatus.Text = string.Empty;
                VelsanixOutService.SetStatusString(string.Empty, 1);
			}
		}
		/// <summary>
		/// The server is told first, then the local state follows through the Invisible setter.
		/// </summary>
		private void mnuStatusAvail_Click(object sender, EventArgs e)
		{
			VelsanixOutService.SetStatus(BuddyStatus.STATUS_ONLINE);
			Invisible = false;
		}

		private void mnuStatusInvis_Click(object sender, EventArgs e)
		{
			VelsanixOutService.SetStatus(BuddyStatus.STATUS_INVISIBLE);
			Invisible = true;
		}

		private void mnuStatusLogOut_Click(object sender, EventArgs e)
		{
			LogOutVelsanix();
		}
		#endregion

		#region IVelsanixPage Members
		public MainMenu Menu
		{
			get
			{
				return mnuMain;
			}
		}
		public CultureInfo Culture
		{
			get { return culture; }
		}
		public void SetFocus()
		{
			
		}
		/// <summary>
		/// Removes the page from its tab control, disposes the input panel and the page, and clears
		/// the shared instance.
		/// </summary>
		public void ClosePage()
		{
            if (Parent is TabControl)
            {
                TabControl parent = (TabControl)Parent;
                parent.TabPages.RemoveAt(parent.TabPages.IndexOf(this));
            }
            inpPnl.Dispose();
			Dispose();
			m_Instance = null;
		}
		#endregion
	}
}
