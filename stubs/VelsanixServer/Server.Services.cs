// Plain stand-ins for the content services behind the chat server, which are not rebuilt: the
// VService bots, the ad and notice service, the picture store and the custom-page (server script)
// service. All answers come from data files beside the exe and from what the user sent:
//   services.txt   bots: list, welcome texts, keyword table and fallback answer per service
//   ads.txt        ads sent after log in (popup, background picture, inline) with their timings
//   notices.txt    announcements, the bad-word list and the activation SMS sent after log in
//   images/<id>.*  pictures answered to requestImage (and the background ad picture)
//   pages/         custom pages: pages.txt (which program to send when) and the page programs,
//                  written in a readable form that Assemble turns into the client's CodeExecute bytes
// Numbers (the client's own): requests 59/60 on CommandType 14, 119 and 115 on CommandType 2;
// answers on CommandType 1: 68 service list, 69 welcome [text, state], 67 answer [state, n, lines],
// 113 bad words, 117 ads, 39 [text, kind] (kind 1 announcement, 0 popup), 37 update offer [version, url], 45 activation
// [number, sms text], 120 picture [id, bytes], 116 page program (raw CodeExecute code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelsaNix.Networking;

namespace VelsanixServer
{
	public partial class Server
	{
		#region Service numbers
		public const int CMD_BOT = 14;
		public const int CMD_CORE_IN = 2;          // client -> server core messages (119, 115)
		public const int BOT_ALL_SERVICES = 59;
		public const int BOT_REQUEST = 60;
		public const int BOT_ANSWER = 67;
		public const int BOT_SERVICE_LIST = 68;
		public const int BOT_WELCOME = 69;
		public const int BROADCAST = 39;
		public const int UPDATE_CLIENT = 37;
		public const int ACTIVATION = 45;
		public const int BAD_WORDS = 113;
		public const int UPLOAD_PAGE = 115;
		public const int PAGE_PROGRAM = 116;
		public const int ADS = 117;
		public const int REQUEST_IMAGE = 119;
		public const int IMAGE = 120;
		/// <summary>The client drops frames of this size or more.</summary>
		public const int MAX_FRAME = 500000;
		#endregion

		#region Messages
		partial void HandleServices(Session s, Message m, ref bool handled)
		{
			try
			{
				if (m.CommandType == CMD_BOT && m.Type == BOT_ALL_SERVICES)
				{
					Message list = new Message(BOT_SERVICE_LIST, CMD_CHAT);
					List<string[]> services = DataLines("services.txt", "service", 4);
					Write(list, services.Count);
					foreach (string[] f in services)
					{
						Write(list, int.Parse(f[1]));
						Write(list, f[2]);
					}
					s.Send(list);
					handled = true;
				}
				else if (m.CommandType == CMD_BOT && m.Type == BOT_REQUEST)
				{
					SerializerHelper.ReadInt(m.Data);
					string state = ReadStr(m);
					string content = ReadStr(m);
					int id = SerializerHelper.ReadInt(m.Data);
					BotAnswer(s, id, state, content);
					handled = true;
				}
				else if (m.CommandType == CMD_CORE_IN && m.Type == REQUEST_IMAGE)
				{
					int id = SerializerHelper.ReadInt(m.Data);
					byte[] image = ImageFile(id.ToString());
					if (image != null && image.Length + 20 < MAX_FRAME)
						s.Send(Msg(IMAGE, CMD_CHAT, id, image));
					handled = true;
				}
				else if (m.CommandType == CMD_CORE_IN && m.Type == UPLOAD_PAGE)
				{
					PageUpload(s, SerializerHelper.ReadBytes(m.Data));
					handled = true;
				}
			}
			catch (Exception ex)
			{
				Log("  services: bad message: " + ex.Message);
				handled = true;
			}
		}

