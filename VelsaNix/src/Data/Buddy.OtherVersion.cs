/*
 * Holds one contact shown as an item in a smart list. It keeps the nick and email in lower case
 * and keeps the status text only while the contact is online. The constructor and the Status and
 * StatusString setters share that rule, so Status must be set before StatusString or the text is
 * dropped. Serialize and Deserialize move the nick, real name, phone number and email through XML,
 * and a loaded contact starts offline with no group or status text. The == operator compares nicks
 * only, while Equals compares six fields.
 */
using System;
using System.Xml;
using System.Text;
using GDIPlusLib.ControlPlus;
using GDIPlus = System.Drawing;

namespace VelsaNix.Data
{
	/// <summary>
	/// Summary description for Buddy.
	/// </summary>
	[Serializable]
	public class Buddy: GDIPlusLib.ControlPlus.SmartListItem
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public Buddy()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Buddy(string nick, string realName, string phoneNumber, string email, BuddyStatus status, string statusstring)
		{
			// nick and email must not be null, since ToLower is called on them; the status text is
			// kept only when status is STATUS_ONLINE, so any other status starts with an empty
			// one.
			m_sNick = nick.ToLower();
			m_sRealName = realName;
			m_sPhoneNumber = phoneNumber;
			m_sEmail = email.ToLower();
			m_iStatus = status;
			m_sStatusstring = (m_iStatus == BuddyStatus.STATUS_ONLINE) ? statusstring : string.Empty;
		}

		#region Private Fields
		private string m_sNick;
		private string m_sRealName;
		private string m_sPhoneNumber;
		private string m_sEmail;
		private BuddyStatus m_iStatus;
		private string m_sStatusstring;		
		/// <summary>
		/// Null until GroupName is set; Deserialize sets it to empty.
		/// </summary>
		private string m_sGroup = null;
		#endregion

		#region Public Properties

		/// <summary>
		/// Name
		/// </summary>
		public string Nick
		{
			get{return m_sNick;}
			// Lower-cases each assigned nick, as the constructor does; a null value throws here.
			set{m_sNick = value.ToLower();}
		}

		/// <summary>
		/// Name
		/// </summary>
		public string RealName
		{
			get{return m_sRealName;}
			set{m_sRealName = value;}
		}

		/// <summary>
		/// Phone Number
		/// </summary>
		public string PhoneNumber
		{
			get{return m_sPhoneNumber;}
			set{m_sPhoneNumber = value;}
		}

		/// <summary>
		/// Email
		/// </summary>
		public string Email
		{
			get{return m_sEmail;}
			set{m_sEmail = value;}
		}

		/// <summary>
		/// Status
		/// </summary>
		public BuddyStatus Status
		{
			get { return m_iStatus; }
			set 
			{ 
				m_iStatus = value;
				// Leaving the online state clears the status text, so a later StatusString read
				// returns empty.
				if (m_iStatus != BuddyStatus.STATUS_ONLINE)
				{
					m_sStatusstring = string.Empty;
				}
			}
		}

		/// <summary>
		/// Status string
		/// </summary>
		public string StatusString
		{
			get { return m_sStatusstring; }
			// Text assigned while the contact is not online is discarded, so set Status to
			// STATUS_ONLINE first.
			set { m_sStatusstring = (m_iStatus == BuddyStatus.STATUS_ONLINE) ? value : string.Empty; }
		}

		/// <summary>
		/// Group Name
		/// </summary>
		public string GroupName
		{
			get { return m_sGroup; }
			set { m_sGroup = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// ==
		/// </summary>
		public static bool operator ==(Buddy b1, Buddy b2)
		{

			// Casting to object avoids calling this operator again; two null references are equal,
			// and one null with one non-null is not.
			if ((object)b2 == null && (object)b1 == null)
			{
				return true;
			}
			else if ((object)b2 != null && (object)b1 != null)
			{
				// Only the nick decides ==; for example two Buddy objects with nick "n" and
				// different real names are == but not Equals.
				return (b1.Nick == b2.Nick);
			}

			return false;
		}

		/// <summary>
		/// !=
		/// </summary>
		public static bool operator !=(Buddy b1, Buddy b2)
		{
			return !(b1 == b2);
		}

		/// <summary>
		/// Equals
		/// </summary>
		public override bool Equals(object obj)
		{
			// Compares nick, real name, status, status text, phone and email; the group name plays
			// no part.
			if ((obj is Buddy))
			{
				Buddy b = (Buddy) obj;
				return ((this.Nick == b.Nick)
					&& (this.RealName == b.RealName)
					&& (this.Status == b.Status)
					&& (this.StatusString == b.StatusString)
					&& (this.PhoneNumber == b.PhoneNumber)
					&& (this.Email == b.Email));
			}
			return false;
		}

		/// <summary>
		/// To View
		/// </summary>
		public override string ToString()
		{
			// RealName "R" and Nick "n" give "R (n)"; a null RealName gives " (n)".
			return RealName + " (" + Nick + ")";
		}

		/// <summary>
		/// To HTML string
		/// </summary>
		public string ToHTMLString()
		{
			// Each field is encoded before it is appended, so a nick like "a<b" renders as the
			// text a&lt;b rather than as markup.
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
			// Every status other than STATUS_ONLINE is shown as Offline.
			sb.Append((m_iStatus == BuddyStatus.STATUS_ONLINE) ? "Online" : "Offline");
			sb.Append("</b><br />");

			return sb.ToString();
		}

		private static string HtmlEncode(string text)
		{
			if (text == null)
			{
				// Null fields, such as those of a Buddy made by the parameterless constructor,
				// render as nothing.
				return string.Empty;
			}
			// & must be replaced first. Otherwise "<" would become "&lt;" and then "&amp;lt;".
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
		}

		#endregion

		#region GetHashCode

		public override int GetHashCode()
		{
			// Hashes the nick alone, matching ==, so buddies equal by nick share a hash; a null
			// nick throws here.
			return m_sNick.GetHashCode();
		}

		#endregion

		#region Serialization Implementation

		public void Serialize(XmlWriter writer)
		{
			// Status, status text and group are not written, so they are not kept across a save
			// and load.
			writer.WriteStartElement("Buddy");
			writer.WriteElementString("Nick", m_sNick);
			writer.WriteElementString("RealName", m_sRealName);
			writer.WriteElementString("PhoneNum", m_sPhoneNumber);
			writer.WriteElementString("Email", m_sEmail);
			writer.WriteEndElement();
		}

		public void InitCaroGameEntry()
		{
		}

		public void Deserialize(XmlReader reader)
		{	
			// Reads the elements in the order Serialize writes them, because each
			// ReadElementContentAsString call expects the named element next; the nick is stored
			// as read, without lower-casing.
			reader.ReadStartElement("Buddy");
			this.m_sNick = reader.ReadElementContentAsString("Nick", "");
			this.m_sRealName = reader.ReadElementContentAsString("RealName", "");
			this.m_sPhoneNumber = reader.ReadElementContentAsString("PhoneNum", "");
			this.m_sEmail = reader.ReadElementContentAsString("Email", "");
			this.m_iStatus = BuddyStatus.STATUS_OFFLINE;
			this.m_sGroup = m_sStatusstring = string.Empty;
			reader.ReadEndElement();
		}
		#endregion
	}
}
