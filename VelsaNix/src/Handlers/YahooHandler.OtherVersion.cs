/*
 * Decodes server messages into callbacks on a single listener. ProcessMessage switches on
 * msg.Type, reads the payload fields with SerializerHelper in a fixed order, then calls the
 * matching IVelsanixInService method. The reads consume msg.Data in sequence, so unneeded fields
 * are still read to move past them, and the read order must match the order the server wrote them.
 * Every case except the buddy-list update calls m_listener, so Listener must be set first; the
 * class is used through the lazily created Instance. Types without a case are ignored.
 */
using System;
using System.Collections.Generic;

using VelsaNix.Data;
using VelsaNix.Networking;
using VelsaNix.Properties;

namespace VelsaNix.Handlers
{
    class YahooHandler
    {
        #region Constants

        /// <summary>
        /// Result codes read from the login-fail payload; any other code read there produces no
        /// callback.
        /// </summary>
        private const int LOGIN_FAIL = -1;
        private const int DISCONNECT = -2;
        private const int LOGIN_OK = -5;
        /// <summary>
        /// Passed as the last argument of the listener's two status callbacks in the single-buddy
        /// update case.
        /// </summary>
        public const int ID = 2;

        #endregion

        #region Constructors

        static YahooHandler m_Instance;
        /// <summary>
        /// Protected so that instances come from the Instance property.
        /// </summary>
        protected YahooHandler()
        {
        }

        #endregion

        #region Properties
        private VelsaNix.Services.IVelsanixInService m_listener;
        public VelsaNix.Services.IVelsanixInService Listener
        {
            get
            {
                return m_listener;
            }
            set
            {
                m_listener = value;
            }
        }

