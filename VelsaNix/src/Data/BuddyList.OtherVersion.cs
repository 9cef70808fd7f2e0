using System;
using System.Collections.Generic;
using System.Xml;

namespace VelsaNix.Data
{
    /// <summary>
    /// Initialize, Save and Load BuddyList
    /// </summary>
    [Serializable()]
    public class BuddyList:IDisposable
    {
        /// <summary>
        /// The list starts empty, so Groups, Serialize and the lookups work before anything is
        /// added or loaded.
        /// </summary>
        public BuddyList()
        {
            m_Groups = new List<Group>();
        }

        /// <summary>
        /// Get the group list 
        /// There could be empty groups in the group list
        /// </summary>
        public List<Group> Groups
        {
            get { return m_Groups; }
        }

        /// <summary>
        /// Checks if a group is already in the list
        /// </summary>
        /// <param name="sGroupName"></param>
        /// <returns></returns>
        public bool IsGroupExist(string sGroupName)
        {
            // Group names are compared case-insensitively here, but the add, remove, rename and
            // move methods match names exactly.
            foreach (Group g in m_Groups)
                if (g.Name.ToLower() == sGroupName.ToLower())
                    return true;
            return false;
        }

        /// <summary>
        /// Checks if a nick is in the list
        /// </summary>
        /// <param name="nick"></param>
        /// <returns></returns>
        public bool IsBuddyExist(string nick)
        {
            // Stops at the first group holding the nick; a nick can sit in more than one group.
            foreach (Group g in m_Groups)
                if (g.IsBuddyExist(nick))
                    return true;
            return false;
        }

        /// <summary>
        /// Add an existing group to the list
        /// </summary>
        /// <param name="group"></param>
        public void AddGroup(Group group)
        {
            // Adds the group even if its name is already in the list.
            m_Groups.Add(group);
        }

        /// <summary>
        /// Add a group to group list
        /// </summary>
        /// <param name="groupName"></param>
        public void AddGroup(string groupName)
        {
            m_Groups.Add(new Group(groupName));
        }

