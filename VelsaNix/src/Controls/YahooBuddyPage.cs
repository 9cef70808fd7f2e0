/*
 * Runs the Yahoo! contact-list page as one shared instance. Menu actions open the add-friend form,
 * chat pages, confirmation boxes and device notifications. The On... handlers take lists and
 * status changes pushed in from outside, apply them to m_lsBuddies and then redraw lstBuddies. The
 * list is first built either from a full list, which is also cached, or from that cache plus an
 * online list; later single-buddy events edit it in place. Closing or logging out removes the page
 * from its TabControl, disposes the input panel and clears the shared instance.
 */
using System;
using VelsaNix.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using GDIPlusLib.Notification;
using VelsaNix.Utilities;
using VelsaNix.Services;
using VelsaNix.Handlers;
using Microsoft.WindowsCE.Forms;
using SoftKeyType = GDIPlusLib.Notification.SoftKeyType;
using NotificationSoftKey = GDIPlusLib.Notification.NotificationSoftKey;
using ResponseSubmittedEventHandler = Microsoft.WindowsCE.Forms.ResponseSubmittedEventHandler;
using ResponseSubmittedEventArgs = Microsoft.WindowsCE.Forms.ResponseSubmittedEventArgs;
namespace VelsaNix.Controls
{
    class YahooBuddyPage : BuddyPage
    {
        #region Private Variables
        /// <summary>
        /// Held until ClosePage or RequestLogOut clears it; the next Instance read then builds a
        /// fresh page.
        /// </summary>
        private static YahooBuddyPage m_Instance;
        /// <summary>
        /// Created once with the page and reused for every add request; its soft-key handler is
        /// re-attached on each use.
        /// </summary>
        NotificationWithSoftKeys ntfAddMe = new NotificationWithSoftKeys();
        /// <summary>
        /// Built lazily by ChatWith on first use, so its ResponseSubmitted handler is attached
        /// exactly once however often the prompt is shown.
        /// </summary>
        NotificationWithSoftKeys ntfChatWith = null;
        /// <summary>
        /// Nick from the latest add request, read later by the Add soft key; a newer request
        /// overwrites it before an older prompt is answered.
        /// </summary>
        private string sAdderNick;
        #endregion
        #region Constructors
        protected YahooBuddyPage()
        {
        }
        #endregion
        #region Public Methods
        public static YahooBuddyPage Instance
        {
            get
            {
                if (m_Instance == null) m_Instance = new YahooBuddyPage();
                return m_Instance;
            }
        }

        /// <summary>
        /// Removes the tab only when the parent is a TabControl, then disposes the input panel.
        /// Clearing m_Instance before disposal means a later Instance read cannot return this
        /// disposed page.
        /// </summary>
        public override void ClosePage()
        {
            if (this.Parent is TabControl)
            {
                System.Windows.Forms.TabControl tc = (System.Windows.Forms.TabControl)this.Parent;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }
            if (inpPnl != null)
            {
                inpPnl.Dispose();
            }

            m_Instance = null;
            base.Dispose();
        }

        public override void UpdateLocale()
        {
            base.UpdateLocale();            
            this.Text = "Yahoo!";
        }

        /// <summary>
        /// Opens the shared add form with no nick and the current groups. BonusService true sends
        /// the form down its type 0 path, which checks duplicates against this page and sends the
        /// request itself. On OK the entry is added locally under the nick and group the form
        /// captured.
        /// </summary>
        protected override void AddFriend()
        {
            frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();
            f.SetContactName(string.Empty);
            f.SetGroupList(GetGroupNames());
            f.IsMoving = false;
            f.IsResponse = false;
            f.BonusService = true;
            if (f.ShowDialog() == DialogResult.OK)
                AddBuddyIntoList(f.ContactName, f.NewGroupName);
            
        }

        protected override void BuddyChat(string bdNick)
        {
            this.OpenPage(YahooChatPage.GetPage(bdNick));
        }

