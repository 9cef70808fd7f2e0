/*
 * Hooks one shared ChatHandler onto the CNetwork instance for NetworkInstance.Velsanix and turns
 * its events into calls on the Listener service. ProcessMessage claims a message only when its
 * CommandType is SMSSMS_COMMAND and IsSolved is still false. It marks the message solved, then
 * switches on msg.Type. For each known type it reads that type's fields in order from msg.Data
 * with SerializerHelper and calls the matching listener method. Unknown types clear IsSolved again
 * so another subscriber can take them. Two types store state instead of calling out: the session
 * ID goes into a static field and the bad-word list into StringValidation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Utilities;

namespace VelsaNix.Handlers
{
    /// <summary>
    /// Singleton that subscribes to the Velsanix network instance and turns each server message into
    /// a call on Listener. Message type codes come from the enum below or from ClientConstant.
    /// </summary>
    public class ChatHandler
    {
        /// <summary>
        /// Codes compared against msg.Type in ProcessMessage. Each one must differ from every other
        /// case label in that switch, including the ClientConstant ones, or the switch will not
        /// compile.
        /// </summary>
        private enum ChatMsgTypes
        {
            // Message receive type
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
            CHANGE_AVATAR = 1023
        }
        /// <summary>
        /// To chat handler to help server handle messages
        /// </summary>
        private static ChatHandler m_Instance = null;
        /// <summary>
        /// Receives every decoded message. ProcessMessage and both connection handlers call it
        /// directly, so it has to be assigned before CNetwork raises any event.
        /// </summary>
        public VelsaNix.Services.IVelsanixInService Listener
        {
            set { m_listener = value; }
            get { return m_listener; }
        }
        private VelsaNix.Services.IVelsanixInService m_listener;
        /// <summary>Singleton pattern: constructor </summary>
        protected ChatHandler()
        {
            // Subscribing in the constructor means the first GetInstance call also wires the
            // network events.
            SetMessageHandlers();
        }
        /// <summary>Singleton pattern: Provide global access</summary>
        /// <returns>This class instance</returns>
        public static ChatHandler GetInstance()
        {
            // Lazily creates the instance on the first call; later calls return that same object,
            // so the constructor's subscription runs once per instance.
            if (m_Instance == null)
                m_Instance = new ChatHandler();
            return m_Instance;
        }
        /// <summary>
        /// Written only by the LOG_SESSION_ID_BEAN case in ProcessMessage. It stays null until that
        /// message arrives, and each later one overwrites it.
        /// </summary>
        static private string m_sSessionID;
        public static string SessionID
        {
            get { return m_sSessionID; }
        }
        /// <summary>Remove handler messages from network events</summary>
        public void RemoveMessageHandlers()
        {
            // Removing with new delegate objects works because delegate equality compares target
            // and method, so these match the ones SetMessageHandlers added.
            CNetwork net = CNetwork.GetInstance(NetworkInstance.Velsanix);
            net.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);

            net.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
        }
        /// <summary>Add handler messages to network events</summary>
        public void SetMessageHandlers()
        {
            CNetwork net = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // Removing before adding means calling SetMessageHandlers again does not subscribe
            // ProcessMessage twice. For ordinary delegate events, removing a handler that is not
            // subscribed does nothing.
            net.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);

            net.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);

            net.OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);

            net.OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
        }
        /// <summary>Notify connection lost to reconnect</summary>
        protected void OnConnectionFail(Object sender, NetworkConnectionArgs e)
        {
            // IsSolved lives on the shared event args, so several subscribers can share one event:
            // the first to handle it marks it and the rest return here.
            if (e.IsSolved)
                return;
            
            // The listener is called before IsSolved is set, so if it throws, the event stays
            // unsolved for later subscribers.
            Listener.OnConnectionFail();
            e.IsSolved = true;
            
            Debug.WriteLine("ConnectionFail in ChatHandler.");
        }

        /// <summary>Notify network encountered dropped connection</summary>
        protected void OnDisconnectError(Object sender, NetworkConnectionArgs e)
        {
            // Same first-handler-wins check as OnConnectionFail.
            if (e.IsSolved)
                return;

            Listener.OnDisconnectError();
            e.IsSolved = true;

            Debug.WriteLine("Disconnect Error in ChatHandler.");
        }
        /// <summary>Process captureg chat messages</summary>
        protected void ProcessMessage(Object sender, NetworkMessageArgs e)
        {
            // Skips messages another subscriber already handled.
            if (e.IsSolved)
                return;

            // Only SMSSMS_COMMAND messages belong to this handler. Others are returned untouched,
            // still unsolved.
            if (e.Message.CommandType != CommandConstant.SMSSMS_COMMAND)
                return;

            // The message is claimed before the switch; the default case resets the flag for types
            // this switch does not know.
            e.IsSolved = true;
            Message msg = e.Message;

            // Debug.WriteLine is conditional on DEBUG, so this output and the other Debug lines
            // vanish in release builds.
            Debug.WriteLine(msg.Type);

            // Each case reads msg.Data field by field in wire order. The number, order and types of
            // reads must match the server's layout, or every later field is misread.
            switch (msg.Type)
            {
                // These four replies carry no payload, so nothing is read from msg.Data.
                case (int)ChatMsgTypes.LOGIN_OK:
                    Listener.OnLoginSuccess();
                    break;

                case (int)ChatMsgTypes.LOGIN_FAIL:
                    Listener.OnLoginFail();
                    break;

                case (int)ChatMsgTypes.REGISTER_OK:
                    Listener.OnRegisterSuccess();
                    break;

                case (int)ChatMsgTypes.REGISTER_FAIL:
                    Listener.OnRegisterFail();
                    break;

                case (int)ChatMsgTypes.CHAT_MESSAGE:
                    {
                        // Three strings arrive: the sender, a second string that is read and
                        // discarded only to advance past it, then the text.
                        string messageFrom = SerializerHelper.ReadString(msg.Data);
                        SerializerHelper.ReadString(msg.Data);
                        string message = SerializerHelper.ReadString(msg.Data);        // Parse chat data  
                        Listener.OnMessageComing(messageFrom, message);
                    }
                    break;

                case (int)ChatMsgTypes.BUDDY_STATUS:
                    {
                        string buddyName = SerializerHelper.ReadString(msg.Data);
                        // Both buddy-status cases pass STATUS_PHASE.CONTINUED as the phase
                        // argument.
                        int nStatus = SerializerHelper.ReadInt(msg.Data);             // Parse status data  

                        Listener.OnUpdateBuddyStatus(buddyName, nStatus, (int) STATUS_PHASE.CONTINUED);
                    }
                    break;

                case (int)ChatMsgTypes.BUDDY_STATUS_STRING:
                    {
                        string buddyName = SerializerHelper.ReadString(msg.Data);
                        string sMsg = SerializerHelper.ReadString(msg.Data);        // Parse status data  

                        Listener.OnUpdateBuddyStatusString(buddyName, sMsg, (int)STATUS_PHASE.CONTINUED);
                    }
                    break;

                case (int)ChatMsgTypes.TESTSERVER_MODEL_OFFLINEMESSAGE_TESTSERVER:
                    {
                        // A count prefix is followed by that many sender/text/time triples. The
                        // listener is called once per message as each is read. For example, count
                        // 2 reads six strings and makes two calls; count 0 makes none.
                        int count = SerializerHelper.ReadInt(msg.Data);
                        for (int i = 0; i < count; i++)
                        {
                            string strSender = SerializerHelper.ReadString(msg.Data);
                            string strMsg = SerializerHelper.ReadString(msg.Data);
                            string strTime = SerializerHelper.ReadString(msg.Data);

                            Listener.OnOfflineMessageComing(strSender, strMsg, strTime);
                        }
                    }
                    break;

                case (int)ChatMsgTypes.NTSERVEREXTEND_BEAN_SEARCH_SEARCHRESULTBEAN_NTSERVEREXTEND:
                    {

                        // The wire order of fields (nick, status, status string, phone, name, email)
                        // differs from the Buddy constructor's argument order, so the reads and
                        // the constructor call must be changed together.
                        long lPage = SerializerHelper.ReadLong(msg.Data);
                        // nNum records follow the page value, six fields each. For example, nNum =
                        // 3 reads 18 fields and passes a three-element array.
                        int nNum = SerializerHelper.ReadInt(msg.Data);
                        List<Buddy> newBuddies = new List<Buddy>();

                        for (int i = 0; i < nNum; i++)
                        {
                            string sNick;
                            string sRealName;
                            int nStatus;
                            string sStatusString;
                            string sPhoneNumber;
                            string sEmail;
                            
                            sNick = SerializerHelper.ReadString(msg.Data);
                            nStatus = SerializerHelper.ReadInt(msg.Data);
                            sStatusString = SerializerHelper.ReadString(msg.Data);
                            sPhoneNumber = SerializerHelper.ReadString(msg.Data);
                            sRealName = SerializerHelper.ReadString(msg.Data);
                            sEmail = SerializerHelper.ReadString(msg.Data);

                            // The cast to BuddyStatus does not check the range, so a status code
                            // with no named member still becomes a BuddyStatus value.
                            newBuddies.Add(new Buddy(sNick, sRealName, sPhoneNumber, sEmail, (BuddyStatus)nStatus, sStatusString));
                        }

                        // The page number arrives as a long but is narrowed to int for the
                        // listener.
                        Listener.OnGetSearchResult((int)lPage, newBuddies.ToArray());
                        
                    }
                    break;

                // Two strings, sender then recipient, are passed on in that same order.
                case ClientConstant.YAHOO_BUZZ_BEAN: //Receive eager Message
                    {
                        string sSender, sRecipient;

                        sSender = SerializerHelper.ReadString(msg.Data);
                        sRecipient = SerializerHelper.ReadString(msg.Data);
                       
                        Listener.OnViskyBuzz(sSender, sRecipient);
                        break;
                    }

                case ClientConstant.VERSION_VERSION_BEAN: //Receive pick Message
                    {
                        string sVersion, sUrl;

                        // The version string comes first, then the URL.
                        sVersion = SerializerHelper.ReadString(msg.Data);
                        sUrl = SerializerHelper.ReadString(msg.Data);
                       
                        Listener.OnUpdateClient(sVersion,sUrl);
                        break;
                    }
                case ClientConstant.BROADCAST_BROADCAST_BEAN: // SystemMsgParser.SELECTED
                    {
                        string content;
                        int type;

                        content = SerializerHelper.ReadString(msg.Data);
                        type = SerializerHelper.ReadInt(msg.Data);
                        // Type 0 sends the content to OnAdsComing with no image and 20, 20 in the
                        // two long slots. Type 1 sends it as a system message. Any other type is
                        // read but produces no call.
                        if (type == 0)
                        {
                            Listener.OnAdsComing(0, content, null, 20, 20);
                        }
                        else if ( type == 1)
                        {
                            Listener.OnSystemMessageComing(content);
                        }
                        break;
                    }

                case ClientConstant.LOG_SESSION_ID_BEAN: // SELF SESSION
                    {
                        // Stored in the static field behind SessionID rather than passed to
                        // Listener.
                        m_sSessionID = SerializerHelper.ReadString(msg.Data);
                        
                        break;
                    }

                case ClientConstant.REGISTERSMS_REGISTER_BEAN: //ACTIVE_INFORMATION
                    {
                        string sPhoneNumber, sSmsMessage;

                        sPhoneNumber = SerializerHelper.ReadString(msg.Data);
                        sSmsMessage = SerializerHelper.ReadString(msg.Data);

                        Listener.OnActiveInformation(sPhoneNumber, sSmsMessage);

                        break;
                    }

                case ClientConstant.CHAT_INFOR_BEAN: // INFO COMMING
                    {
                        string sNick;
                        int nInfo;
                        sNick = SerializerHelper.ReadString(msg.Data);
                        nInfo = SerializerHelper.ReadInt(msg.Data);

                        Listener.OnInfoComing(sNick, nInfo);

                        break;
                    }

                case ClientConstant.CHAT_FRIEND_LIST_STATUS_BEAN: // ONLINE BUDDY LIST
                    {
                        // Each entry is an int followed by a name, the same order OnlineBuddy's
                        // constructor takes. An empty list is still delivered when the count is 0.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        List<OnlineBuddy> onlineBuddies = new List<OnlineBuddy>();
                        for (int i = 0; i < nCount; i++)
                        {
                            int nValue = SerializerHelper.ReadInt(msg.Data);
                            string sName = SerializerHelper.ReadString(msg.Data);
                            onlineBuddies.Add(new OnlineBuddy(nValue, sName));
                        }

                        Listener.OnOnlineBuddyListComing(onlineBuddies);

                        break;
                    }

                case ClientConstant.CHAT_CHECK_SUM_BEAN: // BUDDY LIST CHECKSUM
                        {
                            int checksum = SerializerHelper.ReadInt(msg.Data);

                            Listener.OnBuddyListChecksumComing(checksum);
                            break;
                        }

                case ClientConstant.CHAT_SERVER_IP:
                    {
                        // Get server IP & port
                        string sIP = SerializerHelper.ReadString(msg.Data);
                        // The IP arrives as a string and the port as an int. Both go to the
                        // listener only; nothing here reconnects.
                        int nPort = SerializerHelper.ReadInt(msg.Data);

                        Debug.WriteLine("IP: " + sIP + ":" + nPort);

                        Listener.OnServerIPComing(sIP, nPort);
                    }
                    break;

                case ClientConstant.ADVERTISE_ADVERTISE_LIST_BEAN_V2: // ADS
                    {
                        // Each record holds a type, text, image bytes, two DateTimes, then two
                        // longs. The DateTimes are read only to advance past them. The longs are
                        // passed to OnAdsComing in reverse order, B before A. For example, nCount
                        // 2 means two OnAdsComing calls.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        for (int i = 0; i < nCount; i++)
                        {
                            int nAdType = SerializerHelper.ReadInt(msg.Data);
                            string sAdText = SerializerHelper.ReadString(msg.Data);
                            byte[] arrImage = SerializerHelper.ReadBytes(msg.Data);
                            SerializerHelper.ReadDateTime(msg.Data);
                            SerializerHelper.ReadDateTime(msg.Data);
                            long nValueA = SerializerHelper.ReadLong(msg.Data);
                            long nValueB = SerializerHelper.ReadLong(msg.Data);
                            Listener.OnAdsComing(nAdType, sAdText, arrImage, nValueB, nValueA);
                        }
                        break;
                    }

                case ClientConstant.CHAT_RESPONSE_BLACK_LIST_BEAN:
                    {
                        // A count of 0 yields an empty list, which is still passed to the
                        // listener.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        List<string> blacklist = new List<string>();
                        for (int i = 0; i < nCount; i++)
                        {
                            string sName = SerializerHelper.ReadString(msg.Data);
                            blacklist.Add(sName);
                        }
                        Listener.OnBlacklist(blacklist);
                        break;
                    }

                case ClientConstant.CHAT_CHANGE_INFO_SUCCESS_BEAN:
                    {
                        // One boolean is the whole payload.
                        bool bChanged = SerializerHelper.ReadBoolean(msg.Data);
                        Listener.OnChangeInfo(bChanged);
                        break;
                    }

                case ClientConstant.BOT_RESPONSE_ALL_SERVICE_BEAN: // SERVICE LIST
                    {
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        Debug.WriteLine("Service Count: " + nCount);
                        List<VService> services = new List<VService>();
                        for (int i = 0; i < nCount; i++)
                        {
                            // Each service is an int ID then a name, and gets a debug line per
                            // entry in DEBUG builds.
                            int nServiceID = SerializerHelper.ReadInt(msg.Data);
                            string sServiceName = SerializerHelper.ReadString(msg.Data);
                            Debug.WriteLine("ALL SERVICE: " + nServiceID + " " + sServiceName);
                            services.Add(new VService(nServiceID, sServiceName));
                        }
                        Listener.OnVServiceList(services);
                        break;
                    }

                case ClientConstant.BOT_WELL_COME_BOT_BEAN: // SERVICE MESSAGE
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        Debug.WriteLine("WELCOME: " + sFirst + " " + sSecond);
                        // The two strings are passed in swapped order: the one read second becomes
                        // the first argument.
                        Listener.OnVServiceMessage(sSecond, sFirst);
                        break;
                    }

                case ClientConstant.BOT_RESPONSE_INFOR_BEAN: // SERVICE MESSAGES
                    {
                        // Unlike the other list cases, the service name comes before the count.
                        string sService = SerializerHelper.ReadString(msg.Data);
                        List<string> messages = new List<string>();
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        for (int i = 0; i < nCount; i++)
                        {
                            string sMsg = SerializerHelper.ReadString(msg.Data);
                            messages.Add(sMsg);
                        }
                        Listener.OnVServiceMessages(sService, messages);
                        break;
                    }

                case ClientConstant.GAME_CREATE_SUCCESS:
                    {
                        string sGame = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameCaroCreateSuccess(sGame);
                        break;
                    }

                case ClientConstant.GAME_INVITE_PLAY:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameInviteMe(sFirst, sSecond);
                        break;
                    }

                case ClientConstant.GAME_JOIN_ANSWER:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        bool bAccepted = SerializerHelper.ReadBoolean(msg.Data);
                        // The boolean is read last but passed as the second argument, between the
                        // two strings.
                        Listener.OnGameJoinAnswer(sFirst, bAccepted, sSecond);
                        break;
                    }

                case ClientConstant.GAME_CARO_TURN:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        int nValue = SerializerHelper.ReadInt(msg.Data);
                        Listener.OnGameCaroTurn(sFirst, sSecond, nValue);
                        break;
                    }

                case ClientConstant.GAME_CARO_PLAYERS_IN_CURRENT_GAME:
                    {
                        string sGame = SerializerHelper.ReadString(msg.Data);
                        // The game name comes first, then a count and that many player names.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        List<string> players = new List<string>();
                        for (int i = 0; i < nCount; i++)
                            players.Add(SerializerHelper.ReadString(msg.Data));
                        Listener.OnGameCaroPlayerInCurrentGame(sGame, players.ToArray());
                        break;
                    }

                case ClientConstant.GAME_CARO_SOMEONE_MOVE:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        // Two strings and three ints are passed through in read order.
                        int nFirst = SerializerHelper.ReadInt(msg.Data);
                        int nSecond = SerializerHelper.ReadInt(msg.Data);
                        int nThird = SerializerHelper.ReadInt(msg.Data);
                        Listener.OnGameCaroMove(sFirst, sSecond, nFirst, nSecond, nThird);
                        break;
                    }

                case ClientConstant.GAME_CARO_SOMEONE_REQUEST_DRAW:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameCaroRequestDraw(sFirst, sSecond);
                        break;
                    }

                case ClientConstant.GAME_CARO_SOMEONE_WIN: // GAME FINISH
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameCaroFinish(sFirst, sSecond);
                        break;
                    }

                case ClientConstant.GAME_CARO_PLAYING_LIST:
                    {
                        // The list arrives column by column, not row by row: nCount first strings,
                        // then nCount second strings, then nCount third strings, then nCount ints.
                        // Index i in each array therefore belongs to the same row. For example,
                        // nCount 2 reads a0, a1, b0, b1, c0, c1, then v0, v1.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        List<string> firstList = new List<string>();
                        List<string> secondList = new List<string>();
                        List<string> thirdList = new List<string>();
                        List<int> valueList = new List<int>();
                        for (int i = 0; i < nCount; i++)
                            firstList.Add(SerializerHelper.ReadString(msg.Data));
                        for (int i = 0; i < nCount; i++)
                            secondList.Add(SerializerHelper.ReadString(msg.Data));
                        for (int i = 0; i < nCount; i++)
                            thirdList.Add(SerializerHelper.ReadString(msg.Data));
                        for (int i = 0; i < nCount; i++)
                            valueList.Add(SerializerHelper.ReadInt(msg.Data));
                        Listener.OnGameCaroPlayingList(firstList.ToArray(), secondList.ToArray(), thirdList.ToArray(), valueList.ToArray());
                        break;
                    }

                case ClientConstant.GAME_CARO_JOINVIEW_SUCCESS:
                    {
                        string sGame = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameCaroJoinViewSuccess(sGame);
                        break;
                    }

                case ClientConstant.GAME_CARO_JOINVIEW_FAIL:
                    // No payload is read for this code.
                    Listener.OnGameCaroJoinViewFail();
                    break;

                case ClientConstant.GAME_CARO_BOARD_STATE:
                    {
                        string sGame = SerializerHelper.ReadString(msg.Data);
                        // The board bytes are passed as read; their layout is not interpreted
                        // here.
                        byte[] board = SerializerHelper.ReadBytes(msg.Data);
                        Listener.OnGameCaroBoardState(sGame, board);
                        break;
                    }

                case ClientConstant.GAME_CARO_CHAT:
                    {
                        string sFirst = SerializerHelper.ReadString(msg.Data);
                        string sSecond = SerializerHelper.ReadString(msg.Data);
                        string sThird = SerializerHelper.ReadString(msg.Data);
                        Listener.OnGameCaroChat(sFirst, sSecond, sThird);
                        break;
                    }

                case ClientConstant.BAD_WORD:
                    {
                        // The received list replaces StringValidation.strBadwords outright instead
                        // of going to Listener. A count of 0 leaves an empty array there.
                        int nCount = SerializerHelper.ReadInt(msg.Data);
                        List<string> badwords = new List<string>();
                        for (int i = 0; i < nCount; i++)
                            badwords.Add(SerializerHelper.ReadString(msg.Data));
                        StringValidation.strBadwords = badwords.ToArray();
                        break;
                    }

                case ClientConstant.DOWNLOAD_CUSTOMPAGE:
                    // Both download codes pass the whole Message with msg.Data unread, so the
                    // listener does its own parsing.
                    Listener.OnCodeComming(msg);
                    break;

                case ClientConstant.DOWNLOAD_CUSTOMPAGE1:
                    Listener.OnCodeComming(msg);
                    break;

                case ClientConstant.IMAGE_RESOURCE:
                    {
                        // An int image ID comes first, then the image bytes.
                        int nImageID = SerializerHelper.ReadInt(msg.Data);
                        byte[] image = SerializerHelper.ReadBytes(msg.Data);
                        Listener.onImageResource(nImageID, image);
                        break;
                    }

                default:
                    // Undoes the claim made before the switch, so another subscriber may still
                    // handle this message. None of its fields have been read.
                    e.IsSolved = false;
                    break;
            }
        }
    }
}
