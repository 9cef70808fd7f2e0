// Accounts of the Velsanix server stand-in (see Server.cs), kept in a plain text file beside the exe
// (accounts.txt) and saved on every change. Format: one block per account, from "user <name>" to
// "end"; each line is "<key> <value>", list values are separated by tabs; "#" starts a comment.
//   user alice              name (lower case)
//   password alice
//   fullname Alice Smith
//   phone 555-0100
//   email alice@example.org
//   inviter bob
//   activated 1             0 = not activated yet
//   statustext Hello        last status text
//   group Friends<TAB>bob<TAB>carol   one line per group, in list order
//   pending carol           friend requests this user sent and that are not answered yet
//   request dave<TAB>Friends         friend requests to this user not yet delivered (asker, group)
//   blacklist eve
//   avatar -1<TAB>0<TAB>0<TAB>-389545983   avatar item ints (ImageBox: colour, 0, 0, then x << 24 | y << 16 | picture id)
//   offline bob<TAB>time<TAB>text    queued offline message (\t, \n and \\ escaped in text)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VelsanixServer
{
	public class Group
	{
		public string Name;
		public List<string> Buddies = new List<string>();

		public Group(string name)
		{
			Name = name;
		}
	}

	public class Account
	{
		public string User;
		public string Password = "";
		public string FullName = "";
		public string Phone = "";
		public string Email = "";
		public string Inviter = "";
		public bool Activated = true;
		public string StatusText = "";
		public List<Group> Groups = new List<Group>();
		public List<string> Pending = new List<string>();
		/// <summary>Friend requests not delivered yet: { asker, group }.</summary>
		public List<string[]> Requests = new List<string[]>();
		public List<string> Blacklist = new List<string>();
		public List<int> Avatar = new List<int>();
		/// <summary>Offline messages: { from, time, text }.</summary>
		public List<string[]> Offline = new List<string[]>();

		#region Groups
		public Group FindGroup(string name)
		{
			return Groups.Find(delegate(Group g) { return g.Name == name; });
		}

		/// <summary>The group of a buddy, null when not in the list.</summary>
		public Group GroupOf(string buddy)
		{
			buddy = buddy.ToLower();
			return Groups.Find(delegate(Group g) { return g.Buddies.Contains(buddy); });
		}

		public bool HasBuddy(string buddy)
		{
			return buddy != null && GroupOf(buddy) != null;
		}

		/// <summary>Adds a buddy to a group (made when missing); a buddy already listed is moved.</summary>
		public void AddBuddy(string group, string buddy)
		{
			buddy = buddy.ToLower();
			RemoveBuddy(buddy);
			Group g = FindGroup(group);
			if (g == null)
			{
				g = new Group(group);
				Groups.Add(g);
			}
			g.Buddies.Add(buddy);
		}

		public bool RemoveBuddy(string buddy)
		{
			Group g = GroupOf(buddy);
			return g != null && g.Buddies.Remove(buddy.ToLower());
		}

		/// <summary>Checksum of the list as sent (groups, buddies and their names): the client sends it back at login.</summary>
		public int Checksum(Accounts accounts)
		{
			int sum = 17;
			foreach (Group g in Groups)
			{
				sum = sum * 31 + Hash(g.Name);
				foreach (string b in g.Buddies)
				{
					Account a = accounts.Find(b);
					sum = sum * 31 + Hash(b);
					sum = sum * 31 + Hash(a != null ? a.FullName + "\n" + a.Phone + "\n" + a.Email : "");
				}
			}
			return sum == -1 ? 0 : sum;
		}

		private static int Hash(string s)
		{
			// Stable across runs (string.GetHashCode need not be).
			int h = 0;
			foreach (char c in s)
				h = h * 31 + c;
			return h;
		}
		#endregion
	}

	public class Accounts
	{
		public const string FILE_NAME = "accounts.txt";

		private readonly string m_path;
		private readonly List<Account> m_list = new List<Account>();

		public Accounts(string path)
		{
			m_path = path;
			if (File.Exists(path))
				Load();
		}

		public List<Account> All
		{
			get { return m_list; }
		}

		public Account Find(string user)
		{
			if (user == null)
				return null;
			user = user.ToLower();
			return m_list.Find(delegate(Account a) { return a.User == user; });
		}

		/// <summary>Adds a new account; false when the name is taken.</summary>
		public bool Add(Account a)
		{
			a.User = a.User.ToLower();
			if (a.User.Length == 0 || Find(a.User) != null)
				return false;
			m_list.Add(a);
			Save();
			return true;
		}

		#region File
		private void Load()
		{
			Account a = null;
			foreach (string raw in File.ReadAllLines(m_path, Encoding.UTF8))
			{
				string line = raw.TrimEnd('\r');
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;
				int sp = line.IndexOf(' ');
				string key = sp < 0 ? line.Trim() : line.Substring(0, sp);
				string value = sp < 0 ? "" : line.Substring(sp + 1);
				if (key == "user")
				{
					a = new Account();
					a.User = value.Trim().ToLower();
					m_list.Add(a);
					continue;
				}
				if (a == null || key == "end")
				{
					a = null;
					continue;
				}
				string[] parts = value.Split('\t');
				switch (key)
				{
					case "password": a.Password = value; break;
					case "fullname": a.FullName = value; break;
					case "phone": a.Phone = value; break;
					case "email": a.Email = value; break;
					case "inviter": a.Inviter = value; break;
					case "activated": a.Activated = value.Trim() != "0"; break;
					case "statustext": a.StatusText = Unescape(value); break;
					case "group":
						Group g = new Group(parts[0]);
						for (int i = 1; i < parts.Length; i++)
							if (parts[i].Length > 0)
								g.Buddies.Add(parts[i].ToLower());
						a.Groups.Add(g);
						break;
					case "pending": a.Pending.Add(value.ToLower()); break;
					case "request": a.Requests.Add(new string[] { parts[0], parts.Length > 1 ? parts[1] : "" }); break;
					case "blacklist": a.Blacklist.Add(value.ToLower()); break;
					case "avatar":
						foreach (string p in parts)
							if (p.Length > 0)
								a.Avatar.Add(int.Parse(p));
						break;
					case "offline":
						if (parts.Length >= 3)
							a.Offline.Add(new string[] { parts[0], parts[1], Unescape(parts[2]) });
						break;
				}
			}
		}

		public void Save()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("# Accounts of the Velsanix server stand-in; format in Accounts.cs.");
			foreach (Account a in m_list)
			{
				sb.AppendLine("user " + a.User);
				sb.AppendLine("password " + a.Password);
				sb.AppendLine("fullname " + a.FullName);
				sb.AppendLine("phone " + a.Phone);
				sb.AppendLine("email " + a.Email);
				sb.AppendLine("inviter " + a.Inviter);
				sb.AppendLine("activated " + (a.Activated ? "1" : "0"));
				sb.AppendLine("statustext " + Escape(a.StatusText));
				foreach (Group g in a.Groups)
					sb.AppendLine("group " + g.Name + (g.Buddies.Count > 0 ? "\t" + string.Join("\t", g.Buddies.ToArray()) : ""));
				foreach (string p in a.Pending)
					sb.AppendLine("pending " + p);
				foreach (string[] r in a.Requests)
					sb.AppendLine("request " + r[0] + "\t" + r[1]);
				foreach (string b in a.Blacklist)
					sb.AppendLine("blacklist " + b);
				if (a.Avatar.Count > 0)
					sb.AppendLine("avatar " + string.Join("\t", a.Avatar.ConvertAll(delegate(int i) { return i.ToString(); }).ToArray()));
				foreach (string[] o in a.Offline)
					sb.AppendLine("offline " + o[0] + "\t" + o[1] + "\t" + Escape(o[2]));
				sb.AppendLine("end");
				sb.AppendLine();
			}
			File.WriteAllText(m_path, sb.ToString(), Encoding.UTF8);
		}

		private static string Escape(string s)
		{
			return (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "").Replace("\n", "\\n");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}
		#endregion
	}
}
