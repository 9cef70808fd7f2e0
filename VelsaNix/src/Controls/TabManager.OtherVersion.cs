/*
 * Routes events from the messaging, conference, dating, search, ad, update, Yahoo and caro game
 * back ends onto the UI, using this tab control as the single listener those handlers are pointed
 * at. Each public On* callback packs its arguments into one object and calls Control.Invoke on
 * this control or on the page that will show it, because an EventHandler carries only one sender
 * value. Some payloads are reused carriers: BuddyMessage fields hold game IDs, timers and flags,
 * and tab-joined strings hold pairs such as IP and port. The private handlers then find or create
 * the target page through its static GetPage or Instance accessor, add it with
 * VelsanixUtil.AddTabPage when it is not already a tab, select it if needed, and forward the data.
 * Connection setup starts in OnServerIPComing, which reconnects, re-registers the handlers and
 * logs in; most caro game callbacks are dropped unless VelsanixCaroPage.isCreatedID knows the game
 * ID.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.WindowsCE.Forms;
using VelsaNix.Data;
using VelsaNix.Handlers;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Utilities;

namespace VelsaNix.Controls
{
	/// <summary>
	/// Holds the chat, conference, game, login and service pages as tabs and implements the
	/// callback interface the network handlers call.
	/// </summary>
	public class TabManager : TabControl, IVelsanixInService
	{
		/// <summary>
		/// Ad type codes compared against AdsData.AdsType in AdsComing: 0 is a popup, 1 a
		/// background image, 2 inline text; any other value is ignored there.
		/// </summary>
		public const int ADS_INLINE = 2;
		public const int ADS_BACKGROUND = 1;
		public const int ADS_POPUP = 0;

		#region Constructor
		public TabManager()
		{
			this.SelectedIndex = 0;
		}
		#endregion

		#region Delegate Methods
		/// <summary>
		/// Carries conference data through the single sender argument of Invoke. InviteConf uses
		/// the three-argument form; ConfNotifyBuddies gets the buddy array and an empty inviter.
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
		/// Bundles a result page number with its buddies so OnGetSearchResult can pass both as one
		/// sender to VelsanixSearchPage.OnSearchResult.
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
		/// <summary>
		/// Expects the string built by OnServerIPComing, "IP\tport". For "A\t5050", sIP is "A" and
		/// sPort is "5050". With no tab, IndexOf gives -1 and Substring throws; a non-numeric port
		/// makes int.Parse throw.
		/// </summary>
		private void ServerIPComing(object info, EventArgs e)
		{
			string connInfo = (string)info;
			string sIP = connInfo.Substring(0, connInfo.IndexOf(("\t")));
			string sPort = connInfo.Substring(sIP.Length + 1);
			int iPort = int.Parse(sPort);
			VelsanixUtil.ConnectingServer = sIP + ":" + sPort;
			// The current connection is closed before the handlers are re-pointed and a new one
			// opened.
			CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);

			//Registering delegates...
			ChatHandler.GetInstance().Listener = this;
			// Each handler gets this control as listener before Connect, so callbacks from the new
			// connection come back here.
			ChatHandler.GetInstance().SetMessageHandlers();
			DatingHandler.GetInstance().Listener = this;
			DatingHandler.GetInstance().SetMessageHandlers();
			AddFriendHandler.GetInstance().Listener = this;
			AddFriendHandler.GetInstance().SetMessageHandlers();
			ConferenceHandler.GetInstance().Listener = this;
			ConferenceHandler.GetInstance().SetMessageHandlers();

			YahooHandler.Instance.Listener = this;
			//End registering delegates.

			CNetwork.GetInstance(NetworkInstance.Velsanix).InitConnection(System.Net.IPAddress.Parse(sIP), iPort, false);

			CNetwork.GetInstance(NetworkInstance.Velsanix).Connect();

			// Logs in invisible when InvisibleChoice is set, otherwise online, and sends the buddy
			// list checksum stored for slot 0 and the host user, which OnBuddyListChecksumComing
			// keeps up to date.
			VelsanixOutService.Login(VelsanixUtil.HostUser, VelsanixUtil.HostPassword, VelsanixUtil.InvisibleChoice ? BuddyStatus.STATUS_INVISIBLE : BuddyStatus.STATUS_ONLINE, (int)ConnectionType.CONNECTION_TYPE_VELSANIX, VelsanixUtil.GetBuddyListCheckSum(0, VelsanixUtil.HostUser));
		}
		/// <summary>
		/// Adds the conference page as a tab on first message, then hands the message over; unlike
		/// MessComing it raises no notification.
		/// </summary>
		private void ConfMessComing(object bdMess, EventArgs e)
		{
			BuddyMessage mess = (BuddyMessage)bdMess;
			VelsanixConfChatPage chatPage = VelsanixConfChatPage.GetPage(mess.ConferenceID);
			if (!this.TabPages.Contains(chatPage))
			{
				VelsanixUtil.AddTabPage(this, chatPage);
			}

			chatPage.OnMsgComing(mess);
		}
		/// <summary>
		/// Only updates the conference page's buddies and title; it does not add the page as a tab.
		/// </summary>
		private static void ConfNotifyBuddies(object confInfo, EventArgs e)
		{
			ConferenceInfo info = (ConferenceInfo)confInfo;
			VelsanixConfChatPage chatPage = VelsanixConfChatPage.GetPage(info.ConfID);
			chatPage.OnNotifyBuddies(info.Buddies, info.Title);
		}
		/// <summary>
		/// Handles both online and offline Velsanix messages; both get shown in the chat page, but
		/// only online ones trigger vibration or a popup.
		/// </summary>
		private void MessComing(object bdMess, EventArgs e)
		{
			BuddyMessage mess = (BuddyMessage)bdMess;
			VelsanixChatPage chatPage = null;
			chatPage = VelsanixChatPage.GetPage(mess.Nick);
			
			if (!this.TabPages.Contains(chatPage))
			{
				VelsanixUtil.AddTabPage(this, chatPage);
			}
			
			chatPage.OnMsgComing(mess);

			if (!mess.OfflineMess)
			{
				this.ChatNotification(chatPage, mess, string.Empty);
			}
		}

		/// <summary>
		/// Alerts only when the chat page is not the selected tab. prefix is prepended to the nick
		/// in the popup, empty for Velsanix and "Y! " for Yahoo.
		/// </summary>
		private void ChatNotification(TabPage chatPage, BuddyMessage mess, string prefix)
		{
			if (this.SelectedIndex != this.TabPages.IndexOf(chatPage))
			{
				if (VelsanixUtil.NotificationVibrate)
				{
					// Vibrates for 1000 ms when vibration notifications are enabled.
					VelsanixUtil.Vibrate(1000);
				}
				if (VelsanixUtil.NotificationPopup)
				{
					using (frmNotification notification = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.BuddyMessage, prefix + mess.Nick, mess.Message))
					{
						// The using block disposes the popup when it ends, so the 2000 ms sleep
						// keeps this call inside the block for as long as the popup is shown.
						notification.Show(2000);
						Thread.Sleep(2000);
					}
				}
			}
		}
		/// <summary>
		/// sender is the buzzing user's nick as passed by OnViskyBuzz; the chat page is added as a
		/// tab if needed before the buzz is shown.
		/// </summary>
		private void VelsanixBuzz(object sender, EventArgs e)
		{
			string sFrom = (string)sender; ;
			VelsanixChatPage chatPage = VelsanixChatPage.GetPage(sFrom);
			if (!this.TabPages.Contains(chatPage))
			{
				VelsanixUtil.AddTabPage(this, chatPage);
			}
			chatPage.OnVelsanixBuzz();
		}
		/// <summary>
		/// Runs on the UI thread through OnConnectionFail. It closes every IVelsanixPage of this
		/// TabControl and puts the login page back.
		/// </summary>
		private void ConnectionFail(object sender, EventArgs e)
		{
			CNetwork.GetInstance(NetworkInstance.Velsanix).CloseConnection(true);
			// The pages are this control's own (its parent is the main form).
			TabControl tc = this;
			if (tc != null)
			{
				// Walks from the last tab down so that, if ClosePage removes a page, the indexes
				// still to visit are unchanged.
				for (int i = tc.TabPages.Count - 1; i >= 0; i--)
				{
					if (tc.TabPages[i] is IVelsanixPage)
					{
						((IVelsanixPage)tc.TabPages[i]).ClosePage();
					}
				}

				// After the Velsanix pages are closed the login page is added back, then put into
				// its waiting state and the first tab selected.
				VelsanixUtil.AddTabPage(tc, VelsanixLoginPage.GetInstance());
			}

			VelsanixLoginPage.GetInstance().Waitting2LogIn();
			this.SelectedIndex = 0;

			// The disconnect popup is shown for 3000 ms with the localized disconnected text.
			frmNotification disCon = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, VelsanixUtil.GetResString("General_sDisconnected", VelsanixUtil.CurrentCulture), "");

			disCon.Show(3000);
		}

		private void InviteConf(object info, EventArgs e)
		{
			ConferenceInfo confInfo = (ConferenceInfo)info;
			// The user answers with Yes or No; JoinConf is sent in both cases with the answer as
			// its accept flag.
			DialogResult chooseResult = MessageBox.Show(String.Format(VelsanixUtil.GetResString("General_sInviteConf"), confInfo.InviterNick, confInfo.Title), VelsanixUtil.GetResString("General_sVelsanix"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			VelsanixOutService.JoinConf(confInfo.ConfID, chooseResult == DialogResult.Yes, "", confInfo.InviterNick);

			if (chooseResult == DialogResult.Yes)
			{
				// On Yes the page is prepared before it is shown: title set, the host user added
				// to its member list, and a system message posted.
				VelsanixConfChatPage chatPage = VelsanixConfChatPage.GetPage(confInfo.ConfID);
				chatPage.ConferenceTitle = confInfo.Title;
				chatPage.ConferenceList.Add(VelsanixUtil.HostUser);
				chatPage.AddSysMessage(string.Empty);
				if (!this.TabPages.Contains(chatPage))
				{
					VelsanixUtil.AddTabPage(this, chatPage);
				}

				// The conference page is selected whether it was just added or already present.
				this.SelectedIndex = this.TabPages.IndexOf(chatPage);
			}
		}


		/// <summary>
		/// Yahoo counterpart of MessComing; popups use the "Y! " prefix to mark Yahoo senders.
		/// </summary>
		private void YahooMessComing(object bdMess, EventArgs e)
		{
			BuddyMessage mess = (BuddyMessage)bdMess;
			YahooChatPage chatPage = null;
			chatPage = YahooChatPage.GetPage(mess.Nick);
			if (!this.TabPages.Contains(chatPage))
			{
				VelsanixUtil.AddTabPage(this, chatPage);
			}
			chatPage.OnMsgComing(mess);
			if (!mess.OfflineMess)
			{
				this.ChatNotification(chatPage, mess, "Y! ");
			}
		}
		/// <summary>
		/// sender is the Yahoo nick from OnYahooBuzz; the Yahoo chat page is added if needed before
		/// the buzz is shown.
		/// </summary>
		private void YahooBuzz(object sender, EventArgs e)
		{
			string sFrom = (string)sender; ;
			YahooChatPage chatPage = YahooChatPage.GetPage(sFrom);
			if (!this.TabPages.Contains(chatPage))
			{
				VelsanixUtil.AddTabPage(this, chatPage);
			}
			chatPage.OnYahooBuzz();
		}
		/// <summary>
		/// Runs on the UI thread through OnYahooDisconnected. It notifies, drops the Yahoo buddy
		/// page and leaves the Yahoo login page as the selected tab.
		/// </summary>
		private void YahooDisconnected(object sender, EventArgs e)
		{
			frmNotification disCon = new frmNotification("Velsanix for PPC", frmNotification.NotificationType.OfflineBuddy, string.Format(VelsanixUtil.GetResString("BonusService_sDisconnected"), "Yahoo!"), "");
			// Vibrates only when the Yahoo buddy page is not the tab being looked at.
			disCon.Vibrate = (SelectedIndex != TabPages.IndexOf(YahooBuddyPage.Instance));
			disCon.Show(3000);

			if (TabPages.Contains(YahooBuddyPage.Instance))
			{
				TabPages.RemoveAt(TabPages.IndexOf(YahooBuddyPage.Instance));
			}
			
			if (!TabPages.Contains(YahooLoginPage.Instance))
			{
				// The login page is added only once, so repeated disconnects do not duplicate it.
				VelsanixUtil.AddTabPage(this, YahooLoginPage.Instance);
			}
			
			SelectedIndex = TabPages.IndexOf(YahooLoginPage.Instance);
		}

		/// <summary>
		/// Adds and selects the VService page only when it is not already a tab; if it is present,
		/// the current selection is left alone.
		/// </summary>
		private void VServicePageVisibleEnsure()
		{
			VServicePage pageBot = VServicePage.Instance;
			if (!TabPages.Contains(pageBot))
			{
				VelsanixUtil.AddTabPage(this, pageBot);
				this.SelectedIndex = TabPages.IndexOf(pageBot);
			}
		}
		/// <summary>
		/// Makes the VService page visible first, then passes the welcome VService object built in
		/// OnVServiceMessage.
		/// </summary>
		private void BotWellcomeComing(object sender, EventArgs e)
		{
			VServicePageVisibleEnsure();
			VServicePage.Instance.OnVServiceWellcome(sender, e);
		}
		/// <summary>
		/// Same as BotWellcomeComing but for the service list built in OnVServiceMessages.
		/// </summary>
		private void BotMessagesComing(object sender, EventArgs e)
		{
			VServicePageVisibleEnsure();
			VServicePage.Instance.OnVServiceMessages(sender, e);
		}

		private void AdsComing(object ads, EventArgs e)
		{
			AdsData ad = (AdsData)ads;
			try
			{
				// Popup ads with a delay of zero or below get a delay of 1, so 0 and -5 both
				// become 1 before being queued.
				if (ad.AdsType == ADS_POPUP)
				{
					if (ad.DelayTime <= 0)
					{
						ad.DelayTime = 1;
					}
					VelsanixAds.AddPopupAds(ad);
				}
				else if (ad.AdsType == ADS_BACKGROUND)
				{
					// A background ad replaces the current background image with its bytes.
					VelsanixAds.BackgroundImage = ad.AdsImage;
				}
				else if (ad.AdsType == ADS_INLINE)
				{
					VelsanixAds.AddInlineAds(ad.Content);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Ignores IDs that VelsanixCaroPage does not know, or that give no page. Selecting Count - 1
		/// relies on AddTabPage appending at the end.
		/// </summary>
		private void onCaroJoinSuccess(object sender, EventArgs e)
		{
			string attendedGameID = sender.ToString();
			if (!VelsanixCaroPage.isCreatedID(attendedGameID))
			{
				return;
			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(attendedGameID);
			if (carochatPage == null)
			{
				return;
			}
			// The animation starts before the page is added and selected.
			carochatPage.StartAnimate();
			VelsanixUtil.AddTabPage(this, carochatPage);
			this.SelectedIndex = TabPages.Count - 1;
			// This method already runs on the UI thread through OnGameCaroJoinViewSuccess, so this
			// Invoke runs OnJoinViewSuccess directly, with the game ID as sender.
			this.Invoke(new EventHandler(carochatPage.OnJoinViewSuccess), new object[] { attendedGameID, null });

		}
		/// <summary>
		/// Marks the page for a game this client created as a player page rather than a view-only
		/// page.
		/// </summary>
		private void OnCaroCreateSuccess(object sender, EventArgs e)
		{
			string createdGameID = sender.ToString();
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(createdGameID);
			carochatPage.m_bIsView = false;
		}
		/// <summary>
		/// Reads the fields set by OnGameJoinAnswer: OfflineMess holds the accept result, Message
		/// the game ID and Nick the answering user.
		/// </summary>
		public void OnCaroJoinAnswer(object sender, EventArgs e)
		{
			BuddyMessage mess = (BuddyMessage)sender;
			bool result = mess.OfflineMess;
			string ID_chattingGame = mess.Message;

			if (!result)
			{
				string decline = string.Format(VelsanixUtil.GetResString("VelsanixCaroPage_DeclineInvitation"), mess.Nick);
				MessageBox.Show(decline);
				// On decline, the game ID is dropped from the list kept by VelsanixCaroPage.
				VelsanixCaroPage.GetListCaroID().Remove(ID_chattingGame);
			}
			else
			{
				//chap nhan tham gia
				string whoAnswerOk = mess.Nick;
				// On accept the page becomes a player page. If it is not yet a tab it is
				// initialized with the host user and the answering user, added and selected;
				// otherwise the existing tab is selected.
				VelsanixCaroPage carochattingPage = VelsanixCaroPage.GetPage(ID_chattingGame);
				carochattingPage.m_bIsView = false;
				carochattingPage.StartAnimate();
				int insertPosition = this.TabPages.IndexOf(carochattingPage);
				if (insertPosition < 0)
				{
					carochattingPage.Init(VelsanixUtil.HostUser, whoAnswerOk);
					VelsanixUtil.AddTabPage(this, carochattingPage);
					this.SelectedIndex = TabPages.Count - 1;
				}
				else
				{
					this.SelectedIndex = insertPosition;

				}
				// The animation started above is stopped in the same call.
				carochattingPage.StopAnimate();
			}
		}
		/// <summary>
		/// Reads the BuddyMessage built by OnGameInviteMe: Nick is the inviter and Message the game
		/// ID.
		/// </summary>
		public void OnCaroGameInviteMe(object sender, EventArgs e)
		{
			BuddyMessage mess = (BuddyMessage)sender;
			string inviter = mess.Nick;
			string ID_chattingGame = mess.Message;
			//that la quyet dinh tham gia hay khong
			string sMess = string.Format(VelsanixUtil.GetResString("Tabmanager_sInviteRequest"), inviter);
			DialogResult result = MessageBox.Show(sMess, "you are invited!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (result == DialogResult.Yes)
			{
				//accept tham gia game
				VelsanixOutService.GameAnswerJoin(ID_chattingGame, true);
				//that la tham gia game
				VelsanixCaroPage carochattingPage = VelsanixCaroPage.GetPage(ID_chattingGame);
				// The acceptance is sent before the page is set up; OnAcceptPlayCaro gets the
				// inviter as sender, then the page is added and selected as the last tab.
				carochattingPage.StartAnimate();
				this.Invoke(new EventHandler(carochattingPage.OnAcceptPlayCaro), new object[] { inviter, null });
				VelsanixUtil.AddTabPage(this, carochattingPage);
				this.SelectedIndex = TabPages.Count - 1;
				
				carochattingPage.StopAnimate();
			}
			else
			{
				// Declining only sends the answer; no page is created or shown.
				VelsanixOutService.GameAnswerJoin(ID_chattingGame, false);
			}

		}
		/// <summary>
		/// Expects "version\turl" from OnUpdateClient; for "V\tU", sVersion is "V" and sURL is "U".
		/// The user is asked before anything is launched.
		/// </summary>
		private void UpdateClient(object info, EventArgs e)
		{
			string updateInfo = (string)info, sVersion = updateInfo.Substring(0, updateInfo.IndexOf(("\t"))),
				sURL = updateInfo.Substring(sVersion.Length + 1);
			string sMess = string.Format(VelsanixUtil.GetResString("General_sUpdateClient"), sVersion);
			if (MessageBox.Show(sMess, "Velsanix", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				try
				{
					// Only absolute http or https URLs are opened. Other schemes are skipped, and
					// a URL the Uri constructor rejects throws into the empty catch, so nothing
					// happens.
					Uri updateUri = new Uri(sURL);
					if (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps)
					{
						Process.Start(updateUri.AbsoluteUri, "");
					}
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion

		#region Implement ICommonInterface
		/// <summary>
		/// Joins IP and port with a tab so ServerIPComing receives one string: "A" and 5050 become
		/// "A\t5050".
		/// </summary>
		public void OnServerIPComing(string sIP, int iPort)
		{
			string sConnectInfo = sIP + "\t" + iPort;
			this.Invoke(new EventHandler(ServerIPComing), sConnectInfo, EventArgs.Empty);
		}
		/// <summary>
		/// Each call from here down that targets a page invokes on that page, so its handler runs
		/// on the thread that owns that page.
		/// </summary>
		public void OnFullVelsanixListComing(BuddyList buddyList)
		{
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnFullListComing), new object[] { buddyList, null });
		}
		public void OnDatingSuccess(BuddyList buddyList)
		{
			VelsanixDatingPage datePage = VelsanixDatingPage.Instance;
			datePage.Invoke(new EventHandler(datePage.OnDatingListComing), new object[] { buddyList, null });
		}
		/// <summary>
		/// Dating events are dropped until VelsanixDatingPage.Joined is set.
		/// </summary>
		public void OnDatingJoin(Buddy buddy)
		{
			if (!VelsanixDatingPage.Joined)
			{
				return;
			}
			VelsanixDatingPage datePage = VelsanixDatingPage.Instance;
			datePage.Invoke(new EventHandler(datePage.OnDatingJoin), new object[] { buddy, null });
		}
		public void OnDatingLeft(string nick)
		{
			if (!VelsanixDatingPage.Joined)
			{
				return;
			}
			VelsanixDatingPage datePage = VelsanixDatingPage.Instance;
			datePage.Invoke(new EventHandler(datePage.OnDatingLeft), new object[] { nick, null });
		}
		/// <summary>
		/// Only the username and status string carry data; the other Buddy fields are empty and the
		/// status is fixed to online.
		/// </summary>
		public void OnDatingStatusString(string username, string statusStr)
		{
			if (!VelsanixDatingPage.Joined)
			{
				return;
			}
			Buddy bd = new Buddy(username, "", "", "", BuddyStatus.STATUS_ONLINE, statusStr);
			VelsanixDatingPage datePage = VelsanixDatingPage.Instance;
			datePage.Invoke(new EventHandler(VelsanixDatingPage.Instance.OnDatingStatusString), new object[] { bd, null });
		}
        
		public void OnLoginFail()
		{
			VelsanixLoginPage loginPage = VelsanixLoginPage.GetInstance();
            loginPage.Invoke(new EventHandler(VelsanixLoginPage.GetInstance().OnLogInFail), new object[] { null, null });
		}
		/// <summary>
		/// The online and offline message callbacks both end in MessComing; the offline form also
		/// carries the time.
		/// </summary>
		public void OnMessageComing(string fromNick, string message)
		{
			BuddyMessage bdmess = new BuddyMessage(fromNick, message);
			this.Invoke(new EventHandler(MessComing), new object[] { bdmess, null });
		}
		public void OnOfflineMessageComing(string fromNick, string message, string time)
		{
			BuddyMessage bdmess = new BuddyMessage(fromNick, message, time);
			this.Invoke(new EventHandler(MessComing), new object[] { bdmess, null });
		}
		public void OnRegisterSuccess()
		{
			frmRegister frmReg = frmRegister.GetInstance();
			frmReg.Invoke(new EventHandler(frmRegister.GetInstance().OnRegisterSuccess), new object[] { this, null });
		}
		public void OnRegisterFail()
		{
			frmRegister frmReg = frmRegister.GetInstance();
			frmReg.Invoke(new EventHandler(frmRegister.GetInstance().OnRegisterFail), new object[] { this, null });
		}
		/// <summary>
		/// ConnectionFail ignores its arguments, so nulls are passed.
		/// </summary>
		public void OnConnectionFail()
		{
			this.Invoke(new EventHandler(ConnectionFail), new object[] { null, null });
		}
		/// <summary>
		/// Only the nick and the new status string are passed on, wrapped in a Buddy with empty
		/// other fields.
		/// </summary>
		public void OnUpdateBuddyStatusString(string nick, string newStatusString, int type)
		{
			Buddy bdMess = new Buddy(nick, string.Empty, string.Empty, string.Empty, BuddyStatus.STATUS_ONLINE, newStatusString);
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnUpdateBuddyStatusString), new object[] { bdMess, null });
		}
		public void OnDisconnectError()
		{
		}
		public void OnSystemMessageComing(string message)
		{
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnSysMessComing), new object[] { message, null });
		}
		/// <summary>
		/// The arrival time is stamped with DateTime.Now when the ad is received, not when it is
		/// shown.
		/// </summary>
		public void OnAdsComing(int type, string ads, byte[] imgAds, long delayTime, long appearTime)
		{
			AdsData ad = new AdsData(type, ads, imgAds, delayTime, appearTime, System.DateTime.Now);
			this.Invoke(new EventHandler(AdsComing), new object[] { ad, null });
		}
		public void OnSomeOneAddMe(string username)
		{
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			Buddy bd = new Buddy(username, string.Empty, string.Empty, string.Empty, BuddyStatus.STATUS_ONLINE, string.Empty);
			bdPage.Invoke(new EventHandler(bdPage.OnSomeOneAddMe), new object[] { bd, null });
		}
		/// <summary>
		/// The new friend is built with the given status and an empty group name before reaching
		/// the buddy page.
		/// </summary>
		public void OnAddFriendSuccess(string nick, int status, string statusString, string fullname)
		{
			Buddy bd = new Buddy(nick, fullname, string.Empty, string.Empty, (BuddyStatus)status, statusString);
			bd.GroupName = string.Empty;
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(VelsanixBuddyPage.GetInstance().OnAddFriendSuccess), new object[] { bd, null });
		}
		public void OnAddFriendFail(string sUserName)
		{
			// Shows the localized failure text with the user name on the caller's thread.
			string sMess = string.Format(VelsanixUtil.GetResString("frmAddFriend_sAddFriendFail"), sUserName);
			MessageBox.Show(sMess, VelsanixUtil.GetResString("General_sVelsanix"));
		}
		public void OnCreateConfSuccess(string conf_ID, string title)
		{
			// Conference ID and title are joined with a tab into one sender string for
			// OnCreateConfSuccess.
			string confInfo = conf_ID + "\t" + title;
			VelsanixConfInvitePage confInvitePage = VelsanixConfInvitePage.Instance;
			confInvitePage.Invoke(new EventHandler(confInvitePage.OnCreateConfSuccess), new object[] { confInfo, null });
		}
		public void OnCreateConfFail()
		{
			VelsanixConfInvitePage confInvitePage = VelsanixConfInvitePage.Instance;
			confInvitePage.Invoke(new EventHandler(confInvitePage.OnCreateConfFail), new object[] { null, null });
		}
		public void OnInviteToConf(string fromWho, string confID, string title)
		{
			ConferenceInfo confInfo = new ConferenceInfo(confID, fromWho, title);
			this.Invoke(new EventHandler(InviteConf), new object[] { confInfo, null });
		}
		public void OnNotifyOneAcceptConf(string who, string confID)
		{
			VelsanixConfChatPage confChatPage = VelsanixConfChatPage.GetPage(confID);
			confChatPage.Invoke(new EventHandler(confChatPage.OnNotifyAcceptConf), new object[] { who, null });
		}
		public void OnNotifyOneDenyConf(string who, string confID)
		{
			VelsanixConfChatPage confChatPage = VelsanixConfChatPage.GetPage(confID);
			confChatPage.Invoke(new EventHandler(confChatPage.OnNotifyDenyConf), new object[] { who, null });
		}
		public void OnNotifyOneLeftConf(string who, string confID)
		{
			VelsanixConfChatPage confChatPage = VelsanixConfChatPage.GetPage(confID);
			confChatPage.Invoke(new EventHandler(confChatPage.OnNotifyLeftConf), new object[] { who, null });
		}
		/// <summary>
		/// Buddy info arrives without an inviter, so ConferenceInfo gets an empty one.
		/// </summary>
		public void OnNotifyBuddyInfo(string conf_ID, string title, Buddy[] buddies)
		{
			ConferenceInfo confInfo = new ConferenceInfo(conf_ID, string.Empty, title, buddies);
			this.Invoke(new EventHandler(ConfNotifyBuddies), new object[] { confInfo, null });
		}
		public void OnConfMessageComing(string fromNick, string confID, string message)
		{
			BuddyMessage bdMess = new BuddyMessage(fromNick, message, confID, string.Empty);
			this.Invoke(new EventHandler(ConfMessComing), new object[] { bdMess, null });
		}
		public void OnUserListInConf(string sConfID, string[] sUsers)
		{
			VelsanixConfChatPage confChatPage = VelsanixConfChatPage.GetPage(sConfID);
			confChatPage.OnUserListComming(sUsers);
		}

		public void OnGetSearchResultCount(int pageCount)
		{
			VelsanixSearchPage srPage = VelsanixSearchPage.Instance;
			srPage.Invoke(new EventHandler(srPage.OnSearchResultCount), new object[] { pageCount, null });
		}
		public void OnGetSearchResult(int Page, Buddy[] buddies)
		{
			SearchResult result = new SearchResult(Page, buddies);
			VelsanixSearchPage srPage = VelsanixSearchPage.Instance;
			srPage.Invoke(new EventHandler(srPage.OnSearchResult), new object[] { result, null });
		}
		/// <summary>
		/// type selects the page: the Velsanix connection type updates the Velsanix buddy page, any
		/// other value updates the Yahoo buddy page.
		/// </summary>
		public void OnUpdateBuddyStatus(string username, int status, int type)
		{
			Buddy bdMess = new Buddy(username, string.Empty, string.Empty, string.Empty,
				(BuddyStatus)status, string.Empty);
			if (type == (int)ConnectionType.CONNECTION_TYPE_VELSANIX)
			{
				VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
				bdPage.Invoke(new EventHandler(bdPage.OnUpdateBuddyStatus), new object[] { bdMess, null });
			}
			else
			{
				YahooBuddyPage ybPage = YahooBuddyPage.Instance;
				ybPage.Invoke(new EventHandler(ybPage.OnUpdateBuddyStatus), new object[] { bdMess, null });
			}
		}
		public void OnViskyBuzz(string fromUser, string toUser)
		{
			this.Invoke(new EventHandler(VelsanixBuzz), new object[] { fromUser, null });
		}
		public void OnUpdateClient(string version, string url)
		{
			string updateInfo = version + "\t" + url;
			this.Invoke(new EventHandler(UpdateClient), new object[] { updateInfo, null });
		}
		/// <summary>
		/// Phone number and SMS text are joined by a tab: "P" and "S" become "P\tS".
		/// </summary>
		public void OnActiveInformation(string phoneNumber, string smsMessage)
		{

			string info = string.Join("\t", new string[] { phoneNumber, smsMessage });
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnActiveInformation), new object[] { info, null });
		}
		public void OnInfoComing(string fullname, int smsCount)
		{
			// Full name and SMS count are joined by a tab, so "N" and 3 give "N\t3".
			string info = fullname + "\t" + smsCount;
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnInfoComing), new object[] { info, null });
		}

		/// <summary>
		/// Any exception raised through the Invoke of the login page's handler is swallowed here.
		/// </summary>
		public void OnLoginSuccess()
		{
			VelsanixLoginPage loginPage = VelsanixLoginPage.GetInstance();
			try
			{
				loginPage.Invoke(new EventHandler(loginPage.OnLogInSuccess), new object[] { this, null });
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Stores the checksum in slot 0 for the host user; ServerIPComing sends that stored value
		/// with the next login.
		/// </summary>
		public void OnBuddyListChecksumComing(int checksum)
		{
			VelsanixUtil.SetBuddyListCheckSum(0, VelsanixUtil.HostUser, checksum);
		}
		public void OnOnlineBuddyListComing(List<OnlineBuddy> onlineBuddyList)
		{
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnOnlineListComing), new object[] { onlineBuddyList, null });
		}
		public void OnBlacklist(List<string> blacklist)
		{
			VelsanixIgnoreListPage ignoreListPage = VelsanixIgnoreListPage.Instance;
			ignoreListPage.Invoke(new EventHandler(ignoreListPage.OnIgnoreListComing), new object[] { blacklist, null });
		}
		public void OnChangeInfo(bool issuccess)
		{
			VelsanixEditProfilePage editProfilePage = VelsanixEditProfilePage.Instance;
			editProfilePage.Invoke(new EventHandler(editProfilePage.OnChangeRespone), new object[] { issuccess, null });
		}
		public void OnVServiceList(List<VService> vService)
		{
			VelsanixBuddyPage bdPage = VelsanixBuddyPage.GetInstance();
			bdPage.Invoke(new EventHandler(bdPage.OnVServiceList), new object[] { vService, null });
		}

		/// <summary>
		/// Welcome state and text become one VService and are shown through BotWellcomeComing,
		/// which first makes sure the VService page is a tab.
		/// </summary>
		public void OnVServiceMessage(string state, string msgContent)
		{
			VService botMessage = new VService(state, msgContent);
            Invoke(new EventHandler(BotWellcomeComing), new object[] { botMessage, null });
			
		}
		public void OnVServiceMessages(string state, List<string> listService)
		{
			VService service = new VService(state, listService);
			Invoke(new EventHandler(BotMessagesComing), new object[] { service, null });
		}


		/*Yahoo IM*/
		public void OnYahooLoginSuccess()
		{
			YahooLoginPage loginPage = YahooLoginPage.Instance;
			loginPage.Invoke(new EventHandler(loginPage.OnLoginSuccess), new object[] { this, null });
		}
		public void OnYahooLoginFail()
		{
			YahooLoginPage loginPage = YahooLoginPage.Instance;
			loginPage.Invoke(new EventHandler(loginPage.OnLoginFail), new object[] { this, null });
		}
		/// <summary>
		/// The Yahoo checksum is stored under the Yahoo network slot and the Yahoo host user, apart
		/// from the Velsanix one.
		/// </summary>
		public void OnYahooChecksum(int checksum)
		{
			VelsanixUtil.SetBuddyListCheckSum(IMNetwork.Yahoo, VelsanixUtil.YahooHostUser, checksum);
		}
		public void OnYahooOnlineBuddyListComing(List<OnlineBuddy> onlineBuddyList)
		{
			YahooBuddyPage ybPage = YahooBuddyPage.Instance;
			ybPage.Invoke(new EventHandler(ybPage.OnOnlineListComing), new object[] { onlineBuddyList, null });
		}
		public void OnYahooFullBuddylist(BuddyList buddyList)
		{
			YahooBuddyPage ybPage = YahooBuddyPage.Instance;
			ybPage.Invoke(new EventHandler(ybPage.OnFullListComing), new object[] { buddyList, null });
		}
		public void OnYahooMessageComing(string fromNick, string message)
		{
			this.Invoke(new EventHandler(YahooMessComing), new object[] { new BuddyMessage(fromNick, message), null });
		}
		public void OnOfflineYahooMessageComing(string fromNick, string mess, string time)
		{
			this.Invoke(new EventHandler(YahooMessComing), new object[] { new BuddyMessage(fromNick, mess, time), null });

		}
		public void OnYahooBuzz(string fromUser, string toUser)
		{
			this.Invoke(new EventHandler(YahooBuzz), new object[] { fromUser, null });
		}
		public void OnSomeOneFromYahooWantToAddMe(string addYahooId)
		{
			YahooBuddyPage ybPage = YahooBuddyPage.Instance;
			ybPage.Invoke(new EventHandler(ybPage.OnSomeOneAddMe), new object[] { addYahooId, null });
		}
		public void OnYahooDisconnected()
		{
			// Routes to YahooDisconnected on this control's thread.
			this.Invoke(new EventHandler(YahooDisconnected), new object[] { this, null });
		}

		public void OnGameCaroCreateSuccess(string gameID)
		{
			//create new carochatpage		
			this.Invoke(new EventHandler(OnCaroCreateSuccess), new object[] { gameID, null });
		}
		/// <summary>
		/// The invite is packed into a BuddyMessage with the inviter as Nick and the game ID as
		/// Message.
		/// </summary>
		public void OnGameInviteMe(string gameID, string inviter)
		{
			this.Invoke(new EventHandler(OnCaroGameInviteMe), new object[] { new BuddyMessage(inviter, gameID.ToString()), null });
		}
		/// <summary>
		/// The ID and page checks run on the caller's thread before anything is invoked; unknown
		/// games are ignored.
		/// </summary>
		public void OnGameJoinAnswer(string gameID, bool result, string who)
		{

			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;
			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
			if (carochatPage == null)
			{
				return;

			}
			BuddyMessage mess = new BuddyMessage(who, gameID.ToString());
			// OfflineMess carries the join result here, which OnCaroJoinAnswer reads back;
			// exceptions from the Invoke are swallowed.
			mess.OfflineMess = result;
			try
			{
				this.Invoke(new EventHandler(OnCaroJoinAnswer), new object[] { mess, null });
			}
			catch
			{
			}
		}
		public void OnGameCaroTurn(string gameID, string username, int timer)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;

			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
			// The timer value travels as the message text in decimal, so 30 becomes "30".
			BuddyMessage mess = new BuddyMessage(username, timer.ToString());

			carochatPage.Invoke(new EventHandler(carochatPage.OnCaroPlayerTurn), new object[] { mess, null });

		}
		public void OnGameCaroPlayerInCurrentGame(string gameID, string[] Players)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;
			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
			if (carochatPage == null)
			{
				return;
			}

			// The players array is passed as the sender to the page's handler.
			this.Invoke(new EventHandler(carochatPage.OnPlayersInCaroGame), new object[] { Players, null });

		}
		public void OnGameCaroMove(string gameID, string whoMove, int x, int y, int moveType)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;
			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
			if (carochatPage == null)
			{
				return;
			}
			BuddyMessage mess = new BuddyMessage(whoMove, x.ToString(), y.ToString());
			// OfflineMess carries the move type here: true only when moveType is 1. Message and the
			// third field hold x and y as strings.
			mess.OfflineMess = (moveType == 1);
			this.Invoke(new EventHandler(carochatPage.OnCaroMove), new object[] { mess, null });

		}
		/// <summary>
		/// Asked on the UI thread. Only on Yes is the draw accepted, the page closed and the ID
		/// removed; on No the game goes on.
		/// </summary>
		public void OnGameCaroRequestDraw(string gameID, string WhoWant)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;

			}

			this.Invoke((MethodInvoker)delegate
			{
				//confirm draw
				string sMess = string.Format(VelsanixUtil.GetResString("Tabmanager_sRequestDraw"), WhoWant);
				DialogResult result = MessageBox.Show(sMess, "You are Requested Draw,", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

				if (result == DialogResult.Yes)
				{//send to user draw accept draw if one agree
					// The acceptance is sent first; then the draw is announced, the page closed
					// and the ID dropped from the list.
					VelsanixOutService.GameCaroAcceptDraw(gameID);
					//when draw come
					MessageBox.Show(VelsanixUtil.GetResString("Tabmanager_sDraw"));
					VelsanixCaroPage.GetPage(gameID).ClosePage();
					VelsanixCaroPage.GetListCaroID().Remove(gameID);
				}
			});
		}
		public void OnGameCaroFinish(string gameID, string whoWin)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;

			}
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;

			}
			// Exceptions from looking up the page or invoking its finish handler are swallowed;
			// the handler gets the game ID as sender.
			try
			{
				VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
				this.Invoke(new EventHandler(carochatPage.OnGameFinish), new object[] { gameID, null });
			}
			catch
			{
			}
		}
		public void OnGameCaroPlayingList(string[] gameID, string[] player1, string[] player2, int[] view)
		{
			// The four arrays are wrapped in one CaroInfo and handed to the caro room page's
			// CreateCaroList on this control's thread.
			CaroInfo caroInfo = new CaroInfo(gameID, player1, player2, view);
			VelsanixCaroRoomPage caroRoomPage = VelsanixCaroRoomPage.GetInstance();
			this.Invoke(new EventHandler(caroRoomPage.CreateCaroList), new object[] { caroInfo, null });
		}//receive infor about view game playing
		/// <summary>
		/// Continues in onCaroJoinSuccess on this control's thread.
		/// </summary>
		public void OnGameCaroJoinViewSuccess(string gameID)
		{
			this.Invoke(new EventHandler(onCaroJoinSuccess), new object[] { gameID, null });
		}
		/// <summary>
		/// Shows the localized view-denied text on the caller's thread.
		/// </summary>
		public void OnGameCaroJoinViewFail()
		{
			MessageBox.Show(VelsanixUtil.GetResString("Tabmanager_sViewDenied"));
		}
		public void OnGameCaroBoardState(string GameID, byte[] board)
		{
			if (!VelsanixCaroPage.isCreatedID(GameID))
			{
				return;

			}
			VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(GameID);
			if (carochatPage == null)
			{
				return;
			}
			// The raw board bytes are passed unchanged to the page's handler.
			this.Invoke(new EventHandler(carochatPage.OnGameCaroBoardCome), new object[] { board, null });

		}
		public void OnGameCaroChat(string username, string gameID, string content)
		{
			if (!VelsanixCaroPage.isCreatedID(gameID))
			{
				return;

			}
			try
			{
				VelsanixCaroPage carochatPage = VelsanixCaroPage.GetPage(gameID);
				if (carochatPage == null)
				{
					return;
				}
				// Chat text is wrapped with the sender as Nick; exceptions from the lookup or
				// Invoke are swallowed.
				BuddyMessage mess = new BuddyMessage(username, content);
				this.Invoke(new EventHandler(carochatPage.OnCaroGameChat), new object[] { mess, null });
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Implement IVelsanixInService
		public void OnCodeComming(VelsaNix.Networking.Message msg)
		{
			// Hands the incoming message, with this control as its context, to
			// CodeExecute.RunCodeBlockExecute.
			CodeExecute.RunCodeBlockExecute(msg, this);
		}
		/// <summary>
		/// Shows an OK dialog with the given text and no caption.
		/// </summary>
		public void StartOKDialog(string sMess)
		{
			MessageBox.Show(sMess, null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
		}
		public void DoAddFriend(string sFriendName)
		{
			frmVelsanixAddFriend frmAdd = frmVelsanixAddFriend.GetInstance();
			// The add-friend dialog is set as a new request, not a response, given the name, and
			// shown modally.
			frmAdd.IsResponse = false;
			frmAdd.SetContactName(sFriendName);
			frmAdd.ShowDialog();
		}
		/// <summary>
		/// Removes only the first tab whose Text equals sTitle exactly; with tabs "A", "B", "A",
		/// passing "A" removes index 0 and leaves the second "A". No match leaves the tabs
		/// unchanged.
		/// </summary>
		public void RemovePageFromTitle(string sTitle)
		{
			int iIndex = -1;
			for (int i = 0; i < this.TabPages.Count; i++)
			{
				if (this.TabPages[i].Text == sTitle)
				{
					iIndex = i;
					break;
				}
			}

			if (iIndex > -1)
			{
				this.TabPages.RemoveAt(iIndex);
			}
		}

		public System.Windows.Forms.TabPage GetPageFromWebID(int iID)
		{
			return null;
		}
		#endregion
	}
}
