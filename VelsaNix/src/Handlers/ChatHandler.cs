/*
 * Receives messages and connection events from the Velsanix network instance, decodes the
 * payloads, and forwards the results to one IVelsanixInService listener. The single shared
 * instance subscribes its three handlers when it is built, and SetMessageHandlers or
 * RemoveMessageHandlers can attach or detach them later. Each handler uses the IsSolved flag on
 * the event arguments to claim an event, so other subscribers to the same network can skip it.
 * ProcessMessage selects a decoder by the message Type code and reads the fields of message.Data
 * one after another, so the read order in each case must match the order in which the server
 * writes them. Two cases update shared state instead of calling the listener: the static session
 * ID and the bad-word list in StringValidation.
 */
using System;
using System.Collections.Generic;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Data;
using VelsaNix.Utilities;

namespace VelsaNix.Handlers
{
    /// <summary>
    /// Singleton that turns Velsanix network messages with CommandType SMSSMS_COMMAND into Listener
    /// callbacks. Every other command type is left for other subscribers.
    /// </summary>
    public class ChatHandler
    {
        /// <summary>
        /// Static, so the value is shared by the whole process. It stays at its default null until
        /// a LOG_SESSION_ID_BEAN message arrives and is only exposed through SessionID.
        /// </summary>
        static string m_sSessionID;
        IVelsanixInService m_listener;

        /// <summary>
        /// Every notification below goes through this property, so a listener must be assigned
        /// before the network starts raising events to this handler.
        /// </summary>
        public IVelsanixInService Listener
        {
            get { return m_listener; }
            set { m_listener = value; }
        }

        /// <summary>
        /// Because the constructor subscribes the handlers, the first GetInstance call is what
        /// connects this class to the network events.
        /// </summary>
        protected ChatHandler()
        {
            SetMessageHandlers();
        }