		/// <summary>After log in: bad words, ads, notices, the activation request and the start page, as the data files say.</summary>
		partial void OnLoggedIn(Session s)
		{
			foreach (string[] f in DataLines("notices.txt", "badwords", 2))
			{
				string[] words = f[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Message bad = Msg(BAD_WORDS, CMD_CHAT, words.Length);
				foreach (string w in words)
					Write(bad, w);
				s.Send(bad);
			}

			List<string[]> ads = DataLines("ads.txt", null, 5);
			if (ads.Count > 0)
			{
				Message m = Msg(ADS, CMD_CHAT, ads.Count);
				foreach (string[] f in ads)
				{
					// type, text, picture, start, end, appear seconds, delay seconds
					Write(m, Array.IndexOf(new string[] { "popup", "background", "inline" }, f[0]));
					Write(m, f[4] == "-" ? "" : f[4]);
					Write(m, f[3] == "-" ? new byte[0] : ImageFile(f[3]) ?? new byte[0]);
					Write(m, DateTime.Today);
					Write(m, DateTime.Today.AddDays(1));
					Write(m, long.Parse(f[1]));
					Write(m, long.Parse(f[2]));
				}
				if (m.MessageLength < MAX_FRAME)
					s.Send(m);
			}

			foreach (string[] f in DataLines("notices.txt", null, 2))
				if (f[0] == "announce" || f[0] == "popup")
					s.Send(Msg(BROADCAST, CMD_CHAT, f[1], f[0] == "announce" ? 1 : 0));
			foreach (string[] f in DataLines("notices.txt", "update", 3))
				s.Send(Msg(UPDATE_CLIENT, CMD_CHAT, f[1], f[2]));
			Account account = Accounts.Find(s.User);
			if (account != null && !account.Activated)
				foreach (string[] f in DataLines("notices.txt", "activate", 3))
					s.Send(Msg(ACTIVATION, CMD_CHAT, f[1], f[2].Replace("%user%", s.User)));

			foreach (string[] f in DataLines(Path.Combine("pages", "pages.txt"), "start", 2))
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				values["user"] = s.User;
				SendPage(s, f[1], values);
			}
		}
		#endregion

		#region VService bots
		// services.txt:
		//   service|id|name|welcome text
		//   answer|id|keywords (space separated)|answer
		//   fallback|id|answer for text with no keyword ({0} the text, {1} the keywords known)
		// The state sent back to the client is "<service id>:<number of requests answered>".
		private void BotAnswer(Session s, int id, string state, string content)
		{
			string sid = id.ToString();
			string[] service = DataLines("services.txt", "service", 4).Find(delegate(string[] f) { return f[1] == sid; });
			if (state.Length == 0 && content.Length == 0)
			{
				s.Send(Msg(BOT_WELCOME, CMD_CHAT, service != null ? service[3] : "", sid + ":0"));
				return;
			}
			int count = 0;
			if (state.StartsWith(sid + ":"))
				int.TryParse(state.Substring(sid.Length + 1), out count);

			List<string> lines = new List<string>();
			List<string> known = new List<string>();
			List<string> words = new List<string>(content.ToLower().Split(new char[] { ' ', ',', '.', '?', '!' }, StringSplitOptions.RemoveEmptyEntries));
			foreach (string[] f in DataLines("services.txt", "answer", 4))
			{
				if (f[1] != sid)
					continue;
				string[] keys = f[2].ToLower().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				known.Add(keys[0]);
				foreach (string k in keys)
					if (words.Contains(k))
					{
						lines.Add(f[3]);
						break;
					}
			}
			if (lines.Count == 0)
				foreach (string[] f in DataLines("services.txt", "fallback", 3))
					if (f[1] == sid)
						lines.Add(string.Format(f[2], content, string.Join(", ", known.ToArray())));

			Message answer = Msg(BOT_ANSWER, CMD_CHAT, sid + ":" + (count + 1), lines.Count);
			foreach (string l in lines)
				Write(answer, l);
			s.Send(answer);
		}
		#endregion

		#region Custom pages
		// pages/pages.txt:
		//   start|file                  program sent after log in
		//   upload|webID|fields|file    answer to an upload from page webID: the uploaded fields
		//                               (name:type[=default when empty], type str, int or bool, in
		//                               upload order) fill %name% in the strings of the program file
		private void PageUpload(Session s, byte[] data)
		{
			Message up = new Message(0, 0, data);
			int webId = SerializerHelper.ReadInt(up.Data);
			foreach (string[] f in DataLines(Path.Combine("pages", "pages.txt"), "upload", 4))
			{
				if (f[1] != webId.ToString())
					continue;
				Dictionary<string, string> values = new Dictionary<string, string>();
				values["user"] = s.User ?? "";
				foreach (string field in f[2].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] nt = field.Split(':', '=');
					string v = nt[1] == "int" ? SerializerHelper.ReadInt(up.Data).ToString()
						: nt[1] == "bool" ? SerializerHelper.ReadBoolean(up.Data).ToString() : ReadStr(up);
					values[nt[0]] = (v.Length == 0 && nt.Length > 2) ? nt[2] : v;
				}
				Log("  page upload " + webId + ": " + string.Join(", ", new List<string>(values.Values).ToArray()));
				SendPage(s, f[3], values);
				return;
			}
		}