        /// <summary>
        ///  Remove group from list
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public bool RemoveGroup(string groupName)
        {
            // Removes only the last group with an exact name match and stops there.
            for (int i = m_Groups.Count - 1; i >= 0; i--)
            {
                if (m_Groups[i].Name == groupName)
                {
                    m_Groups.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add a buddy to group
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="buddy"></param>
        public void AddBuddyToGroup(string groupName, Buddy buddy)
        {
            // GroupName is set before the group is looked up, so the buddy carries the new name
            // even when its group has to be created.
            buddy.GroupName = groupName;
            foreach (Group g in m_Groups)
            {
                if (g.Name == groupName)
                {
                    g.AddBuddy(buddy);
                    return ;
                }
            }
            // No group has this exact name, so a new one is created and appended at the end of the
            // list.
            Group ng = new Group(groupName);
            ng.AddBuddy(buddy);
            m_Groups.Add(ng);

        }

        /// <summary>
        /// Remove a buddy from group
        /// </summary>
        /// <param name="nick"></param>
        public void RemoveBuddy(string nick)
        {
            // The nick is removed from every group.
            foreach (Group g in m_Groups)
            {
                g.RemoveBuddy(nick);
            }
        }

        /// <summary>
        /// Update buddy status
        /// </summary>
        /// <param name="nick"></param>
        /// <param name="newStatus"></param>
        public void ChangeBuddyStatus(string nick, BuddyStatus newStatus)
        {
            foreach (Group g in m_Groups)
            {
                g.ChangeBuddyStatus(nick, newStatus);
            }
        }

        /// <summary>
        /// Update buddy status by index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newStatus"></param>
        public void ChangeBuddyStatus(int index, BuddyStatus newStatus)
        {
            // The index is flat across all groups in list order. With groups of 3 and 2 buddies,
            // index 4 lands in the second group at position 1.
            int current=0;
            Group currentGroup=null;
            foreach (Group g in m_Groups)
            {
                // Empty groups never match because the range is empty. A negative or too-large
                // index matches nothing, and no status changes.
                if (current <= index && index < current + g.Buddies.Count)
                {
                    currentGroup = g;
                    break;
                }
                current += g.Buddies.Count;
            }
            if (currentGroup != null)
            {
                // current now holds the count of buddies in the groups before this one.
                int buddyindex = index - current;
                currentGroup.Buddies[buddyindex].Status = newStatus;
            }
        }

        /// <summary>
        /// Change buddy status string
        /// </summary>
        /// <param name="nick"></param>
        /// <param name="newStatusstring"></param>
        public void ChangeBuddyStatusString(string nick, string newStatusstring)
        {
            foreach (Group g in m_Groups)
            {
                g.ChangeBuddyStatusString(nick, newStatusstring);
            }
        }

        /// <summary>
        /// Change buddy status string
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newStatusstring"></param>
        public void ChangeBuddyStatusString(int index, string newStatusstring)
        {
            // This uses the same flat indexing as ChangeBuddyStatus(int, BuddyStatus). An
            // out-of-range index changes nothing.
            int current = 0;
            Group currentGroup = null;
            foreach (Group g in m_Groups)
            {
                if (current <= index && index < current + g.Buddies.Count)
                {
                    currentGroup = g;
                    break;
                }
                current += g.Buddies.Count;
            }
            if (currentGroup != null)
            {
                int buddyindex = index - current;
                currentGroup.Buddies[buddyindex].StatusString = newStatusstring;
            }
        }

        /// <summary>
        /// Is the selected group empty
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsGroupEmpty(string name)
        {
            foreach (Group g in m_Groups)
            {
                if (g.Name == name)
                    return (g.BuddiesCount > 0);
            }
            return false;
        }



        /// <summary>
        /// Remove group from group list
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public bool DeleteGroup(string groupName)
        {
            foreach (Group g in m_Groups)
            {
                if (g.Name == groupName && g.BuddiesCount > 0)
                    return m_Groups.Remove(g);
            }
            return false;
        }


        /// <summary>
        /// Delete a nick from the list
        /// </summary>
        /// <param name="nick"></param>
        public void DeleteNick(string nick)
        {
            foreach (Group g in m_Groups)
            {
                g.RemoveBuddy(nick);
            }
        }

        /// <summary>
        /// Rewrite group name
        /// </summary>
        /// <param name="oldGroupName"></param>
        /// <param name="newGroupName"></param>
        /// <returns></returns>
        public bool RenameGroup(string oldGroupName, string newGroupName)
        {
            // The rename is refused when the new name already exists exactly, even if the old name
            // is missing. Renaming a group to its own name also returns false.
            foreach (Group g in m_Groups)
            {
                if (g.Name == newGroupName)
                    return false;
            }

            // Only the first group with the old name is renamed.
            foreach (Group g in m_Groups)
            {
                if (g.Name == oldGroupName)
                {
                    g.Name = newGroupName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Buddy Change Group
        /// </summary>
        /// <param name="curretNick"></param>
        /// <param name="currentGroupname"></param>
        /// <param name="newGroupname"></param>
        public void ChangeGroup(string curretNick, string currentGroupname, string newGroupname)
        {
            // Only the first buddy with this nick in the first group with the current name is
            // moved. If none is found, nothing changes.
            Buddy b = null;
            foreach (Group g in m_Groups)
            {
                if (g.Name == currentGroupname)
                {
                    for (int i = 0; i < g.BuddiesCount; i++)
                    {
                        if (g.Buddies[i].Nick == curretNick)
                        {
                            b = g.Buddies[i];
                            g.Buddies.RemoveAt(i);
                            break;
                        }
                    }
                }
                if (b != null)
                    break;
            }
            // The buddy is taken out before it is added. The target group is created if it does
            // not exist.
            if (b != null)
                AddBuddyToGroup(newGroupname, b);
        }

        /// <summary>
        /// Returns the stored spelling of a group name that matches case-insensitively, or null if
        /// none matches.
        /// </summary>
        public string GetGroupNameOf(string groupname)
        {
            foreach (Group g in m_Groups)
            {
                if (g.Name.ToLower() == groupname.ToLower())
                    return g.Name;
            }
            return null;
        }

        /// <summary>
        /// Save buddy list to the xml
        /// </summary>
        /// <param name="writer"></param>
        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("BuddyList");
            // The count is written before the groups because Deserialize reads it first to know
            // how many group elements follow.
            writer.WriteElementString("GroupCount", m_Groups.Count.ToString());

            foreach (Group group in m_Groups)
            {
                group.Serialize(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Load buddy list from xml
        /// </summary>
        /// <param name="reader"></param>
        public void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement("BuddyList");
            //gets count of groups
            int gCount = reader.ReadElementContentAsInt("GroupCount", "");

            // Any groups already loaded are discarded and the list is rebuilt from the XML.
            m_Groups = new List<Group>(gCount);
            for (int i = 0; i < gCount; i++)
            {
                Group g = new Group(reader);
                AddGroup(g);
            }
            reader.ReadEndElement();//Buddylist
        }

        public void Dispose()
        {
            // Clearing leaves the object usable with an empty list.
            m_Groups.Clear();
        }

        private List<Group> m_Groups;
    }
}
