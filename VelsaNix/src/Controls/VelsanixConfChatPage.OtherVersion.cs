/*
 * Shows one conference chat as a tab and tracks who is in it. Pages are kept in a static map by
 * conference ID: GetPage creates a page on first request and returns the same one afterwards, and
 * ClosePage removes it, leaves the conference and disposes it. InviteFriends, InviteMoreFriends,
 * OnNotifyBuddies and OnUserListComming fill the member list m_arrConfList, and members are
 * removed when they deny, leave or go offline. Each change is posted as a system message. Outgoing
 * chat and invites go through VelsanixOutService.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Resources;
using VelsaNix.Utilities;
using VelsaNix.Services;
using VelsaNix.Data;

namespace VelsaNix.Controls
{
    public class VelsanixConfChatPage : ChatPage
    {
        private string m_sConfID;
        private string m_sConfTitle;
        private List<string> m_arrConfList = new List<string>();
        /// <summary>
        /// Shared by all pages and holding one page per conference ID, kept until ClosePage removes
        /// it.
        /// </summary>
        private static readonly Dictionary<string, VelsanixConfChatPage> m_ChatPages = new Dictionary<string, VelsanixConfChatPage>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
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
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Protected, so pages are made only through GetPage and always enter the map.
        /// </summary>
        protected VelsanixConfChatPage(string sConfID)
            : base("")
        {
            this.m_sConfID = sConfID;
        }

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

        public string ConferenceTitle
        {
            get
            {
                return m_sConfTitle;
            }
            set
            {
                m_sConfTitle = value;
                // The tab caption joins the title and the ID; title "Team" with ID "42" gives
                // "Team - CF42".
                Text = m_sConfTitle + " - CF" + m_sConfID;
            }
        }

        public List<string> ConferenceList
        {
            get
            {
                return m_arrConfList;
            }
        }

        public static bool HasConference(string sConfID)
        {
            return m_ChatPages.ContainsKey(sConfID);
        }

        public void InviteFriends(List<string> arrFriends)
        {
            // Replaces the member list with the caller's own list object, so later changes through
            // either reference are seen by both. Every name is invited and announced, with no
            // check against current members.
            this.m_arrConfList = arrFriends;
            VelsanixOutService.ConfInviteMany(ConferenceID, arrFriends.ToArray());
            foreach (string sUser in arrFriends)
            {
                AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sInviteFriend", Culture), sUser));
            }
        }

        public void InviteMoreFriends(string[] aFriends)
        {
            List<string> arrFriends = new List<string>();
            string newFriend;
            foreach (string sFriend in aFriends)
            {
                // Only names that are not yet members are invited. The check is against the
                // members alone, so a name repeated within aFriends passes each time. With members
                // {a, b} and input {b, c}, only c is announced, invited and added.
                if (!m_arrConfList.Contains(sFriend))
                {
                    newFriend = sFriend;
                    arrFriends.Add(newFriend);
                    AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sInviteFriend", Culture), newFriend));
                }
            }
            // No request is sent when every name was already a member.
            if (arrFriends.Count > 0)
            {
                VelsanixOutService.ConfInviteMany(m_sConfID, arrFriends.ToArray());
                this.m_arrConfList.AddRange(arrFriends);
            }
        }

        // Update the status of 1 member of the conference when he turn
        // online or offline
        public void NotifyBuddyStatus(string sNick, bool isOnline)
        {
            // Ignored unless the nick is a member. Going offline removes the member; coming online
            // only posts a message and never adds a member.
            if (m_arrConfList.Contains(sNick))
            {
                string sMessage;
                if (isOnline)
                    sMessage = string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sNotifyOnline"), sNick);
                else
                {
                    sMessage = string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sNotifyOffline"), sNick);
                    this.m_arrConfList.Remove(sNick);
                }
                AddSysMessage(sMessage);
            }
        }

        public static VelsanixConfChatPage GetPage(string sConfID)
        {
            // Creates and stores a page on the first request for an ID; later calls return that
            // same instance.
            if (!m_ChatPages.ContainsKey(sConfID))
                m_ChatPages.Add(sConfID, new VelsanixConfChatPage(sConfID));
            return m_ChatPages[sConfID];
        }

        public override void UpdateLocale()
        {
            base.UpdateLocale();
            ResourceManager resources = new ResourceManager(typeof(VelsanixConfChatPage));
            mnuMenuAddContact.Text = resources.GetString("mnuMenuAddContact.Text", Culture);
            // Resets the caption to the title followed by "-CF-", without the ID that the
            // ConferenceTitle setter includes.
            Text = m_sConfTitle + "-CF-";
        }

        protected override void SendMessage()
        {
            string mess = txtChat.Text;
            // Empty input is ignored. Your own text is shown as the host user with flag 1, where
            // OnMsgComing uses 0 for incoming messages, and the box is cleared and refocused for
            // the next line.
            if (mess != string.Empty)
            {
                VelsanixOutService.ConfChat(m_sConfID, mess);
                chatBox.AddChatContent(VelsanixUtil.HostUser, mess, 1);
                txtChat.Text = string.Empty;
                txtChat.Focus();
            }
        }

        protected override void Buzz()
        {
            chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }

        public override void ClosePage()
        {
            // The page is dropped from the map first, so a later GetPage for this ID builds a new
            // page. The tab is removed only when the parent is a TabControl; the leave request is
            // sent either way, and then the input panel and the page are disposed.
            m_ChatPages.Remove(m_sConfID);
            if (Parent is TabControl)
            {
                TabControl parent = (TabControl)Parent;
                int index = parent.TabPages.IndexOf(this);
                parent.TabPages.RemoveAt(index);
            }
            VelsanixOutService.LeaveConf(m_sConfID);
            this.inpPanel.Dispose();
            this.Dispose();
        }

        protected override void AddFriend()
        {
            // The wait cursor covers only building the dialog. The selected buddies go through
            // InviteMoreFriends, so existing members are skipped.
            Cursor.Current = Cursors.WaitCursor;
            frmSelectBuddy dlgSelect = new frmSelectBuddy();
            Cursor.Current = Cursors.Default;
            if (dlgSelect.ShowDialog() == DialogResult.OK)
            {
                InviteMoreFriends(dlgSelect.SelectedBuddies);
            }
        }

        #region Handle Events from other thread

        public void OnMsgComing(BuddyMessage mess)
        {
            this.chatBox.AddChatContent(mess.Nick, mess.Message, 0);
        }

        public void OnVelsanixBuzz()
        {
            chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }

        #endregion

        #region Handle private events

        public void OnNotifyAcceptConf(object nick, EventArgs e)
        {
            AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), nick));
        }

        public void OnNotifyDenyConf(object nick, EventArgs e)
        {
            // The sender must be a string, because any other object makes this cast throw.
            string sNick = (string)nick;
            AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sDenyString"), sNick));
            this.m_arrConfList.Remove(sNick);
        }

        public void OnNotifyLeftConf(object nick, EventArgs e)
        {
            string sNick = (string)nick;
            AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sLeaveConfString"), sNick));
            this.m_arrConfList.Remove(sNick);
        }

        public void OnNotifyBuddies(Buddy[] buddies, string sTitle)
        {
            // Sets the title, and through it the caption, then adds and announces each buddy who
            // is not yet a member; known members are skipped without a message.
            ConferenceTitle = sTitle;
            foreach (Buddy buddy in buddies)
            {
                if (!m_arrConfList.Contains(buddy.Nick))
                {
                    AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), buddy.Nick));
                    this.m_arrConfList.Add(buddy.Nick);
                }
            }
        }

        public void OnUserListComming(string[] sUsers)
        {
            // Replaces the whole member list with sUsers and announces every user, including those
            // who were already listed.
            ConferenceList.Clear();
            ConferenceList.AddRange(sUsers);
            foreach (string user in sUsers)
            {
                AddSysMessage(string.Format(VelsanixUtil.GetResString("VelsanixConfChatPage_sAcceptString"), user));
            }
        }
        #endregion
    }
}