		private void SendPage(Session s, string file, Dictionary<string, string> values)
		{
			string text = File.ReadAllText(Path.Combine(Path.Combine(DataFolder, "pages"), file), Encoding.UTF8);
			Message m = new Message(PAGE_PROGRAM, CMD_CHAT);
			byte[] code = Assemble(text, values);
			m.Data.Write(code, 0, code.Length);
			s.Send(m);
		}

		// Program commands: name, CodeExecute command number, component kind (-1 none, written after
		// the first argument), arguments: s string, i int (#RRGGBB = opaque colour), b bool, y byte,
		// B { block }, L [ strings ], P [ parameters: str X | int N | bool B | str-of WEB COMP NOTNULL |
		// int-of WEB COMP NOTNULL ]. Every program and block ends with exit (8), added here.
		// "# " starts a comment to the end of the line.
		private static readonly string[] PROGRAM_COMMANDS =
		{
			"close 0 -1 i", "upload 3 -1 iP", "page 4 -1 sib", "command 5 -1 iyBs",
			"textfield 6 0 isiii", "label 6 1 isiii", "link 6 4 isiiBi", "text 6 5 isii",
			"choice 6 7 isiLBi", "focus 7 -1 ii", "exit 8 -1 -", "closetitle 22 -1 s",
			"settext 24 -1 iis", "addfriend 25 -1 s", "chat 26 -1 s", "ok 28 -1 s", "bean 35 -1 iiP",
		};

