namespace VelsaNix.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using VelsaNix.Data;
    using VelsaNix.Services;
    using VelsaNix.Utilities;

    /// <summary>
    /// Chat page with a Yahoo! buddy. It is built like VelsanixChatPage, but sends through the
    /// Yahoo gateway of the server (type 0) in the name of the Yahoo! user. Adding a contact and
    /// caro belong to the Velsanix network, so their menu items are removed.
    /// </summary>
    public class YahooChatPage : ChatPage
    {
        /// <summary>
        /// Collection of all Yahoo! chat-pages, key of which is the buddy's Yahoo! ID.
        /// </summary>
        private static readonly Dictionary<string, YahooChatPage> m_ChatPages = new Dictionary<string, YahooChatPage>();

        #region Friends Call

        public static bool IsChattedWith(string sBuddyNick)
        {
            return m_ChatPages.ContainsKey(sBuddyNick);
        }

        /// <summary>
        /// Returns the page of this buddy, made on first use.
        /// </summary>
        public static YahooChatPage GetPage(string sBuddyName)
        {
            if (!m_ChatPages.ContainsKey(sBuddyName))
                m_ChatPages.Add(sBuddyName, new YahooChatPage(sBuddyName));
            return m_ChatPages[sBuddyName];
        }

        #endregion

        protected YahooChatPage(string sBuddyName)
            : base(sBuddyName)
        {
            this.mnuMenu.MenuItems.Remove(this.mnuMenuAddContact);
            this.mnuMenu.MenuItems.Remove(this.mnCaro);
        }

        /// <summary>
        /// Set notification as buddy changes status.
        /// </summary>
        public override void NotifyStatus(bool isOnline)
        {
            string sNotif;
            if (isOnline)
                sNotif = String.Format(VelsanixUtil.GetResString("YahooChatPage_sNotifyOnline", this.Culture),
                    this.BuddyName);
            else
                sNotif = String.Format(VelsanixUtil.GetResString("YahooChatPage_sNotifyOffline", this.Culture),
                    this.BuddyName);
            this.AddSysMessage(sNotif);
        }

        /// <summary>
        /// Sends the text to the Yahoo! buddy and shows it as sent; empty input sends nothing.
        /// </summary>
        protected override void SendMessage()
        {
            string sContent = this.txtChat.Text;
            if (sContent != string.Empty)
            {
                VelsanixOutService.Chat(VelsanixUtil.YahooHostUser, this.BuddyName, sContent, 0);
                this.chatBox.AddChatContent(VelsanixUtil.YahooHostUser, sContent, 1);
                this.txtChat.Text = string.Empty;
                this.txtChat.Focus();
            }
        }

        /// <summary>
        /// BUZZ buddy
        /// </summary>
        protected override void Buzz()
        {
            VelsanixOutService.Buzz(VelsanixUtil.YahooHostUser, this.BuddyName, 0);
            this.chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }

        /// <summary>
        /// Closes chat-page and clean up resources
        /// </summary>
        public override void ClosePage()
        {
            m_ChatPages.Remove(this.BuddyName);
            if (this.Parent is TabControl)
            {
                TabControl parTabControl = (TabControl)this.Parent;
                parTabControl.TabPages.Remove(this);
            }
            this.inpPanel.Dispose();
            this.Dispose();
        }

        /// <summary>
        /// Event handler of Receiving messages; a message with a time was kept while offline.
        /// </summary>
        public void OnMsgComing(BuddyMessage mess)
        {
            if (mess.Time != string.Empty)
                this.chatBox.AddOfflineMess(mess.Nick, mess.Time, mess.Message);
            else
                this.chatBox.AddChatContent(mess.Nick, mess.Message, 0);
        }

        /// <summary>
        /// Event handler of Receiving BUZZ
        /// </summary>
        public void OnYahooBuzz()
        {
            this.chatBox.AddBUZZ();
            VelsanixUtil.Vibrate(1000);
        }
    }
}
