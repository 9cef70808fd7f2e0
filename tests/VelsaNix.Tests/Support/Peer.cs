using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VelsaNix.Networking;
using VelsaNix.Utilities;

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// A second user on a raw socket, speaking the program's framing with its own Message and
    /// SerializerHelper: int32 length (8 + payload), int32 type, int32 command type, payload.
    /// Received frames are queued; Expect takes the first one of a type/command.
    /// </summary>
    public class Peer : IDisposable
    {
        #region Fields
        private readonly Socket m_Socket;
        private readonly Thread m_Reader;
        private readonly List<Message> m_Frames = new List<Message>();
        private readonly object m_SendLock = new object();
        #endregion

        public string User { get; private set; }
        public bool Closed { get; private set; }

        public Peer(int port)
        {
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_Socket.Connect(IPAddress.Loopback, port);
            m_Reader = new Thread(ReadLoop);
            m_Reader.IsBackground = true;
            m_Reader.Start();
        }

        /// <summary>Connects and logs in with (1027,13): b64 user, b64 password, status, "", checksum. True on LOGIN_OK (-5,1).</summary>
        public static Peer LoggedIn(int port, string user, string password, int status = 1, int checksum = -1)
        {
            Peer p = new Peer(port);
            if (!p.Login(user, password, status, checksum))
                throw new InvalidOperationException("peer login failed: " + user);
            return p;
        }

        public bool Login(string user, string password, int status = 1, int checksum = -1)
        {
            User = user;
            Send(0x0403, 13, Base64.toBase64(user), Base64.toBase64(password), status, "", checksum);
            Message m = ExpectAny(10000, new[] { -5, 1 }, new[] { -1, 1 });
            return m != null && m.Type == -5;
        }

        #region Sending
        /// <summary>Sends a message whose fields are written in order: string, int, short, byte, bool, long, byte[].</summary>
        public void Send(int type, int cmd, params object[] fields)
        {
            Message msg = new Message(type, cmd);
            foreach (object f in fields)
            {
                if (f is string) SerializerHelper.WriteString((string)f, msg.Data);
                else if (f is int) SerializerHelper.WriteInt((int)f, msg.Data);
                else if (f is short) SerializerHelper.WriteShort((short)f, msg.Data);
                else if (f is byte) SerializerHelper.WriteByte((byte)f, msg.Data);
                else if (f is bool) SerializerHelper.WriteBoolean((bool)f, msg.Data);
                else if (f is long) SerializerHelper.WriteLong((long)f, msg.Data);
                else if (f is byte[]) SerializerHelper.WriteBytes((byte[])f, msg.Data);
                else throw new ArgumentException("field type " + f.GetType());
            }
            Send(msg);
        }

        public void Send(Message msg)
        {
            MemoryStream frame = new MemoryStream();
            SerializerHelper.WriteInt(msg.MessageLength, frame);
            SerializerHelper.WriteInt(msg.Type, frame);
            SerializerHelper.WriteInt(msg.CommandType, frame);
            frame.Write(msg.Data.GetBuffer(), 0, (int)msg.Data.Position);
            lock (m_SendLock)
                m_Socket.Send(frame.ToArray());
        }

        /// <summary>Chat (3,2): from, to, content.</summary>
        public void Chat(string to, string text)
        {
            Send(3, 2, User, to, text);
        }

        public void Logout()
        {
            Send(43, 2);
        }
        #endregion

        #region Receiving
        /// <summary>
        /// Waits (pumping the program's UI) for the first queued frame of this type and command,
        /// removes and returns it with Data at the start of its payload; null on timeout.
        /// </summary>
        public Message Expect(int type, int cmd, int timeout = 10000)
        {
            return ExpectAny(timeout, new[] { type, cmd });
        }

        private Message ExpectAny(int timeout, params int[][] kinds)
        {
            Message found = null;
            App.WaitFor(delegate
            {
                lock (m_Frames)
                {
                    found = m_Frames.Find(m => Array.Exists(kinds, k => k[0] == m.Type && k[1] == m.CommandType));
                    if (found != null) m_Frames.Remove(found);
                }
                return found != null;
            }, timeout);
            return found;
        }

        /// <summary>Frames received and not yet taken.</summary>
        public List<Message> Pending
        {
            get { lock (m_Frames) return new List<Message>(m_Frames); }
        }

        /// <summary>Drops every queued frame.</summary>
        public void Clear()
        {
            lock (m_Frames) m_Frames.Clear();
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    MemoryStream head = new MemoryStream(Read(12));
                    int length = SerializerHelper.ReadInt(head);
                    int type = SerializerHelper.ReadInt(head);
                    int cmd = SerializerHelper.ReadInt(head);
                    Message m = new Message(type, cmd, Read(length - 8));
                    lock (m_Frames) m_Frames.Add(m);
                }
            }
            catch (Exception)
            {
                Closed = true;
            }
        }

        private byte[] Read(int len)
        {
            byte[] buf = new byte[len];
            int k = 0;
            while (k < len)
            {
                int n = m_Socket.Receive(buf, k, len - k, SocketFlags.None);
                if (n <= 0) throw new IOException("closed");
                k += n;
            }
            return buf;
        }
        #endregion

        public void Dispose()
        {
            try { m_Socket.Close(); }
            catch (Exception) { }
        }
    }
}
