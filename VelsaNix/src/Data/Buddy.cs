/*
 * Holds one buddy-list contact: nick, real name, phone, email, status with its status string,
 * group, avatar numbers and a few counters. The constructors and the Nick setter lower-case the
 * nick. == and GetHashCode use only the nick, while Equals also compares name, status, status
 * string, phone and email. The status string survives only while the status is STATUS_ONLINE.
 * Serialize and Deserialize handle a Buddy XML element holding nick, name, phone, email and avatar
 * numbers, and every loaded buddy starts offline.
 */
using System;
using System.Text;
using System.Xml;
using GDIPlusLib.ControlPlus;

namespace VelsaNix.Data
{
	[Serializable()]
	public class Buddy : SmartListItem
	{
		// ATTRIBUTES
		private string m_sNick = null;
		private string m_sRealName = null;
		private string m_sPhoneNumber = null;
		private string m_sEmail = null;
		private string m_sData;
		private BuddyStatus m_iStatus;
		private string m_sStatusstring;
	    private string m_sGroup;
		public int subscription;
		/// <summary>
		/// Starts as an empty array, so Serialize on a buddy made by the default constructor writes
		/// LengthAvatar 0 and no items.
		/// </summary>
		public int[] avatar = new int[0];
		private int level;
		private int status;
		public int index;

		// CONSTRUCTORS
		public Buddy()
		{
		}

		/// <summary>
		/// Constructor with full information user specified
		/// </summary>
		/// <param name="nick"></param>
		/// <param name="realName"></param>
		/// <param name="phoneNumber"></param>
		/// <param name="email"></param>
		/// <param name="status"></param>
		public Buddy(string nick, string realName, string phoneNumber, string email, BuddyStatus status, string statusstring)
		{
			// Nick and email are lower-cased here, so a null nick or email throws.
			this.m_sNick = nick.ToLower();
			this.m_sRealName = realName;
			this.m_sPhoneNumber = phoneNumber;
			this.m_sEmail = email.ToLower();
			this.m_iStatus = status;
			this.m_sStatusstring = ((this.m_iStatus == BuddyStatus.STATUS_ONLINE) ? statusstring : string.Empty);
		}

		public Buddy(string nick, string realName, int status, string statusString, int[] avatar, int subcription, int index)
		{
			// Goes through the setters, so the nick is lower-cased. Status must be set before
			// StatusString, because the StatusString setter keeps its value only when the status
			// is already STATUS_ONLINE. Phone and email stay null.
			this.Nick = nick;
			this.RealName = realName;
			this.Status = (BuddyStatus)status;
			this.StatusString = statusString;
			this.avatar = avatar;
			this.subscription = subcription;
			this.index = index;
		}

		// GETTERS & SETTERS
		public string Nick
		{
			get { return m_sNick; }
			// Lower-cased so that == and GetHashCode, which use only the nick, ignore case.
			set { m_sNick = value.ToLower(); }
		}

		public string RealName
		{
			get { return m_sRealName; }
			set { m_sRealName = value; }
		}

		public string PhoneNumber
		{
			get { return m_sPhoneNumber; }
			set { m_sPhoneNumber = value; }
		}

		public string Email
		{
			get { return m_sEmail; }
			set { m_sEmail = value; }
		}

		public BuddyStatus Status
		{
			get { return m_iStatus; }
			set {
				m_iStatus = value;
				// Leaving the online state drops the status string. Going back online leaves it
				// empty until StatusString is set again.
				if (m_iStatus != BuddyStatus.STATUS_ONLINE)
					m_sStatusstring = string.Empty;
			}
		}

		public string StatusString
		{
			get { return m_sStatusstring; }
			set { m_sStatusstring = ((m_iStatus == BuddyStatus.STATUS_ONLINE) ? value : string.Empty); }
		}

		public string Data
		{
			get { return m_sData; }
			set { m_sData = value; }
		}

		public string GroupName
		{
			get { return m_sGroup; }
			set { m_sGroup = value; }
		}

		public int Level
		{
			get { return this.level; }
			set { this.level = value; }
		}

		public int[] Avarta
		{
			get { return this.avatar; }
			set { this.avatar = value; }
		}

