/*
 * Holds a named group of Buddy objects with a collapse state, as an item for smart lists. Every
 * buddy added through AddBuddy, or left in place when Name changes, gets its GroupName set to this
 * group's name. The lookups lower-case the nick they are given but compare it exactly against each
 * stored Nick, so only buddies stored with lower-case nicks can match. Serialize and Deserialize
 * use the same element order: Group, Name, BdCount, then that many Buddy elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GDIPlusLib.ControlPlus;

namespace VelsaNix.Data
{
	/// <summary>
	/// Summary description for Group.
	/// </summary>
	[Serializable()]
	public class Group : SmartListItem
	{
		private string m_sName;
		private GroupStatus m_iStatus;

		private List<Buddy> m_Buddies;

		public Group(XmlReader reader)
		{
			Deserialize(reader);
		}

		public Group(string sName)
		{
			m_sName = sName;
            m_Buddies = new List<Buddy>();
		}

		/// <summary>
		/// Keeps the caller's list itself, not a copy, and does not set GroupName on its buddies.
		/// </summary>
		public Group(string sName, List<Buddy> buddies)
		{
			m_sName = sName;
			m_Buddies = buddies;
		}

		public string Name
		{
			get
			{
				return m_sName;
			}

			// Renames the group and sets the new name on every current buddy.
			set
			{
				m_sName = value;

				foreach (Buddy bdd in m_Buddies)
					bdd.GroupName = m_sName; 
			}
		}

		public GroupStatus Status
		{
			get
			{
				return m_iStatus;
			}

			set
			{
				m_iStatus = value;
			}
		}

		public int BuddiesCount
		{
			get
			{
				return m_Buddies.Count;
			}
		}

        public List<Buddy> Buddies
		{
			get
			{
				return m_Buddies;
			}
		}

		public void AddBuddy(Buddy buddy)
		{
			buddy.GroupName = m_sName;
			m_Buddies.Add(buddy);
		}

		public bool IsBuddyExist(string sNick)
		{
			sNick = sNick.ToLower();
			foreach (Buddy bdd in m_Buddies)
				if (bdd.Nick == sNick)
					return true;
			return false;
		}

		/// <summary>
		/// Removes by reference equality as used by List.Remove, and returns false when the buddy
		/// is absent.
		/// </summary>
		public bool RemoveBuddy(Buddy buddy)
		{
			return m_Buddies.Remove(buddy);
		}

		public bool RemoveBuddy(string sBuddyNick)
		{
			sBuddyNick = sBuddyNick.ToLower();
			for (int i = 0; i < m_Buddies.Count; i++)
			{
				if (m_Buddies[i].Nick == sBuddyNick)
				{
					m_Buddies.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		public bool ChangeBuddyStatus(string nick, BuddyStatus iStatus)
		{
			nick = nick.ToLower();
			foreach (Buddy bdd in m_Buddies)
			{
				if (bdd.Nick == nick)
				{
					bdd.Status = iStatus;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Changes the text only for a buddy that matches and is STATUS_ONLINE. An offline match
		/// returns false.
		/// </summary>
		public bool ChangeBuddyStatusString(string sNick, string sStatus)
		{
			sNick = sNick.ToLower();
			foreach (Buddy bdd in m_Buddies)
			{
				if (bdd.Nick == sNick && bdd.Status == BuddyStatus.STATUS_ONLINE)
				{
					bdd.StatusString = sStatus;
					return true;
				}
			}
			return false;
		}

		public void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement("Group");
			writer.WriteElementString("Name", m_sName);
			writer.WriteElementString("BdCount", m_Buddies.Count.ToString());
			foreach (Buddy bdd in m_Buddies)
			{
				bdd.Serialize(writer);
			}
			writer.WriteEndElement();

		}

		/// <summary>
		/// Reads BdCount first so the list is sized in advance. Each buddy goes through AddBuddy,
		/// so it takes the group name just read.
		/// </summary>
		public void Deserialize(XmlReader reader)
		{
			reader.ReadStartElement("Group");
			
			m_sName = reader.ReadElementContentAsString("Name", "");
			int iCount = reader.ReadElementContentAsInt("BdCount", "");
			m_Buddies = new List<Buddy>(iCount);

			for (int i = 0; i < iCount; i++)
			{
				Buddy bdd = new Buddy();
				bdd.Deserialize(reader);
				AddBuddy(bdd);
			}

			reader.ReadEndElement();
		}

	}
}
