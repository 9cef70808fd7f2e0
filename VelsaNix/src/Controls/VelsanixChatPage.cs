namespace VelsaNix.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Resources;
    using VelsaNix.Data;
    using VelsaNix.Services;
    using VelsaNix.Utilities;

    public class VelsanixChatPage : ChatPage
    {
        /// <summary>
        /// Collection of all chat-pages, key of which is buddy name.
        /// </summary>
        private static readonly Dictionary<string, VelsanixChatPage> m_ChatPages = new Dictionary<string, VelsanixChatPage>();

        /// <summary>
        /// Indicates whether the buddy-to-chat is not in the user's friend-list.
        /// </summary>
        private bool m_bNewBuddy;
        private Buddy bd;
        /// <summary>
        /// Decides whether the add-buddy menu button is enabled.
        /// </summary>
        public bool NewBuddy
        {
            get
            {
                return this.m_bNewBuddy;
            }
            set
            {
                // The add-contact menu is enabled exactly when the buddy is new, so both values
                // always change together.
                this.mnuMenuAddContact.Enabled = this.m_bNewBuddy = value;
            }
        }

        #region Friends Call

        public static bool IsChattedWith(string sBuddyNick)
        {
            return m_ChatPages.ContainsKey(sBuddyNick);
        }
        /// <summary>
        /// Starts a new chat session.
        /// It first checks if the chating page already existed and returns the previous page instances. 
        /// </summary>
        /// <param name="sBuddyName">The buddy name to chat with</param>
        /// <returns></returns>
        public static VelsanixChatPage GetPage(string sBuddyName)
        {
            // An existing page is returned unchanged; the constructor arguments are used only the
            // first time a nick is seen.
            if (!m_ChatPages.ContainsKey(sBuddyName))
                m_ChatPages.Add(sBuddyName, new VelsanixChatPage(sBuddyName));
            return m_ChatPages[sBuddyName];
        }
        public static VelsanixChatPage GetPage(Buddy bd,int[] HostAvarta)
        {
            // Keyed by bd.Nick, so this shares entries with the name-based overloads, and
            // HostAvarta is ignored for an existing page.
            if (!m_ChatPages.ContainsKey(bd.Nick))
                m_ChatPages.Add(bd.Nick, new VelsanixChatPage(bd,HostAvarta));
            return m_ChatPages[bd.Nick];
        }

        public static VelsanixChatPage GetPage(string sBuddyName, int[] HostAvarta)
        {
            if (!m_ChatPages.ContainsKey(sBuddyName))
                m_ChatPages.Add(sBuddyName, new VelsanixChatPage(sBuddyName,HostAvarta));
            return m_ChatPages[sBuddyName];
        }

        #endregion

        #region Main components
        private System.ComponentModel.IContainer components = null;
        #endregion

        protected VelsanixChatPage(string sBuddyName)
            : base(sBuddyName)
        {
        }
        protected VelsanixChatPage(Buddy buddy,int[] HostAvarta)
            : base(buddy, HostAvarta)
        {
        }

        protected VelsanixChatPage(string sBuddyName,int[] HostAvarta)
            : base(sBuddyName,HostAvarta)
        {
            
        }

        /// <summary>
        /// Set notification as buddy changes status.
        /// </summary>
        /// <param name="isOnline"></param>
        public override void NotifyStatus(bool isOnline)
        {
            string sNotif;
            if (isOnline)
                sNotif = String.Format(VelsanixUtil.GetResString("VelsanixChatPage_sNotifyOnline", this.Culture),
                    this.BuddyName);
            else
                sNotif = String.Format(VelsanixUtil.GetResString("VelsanixChatPage_sNotifyOffline", this.Culture),
                    this.BuddyName);
            this.AddSysMessage(sNotif);
        }

        /// <summary>
        /// Message sending
        /// </summary>
        protected override void SendMessage()
        {
            string sContent = this.txtChat.Text;
            // Empty input sends nothing and leaves the focus where it is.
            if (sContent != string.Empty)
            {
                // send message
                VelsanixOutService.Chat(VelsanixUtil.HostUser, this.BuddyName, sContent, 1);
                // add user content into chat box

                this.chatBox.AddChatContent(VelsanixUtil.HostUser, sContent, 1);

                // clear input field
                this.txtChat.Text = string.Empty;
                // set focus after send message
                this.txtChat.Focus();
            }
        }

        /// <summary>
        /// BUZZ buddy
        /// </summary>
        protected override void Buzz()
        {
            VelsanixOutService.Buzz(VelsanixUtil.HostUser, this.BuddyName, 1);
            // The buzz is shown locally as well as sent, matching what happens when one is
            // received.
            this.chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }

        /// <summary>
        /// Closes chat-page and clean up resources
        /// </summary>
        public override void ClosePage()
        {
            // Removing the entry first means a later GetPage for this nick builds a fresh page
            // instead of returning a disposed one.
            m_ChatPages.Remove(this.BuddyName);
            // The page may not sit in a tab control yet; in that case only the entry and resources
            // are dropped.
            if (this.Parent is TabControl)
            {
                TabControl parTabControl = (TabControl)this.Parent;
                int i = parTabControl.TabPages.IndexOf(this);
                parTabControl.TabPages.RemoveAt(i);
            }

            // The input panel is disposed here explicitly before the page itself.
            this.inpPanel.Dispose();
            this.Dispose();
        }

        /// <summary>
        /// Adds bddy into friend-list
        /// </summary>
        protected override void AddFriend()
        {
            // A buddy already in the list can't be added again; the menu is then disabled so the
            // offer is not repeated.
            if (VelsanixBuddyPage.GetInstance().FindBuddy(BuddyName))
            {
                MessageBox.Show(VelsanixUtil.GetResString("VelsanixChatPage_sAddBuddyFail", this.Culture));
                this.NewBuddy = false;
                return;
            }

            frmVelsanixAddFriend frmAddFriend = frmVelsanixAddFriend.GetInstance();
            frmAddFriend.IsResponse = false;
            frmAddFriend.SetContactName(BuddyName);
            frmAddFriend.SetGroupList(VelsanixBuddyPage.GetInstance().GetGroupNames());
            frmAddFriend.IsMoving = false;
            frmAddFriend.BonusService = false;

            frmAddFriend.Show();
        }

        /// <summary>
        /// Event handler of Receiving messages
        /// </summary>
        /// <param name="mess">Received message</param>
        public void OnMsgComing(BuddyMessage mess)
        {
            // A non-empty Time marks a message stored while the user was offline, shown with its
            // timestamp; otherwise it is live and tagged 0 as received.
            if (mess.Time != string.Empty)
            {
                chatBox.AddOfflineMess(mess.Nick, mess.Time, mess.Message);
            }
            else
                this.chatBox.AddChatContent(mess.Nick, mess.Message, 0);
        }

        /// <summary>
        /// Event handler of Receiving BUZZ
        /// </summary>
        public void OnVelsanixBuzz()
        {
            this.chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }

        #region Windows Form Designer generated code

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixChatPage));
            //
            // VelsanixChatPage
            //
            this.Name = "VelsanixChatPage";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
        #endregion
    }
}