		// OPERATORS
		public static bool operator ==(Buddy b1, Buddy b2)
		{
			// The object casts keep these null tests from calling this operator again. Both null
			// counts as equal, and exactly one null counts as unequal.
			if ((object)b2 == null && (object)b1 == null)
			{
				return true;
			}
			else if ((object)b2 != null && (object)b1 != null)
			{
				return b1.Nick == b2.Nick;
			}
			return false;
		}

		public static bool operator !=(Buddy b1, Buddy b2)
		{
			return !(b1 == b2);
		}

		// OVERRIDED
		public override bool Equals(object obj)
		{
			if (obj is Buddy)
			{
				Buddy b = (Buddy)obj;
				// Stricter than ==: two buddies with the same nick but different statuses are ==
				// yet not Equals.
				return Nick == b.Nick && RealName == b.RealName && Status == b.Status
					   && StatusString == b.StatusString && PhoneNumber == b.PhoneNumber
					   && Email == b.Email;
			}
			return false;
		}

		public override string ToString()
		{
			return RealName + " (" + Nick + ")";
		}

		public string ToHTMLString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("- Velsanix ID: <b>");
			sb.Append(HtmlEncode(m_sNick));
			sb.Append("</b><br />");
			sb.Append("- Full Name: ");
			sb.Append(HtmlEncode(m_sRealName));
			sb.Append("<br />");
			sb.Append("- Phone Number: ");
			sb.Append(HtmlEncode(m_sPhoneNumber));
			sb.Append("<br />");
			sb.Append("- Email: ");
			sb.Append(HtmlEncode(m_sEmail));
			sb.Append("<br />");
			sb.Append(HtmlEncode(m_sNick));
			sb.Append(" is now <b>");
			sb.Append(m_iStatus == BuddyStatus.STATUS_ONLINE ? "Online" : "Offline");
			sb.Append("</b><br />");

			return sb.ToString();
		}

		private static string HtmlEncode(string text)
		{
			// A null field gives null, which StringBuilder.Append adds as nothing.
			if (text == null)
				return null;
			// & must be replaced first; otherwise "<" would become "&lt;" and then "&amp;lt;".
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
				.Replace("\"", "&quot;").Replace("'", "&#39;");
		}

		public override int GetHashCode()
		{
			// Uses only the nick, which Equals also compares, so Equals objects share a hash code.
			return m_sNick.GetHashCode();
		}

		// SERIALIZER
		public void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Buddy");
			
			writer.WriteElementString("Nick", m_sNick);
			writer.WriteElementString("RealName", m_sRealName);
			writer.WriteElementString("PhoneNum", m_sPhoneNumber);
			writer.WriteElementString("Email", m_sEmail);
			// The count comes before the items so Deserialize knows how many to read. For example,
			// avatar {3, 7} writes LengthAvatar 2, then item 3 and item 7.
			writer.WriteElementString("LengthAvatar", avatar.Length.ToString());
			for (int i = 0; i < avatar.Length; i++)
			{
				writer.WriteElementString("item", avatar[i].ToString());
			}
			writer.WriteEndElement();
		}

		public void InitCaroGameEntry()
		{
			
		}

		public void Deserialize(XmlReader reader)
		{
			// Elements must come in the order Serialize writes them: Nick, RealName, PhoneNum,
			// Email, LengthAvatar, then the items.
			reader.ReadStartElement("Buddy");
			this.m_sNick = reader.ReadElementContentAsString("Nick","");
			this.m_sRealName = reader.ReadElementContentAsString("RealName","");
			this.m_sPhoneNumber = reader.ReadElementContentAsString("PhoneNum","");
			this.m_sEmail = reader.ReadElementContentAsString("Email","");
			int length = reader.ReadElementContentAsInt("LengthAvatar", "");
			this.avatar = new int[length];
			for (int i = 0; i < length; i++)
			{
				this.avatar[i] = reader.ReadElementContentAsInt("item","");
			}
			// Status, group, status string, data, level, subscription and index are not saved, so
			// loaded buddies start offline with an empty group and status string.
			this.m_iStatus = BuddyStatus.STATUS_OFFLINE;
			this.m_sGroup = this.m_sStatusstring = string.Empty;
			reader.ReadEndElement();
		}
	}
}
