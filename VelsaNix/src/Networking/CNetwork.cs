using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using VelsaNix.Handlers;

using GDIPlusLib.ConManager;
using System.Windows.Forms;

namespace VelsaNix.Networking
{
	/// <summary>
	/// Mỗi instance của lớp này sẽ quản lý một tập thread xử lý gửi và nhận dữ liệu
	/// thông qua một socket đã thiết lập trước đó.
	/// </summary>
	public class CNetwork
	{
		#region DELEGATE

		/// <summary>
		/// Yêu cầu kết nối bị thất bại.
		/// </summary>
		public delegate void OnNetworkConnectionEvent(object sender, NetworkConnectionArgs e);

		/// <summary>
		/// Có dữ liệu mới nhận được tại kết nối này.
		/// </summary>
		public delegate void OnNewMessageEvent(Object sender, NetworkMessageArgs e);

		#endregion DELEGATE

		/*******************************************
		 * member fields
		 *******************************************/

		private bool m_bIsConnected = false;
		private bool m_bUseGZIP = false;

		// biến thể hiện cho đối tượng queue của các message gửi đi
		private readonly Queue m_qOutMsg = new Queue();
		// biến thể hiện cho đối tượng queue của các message nhận vào
		private readonly Queue m_qInMsg = new Queue();

		private Socket m_clnSocket = null;
		private readonly AutoResetEvent m_SendThreadExitEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent m_RecvThreadExitEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent m_SendMsgEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent m_EndSendThreadsEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent m_EndRecvThreadsEvent = new AutoResetEvent(false);

		private int m_iBytesSend;
		private int m_iBytesRecv;
		private IPEndPoint m_ServerAddr;
		private readonly NetworkInstance m_Index;

		#region EVENT HANDLERS

		private OnNewMessageEvent m_NewMessageHandler;
		private OnNetworkConnectionEvent m_ConnectionFailHandler;
		private OnNetworkConnectionEvent m_DisconnectErrorHandler;

