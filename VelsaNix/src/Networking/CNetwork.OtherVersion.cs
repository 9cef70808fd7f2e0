/*
 * Keeps one TCP client per NetworkInstance key, with a sending and a receiving background thread
 * that exchange length-prefixed frames with a server. Callers get an instance from GetInstance,
 * set the endpoint with InitConnection or ServerAddress, then call Connect. SendMessage queues
 * outgoing messages that SendingMsg drains, while ReceivingMsg reads frames with GetIcoming,
 * queues them and starts a ProcessMsg thread to pass them to OnNewMessage or a dedicated handler.
 * Both queues are shared across threads under their SyncRoot locks, and auto-reset events carry
 * the wake-up and shutdown signals. CloseConnection stops the threads, closes the socket, drops
 * all subscribers and removes the instance from the registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace VelsaNix.Networking
{
    /// <summary>
    /// Carries one received message to OnNewMessage subscribers; IsSolved starts false and is left
    /// for handlers to set.
    /// </summary>
    public class NetworkMessageArgs : EventArgs
    {
        readonly Message m_Msg;
        bool m_Solved;

        public Message Message{ get { return m_Msg; } }
        public bool IsSolved
        {
            get { return m_Solved; }
            set { m_Solved = value; }
        }

        public NetworkMessageArgs()
        {
            m_Solved = false;
        }
        public NetworkMessageArgs( Message msg )
        {
            m_Msg = msg;
            m_Solved = false;
        }
    }

    /// <summary>
    /// Carries the exception behind a failed send, receive or close to OnConnectionFail and
    /// OnDisconnectError subscribers; IsSolved starts false.
    /// </summary>
    public class NetworkConnectionArgs : EventArgs
    {
        bool m_bSolved;
        readonly Exception m_InnerException;

        public NetworkConnectionArgs( Exception innerException )
        {
            m_InnerException = innerException;
            m_bSolved = false;
        }

        public Exception InnerException { get { return m_InnerException; } }

        public bool IsSolved
        {
            get { return m_bSolved; }
            set { m_bSolved = value; }
        }
    }

    public class CNetwork
    {
        public delegate void OnNewMessageEvent(object sender, NetworkMessageArgs e);
        public delegate void OnNetworkConnectionEvent(object sender, NetworkConnectionArgs e);
        #region events

        /// <summary>
        /// Raised from a ProcessMsg thread, not from the caller's thread, and while the incoming
        /// queue lock is held.
        /// </summary>
        public event OnNewMessageEvent OnNewMessage;
        /// <summary>
        /// Raised on the sending or receiving thread when a socket operation fails; CloseConnection
        /// clears this and the other events, so subscribers must attach again after each close.
        /// </summary>
        public event OnNetworkConnectionEvent OnConnectionFail;
        public event OnNetworkConnectionEvent OnDisconnectError;

        #endregion

        const int	MSG_LEN = 4;
        /// <summary>
        /// Minimum delay in milliseconds that SendOutgoing keeps before writing each message.
        /// </summary>
        const int	TIME_PER_MESS = 50;

        /// <summary>
        /// Registry behind GetInstance; CloseConnection removes its own entry, so the next
        /// GetInstance for that key builds a fresh object.
        /// </summary>
        static readonly Dictionary<NetworkInstance, CNetwork> m_InstCollection =
            new Dictionary<NetworkInstance, CNetwork>();
        readonly Queue m_qOutMsg = new Queue();
	    readonly Queue m_qInMsg = new Queue();

        Socket		m_clnSocket;

        bool		m_bIsConnected;
        int			m_iBytesSend;
        int			m_iBytesRecv;
        IPEndPoint	m_ServerAddr;
        Thread		m_SendThread;
        Thread		m_RecvThread;
        bool		m_bUseGZIP;

        /// <summary>
        /// Exit events ask a thread to leave its loop, and each thread sets its End event as it
        /// leaves, which CloseConnection waits on. m_SendMsgEvent wakes the sender after
        /// SendMessage; being auto-reset, several quick sends collapse into one wake-up, which is
        /// enough because SendOutgoing drains the whole queue.
        /// </summary>
        readonly AutoResetEvent m_SendThreadExitEvent = new AutoResetEvent(false);
        readonly AutoResetEvent m_RecvThreadExitEvent = new AutoResetEvent(false);
        readonly AutoResetEvent m_SendMsgEvent = new AutoResetEvent(false);
        readonly AutoResetEvent m_EndSendThreadsEvent = new AutoResetEvent(false);
        readonly AutoResetEvent m_EndRecvThreadsEvent = new AutoResetEvent(false);

        readonly NetworkInstance m_Index;

        /// <summary>
        /// Protected so that instances come from GetInstance, one per key.
        /// </summary>
        protected CNetwork( NetworkInstance index )
        {
            m_Index = index;
        }

        public bool IsConnected { get { return m_bIsConnected; } }
        /// <summary>
        /// Adds the MessageLength of each sent message, without the 4-byte length prefix; Connect
        /// resets it to zero.
        /// </summary>
        public int SentBytes { get { return m_iBytesSend; } }
        public int ReceivedBytes { get { return m_iBytesRecv; } }
        public IPEndPoint ServerAddress
        {
            get { return m_ServerAddr; }
            set { m_ServerAddr = value; }
        }
        public bool IsUseGZIP
        {
            get { return m_bUseGZIP; }
            set { m_bUseGZIP = value; }
        }
        public Queue MsgOutQueue
        {
            get { return m_qOutMsg; }
        }
        public Queue MsgInQueue
        {
            get { return m_qInMsg; }
        }

        public static CNetwork GetInstance( NetworkInstance index )
        {
            if( !m_InstCollection.ContainsKey( index ) )
            {
                m_InstCollection[index] = new CNetwork(index);
            }
            return m_InstCollection[index];
        }

        /// <summary>
        /// Only stores the endpoint and the flag; no socket is opened until Connect.
        /// </summary>
        public void InitConnection(IPAddress addr, int iPort, bool useGZIP)
        {
            m_ServerAddr = new IPEndPoint(addr, iPort);
            m_bUseGZIP = useGZIP;
        }

        public void SendMessage(Message msg)
        {
            // Takes the same lock that SendOutgoing holds while writing, so this call waits until
            // any sending in progress has finished.
            lock (m_qOutMsg.SyncRoot)
            {
                m_qOutMsg.Enqueue(msg);
                m_SendMsgEvent.Set();
            }
        }

        /// <summary>
        /// Walks the destinations the connection manager reports. It tries each one up to three
        /// times, with a half-second pause and a pass of the UI message loop between tries, and
        /// stops at the first that reports Connected. Every exception is swallowed, so Connect goes
        /// on to its second attempt whatever happens here.
        /// </summary>
        private static void TryGPRSConnection()
        {
            try
            {
                GDIPlusLib.ConManager.ConnectionManager cm = new GDIPlusLib.ConManager.ConnectionManager();
                GDIPlusLib.ConManager.DestinationInfoCollection destinationInfoCollection = cm.EnumDestinations();
                bool hasConnection;
                int countConnection;

                foreach (GDIPlusLib.ConManager.DestinationInfo di in destinationInfoCollection)
                {
                    hasConnection = false;
                    countConnection = 0;
                    while (cm.Status != GDIPlusLib.ConManager.ConnectionStatus.Connected && countConnection < 3)
                    {

                        cm.Connect(di.guid, true, GDIPlusLib.ConManager.ConnectionMode.ExclusiveSynchronous);
                        countConnection++;

                        if (cm.Status == GDIPlusLib.ConManager.ConnectionStatus.Connected)
                        {
                            hasConnection = true;
                            break;
                        }
                        Thread.Sleep(500);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (hasConnection)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool Connect()
        {
            // Returns false without touching the socket when already connected; ServerAddress must
            // be set first, because its AddressFamily is read below.
            if (m_bIsConnected) return false;

            // connect to server
            m_clnSocket = new Socket(m_ServerAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            bool connected;
            try
            {
                m_clnSocket.Connect(m_ServerAddr);
                connected = true;
            }
            catch (SocketException)
            {
                // After a failed first attempt it tries to bring up a data connection, and a fresh
                // socket below makes one more attempt. An exception from that second Connect is
                // not caught and reaches the caller, with no threads started and IsConnected still
                // false.
                TryGPRSConnection();
                connected = false;
            }
            if (!connected)
            {
                m_clnSocket = new Socket(m_ServerAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                m_clnSocket.Connect(m_ServerAddr);
            }

            // Background threads, so they do not keep the process alive if CloseConnection is
            // never called.
            m_SendThread = new Thread(SendingMsg);
            m_SendThread.IsBackground = true;
            m_SendThread.Start();
            m_RecvThread = new Thread(ReceivingMsg);
            m_RecvThread.IsBackground = true;
            m_RecvThread.Start();
            m_bIsConnected = true;
            m_iBytesRecv = m_iBytesSend = 0;
            return true; // connection ok
        }

        /// <summary>
        /// With abort false, signals both threads to exit and waits for their end events and Join.
        /// Abort sends what is queued, then kills them.
        /// </summary>
        public bool CloseConnection(bool abort)
        {
            // Returns false when not connected; true means the close ran, even if
            // OnDisconnectError was raised along the way.
            if (!m_bIsConnected) return false;

            try
            {
                if (abort)
                {
                    // What is queued (the logout) still goes out before the threads are stopped.
                    SendOutgoing();
                    m_SendThread.Abort();
                    m_RecvThread.Abort();
                }
                else
                {
                    m_SendThreadExitEvent.Set();
                    m_RecvThreadExitEvent.Set();
                    // Each thread sets its End event only after leaving its loop. The receiver may
                    // first need the poll time of GetIcoming, plus the rest of any frame already
                    // begun, before it sees the exit event.
                    m_EndRecvThreadsEvent.WaitOne();
                    m_EndSendThreadsEvent.WaitOne();
                    m_SendThread.Join();
                    m_RecvThread.Join();
                }
                if (m_clnSocket != null)
                {
                    m_clnSocket.Shutdown(SocketShutdown.Both);
                    m_clnSocket.Close();
                    m_clnSocket = null;
                }
            }
            catch (Exception ex)
            {
                if (OnDisconnectError != null)
                {
                    NetworkConnectionArgs args = new NetworkConnectionArgs(ex);
                    OnDisconnectError(this, args);
                }
            }
            finally
            {
                // Runs whether or not the close threw. Queued messages are discarded, every event
                // is reset so a later Connect starts with no stale signal, and all subscribers are
                // dropped.
                m_qInMsg.Clear();
                m_qOutMsg.Clear();
                m_SendThreadExitEvent.Reset();
                m_RecvThreadExitEvent.Reset();
                m_SendMsgEvent.Reset();
                m_EndSendThreadsEvent.Reset();
                m_EndRecvThreadsEvent.Reset();
                OnConnectionFail = null;
                OnDisconnectError = null;
                OnNewMessage = null;
                m_bIsConnected = false;
                // The next GetInstance for this key creates a new object, while callers holding
                // this one can still use it.
                m_InstCollection.Remove(m_Index);
                GC.Collect();
            }
            return true;
        }
		
        void SendingMsg()
        {
            // Checks the exit signal without waiting, then waits up to 300 ms for a send signal,
            // so a graceful close is seen within about that time.
            while (!m_SendThreadExitEvent.WaitOne(0, false))
            {
                if (m_SendMsgEvent.WaitOne(300, false))
                    SendOutgoing();
            }
            m_EndSendThreadsEvent.Set();
        }

        void SendOutgoing()
        {
            try
            {
                lock (m_qOutMsg.SyncRoot)
                {
                    while (m_qOutMsg.Count > 0)
                    {
                        // DateTime.Today holds only the date, so the difference below is 0 unless
                        // midnight passes in between. In that usual case the thread sleeps the
                        // full TIME_PER_MESS, 50 ms, before each message.
                        long tick = DateTime.Today.Ticks;
                        Message msg = (Message)m_qOutMsg.Dequeue();
                        m_iBytesSend += msg.MessageLength;

                        // The frame is MessageLength as 4 big-endian bytes, then the type, the
                        // command type and the payload bytes up to Data's Position, the layout
                        // GetIcoming reads back.
                        byte[] len = Int2Bytes(msg.MessageLength);

                        tick = DateTime.Today.Ticks - tick;
                        if (tick < TIME_PER_MESS)
                            Thread.Sleep(TIME_PER_MESS - (int)tick);
                        m_clnSocket.Send(len, len.GetLength(0), SocketFlags.None);
                        SerializerHelper.WriteInt(msg.Type, m_clnSocket);
                        SerializerHelper.WriteInt(msg.CommandType, m_clnSocket);
                        m_clnSocket.Send(msg.Data.GetBuffer(), 0, (int)msg.Data.Position, SocketFlags.None);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // job will be killed; let's just exit the function
            }
            catch (Exception e)
            {
                // Messages not yet dequeued stay in the queue after a failure; the lock is
                // released as the exception leaves it.
                if (OnConnectionFail != null)
                {
                    NetworkConnectionArgs args = new NetworkConnectionArgs(e);
                    OnConnectionFail(this, args);
                }
            }
        }

        void ReceivingMsg()
        {
            // The exit event is checked between frames and while GetIcoming waits for one; reading
            // a frame that has begun blocks on the socket.
            while (!m_RecvThreadExitEvent.WaitOne(10, false))
            {
                // Each accepted frame starts a new ProcessMsg thread. Because each thread drains
                // the whole queue under the lock, a later thread may find the queue already empty.
                if (GetIcoming())
                {
                    Thread thr = new Thread(ProcessMsg);
                    thr.Start();
                }
            }
            m_EndRecvThreadsEvent.Set();
        }

        /// <summary>
        /// Loops because Receive may return fewer bytes than asked; it returns only once exactly
        /// len bytes sit in dest from index 0.
        /// </summary>
        void ReadSockData(Socket sock, int len, byte[] dest)
        {
            int start = 0;
            while (start < len)
            {
                int n = sock.Receive(dest, start, len - start, SocketFlags.None);
                // The server closed the connection: a lost connection, as a reset is.
                if (n == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                start += n;
            }
        }

        /// <summary>
        /// Discards len bytes through a buffer of at most 4096 bytes, so an oversized frame is
        /// passed over without allocating its full size; a len of 0 reads nothing.
        /// </summary>
        void SkipSockData(Socket sock, int len)
        {
            byte[] buf = new byte[Math.Min(len, 4096)];
            while (len > 0)
            {
                int n = Math.Min(len, buf.Length);
                ReadSockData(sock, n, buf);
                len -= n;
            }
        }
        /// <summary>
        /// Reads one frame and returns true only when a message was queued. The 4-byte length field
        /// counts the type and command type fields plus the payload, but not itself.
        /// </summary>
        bool GetIcoming()
        {
            bool result = false;
            try
            {
                byte[] b1 = new byte[4];
                byte[] b2 = new byte[4];
                const int INTSIZE = 4;
                const int MAX_MSG_LEN = 500000; //should be the length of the bigest picture we can receive 
                // Waits a while only, so ReceivingMsg still sees the exit event of a graceful close.
                if (!m_clnSocket.Poll(300000, SelectMode.SelectRead))
                    return false;
                ReadSockData(m_clnSocket, INTSIZE, b1);
                int iLenMsg = Bytes2Int(b1);

                ReadSockData(m_clnSocket, INTSIZE, b2);
                int iType = Bytes2Int(b2);

                ReadSockData(m_clnSocket, INTSIZE, b2);
                int iCommandType = Bytes2Int(b2);

                // For a length field of 20, 20 - 8 = 12 payload bytes follow. A field below 8
                // returns false after the 12 header bytes, with nothing more read.
                int realLength = iLenMsg - (2 * INTSIZE);
                if (realLength < 0)
                    return false;
                // Frames of 500000 or more are still read and then dropped, so the stream stays
                // aligned on the next frame.
                if (iLenMsg >= MAX_MSG_LEN)
                {
                    SkipSockData(m_clnSocket, realLength);
                    return false;
                }
                byte[] message = new byte[realLength];
                ReadSockData(m_clnSocket, realLength, message);

                Message msg = new Message(iType, iCommandType, message);
                // Under the lock ProcessMsg dequeues with.
                lock (m_qInMsg.SyncRoot)
                    m_qInMsg.Enqueue(msg);
                // Adds the length field, so the 4-byte prefix itself is not counted.
                m_iBytesRecv += iLenMsg;
                result = true;
            }
            catch (OverflowException)
            {
            }
            catch (OutOfMemoryException)
            {
            }
            catch (ThreadAbortException)
            {
                // close connection requested; let's just get out of the function now
            }
            catch (Exception e)
            {
                // something went wrong so we have to warn all other listeners
                // about the error. The socket is broken, so the receive loop ends.
                m_RecvThreadExitEvent.Set();
                if (OnConnectionFail != null)
                {
                    OnConnectionFail(this, new NetworkConnectionArgs(e));
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on its own short-lived thread. Exceptions are caught per message, so one failing
        /// handler does not stop the rest of the queue from being drained.
        /// </summary>
        void ProcessMsg()
        {
            lock (m_qInMsg.SyncRoot)
            {
                while (m_qInMsg.Count > 0)
                {
                    Message msg = (Message)m_qInMsg.Dequeue();
                    try
                    {
                        // Messages of this command type go to the handler singleton and never
                        // reach OnNewMessage subscribers.
                        if (msg.CommandType == (int)NetCommandType.YahooCommand)	// from yahoo
                            Handlers.YahooHandler.Instance.ProcessMessage(msg);
                        else if (OnNewMessage != null)
                        {
                            NetworkMessageArgs args = new NetworkMessageArgs(msg);
                            OnNewMessage(this, args);
                        }
                    }
                    catch (Exception)
                    {
                        // well... nothing to do here
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first 4 bytes as a big-endian int: 00 00 01 02 gives 258. A first byte of 0x80
        /// or more gives a negative value, which GetIcoming rejects as below 8.
        /// </summary>
        private static int Bytes2Int(byte[] aBytes)
        {
            int intValue = 0;
            for (int i = 0; i < 4; i++)
            {
                intValue <<= 8;
                intValue |= (0xFF & aBytes[i]);
            }
            return intValue;
        }

        /// <summary>
        /// Inverse of Bytes2Int, most significant byte first: 258 becomes 00 00 01 02.
        /// </summary>
        private static byte[] Int2Bytes(int number)
        {
            byte[] b = new byte[4];
            for (int i = 3; i >= 0; i--)
            {
                b[i] = (byte)number;
                number >>= 8;
            }
            return b;
        }
    }
}
