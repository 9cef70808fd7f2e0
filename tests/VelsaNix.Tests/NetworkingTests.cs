/*
 * Drives the networking singleton against a real loopback TCP peer and checks the byte layout of
 * frames in both directions, then tests the big-endian serializer and the Base64 helper without
 * any socket. Open binds a listener on a free loopback port, points the shared CNetwork instance
 * at it, connects, and hands back the accepted peer socket. Each socket test then writes or reads
 * raw frames on that peer and always closes the connection in finally, because the same instance
 * serves the next test. Read gathers an exact byte count, because one Receive may return less.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VelsaNix.Networking;
using VelsaNix.Tests.Support;
using VelsaNix.Utilities;
using Xunit;

namespace VelsaNix.Tests
{
    /// <summary>
    /// Framing of CNetwork against a loopback socket, the serializer and the login's Base64.
    /// CNetwork is one instance per process, so its tests run in one collection.
    /// </summary>
    [Collection("CNetwork")]
    public class NetworkingTests
    {
        #region helpers
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back from LocalEndpoint before
        /// connecting. The listener stops right after its one accept, so only this connection is
        /// served. The five-second receive timeout makes a missing frame fail the test instead of
        /// hanging it.
        /// </summary>
        private static Socket Open(out CNetwork net)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Every test here gets this same object back, so any connection one test leaves open
            // is seen by the next.
            net = CNetwork.GetInstance(NetworkInstance.Velsanix);
            net.InitConnection(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, false);
            net.Connect();
            // AcceptSocket blocks until a client arrives, so Connect must already have run on this
            // thread.
            Socket peer = listener.AcceptSocket();
            listener.Stop();
            peer.ReceiveTimeout = 5000;
            return peer;
        }

        /// <summary>
        /// Loops until exactly len bytes have arrived, since TCP may split a frame across several
        /// Receive calls. With the timeout set in Open, a short frame throws instead of blocking
        /// forever.
        /// </summary>
        private static byte[] Read(Socket sock, int len)
        {
            byte[] buf = new byte[len];
            int k = 0;
            while (k < len)
                k += sock.Receive(buf, k, len - k, SocketFlags.None);
            return buf;
        }
        #endregion

        [Fact]
        public void SendMessage_WritesLengthTypeCommandTypeAndPayload()
        {
            CNetwork net;
            using (Socket peer = Open(out net))
            {
                try
                {
                    // Type 3 and command type 2; WriteString appends the two-character payload to
                    // the message's own Data stream.
                    Message msg = new Message(3, 2);
                    SerializerHelper.WriteString("hi", msg.Data);
                    net.SendMessage(msg);

                    // The header is three big-endian ints: length, type and command type. A length
                    // of 16 is the 8-byte payload plus 8 for type and command type, so the length
                    // field does not count itself.
                    MemoryStream head = new MemoryStream(Read(peer, 12));
                    Assert.Equal(8 + 8, SerializerHelper.ReadInt(head));
                    Assert.Equal(3, SerializerHelper.ReadInt(head));
                    Assert.Equal(2, SerializerHelper.ReadInt(head));
                    // String layout: a 4-byte count of 2 characters, then each character as two
                    // big-endian bytes.
                    Assert.Equal(new byte[] { 0, 0, 0, 2, 0, (byte)'h', 0, (byte)'i' }, Read(peer, 8));

                    // A graceful close ends while the server sends nothing.
                    Thread close = new Thread(() => net.CloseConnection(false)) { IsBackground = true };
                    close.Start();
                    // Join returns false if the graceful close is still blocked after five
                    // seconds. The thread is a background thread, so a stuck close cannot keep the
                    // process alive.
                    Assert.True(close.Join(5000));
                }
                finally
                {
                    // The forced close also runs when an assertion throws, which leaves the shared
                    // instance free for the next test.
                    net.CloseConnection(true);
                }
            }
        }

        [Fact]
        public void IncomingFrame_IsRaisedAsOnNewMessage()
        {
            CNetwork net;
            using (Socket peer = Open(out net))
            {
                try
                {
                    Message got = null;
                    ManualResetEvent done = new ManualResetEvent(false);
                    // The handler is raised from the receiving side, so it stores the message and
                    // signals the event instead of the test polling got.
                    net.OnNewMessage += delegate(object sender, NetworkMessageArgs e)
                    {
                        got = e.Message;
                        done.Set();
                    };

                    MemoryStream frame = new MemoryStream();
                    // Length 12 is 8 for type and command type plus the 4-byte int payload,
                    // following the same rule the send test checks.
                    SerializerHelper.WriteInt(8 + 4, frame);
                    SerializerHelper.WriteInt(1097, frame);
                    SerializerHelper.WriteInt(77, frame);
                    SerializerHelper.WriteInt(-42, frame);
                    peer.Send(frame.ToArray());

                    Assert.True(done.WaitOne(5000));
                    Assert.Equal(1097, got.Type);
                    Assert.Equal(77, got.CommandType);
                    // Reading -42 straight away shows that the delivered message's Data stream is
                    // positioned at the payload.
                    Assert.Equal(-42, SerializerHelper.ReadInt(got.Data));

                    // The server closes: the receive loop reports the loss once, not again and again.
                    int fails = 0;
                    // Only calls made on the private receive thread, read by reflection, are
                    // counted. Reports from other threads, such as the close in finally, do not
                    // affect the count.
                    net.OnConnectionFail += delegate { if (Thread.CurrentThread == App.Field<Thread>(net, "m_RecvThread")) Interlocked.Increment(ref fails); };
                    peer.Shutdown(SocketShutdown.Both);
                    // Half a second gives a receive loop that keeps failing time to report many
                    // times; the count must still be exactly 1.
                    Thread.Sleep(500);
                    Assert.Equal(1, fails);
                }
                finally
                {
                    net.CloseConnection(true);
                }
            }
        }

        [Fact]
        public void Serializer_RoundTripsEveryFieldKind()
        {
            MemoryStream ms = new MemoryStream();
            SerializerHelper.WriteString("Xin chào", ms);
            SerializerHelper.WriteString("", ms);
            // A null string is written so that it reads back as empty, as the third ReadString
            // below expects.
            SerializerHelper.WriteString(null, ms);
            SerializerHelper.WriteInt(-123456, ms);
            SerializerHelper.WriteLong(-9876543210L, ms);
            SerializerHelper.WriteBoolean(true, ms);
            SerializerHelper.WriteBoolean(false, ms);
            SerializerHelper.WriteBytes(new byte[] { 1, 200, 3 }, ms);
            ms.Position = 0;

            Assert.Equal("Xin chào", SerializerHelper.ReadString(ms));
            Assert.Equal("", SerializerHelper.ReadString(ms));
            Assert.Equal("", SerializerHelper.ReadString(ms));
            Assert.Equal(-123456, SerializerHelper.ReadInt(ms));
            Assert.Equal(-9876543210L, SerializerHelper.ReadLong(ms));
            Assert.True(SerializerHelper.ReadBoolean(ms));
            Assert.False(SerializerHelper.ReadBoolean(ms));
            Assert.Equal(new byte[] { 1, 200, 3 }, SerializerHelper.ReadBytes(ms));
            // Position equal to Length proves that each reader consumed exactly what its writer
            // produced, with no bytes left over.
            Assert.Equal(ms.Length, ms.Position);
        }

        [Fact]
        public void Serializer_IntIsBigEndian()
        {
            MemoryStream ms = new MemoryStream();
            // 0x01020304 comes out most significant byte first: 1, 2, 3, 4.
            SerializerHelper.WriteInt(0x01020304, ms);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ms.ToArray());
        }

        [Fact]
        public void Serializer_StringLongerThanDataReadsNull()
        {
            MemoryStream ms = new MemoryStream();
            // A count of 5 characters is followed by only one character, so ReadString runs out of
            // data and gives null rather than a partial string.
            SerializerHelper.WriteInt(5, ms);
            SerializerHelper.WriteChar('a', ms);
            ms.Position = 0;
            Assert.Null(SerializerHelper.ReadString(ms));
        }

        [Fact]
        public void Base64_EncodesUtf8AndDecodesBack()
        {
            Assert.Equal("bWluaA==", Base64.toBase64("minh"));
            // The round trip uses non-ASCII text, so it holds only if encoding and decoding use
            // the same byte encoding.
            Assert.Equal("mật khẩu", Base64.fromBase64(Base64.toBase64("mật khẩu")));
        }
    }
}
