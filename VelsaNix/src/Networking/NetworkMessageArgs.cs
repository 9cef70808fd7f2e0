/*
 * Event data carrying a Message and an IsSolved flag. The flag is false on creation and is set by
 * handlers to mark the message handled.
 */
using System;

namespace VelsaNix.Networking
{
    public class NetworkMessageArgs : EventArgs
    {
        private readonly Message m_Msg;
        private bool m_Solved;
        
        public Message Message
        {
            get { return m_Msg; }
        }

        public bool IsSolved
        {
            get { return m_Solved; }
            set { m_Solved = value; }
        }

        /// <summary>
        /// This constructor leaves Message null, so readers must allow for that.
        /// </summary>
        public NetworkMessageArgs()
        {
            m_Solved = false;
        }

        public NetworkMessageArgs(Message msg)
        {
            m_Msg = msg;
            m_Solved = false;
        }


    }
}
