using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GDIPlusLib.HTML
{
	/// <summary>
	/// Reads the small HTML the notifications use: text, bold (&lt;b&gt;, &lt;strong&gt;), line
	/// breaks (&lt;br/&gt;, &lt;p&gt;, &lt;/p&gt;, &lt;div&gt;) and &lt;input name=... value=...&gt;.
	/// Other tags are dropped; character entities are decoded.
	/// </summary>
	public static class HtmlText
	{
		#region Nested Types
		public enum PartKind
		{
			Text,
			LineBreak,
			Input
		}

		/// <summary>
		/// One piece of the text: a run of text (Bold), a line break, or an input box (Name, Value).
		/// </summary>
		public class Part
		{
			public readonly PartKind Kind;
			public readonly string Text;
			public readonly bool Bold;
			public readonly string Name;
			public readonly string Value;

			public Part(PartKind kind, string text, bool bold, string name, string value)
			{
				this.Kind = kind;
				this.Text = text;
				this.Bold = bold;
				this.Name = name;
				this.Value = value;
			}
		}
		#endregion

		#region Patterns
		private static readonly Regex m_reTag = new Regex(@"<(/?)\s*([a-zA-Z]+)([^>]*)>", RegexOptions.Compiled);
		private static readonly Regex m_reAttr = new Regex(@"([a-zA-Z_:-]+)\s*=\s*(""([^""]*)""|'([^']*)'|([^\s""'>/]+))", RegexOptions.Compiled);
		private static readonly Regex m_reEntity = new Regex(@"&(#[0-9]+|#x[0-9a-fA-F]+|[a-zA-Z]+);", RegexOptions.Compiled);
		private static readonly Regex m_reSpace = new Regex(@"\s+", RegexOptions.Compiled);
		#endregion

		#region Parsing
		public static List<Part> Parse(string html)
		{
			List<Part> parts = new List<Part>();
			if (string.IsNullOrEmpty(html)) return parts;

			int bold = 0;
			int pos = 0;
			foreach (Match m in m_reTag.Matches(html))
			{
				AddText(parts, html.Substring(pos, m.Index - pos), bold > 0);
				pos = m.Index + m.Length;

				bool closing = m.Groups[1].Value == "/";
				string tag = m.Groups[2].Value.ToLowerInvariant();
				switch (tag)
				{
					case "b":
					case "strong":
						bold = closing ? Math.Max(0, bold - 1) : bold + 1;
						break;
					case "br":
					case "p":
					case "div":
						if (!(closing && tag == "br"))
							parts.Add(new Part(PartKind.LineBreak, null, false, null, null));
						break;
					case "input":
						if (!closing)
						{
							Dictionary<string, string> attrs = ReadAttributes(m.Groups[3].Value);
							string name, value, type;
							attrs.TryGetValue("name", out name);
							attrs.TryGetValue("value", out value);
							attrs.TryGetValue("type", out type);
							if (name != null && (type == null || type.ToLowerInvariant() == "text" || type.ToLowerInvariant() == "password"))
								parts.Add(new Part(PartKind.Input, null, false, name, value ?? string.Empty));
						}
						break;
				}
			}
			AddText(parts, html.Substring(pos), bold > 0);
			return parts;
		}

		public static string Decode(string text)
		{
			return m_reEntity.Replace(text, delegate(Match m)
			{
				string e = m.Groups[1].Value;
				if (e.StartsWith("#x") || e.StartsWith("#X")) return ((char)Convert.ToInt32(e.Substring(2), 16)).ToString();
				if (e.StartsWith("#")) return ((char)int.Parse(e.Substring(1))).ToString();
				switch (e.ToLowerInvariant())
				{
					case "amp": return "&";
					case "lt": return "<";
					case "gt": return ">";
					case "quot": return "\"";
					case "apos": return "'";
					case "nbsp": return "\u00A0";
					default: return m.Value;
				}
			});
		}

		private static void AddText(List<Part> parts, string raw, bool bold)
		{
			// White space collapses to one blank, as in a browser.
			string text = m_reSpace.Replace(raw, " ");
			if (text.Length == 0 || (text == " " && (parts.Count == 0 || parts[parts.Count - 1].Kind != PartKind.Text))) return;
			parts.Add(new Part(PartKind.Text, Decode(text), bold, null, null));
		}

		private static Dictionary<string, string> ReadAttributes(string s)
		{
			Dictionary<string, string> attrs = new Dictionary<string, string>();
			foreach (Match a in m_reAttr.Matches(s))
			{
				string value = a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Success ? a.Groups[4].Value : a.Groups[5].Value;
				attrs[a.Groups[1].Value.ToLowerInvariant()] = Decode(value);
			}
			return attrs;
		}
		#endregion
	}
}
