/*
 * Holds a service's type, name, state and message list behind plain get/set properties, with three
 * constructors that each fill in a different subset of these.
 */
using System;
using System.Collections.Generic;

namespace VelsaNix.Data
{
    public class VService
    {
        private int m_iType;
        private String m_sName;
        private String m_sState;
        private List<String> m_lsMessages;

        public String Name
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

        public String State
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
        /// The state is left null and the message list starts empty.
        /// </summary>
        public VService(int type, String name)
        {
            m_iType = type;
            m_sName = name;
            m_lsMessages = new List<String>();
        }

        /// <summary>
        /// The name stays null and the type 0; the single message is wrapped in a new list.
        /// </summary>
        public VService(String state, String mess)
        {
            m_sState = state;
            m_lsMessages = new List<String>();
            m_lsMessages.Add(mess);
        }

        public VService(String state, List<String> msgs)
        {
            m_sState = state;
            // The caller's list is kept by reference, so later changes made through either side
            // show in both.
            m_lsMessages = msgs;
        }
    }
}
