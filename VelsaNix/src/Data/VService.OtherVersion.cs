/*
 * Holds one service record through plain get/set properties: either a numeric type and a name, or
 * a state with its messages. Each constructor fills a different subset and leaves the other fields
 * at their defaults.
 */
using System;
using System.Collections.Generic;

namespace VelsaNix.Data
{
    public class VService
    {
        private int m_iType;
        private string m_sName;
        private string m_sState;
        private List<string> m_lsMessages;

        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        public int ServiceType
        {
            get
            {
                return m_iType;
            }
            set
            {
                m_iType = value;
            }
        }

        public string State
        {
            get
            {
                return m_sState;
            }
            set
            {
                m_sState = value;
            }
        }

        public List<String> Messages
        {
            get
            {
                return m_lsMessages;
            }
            set
            {
                m_lsMessages = value;
            }
        }

        /// <summary>
        /// Sets type and name with an empty message list; State stays null.
        /// </summary>
        public VService(int type, string name)
        {
            m_iType = type;
            m_sName = name;
            m_lsMessages = new List<String>();
        }

        /// <summary>
        /// Sets the state with a one-item message list; Name stays null and ServiceType stays 0.
        /// </summary>
        public VService(string state, string mess)
        {
            m_sState = state;
            m_lsMessages = new List<string>();
            m_lsMessages.Add(mess);
        }

        /// <summary>
        /// Keeps the given list itself, not a copy, so later changes the caller makes show up in
        /// Messages.
        /// </summary>
        public VService(string state, List<string> msgs)
        {
            this.m_sState = state;
            m_lsMessages = msgs;
        }
    }
}
