/*
 * Event data for a network connection failure. It holds the causing exception, which is read-only,
 * and an IsSolved flag that starts false and that handlers set to mark the failure handled.
 */
using System;

namespace VelsaNix.Networking
{
    public class NetworkConnectionArgs : EventArgs
    {
        private bool m_bSolved;
        private readonly Exception m_InnerException;

        public NetworkConnectionArgs(Exception innerException)
        {
            m_InnerException = innerException;
            m_bSolved = false;
        }

        public Exception InnerException
        {
            get { return m_InnerException; }
        }

        public bool IsSolved
        {
            get { return m_bSolved; }
            set { m_bSolved = value; }
        }
    }
}