		/// <summary>Turns a readable page program into CodeExecute bytes; %name% in strings takes the value.</summary>
		public static byte[] Assemble(string text, Dictionary<string, string> values)
		{
			List<string> tokens = new List<string>();
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				if (char.IsWhiteSpace(c))
					i++;
				else if (c == '#' && (i + 1 >= text.Length || char.IsWhiteSpace(text[i + 1])))
					while (i < text.Length && text[i] != '\n')
						i++;
				else if (c == '"')
				{
					// Quoted strings keep a leading quote so that "{" is not a brace.
					StringBuilder sb = new StringBuilder("\"");
					for (i++; i < text.Length && text[i] != '"'; i++)
						sb.Append(text[i] == '\\' && i + 1 < text.Length ? text[++i] : text[i]);
					i++;
					tokens.Add(sb.ToString());
				}
				else if ("{}[]".IndexOf(c) >= 0)
				{
					tokens.Add(c.ToString());
					i++;
				}
				else
				{
					int start = i;
					while (i < text.Length && !char.IsWhiteSpace(text[i]) && "{}[]\"".IndexOf(text[i]) < 0)
						i++;
					tokens.Add(text.Substring(start, i - start));
				}
			}
			int pos = 0;
			return AssembleBlock(tokens, ref pos, values);
		}

		private static byte[] AssembleBlock(List<string> tokens, ref int pos, Dictionary<string, string> values)
		{
			MemoryStream o = new MemoryStream();
			while (pos < tokens.Count && tokens[pos] != "}")
			{
				string name = tokens[pos++];
				string def = Array.Find(PROGRAM_COMMANDS, delegate(string d) { return d.StartsWith(name + " "); });
				if (def == null)
					throw new FormatException("unknown page command " + name);
				string[] p = def.Split(' ');
				SerializerHelper.WriteInt(int.Parse(p[1]), o);
				for (int a = 0; a < p[3].Length && p[3] != "-"; a++)
				{
					switch (p[3][a])
					{
						case 's': SerializerHelper.WriteString(Fill(tokens[pos++], values), o); break;
						case 'i': SerializerHelper.WriteInt(ParseInt(tokens[pos++]), o); break;
						case 'b': SerializerHelper.WriteBoolean(tokens[pos++] == "true", o); break;
						case 'y': SerializerHelper.WriteByte(byte.Parse(tokens[pos++]), o); break;
						case 'B':
							pos++;
							SerializerHelper.WriteBytes(AssembleBlock(tokens, ref pos, values), o);
							pos++;
							break;
						case 'L':
							int first = ++pos;
							while (tokens[pos] != "]")
								pos++;
							SerializerHelper.WriteInt(pos - first, o);
							for (int t = first; t < pos; t++)
								SerializerHelper.WriteString(Fill(tokens[t], values), o);
							pos++;
							break;
						case 'P':
							WriteParameters(tokens, ref pos, values, o);
							break;
					}
					if (a == 0 && p[2] != "-1")
						SerializerHelper.WriteByte(byte.Parse(p[2]), o);
				}
			}
			SerializerHelper.WriteInt(8, o);
			return o.ToArray();
		}

		/// <summary>CodeExecute parameters: type byte (0 int, 1 string, 2 bool), value byte (0 constant, 1 from a component).</summary>
		private static void WriteParameters(List<string> tokens, ref int pos, Dictionary<string, string> values, MemoryStream o)
		{
			MemoryStream list = new MemoryStream();
			int count = 0;
			for (pos++; tokens[pos] != "]"; count++)
			{
				string kind = tokens[pos++];
				string type = kind.StartsWith("int") ? "int" : kind.StartsWith("str") ? "str" : "bool";
				SerializerHelper.WriteByte((byte)(type == "int" ? 0 : type == "str" ? 1 : 2), list);
				SerializerHelper.WriteByte((byte)(kind.EndsWith("-of") ? 1 : 0), list);
				if (kind.EndsWith("-of"))
				{
					SerializerHelper.WriteInt(ParseInt(tokens[pos++]), list);
					SerializerHelper.WriteInt(ParseInt(tokens[pos++]), list);
					SerializerHelper.WriteBoolean(tokens[pos++] == "true", list);
				}
				else if (type == "int")
					SerializerHelper.WriteInt(ParseInt(tokens[pos++]), list);
				else if (type == "str")
					SerializerHelper.WriteString(Fill(tokens[pos++], values), list);
				else
					SerializerHelper.WriteBoolean(tokens[pos++] == "true", list);
			}
			pos++;
			SerializerHelper.WriteInt(count, o);
			list.WriteTo(o);
		}

		private static string Fill(string token, Dictionary<string, string> values)
		{
			string s = token.StartsWith("\"") ? token.Substring(1) : token;
			foreach (KeyValuePair<string, string> v in values)
				s = s.Replace("%" + v.Key + "%", v.Value);
			return s;
		}

		private static int ParseInt(string token)
		{
			if (token.StartsWith("#"))
				return unchecked((int)(0xFF000000 | Convert.ToUInt32(token.Substring(1), 16)));
			return int.Parse(token);
		}
		#endregion

		#region Data files
		/// <summary>
		/// Lines of a data file split at '|' into <paramref name="fields"/> fields (the last keeps any
		/// '|', missing ones are ""), the ones starting with <paramref name="kind"/> (all when null);
		/// '#' lines are comments. Read on each use, so edits apply at once.
		/// </summary>
		private List<string[]> DataLines(string file, string kind, int fields)
		{
			List<string[]> list = new List<string[]>();
			string path = Path.Combine(DataFolder, file);
			if (!File.Exists(path))
				return list;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.Trim().Length == 0 || line.StartsWith("#"))
					continue;
				string[] f = line.Split(new char[] { '|' }, fields);
				Array.Resize(ref f, fields);
				for (int i = 0; i < fields; i++)
					f[i] = f[i] ?? "";
				if (kind == null || f[0] == kind)
					list.Add(f);
			}
			return list;
		}

		/// <summary>Bytes of images/<paramref name="name"/> (any extension when none is given), null when missing.</summary>
		private byte[] ImageFile(string name)
		{
			string folder = Path.Combine(DataFolder, "images");
			if (!Directory.Exists(folder))
				return null;
			string[] found = Directory.GetFiles(folder, Path.HasExtension(name) ? name : name + ".*");
			return found.Length > 0 ? File.ReadAllBytes(found[0]) : null;
		}
		#endregion
	}
}
