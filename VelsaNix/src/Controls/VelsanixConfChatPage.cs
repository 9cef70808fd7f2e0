/*
 * Runs one conference chat tab per conference ID. GetPage creates pages on demand and keeps them
 * in a static dictionary keyed by that ID, and HasConference checks it. ClosePage removes the
 * entry, removes the tab, tells the server the user left and disposes the page. Each page keeps a
 * list of member nicks that the invitation, status and accept/deny/leave handlers add to or remove
 * from, writing a localized system line for each change. Outgoing text goes to the server through
 * VelsanixOutService.ConfChat and is echoed locally, while incoming messages and buzzes arrive
 * through the public handlers.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using VelsaNix.Data;
using VelsaNix.Services;

using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
    public class VelsanixConfChatPage : ChatPage
    {
        IContainer components;
        private string m_sConfID;
        
        #region Abstract Methods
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixChatPage));
            this.SuspendLayout();
            // 
            // VelsanixChatPage
            // 
            this.Name = "VelsanixChatPage";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
        #endregion        

        /// <summary>
        /// Protected, so pages are obtained through GetPage, which also registers them in
        /// m_ChatPages; the tab text stays empty until ConferenceTitle or UpdateLocale sets it.
        /// </summary>
        protected VelsanixConfChatPage(string sConfID) : base("")
        {
            m_sConfID = sConfID;
        }
        
        /// <summary>
        /// The setter only replaces the field; the tab title shows the new ID after the next
        /// ConferenceTitle assignment.
        /// </summary>
        public string ConferenceID
        {
            get
            {
                return m_sConfID;
            }
            set
            {                
                m_sConfID = value;
            }
        }

        private string m_sConfTitle;
        public string ConferenceTitle
        {
            get
            {
                return this.m_sConfTitle;
            }
            set
            {                
                this.m_sConfTitle = value;
                // The tab text is the title, then " - CF", then the ID; for example, title "Team"
                // with ID "42" gives "Team - CF42".
                this.Text = this.m_sConfTitle + " - CF" + m_sConfID;
            }
        }
        
        private List<string> m_arrConfList = new List<string>();
        /// <summary>
        /// Returns the live list rather than a copy, so callers such as OnNotifyBuddies and
        /// OnUserListComming change the member list directly.
        /// </summary>
        public List<string> ConferenceList
        {
            get
            {
                return this.m_arrConfList;
            }
        }

        /// <summary>
        /// Holds one page per conference ID across the application; a page stays here until its
        /// ClosePage removes it.
        /// </summary>
        private static readonly Dictionary<string, VelsanixConfChatPage> m_ChatPages
            = new Dictionary<string, VelsanixConfChatPage>();

        public static bool HasConference(string sConfID)
        {
            return VelsanixConfChatPage.m_ChatPages.ContainsKey(sConfID);
        }


        #region Algorithms                
      
        /// <summary>
        /// Invite buddies specified to join this conference.
        /// </summary>
        /// <param name="arrFriends"></param>
        public void InviteFriends(List<string> arrFriends)
        {
            // Keeps the caller's own list object as the member list, so later additions and
            // removals made through this page also show in the caller's list.
            m_arrConfList = arrFriends;     //Store arrFriends
            // Every given friend is invited and announced; nicks already in the previous member
            // list are not filtered out here.
            VelsanixOutService.ConfInviteMany(this.ConferenceID, arrFriends.ToArray());

            //Write information on Invitation Successful
            foreach (string friend in arrFriends)
            {
                AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sInviteFriend", this.Culture), friend));
            }
        }

        /// <summary>
        /// Invite the given buddies that are not yet in this conference.
        /// </summary>
        /// <param name="aFriends"></param>
        public void InviteMoreFriends(string[] aFriends)
        {
            // Only nicks not already in the member list are announced and invited. The check reads
            // the list before anything is appended, so with members {a} and aFriends {a, b, b},
            // the new list becomes {b, b}.
            List<string> arrNewList = new List<string>();
            foreach (string newBuddy in aFriends)
            {
                if (!this.m_arrConfList.Contains(newBuddy))
                {
                    arrNewList.Add(newBuddy);
                    AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sInviteFriend", this.Culture), newBuddy));

                }
            }

            // Nothing is sent to the server when every nick was already a member.
            if (arrNewList.Count > 0)
            {
                //Send command to Velsanix Server to invite more buddies
                VelsanixOutService.ConfInviteMany(this.m_sConfID, arrNewList.ToArray());
                this.m_arrConfList.AddRange(arrNewList);
            }
        }

        public void NotifyBuddyStatus(string sNick, bool isOnline)
        {
            // Nicks outside the member list are ignored. An online change only posts a notice, but
            // an offline change also removes the nick, so later notices for that nick are not
            // shown until it is added again.
            if (this.m_arrConfList.Contains(sNick))
            {
                string notification;
                if (isOnline)
                {
                    notification = String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sNotifyOnline"), sNick);
                }
                else
                {
                    notification = String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sNotifyOffline"), sNick);
                    m_arrConfList.Remove(sNick);
                }

                //Show notification in Chat panel
                AddSysMessage(notification);
            }
        }
        /// <summary>
        /// Returns the registered page for the ID or creates and registers a new one, so repeated
        /// calls with the same ID return the same page.
        /// </summary>
        public static VelsanixConfChatPage GetPage(string sConfID)
        {
            if (!m_ChatPages.ContainsKey(sConfID))
            {
                m_ChatPages.Add(sConfID, new VelsanixConfChatPage(sConfID));
            }
            return m_ChatPages[sConfID];
        }
        #endregion
        #region Abstract Methods

        public override void UpdateLocale()
        {
            base.UpdateLocale();

            // Only the add-contact menu text is reloaded from this class's resources for the
            // current culture, and the tab text is then reset to the title plus "-CF-" without the
            // ID.
            System.Resources.ResourceManager manager =
                new System.Resources.ResourceManager(typeof(VelsanixConfChatPage));
                        
            this.mnuMenuAddContact.Text = manager.GetString("mnuMenuAddContact.Text", Culture);
            //Don't set Invite friend string.

            this.Text = this.m_sConfTitle + "-CF-";

        }
        /// <summary>
        /// OK, it's time to send message to server.
        /// </summary>
        protected override void SendMessage()
        {
            string content = this.txtChat.Text;
            // The text is not trimmed, so only an exactly empty box returns early and whitespace
            // is sent as typed.
            if (content == string.Empty)
            {
                return;
            }

            VelsanixOutService.ConfChat(this.m_sConfID, content);
            
            // The echo is shown as coming from VelsanixUtil.HostUser with flag 1, while
            // OnMsgComing passes 0 for incoming messages.
            this.chatBox.AddChatContent(VelsanixUtil.HostUser, content, 1);
            //Rest textbox and set focus.
            this.txtChat.Text = string.Empty;
            this.txtChat.Focus();                
        }
        /// <summary>
        /// The buzz is shown and VelsanixUtil.Vibrate(1000) is called locally; nothing is sent to
        /// the server from here.
        /// </summary>
        protected override void Buzz()
        {
            this.chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }
        public override void ClosePage()
        {
            // The dictionary entry goes first, so GetPage builds a new page if this conference is
            // opened again. Then the tab is detached, the server is told the user left, and the
            // page is disposed.
            VelsanixConfChatPage.m_ChatPages.Remove(this.m_sConfID);
            if (this.Parent is TabControl)
            {
                // Remove this tab from its parent tab control
                TabControl tabControl = ((TabControl)this.Parent);
                int iIndex = tabControl.TabPages.IndexOf(this);
                tabControl.TabPages.RemoveAt(iIndex);
            }
            VelsanixOutService.LeaveConf(this.m_sConfID);
            this.inpPanel.Dispose();
            base.Dispose();
        }


        protected override void AddFriend()
        {
            // The wait cursor covers only the construction of the selection form and is reset
            // before the dialog is shown.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            VelsaNix.frmSelectBuddy frm = new frmSelectBuddy();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            // Only an OK result invites anyone, and InviteMoreFriends then skips nicks that are
            // already members.
            if (frm.ShowDialog() == DialogResult.OK)
            {
                this.InviteMoreFriends(frm.SelectedBuddies);
            }
        }		

        #endregion
        #region Common Handler For Conference

        /// <summary>
        /// Accept a message sent to this conference.
        /// </summary>
        /// <param name="mess">Message sent.</param>
        public void OnMsgComing(BuddyMessage mess)
        {                                                
            this.chatBox.AddChatContent(mess.Nick, mess.Message, 0);                       
        }

        /// <summary>
        /// Accept buzz sent from another.
        /// </summary>
        public void OnVelsanixBuzz()
        {
            this.chatBox.AddBUZZ();
            //Vibrate if it's possible
            VelsanixUtil.Vibrate(1000);            
        }

        /// <summary>
        /// Accept information from other guys would like to accept to this conference.
        /// </summary>
        /// <param name="nick"></param>
        /// <param name="e"></param>
        public void OnNotifyAcceptConf(object nick, EventArgs e)
        {
            // The nick is formatted as given and the member list is not changed here; members are
            // added by OnNotifyBuddies, OnUserListComming and the invite methods.
            this.AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), nick));
        }


        /// <summary>
        /// Accept notification from other guys would like to deny from this conferences
        /// </summary>
        /// <param name="nick"></param>
        /// <param name="e"></param>
        public void OnNotifyDenyConf(object nick, EventArgs e)
        {
            // nick must be a string, or this cast throws InvalidCastException.
            string sNick = ((string)nick);

            this.AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sDenyString"), sNick));
            // Removing a nick that is not in the list has no effect.
            this.m_arrConfList.Remove(sNick);

        }

        /// <summary>
        /// Accept notification that a buddy left this conference.
        /// </summary>
        /// <param name="nick"></param>
        /// <param name="e"></param>
        public void OnNotifyLeftConf(object nick, EventArgs e)
        {
            string sNick = ((string)nick);

            this.AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sLeaveConfString"), sNick));
            this.m_arrConfList.Remove(sNick);
        }

        /// <summary>
        /// The title is set first, which also rewrites the tab text with the ID. Then only buddies
        /// not yet listed are announced and added. Each add happens before the next check, so a
        /// nick repeated in buddies is added once.
        /// </summary>
        public void OnNotifyBuddies(Buddy[] buddies, string sTitle)
        {
		
            //Set conference title     
            ConferenceTitle = sTitle;
            
            foreach (Buddy buddy in buddies)
            {
                if (!this.ConferenceList.Contains(buddy.Nick))
                {
                    this.AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), buddy.Nick));
                    this.ConferenceList.Add(buddy.Nick);
                }
            }
        }        
        /// <summary>
        /// Replace the conference list with the users received.
        /// </summary>
        /// <param name="sUsers">Users in this conference</param>
        public void OnUserListComming(string[] sUsers)
        {
            // The list is replaced outright, and every received user gets an accept line,
            // including users who were already shown before.
            this.ConferenceList.Clear();
            this.ConferenceList.AddRange(sUsers);

            foreach(string user in sUsers)
            {
                this.AddSysMessage(String.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), user));
            }
        }

        #endregion
    }
}
