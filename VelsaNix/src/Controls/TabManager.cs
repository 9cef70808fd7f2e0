/*
 * Receives server callbacks for chat, conferences, dating, search, Yahoo, services, ads, client
 * updates and caro games, and turns each one into page changes on the UI thread. Most public On*
 * methods pack their arguments into a small object (a BuddyMessage, ConferenceInfo, CaroInfo,
 * Buddy or a tab-joined string) and either Invoke a private handler on this control or Invoke a
 * method on the target page. The private handlers add the page as a tab when it is missing, select
 * it where needed and pass the payload on. HostAvarta and MyBuddyList are the shared state: avatar
 * and buddy-list callbacks set them, and chat and dating callbacks read them.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using VelsaNix.Data;
using VelsaNix.Handlers;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Utilities;
using Message = VelsaNix.Networking.Message;

#endregion

namespace VelsaNix.Controls
{
    #region TabManager Class

    /// <summary>
    /// Receives server callbacks through IVelsanixInService and marshals them onto the UI thread with
    /// Invoke before touching tab pages. Public On* methods are the network-side entry points; the
    /// private handlers they invoke run on the control's thread and may add, select or remove tabs.
    /// </summary>
    public class TabManager : TabControl, IVelsanixInService
    {
        /// <summary>
        /// Values of AdsData.AdsType, matched in AdsComing: 0 queues a popup, 1 sets the background
        /// image, 2 adds inline content.
        /// </summary>
        public const int ADS_INLINE = 2;
        public const int ADS_BACKGROUND = 1;
        public const int ADS_POPUP = 0;

        /// <summary>
        /// Mono's TabControl takes a page out before it moves its selected index; closing the last,
        /// selected page while it holds the focus enters this control in between, on a stale index.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            if (SelectedIndex < TabCount)
                base.OnEnter(e);
        }

        /// <summary>
        /// Runs on the UI thread through OnServerIPComing, which packs the arguments as "ip\tport".
        /// For "a.b.c.d\t5050", sIP is the text before the first tab and sPort is "5050". The order
        /// is: close the old connection, register the listeners, connect, then log in.
        /// </summary>
        private void ServerIPComing(object info, EventArgs e)
        {
            var sInfo = (string)info;

            // Divide IP and Port
            var sIP = sInfo.Substring(0, sInfo.IndexOf("\t"));
            var sPort = sInfo.Substring(sIP.Length + 1);
            // Without a tab, Substring(0, -1) throws ArgumentOutOfRangeException; a non-numeric
            // port throws FormatException here.
            var iPort = int.Parse(sPort);

            VelsanixUtil.ConnectingServer = sIP + ":" + sPort;


            // Any previous Velsanix connection is closed before the handlers are set up again and
            // the new connection is opened.
            CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);

            // Each handler singleton gets this control as its listener and registers its message
            // handlers before Connect and Login below run.
            ChatHandler.GetInstance().Listener = this;
            ChatHandler.GetInstance().SetMessageHandlers();

            DatingHandler.GetInstance().Listener = this;
            DatingHandler.GetInstance().SetMessageHandlers();

            AddFriendHandler.GetInstance().Listener = this;
            AddFriendHandler.GetInstance().SetMessageHandlers();

            ConferenceHandler.GetInstance().Listener = this;
            ConferenceHandler.GetInstance().SetMessageHandlers();


            YahooHandler.Instance.Listener = this;

            // IPAddress.Parse accepts only a literal address; a host name throws FormatException.
            CNetwork.GetInstance(NetworkInstance.Velsanix).InitConnection(IPAddress.Parse(sIP), iPort, false);
            CNetwork.GetInstance(NetworkInstance.Velsanix).Connect();
            // Logging in invisible sends the invisible status; the checksum for list slot 0 lets the
            // server decide whether the buddy list needs resending.
            VelsanixOutService.Login
                (
                    VelsanixUtil.HostUser,
                    VelsanixUtil.HostPassword,
                    VelsanixUtil.InvisibleChoice ? BuddyStatus.STATUS_INVISIBLE : BuddyStatus.STATUS_ONLINE,
                    (int)ConnectionType.CONNECTION_TYPE_VELSANIX,
                    VelsanixUtil.GetBuddyListCheckSum(0, VelsanixUtil.HostUser)
                );

        }

        /// <summary>
        /// Conference messages are sent to the conference page for the message's ConferenceID, so
        /// several conferences can be open as separate tabs.
        /// </summary>
        private void ConfMessComing(object bdMess, EventArgs e)
        {
            var buddyMess = (BuddyMessage)bdMess;

            var currentPage = VelsanixConfChatPage.GetPage(buddyMess.ConferenceID);

            // The Contains check keeps a page that is already open from being added as a second
            // tab.
            if (!TabPages.Contains(currentPage))
            {
                VelsanixUtil.AddTabPage(this, currentPage);
            }

            currentPage.OnMsgComing(buddyMess);
        }

        /// <summary>
        /// This only updates the page's member list and title and never adds a tab, so an unopened
        /// conference page takes the data without being shown.
        /// </summary>
        private static void ConfNotifyBuddies(object confInfo, EventArgs e)
        {
            var info = (ConferenceInfo)confInfo;
            VelsanixConfChatPage cp = VelsanixConfChatPage.GetPage(info.ConfID);
            cp.OnNotifyBuddies(info.Buddies, info.Title);
        }

        /// <summary>
        /// Called on the UI thread for live and offline messages alike; OnMessageComing and
        /// OnOfflineMessageComing fill bd from MyBuddyList.
        /// </summary>
        private void MessComing(object bdMess, EventArgs e)
        {
            var buddyMess = (BuddyMessage)bdMess;

            VelsanixChatPage currentPage = null;

            // bd is null when the sender was not found in MyBuddyList, so the page is looked up by
            // nick instead of by Buddy. Both lookups pass HostAvarta, which stays null until the
            // host's avatar arrives.
            if (buddyMess.bd == null)
            {
                currentPage = VelsanixChatPage.GetPage(buddyMess.Nick, HostAvarta);
            }
            else
            {
                currentPage = VelsanixChatPage.GetPage(buddyMess.bd, HostAvarta);
            }


            if (!TabPages.Contains(currentPage))
            {
                VelsanixUtil.AddTabPage(this, currentPage);
            }

            currentPage.OnMsgComing(buddyMess);

            // Offline messages are shown in the page but raise no vibrate or popup.
            if (!buddyMess.OfflineMess)
            {
                ChatNotification(currentPage, buddyMess, string.Empty);
            }
        }

        /// <summary>
        /// Alerts only when the chat page is not the selected tab. If the page is not in TabPages,
        /// IndexOf gives -1, which only matches when nothing is selected. prefix goes before the
        /// nick in the popup title, as in "Y! " for Yahoo.
        /// </summary>
        private void ChatNotification(TabPage chatPage, BuddyMessage mess, string prefix)
        {
            if (!(SelectedIndex == TabPages.IndexOf(chatPage)))
            {
                if (VelsanixUtil.NotificationVibrate)
                {
                    VelsanixUtil.Vibrate(1000);
                }

                if (VelsanixUtil.NotificationPopup)
                {
                    // The sender's text is passed through FilterBadWord before it is shown.
                    using (frmNotification notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.BuddyMessage, prefix + mess.Nick, StringValidation.FilterBadWord(mess.Message)))
                    {
                        // Show(2000) is followed by a 2000 ms sleep on this thread, so the popup
                        // stays up before the using block disposes it. Chat handling waits for
                        // those two seconds.
                        notification.Show(2000);
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
        }

        /// <summary>
        /// A buzz for a nick without an open chat opens the page first so OnVelsanixBuzz has a
        /// visible target.
        /// </summary>
        private void VelsanixBuzz(object sender, EventArgs e)
        {
            var nick = (string)sender;

            VelsanixChatPage currentPage = VelsanixChatPage.GetPage(nick);

            if (!TabPages.Contains(currentPage))
            {
                VelsanixUtil.AddTabPage(this, currentPage);
            }

            currentPage.OnVelsanixBuzz();
        }

        /// <summary>
        /// Closes the Velsanix connection, closes every open IVelsanixPage, and brings back the
        /// login page in its waiting state with a "disconnected" notice.
        /// </summary>
        private void ConnectionFail(object sender, EventArgs e)
        {
            CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);
            // The pages are this control's own (its parent is the main form).
            var tabs = this;


            if (tabs != null)
            {

                // The loop runs from the last index down, so the indexes still to visit stay valid
                // if ClosePage removes its own tab.
                for (int i = tabs.TabPages.Count - 1; i >= 0; i--)
                {
                    // Pages that are not IVelsanixPage are left open.
                    if (tabs.TabPages[i] is IVelsanixPage)
                    {
                        ((IVelsanixPage)tabs.TabPages[i]).ClosePage();
                    }
                }


                // Comeback with LoginPage
                VelsanixUtil.AddTabPage(tabs, VelsanixLoginPage.GetInstance());
            }

            // The login page is put into its waiting state and the first tab is selected, even
            // when no tabs were closed.
            VelsanixLoginPage.GetInstance().Waitting2LogIn();
            SelectedIndex = 0;

            var nt = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, VelsanixUtil.GetResString("General_sDisconnected", VelsanixUtil.CurrentCulture), "");
            nt.Show(3000);
        }

        /// <summary>
        /// Asks the user with a Yes/No box. JoinConf is sent for either answer, with the choice as
        /// its accept flag, so the server also learns of a decline.
        /// </summary>
        private void InviteConf(object info, EventArgs e)
        {
            var inviteInfo = (ConferenceInfo)info;

            DialogResult inviteResult
                = MessageBox.Show(string.Format(VelsanixUtil.GetResString("General_sInviteConf"), inviteInfo.InviterNick, inviteInfo.Title),
                VelsanixUtil.GetResString("General_sVelsanix"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1);

            VelsanixOutService.JoinConf(inviteInfo.ConfID, inviteResult == DialogResult.Yes, "", inviteInfo.InviterNick);

            if (inviteResult == DialogResult.Yes)
            {
                // On accept the page gets the title, the host in its member list and an empty
                // system line before it is added (if missing) and selected.
                var cp = VelsanixConfChatPage.GetPage(inviteInfo.ConfID);
                cp.ConferenceTitle = inviteInfo.Title;
                cp.ConferenceList.Add(VelsanixUtil.HostUser);
                cp.AddSysMessage("");
                if (!TabPages.Contains(cp))
                    VelsanixUtil.AddTabPage(this, cp);
                SelectedIndex = TabPages.IndexOf(cp);
            }
        }

        // message comming - only used for Yahoo
        private void YahooMessComing(object bdMess, EventArgs e)
        {
            // The Yahoo path does no buddy-list lookup; the page is keyed only by the sender's
            // Yahoo nick.
            var buddyMess = (BuddyMessage)bdMess;

            var currentPage = YahooChatPage.GetPage(buddyMess.Nick);

            if (!TabPages.Contains(currentPage))
            {
                VelsanixUtil.AddTabPage(this, currentPage);
            }

            currentPage.OnMsgComing(buddyMess);

            if (!buddyMess.OfflineMess)
            {
                // The "Y! " prefix marks Yahoo messages in the popup title; offline Yahoo messages
                // skip the alert, as Velsanix ones do.
                ChatNotification(currentPage, buddyMess, "Y! ");
            }
        }

        /// <summary>
        /// Like VelsanixBuzz: the Yahoo chat page is added if missing so OnYahooBuzz acts on a tab
        /// that is shown.
        /// </summary>
        private void YahooBuzz(object sender, EventArgs e)
        {
            var nick = (string)sender;

            var currentPage = YahooChatPage.GetPage(nick);

            if (!TabPages.Contains(currentPage))
            {
                VelsanixUtil.AddTabPage(this, currentPage);
            }

            currentPage.OnYahooBuzz();
        }

        /// <summary>
        /// Shows a disconnect notice, then replaces the Yahoo buddy tab with the Yahoo login tab
        /// and selects it.
        /// </summary>
        private void YahooDisconnected(object sender, EventArgs e)
        {
            var nt = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, string.Format(VelsanixUtil.GetResString("BonusService_sDisconnected"), "Yahoo!"), "");
            // The notice vibrates unless the Yahoo buddy page is the selected tab. If that page is
            // absent, IndexOf gives -1, so it vibrates whenever any tab is selected.
            nt.Vibrate = !(SelectedIndex == TabPages.IndexOf(YahooBuddyPage.Instance));
            nt.Show(3000);

            // RemoveAt is only reached when the page is present, so IndexOf never gives -1 here.
            if (TabPages.Contains(YahooBuddyPage.Instance)) TabPages.RemoveAt(TabPages.IndexOf(YahooBuddyPage.Instance));
            if (!TabPages.Contains(YahooLoginPage.Instance)) VelsanixUtil.AddTabPage(this, YahooLoginPage.Instance);
            SelectedIndex = TabPages.IndexOf(YahooLoginPage.Instance);
        }

        /// <summary>
        /// Adds and selects the service page only when it is missing. An already open service page
        /// is not brought to the front, so incoming bot traffic doesn't take the focus from another
        /// tab.
        /// </summary>
        private void VServicePageVisibleEnsure()
        {
            var servicePage = VServicePage.Instance;

            if (!TabPages.Contains(servicePage))
            {
                VelsanixUtil.AddTabPage(this, servicePage);
                SelectedIndex = TabPages.IndexOf(servicePage);
            }
        }


        private void BotWellcomeComing(object sender, EventArgs e)
        {
            VServicePageVisibleEnsure();

            VServicePage.Instance.OnVServiceWellcome(sender, e);
        }

        private void BotMessagesComing(object sender, EventArgs e)
        {
            VServicePageVisibleEnsure();

            VServicePage.Instance.OnVServiceMessages(sender, e);
        }

        /// <summary>
        /// Exceptions from the ad calls are only written to the debug output, so a bad ad never
        /// reaches the network caller. A type other than the three constants is ignored.
        /// </summary>
        private void AdsComing(object ads, EventArgs e)
        {
            var adsData = (AdsData)ads;
            try
            {
                switch (adsData.AdsType)
                {
                    case ADS_POPUP:
                        // A popup delay of zero or less is raised to 1; for example DelayTime -5
                        // becomes 1.
                        if (adsData.DelayTime <= 0) adsData.DelayTime = 1;
                        VelsanixAds.AddPopupAds(adsData);
                        break;
                    case ADS_BACKGROUND:
                        VelsanixAds.BackgroundImage = adsData.AdsImage;
                        break;
                    case ADS_INLINE:
                        VelsanixAds.AddInlineAds(adsData.Content);
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reached through OnGameCaroJoinViewSuccess with the game ID as sender. A null page ends
        /// the call with no tab added.
        /// </summary>
        private void onCaroJoinSuccess(object sender, EventArgs e)
        {
            string gameID = sender.ToString();
            var currentPage = VelsanixCaroPage.GetPage(gameID);
            if (currentPage == null) return;
            currentPage.StartAnimate();
            VelsanixUtil.AddTabPage(this, currentPage);
            // The last tab is selected, which is taken to be the page just added by AddTabPage.
            SelectedIndex = TabPages.Count - 1;
            // This already runs on the UI thread, so this Invoke calls OnJoinViewSuccess at once,
            // with gameID as sender.
            this.Invoke(new EventHandler(currentPage.OnJoinViewSuccess), gameID, null);
        }

        private void OnCaroCreateSuccess(object sender, EventArgs e)
        {
            string id = sender.ToString();
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(id);
            // Unlike the view-join path, creating a game and an accepted join both clear
            // m_bIsView.
            currentPage.m_bIsView = false;
            VelsanixUtil.AddTabPage(this, currentPage);
            SwichToLastPage();
        }

        /// <summary>
        /// OnGameJoinAnswer reuses BuddyMessage fields: OfflineMess holds the accept flag and
        /// Message holds the game ID.
        /// </summary>
        private void OnCaroJoinAnswer(object sender, EventArgs e)
        {
            BuddyMessage answer = (BuddyMessage)sender;

            bool result = answer.OfflineMess;
            string id = answer.Message;
            // On a decline the user is told, the ID is taken out of the caro ID list and no tab
            // changes.
            if (!result)
            {
                string denyMessage = string.Format(VelsanixUtil.GetResString("VelsanixCaroPage_DeclineInvitation"), answer.Nick);
                MessageBox.Show(denyMessage);
                VelsanixCaroPage.GetListCaroID().Remove(id);
                return;
            }

            string newgamefriend = answer.Nick;
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(id);
            currentPage.m_bIsView = false;
            currentPage.StartAnimate();
            int pos = TabPages.IndexOf(currentPage);

            // A page not yet in TabPages is first set up with the host and the answering player,
            // then added and selected. An open page is only selected.
            if (pos < 0)
            {
                currentPage.Init(VelsanixUtil.HostUser, newgamefriend);
                VelsanixUtil.AddTabPage(this, currentPage);
                SelectedIndex = TabPages.Count - 1;
            }
            else
                SelectedIndex = pos;

            currentPage.StopAnimate();
        }

        /// <summary>
        /// OnGameInviteMe puts the game ID in Message and the inviter in Nick. Either answer is
        /// sent with GameAnswerJoin.
        /// </summary>
        private void OnCaroGameInviteMe(object sender, EventArgs e)
        {
            BuddyMessage invite = (BuddyMessage)sender;
            string username = invite.Nick;
            string gameID = invite.Message;
            string inviteGame = string.Format(VelsanixUtil.GetResString("Tabmanager_sInviteRequest"), username);
            if (MessageBox.Show(inviteGame, "you are invited!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                //Send Accept
                VelsanixOutService.GameAnswerJoin(gameID, true);
                VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(gameID);
                currentPage.StartAnimate();

                // On accept the page is told the inviter's name through OnAcceptPlayCaro before it
                // is added as the last tab and selected.
                this.Invoke(new EventHandler(currentPage.OnAcceptPlayCaro), username, null);
                VelsanixUtil.AddTabPage(this, currentPage);
                SelectedIndex = TabPages.Count - 1;
                currentPage.StopAnimate();
            }
            else
                VelsanixOutService.GameAnswerJoin(gameID, false);
        }

        /// <summary>
        /// The room page is added as a tab when its first list comes, then shown.
        /// </summary>
        private void OnCaroPlayingList(object sender, EventArgs e)
        {
            VelsanixCaroRoomPage caroRoomPage = (VelsanixCaroRoomPage)sender;
            if (!TabPages.Contains(caroRoomPage))
                VelsanixUtil.AddTabPage(this, caroRoomPage);
            SelectedIndex = TabPages.IndexOf(caroRoomPage);
        }

        /// <summary>
        /// OnGameCaroPlayerInCurrentGame passes the game ID wrapped in a one-element array as
        /// CaroInfo's first argument and the players as its second, so index 0 reads that ID back
        /// and getPlayer1 gives the players.
        /// </summary>
        private void OnCaroPlayerInCurrentGame(object sender, EventArgs e)
        {
            CaroInfo caroInfo = (CaroInfo)sender;
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(caroInfo.getGameID()[0]);
            currentPage.Invoke(new EventHandler(currentPage.OnPlayersInCaroGame), caroInfo.getPlayer1(), null);
        }

        /// <summary>
        /// Both TabParent statics are set to this control before the code block runs, so the
        /// executed block and page helpers work on these tabs.
        /// </summary>
        private void OncodeComming(object sender, EventArgs e)
        {
            CodeExecute.TabParent = this;
            PageUtilities.TabParent = this;
            CodeExecute.RunCodeBlockExecute((Message)sender);
        }

        /// <summary>
        /// Called on the network caller's thread and not marshalled; it only writes the image data
        /// to disk under imgID.
        /// </summary>
        public void onImageResource(int imgID, byte[] imgData)
        {
            ImageManager.saveImageToDisk(imgID, imgData);
        }


        /// <summary>
        /// The host's own avatar, set by onChangeAvatarOf when the username is the host. It is
        /// passed to every Velsanix chat page and to the dating page, and stays null until that
        /// callback arrives.
        /// </summary>
        private int[] HostAvarta;
        /// <summary>
        /// Set by OnFullVelsanixListComing, or from the cached list the buddy page reads when the
        /// checksum matched and only the online list came.
        /// </summary>
        private BuddyList MyBuddyList;
        /// <summary>
        /// The host's avatar is stored as HostAvarta; another user's goes to that buddy in the list.
        /// </summary>
        public void onChangeAvatarOf(string username, int[] avatar)
        {
            var bdList = VelsanixBuddyPage.GetInstance();
            // The host check ignores case, so "Host" and "host" both count as the host user.
            if (!string.Equals(username, VelsanixUtil.HostUser, StringComparison.OrdinalIgnoreCase))
            {
                // Runs on the buddy page's thread. If the page has no list yet or the user isn't
                // in it, the avatar is dropped.
                bdList.Invoke((MethodInvoker)delegate {
                    Buddy b = bdList.BuddyList == null ? null : bdList.BuddyList.getBuddy(username);
                    if (b != null) { b.avatar = avatar; bdList.OnUpdateBuddyStatusString(b, null); }
                });
                return;
            }
            HostAvarta = avatar;
            // The host's avatar is stored before it is sent to the buddy page, so chat pages
            // created later get it.
            bdList.Invoke(new EventHandler(bdList.onChangeAvatarOf), avatar, null);


        }

        #region TabManager Constructor

        /// <summary>
        /// The control starts with no tabs; SelectedIndex is set to 0 before any page is added.
        /// </summary>
        public TabManager()
        {
            SelectedIndex = 0;
        }

        #endregion

        #region Common Events

        /// <summary>
        /// Receives "version\turl" from OnUpdateClient and offers the update. On Yes, only an http
        /// or https URI is opened with Process.Start; any other scheme does nothing.
        /// </summary>
        private void UpdateClient(object info, EventArgs e)
        {
            var sInfo = (string)info;

            var sVersion = sInfo.Substring(0, sInfo.IndexOf("\t"));
            var sUrl = sInfo.Substring(sVersion.Length + 1);

            var updateMessage = string.Format(VelsanixUtil.GetResString("General_sUpdateClient"), sVersion);

            if (MessageBox.Show(updateMessage, "Velsanix", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                try
                {
                    var updateUri = new Uri(sUrl);
                    if (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps)
                    {
                        Process.Start(updateUri.AbsoluteUri, string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        #endregion

        #region Implement IVelsanixInService Members

        // Server IP - This method is using for the first time we connect to server (after we logout)
        public void OnServerIPComing(string sIP, int iPort)
        {
            // Combine IP and Port
            var sInfo = sIP + "\t" + iPort;

            // Invoke blocks the network thread until ServerIPComing has finished on the UI thread.
            EventHandler ev = ServerIPComing;
            Invoke(ev, sInfo, EventArgs.Empty);
        }

        public void OnFullVelsanixListComing(BuddyList buddyList)
        {
            // The list is stored on the calling thread before the buddy page gets it, so message
            // lookups can use it at once.
            MyBuddyList = buddyList;
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnFullListComing), buddyList, null);
        }

        /// <summary>
        /// The dating list is shown first, then the host's stored avatar (which may still be null)
        /// is sent to the same page.
        /// </summary>
        public void OnDatingSuccess(BuddyList buddyList)
        {
            var bdList = VelsanixDatingPage.Instance;
            bdList.Invoke(new EventHandler(bdList.OnDatingListComing), buddyList, null);
            bdList.Invoke(new EventHandler(bdList.onChangeAvatarOf), HostAvarta, null);
        }

        public void OnDatingJoin(Buddy buddy)
        {
            // Join, leave and status events are dropped unless the dating page reports itself as
            // joined.
            if (VelsanixDatingPage.Joined)
            {
                var bdList = VelsanixDatingPage.Instance;
                bdList.Invoke(new EventHandler(bdList.OnDatingJoin), buddy, null);
            }
        }

        public void OnDatingLeft(string nick)
        {
            if (VelsanixDatingPage.Joined)
            {
                var bdList = VelsanixDatingPage.Instance;
                bdList.Invoke(new EventHandler(bdList.OnDatingLeft), nick, null);
            }
        }

        public void OnDatingStatusString(string username, string statusStr)
        {
            if (VelsanixDatingPage.Joined)
            {
                // The status text goes in a Buddy with only name and text set and status online,
                // the form the dating page takes.
                var bd = new Buddy(username, "", "", "", BuddyStatus.STATUS_ONLINE, statusStr);
                var bdList = VelsanixDatingPage.Instance;
                bdList.Invoke(new EventHandler(VelsanixDatingPage.Instance.OnDatingStatusString), bd, null);
            }
        }

        public void OnLoginFail()
        {
            var loginPage = VelsanixLoginPage.GetInstance();
            loginPage.Invoke(new EventHandler(VelsanixLoginPage.GetInstance().OnLogInFail), null, null);
        }

        /// <summary>
        /// MyBuddyList must already be set by OnFullVelsanixListComing or OnOnlineBuddyListComing,
        /// since it is read without a null check. A nick not in the list gives a null buddy, and
        /// MessComing then opens the chat by nick.
        /// </summary>
        public void OnMessageComing(string fromNick, string message)
        {
            var fromWho = MyBuddyList.getBuddy(fromNick);

            var buddyMess = new BuddyMessage(fromNick, message, fromWho);

            EventHandler ev = MessComing;

            Invoke(ev, buddyMess, EventArgs.Empty);
        }

        /// <summary>
        /// The time marks the message as offline (OfflineMess), so it raises no popup.
        /// </summary>
        public void OnOfflineMessageComing(string fromNick, string message, string time)
        {
            var fromWho = MyBuddyList.getBuddy(fromNick);
            var buddyMess = new BuddyMessage(fromNick, message, time, fromWho);

            EventHandler ev = MessComing;

            Invoke(ev, buddyMess, EventArgs.Empty);
        }

        // Register Success
        public void OnRegisterSuccess()
        {
            var instance = frmRegister.GetInstance();
            instance.Invoke
                (
                    new EventHandler(frmRegister.GetInstance().OnRegisterSuccess),
                    this, null
                );
        }

        // Register Fail
        public void OnRegisterFail()
        {
            var instance = frmRegister.GetInstance();
            instance.Invoke
                (
                    new EventHandler(frmRegister.GetInstance().OnRegisterFail),
                    this, null
                );
        }

        /// <summary>
        /// ConnectionFail takes no payload, so null is passed for both arguments.
        /// </summary>
        public void OnConnectionFail()
        {
            EventHandler ev = ConnectionFail;

            Invoke(ev, null, null);
        }

        /// <summary>
        /// Status text updates are wrapped in a Buddy with only nick and text set.
        /// </summary>
        public void OnUpdateBuddyStatusString(string nick, string newStatusString, int type)
        {
            var bd = new Buddy(nick, string.Empty, string.Empty, string.Empty, BuddyStatus.STATUS_ONLINE, newStatusString);
            // A Yahoo contact's text goes to the Yahoo list, as its status does.
            if (type != (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {
                var ybp = YahooBuddyPage.Instance;
                ybp.Invoke(new EventHandler(ybp.OnUpdateBuddyStatusString), bd, null);
                return;
            }
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnUpdateBuddyStatusString), bd, null);
        }

        public void OnDisconnectError()
        {
        }

        // Only system messages
        public void OnSystemMessageComing(string message)
        {
            // System messages go to the buddy page rather than to a chat tab.
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnSysMessComing), message, null);


        }

        /// <summary>
        /// The ad is stamped with DateTime.Now at arrival and handed to AdsComing on the UI thread.
        /// </summary>
        public void OnAdsComing(int type, string ads, byte[] imgAds, long delayTime, long appearTime)
        {
            Debug.WriteLine("OnAdsComing: " + type);
            var d = new AdsData(type, ads, imgAds, delayTime, appearTime, DateTime.Now);

            EventHandler ev = AdsComing;
            Invoke(ev, d, EventArgs.Empty);
        }

        public void OnSomeOneAddMe(string username)
        {
            var bdList = VelsanixBuddyPage.GetInstance();
            // Only the username is known, so the other Buddy fields are empty and the status is
            // online.
            var bd = new Buddy(username, string.Empty, string.Empty, string.Empty, BuddyStatus.STATUS_ONLINE, string.Empty);
            bdList.Invoke(new EventHandler(bdList.OnSomeOneAddMe), bd, null);
        }

        public void OnAddFriendSuccess(string nick, int status, string statusString, string fullname)
        {
            // status is cast directly to BuddyStatus. GroupName is set to empty, so the new friend
            // has no group name.
            var bd = new Buddy(nick, fullname, string.Empty, string.Empty, (BuddyStatus)status, statusString);
            bd.GroupName = string.Empty;
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnAddFriendSuccess), bd, null);
        }

        /// <summary>
        /// The failure box is shown on the calling thread, not through Invoke.
        /// </summary>
        public void OnAddFriendFail(string sUserName)
        {
            var sFail = string.Format(VelsanixUtil.GetResString("frmAddFriend_sAddFriendFail"), sUserName);
            MessageBox.Show(sFail, VelsanixUtil.GetResString("General_sVelsanix"));
        }

        public void OnCreateConfSuccess(string conf_ID, string title)
        {
            // The buddy page side receives "confID\ttitle" as one tab-joined string.
            var response = conf_ID + "\t" + title;
            var confInvitePage = VelsanixConfInvitePage.Instance;
            confInvitePage.Invoke(new EventHandler(confInvitePage.OnCreateConfSuccess), response, null);
        }

        public void OnCreateConfFail()
        {
            var confInvitePage = VelsanixConfInvitePage.Instance;
            confInvitePage.Invoke(new EventHandler(confInvitePage.OnCreateConfFail), null, null);
        }

        public void OnInviteToConf(string fromWho, string confID, string title)
        {
            // The three-argument ConferenceInfo leaves Buddies null; InviteConf only needs ID,
            // inviter and title.
            var conference = new ConferenceInfo(confID, fromWho, title);

            EventHandler ev = InviteConf;

            Invoke(ev, conference, EventArgs.Empty);
        }

        /// <summary>
        /// Accept, deny and leave notices go directly to the conference page's own thread and never
        /// add a tab.
        /// </summary>
        public void OnNotifyOneAcceptConf(string who, string confID)
        {
            var cp = VelsanixConfChatPage.GetPage(confID);
            cp.Invoke(new EventHandler(cp.OnNotifyAcceptConf), who, null);
        }

        public void OnNotifyOneDenyConf(string who, string confID)
        {
            var cp = VelsanixConfChatPage.GetPage(confID);
            cp.Invoke(new EventHandler(cp.OnNotifyDenyConf), who, null);
        }

        public void OnNotifyOneLeftConf(string who, string confID)
        {
            var cp = VelsanixConfChatPage.GetPage(confID);
            cp.Invoke(new EventHandler(cp.OnNotifyLeftConf), who, null);
        }

        public void OnNotifyBuddyInfo(string conf_ID, string title, Buddy[] buddies)
        {
            // The inviter is empty here; ConfNotifyBuddies only reads ID, buddies and title.
            ConferenceInfo confInfo = new ConferenceInfo(conf_ID, string.Empty, title, buddies);

            EventHandler ev = ConfNotifyBuddies;

            Invoke(ev, confInfo, EventArgs.Empty);
        }

        public void OnConfMessageComing(string fromNick, string confID, string message)
        {
            // The four-argument BuddyMessage carries the conference ID that ConfMessComing uses to
            // find the page.
            var bdMess = new BuddyMessage(fromNick, message, confID, string.Empty);

            EventHandler ev = ConfMessComing;

            Invoke(ev, bdMess, EventArgs.Empty);
        }

        /// <summary>
        /// Like the other conference callbacks, this calls the page on its own thread with Invoke.
        /// </summary>
        public void OnUserListInConf(string sConfID, string[] sUsers)
        {
            VelsanixConfChatPage cp = VelsanixConfChatPage.GetPage(sConfID);
            cp.Invoke(new MethodInvoker(delegate { cp.OnUserListComming(sUsers); }));
        }

        // Search Result

        public void OnGetSearchResultCount(int pageCount)
        {
            // The page count and the result pages go to the search page in two separate callbacks.
            var sp = VelsanixSearchPage.Instance;
            sp.Invoke(new EventHandler(sp.OnSearchResultCount), pageCount, null);
        }

        /// <summary>
        /// Carries conference data from the network thread to InviteConf and ConfNotifyBuddies. The
        /// three-argument constructor leaves Buddies null.
        /// </summary>
        public class ConferenceInfo
        {
            public string ConfID;
            public string InviterNick;
            public string Title;
            public Buddy[] Buddies;

            public ConferenceInfo(string id, string inviter, string title)
            {
                ConfID = id;
                InviterNick = inviter;
                Title = title;
            }

            public ConferenceInfo(string id, string inviter, string title, Buddy[] bds)
            {
                ConfID = id;
                InviterNick = inviter;
                Title = title;
                Buddies = bds;
            }
        }

        /// <summary>
        /// Pairs a result page number with its buddies, so the search page receives both as one
        /// sender object.
        /// </summary>
        public class SearchResult
        {
            public int Page;
            public Buddy[] Buddies;

            public SearchResult(int page, Buddy[] bds)
            {
                Page = page;
                Buddies = bds;
            }
        }

        public void OnGetSearchResult(int Page, Buddy[] buddies)
        {
            var sr = new SearchResult(Page, buddies);

            var sp = VelsanixSearchPage.Instance;
            sp.Invoke(new EventHandler(sp.OnSearchResult), sr, null);
        }

        #endregion

        /// <summary>
        /// Status changes carry only the name and status. The other Buddy fields are empty.
        /// </summary>
        public void OnUpdateBuddyStatus(string username, int status, int type)
        {
            var bd = new Buddy(username, string.Empty, string.Empty, string.Empty, (BuddyStatus)status, string.Empty);

            // Any connection type other than the Velsanix one is routed to the Yahoo buddy page.
            if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
            {

                var bdList = VelsanixBuddyPage.GetInstance();
                bdList.Invoke(new EventHandler(bdList.OnUpdateBuddyStatus), bd, null);
            }
            else
            {
                var bdList = YahooBuddyPage.Instance;
                bdList.Invoke(new EventHandler(bdList.OnUpdateBuddyStatus), bd, null);
            }
        }

        // Implement of IVelsanixInService interface

        public void OnFenrozoBuzz(string fromUser, string toUser)
        {
            // Only fromUser is passed on; VelsanixBuzz uses it as the nick of the chat page.
            EventHandler ev = VelsanixBuzz;

            Invoke(ev, fromUser, EventArgs.Empty);
        }

        public void OnUpdateClient(string version, string url)
        {
            // Packed as "version\turl" and split back at the first tab in UpdateClient, so a
            // version containing a tab would split early.
            var info = version + "\t" + url;

            EventHandler ev = UpdateClient;

            Invoke(ev, info, EventArgs.Empty);
        }


        public void OnActiveInformation(string phoneNumber, string smsMessage)
        {
            // Joined as "phone\tsms" for the buddy page.
            var aboutString = string.Join("\t", new string[] { phoneNumber, smsMessage });

            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnActiveInformation), aboutString, null);
        }

        public void OnInfoComing(string fullname, int smsCount)
        {
            // Joined as "fullname\tsmsCount"; for example "An\t3".
            var info = fullname + "\t" + smsCount;
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnInfoComing), info, null);
        }

        public void OnLoginSuccess()
        {
            var loginPage = VelsanixLoginPage.GetInstance();
            // Any exception from Invoke or from the login page's handler is swallowed, so it
            // doesn't reach the network caller.
            try
            {
                loginPage.Invoke(new EventHandler(loginPage.OnLogInSuccess), this, null);
            }
            catch (Exception)
            {

            }
        }

        public void OnBuddyListChecksumComing(int checksum)
        {
            // Stored in slot 0 for the host user; ServerIPComing reads the same slot at the next
            // login so the server can skip resending an unchanged list.
            VelsanixUtil.SetBuddyListCheckSum(0, VelsanixUtil.HostUser, checksum);
        }

        // Get Online Buddy List
        public void OnOnlineBuddyListComing(List<OnlineBuddy> onlineBuddyList)
        {
            // Invoke waits for OnOnlineListComing, so the page's BuddyList read on the next line
            // is the one that handler left.
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnOnlineListComing), onlineBuddyList, null);
            MyBuddyList = bdList.BuddyList;
        }

        public void OnBlacklist(List<string> blacklist)
        {
            var ign = VelsanixIgnoreListPage.Instance;
            ign.Invoke(new EventHandler(ign.OnIgnoreListComing), blacklist, null);
        }

        public void OnChangeInfo(bool issuccess)
        {
            var ep = VelsanixEditProfilePage.Instance;
            ep.Invoke(new EventHandler(ep.OnChangeRespone), issuccess, null);
        }

        public void OnVServiceList(List<VService> vService)
        {
            var bdList = VelsanixBuddyPage.GetInstance();
            bdList.Invoke(new EventHandler(bdList.OnVServiceList), vService, null);
        }

        public void OnVServiceMessage(string state, string msgContent)
        {
            // Both service callbacks wrap their data in a VService and go through
            // VServicePageVisibleEnsure before the service page gets the data.
            VService vs = new VService(state, msgContent);

            EventHandler ev = BotWellcomeComing;
            Invoke(ev, vs, null);
        }

        public void OnVServiceMessages(string state, List<string> listService)
        {
            VService vs = new VService(state, listService);

            EventHandler ev = BotMessagesComing;
            Invoke(ev, vs, null);
        }


        public void OnYahooLoginSuccess()
        {
            // Yahoo login results are sent to the Yahoo login page on its own thread.
            var yp = YahooLoginPage.Instance;
            yp.Invoke(new EventHandler(yp.OnLoginSuccess), this, null);
        }

        public void OnYahooLoginFail()
        {
            var yp = YahooLoginPage.Instance;
            yp.Invoke(new EventHandler(yp.OnLoginFail), this, null);
        }

        public void OnYahooChecksum(int checksum)
        {
            // List slot 1 is the Yahoo checksum; slot 0 is used for Velsanix in ServerIPComing.
            VelsanixUtil.SetBuddyListCheckSum(IMNetwork.Yahoo, VelsanixUtil.YahooHostUser, checksum);
        }

        public void OnYahooOnlineBuddyListComing(List<OnlineBuddy> onlineBuddyList)
        {
            // Yahoo lists go only to the Yahoo buddy page; unlike the Velsanix path, MyBuddyList
            // is not updated.
            var byp = YahooBuddyPage.Instance;
            byp.Invoke(new EventHandler(byp.OnOnlineListComing), onlineBuddyList, null);
        }

        public void OnYahooFullBuddylist(BuddyList buddyList)
        {
            var byp = YahooBuddyPage.Instance;
            byp.Invoke(new EventHandler(byp.OnFullListComing), buddyList, null);
        }

        public void OnYahooMessageComing(string fromNick, string message)
        {
            // fromNick is Yahoo Id
            var buddyMess = new BuddyMessage(fromNick, message);

            EventHandler ev = YahooMessComing;

            Invoke(ev, buddyMess, EventArgs.Empty);
        }

        /// <summary>
        /// The time argument makes this an offline message, so YahooMessComing shows it without an
        /// alert.
        /// </summary>
        public void OnOfflineYahooMessageComing(string fromNick, string mess, string time)
        {
            var buddyMess = new BuddyMessage(fromNick, mess, time);

            EventHandler ev = YahooMessComing;

            Invoke(ev, buddyMess, EventArgs.Empty);
        }

        public void OnYahooBuzz(string fromUser, string toUser)
        {
            EventHandler ev = YahooBuzz;

            Invoke(ev, fromUser, EventArgs.Empty);
        }

        // when someone from Yahoo! add Mr. Velsanix
        public void OnSomeOneFromYahooWantToAddMe(string addYahooId)
        {
            // Just do it like to Velsanix
            var bdList = YahooBuddyPage.Instance;
            // Unlike OnSomeOneAddMe, the raw Yahoo ID string is passed as sender, not a Buddy.
            bdList.Invoke(new EventHandler(bdList.OnSomeOneAddMe), addYahooId, null);
        }

        public void OnYahooDisconnected()
        {
            EventHandler ev = YahooDisconnected;

            // The control itself is passed as sender; YahooDisconnected does not read it.
            Invoke(ev, this, null);
        }

        #region Game Call BacK

        /// <summary>
        /// The game ID string is passed as sender; OnCaroCreateSuccess reads it with ToString.
        /// </summary>
        public void OnGameCaroCreateSuccess(string gameID)
        {
            EventHandler ev = OnCaroCreateSuccess;

            Invoke(ev, gameID, EventArgs.Empty);
        }


        public void OnGameInviteMe(string gameID, string inviter)
        {
            // The game ID goes in Message and the inviter in Nick; OnCaroGameInviteMe reads them
            // back that way.
            BuddyMessage invite = new BuddyMessage(inviter, gameID.ToString());

            EventHandler ev = OnCaroGameInviteMe;

            Invoke(ev, invite, EventArgs.Empty);
        }


        public void OnGameJoinAnswer(string gameID, bool result, string who)
        {
            // Answers for game IDs not created here, or whose page lookup gives null, are dropped.
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
            VelsanixCaroPage thisPage = VelsanixCaroPage.GetPage(gameID);

            if (thisPage == null) return;

            BuddyMessage answer = new BuddyMessage(who, gameID.ToString());
            // The accept flag goes in OfflineMess; OnCaroJoinAnswer reads it from there.
            answer.OfflineMess = result;
            // Exceptions from the handler, including its MessageBox and tab changes, are
            // swallowed.
            try
            {
                EventHandler ev = OnCaroJoinAnswer;
                Invoke(ev, answer, EventArgs.Empty);
            }
            catch
            {
            }
        }


        public void OnGameCaroTurn(string gameID, string username, int timer)
        {
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(gameID);

            // The turn timer travels as a string in Message, with the player in Nick.
            BuddyMessage bm = new BuddyMessage(username, timer.ToString());
            currentPage.Invoke(new EventHandler(currentPage.OnCaroPlayerTurn), bm, null);
        }


        public void OnGameCaroPlayerInCurrentGame(string gameID, string[] Players)

        {
            EventHandler ev = OnCaroPlayerInCurrentGame;

            // The game ID is wrapped in a one-element array so it fits CaroInfo's array form; the
            // two last fields are null.
            CaroInfo caroInfo = new CaroInfo(new string[1] { gameID }, Players, null, null);

            Invoke(ev, caroInfo, EventArgs.Empty);
        }

        public void OnGameCaroMove(string gameID, string whoMove, int x, int y, int moveType)
        {
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(gameID);

            if (currentPage == null) return;
            BuddyMessage bm = new BuddyMessage(whoMove, x.ToString(), y.ToString());
            // OfflineMess is set for moveType 1 and cleared for any other value, such as 0 or 2.
            bm.OfflineMess = (moveType == 1);

            // Invoked through this control rather than the page; both run on the same UI thread.
            Invoke(new EventHandler(currentPage.OnCaroMove), bm, null);
        }

        /// <summary>
        /// Asked on the UI thread. Only on Yes is GameCaroAcceptDraw sent, the game reported as a
        /// draw, the page closed and the ID removed; on No the game goes on.
        /// </summary>
        public void OnGameCaroRequestDraw(string gameID, string WhoWant)
        {
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
            Invoke((MethodInvoker)delegate {
                string askDraw = string.Format(VelsanixUtil.GetResString("Tabmanager_sRequestDraw"), WhoWant);
                if (MessageBox.Show(askDraw, "You are Requested Draw,", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    VelsanixOutService.GameCaroAcceptDraw(gameID);
                    MessageBox.Show(VelsanixUtil.GetResString("Tabmanager_sDraw"));
                    VelsanixCaroPage.GetPage(gameID).ClosePage();
                    VelsanixCaroPage.GetListCaroID().Remove(gameID);
                }
            });
        }

        public void OnGameCaroFinish(string gameID, string whoWin)
        {
            // The winner box is shown on the calling thread before the page is told. Exceptions
            // from the lookup or OnGameFinish are swallowed.
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
			string sMess = string.Format(VelsanixUtil.GetResString("Tabmanager_sWin"), whoWin);
			MessageBox.Show(sMess);
            try
            {
                VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(gameID);
                Invoke(new EventHandler(currentPage.OnGameFinish), gameID, null);
            }
            catch
            {

            }
        }

        public void OnGameCaroPlayingList(string[] gameID, string[] player1, string[] player2, int[] view)
        {
			CaroInfo caroInfo = new CaroInfo(gameID, player1, player2, view);
			VelsanixCaroRoomPage caroRoomPage = VelsanixCaroRoomPage.GetInstance();
			// The explicit object array becomes Invoke's argument list, so caroInfo arrives as
			// sender and e is null. The list is built first, then OnCaroPlayingList adds and
			// selects the room tab.
			this.Invoke(new EventHandler(caroRoomPage.CreateCaroList), new object[] { caroInfo, null });
            this.Invoke(new EventHandler(OnCaroPlayingList), caroRoomPage, null);
        }

        public void OnGameCaroJoinViewSuccess(string gameID)
        {
            // onCaroJoinSuccess adds and selects the game page for viewing.
            EventHandler ev = onCaroJoinSuccess;

            Invoke(ev, gameID, EventArgs.Empty);
        }

        public void OnGameCaroJoinViewFail()
        {
            // Shown on the calling thread; no page changes.
            MessageBox.Show(VelsanixUtil.GetResString("Tabmanager_sViewDenied"));
        }

        public void OnGameCaroBoardState(string GameID, byte[] board)
        {
            // Board states for unknown IDs or missing pages are dropped; the raw bytes are passed
            // on unchanged as sender.
            if (!VelsanixCaroPage.isCreatedID(GameID)) return;
            VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(GameID);

            if (currentPage == null) return;

            Invoke(new EventHandler(currentPage.OnGameCaroBoardCome), board, null);
        }

        public void OnGameCaroChat(string username, string gameID, string content)
        {
            if (!VelsanixCaroPage.isCreatedID(gameID)) return;
            // Exceptions from the lookup or the page's chat handler are swallowed.
            try
            {
                VelsanixCaroPage currentPage = VelsanixCaroPage.GetPage(gameID);

                if (currentPage == null) return;

                BuddyMessage bm = new BuddyMessage(username, content);

                Invoke(new EventHandler(currentPage.OnCaroGameChat), bm, null);
            }
            catch (Exception)
            {

            }
        }


        #endregion

        #region Code Send Back

        /// <summary>
        /// Code blocks run on the UI thread through OncodeComming, which first points CodeExecute
        /// and PageUtilities at this control.
        /// </summary>
        public void OnCodeComming(Message msg)
        {
            EventHandler ev = OncodeComming;
            Invoke(ev, msg, EventArgs.Empty);
        }

        public void StartOKDialog(string sMess)
        {
            // A plain OK box, shown on the calling thread.
            MessageBox.Show(sMess, "Thong Bao", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }


        public void DoAddFriend(string sFriendName)
        {
            var frmAddFriends = frmVelsanixAddFriend.GetInstance();
            // The form is shown as a request from this side (IsResponse false), with the name
            // filled in, and ShowDialog blocks until it closes.
            frmAddFriends.IsResponse = false;
            frmAddFriends.SetContactName(sFriendName);
            frmAddFriends.ShowDialog();
        }

        /// <summary>
        /// These three methods pass straight through to VelsanixCustomPage's static page lookup and
        /// removal.
        /// </summary>
        public void RemovePageFromTitle(string sTitle)
        {
            VelsanixCustomPage.RemovePageFromTitle(sTitle);
        }

        public VelsanixCustomPage GetPageFromWebID(int iID)
        {
            return VelsanixCustomPage.GetCustomPageFromWebID(iID);
        }

        public void RemovePageFromWebID(int iWebID)
        {
            VelsanixCustomPage.RemovePageFromWebID(iWebID);
        }
        /// <summary>
        /// Builds the dialog page under web ID -999, adds it and selects the last tab, adds the
        /// text, then attaches three menu items. Each item keeps its action bytes in Tag, and all
        /// of them go to mn_Click.
        /// </summary>
        public void StartDialog(string sInfo, string sLeftAction, byte[] bLeftAction, string sCenterAction, byte[] bCenterAction, string sRightAction, byte[] bRightAction)
        {
            VelsanixCustomPage dialogPage = VelsanixCustomPage.GetPage(-999);
            // AddTabPageFromServer marshals onto the UI thread when needed; SwichToLastPage and
            // the menu setup that follow run on the caller's thread.
            AddTabPageFromServer(dialogPage);
            SwichToLastPage();
            PageUtilities.AddText(dialogPage, sInfo, -1);


            MenuItemPlus leftMenu = new MenuItemPlus();
            leftMenu.Text = sLeftAction;
            leftMenu.Tag = bLeftAction;
            leftMenu.Click += new EventHandler(mn_Click);

            MenuItemPlus centerMenu = new MenuItemPlus();
            centerMenu.Text = sCenterAction;
            centerMenu.Tag = bCenterAction;
            centerMenu.Click += new EventHandler(mn_Click);

            MenuItemPlus rightMenu = new MenuItemPlus();
            rightMenu.Text = sRightAction;
            rightMenu.Tag = bRightAction;
            rightMenu.Click += new EventHandler(mn_Click);

            // All three items are added with position 0.
            dialogPage.AddMenuToPage(leftMenu, 0);
            dialogPage.AddMenuToPage(centerMenu, 0);
            dialogPage.AddMenuToPage(rightMenu, 0);

        }
        
        /// <summary>
        /// Wraps the clicked item's Tag bytes in a MemoryStream as the data of a new Message and
        /// runs it as a code block, then removes the dialog page with ID -999. A null Tag makes the
        /// MemoryStream constructor throw ArgumentNullException.
        /// </summary>
        void mn_Click(object sender, EventArgs e)
        {
            Message msg = new Message(0, 0);
            msg.Data = new MemoryStream((byte[])((MenuItemPlus)sender).Tag);
            CodeExecute.RunCodeBlockExecute(msg);
            RemovePageFromWebID(-999);       
        }

        
        
        /// <summary>
        /// An EventHandler-shaped wrapper, so AddTabPageFromServer can pass the page through Invoke
        /// as sender.
        /// </summary>
        private void AddTabPage(object page, EventArgs e)
        {
            VelsanixUtil.AddTabPage(this, (VelsanixCustomPage)page);
        }

        /// <summary>
        /// Callable from any thread: with InvokeRequired the add is marshalled and waited for;
        /// otherwise it runs directly.
        /// </summary>
        public void AddTabPageFromServer(VelsanixCustomPage page)
        {
            if (InvokeRequired)
            {
                EventHandler AddPage = AddTabPage;
                Invoke(AddPage, page, null);
            }
            else
                VelsanixUtil.AddTabPage(this, page);
        }

        /// <summary>
        /// Selects the last tab; with no tabs this sets -1, which clears the selection.
        /// </summary>
        public void SwichToLastPage()
        {
            SelectedIndex = TabPages.Count - 1;
        }


        /// <summary>
        /// The menu goes only to a selected VelsanixCustomPage; for any other selected page the
        /// call does nothing.
        /// </summary>
        public void ShowMenu(int iPos, List<MenuItemPlus> lsMenu)
        {
            if (TabPages[SelectedIndex] is VelsanixCustomPage)
            {
                ((VelsanixCustomPage)TabPages[SelectedIndex]).ShowMenu(iPos, lsMenu);
            }
        }
        #endregion
    }

    #endregion
}