		/// <summary>
		/// Có dữ liệu mới tại kết nối này.
		/// </summary>
		public event OnNewMessageEvent OnNewMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_NewMessageHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_NewMessageHandler -= value; }
		}

		/// <summary>
		/// Yêu cầu thiết lập kết nối bị thất bại, lý do thất bại có thể đọc trong
		/// NetworkConnectionArgs.InnerException.
		/// </summary>
		public event OnNetworkConnectionEvent OnConnectionFail
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_ConnectionFailHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_ConnectionFailHandler -= value; }
		}

		/// <summary>
		/// Kết nối bị ngắt do lỗi, lý do lỗi có thể đọc trong NetworkConnectionArgs.InnerException.
		/// </summary>
		public event OnNetworkConnectionEvent OnDisconnectError
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_DisconnectErrorHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_DisconnectErrorHandler -= value; }
		}

		
		#endregion EVENT HANLDERS


		#region PROPERTY
		
		/// <summary>
		/// Nếu true, kết nối ở trạng thái đã kết nối, nếu không là false.
		/// </summary>
		public bool IsConnected
		{
			get { return m_bIsConnected; }
		}

		/// <summary>
		/// Trả vê số bytes đã gửi.
		/// </summary>
		public int SentBytes
		{
			get { return m_iBytesSend; }
		}

		/// <summary>
		/// Trả về số bytes đã nhận.
		/// </summary>
		public int ReceivedBytes
		{
			get { return m_iBytesRecv; }
		}

		/// <summary>
		/// Cho biết server address
		/// </summary>
		public IPEndPoint ServerAddress
		{
			get { return m_ServerAddr; }
			set { m_ServerAddr = value; }
		}

		/// <summary>
		/// Cho biết có sử dụng cơ chế nén dữ liệu GZIP-ZLIB hay không
		/// </summary>
		public bool IsUseGZIP
		{
			get { return m_bUseGZIP; }
			set { m_bUseGZIP = value; }
		}

		/// <summary>
		/// Trả về queue chứa các message gửi đi.
		/// </summary>
		public Queue MsgOutQueue
		{
			get { return m_qOutMsg; }
		}

		/// <summary>
		/// Trả về queue chứa các message nhận đến.
		/// </summary>
		public Queue MsgInQueue
		{
			get { return m_qInMsg; }
		}

		#endregion PROPERTY

		#region CONSTRUCTOR

		/// <summary>
		/// Hàm dựng được bảo vệ, để đảm bảo lớp singleton
		/// </summary>
		protected CNetwork(NetworkInstance index)
		{
			m_Index = index;
		}

		private static readonly Dictionary<NetworkInstance, CNetwork> m_InstCollection
			= new Dictionary<NetworkInstance, CNetwork>();
		
		public static CNetwork GetInstance(NetworkInstance index)
		{
			if (!m_InstCollection.ContainsKey(index))
				m_InstCollection[index] = new CNetwork(index);
			return m_InstCollection[index];
		}

		#endregion CONSTRUCTOR

		#region RUNTIME METHOD

		/// <summary>
		/// Thiết lập kết nối.
		/// </summary>
		/// <param name="addr">địa chỉ IP server.</param>
		/// <param name="iPort">cổng kết nối đến trên server.</param>
		public void InitConnection(IPAddress addr, int iPort, bool useGZIP)
		{
			m_ServerAddr = new IPEndPoint(addr, iPort);
			m_bUseGZIP = useGZIP;
		}

		/// <summary>
		/// Hàm xử lý gửi message cho thread gửi message,
		/// bỏ message vào queue để gửi cho thread gửi.
		/// </summary>
		/// <param name="msg">gói cần gửi.</param>
		public void SendMessage( Message msg )
		{
			lock( m_qOutMsg.SyncRoot )
			{
				m_qOutMsg.Enqueue(msg);
				m_SendMsgEvent.Set();
			}
		}

		#region Connect Handler

		private static void TryGPRSConnection()
		{
			try
			{
				ConnectionManager connMgr = new ConnectionManager();
				DestinationInfoCollection destinations = connMgr.EnumDestinations();
				foreach(DestinationInfo destination in destinations)
				{
					bool isConnected = false;
					int countConnection = 0;
					while(connMgr.Status != ConnectionStatus.Connected && countConnection < 3)
					{
						connMgr.Connect(destination.guid, true, ConnectionMode.Foreground);
						++countConnection;
						if (connMgr.Status == ConnectionStatus.Connected)
						{
							isConnected = true;
							break;
						}
						System.Threading.Thread.Sleep(500);
						Application.DoEvents();
					}
					if (isConnected) break;
				}
			}
			catch (System.Exception e)
			{
                Debug.WriteLine("Error when establish GPRS connection!\n" + e);
			}
		}

		/// <summary>
		/// Hàm thiết lập kết nối bao gồm khởi tạo socket kết nối và các thread xử lý gửi nhận.
		/// </summary>
		public bool Connect()
		{
			if (true == m_bIsConnected)
				return false;
			m_clnSocket = new Socket(m_ServerAddr.AddressFamily,
									 SocketType.Stream,
									 ProtocolType.Tcp);
			bool blnConnectSuccessful;
			try
			{
				m_clnSocket.Connect(m_ServerAddr);
				blnConnectSuccessful = true;
			}
			catch (SocketException)
			{
				TryGPRSConnection();
				blnConnectSuccessful = false;
			}
			if (!blnConnectSuccessful)
			{
				m_clnSocket = new Socket(m_ServerAddr.AddressFamily,
										 SocketType.Stream,
										 ProtocolType.Tcp);
				m_clnSocket.Connect(m_ServerAddr);
			}

			m_SendThread = new Thread(this.SendingMsg);
			m_SendThread.IsBackground = true;
			m_SendThread.Start();

			m_RecvThread = new Thread(this.ReceivingMsg);
			m_RecvThread.IsBackground = true;
			m_RecvThread.Start();
			
			m_bIsConnected = true;
			m_iBytesRecv = m_iBytesSend = 0;

			return true;
		}

		private Thread m_SendThread;

		private Thread m_RecvThread;

		/// <summary>
		/// Đóng kết nối, chị hàm này mới cho kết nối mới.
		/// </summary>
		/// <param name="abort">True, đóng ngay, false, đóng sau khi xử lý hết queue.</param>
		/// <returns></returns>
		public bool CloseConnection(bool abort)
		{
			if (m_bIsConnected == false)
				return false;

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
			catch (Exception e)
			{
				if (m_DisconnectErrorHandler != null)
				{
					NetworkConnectionArgs evt = new NetworkConnectionArgs(e);
					m_DisconnectErrorHandler(this, evt);
				}
			}
			finally
			{
				m_qInMsg.Clear();
				m_qOutMsg.Clear();

				m_SendThreadExitEvent.Reset();
				m_RecvThreadExitEvent.Reset();
				m_SendMsgEvent.Reset();
				m_EndSendThreadsEvent.Reset();
				m_EndRecvThreadsEvent.Reset();

				m_ConnectionFailHandler = null;
				m_DisconnectErrorHandler = null;
				m_NewMessageHandler = null;

				m_bIsConnected = false;
				m_InstCollection.Remove(m_Index);
				GC.Collect();
			}
			return true;
		}

		#endregion Connect Handler

		#region SEND

		private void SendingMsg()
		{
			while (!m_SendThreadExitEvent.WaitOne(0, false))
			{
				if (m_SendMsgEvent.WaitOne(300, false))
					SendOutgoing();
			}
			m_EndSendThreadsEvent.Set();
			System.Diagnostics.Debug.WriteLine("sending exited!");
		}

		/// <summary>
		/// Thực hiện gửi data. Nếu gửi bị lỗi, hàm sẽ ném ra exception.
		/// </summary>
		private void SendOutgoing()
		{
			try
			{
				// khoá queue lại đẻ không có thread nào khác sửa dụng queue trong lúc này
				lock( m_qOutMsg.SyncRoot )
				{
					while ( m_qOutMsg.Count > 0 )
					{
						long iTimeStart = DateTime.Today.Ticks;
						Message msg = (Message) m_qOutMsg.Dequeue();
						
						m_iBytesSend += msg.MessageLength;
						byte[] bLen = Int2Bytes( msg.MessageLength );
						long iTimeUsed = DateTime.Today.Ticks - iTimeStart;
						if (iTimeUsed < TIME_PER_MESS)
							Thread.Sleep(TIME_PER_MESS - (int)iTimeUsed);
						int r = m_clnSocket.Send( bLen, bLen.GetLength(0),
							SocketFlags.None );

						// Gửi type
						SerializerHelper.WriteInt( msg.Type, m_clnSocket );
						// Gửi commandtype
						SerializerHelper.WriteInt( msg.CommandType, m_clnSocket );
						m_clnSocket.Send(msg.Data.GetBuffer(),0,(int)msg.Data.Position,SocketFlags.None);
					}
				} // the end of the lock
			}
			catch (ThreadAbortException)
			{
				Debug.WriteLine("TheadAbort!!!");
			}
			catch (Exception e)
			{
				if (m_ConnectionFailHandler != null)
				{
					NetworkConnectionArgs evt = new NetworkConnectionArgs(e);
					m_ConnectionFailHandler(this, evt);
				}
			}
		}

		#endregion //SEND

		#region RECEIVE

		private void ReceivingMsg()
		{
			while (!m_RecvThreadExitEvent.WaitOne(10, false))
			{
				if (GetIcoming())
				{
					Thread loadThread = new Thread(this.ProcessMsg);
					loadThread.Start();
				}
			}
			m_EndRecvThreadsEvent.Set();
			System.Diagnostics.Debug.WriteLine("Receiving exited!");
		}

		private void ReadSockData(Socket sock , int len, byte[] dest)
		{
			int k = 0;
			while (k < len) {
				int n = sock.Receive(dest, k, len - k, SocketFlags.None);
				// The server closed the connection: a lost connection, as a reset is.
				if (n == 0)
					throw new SocketException((int)SocketError.ConnectionReset);
				k += n;
			}
		}

		private byte[] ReadSockBody(Socket sock, int len)
		{
			if (len < 0)
				throw new OverflowException();
			byte[] chunk = new byte[Math.Min(len, 4096)];
			MemoryStream ms = new MemoryStream(chunk.Length);
			int remaining = len;
			while (remaining > 0)
			{
				int n = Math.Min(remaining, chunk.Length);
				ReadSockData(sock, n, chunk);
				ms.Write(chunk, 0, n);
				remaining -= n;
			}
			return ms.ToArray();
		}

		/// <summary>
		/// Nhận dữ liệu từ kết nối và thực hiện decoding.
		/// </summary>
		private bool GetIcoming()
		{
			bool result = false;
			try
			{
				// Waits a while only, so ReceivingMsg still sees the exit event of a graceful close.
				if (!m_clnSocket.Poll(300000, SelectMode.SelectRead))
					return false;

				// message length
				byte[] cLen = new byte[4];
				// fields msg.type and msg.commandType
				byte[] iTemp = new byte[4];

				int iIntSize = 4;
				
				// nhận 4 byte đầu tiên, nếu không read được là bị exception
				ReadSockData(m_clnSocket, 4, cLen);

				int iMsgLen = Bytes2Int(cLen);

				Debug.WriteLine("MsgLen: " + iMsgLen);

				// decode Type
				ReadSockData(m_clnSocket, iIntSize, iTemp);

				int iMsgType = Bytes2Int(iTemp);
				
				// decode CommandType
				ReadSockData(m_clnSocket, iIntSize, iTemp);

				int iCmdType = Bytes2Int(iTemp);

				Debug.WriteLine("type: " + iMsgType);
				Debug.WriteLine("cmdType: " + iCmdType);

				// Số byte còn lại phải đọc ở đây
				int iDataLen = iMsgLen - 2 * iIntSize;
				Debug.WriteLine("iDataLen: " + iDataLen);

				// thực hiện nhận thân gói tin
				byte[] data = ReadSockBody(m_clnSocket, iDataLen);
				Message m = new Message(iMsgType, iCmdType, data);

				// enqueue, under the lock ProcessMsg dequeues with
				lock (m_qInMsg.SyncRoot)
					m_qInMsg.Enqueue(m);

				// tính toán số bytes đã nhận
				if (iMsgLen < 500000)
				{
					m_iBytesRecv += iMsgLen;
					result = true;
				}
			}
			catch (OverflowException e)
			{
				Debug.WriteLine("OverflowException: " + e);
			}
			catch (OutOfMemoryException e)
			{
				Debug.WriteLine("OverflowException: " + e);
			}
			// An abort from CloseConnection (ServerIPComing reconnecting, logout) is no lost connection.
			catch (Exception e) when (!(e is ThreadAbortException))
			{
				// The socket is broken: reading it again fails again, so the receive loop ends.
				m_RecvThreadExitEvent.Set();
				if (m_ConnectionFailHandler != null)
					m_ConnectionFailHandler(this, new NetworkConnectionArgs(e));
			}
			return result;
		}

		#endregion RECEIVE

		private const int MSG_LEN = 4;
		private const int TIME_PER_MESS = 50;

		#region processor

		/// <summary>
		/// Xử lí từng gói tin sau khi được dùng xong.
		/// </summary>
		private void ProcessMsg()
		{
			lock(m_qInMsg.SyncRoot)
			{
				while (m_qInMsg.Count > 0)
				{
					Message msg = (Message)m_qInMsg.Dequeue();
					try
					{

						// đặc biệt xử lí các message về yahoo trước
						if (msg.CommandType == (int)NetCommandType.YahooCommand)
						{
							YahooHandler.Instance.ProcessMessage(msg);
						}
						else if (m_NewMessageHandler != null)
						{
							NetworkMessageArgs e = new NetworkMessageArgs(msg);
							m_NewMessageHandler(this, e);
							if (false == e.IsSolved)
							{
								Debug.WriteLine(msg);
							}
						}
					}
					catch(Exception e)
					{
						Debug.WriteLine(e.Message);
					}
				}
			}
		}

		#endregion //processor

		#endregion

		#region METHOD UTILITY

		private static int Bytes2Int(byte[] aBytes)
		{
			int res = 0;
			for (int i = 0; i < 4; i++)
			{
				res <<= 8;
				res = res | ((2 * 128 - 1) & aBytes[i]);
			}
			return res;
		}

		private static byte[] Int2Bytes(int number)
		{
			byte[] r = new byte[4];
			// chứa chuỗi byte tương ứng ngược với số 
			for (int i = 3; i >= 0; --i)
			{
				r[i] = (byte)number;
				number = number >> 8;
			}
			return r;
		}

		#endregion METHOD UTILITY
	}
}