        /// <summary>
        /// Creates the handler on first access and returns the same object afterwards.
        /// </summary>
        public static YahooHandler Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new YahooHandler();
                }
                return m_Instance;
            }
        }
        #endregion

        #region Public Methods
        public void ProcessMessage(Message msg)
        {
            switch (msg.Type)
            {
                case Commands.YAHOO_BUZZ_COMING:
                    // The sender nick is read before the recipient, and both are passed to the
                    // buzz callback in that order.
                    String buzzNick = SerializerHelper.ReadString(msg.Data);
                    String recipient = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnYahooBuzz(buzzNick, recipient);
                    break;                    
                case Commands.YAHOO_NOTIFY_ONLINE_BUDDIES:                
                    // Count prefix, then for each buddy an int status before the nick string; for
                    // example, a count of 2 reads int, string, int, string.
                    int nBuddies = SerializerHelper.ReadInt(msg.Data);
                    List<OnlineBuddy> bList = new List<OnlineBuddy>();
                    for (int i = 0; i < nBuddies; i++)
                    {
                        int status = SerializerHelper.ReadInt(msg.Data);
                        string nick = SerializerHelper.ReadString(msg.Data);
                        OnlineBuddy b = new OnlineBuddy(status, nick);
                        bList.Add(b);
                    }
                    m_listener.OnYahooOnlineBuddyListComing(bList);
                    break;

                case Commands.YAHOO_CHECKSUM:                
                    int checksum = SerializerHelper.ReadInt(msg.Data);
                    m_listener.OnYahooChecksum(checksum);
                    break;

                #region LOGIN
                case Commands.YAHOO_LOGIN_OK:
                    m_listener.OnYahooLoginSuccess();
                    break;

                case Commands.YAHOO_LOGIN_FAIL:
                    // The payload carries a code: LOGIN_FAIL reports a failed login, DISCONNECT
                    // reports a disconnect, and any other code produces no callback.
                    int iLoginResult = SerializerHelper.ReadInt(msg.Data);
                    if (iLoginResult == LOGIN_FAIL)
                    {
                        m_listener.OnYahooLoginFail();
                    }
                    else if (iLoginResult == DISCONNECT)
                    {
                        m_listener.OnYahooDisconnected();
                    }
                    break;
                #endregion

                #region Message Received
                case Commands.YAHOO_MESSAGE_COMING:
                    // Three strings: the sender, a second nick read only to skip it, then the
                    // message text.
                    String nickname = SerializerHelper.ReadString(msg.Data);
                    //skip nickin                
                    SerializerHelper.ReadString(msg.Data);
                    String sMess = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnYahooMessageComing(nickname, sMess);
                    break;
                case Commands.YAHOO_OFFLINE_MESSAGE_RECEIVED:
                    // Four strings in order: the sender, a skipped nick, the content and the time;
                    // the time goes through to the offline-message callback.
                    string sFrom = SerializerHelper.ReadString(msg.Data);
                    //sFromNick is skipped
                    SerializerHelper.ReadString(msg.Data);
                    string sContent = SerializerHelper.ReadString(msg.Data);
                    string sTime = SerializerHelper.ReadString(msg.Data);
                    m_listener.OnOfflineYahooMessageComing(sFrom, sContent, sTime);
                    break;
                #endregion

                #region Buddy list

                // This type is accepted but ignored, and its payload is not read.
                case Commands.YAHOO_UPDATE_BUDDYLIST:                    
                    break;

                case Commands.YAHOO_FULLBUDDYLIST_COMING:
                    // parse buddy list
                    BuddyList myList = new BuddyList();
                    // Nested layout: a group count, then for each group a name and member count,
                    // then for each member a nick, an int status, status text, first name, last
                    // name and email. One group with 2 members reads 1 + 2 + 2×6 = 15 values.
                    int nGroups = SerializerHelper.ReadInt(msg.Data);
                    
                    for(int i=0; i<nGroups; i++)
                    {
                        string groupname = SerializerHelper.ReadString(msg.Data);
                        Group g = new Group(groupname);
                        int nMembers = SerializerHelper.ReadInt(msg.Data);
                        for (int j = 0; j < nMembers; j++)
                        {
                            // Inside group list
                            string nick = SerializerHelper.ReadString(msg.Data);
                            int status = SerializerHelper.ReadInt(msg.Data);
                            string statusmore = SerializerHelper.ReadString(msg.Data);

                            string fname = SerializerHelper.ReadString(msg.Data);
                            string lname = SerializerHelper.ReadString(msg.Data);
                            string email = SerializerHelper.ReadString(msg.Data);

                            // Buddy takes the last name before the first name, the reverse of the
                            // read order.
                            Buddy b = new Buddy(nick, lname, fname, email,
                                (BuddyStatus)status, statusmore);
                            g.AddBuddy(b);                            
                        }
                        myList.AddGroup(g);
                    }
                    m_listener.OnYahooFullBuddylist(myList);
                    break;

                case Commands.YAHOO_SINGLE_BUDDY_UPDATE_STATUS:

                    // Reads the nick, int status and status text, then three more strings only to
                    // move past them; the status and the text go to two separate callbacks, both
                    // tagged with ID.
                    string bNick = SerializerHelper.ReadString(msg.Data);
                    int _staus = SerializerHelper.ReadInt(msg.Data);
                    string statusString = SerializerHelper.ReadString(msg.Data);
                    //skip the remaining three fields
                    SerializerHelper.ReadString(msg.Data);
                    SerializerHelper.ReadString(msg.Data);
                    SerializerHelper.ReadString(msg.Data);
                    m_listener.OnUpdateBuddyStatus(bNick, _staus, ID);
                    m_listener.OnUpdateBuddyStatusString(bNick, statusString, ID);
                    break;


                #endregion
                #region Add/Delete/Accept Yahoo Friend

                case Commands.YAHOO_SOMEONE_WANT_TO_ADD_ME:
                    // Only the requester's nick is passed on; the group and message strings are
                    // read and dropped.
                    string requestNick = SerializerHelper.ReadString(msg.Data);
                    SerializerHelper.ReadString(msg.Data); //We skip the "group"
                    SerializerHelper.ReadString(msg.Data); //We skip the message
                    m_listener.OnSomeOneFromYahooWantToAddMe(requestNick);
                    break;
                    #endregion
            }
        }

        #endregion
    }
}