        protected override void ChatWith()
        {
            if (ntfChatWith == null)
            {
                ntfChatWith = new NotificationWithSoftKeys();                
                ntfChatWith.ResponseSubmitted += new ResponseSubmittedEventHandler(ntfChatWith_ResponseSubmitted);
            }
            ntfChatWith.Caption = VelsanixUtil.GetResString("General_sVelsanix", Culture);
            // The form holds one text input named nick, so the submitted response has the shape
            // nick=value, which the handler below parses.
            ntfChatWith.Text = "<form>" + VelsanixUtil.GetResString("YahooBuddyPage_sChatWithText", Culture)
                + "<br/><input name=\"nick\" type=\"text\" /></form>";
            ntfChatWith.InitialDuration=99999;
            ntfChatWith.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Custom,
                VelsanixUtil.GetResString("BuddyPage_sChatWithLeftKey", Culture));
            ntfChatWith.RightSoftKey = new NotificationSoftKey(SoftKeyType.Dismiss,
                VelsanixUtil.GetResString("BuddyPage_sChatWithRightKey", Culture));
            ntfChatWith.Visible = true;

        }
        #region Event Handlers
        /// <summary>
        /// Takes the text after the first '=': for "nick=alice" it opens a chat with "alice". A
        /// response ending in '=' means the field was left empty, and nothing opens.
        /// </summary>
        void ntfChatWith_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
        {
            string sResponse = e.Response;
            if (!sResponse.EndsWith("="))
            {
                sResponse = sResponse.Substring(sResponse.IndexOf("=") + 1);
                BuddyChat(sResponse);
            }

        }
        #endregion
        protected override void InviteFriend()
        {
            // The network name fills the localized prompt; the default button here is Yes, while
            // LogOut defaults to No.
            if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("BuddyPage_sInviteFriend", Culture), "Yahoo!"),
                VelsanixUtil.GetResString("General_sVelsanix", Culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                VelsanixOutService.SendSpamYahoo();
        }

