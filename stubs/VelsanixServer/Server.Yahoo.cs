// Plain stand-in for the second network (Yahoo) that the client reaches through its server: that
// network's sign-in service is not rebuilt. This stand-in keeps Yahoo accounts, their contact lists,
// queued offline messages and add requests in yahoo.txt beside the exe (saved on change) and lets
// the Yahoo users signed in through this server see and reach each other.
// Numbers: the client sends on CommandType 20 (login 61, chat 3, buzz 27, status text 8, add 77,
// logout 28) and 12 (invite 66); the server answers on CommandType 2 with the types YahooHandler
// reads: -5 login ok, 34 [-1] login failed / [-2] Yahoo side dropped, 6 contact list, 56 checksum,
// 55 online contacts (flat index, status text), 5 status of one contact, 3 message, 32 offline
// message, 27 buzz, 77 someone added me.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Yahoo numbers
		public const int CMD_YAHOO_IN = 20;        // client -> server
		public const int CMD_YAHOO_INVITE = 12;    // client -> server, SendSpamYahoo
		public const int CMD_YAHOO = 2;            // server -> client, YahooHandler
		public const int YAHOO_LOGIN = 61;
		public const int YAHOO_LOGIN_OK = -5;
		public const int YAHOO_NOTIFY = 34;        // [int]: -1 login failed, -2 disconnected
		public const int YAHOO_MESSAGE = 3;
		public const int YAHOO_STATUS = 5;
		public const int YAHOO_BUDDY_LIST = 6;
		public const int YAHOO_STATUS_TEXT = 8;
		public const int YAHOO_BUZZ = 27;
		public const int YAHOO_LOGOUT = 28;
		public const int YAHOO_OFFLINE_MESSAGE = 32;
		public const int YAHOO_ONLINE_LIST = 55;
		public const int YAHOO_CHECKSUM = 56;
		public const int YAHOO_INVITE = 66;
		public const int YAHOO_ADD = 77;
		public const string YAHOO_FILE = "yahoo.txt";
		#endregion

		#region Yahoo data
		private class YahooAccount
		{
			public string Id;
			public string Password = "";
			public List<Group> Groups = new List<Group>();
			/// <summary>Messages for the next sign-in: { from, time, text }.</summary>
			public List<string[]> Offline = new List<string[]>();
			/// <summary>Add requests for the next sign-in: { from, group }.</summary>
			public List<string[]> Requests = new List<string[]>();

			public Group GroupOf(string id)
			{
				return Groups.Find(delegate(Group g) { return g.Buddies.Contains(id); });
			}
		}

		/// <summary>A Velsanix session signed in to Yahoo.</summary>
		private class YahooSession
		{
			public string Id;
			public bool Invisible;
			public string StatusText = "";
		}

		private List<YahooAccount> m_yahooAccounts;
		private string m_yahooInvite = "{0} invites you to Velsanix.";
		private readonly Dictionary<Session, YahooSession> m_yahooSessions = new Dictionary<Session, YahooSession>();
		#endregion

		#region Yahoo messages
		partial void HandleYahoo(Session s, Message m, ref bool handled)
		{
			if (m.CommandType == CMD_YAHOO_INVITE && m.Type == YAHOO_INVITE)
			{
				YahooInvite(s);
				handled = true;
				return;
			}
			if (m.CommandType != CMD_YAHOO_IN)
				return;
			handled = true;
			YahooLoad();
			YahooSession ys;
			m_yahooSessions.TryGetValue(s, out ys);
			switch (m.Type)
			{
				case YAHOO_LOGIN:
					string id = FromBase64(ReadStr(m));
					string password = FromBase64(ReadStr(m));
					int status = SerializerHelper.ReadInt(m.Data);
					ReadStr(m);
					YahooLogin(s, id, password, status, SerializerHelper.ReadInt(m.Data));
					break;
				case YAHOO_MESSAGE:
					ReadStr(m);
					string to = ReadStr(m).ToLower();
					string text = ReadStr(m);
					if (ys != null)
						YahooChat(ys.Id, to, text);
					break;
				case YAHOO_BUZZ:
					ReadStr(m);
					string buzzTo = ReadStr(m).ToLower();
					Session target = YahooFind(buzzTo);
					if (ys != null && target != null)
						target.Send(Msg(YAHOO_BUZZ, CMD_YAHOO, ys.Id, buzzTo));
					break;
				case YAHOO_STATUS_TEXT:
					if (ys != null)
					{
						ys.StatusText = ReadStr(m);
						if (!ys.Invisible)
							YahooFanOut(ys.Id, 1, ys.StatusText);
					}
					break;
				case YAHOO_ADD:
					string addId = ReadStr(m).ToLower();
					string group = ReadStr(m);
					if (ys != null)
						YahooAdd(ys.Id, addId, group);
					break;
				case YAHOO_LOGOUT:
					YahooSignOut(s);
					break;
				default:
					Log("  yahoo message not handled");
					break;
			}
		}

		private void YahooLogin(Session s, string id, string password, int status, int checksum)
		{
			id = id.ToLower();
			YahooAccount a = YahooAccountOf(id);
			if (a == null || a.Password != password)
			{
				s.Send(Msg(YAHOO_NOTIFY, CMD_YAHOO, -1));
				return;
			}
			YahooSignOut(s);
			// The same ID signed in on another session loses its Yahoo side.
			Session other = YahooFind(id);
			if (other != null)
			{
				YahooSignOut(other);
				other.Send(Msg(YAHOO_NOTIFY, CMD_YAHOO, -2));
			}
			YahooSession ys = new YahooSession();
			ys.Id = id;
			ys.Invisible = status == 2;
			m_yahooSessions[s] = ys;
			s.Send(Msg(YAHOO_LOGIN_OK, CMD_YAHOO));

			// Full list (6) unless the client's cached list has the same checksum, the checksum (56),
			// then the online contacts (55) by flat list index.
			Message list = Msg(YAHOO_BUDDY_LIST, CMD_YAHOO, a.Groups.Count);
			Message online = new Message(YAHOO_ONLINE_LIST, CMD_YAHOO);
			List<object> onlineFields = new List<object>();
			int index = 0;
			foreach (Group g in a.Groups)
			{
				Write(list, g.Name);
				Write(list, g.Buddies.Count);
				foreach (string b in g.Buddies)
				{
					YahooSession bs = YahooVisible(b);
					// id, status, status text, game name, user text, server text
					Write(list, b);
					Write(list, bs != null ? 1 : 0);
					Write(list, bs != null ? bs.StatusText : "");
					Write(list, "");
					Write(list, "");
					Write(list, "");
					if (bs != null)
					{
						onlineFields.Add(index);
						onlineFields.Add(bs.StatusText);
					}
					index++;
				}
			}
			int sum = YahooChecksum(a);
			if (checksum != sum)
				s.Send(list);
			s.Send(Msg(YAHOO_CHECKSUM, CMD_YAHOO, sum));
			Write(online, onlineFields.Count / 2);
			foreach (object f in onlineFields)
				Write(online, f);
			s.Send(online);

			foreach (string[] o in a.Offline)
				s.Send(Msg(YAHOO_OFFLINE_MESSAGE, CMD_YAHOO, o[0], "", o[2], o[1]));
			foreach (string[] r in a.Requests)
				s.Send(Msg(YAHOO_ADD, CMD_YAHOO, r[0], r[1], ""));
			if (a.Offline.Count > 0 || a.Requests.Count > 0)
			{
				a.Offline.Clear();
				a.Requests.Clear();
				YahooSave();
			}
			if (!ys.Invisible)
				YahooFanOut(id, 1, ys.StatusText);
		}

		/// <summary>A user who logs out of Velsanix or loses the connection leaves Yahoo too.</summary>
		partial void OnLoggedOutYahoo(Session s)
		{
			YahooSignOut(s);
		}

		/// <summary>Ends the Yahoo side of a session (log out, new sign-in, or Velsanix log out) and tells the contacts.</summary>
		private void YahooSignOut(Session s)
		{
			YahooSession ys;
			if (!m_yahooSessions.TryGetValue(s, out ys))
				return;
			m_yahooSessions.Remove(s);
			if (!ys.Invisible)
				YahooFanOut(ys.Id, 0, "");
		}

		private void YahooChat(string from, string to, string text)
		{
			Session target = YahooFind(to);
			if (target != null)
			{
				target.Send(Msg(YAHOO_MESSAGE, CMD_YAHOO, from, "", text));
				return;
			}
			YahooAccount a = YahooAccountOf(to);
			if (a == null)
				return;
			a.Offline.Add(new string[] { from, DateTime.Now.ToString("yyyy-MM-dd HH:mm"), text });
			YahooSave();
		}

		/// <summary>Puts <paramref name="id"/> in the list of <paramref name="me"/> and shows the request to <paramref name="id"/>.</summary>
		private void YahooAdd(string me, string id, string group)
		{
			YahooAccount mine = YahooAccountOf(me);
			YahooAccount other = YahooAccountOf(id);
			if (other == null || id == me)
				return;
			if (group.Length == 0)
				group = "Friends";
			Group old = mine.GroupOf(id);
			if (old != null)
				old.Buddies.Remove(id);
			Group g = mine.Groups.Find(delegate(Group x) { return x.Name == group; });
			if (g == null)
			{
				g = new Group(group);
				mine.Groups.Add(g);
			}
			g.Buddies.Add(id);

			Session target = YahooFind(id);
			if (target != null)
				target.Send(Msg(YAHOO_ADD, CMD_YAHOO, me, group, DateTime.Now.ToString("yyyy-MM-dd HH:mm")));
			else
				other.Requests.Add(new string[] { me, group });
			YahooSave();
		}

		/// <summary>Sends the invite text as a Yahoo message from the user to each contact (queued for those offline).</summary>
		private void YahooInvite(Session s)
		{
			YahooSession ys;
			if (!m_yahooSessions.TryGetValue(s, out ys))
				return;
			YahooLoad();
			string text = string.Format(m_yahooInvite, ys.Id);
			int count = 0;
			foreach (Group g in YahooAccountOf(ys.Id).Groups)
				foreach (string b in g.Buddies)
				{
					YahooChat(ys.Id, b, text);
					count++;
				}
			Log("  yahoo invite from " + ys.Id + " to " + count + " contacts");
		}

		/// <summary>Sends a contact's status (5) to every signed-in user who lists it.</summary>
		private void YahooFanOut(string id, int status, string text)
		{
			foreach (KeyValuePair<Session, YahooSession> p in m_yahooSessions)
			{
				YahooAccount a = YahooAccountOf(p.Value.Id);
				if (a != null && a.GroupOf(id) != null)
					p.Key.Send(Msg(YAHOO_STATUS, CMD_YAHOO, id, status, text, "", "", ""));
			}
		}
		#endregion

		#region Yahoo helpers
		/// <summary>Session signed in to Yahoo as <paramref name="id"/>, null when none.</summary>
		private Session YahooFind(string id)
		{
			foreach (KeyValuePair<Session, YahooSession> p in m_yahooSessions)
				if (p.Value.Id == id)
					return p.Key;
			return null;
		}

		/// <summary>Yahoo session of <paramref name="id"/> when signed in and not invisible.</summary>
		private YahooSession YahooVisible(string id)
		{
			foreach (YahooSession ys in m_yahooSessions.Values)
				if (ys.Id == id && !ys.Invisible)
					return ys;
			return null;
		}

		private YahooAccount YahooAccountOf(string id)
		{
			return m_yahooAccounts.Find(delegate(YahooAccount a) { return a.Id == id; });
		}

		private static int YahooChecksum(YahooAccount a)
		{
			int sum = 17;
			foreach (Group g in a.Groups)
			{
				foreach (char c in g.Name)
					sum = sum * 31 + c;
				foreach (string b in g.Buddies)
					foreach (char c in b + "\n")
						sum = sum * 31 + c;
			}
			return sum == -1 ? 0 : sum;
		}
		#endregion

		#region Yahoo file
		// yahoo.txt, one item a line, fields separated by '|' (the last field may hold '|'):
		//   account|id|password
		//   contact|owner|group|id           in list order
		//   offline|to|from|time|text        message waiting for the next sign-in of "to"
		//   request|to|from|group            add request waiting for the next sign-in of "to"
		//   invite|text                      invite text, {0} = the inviting Yahoo ID
		private void YahooLoad()
		{
			if (m_yahooAccounts != null)
				return;
			m_yahooAccounts = new List<YahooAccount>();
			string path = Path.Combine(DataFolder, YAHOO_FILE);
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.Trim().Length == 0 || line.StartsWith("#"))
					continue;
				string[] f = line.Split(new char[] { '|' }, 5);
				YahooAccount a = f.Length > 1 ? YahooAccountOf(f[1].ToLower()) : null;
				switch (f[0])
				{
					case "account":
						a = new YahooAccount();
						a.Id = f[1].ToLower();
						a.Password = f.Length > 2 ? f[2] : "";
						m_yahooAccounts.Add(a);
						break;
					case "contact":
						Group g = a.Groups.Find(delegate(Group x) { return x.Name == f[2]; });
						if (g == null)
						{
							g = new Group(f[2]);
							a.Groups.Add(g);
						}
						g.Buddies.Add(f[3].ToLower());
						break;
					case "offline":
						a.Offline.Add(new string[] { f[2], f[3], f[4] });
						break;
					case "request":
						a.Requests.Add(new string[] { f[2], f[3] });
						break;
					case "invite":
						m_yahooInvite = line.Substring(7);
						break;
				}
			}
		}

		private void YahooSave()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("# Yahoo accounts of the server stand-in; format in Server.Yahoo.cs.");
			sb.AppendLine("invite|" + m_yahooInvite);
			foreach (YahooAccount a in m_yahooAccounts)
			{
				sb.AppendLine("account|" + a.Id + "|" + a.Password);
				foreach (Group g in a.Groups)
					foreach (string b in g.Buddies)
						sb.AppendLine("contact|" + a.Id + "|" + g.Name + "|" + b);
				foreach (string[] o in a.Offline)
					sb.AppendLine("offline|" + a.Id + "|" + o[0] + "|" + o[1] + "|" + o[2].Replace("\r", "").Replace("\n", " "));
				foreach (string[] r in a.Requests)
					sb.AppendLine("request|" + a.Id + "|" + r[0] + "|" + r[1]);
			}
			File.WriteAllText(Path.Combine(DataFolder, YAHOO_FILE), sb.ToString(), new UTF8Encoding(false));
		}
		#endregion
	}
}
