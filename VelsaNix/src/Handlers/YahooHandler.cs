/*
 * Decodes typed messages from the server into Yahoo events and hands each one to a single
 * listener. The handler is a lazily created singleton reached through Instance, and Listener must
 * be set before ProcessMessage runs, because every case except the default calls m_listener
 * directly. Each case reads its fields from msg.Data one after another with SerializerHelper. The
 * code relies on each read taking the next field, so the reads must follow the sender's field
 * order. Fields that are not forwarded are still read where later fields depend on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Services;

namespace VelsaNix.Handlers
{
    internal class YahooHandler
    {
        /// <summary>
        /// Result codes carried in the payload of the YAHOO_LOGIN_FAIL case; -1 selects the
        /// login-failure callback and -2 the disconnect callback.
        /// </summary>
        private const int LOGIN_FAIL = -1;
        private const int DISCONNECT = -2;
        private const int LOGIN_OK = -5;

        /// <summary>
        /// Passed with buddy status updates so the listener can tell they came from this handler.
        /// </summary>
        public const int ID = 2;

        /// <summary>
        /// Null until Listener is assigned; ProcessMessage dereferences it without a check.
        /// </summary>
        private IVelsanixInService m_listener;
        
        public IVelsanixInService Listener
        {
            get { return m_listener; }

            set
            {
                m_listener = value;
            }
        }

        /// <summary>
        /// Protected, so outside code obtains the handler through Instance rather than constructing
        /// it.
        /// </summary>
        protected YahooHandler()
        {
        }

        private static YahooHandler m_Instance;

        /// <summary>
        /// Created on the first read and the same object returned afterwards.
        /// </summary>
        public static YahooHandler Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new YahooHandler();
                return m_Instance;
            }
        }

        /// <summary>
        /// Branches on msg.Type and decodes that type's payload in a fixed field order before
        /// calling one or two listener methods.
        /// </summary>
        public void ProcessMessage(Message msg)
        {
            Debug.WriteLine(msg.Type);

            switch (msg.Type)
            {
                #region #define MSG_YAHOO_MESSAGE        3

                case Commands.YAHOO_MESSAGE_COMING:
                    // The sender status is read only to advance past it to the message text, which
                    // follows it.
                    string strSenderID = SerializerHelper.ReadString(msg.Data);
                    string strSenderStatus = SerializerHelper.ReadString(msg.Data);
                    string strMessage = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnYahooMessageComing(strSenderID, strMessage);
                    break;

                #endregion //#define MSG_YAHOO_MESSAGE        3

                #region #define MSG_LOGIN_YAHOO_RESPONSE  5

                // Six fields are read, but only the sender, the numeric status and the status text
                // reach the listener; the game name, alert and email are read and dropped.
                case Commands.YAHOO_SINGLE_BUDDY_UPDATE_STATUS:
                    string strBuddySender = SerializerHelper.ReadString(msg.Data);
                    int iStatus = SerializerHelper.ReadInt(msg.Data);
                    string statString = SerializerHelper.ReadString(msg.Data);
                    string gameName = SerializerHelper.ReadString(msg.Data);
                    string alert = SerializerHelper.ReadString(msg.Data);
                    string strEmail = SerializerHelper.ReadString(msg.Data);

                    Debug.WriteLine("STATUS:" + strBuddySender + " " + iStatus + " " + statString);
                    m_listener.OnUpdateBuddyStatus(strBuddySender, iStatus, YahooHandler.ID);
                    m_listener.OnUpdateBuddyStatusString(strBuddySender, statString, YahooHandler.ID);
                    break;

                #endregion //#define MSG_LOGIN_YAHOO_RESPONSE  5

                #region #define MSG_YAHOO_FULL_BUDDYLIST 6

                case Commands.YAHOO_FULLBUDDYLIST_COMING:
                    // The payload is a group count, then for each group its name, a buddy count
                    // and six fields per buddy. For example, groups with 3 and 0 buddies read int
                    // 2, name, int 3, 18 buddy fields, name, int 0.
                    BuddyList blist = new BuddyList();

                    int iGroupCount = SerializerHelper.ReadInt(msg.Data);
                    for (int i = 0; i < iGroupCount; ++i)
                    {
                        string strName = SerializerHelper.ReadString(msg.Data);
                        Group group = new Group(strName);

                        int iBuddyCount = SerializerHelper.ReadInt(msg.Data);
                        for (int b = 0; b < iBuddyCount; ++b)
                        {
                            string id = SerializerHelper.ReadString(msg.Data);
                            int stat = SerializerHelper.ReadInt(msg.Data);
                            string stat_str = SerializerHelper.ReadString(msg.Data);
                            string stat_game_name = SerializerHelper.ReadString(msg.Data);
                            string activeUserMess = SerializerHelper.ReadString(msg.Data);
                            string activeServerMess = SerializerHelper.ReadString(msg.Data);

                            // The Buddy constructor takes its arguments in a different order from
                            // the reads: the user message comes before the game name. The raw
                            // status int is cast straight to BuddyStatus.
                            group.AddBuddy(new Buddy(id,activeUserMess,stat_game_name, activeServerMess, (BuddyStatus)stat, stat_str));
                        }
                        blist.AddGroup(group);
                    }

                    m_listener.OnYahooFullBuddylist(blist);
                    break;
                #endregion //#define MSG_YAHOO_FULL_BUDDYLIST 6

                #region #define MSG_YAHOO_BUZZ           27

                case Commands.YAHOO_BUZZ_COMING:
                    string strID = SerializerHelper.ReadString(msg.Data);
                    string recipient = SerializerHelper.ReadString(msg.Data);

                    m_listener.OnYahooBuzz(strID, recipient);
                    break;

                #endregion //#define MSG_YAHOO_BUZZ           27

                #region #define MSG_YAHOO_LOGIN_SUCCESS -5

                case Commands.YAHOO_LOGIN_OK:
                    m_listener.OnYahooLoginSuccess();
                    break;

                #endregion //#define MSG_YAHOO_LOGIN_SUCCESS -5

                #region #define MSG_YAHOO_LOGIN_RESPONSE 34

                case Commands.YAHOO_LOGIN_FAIL:
                    // Any value other than -1 or -2 produces no callback.
                    int iLoginResult = SerializerHelper.ReadInt(msg.Data);
                    if (iLoginResult == YahooHandler.LOGIN_FAIL) //login fail
                        m_listener.OnYahooLoginFail();
                    else if (iLoginResult == YahooHandler.DISCONNECT)
                        m_listener.OnYahooDisconnected();
                    break;

                #endregion //#define MSG_YAHOO_LOGIN_RESPONSE 34

                #region #define MSG_YAHOO_OFFLINE_MESSAGE 32

                // Same layout as a live message plus a send-time string, which is forwarded as
                // text; the sender status is again read only to reach the later fields.
                case Commands.YAHOO_OFFLINE_MESSAGE_RECEIVED:
                    string strSenderIDO = SerializerHelper.ReadString(msg.Data);
                    string strSenderStatusO = SerializerHelper.ReadString(msg.Data);
                    string strMessageO = SerializerHelper.ReadString(msg.Data);
                    string strTimeSendO = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnOfflineYahooMessageComing(strSenderIDO, strMessageO, strTimeSendO);
                    break;
                #endregion //#define MSG_YAHOO_OFFLINE_MESSAGE

                #region #define MSG_YAHOO_ONLINE_BUDDY_LIST 55

                case Commands.YAHOO_NOTIFY_ONLINE_BUDDIES:
                    // The payload is a count followed by that many (type int, sender string)
                    // pairs. A count of zero still delivers an empty list to the listener.
                    int iCount = SerializerHelper.ReadInt(msg.Data);
                    List<OnlineBuddy> buddyList = new List<OnlineBuddy>();
                    for (int i = 0; i < iCount; ++i)
                    {
                        int iType = SerializerHelper.ReadInt(msg.Data);
                        string strSender = SerializerHelper.ReadString(msg.Data);
                        OnlineBuddy tmpBuddy = new OnlineBuddy(iType, strSender);
                        buddyList.Add(tmpBuddy);
                    }
                    m_listener.OnYahooOnlineBuddyListComing(buddyList);
                    break;
                #endregion //#define MSG_YAHOO_ONLINE_BUDDY_LIST 55

                #region #define MSG_YAHOO_CHECKSUM      56

                case Commands.YAHOO_CHECKSUM:
                    // check sum back from server.
                    // can use this check sum to filter out buddy.
                    int iChecksum = SerializerHelper.ReadInt(msg.Data);
                    m_listener.OnYahooChecksum(iChecksum);
                    break;
                #endregion //#define MSG_YAHOO_CHECKSUM      56

                #region #define MSG_ME_TO_BUDDY         77

                case Commands.YAHOO_SOMEONE_WANT_TO_ADD_ME: 
                    // The group name and time are read but only the requester's ID is forwarded.
                    string strFrom = SerializerHelper.ReadString(msg.Data);
                    string strGroupName = SerializerHelper.ReadString(msg.Data);
                    string strTime = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnSomeOneFromYahooWantToAddMe(strFrom);
                    break;
               #endregion //#define MSG_ME_TO_BUDDY         77

                #region default:
                // Unrecognised types are only logged, and their payload is left unread.
                default:
                    Debug.WriteLine("Message Yahoo Error!");
                    break;
            #endregion default:
            }
        }
    }
}
