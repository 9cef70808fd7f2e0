// Stand-in for the Velsanix chat network's server, which cannot be had. It speaks the client's
// framing (int32 big-endian length = 8 + payload, int32 Type, int32 CommandType, payload) and the
// field encoding of the client's own Networking/Message.cs and SerializerHelper.cs (compiled by link),
// and does the work of the server for the client's messages: dispatcher, login, register, presence,
// buddy lists and groups, chat and offline messages, friend requests, blacklist, profile and search.
// Areas (conference, dating, caro, yahoo, services) live in Server.*.cs through the partial hooks.
// The add-friend numbers are not in the client's first code: they are the program's own choice,
// made once in VelsaNix/src/Handlers/Commands.cs and used here the same way:
// CommandType 1001 (MessageType.ADD_FRIEND), REQ_ADD_ME 1009, R_ADD_FRIEND 1010, ONLINE_CHANGE 1023,
// R_BUDDY_LIST 1026; the client sends its request as (1009,1002) and its answer as (1010,1001).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Message numbers (shared with the client)
		// CommandTypes the client reads: ChatHandler 1, YahooHandler 2, DatingHandler 3,
		// ConferenceHandler 1000, AddFriendHandler 1001.
		public const int CMD_CHAT = 1;
		public const int CMD_ADD_FRIEND = 1001;
		public const int ADD_FRIEND_REQUEST = 1009;   // client -> server (cmd 1002), server -> client REQ_ADD_ME (cmd 1001)
		public const int ADD_FRIEND_RESPONSE = 1010;  // client -> server (cmd 1001), server -> client R_ADD_FRIEND (cmd 1001)
		public const int ONLINE_CHANGE = 1023;
		public const int R_BUDDY_LIST = 1026;
		/// <summary>Rows per search result page (VelsanixSearchPage shows ten per page).</summary>
		public const int SEARCH_PAGE_SIZE = 10;
		#endregion

		#region Session
		public class Session
		{
			public Socket Socket;
			/// <summary>Logged-in user (lower case), null before login.</summary>
			public string User;
			public bool Invisible;
			public string StatusText = "";
			public readonly object SendLock = new object();
			/// <summary>Last search result (user names), for SearchNext.</summary>
			public List<string> SearchResult = new List<string>();

			public Session(Socket socket)
			{
				Socket = socket;
			}

			/// <summary>Writes one frame: length (8 + payload), Type, CommandType, payload.</summary>
			public void Send(Message m)
			{
				MemoryStream frame = new MemoryStream();
				SerializerHelper.WriteInt(m.MessageLength, frame);
				SerializerHelper.WriteInt(m.Type, frame);
				SerializerHelper.WriteInt(m.CommandType, frame);
				frame.Write(m.Data.GetBuffer(), 0, (int)m.Data.Position);
				try
				{
					lock (SendLock)
					{
						Socket.Send(frame.ToArray());
					}
				}
				catch (Exception ex)
				{
					Log("send to " + User + " failed: " + ex.Message);
				}
			}

			public override string ToString()
			{
				return User ?? "-";
			}
		}
		#endregion

		#region Fields
		private readonly int m_port;
		private readonly string m_dataFolder;
		private readonly Accounts m_accounts;
		private readonly List<Session> m_sessions = new List<Session>();
		private TcpListener m_listener;
		/// <summary>Guards accounts and sessions: handlers run one at a time.</summary>
		private readonly object m_lock = new object();
		#endregion

		#region Partial hooks for the area files
		partial void HandleConference(Session s, Message m, ref bool handled);
		partial void HandleDating(Session s, Message m, ref bool handled);
		partial void HandleCaro(Session s, Message m, ref bool handled);
		partial void HandleYahoo(Session s, Message m, ref bool handled);
		partial void HandleServices(Session s, Message m, ref bool handled);
		partial void OnLoggedIn(Session s);
		// Logout or lost connection, one hook per area (a partial method can have only one body).
		partial void OnLoggedOutConference(Session s);
		partial void OnLoggedOutDating(Session s);
		partial void OnLoggedOutCaro(Session s);
		partial void OnLoggedOutYahoo(Session s);
		partial void OnStatusChanged(Session s);
		#endregion

		public Server(int port, string dataFolder)
		{
			m_port = port;
			m_dataFolder = dataFolder;
			m_accounts = new Accounts(Path.Combine(dataFolder, Accounts.FILE_NAME));
		}

		#region Properties
		public int Port
		{
			get { return m_port; }
		}

		/// <summary>Folder of the data files (accounts.txt and the area files).</summary>
		public string DataFolder
		{
			get { return m_dataFolder; }
		}

		public Accounts Accounts
		{
			get { return m_accounts; }
		}

		/// <summary>Sessions of the logged-in users (a copy).</summary>
		public List<Session> OnlineSessions
		{
			get
			{
				lock (m_sessions)
				{
					return m_sessions.FindAll(delegate(Session x) { return x.User != null; });
				}
			}
		}
		#endregion

		#region Listener
		public void Start()
		{
			m_listener = new TcpListener(IPAddress.Loopback, m_port);
			m_listener.Start();
			Log("listening on 127.0.0.1:" + m_port + ", data in " + m_dataFolder);
			Thread t = new Thread(AcceptLoop);
			t.IsBackground = true;
			t.Start();
		}

		/// <summary>
		/// On exit ("quit" or Ctrl+C): every connection is reset (linger 0) as when the server goes down; the
		/// client notices a reset, not an orderly close.
		/// </summary>
		public void Stop()
		{
			m_listener.Stop();
			lock (m_sessions)
			{
				foreach (Session s in m_sessions)
				{
					try
					{
						s.Socket.LingerState = new LingerOption(true, 0);
						s.Socket.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void AcceptLoop()
		{
			while (true)
			{
				Socket socket = m_listener.AcceptSocket();
				Session s = new Session(socket);
				lock (m_sessions)
				{
					m_sessions.Add(s);
				}
				Thread t = new Thread(delegate() { ReadLoop(s); });
				t.IsBackground = true;
				t.Start();
			}
		}

		private void ReadLoop(Session s)
		{
			try
			{
				byte[] header = new byte[12];
				while (ReadFully(s.Socket, header, 12))
				{
					int length = Bytes2Int(header, 0);
					int type = Bytes2Int(header, 4);
					int cmd = Bytes2Int(header, 8);
					byte[] body = new byte[Math.Max(0, length - 8)];
					if (!ReadFully(s.Socket, body, body.Length))
						break;
					Message m = new Message(type, cmd, body);
					lock (m_lock)
					{
						try
						{
							Dispatch(s, m);
						}
						catch (Exception ex)
						{
							Log("  message type=" + m.Type + " cmd=" + m.CommandType + " failed: " + ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log("connection of " + s + ": " + ex.Message);
			}
			lock (m_lock)
			{
				DoLogout(s);
			}
			lock (m_sessions)
			{
				m_sessions.Remove(s);
			}
			try
			{
				s.Socket.Close();
			}
			catch
			{
			}
		}

		private static bool ReadFully(Socket socket, byte[] buffer, int count)
		{
			int got = 0;
			while (got < count)
			{
				int n = socket.Receive(buffer, got, count - got, SocketFlags.None);
				if (n <= 0)
					return false;
				got += n;
			}
			return true;
		}

		private static int Bytes2Int(byte[] b, int offset)
		{
			return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
		}
		#endregion

		#region Helpers for handlers
		public static void Log(string text)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
		}

		/// <summary>Online session of a user, null when offline.</summary>
		public Session FindSession(string user)
		{
			if (user == null)
				return null;
			user = user.ToLower();
			lock (m_sessions)
			{
				return m_sessions.Find(delegate(Session x) { return x.User == user; });
			}
		}

		/// <summary>Reads a string field; a missing or broken field reads as "" (never null).</summary>
		public static string ReadStr(Message m)
		{
			try
			{
				return SerializerHelper.ReadString(m.Data) ?? "";
			}
			catch
			{
				return "";
			}
		}

		/// <summary>Builds a message from fields: string, int, bool, long, short, byte, byte[], DateTime.</summary>
		public static Message Msg(int type, int cmd, params object[] fields)
		{
			Message m = new Message(type, cmd);
			foreach (object f in fields)
				Write(m, f);
			return m;
		}

		public static void Write(Message m, object f)
		{
			if (f == null || f is string)
				SerializerHelper.WriteString((string)f ?? "", m.Data);
			else if (f is int)
				SerializerHelper.WriteInt((int)f, m.Data);
			else if (f is bool)
				SerializerHelper.WriteBoolean((bool)f, m.Data);
			else if (f is long)
				SerializerHelper.WriteLong((long)f, m.Data);
			else if (f is short)
				SerializerHelper.WriteShort((short)f, m.Data);
			else if (f is byte)
				SerializerHelper.WriteByte((byte)f, m.Data);
			else if (f is byte[])
				SerializerHelper.WriteBytes((byte[])f, m.Data);
			else if (f is DateTime)
				SerializerHelper.WriteDateTime((DateTime)f, m.Data);
			else
				throw new ArgumentException("field type " + f.GetType());
		}

		/// <summary>Sends to a user if online; false when offline.</summary>
		public bool SendTo(string user, Message m)
		{
			Session s = FindSession(user);
			if (s == null)
				return false;
			s.Send(m);
			return true;
		}

		/// <summary>True when <paramref name="to"/> has <paramref name="from"/> on the blacklist.</summary>
		public bool IsBlocked(string from, string to)
		{
			Account a = m_accounts.Find(to);
			return a != null && from != null && a.Blacklist.Contains(from.ToLower());
		}

		/// <summary>Online sessions of users who have <paramref name="user"/> in their buddy list (an unanswered request not counted).</summary>
		public List<Session> Watchers(string user)
		{
			List<Session> list = new List<Session>();
			foreach (Session x in OnlineSessions)
			{
				Account a = m_accounts.Find(x.User);
				if (a != null && a.HasBuddy(user) && !a.Pending.Contains(user.ToLower()))
					list.Add(x);
			}
			return list;
		}

		/// <summary>Status others see: 1 online, 0 offline or invisible.</summary>
		public int VisibleStatus(string user)
		{
			Session s = FindSession(user);
			return (s != null && !s.Invisible) ? 1 : 0;
		}

		/// <summary>Status string others see ("" when not visibly online).</summary>
		public string VisibleStatusText(string user)
		{
			Session s = FindSession(user);
			return (s != null && !s.Invisible) ? s.StatusText : "";
		}

		/// <summary>Writes a BuddyRecord6: nick, status, statusString, phone, realName, email.</summary>
		public void WriteBuddyRecord(Message m, string user)
		{
			Account a = m_accounts.Find(user);
			Write(m, a != null ? a.User : user);
			Write(m, VisibleStatus(user));
			Write(m, VisibleStatusText(user));
			Write(m, a != null ? a.Phone : "");
			Write(m, a != null ? a.FullName : user);
			Write(m, a != null ? a.Email : "");
		}
		#endregion

		#region Dispatch
		private void Dispatch(Session s, Message m)
		{
			Log("recv type=" + m.Type + " cmd=" + m.CommandType + " len=" + m.Data.Length + " user=" + s);
			bool handled = HandleCore(s, m);
			if (!handled)
				HandleConference(s, m, ref handled);
			if (!handled)
				HandleDating(s, m, ref handled);
			if (!handled)
				HandleCaro(s, m, ref handled);
			if (!handled)
				HandleYahoo(s, m, ref handled);
			if (!handled)
				HandleServices(s, m, ref handled);
			if (!handled)
				Log("  unknown message ignored");
		}
		#endregion

		#region Core handlers
		/// <summary>Handles the core messages; false for the ones left to the area hooks.</summary>
		private bool HandleCore(Session s, Message m)
		{
			switch (m.CommandType)
			{
				case -1:
					if (m.Type != -1)
						return false;
					// GetServerIP: the address and port of this server.
					s.Send(Msg(1, CMD_CHAT, ((IPEndPoint)s.Socket.LocalEndPoint).Address.ToString(), m_port));
					return true;
				case 13:
					if (m.Type == 1027)
						Login(s, m);
					else if (m.Type == 52)
						Register(s, m);
					else
						return false;
					return true;
				case 5:
					if (s.User == null)
						return false;
					if (m.Type == 23)
						Search(s, ReadStr(m));
					else if (m.Type == 24)
						SendSearchPage(s, SerializerHelper.ReadLong(m.Data));
					else
						return false;
					return true;
				case 1002:
					if (m.Type != ADD_FRIEND_REQUEST || s.User == null)
						return false;
					AddFriendRequest(s, ReadStr(m), ReadStr(m));
					return true;
				case CMD_ADD_FRIEND:
					if (m.Type != ADD_FRIEND_RESPONSE || s.User == null)
						return false;
					bool agree = SerializerHelper.ReadBoolean(m.Data);
					string adder = ReadStr(m);
					AddFriendResponse(s, agree, adder, ReadStr(m));
					return true;
				case 2:
					if (s.User == null)
						return false;
					return HandleCore2(s, m);
			}
			return false;
		}

		/// <summary>CommandType 2: the Velsanix core of a logged-in user.</summary>
		private bool HandleCore2(Session s, Message m)
		{
			Account me = m_accounts.Find(s.User);
			switch (m.Type)
			{
				case 3:
					{
						ReadStr(m);
						string to = ReadStr(m);
						Chat(s.User, to, ReadStr(m));
						return true;
					}
				case 27:
					{
						ReadStr(m);
						string to = ReadStr(m);
						if (!IsBlocked(s.User, to))
							SendTo(to, Msg(27, CMD_CHAT, s.User, to));
						return true;
					}
				case 79:
					{
						// Broadcast: a chat to every buddy of the group.
						Group g = me.FindGroup(ReadStr(m));
						string text = ReadStr(m);
						if (g != null)
							foreach (string b in g.Buddies.ToArray())
								Chat(s.User, b, text);
						return true;
					}
				case 15:
					{
						int status = SerializerHelper.ReadInt(m.Data);
						bool invisible = status != 1;
						if (invisible != s.Invisible)
						{
							s.Invisible = invisible;
							SendPresence(s.User);
						}
						return true;
					}
				case 8:
					s.StatusText = ReadStr(m);
					me.StatusText = s.StatusText;
					m_accounts.Save();
					if (!s.Invisible)
						foreach (Session w in Watchers(s.User))
							w.Send(Msg(8, CMD_CHAT, s.User, s.StatusText));
					OnStatusChanged(s);
					return true;
				case 43:
					DoLogout(s);
					return true;
				case 42:
					Log("  data transferred by " + s.User + ": " + SerializerHelper.ReadInt(m.Data) + " bytes");
					return true;
				case 50:
					return true;
				case 13:
					{
						// Delete group: only an empty one.
						Group g = me.FindGroup(ReadStr(m));
						if (g != null && g.Buddies.Count == 0)
						{
							me.Groups.Remove(g);
							m_accounts.Save();
						}
						return true;
					}
				case 14:
					{
						Group g = me.FindGroup(ReadStr(m));
						string friend = ReadStr(m).ToLower();
						if (g != null && g.Buddies.Remove(friend))
						{
							me.Pending.Remove(friend);
							m_accounts.Save();
						}
						return true;
					}
				case 40:
					{
						// Move buddy; the new group is made when missing.
						string buddy = ReadStr(m);
						ReadStr(m);
						string newGroup = ReadStr(m);
						if (me.HasBuddy(buddy) && newGroup.Length > 0)
						{
							me.AddBuddy(newGroup, buddy);
							m_accounts.Save();
						}
						return true;
					}
				case 41:
					{
						Group g = me.FindGroup(ReadStr(m));
						string newName = ReadStr(m);
						if (g != null && newName.Length > 0 && me.FindGroup(newName) == null)
						{
							g.Name = newName;
							m_accounts.Save();
						}
						return true;
					}
				case 62:
					{
						// Toggles the target on the blacklist.
						ReadStr(m);
						string target = ReadStr(m).ToLower();
						if (!me.Blacklist.Remove(target))
							me.Blacklist.Add(target);
						m_accounts.Save();
						return true;
					}
				case 63:
					{
						Message r = Msg(63, CMD_CHAT, me.Blacklist.Count);
						foreach (string b in me.Blacklist)
							Write(r, b);
						s.Send(r);
						return true;
					}
				case 51:
					{
						string name = ReadStr(m);
						string oldPass = ReadStr(m);
						string newPass = ReadStr(m);
						bool ok;
						if (name.Length > 0)
						{
							me.FullName = name;
							ok = true;
						}
						else
						{
							ok = oldPass == me.Password && newPass.Length > 0;
							if (ok)
								me.Password = newPass;
						}
						m_accounts.Save();
						s.Send(Msg(64, CMD_CHAT, ok));
						if (name.Length > 0)
							s.Send(Msg(49, CMD_CHAT, me.FullName, 0));
						return true;
					}
				case 65:
					me.Phone = ReadStr(m);
					m_accounts.Save();
					return true;
			}
			return false;
		}

		/// <summary>Login fields are Base64; a field that is not Base64 text is taken as it is.</summary>
		private static string FromBase64(string text)
		{
			try
			{
				string plain = Encoding.UTF8.GetString(Convert.FromBase64String(text));
				foreach (char c in plain)
					if (c < ' ' || c == '\uFFFD')
						return text;
				return plain;
			}
			catch (FormatException)
			{
				return text;
			}
		}

		private void Login(Session s, Message m)
		{
			string user = FromBase64(ReadStr(m)).Trim().ToLower();
			string pass = FromBase64(ReadStr(m));
			int status = SerializerHelper.ReadInt(m.Data);
			ReadStr(m);
			int checksum = SerializerHelper.ReadInt(m.Data);
			Account a = m_accounts.Find(user);
			if (a == null || a.Password != pass)
			{
				// The socket stays open: the client logs in again on it.
				Log("  login of " + user + " failed");
				s.Send(Msg(-1, CMD_CHAT));
				return;
			}
			DoLogout(s);
			Session old = FindSession(user);
			if (old != null)
			{
				// Signed in elsewhere: the old connection is reset (the client sees a socket error).
				DoLogout(old);
				old.Socket.LingerState = new LingerOption(true, 0);
				old.Socket.Close();
			}
			s.User = user;
			s.Invisible = status != 1;
			s.StatusText = a.StatusText;
			Log("  login of " + user + (s.Invisible ? " (invisible)" : ""));

			s.Send(Msg(-5, CMD_CHAT));
			s.Send(Msg(49, CMD_CHAT, a.FullName, 0));
			s.Send(Msg(44, CMD_CHAT, Guid.NewGuid().ToString("N")));
			if (a.Avatar.Count > 0)
			{
				Message av = Msg(ONLINE_CHANGE, CMD_ADD_FRIEND, user, a.Avatar.Count);
				foreach (int item in a.Avatar)
					Write(av, item);
				s.Send(av);
			}
			int sum = a.Checksum(m_accounts);
			if (checksum != sum)
				s.Send(BuddyListMessage(a));
			s.Send(Msg(56, CMD_CHAT, sum));
			s.Send(OnlineListMessage(a));
			// Each buddy's avatar ids, after the list, so the program asks for the pictures.
			foreach (Group g in a.Groups)
				foreach (string b in g.Buddies)
				{
					Account ba = m_accounts.Find(b);
					if (ba == null || ba.Avatar.Count == 0) continue;
					Message bav = Msg(ONLINE_CHANGE, CMD_ADD_FRIEND, b, ba.Avatar.Count);
					foreach (int item in ba.Avatar)
						Write(bav, item);
					s.Send(bav);
				}
			foreach (string[] r in a.Requests)
				s.Send(Msg(ADD_FRIEND_REQUEST, CMD_ADD_FRIEND, r[0]));
			a.Requests.Clear();
			if (a.Offline.Count > 0)
			{
				Message off = Msg(9, CMD_CHAT, a.Offline.Count);
				foreach (string[] o in a.Offline)
				{
					Write(off, o[0]);
					Write(off, o[2]);
					Write(off, o[1]);
				}
				s.Send(off);
				a.Offline.Clear();
			}
			m_accounts.Save();
			if (!s.Invisible)
				SendPresence(user);
			OnLoggedIn(s);
		}

		/// <summary>(6,1): groups in list order, each buddy as a BuddyRecord6 with the status others see.</summary>
		private Message BuddyListMessage(Account a)
		{
			Message m = Msg(6, CMD_CHAT, a.Groups.Count);
			foreach (Group g in a.Groups)
			{
				Write(m, g.Name);
				Write(m, g.Buddies.Count);
				foreach (string b in g.Buddies)
				{
					if (a.Pending.Contains(b))
					{
						Account pa = m_accounts.Find(b);
						Write(m, b);
						Write(m, 0);
						Write(m, "");
						Write(m, pa != null ? pa.Phone : "");
						Write(m, pa != null ? pa.FullName : b);
						Write(m, pa != null ? pa.Email : "");
					}
					else
						WriteBuddyRecord(m, b);
				}
			}
			return m;
		}

		/// <summary>(55,1): flat index (groups in list order) and status text of the buddies visibly online.</summary>
		private Message OnlineListMessage(Account a)
		{
			List<int> index = new List<int>();
			List<string> text = new List<string>();
			int i = 0;
			foreach (Group g in a.Groups)
			{
				foreach (string b in g.Buddies)
				{
					if (!a.Pending.Contains(b) && VisibleStatus(b) == 1)
					{
						index.Add(i);
						text.Add(VisibleStatusText(b));
					}
					i++;
				}
			}
			Message m = Msg(55, CMD_CHAT, index.Count);
			for (int k = 0; k < index.Count; k++)
			{
				Write(m, index[k]);
				Write(m, text[k]);
			}
			return m;
		}

		/// <summary>Tells the watchers of a user the status they may see (and the status text when online).</summary>
		private void SendPresence(string user)
		{
			int status = VisibleStatus(user);
			string text = VisibleStatusText(user);
			foreach (Session w in Watchers(user))
			{
				w.Send(Msg(15, CMD_CHAT, user, status));
				if (status == 1 && text.Length > 0)
					w.Send(Msg(8, CMD_CHAT, user, text));
			}
		}

		private void Register(Session s, Message m)
		{
			Account a = new Account();
			a.User = FromBase64(ReadStr(m)).Trim();
			a.Password = FromBase64(ReadStr(m));
			a.FullName = ReadStr(m);
			a.Inviter = ReadStr(m);
			a.Activated = false;
			a.Groups.Add(new Group("Friends"));
			bool ok = a.Password.Length > 0 && m_accounts.Add(a);
			Log("  register of " + a.User + (ok ? " done" : " failed"));
			s.Send(Msg(ok ? -2 : -3, CMD_CHAT));
		}

		/// <summary>A chat line: to the online user, or queued until the next login; dropped when blocked.</summary>
		private void Chat(string from, string to, string text)
		{
			Account target = m_accounts.Find(to);
			if (target == null || IsBlocked(from, to))
				return;
			Account sender = m_accounts.Find(from);
			if (!SendTo(to, Msg(3, CMD_CHAT, from, sender != null ? sender.FullName : from, text)))
			{
				target.Offline.Add(new string[] { from, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), text });
				m_accounts.Save();
			}
		}

		#region Friend requests
		private void AddFriendRequest(Session s, string target, string group)
		{
			target = target.ToLower();
			Account me = m_accounts.Find(s.User);
			Account other = m_accounts.Find(target);
			if (other == null || target == s.User)
			{
				s.Send(Msg(ADD_FRIEND_RESPONSE, CMD_ADD_FRIEND, false, target));
				return;
			}
			me.AddBuddy(group.Length > 0 ? group : "Friends", target);
			if (!me.Pending.Contains(target))
				me.Pending.Add(target);
			Group hisGroup = other.GroupOf(s.User);
			if (hisGroup != null && FindSession(target) == null)
			{
				// The asker is already in the target's list: answered as the target's client would.
				AddFriendResponse(FindOrMakeSession(target), true, s.User, hisGroup.Name);
			}
			else if (!IsBlocked(s.User, target))
			{
				if (!SendTo(target, Msg(ADD_FRIEND_REQUEST, CMD_ADD_FRIEND, s.User)))
					other.Requests.Add(new string[] { s.User, group });
			}
			m_accounts.Save();
		}

		/// <summary>A session object for a user who is offline (no socket): used to answer for him.</summary>
		private Session FindOrMakeSession(string user)
		{
			Session s = FindSession(user);
			if (s == null)
			{
				s = new Session(null);
				s.User = user;
			}
			return s;
		}

		private void AddFriendResponse(Session s, bool agree, string adder, string toGroup)
		{
			adder = adder.ToLower();
			Account asker = m_accounts.Find(adder);
			// Cancel of the add dialog sends an empty adder; an answer without a request is ignored.
			if (asker == null || !asker.Pending.Contains(s.User))
				return;
			Account me = m_accounts.Find(s.User);
			asker.Pending.Remove(s.User);
			me.Requests.RemoveAll(delegate(string[] r) { return r[0] == adder; });
			if (agree)
			{
				me.AddBuddy(toGroup.Length > 0 ? toGroup : "Friends", adder);
				SendTo(adder, Msg(ADD_FRIEND_RESPONSE, CMD_ADD_FRIEND, true, s.User, me.FullName, VisibleStatus(s.User), VisibleStatusText(s.User)));
				if (s.Socket != null && VisibleStatus(adder) == 1)
				{
					s.Send(Msg(15, CMD_CHAT, adder, 1));
					if (VisibleStatusText(adder).Length > 0)
						s.Send(Msg(8, CMD_CHAT, adder, VisibleStatusText(adder)));
				}
			}
			else
			{
				asker.RemoveBuddy(s.User);
				SendTo(adder, Msg(ADD_FRIEND_RESPONSE, CMD_ADD_FRIEND, false, s.User));
			}
			m_accounts.Save();
		}
		#endregion

		#region Search
		private void Search(Session s, string keyword)
		{
			keyword = keyword.Trim().ToLower();
			s.SearchResult = new List<string>();
			foreach (Account a in m_accounts.All)
			{
				if (a.User != s.User && keyword.Length > 0 && (a.User.Contains(keyword) || a.FullName.ToLower().Contains(keyword)))
					s.SearchResult.Add(a.User);
			}
			int pages = (s.SearchResult.Count + SEARCH_PAGE_SIZE - 1) / SEARCH_PAGE_SIZE;
			Log("  search '" + keyword + "': " + s.SearchResult.Count + " found, " + pages + " pages");
			// The client asks for the first page itself (SearchNext) once it has the page count.
			s.Send(Msg(25, CMD_CHAT, pages));
		}

		/// <summary>(26,1) one result page; a page before the first gives the first, one past the last gives the last.</summary>
		private void SendSearchPage(Session s, long page)
		{
			int pages = (s.SearchResult.Count + SEARCH_PAGE_SIZE - 1) / SEARCH_PAGE_SIZE;
			if (page >= pages)
				page = pages - 1;
			if (page < 0)
				page = 0;
			int first = (int)page * SEARCH_PAGE_SIZE;
			int n = Math.Max(0, Math.Min(SEARCH_PAGE_SIZE, s.SearchResult.Count - first));
			Message m = Msg(26, CMD_CHAT, page, n);
			for (int i = first; i < first + n; i++)
				WriteBuddyRecord(m, s.SearchResult[i]);
			s.Send(m);
		}
		#endregion

		/// <summary>Logout or lost connection: the user goes offline.</summary>
		private void DoLogout(Session s)
		{
			if (s.User == null)
				return;
			Log("  logout of " + s.User);
			OnLoggedOutConference(s);
			OnLoggedOutDating(s);
			OnLoggedOutCaro(s);
			OnLoggedOutYahoo(s);
			string user = s.User;
			bool wasVisible = !s.Invisible;
			s.User = null;
			s.Invisible = false;
			if (wasVisible)
				foreach (Session w in Watchers(user))
					w.Send(Msg(15, CMD_CHAT, user, 0));
		}
		#endregion
	}
}
