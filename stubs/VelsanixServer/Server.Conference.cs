// Conferences of the Velsanix server stand-in (see Server.cs): CommandType 1000 both ways, with the
// numbers of the client's ConferenceHandler and VelsanixOutService. Chat lines go out in the order the
// built ConferenceHandler.cs reads them: confID, text, from.
using System;
using System.Collections.Generic;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Conference numbers
		public const int CMD_CONF = 1000;
		public const int CONF_CREATE = 1000;        // client: title, bool, password
		public const int CONF_CREATE_SUCCESS = 1001; // server: confID, title ("" confID = failure)
		public const int CONF_INVITE = 1002;        // client: confID, n, n x nick
		public const int CONF_JOIN = 1003;          // client: confID, accept, password, inviter
		public const int CONF_NOTIFY_STATUS = 1004; // server: confID, nick, 0 deny / 1 accept / 2 left
		public const int CONF_CHAT = 1005;          // client: confID, text; server: confID, text, from
		public const int CONF_INVITED = 1006;       // server: confID, title, inviter
		public const int CONF_USER_LIST = 1007;     // server: confID, n, n x nick
		public const int CONF_LEAVE = 1008;         // client: confID
		public const int CONF_DENY = 0;
		public const int CONF_ACCEPT = 1;
		public const int CONF_LEFT = 2;
		#endregion

		public class Conference
		{
			public string ID;
			public string Title;
			public List<string> Members = new List<string>();
		}

		private readonly Dictionary<string, Conference> m_conferences = new Dictionary<string, Conference>();
		private int m_lastConfID = 0;

		partial void HandleConference(Session s, Message m, ref bool handled)
		{
			if (m.CommandType != CMD_CONF || s.User == null)
				return;
			handled = true;
			if (m.Type == CONF_CREATE)
			{
				Conference c = new Conference();
				c.ID = (++m_lastConfID).ToString();
				c.Title = ReadStr(m);
				c.Members.Add(s.User);
				m_conferences[c.ID] = c;
				s.Send(Msg(CONF_CREATE_SUCCESS, CMD_CONF, c.ID, c.Title));
				return;
			}
			Conference conf;
			if (!m_conferences.TryGetValue(ReadStr(m), out conf))
				return;
			switch (m.Type)
			{
				case CONF_INVITE:
					{
						int n = SerializerHelper.ReadInt(m.Data);
						for (int i = 0; i < n; i++)
						{
							string nick = ReadStr(m).ToLower();
							// An offline user cannot answer, nor gets an invite from someone he ignores: the inviter sees a refusal.
							if (IsBlocked(s.User, nick) || !SendTo(nick, Msg(CONF_INVITED, CMD_CONF, conf.ID, conf.Title, s.User)))
								s.Send(Msg(CONF_NOTIFY_STATUS, CMD_CONF, conf.ID, nick, CONF_DENY));
						}
						break;
					}
				case CONF_JOIN:
					{
						bool accept = SerializerHelper.ReadBoolean(m.Data);
						if (accept && conf.Members.Contains(s.User))
							break;
						SendToConference(conf, s.User, Msg(CONF_NOTIFY_STATUS, CMD_CONF, conf.ID, s.User, accept ? CONF_ACCEPT : CONF_DENY));
						if (accept)
						{
							Message list = Msg(CONF_USER_LIST, CMD_CONF, conf.ID, conf.Members.Count);
							foreach (string member in conf.Members)
								Write(list, member);
							conf.Members.Add(s.User);
							s.Send(list);
						}
						break;
					}
				case CONF_CHAT:
					if (conf.Members.Contains(s.User))
						SendToConference(conf, s.User, Msg(CONF_CHAT, CMD_CONF, conf.ID, ReadStr(m), s.User));
					break;
				case CONF_LEAVE:
					LeaveConference(conf, s.User);
					break;
			}
		}

		/// <summary>Sends to every member but one.</summary>
		private void SendToConference(Conference conf, string except, Message m)
		{
			foreach (string member in conf.Members)
				if (member != except)
					SendTo(member, m);
		}

		/// <summary>Removes a member and tells the rest; the last member leaving ends the conference.</summary>
		private void LeaveConference(Conference conf, string user)
		{
			if (!conf.Members.Remove(user))
				return;
			SendToConference(conf, user, Msg(CONF_NOTIFY_STATUS, CMD_CONF, conf.ID, user, CONF_LEFT));
			if (conf.Members.Count == 0)
				m_conferences.Remove(conf.ID);
		}

		/// <summary>A user who logs out or loses the connection leaves every conference.</summary>
		partial void OnLoggedOutConference(Session s)
		{
			foreach (Conference conf in new List<Conference>(m_conferences.Values))
				LeaveConference(conf, s.User);
		}
	}
}
