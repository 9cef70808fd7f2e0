// Dating room of the Velsanix server stand-in (see Server.cs). The client asks with SearchWhere
// (36, 8) carrying the lower-cased request text (resource VelsanixDatingPage_sDatingRequest, "dating");
// each text is one room. The replies go out on CommandType 3 with numbers that are not in the client's
// first code: they are the program's own choice, made once in VelsaNix/src/Handlers/DatingHandler.cs
// and used here the same way:
//   (36,3) the room: 1 group named after the text, n, n x buddy record (the others in the room)
//   (10,3) a buddy record of a user who joins
//   (15,3) nick, 0 of a user who leaves (logout or lost connection)
//   (8,3)  nick, status text of a user in the room whose status text changes
// A buddy record is nick, status, status text, phone, full name, email (as in the friend list).
using System;
using System.Collections.Generic;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Dating numbers
		public const int CMD_DATING_REQUEST = 8;
		public const int DATING_REQUEST = 36;
		public const int CMD_DATING = 3;
		public const int DATING_LIST = 36;
		public const int DATING_JOIN = 10;
		public const int DATING_LEFT = 15;
		public const int DATING_STATUS_STRING = 8;
		#endregion

		/// <summary>Rooms by request text, each with its users.</summary>
		private readonly Dictionary<string, List<string>> m_datingRooms = new Dictionary<string, List<string>>();

		partial void HandleDating(Session s, Message m, ref bool handled)
		{
			if (m.CommandType != CMD_DATING_REQUEST || m.Type != DATING_REQUEST || s.User == null)
				return;
			handled = true;
			string where = ReadStr(m).ToLower();
			List<string> room;
			if (!m_datingRooms.TryGetValue(where, out room))
			{
				room = new List<string>();
				m_datingRooms[where] = room;
			}
			List<string> others = room.FindAll(delegate(string x) { return x != s.User; });
			Message list = Msg(DATING_LIST, CMD_DATING, 1, where, others.Count);
			foreach (string user in others)
				WriteBuddyRecord(list, user);
			s.Send(list);
			if (room.Contains(s.User))
				return;
			room.Add(s.User);
			Message join = Msg(DATING_JOIN, CMD_DATING);
			WriteBuddyRecord(join, s.User);
			foreach (string user in others)
				SendTo(user, join);
		}

		partial void OnLoggedOutDating(Session s)
		{
			foreach (List<string> room in m_datingRooms.Values)
				if (room.Remove(s.User))
					foreach (string user in room)
						SendTo(user, Msg(DATING_LEFT, CMD_DATING, s.User, 0));
		}

		partial void OnStatusChanged(Session s)
		{
			foreach (List<string> room in m_datingRooms.Values)
				if (room.Contains(s.User))
					foreach (string user in room)
						if (user != s.User)
							SendTo(user, Msg(DATING_STATUS_STRING, CMD_DATING, s.User, VisibleStatusText(s.User)));
		}
	}
}