        protected override void LogOut()
        {
            if (MessageBox.Show(string.Format(VelsanixUtil.GetResString("BuddyPage_sLogOutPrompt", Culture), "Yahoo!"),
                VelsanixUtil.GetResString("General_sVelsanix", Culture), MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                RequestLogOut();
        }

        protected override void RequestChangeStatus(VelsaNix.Data.BuddyStatus status)
        {
            // Status changes by enum are not sent anywhere; the call only shows a fixed message
            // box.
            MessageBox.Show("Chuc nang nay chua duoc ho tro trong Velsanix. Vui long cap nhat sau!");
        }

        protected override void RequestChangeStatusString(string strStatus)
        {
            VelsanixOutService.SetStatusString(strStatus, 0);
        }

        /// <summary>
        /// Sends the logout, marks the page logged out and opens the Yahoo login page, then does
        /// the same teardown as ClosePage: tab removal, input panel disposal, instance reset,
        /// disposal.
        /// </summary>
        private void RequestLogOut()
        {
            VelsanixOutService.Logout(VelsanixUtil.YahooHostUser, 0);
            LoggedIn = false;
            OpenPage(YahooLoginPage.Instance);
            TabControl tc = (TabControl)this.Parent;
            if( tc != null )
            {
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }
            if (inpPnl != null)
            {
                inpPnl.Dispose();
            }

            m_Instance = null;
            base.Dispose();
        }
        public void LogOutYahoo()
        {
            RequestLogOut();
        }
        public void AddBuddyIntoList(string sNick, string sGroup)
        {
            // New entries start offline with empty fields; later status events change them by
            // nick.
            Buddy newBd = new Buddy(sNick, "", "", "",VelsaNix.Data.BuddyStatus.STATUS_OFFLINE, "");
            m_lsBuddies.AddBuddyToGroup(sGroup, newBd);
            // The redraw honours the show-offline menu check, so a new offline buddy stays hidden
            // while that item is unchecked.
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
        }

        /// <summary>
        /// sender carries the complete BuddyList. It is written to the per-user cache before
        /// display, which is the copy OnOnlineListComing later reads.
        /// </summary>
        public void OnFullListComing(object sender, EventArgs e)
        {
            this.m_lsBuddies = (BuddyList)sender;
            VelsanixUtil.CacheFriendList(IMNetwork.Yahoo, VelsanixUtil.YahooHostUser, m_lsBuddies);
            lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
            SwitchState(false);
        }

        /// <summary>
        /// Rebuilds from the cache instead of the network: the cached list supplies every contact,
        /// and buddies (a List&lt;OnlineBuddy&gt;) only marks who is online by index.
        /// </summary>
        public void OnOnlineListComing(object buddies, EventArgs e)
        {
            m_lsBuddies = VelsanixUtil.ReadFriendList(IMNetwork.Yahoo,VelsanixUtil.YahooHostUser);
            if(m_lsBuddies == null)
            {
                // With no readable cache the stored checksum is set to -1, an error box is shown
                // and the session is logged out.
                VelsanixUtil.SetBuddyListCheckSum(IMNetwork.Yahoo, VelsanixUtil.YahooHostUser, -1);
                MessageBox.Show(VelsanixUtil.GetResString("General_sReadDataError",Culture),"Velsanix",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
                LogOutYahoo();
            }
            else
            {
                List<OnlineBuddy> buddyList = (List<OnlineBuddy>)buddies;
                foreach (OnlineBuddy buddy in buddyList)
                {
                    m_lsBuddies.ChangeBuddyStatus(buddy.Index, Data.BuddyStatus.STATUS_ONLINE);
                    // Empty status strings are skipped, so a buddy's existing text is kept.
                    if (buddy.StatusString != string.Empty) m_lsBuddies.ChangeBuddyStatusString(buddy.Index, buddy.StatusString);
                }
                lstBuddies.PopulateBuddyList(m_lsBuddies, mnuContactsShowOffline.Checked);
                SwitchState(false);
            }
        }

        /// <summary>
        /// sender is the adder's nick. Someone already in the list only gets a passive
        /// notification; anyone else gets a prompt whose Add key opens the add form prefilled with
        /// that nick.
        /// </summary>
        public void OnSomeOneAddMe(object sender, EventArgs e)
        {
            this.sAdderNick = (string)sender;
            if (this.FindBuddy(sAdderNick))
            {
                VelsanixUtil.ShowNotification(string.Format(VelsanixUtil.GetResString("BuddyPage_SomeOneAddMe", Culture),
                    "Yahoo!", sAdderNick), 100000, false);
            }
            else
            {
                ntfAddMe.Caption = VelsanixUtil.GetResString("General_sAnnounce", Culture);
                ntfAddMe.Text = string.Format(VelsanixUtil.GetResString("BuddyPage_SomeOneAddMeQuestion", Culture),
                    "Yahoo!", sAdderNick);
                ntfAddMe.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Ok,
                    VelsanixUtil.GetResString("General_sAdd", Culture));
                // Detached first, so a later request does not open the add form twice.
                ntfAddMe.LeftSoftKeyClick -= new EventHandler(ntfAddMe_LeftSoftKeyClick);
                ntfAddMe.LeftSoftKeyClick += new EventHandler(ntfAddMe_LeftSoftKeyClick);
                ntfAddMe.RightSoftKey = new NotificationSoftKey(SoftKeyType.Dismiss,
                    VelsanixUtil.GetResString("General_sNo", Culture));
                ntfAddMe.InitialDuration = 99999;
                ntfAddMe.Critical = false;
                ntfAddMe.Visible = true;
            }
        }

        /// <summary>
        /// Hides the prompt first, then runs the same add-form flow as AddFriend, but with
        /// sAdderNick filled in; IsResponse false leaves the nick box editable.
        /// </summary>
        void ntfAddMe_LeftSoftKeyClick(object sender, EventArgs e)
        {
            ntfAddMe.Visible = false;
            frmVelsanixAddFriend f = frmVelsanixAddFriend.GetInstance();            
            f.SetContactName(sAdderNick);
            f.SetGroupList(GetGroupNames());
            f.IsMoving = false;
            f.IsResponse = false;
            f.BonusService = true;
            if (f.ShowDialog() == DialogResult.OK)
                AddBuddyIntoList(f.ContactName, f.NewGroupName);
            
        }
        /// <summary>
        /// sender is a Buddy; its entry is found by nick, and the list then repaints and refreshes
        /// its selected item so the new text shows.
        /// </summary>
        public void OnUpdateBuddyStatusString(object sender, EventArgs e)
        {
            Buddy bd = (Buddy)sender;
            m_lsBuddies.ChangeBuddyStatusString(bd.Nick, bd.StatusString);
            lstBuddies.Invalidate();
            lstBuddies.UpdateSelectedItem();
        }
        /// <summary>
        /// Brings an open chat page into line first, then shows a popup naming the buddy as online
        /// or offline, then updates the list. Any exception ends the handler at that point without
        /// a message.
        /// </summary>
        public void OnUpdateBuddyStatus(object sender, EventArgs e)
        {
            try
            {
                Buddy bd = (Buddy)sender;
                if (YahooChatPage.IsChattedWith(bd.Nick)) YahooChatPage.GetPage(bd.Nick).NotifyStatus(bd.Status == VelsaNix.Data.BuddyStatus.STATUS_ONLINE);
                frmNotification f;
                if (bd.Status == VelsaNix.Data.BuddyStatus.STATUS_ONLINE)
                {
                    f = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OnlineBuddy, "Y! " + bd.Nick + VelsanixUtil.GetResString("BuddyPage_sOnlineBuddy", Culture), "");
                }
                else
                {
                    f = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, "Y! " + bd.Nick + VelsanixUtil.GetResString("BuddyPage_sOfflineBuddy", this.Culture), "");
                }
                f.Show(3000);
                m_lsBuddies.ChangeBuddyStatus(bd.Nick, bd.Status);
                this.lstBuddies.Invalidate();
                lstBuddies.UpdateSelectedItem();
            }
            catch { }
        }
        #endregion
    }
}