		/// <summary>
		/// Creates the instance on the first call and returns that same object on every later call,
		/// so the event subscriptions are made only once through this path.
		/// </summary>
		public static ChatHandler GetInstance()
		{
			if (m_Instance == null)
			{
				m_Instance = new ChatHandler();
            }
			return m_Instance;
		}
        /// <summary>
        /// Read-only view of the static field that the LOG_SESSION_ID_BEAN case fills. It has no
        /// setter, so only an incoming message can change it.
        /// </summary>
        public static string SessionID
        {
            get { return ChatHandler.m_sSessionID; }
        }
        /// <summary>
        /// Detaches the same three handlers that SetMessageHandlers attaches. C# matches delegates
        /// by target and method, so a freshly built delegate still removes the one added earlier,
        /// and removing a handler that is not attached does nothing.
        /// </summary>
        public void RemoveMessageHandlers()
        {
            CNetwork network = CNetwork.GetInstance(NetworkInstance.Velsanix);
            network.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
            network.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            network.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);

        }
        public void SetMessageHandlers()
        {
            CNetwork network = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // Removing first means that repeated calls, including the one made by the constructor,
            // leave exactly one subscription per event instead of stacking duplicates that would
            // process each message twice.
            network.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
            network.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            network.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
            network.OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);
            network.OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            network.OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
			
        }

        /// <summary>
        /// Notifies the listener only when no earlier subscriber has claimed the event. It then
        /// marks the event solved in every case, so later subscribers that check the flag skip it.
        /// </summary>
        protected void OnConnectionFail(object sender, NetworkConnectionArgs e)
        {
            if (e.IsSolved == false)
                Listener.OnConnectionFail();
			e.IsSolved = true;
        }

		/// <summary>
		/// Uses the same claim-once rule as OnConnectionFail, applied to disconnect errors.
		/// </summary>
		protected void OnDisconnectError(object sender, NetworkConnectionArgs e)
        {
            if (e.IsSolved == false)
                Listener.OnDisconnectError();
			e.IsSolved = true;
        }

		/// <summary>
		/// Decodes one incoming message. Most cases read fields in sequence from message.Data and
		/// make one listener call. The loops read a count first and then that many records, so a
		/// count of zero or less reads nothing more and delivers an empty result.
		/// </summary>
		protected void ProcessMessage(object sender, NetworkMessageArgs e)
		{

            // Ignores messages that another subscriber has already claimed and messages for any
            // command other than SMSSMS, leaving those for other handlers.
            if (e.IsSolved || e.Message.CommandType != CommandConstant.SMSSMS_COMMAND)
                return;
            // Claims the message before decoding it. Only the default branch gives the claim back.
            e.IsSolved = true;
            Message message = e.Message;
			switch(message.Type)
			{
			case (int) ChatMsgTypes.LOGIN_FAIL:
				{
                    Listener.OnLoginFail();
                    break;
                }
            case (int) ChatMsgTypes.CHAT_MESSAGE:
                {
                    string sFromPhoneNumber = SerializerHelper.ReadString(message.Data);
                    // The nickname is not passed to the listener, but it still has to be read so
                    // that the next read lands on the content field that follows it.
                    string sNickname = SerializerHelper.ReadString(message.Data);
                    string sContent = SerializerHelper.ReadString(message.Data);
                    Listener.OnMessageComing(sFromPhoneNumber, sContent);
                    break;
                }

            case (int)ChatMsgTypes.BUDDY_STATUS:
                {
                    string sPhoneNumber = SerializerHelper.ReadString(message.Data);
                    int iStatus = SerializerHelper.ReadInt(message.Data);
                    // The status arrives as a bare int. The connection type is fixed here to tag
                    // the update as coming from Velsanix.
                    Listener.OnUpdateBuddyStatus(sPhoneNumber,iStatus, (int)ConnectionType.CONNECTION_TYPE_VELSANIX);
                    break;
                }
            case (int)ChatMsgTypes.BUDDY_STATUS_STRING:
                {
                    string sPhoneNumber = SerializerHelper.ReadString(message.Data);
                    string sStatus = SerializerHelper.ReadString(message.Data);
                    Listener.OnUpdateBuddyStatusString(sPhoneNumber, sStatus, (int)ConnectionType.CONNECTION_TYPE_VELSANIX);
                    break;
                }
            case (int)ChatMsgTypes.FRIEND_LIST_RESULT:
                {
                    BuddyList buddyList = new BuddyList();
                    // Reads the group count and counts down to zero. Each group carries its own
                    // member count, and each member has six fields. For example, two groups
                    // holding 3 and 0 members use 2 + 2 + 3×6 reads after the first count.
                    for (int i = SerializerHelper.ReadInt(message.Data); i > 0; i--)
                    {
                        string groupName = SerializerHelper.ReadString(message.Data);
                        Group gr = new Group(groupName);

                        for (int j = SerializerHelper.ReadInt(message.Data); j > 0; j--)
                        {
                            string master = SerializerHelper.ReadString(message.Data);
                            int status = SerializerHelper.ReadInt(message.Data);
                            string serverID = SerializerHelper.ReadString(message.Data);
                            string slaver = SerializerHelper.ReadString(message.Data);
                            string fullname = SerializerHelper.ReadString(message.Data);
                            string email = SerializerHelper.ReadString(message.Data);
                            // Members with an empty master field are read in full, which keeps the
                            // stream aligned, but are left out of the group. Groups themselves are
                            // always added, even when they end up empty.
                            if (master != string.Empty)
                                gr.AddBuddy(new Buddy(master, fullname, slaver, email,
                                                        (BuddyStatus)status, serverID));
                        }
                        buddyList.AddGroup(gr);
                    }
                   Listener.OnFullVelsanixListComing(buddyList);
                   break;
                }
            case (int)ChatMsgTypes.TESTSERVER_MODEL_OFFLINEMESSAGE_TESTSERVER:
                {
                    // Offline messages produce one listener call per message rather than a single
                    // batch, so a count of 3 triggers OnOfflineMessageComing three times in
                    // arrival order.
                    int iNumMessages = SerializerHelper.ReadInt(message.Data);
                    for (int i = 0; i < iNumMessages; i++)
                    {
                        string sPhoneNumber = SerializerHelper.ReadString(message.Data);
                        string sMessage = SerializerHelper.ReadString(message.Data);
                        string sTime = SerializerHelper.ReadString(message.Data);
                        Listener.OnOfflineMessageComing(sPhoneNumber, sMessage, sTime);
                    }
                    break;

                }
            case (int)ChatMsgTypes.REGISTER_OK:
				{
                    Listener.OnRegisterSuccess();
					break;
				}
			case (int) ChatMsgTypes.REGISTER_FAIL:
				{
                    Listener.OnRegisterFail();
                    break;
				}
            case (int)ChatMsgTypes.NTSERVEREXTEND_BEAN_SEARCH_SEARCHTOTALPAGEBEAN_NTSERVEREXTEND:
                {
                    // Number of result pages; the page then asks for the first one itself.
                    int iTotalPages = SerializerHelper.ReadInt(message.Data);
                    Listener.OnGetSearchResultCount(iTotalPages);
                    break;
                }
            case (int)ChatMsgTypes.NTSERVEREXTEND_BEAN_SEARCH_SEARCHRESULTBEAN_NTSERVEREXTEND:
                {
                    // so ket qua se tra ve client
                    long lPage = SerializerHelper.ReadLong(message.Data);
                    int iNumberResults = SerializerHelper.ReadInt(message.Data);
                    List<Buddy> lstResult = new List<Buddy>();
                    for (int i = 0; i < iNumberResults; i++)
                    {
                        string sPhoneNumber = SerializerHelper.ReadString(message.Data);
                        int iStatus = SerializerHelper.ReadInt(message.Data);
                        string sStatus = SerializerHelper.ReadString(message.Data);
                        string sServer = SerializerHelper.ReadString(message.Data);
                        string sNickname = SerializerHelper.ReadString(message.Data);
                        string sEmail = SerializerHelper.ReadString(message.Data);
                        // Here the status string goes into the last Buddy argument and the server
                        // into the third. The friend-list case fills those positions with the
                        // server ID and the slaver field, so the two constructions do not line up
                        // position for position.
                        lstResult.Add(new Buddy(sPhoneNumber,sNickname, sServer, sEmail, (BuddyStatus)iStatus, sStatus));
                    }
                    Buddy[] result = lstResult.ToArray();
                    // The page number arrives as a long and is narrowed to int for the listener.
                    Listener.OnGetSearchResult((int)lPage, result);

                    break;
                }
            // Type codes from here on have no ChatMsgTypes entry; ClientConstant names them. The
            // same numbers must match what the server sends.
            case ClientConstant.YAHOO_BUZZ_BEAN:
                {
                    string sSender = SerializerHelper.ReadString(message.Data);
                    string sRecipient = SerializerHelper.ReadString(message.Data);
                    Listener.OnFenrozoBuzz(sSender, sRecipient);

                    break;
                }
            case ClientConstant.VERSION_VERSION_BEAN:
                {
                    string sVersion = SerializerHelper.ReadString(message.Data);
                    string sUrl = SerializerHelper.ReadString(message.Data);
                    Listener.OnUpdateClient(sVersion, sUrl);
                    break;
                }
            case ClientConstant.BROADCAST_BROADCAST_BEAN:
                {
                    string content = SerializerHelper.ReadString(message.Data);
                    int type = SerializerHelper.ReadInt(message.Data);
                    // Type 0 becomes an ad with fixed arguments and no data, and type 1 becomes a
                    // system message. Any other type is read but produces no notification.
                    if (type == 0)
                    {
                        Listener.OnAdsComing(0, content, null, 20, 20);

                    }
                    else if (type == 1)
                    {
                        Listener.OnSystemMessageComing(content);
                    }
                    break;
                }
            case ClientConstant.LOG_SESSION_ID_BEAN:
                {
                    // Stores the session ID for SessionID without notifying the listener.
                    m_sSessionID = SerializerHelper.ReadString(message.Data);
                    break;
                }
            case ClientConstant.REGISTERSMS_REGISTER_BEAN:
                {
                    string sPhoneNumber = SerializerHelper.ReadString(message.Data);
                    string sSmsMessage = SerializerHelper.ReadString(message.Data);
                    Listener.OnActiveInformation(sPhoneNumber, sSmsMessage);
                    break;
                }
                
            case ClientConstant.CHAT_INFOR_BEAN:
                {
                    string sUsername = SerializerHelper.ReadString(message.Data);
                    int iType = SerializerHelper.ReadInt(message.Data);
                    Listener.OnInfoComing(sUsername, iType);
                    break;
                }
            // Case labels may appear in any order in a C# switch, so this enum-based case sits
            // among the ClientConstant cases without changing how messages are matched.
            case (int)ChatMsgTypes.LOGIN_OK:
                {
                    Listener.OnLoginSuccess();
                    break;
                }
            case ClientConstant.CHAT_FRIEND_LIST_STATUS_BEAN:
                {
                    int iNumOnlineBuddyGroup = SerializerHelper.ReadInt(message.Data);
                    List<OnlineBuddy> lstOnlineBuddy = new List<OnlineBuddy>();
                    for (int i = 0; i < iNumOnlineBuddyGroup; i++)
                    {
                        // Each entry is an action code followed by a phone number. All entries are
                        // collected and delivered in one call, in the order received.
                        int iAction = SerializerHelper.ReadInt(message.Data);// Action:in/out
                        string sPhoneNumber = SerializerHelper.ReadString(message.Data);// Phone:So dien thoại
                        OnlineBuddy item = new OnlineBuddy(iAction, sPhoneNumber);
                        lstOnlineBuddy.Add(item);
                    }
                    Listener.OnOnlineBuddyListComing(lstOnlineBuddy);

                    break;
                }
            case ClientConstant.CHAT_CHECK_SUM_BEAN:
                {
                    int iDanhBaChecksum = SerializerHelper.ReadInt(message.Data);
                    Listener.OnBuddyListChecksumComing(iDanhBaChecksum);
                    break;
                }
            case ClientConstant.CHAT_SERVER_IP:
                {
                    string sIP = SerializerHelper.ReadString(message.Data);
                    int iPort = SerializerHelper.ReadInt(message.Data);
                    Listener.OnServerIPComing(sIP, iPort);
                    break;
                }
            case ClientConstant.ADVERTISE_ADVERTISE_LIST_BEAN_V2:
                {
                    int iNumAds = SerializerHelper.ReadInt(message.Data);
                    for (int i = 0; i < iNumAds; i++)
                    {
                        int iAdsType = SerializerHelper.ReadInt(message.Data);
                        string sContent = SerializerHelper.ReadString(message.Data);
                        byte[] arrData = SerializerHelper.ReadBytes(message.Data);
                        // Both date-time fields are read and discarded only to move past them in
                        // the stream.
                        SerializerHelper.ReadDateTime(message.Data);
                        SerializerHelper.ReadDateTime(message.Data);
                        long lFirstValue = SerializerHelper.ReadLong(message.Data);
                        long lSecondValue = SerializerHelper.ReadLong(message.Data);
                        // The two longs are passed in swapped order: the value read second becomes
                        // the fourth argument and the value read first becomes the fifth.
                        Listener.OnAdsComing(iAdsType, sContent, arrData, lSecondValue, lFirstValue);
                    }
                    break;
                }
            case ClientConstant.CHAT_RESPONSE_BLACK_LIST_BEAN:
                {
                    int iNumItems = SerializerHelper.ReadInt(message.Data);
                    List<string> lstBlacklist = new List<string>();
                    for (int i = 0; i < iNumItems; i++)
                    {
                        string sItem = SerializerHelper.ReadString(message.Data);
                        lstBlacklist.Add(sItem);
                    }
                    Listener.OnBlacklist(lstBlacklist);
                    break;
                }
            case ClientConstant.CHAT_CHANGE_INFO_SUCCESS_BEAN:
                {
                    bool bResult = SerializerHelper.ReadBoolean(message.Data);
                    Listener.OnChangeInfo(bResult);
                    break;
                }
            case ClientConstant.BOT_RESPONSE_ALL_SERVICE_BEAN:
                {
                    int iNumServices = SerializerHelper.ReadInt(message.Data);
                    List<VService> lstServices = new List<VService>();
                    for (int i = 0; i < iNumServices; i++)
                    {
                        int iServiceId = SerializerHelper.ReadInt(message.Data);
                        string sServiceName = SerializerHelper.ReadString(message.Data);
                        VService service = new VService(iServiceId, sServiceName);
                        lstServices.Add(service);
                    }
                    Listener.OnVServiceList(lstServices);
                    break;
                }
            case ClientConstant.BOT_WELL_COME_BOT_BEAN:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    // The strings are handed over in reverse of the order they were read.
                    Listener.OnVServiceMessage(sSecond, sFirst);
                    break;
                }
            case ClientConstant.BOT_RESPONSE_INFOR_BEAN:
                {
                    string sService = SerializerHelper.ReadString(message.Data);
                    List<string> lstMessages = new List<string>();
                    int iNumMessages = SerializerHelper.ReadInt(message.Data);
                    for (int i = 0; i < iNumMessages; i++)
                    {
                        string sMessage = SerializerHelper.ReadString(message.Data);
                        lstMessages.Add(sMessage);
                    }
                    Listener.OnVServiceMessages(sService, lstMessages);
                    break;
                }
            case ClientConstant.GAME_CREATE_SUCCESS:
                {
                    string sGame = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameCaroCreateSuccess(sGame);
                    break;
                }
            case ClientConstant.GAME_INVITE_PLAY:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameInviteMe(sFirst, sSecond);
                    break;
                }
            case ClientConstant.GAME_JOIN_ANSWER:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    bool bAccepted = SerializerHelper.ReadBoolean(message.Data);
                    // The boolean is read third but passed as the second argument, between the two
                    // strings.
                    Listener.OnGameJoinAnswer(sFirst, bAccepted, sSecond);
                    break;
                }
            case ClientConstant.GAME_CARO_TURN:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    int iValue = SerializerHelper.ReadInt(message.Data);
                    Listener.OnGameCaroTurn(sFirst, sSecond, iValue);
                    break;
                }
            case ClientConstant.GAME_CARO_PLAYERS_IN_CURRENT_GAME:
                {
                    string sGame = SerializerHelper.ReadString(message.Data);
                    int iNumPlayers = SerializerHelper.ReadInt(message.Data);
                    List<string> lstPlayers = new List<string>();
                    for (int i = 0; i < iNumPlayers; i++)
                    {
                        lstPlayers.Add(SerializerHelper.ReadString(message.Data));
                    }
                    string[] arrPlayers = lstPlayers.ToArray();
                    Listener.OnGameCaroPlayerInCurrentGame(sGame, arrPlayers);
                    break;
                }
            case ClientConstant.GAME_CARO_SOMEONE_MOVE:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    int iFirst = SerializerHelper.ReadInt(message.Data);
                    int iSecond = SerializerHelper.ReadInt(message.Data);
                    int iThird = SerializerHelper.ReadInt(message.Data);
                    Listener.OnGameCaroMove(sFirst, sSecond, iFirst, iSecond, iThird);
                    break;
                }
            case ClientConstant.GAME_CARO_SOMEONE_REQUEST_DRAW:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameCaroRequestDraw(sFirst, sSecond);
                    break;
                }
            case ClientConstant.GAME_CARO_SOMEONE_WIN:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameCaroFinish(sFirst, sSecond);
                    break;
                }
            case ClientConstant.GAME_CARO_PLAYING_LIST:
                {
                    // The game list is laid out column by column rather than game by game: all
                    // first strings, then all second strings, then all third strings, then all
                    // ints. With iNumGames = 2 that means six string reads followed by two int
                    // reads. The four resulting arrays are parallel, so index i across them
                    // describes one game.
                    int iNumGames = SerializerHelper.ReadInt(message.Data);
                    List<string> lstValues1 = new List<string>();
                    List<string> lstValues2 = new List<string>();
                    List<string> lstValues3 = new List<string>();
                    List<int> lstNumbers = new List<int>();
                    for (int i = 0; i < iNumGames; i++)
                    {
                        lstValues1.Add(SerializerHelper.ReadString(message.Data));
                    }
                    for (int i = 0; i < iNumGames; i++)
                    {
                        lstValues2.Add(SerializerHelper.ReadString(message.Data));
                    }
                    for (int i = 0; i < iNumGames; i++)
                    {
                        lstValues3.Add(SerializerHelper.ReadString(message.Data));
                    }
                    for (int i = 0; i < iNumGames; i++)
                    {
                        lstNumbers.Add(SerializerHelper.ReadInt(message.Data));
                    }
                    string[] arrValues1 = lstValues1.ToArray();
                    string[] arrValues2 = lstValues2.ToArray();
                    string[] arrValues3 = lstValues3.ToArray();
                    int[] arrNumbers = lstNumbers.ToArray();
                    Listener.OnGameCaroPlayingList(arrValues1, arrValues2, arrValues3, arrNumbers);
                    break;
                }
            case ClientConstant.GAME_CARO_JOINVIEW_SUCCESS:
                {
                    string sGame = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameCaroJoinViewSuccess(sGame);
                    break;
                }
            case ClientConstant.GAME_CARO_JOINVIEW_FAIL:
                {
                    Listener.OnGameCaroJoinViewFail();
                    break;
                }
            case ClientConstant.GAME_CARO_BOARD_STATE:
                {
                    string sGame = SerializerHelper.ReadString(message.Data);
                    byte[] arrBoard = SerializerHelper.ReadBytes(message.Data);
                    Listener.OnGameCaroBoardState(sGame, arrBoard);
                    break;
                }
            case ClientConstant.GAME_CARO_CHAT:
                {
                    string sFirst = SerializerHelper.ReadString(message.Data);
                    string sSecond = SerializerHelper.ReadString(message.Data);
                    string sThird = SerializerHelper.ReadString(message.Data);
                    Listener.OnGameCaroChat(sFirst, sSecond, sThird);
                    break;
                }
            case ClientConstant.DOWNLOAD_CUSTOMPAGE:
                {
                    // No fields are read here. The whole Message object is passed on, and the
                    // listener decodes message.Data itself.
                    Listener.OnCodeComming(message);
                    break;
                }
            case ClientConstant.BAD_WORD:
                {
                    int nCount = SerializerHelper.ReadInt(message.Data);
                    List<string> badwords = new List<string>();
                    for (int i = 0; i < nCount; i++)
                        badwords.Add(SerializerHelper.ReadString(message.Data));
                    // Replaces the entire static bad-word array rather than adding to it, so a
                    // count of 0 leaves an empty list. No listener call is made.
                    StringValidation.strBadwords = badwords.ToArray();
                    break;
                }

            // Receives the same handling as DOWNLOAD_CUSTOMPAGE: the raw message goes to
            // OnCodeComming.
            case ClientConstant.DOWNLOAD_CUSTOMPAGE1:
                Listener.OnCodeComming(message);
                break;

            case ClientConstant.IMAGE_RESOURCE:
                {
                    int nImageID = SerializerHelper.ReadInt(message.Data);
                    byte[] image = SerializerHelper.ReadBytes(message.Data);
                    Listener.onImageResource(nImageID, image);
                    break;
                }
            default:
                {
                    // Unknown type codes are given back, so another subscriber on the network can
                    // still claim them. Every recognized case, including types it reads and then
                    // ignores, stays claimed.
                    e.IsSolved = false;
                    break;
                }

			}
		}

        /// <summary>
        /// Holds the single instance that GetInstance creates. It is null until the first call.
        /// </summary>
        static ChatHandler m_Instance = null;
        /// <summary>
        /// These codes are used only as case labels in ProcessMessage, cast to int. They share one
        /// switch with the ClientConstant codes, so any ClientConstant value equal to one of these
        /// would be a duplicate case label and fail to compile.
        /// </summary>
        private enum ChatMsgTypes : int
        {
			/// <summary>
			/// The login and registration results use negative codes, while the chat, buddy,
			/// offline and search codes are positive.
			/// </summary>
			LOGIN_FAIL = -1,
			REGISTER_OK = -2,
			REGISTER_FAIL = -3,
            LOGIN_OK = -5,
			CHAT_MESSAGE = 3,
			BUDDY_STATUS = 15,
			BUDDY_STATUS_STRING = 8,
			FRIEND_LIST_RESULT = 6,
            TESTSERVER_MODEL_OFFLINEMESSAGE_TESTSERVER = 9,
            NTSERVEREXTEND_BEAN_SEARCH_SEARCHTOTALPAGEBEAN_NTSERVEREXTEND = 25,
            NTSERVEREXTEND_BEAN_SEARCH_SEARCHRESULTBEAN_NTSERVEREXTEND = 26,



        }

    }
}
