/*
 * Creating the single handler subscribes its message and connection handlers to the shared
 * Velsanix CNetwork instance. ProcessMessage claims every unsolved message whose command type is
 * CM_VELSANIX. It decodes the add-friend response and the incoming buddy request and forwards them
 * to Listener. Connection failures and disconnect errors are also forwarded to Listener, only
 * while still unsolved, and then marked solved. Listener is called without a null check, so it
 * must be set before any network event arrives.
 */
using System;
using System.Runtime.CompilerServices;
using VelsaNix.Services;
using VelsaNix.Networking;
using VelsaNix.Utilities;

namespace VelsaNix.Handlers
{
    /// <summary>
    /// Turns friend-request replies from the Velsanix connection into listener calls. It covers the
    /// outcome of a request this client sent and a request another user sent to it.
    /// </summary>
    public class AddFriendHandler
    {
        #region Member variables
        /// <summary>
        /// Created lazily; because the constructor registers the handlers, the first GetInstance
        /// call subscribes to the network.
        /// </summary>
        private static AddFriendHandler m_Instance = null;
        /// <summary>
        /// Receives every callback this handler raises; it is replaced through the Listener
        /// property.
        /// </summary>
        private IVelsanixInService m_Listener;
        public static string m_sSessionID;
        #endregion

        #region Constructor /Destructor

        public static AddFriendHandler GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new AddFriendHandler();
            }

            return m_Instance;
        }

        #endregion

        #region Properities
        public IVelsanixInService Listener
        {
            get
            {
                return m_Listener;
            }
            set
            {
                m_Listener = value;
            }
        }

        protected AddFriendHandler()
        {
            SetMessageHandlers();
        }


        public static string SessionID
        {
            get { return AddFriendHandler.m_sSessionID; }
        }

        #endregion

        #region Functions
        /// <summary>
        /// Remove registered handlers for comunicating with Server.
        /// </summary>
        public void RemoveMessageHandlers()
        {
            CNetwork net = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // Unsubscribing with a new delegate works because delegates compare equal when target
            // and method match.
            net.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
            net.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
        }

        /// <summary>
        /// Register callback methods that process recieved packages.
        /// </summary>
        public void SetMessageHandlers()
        {
            CNetwork net = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // Removing before adding keeps repeated calls from subscribing twice, so each message
            // reaches ProcessMessage once.
            net.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
            net.OnConnectionFail -= new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError -= new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);

            net.OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);
            net.OnConnectionFail += new CNetwork.OnNetworkConnectionEvent(OnConnectionFail);
            net.OnDisconnectError += new CNetwork.OnNetworkConnectionEvent(OnDisconnectError);
        }

        protected void OnConnectionFail(object sender, NetworkConnectionArgs e)
        {
            // Only the first subscriber that sees the event unsolved reports it; marking it solved
            // makes later handlers skip it.
            if (e.IsSolved == false)
            {
                m_Listener.OnConnectionFail();

                e.IsSolved = true;
            }
        }

        protected void OnDisconnectError(object sender, NetworkConnectionArgs e)
        {
            if (e.IsSolved == false)
            {
                m_Listener.OnDisconnectError();

                e.IsSolved = true;
            }
        }

        /// <summary>
        /// Process recieved packages.
        /// </summary>
        /// <param name="sender">The connection that recieved the packages.</param>
        /// <param name="e">Argument containing the packages and processed information.</param>
        protected void ProcessMessage(object sender, NetworkMessageArgs e)
        {
            // Messages already handled by another subscriber, and other command types, are left
            // untouched.
            if ((e.IsSolved == true) ||                             //already solved.
                (e.Message.CommandType != (short)Commands.CM_VELSANIX))
                return;

            // The message is claimed before the switch. Every CM_VELSANIX message ends up marked
            // solved here, including types this switch ignores.
            e.IsSolved = true;

            Message message = e.Message;

            switch ((VelsanixCommands)message.Type)
            {
                case VelsanixCommands.SM_ADD_FRIEND_RESPONSE:
                    {
                        // Fields are read one after another from the same data, so this order has
                        // to match the sender's: success flag and nick, then group, status and
                        // status text only on success.
                        bool isSuccess = SerializerHelper.ReadBoolean(message.Data);
                        string Nick = SerializerHelper.ReadString(message.Data);
                        if (isSuccess)
                        {
                            string group = SerializerHelper.ReadString(message.Data);
                            int status = SerializerHelper.ReadInt(message.Data);
                            string statustext = SerializerHelper.ReadString(message.Data);
                            m_Listener.OnAddFriendSuccess(Nick, status, statustext, group);
                        }
                        else
                        {
                            m_Listener.OnAddFriendFail(Nick);
                        }
                        break;
                    }
                case VelsanixCommands.SM_VELSANIX_BUDDY_REQUEST_CONFIRM:
                    {
                        // A buddy request carries only the requesting user's nick.
                        string Nick = SerializerHelper.ReadString(message.Data);
                        m_Listener.OnSomeOneAddMe(Nick);
                        break;
                    }
            }
        }
        #endregion
    }
}
