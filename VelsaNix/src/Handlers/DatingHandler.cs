using System;
using System.Collections.Generic;
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Data;

namespace VelsaNix.Handlers
{
    /// <summary>
    /// Singleton that turns Velsanix network messages with CommandType MsgCommandTypes.DatingHandler
    /// (3) into the dating callbacks of Listener. Every other command type is left for other
    /// subscribers. The dating room is requested with VelsanixOutService.SearchWhere (36, 8).
    /// </summary>
    public class DatingHandler
    {
        #region Message types
        // The dating reply numbers below are shared with the server stand-in
        // (stubs/VelsanixServer/Server.Dating.cs).
        // A buddy record is: nick, status:int, statusString, phone, realName, email (as in the
        // friend list, ChatHandler type 6).
        /// <summary>(36,3) the room: groupCount, then per group: name, buddyCount, buddy records.
        /// The server sends one group, since the page adds joiners to the first.</summary>
        public const int DATING_LIST = 36;
        /// <summary>(10,3) one buddy record of a user who joins the room</summary>
        public const int DATING_JOIN = 10;
        /// <summary>(15,3) nick, status:int (0) of a user who leaves the room</summary>
        public const int DATING_LEFT = 15;
        /// <summary>(8,3) nick, statusString of a user in the room</summary>
        public const int DATING_STATUS_STRING = 8;
        #endregion

        static DatingHandler m_Instance = null;
        IVelsanixInService m_listener;

        /// <summary>
        /// Must be set before a dating message arrives; each handled type calls it without a check.
        /// </summary>
        public IVelsanixInService Listener
        {
            get { return m_listener; }
            set { m_listener = value; }
        }

        protected DatingHandler()
        {
            SetMessageHandlers();
        }

        public static DatingHandler GetInstance()
        {
            if (m_Instance == null)
            {
                m_Instance = new DatingHandler();
            }
            return m_Instance;
        }

        public void RemoveMessageHandlers()
        {
            CNetwork network = CNetwork.GetInstance(NetworkInstance.Velsanix);
            network.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
        }

        public void SetMessageHandlers()
        {
            CNetwork network = CNetwork.GetInstance(NetworkInstance.Velsanix);
            // Detaching first keeps one subscription however often this is called.
            network.OnNewMessage -= new CNetwork.OnNewMessageEvent(ProcessMessage);
            network.OnNewMessage += new CNetwork.OnNewMessageEvent(ProcessMessage);
        }

        /// <summary>Reads one buddy record in the order of the friend list.</summary>
        private static Buddy ReadBuddy(Message message)
        {
            string nick = SerializerHelper.ReadString(message.Data);
            int status = SerializerHelper.ReadInt(message.Data);
            string statusString = SerializerHelper.ReadString(message.Data);
            string phone = SerializerHelper.ReadString(message.Data);
            string fullname = SerializerHelper.ReadString(message.Data);
            string email = SerializerHelper.ReadString(message.Data);
            return new Buddy(nick, fullname, phone, email, (BuddyStatus)status, statusString);
        }

        protected void ProcessMessage(object sender, NetworkMessageArgs e)
        {
            if (e.IsSolved || e.Message.CommandType != (int)MsgCommandTypes.DatingHandler)
                return;
            // Claimed up front; the default case gives unknown types back to other subscribers.
            e.IsSolved = true;
            Message message = e.Message;

            switch (message.Type)
            {
                case DATING_LIST:
                    {
                        BuddyList room = new BuddyList();
                        for (int i = SerializerHelper.ReadInt(message.Data); i > 0; i--)
                        {
                            Group gr = new Group(SerializerHelper.ReadString(message.Data));
                            for (int j = SerializerHelper.ReadInt(message.Data); j > 0; j--)
                            {
                                Buddy bd = ReadBuddy(message);
                                if (bd.Nick != string.Empty)
                                    gr.AddBuddy(bd);
                            }
                            room.AddGroup(gr);
                        }
                        Listener.OnDatingSuccess(room);
                        break;
                    }
                case DATING_JOIN:
                    Listener.OnDatingJoin(ReadBuddy(message));
                    break;
                case DATING_LEFT:
                    {
                        string nick = SerializerHelper.ReadString(message.Data);
                        Listener.OnDatingLeft(nick);
                        break;
                    }
                case DATING_STATUS_STRING:
                    {
                        string nick = SerializerHelper.ReadString(message.Data);
                        string status = SerializerHelper.ReadString(message.Data);
                        Listener.OnDatingStatusString(nick, status);
                        break;
                    }
                default:
                    e.IsSolved = false;
                    break;
            }
        }
    }
}
