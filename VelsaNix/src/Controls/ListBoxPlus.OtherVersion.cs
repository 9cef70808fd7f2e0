/*
 * Shows a contact list of group headers and buddies with different row heights, and overlays the
 * selected row with one of two shared child controls. Painting, hit testing and overlay placement
 * all work from the per-type heights HEIGHT_GROUP and HEIGHT_BUDDY, so they stay in line with each
 * other. PopulateBuddyList rebuilds the rows from a BuddyList, clamps the old selection and then
 * calls UpdateSelectedItem. That method fills the group or buddy overlay from the selected item
 * and places it at the row's top edge. Events from both overlays are raised again through this
 * control's own events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GDIPlusLib.ControlPlus;
using VelsaNix.Data;
using System.Globalization;
using System.Drawing.Imaging;
using System.Resources;
using VelsaNix.Properties;
namespace VelsaNix.Controls
{
  public class ListBoxPlus : SmartList
  {
    /// <summary>
    /// Single overlay reused for whichever group header is selected; it is never created per row.
    /// </summary>
    private GroupPlus group;
    /// <summary>
    /// Single overlay reused for whichever buddy row is selected.
    /// </summary>
    private BuddyPlus buddy;
    /// <summary>
    /// Shared by every icon draw call; the constructor sets red as the colour key, so red pixels in
    /// the icons are drawn transparent.
    /// </summary>
    private static readonly ImageAttributes m_imgAttrib = new ImageAttributes();
    private static readonly Image m_imgGroupExpanded = Resources.gstatus0;
    private static readonly Image m_imgGroupCollapsed = Resources.gstatus1;
    private static readonly Image m_imgBuddyOffline = Resources.off_user16;
    private static readonly Image m_imgBuddyOnline = Resources.user16;

    private static Font m_fntBuddyName;
    private static Font m_fntBuddyStatusStr;

    private static Font m_fntBuddyNameInvis;
    private static Font m_fntBuddyStatusStrInvis;

    private static Font m_fntGroupName;

    private bool m_bInvisible;
    private bool m_bUseContextMenu;
    private bool m_bBonusService;

    public event BuddyEventHandle OnBuddyEvent;
    public event GroupStatusChanged OnGroupStatusChanged;

    /// <summary>
    /// Static row heights set in the constructor from scaled sizes. Every row-height calculation in
    /// this class reads these, so a group row and a buddy row differ in height.
    /// </summary>
    private static int HEIGHT_BUDDY;
    private static int HEIGHT_GROUP;

    public bool Invisible
    {
      get { return m_bInvisible; }
      set 
      { 
        // The buddy overlay gets the same flag. Invalidate repaints the rows so DrawBuddy switches
        // to the italic fonts.
        buddy.Invisible = m_bInvisible = value;
        this.Invalidate();
      }
    }

    public bool UseContextMenu
    {
      get { return m_bUseContextMenu; }
      set{ group.UseContextMenu = buddy.UseContextMenu = m_bUseContextMenu = value;}
    }

    public bool BonusService
    {
      get { return m_bBonusService; }
      set { buddy.BonusService = m_bBonusService = value; }
    }

    public CultureInfo Culture 
    {
      get { return group.Culture; }
      set { group.Culture = buddy.Culture = value;}
    }

    public ListBoxPlus(bool isCaroGame) : base()
    {
      // Unsorted, so rows stay in the order PopulateBuddyList adds them: each group header
      // followed by its buddies. GetTopEdge and CalcSelIndex rely on that order.
      Items.Sorted = false;
      group = new GroupPlus("", GroupStatus.GROUP_EXPANDED);
      buddy = new BuddyPlus(true, null);
			if (isCaroGame)
				buddy.InitForCaroEntry();

			Controls.Add(group);
      Controls.Add(buddy);

      group.Size = new Size(215, 20);
      buddy.Size = new Size(215, 32);

      HEIGHT_BUDDY = VelsaNix.Utilities.VelsanixUtil.GetScaledDistance(32, true);
      HEIGHT_GROUP = VelsaNix.Utilities.VelsanixUtil.GetScaledDistance(20, true);

      SCROLL_WIDTH = vScroll.Width = VelsaNix.Utilities.VelsanixUtil.GetScaledDistance(13, false);
      
      buddy.OnBuddyEvent += BuddyEvent;
      group.OnGroupEvent += BuddyEvent;
      group.OnGroupStatusChanged += GroupStatusChange;
      // Both overlays start hidden until a row is selected.
      group.Visible = buddy.Visible = false;
      

      ItemHeight = VelsaNix.Utilities.VelsanixUtil.GetScaledDistance(25, true);

      m_imgAttrib.SetColorKey(Color.Red, Color.Red);
      m_fntBuddyName = new Font(this.Font.Name, 8.0f, FontStyle.Regular);
      m_fntBuddyStatusStr = new Font(this.Font.Name, 7.5f, FontStyle.Regular);

      m_fntBuddyNameInvis = new Font(this.Font.Name, 8.0f, FontStyle.Italic);
      m_fntBuddyStatusStrInvis = new Font(this.Font.Name, 7.5f, FontStyle.Italic);
      m_fntGroupName = new Font(this.Font.Name, 8.0f, FontStyle.Bold);
    }

    /// <summary>
    /// Keeps the visible overlay on its row after scrolling. The top edge is measured from the
    /// first visible row, so it can be negative when the selected row has scrolled above the view.
    /// </summary>
    protected override void OnScrollBarValueChanged(int newVal)
    {
      if (group.Visible)
      {
        group.Top = GetTopEdge(SelectedIndex);
      }
      else if (buddy.Visible)
      {
        buddy.Top = GetTopEdge(SelectedIndex);
      }
    }

   

    /// <summary>
    /// Overlay widths match the width used when selection places them at x = 1: the control width
    /// minus the scrollbar (when shown) minus 2.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      int scrollWidth = 0;

      if (vScroll != null)
      {
        scrollWidth =  vScroll.Visible ? vScroll.Width : 0;
      }

      if (group != null)
      {
        group.Width = this.Width - scrollWidth - 2;
      }

      if (buddy != null)
      {
        buddy.Width = this.Width - scrollWidth - 2;
      }
      
      base.OnResize(e);
    }

    /// <summary>
    /// Adds row heights from the first visible row until the total passes MouseY. For example, with
    /// a group of 20 then buddies of 32, a MouseY of 30 gives sums of 20 and then 52, so index 1 is
    /// returned. Below the last row the result equals Items.Count, so callers must range-check it.
    /// </summary>
    protected override int CalcSelIndex(int MouseY)
    {
      int start = base.ShowScrollbar ? vScroll.Value : 0;
      int sum = 0;

      for (; start < Items.Count; start++)
      {
        sum += Items[start] is Group ? HEIGHT_GROUP : Items[start] is Buddy ? HEIGHT_BUDDY : ItemHeight;
        if (sum > MouseY)
        {
          break;
        }
      }

      return start;    
    }

    protected override void OnDrawItem(object sender, DrawItemEventArgs e)
    {
      SmartListItem item = Items[e.Index];
      if (item is Group)
      {
        DrawGroup(e, (Group)item);
      }
      else if (item is Buddy)
      {
        DrawBuddy(e, (Buddy)item);
      }
      else
      {
        base.OnDrawItem(sender, e);
      }
      
    }

    /// <summary>
    /// Hides both overlays and clears their selection first. DoEvents then runs the pending window
    /// messages before the chosen overlay is placed, filled from the item and shown. Any item that
    /// is not a Group is treated as a Buddy.
    /// </summary>
    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
      {
        group.Visible = buddy.Visible = false;
        group.SelectedChanged(false);
        buddy.SelectedChanged(false);
        System.Windows.Forms.Application.DoEvents();
        int top = GetTopEdge(SelectedIndex);
        int width = this.Width - (vScroll.Visible ? vScroll.Width : 0) - 2;
        SmartListItem item = Items[SelectedIndex];

        if (item is Group)
        {
          group.Bounds = new Rectangle(1, top, width, group.Height);
          group.GroupName = ((Group)item).Name;
          group.Status = ((Group)item).Status;

          group.SelectedChanged(true);
          group.Visible = true;
        }
        else
        {
          buddy.Bounds = new Rectangle(1, top, width, buddy.Height);
          buddy.Email = ((Buddy)item).Email;
          buddy.GroupName = ((Buddy)item).GroupName;
          buddy.NickName = ((Buddy)item).Nick;
          buddy.PhoneNumber = ((Buddy)item).PhoneNumber;
          buddy.RealName = ((Buddy)item).RealName;
          // The data item's status is mapped onto the overlay's two-state online/offline value.
          buddy.Status = ((Buddy)item).Status == BuddyStatus.STATUS_ONLINE ? BuddyPlus.STATUS_ONLINE : BuddyPlus.STATUS_OFFLINE;
          buddy.StatusString = ((Buddy)item).StatusString;
          buddy.Data = ((Buddy)item).Data;

          buddy.SelectedChanged(true);
          buddy.Visible = true;
        }
      }
      base.OnSelectedIndexChanged(e);
    }

    /// <summary>
    /// Builds the row rectangle from the same per-type heights and GetTopEdge that hit testing
    /// uses, then draws through OnDrawItem. Indexes past the end of BaseItems are skipped.
    /// </summary>
    protected override void PaintItem(Graphics graphics, int Index)
    {
			if (this.BaseItems.Count - 1 < Index) return;
      int height;
      if (Items[Index] is Group)
      {
        height = HEIGHT_GROUP;
      }
      else if (Items[Index] is Buddy)
      {
        height = HEIGHT_BUDDY;
      }
      else
      {
        height = itemHeight;
      }

      Rectangle bounds = new Rectangle(0, GetTopEdge(Index), itemWidth, height);
      DrawItemState state;
      if (Index == selectedIndex)
        state = DrawItemState.Selected;
      else
        state = DrawItemState.None;
      DrawItemEventArgs diArgs = new DrawItemEventArgs(graphics, Font, bounds, Index, state);

      OnDrawItem(this, diArgs);
    }

    protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
    {
      base.OnMouseUp(e);
      int idx = CalcSelIndex(e.Y);
      if (idx >= 0 && idx < Items.Count)
      {
        // A click within the left 25 pixels of a group row (the icon area) switches the group
        // overlay between expanded and collapsed.
        if (Items[idx] is Group)
        if (e.X < 25)
          group.Status = (group.Status == GroupStatus.GROUP_EXPANDED) ? GroupStatus.GROUP_COLLAPSED : GroupStatus.GROUP_EXPANDED;
      }
    }

    /// <summary>
    /// Counts rows from the first visible one until their heights reach the control height. For
    /// example, with heights 20, 32, 32 and a height of 60, the sums are 20, 52 and 84, so 2 is
    /// returned. If every remaining row fits, the result is the remaining count less one, plus how
    /// many buddy-height rows fit in the space left over.
    /// </summary>
    protected override int GetViewableItems()
    {
      int start = vScroll.Visible ? vScroll.Value : 0;
      int sum = 0;
      for (int i = start; i < Items.Count; i++)
      {
        if (Items[i] is Group)
          sum += HEIGHT_GROUP;
        else
          sum += HEIGHT_BUDDY;
        if (sum >= this.Height)
          return i - start;
      }

      return Items.Count - start - 1 + (this.Height - sum) / HEIGHT_BUDDY;
    }

    /// <summary>
    /// Gives the Y offset of a row relative to the first visible row. For example, with the scroll
    /// value at 2 and rows G,B,B,G,B, row 4 gets HEIGHT_BUDDY + HEIGHT_GROUP (rows 2 and 3), while
    /// row 0 gets the negative of rows 1 and 0.
    /// </summary>
    private int GetTopEdge(int iSelIndex)
    {
      int topEdge = 0;
      int iStartViewIdx = Math.Min(vScroll.Visible ? vScroll.Value : 0, Items.Count - 1);

      if (iStartViewIdx < iSelIndex)
      {
        for (int i = iStartViewIdx; i < iSelIndex; i++)
        {
          if (Items[i] is Group)
            topEdge += HEIGHT_GROUP;
          else
            topEdge += HEIGHT_BUDDY;
        }
      }
      else
      {
        for (int i = iStartViewIdx - 1; i >= iSelIndex; i--)
        {
          if (Items[i] is Group)
            topEdge -= HEIGHT_GROUP;
          else
            topEdge -= HEIGHT_BUDDY;
        }
      }
      return topEdge;
    }

    private static void DrawGroup(DrawItemEventArgs e, Group item)
    {
      Rectangle rc = e.Bounds;
      Image img = item.Status == GroupStatus.GROUP_EXPANDED ? m_imgGroupExpanded : m_imgGroupCollapsed;
      
      // The icon is a square one third of the group height, inset by the same amount; a height of
      // 20 gives a 6x6 icon at offset 6. The name starts one full group height from the left.
      e.Graphics.DrawImage(img, new Rectangle(rc.Left + HEIGHT_GROUP/3, rc.Top + HEIGHT_GROUP/3, HEIGHT_GROUP/3, HEIGHT_GROUP/3), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, m_imgAttrib);
      e.Graphics.DrawString(item.Name, m_fntGroupName, ControlPlusData.DarkDrawBrush, rc.Left + HEIGHT_GROUP, rc.Top + 3);
    }

    private void DrawBuddy(DrawItemEventArgs e, Buddy item)
    {
      Rectangle rc = e.Bounds;
      Image img = item.Status == BuddyStatus.STATUS_ONLINE ? m_imgBuddyOnline : m_imgBuddyOffline;
      // The status icon is half the buddy height square, with the text column starting 6 pixels to
      // its right.
      e.Graphics.DrawImage(img, new Rectangle(rc.Left + 3, rc.Top + 3, HEIGHT_BUDDY/2, HEIGHT_BUDDY/2), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, m_imgAttrib);


      Font fnt = m_bInvisible ? m_fntBuddyNameInvis : m_fntBuddyName;
      Font fntBuddyStatus = m_bInvisible ? m_fntBuddyStatusStrInvis : m_fntBuddyStatusStr;
      
      // Shows "RealName (Nick)", or just the nick when no real name is set.
      string nameString = string.IsNullOrEmpty(item.RealName) ? item.Nick : item.RealName + " (" + item.Nick + ")";
      
      e.Graphics.DrawString(nameString, fnt, new SolidBrush(e.ForeColor), rc.Left + HEIGHT_BUDDY/2 + 6, rc.Top + 1);

      // The status string goes on a second line, and only for online buddies.
      if (item.Status == BuddyStatus.STATUS_ONLINE)
      {
        e.Graphics.DrawString(item.StatusString, fntBuddyStatus, new SolidBrush(e.ForeColor), rc.Left + HEIGHT_BUDDY/2 + 6, rc.Top + HEIGHT_BUDDY/2 + 2);
      }
    }

    private void BuddyEvent(object sender, BuddyEventArgs e)
    {
      if (OnBuddyEvent != null)
        OnBuddyEvent(sender, e);
    }

    private void GroupStatusChange(object sender, bool isCollapsed)
    {
      if (OnGroupStatusChanged != null)
        OnGroupStatusChanged(sender, isCollapsed);
    }
    /// <summary>
    /// Collapsed groups add only their header row. Buddies with an empty nick are skipped, and
    /// offline buddies are added only when showOffline is set. The old selection is clamped: a
    /// negative index becomes 0, and an index of 10 in a 6-row list becomes 5.
    /// </summary>
    public void PopulateBuddyList(BuddyList lsBuddies, bool showOffline)
    {
      BeginUpdate();
      int iSelIndex = SelectedIndex;
      Items.Clear();
      foreach (Group grp in lsBuddies.Groups)
      {
        Items.Add(grp);

        if (grp.Status == GroupStatus.GROUP_EXPANDED)
        {
          foreach (Buddy bdy in grp.Buddies)
          {
            if (bdy.Nick != string.Empty && (bdy.Status == BuddyStatus.STATUS_ONLINE || showOffline))
            {
              Items.Add(bdy);
            }
          }
        }
      }
      
      if (iSelIndex < 0)
        iSelIndex = 0;
      else if (iSelIndex >= Items.Count)
        iSelIndex = Items.Count - 1;
      SelectedIndex = iSelIndex;
      EndUpdate();
      // Runs after EndUpdate so the overlay is placed against the rebuilt rows.
      UpdateSelectedItem();
    }

    public string[] GetGroupNames()
    {
      List<string> groups = new List<string>();
      foreach (SmartListItem slt in Items)
      {
        if (slt is Group)
          groups.Add(((Group)slt).Name);
      }
      return groups.ToArray();
    }


    /// <summary>
    /// Copies the item's data into the overlay on every call, but resets its status and selection
    /// only when that overlay is being shown, so an overlay already on screen keeps its current
    /// status. With no valid selection, both overlays are hidden.
    /// </summary>
    public void UpdateSelectedItem()
    {
      if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
      {
        int top = GetTopEdge(SelectedIndex);
        int width = this.Width - (vScroll.Visible ? vScroll.Width : 0) - 2;
        SmartListItem item = Items[SelectedIndex];

        if (item is Group)
        {
          group.Bounds = new Rectangle(1, top, width, HEIGHT_GROUP);
          group.GroupName = ((Group)item).Name;

          if (buddy.Visible)
          {
            buddy.Visible = false;
            buddy.SelectedChanged(false);
          }

          if (!group.Visible)
          {
            group.Status = ((Group)item).Status;
            group.SelectedChanged(true);
            group.Visible = true;
          }
        }
        else
        {
          buddy.Bounds = new Rectangle(1, top, width, HEIGHT_BUDDY);
          buddy.Email = ((Buddy)item).Email;
          buddy.GroupName = ((Buddy)item).GroupName;
          buddy.NickName = ((Buddy)item).Nick;
          buddy.PhoneNumber = ((Buddy)item).PhoneNumber;
          buddy.RealName = ((Buddy)item).RealName;
          buddy.StatusString = ((Buddy)item).StatusString;
          buddy.Data = ((Buddy)item).Data;

          if (group.Visible)
          {
            group.Visible = false;
            group.SelectedChanged(false);
          }

          if (!buddy.Visible)
          {
            buddy.Status = ((Buddy)item).Status == BuddyStatus.STATUS_ONLINE ? BuddyPlus.STATUS_ONLINE : BuddyPlus.STATUS_OFFLINE;

            buddy.SelectedChanged(true);
            buddy.Visible = true;
          }


        }
      }
      else
      {
        group.Visible = buddy.Visible = false;
        group.SelectedChanged(false);
        buddy.SelectedChanged(false);
      }
    }

    public BuddyViewStyle ViewStyle
    {
      get { return BuddyViewStyle.VIEW_STYLE_DEFAULT; }
      set{ }
    }

    /// <summary>
    /// Returns the buddy overlay control itself, and only while it is showing a selected buddy.
    /// </summary>
    public BuddyPlus GetSelBuddy()
    {
      if (buddy.Visible && selectedIndex >=0)
        return buddy;

      return null;
    }
  }
}
