/*
 * Stores the contact groups in order, each holding its buddies, and answers lookups by group name
 * or buddy nick across all groups. Group name matching is case-insensitive in IsGroupExist and
 * GetGroupNameOf but exact elsewhere. Index-based updates count buddies across groups in list
 * order, without group headers. Serialize writes a group count followed by each group, and
 * Deserialize reads that count and builds that many groups from the reader.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace VelsaNix.Data
{
  [Serializable]
  public class BuddyList : IDisposable 
  {
    private List<Group> m_Groups = null;
    public BuddyList()
    {
      m_Groups = new List<Group>();
    }

    public List<Group> Groups
    {
      get{ return m_Groups;}
    }

    public bool IsGroupExist(string sGroupName)
    {
      foreach (Group grp in m_Groups)
        if (grp.Name.ToLower() == sGroupName.ToLower())
          return true;

      return false;
    }

    public bool IsBuddyExist(string nick) 
    {
      foreach (Group grp in m_Groups)
        if (grp.IsBuddyExist(nick))
          return true;

      return false;
    }

    public void AddGroup(Group group)
    {
      m_Groups.Add(group);
    }

    public void AddGroup(string groupName)
    {
      m_Groups.Add(new Group(groupName));
    }

    /// <summary>
    /// Searches from the end, so only the last group with an exactly matching name is removed.
    /// </summary>
    public bool RemoveGroup(string groupName)
    {
      for (int i = m_Groups.Count -1; i >= 0 ; i--)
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
    /// Sets the buddy's GroupName first, then adds it to the first group whose name matches
    /// exactly, or creates a new group at the end of the list when none does.
    /// </summary>
    public void AddBuddyToGroup(string groupName, Buddy buddy)
    {
      buddy.GroupName = groupName;
      foreach (Group grp in m_Groups)
      {
        if (grp.Name == groupName)
        {
          grp.AddBuddy(buddy);
          return;
        }
      }

      Group nGroup = new Group(groupName);
      nGroup.AddBuddy(buddy);
      m_Groups.Add(nGroup);
    }

    public void RemoveBuddy(string nick)
    {
      foreach (Group grp in m_Groups)
        grp.RemoveBuddy(nick);
    }

    public void ChangeBuddyStatus(string nick, BuddyStatus newStatus)
    {
      foreach (Group grp in m_Groups)
        grp.ChangeBuddyStatus(nick, newStatus);
    }

    /// <summary>
    /// Walks the groups adding up buddy counts to find the one that holds the flat index. For
    /// example, with groups of 3 and 2 buddies, index 4 skips the first group (accCount becomes 3)
    /// and sets buddy 1 of the second. An index outside every group changes nothing.
    /// </summary>
    public void ChangeBuddyStatus(int index, BuddyStatus newStatus)
    {
      int accCount = 0;
      Group foundGroup = null;
      foreach (Group grp in m_Groups)
      {
        if (accCount <= index && index < accCount + grp.Buddies.Count)
        {
          foundGroup = grp;
          break;
        }
        else
          accCount += grp.Buddies.Count;
      }

      if (foundGroup != null)
      {
        int findIndex = index - accCount;
        foundGroup.Buddies[findIndex].Status = newStatus;
      }
    }

    public void ChangeBuddyStatusString(string nick, string newStatusstring)
    {
      foreach (Group grp in m_Groups)
        grp.ChangeBuddyStatusString(nick, newStatusstring);
    }

    public void ChangeBuddyStatusString(int index, string newStatusstring)
    {
      int accCount = 0;
      Group foundGroup = null;
      foreach (Group grp in m_Groups)
      {
        if (accCount <= index && index < accCount + grp.Buddies.Count)
        {
          foundGroup = grp;
          break;
        }
        else
          accCount += grp.Buddies.Count;
      }

      if (foundGroup != null)
      {
        int findIndex = index - accCount;
        foundGroup.Buddies[findIndex].StatusString = newStatusstring;
      }
    }

    public bool IsGroupEmpty(string name)
    {
      foreach (Group g in m_Groups)
      {
        if (g.Name == name)
          return g.BuddiesCount > 0;
      }
      return false;
    }

    public bool DeleteGroup(string groupName)
    {
      foreach (Group g in m_Groups)
        if (g.Name == groupName && g.BuddiesCount > 0 )
          return m_Groups.Remove(g);

      return false;
    }

    public void DeleteNick(string nick)
    {
      foreach (Group g in m_Groups)
        g.RemoveBuddy(nick);

    }
    /// <summary>
    /// Fails when any group already has the new name, including renaming a group to its own name.
    /// Otherwise it renames the first exact match.
    /// </summary>
    public bool RenameGroup(String oldGroupName, String newGroupName)
    {

      foreach (Group g2 in m_Groups)
        if (g2.Name == newGroupName) return false;

      foreach (Group g in m_Groups)
        if (g.Name == oldGroupName) { g.Name = newGroupName; return true; };

      return false;
    }


    /// <summary>
    /// Looks for the nick only inside the named group and takes the first match out.
    /// AddBuddyToGroup then re-adds it, creating the target group if it is missing. If the buddy is
    /// not found, nothing changes.
    /// </summary>
    public void ChangeGroup(String curretNick, String currentGroupname, String newGroupname)
    {
      Buddy selB = null;
      foreach (Group g in m_Groups)
      {
        if (g.Name == currentGroupname)
        {
          for (int i = 0; i < g.BuddiesCount; i++)
            if (g.Buddies[i].Nick == curretNick)
            {
              selB = g.Buddies[i];
              g.Buddies.RemoveAt(i);
              break;
            }

        }
        if (selB != null)
          break;
      }
      if (selB != null)
        this.AddBuddyToGroup(newGroupname, selB);


    }

    /// <summary>
    /// Returns the stored spelling of a group name matched case-insensitively, or null when none
    /// matches.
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
    public void Serialize(XmlWriter writer)
    {
      writer.WriteStartElement("BuddyList");
      writer.WriteElementString("GroupCount", m_Groups.Count.ToString());
      foreach (Group grp in m_Groups)
      {
        grp.Serialize(writer);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Replaces the group list outright, so anything held before is dropped. The reader must be
    /// positioned on a BuddyList element whose GroupCount matches the number of group elements that
    /// follow.
    /// </summary>
    public void Deserialize(XmlReader reader)
    {
      reader.ReadStartElement("BuddyList");
      int groupCount = reader.ReadElementContentAsInt("GroupCount", "");
      m_Groups = new List<Group>(groupCount);
      for (int i = 0; i < groupCount; i++)
      {
        Group grp = new Group(reader);
        AddGroup(grp);
      }
      reader.ReadEndElement();
    }

    public void Dispose()
    {
      m_Groups.Clear();
    }

    //Returns the avatar of the buddy based on nickname.
    // returns null if no buddy has the given nickname
    public int[] getAvarta(String nickname)
    {

      foreach (Group grp in m_Groups)
      {

        foreach (Buddy buddy in grp.Buddies)
        {
          if (buddy.Nick.Equals(nickname))
          {
            // return avarta of the buddy from his nickname
            return buddy.avatar;
          }

        }

      }

      return null;
    }

    /// <summary>
    /// Returns the first buddy, in group order, whose nick matches exactly (case-sensitive), or
    /// null when none does.
    /// </summary>
    public Buddy getBuddy(String nickname)
    {

      foreach (Group grp in m_Groups)
      {

        foreach (Buddy buddy in grp.Buddies)
        {
          if (buddy.Nick.Equals(nickname))
          {
            return buddy;
          }

        }

      }

      return null;
    }
  }
}
