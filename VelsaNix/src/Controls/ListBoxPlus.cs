/*
 * A scrolling list control that draws group rows and buddy rows at different heights and lays a
 * live child control over whichever row is selected. PopulateBuddyList fills Items from a
 * BuddyList. It then restores the selection by position and calls UpdateSelectedItem to place the
 * group or buddy overlay on that row. Hit testing, painting, row positions and the visible-row
 * count are all found by adding up row heights from the scroll position, using the shared static
 * heights. Events raised by the two overlays are passed on through OnBuddyEvent and
 * OnGroupStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using GDIPlusLib;
using GDIPlusLib.ControlPlus;
using System.Runtime.CompilerServices;
using System.Globalization;

using VelsaNix.Data;
using VelsaNix.Utilities;

using DrawItemEventArgs = GDIPlusLib.ControlPlus.DrawItemEventArgs;
using DrawItemState = GDIPlusLib.ControlPlus.DrawItemState;

namespace VelsaNix.Controls
{
    public class ListBoxPlus : SmartList
    {
        #region Static Member(s) and Constant(s)

        /// <summary>
        /// The one group overlay, reused for every group row; its fields are copied from the
        /// selected Group item each time the selection moves.
        /// </summary>
        private readonly GroupPlus group;
        /// <summary>
        /// The one buddy overlay, reused for every buddy row in the same way as the group overlay.
        /// </summary>
        private readonly BuddyPlus buddy;

        /// <summary>
        /// Shared by every instance; the constructor sets a red-to-red colour key, so pure red
        /// pixels in the status icons are drawn transparent.
        /// </summary>
        private static readonly ImageAttributes m_imgAttrib = new ImageAttributes();

        private static readonly Image m_imgGroupExpanded = Properties.Resources.gstatus0;
        private static readonly Image m_imgGroupCollapsed = Properties.Resources.gstatus1;

        private static readonly Image m_imgBuddyOffline = Properties.Resources.off_user16;
        private static readonly Image m_imgBuddyOnline = Properties.Resources.user16;

        /// <summary>
        /// Static but rebuilt in each constructor from that instance's Font name, so all lists draw
        /// with the fonts of the most recently constructed one.
        /// </summary>
        private static Font m_fntBuddyName, m_fntBuddyStatusStr, m_fntBuddyNameInvis, m_fntBuddyStatusStrInvis, m_fntGroupName;

        /// <summary>
        /// When m_bInvisible is set, DrawBuddy switches to the italic fonts.
        /// </summary>
        private bool m_bInvisible, m_bUseContextMenu, m_bBonusService;

        /// <summary>
        /// Scaled row heights shared by all instances; painting, hit testing and overlay placement
        /// all rely on them, so they must agree.
        /// </summary>
        private static int HEIGHT_BUDDY;
        private static int HEIGHT_GROUP;

        #endregion

        #region Event(s)

        public event BuddyEventHandle OnBuddyEvent;
        public event GroupStatusChanged OnGroupStatusChanged;

        #endregion

        #region Event Raiser

        /// <summary>
        /// Handles events from both overlays, so the sender seen by subscribers is the overlay
        /// control that raised it.
        /// </summary>
        private void BuddyEvent(object sender, BuddyEventArgs e)
        {
            if (OnBuddyEvent != null)
            {
                OnBuddyEvent(sender, e);
            }
        }
        /// <summary>
        /// Relays collapse and expand changes raised by the group overlay.
        /// </summary>
        private void GroupStatusChange(object sender, bool isCollapsed)
        {
            if (OnGroupStatusChanged != null)
            {
                OnGroupStatusChanged(sender, isCollapsed);
            }
        }

        #endregion

        #region Local Properties

        /// <summary>
        /// The setter pushes the flag to the buddy overlay and repaints, so the rows switch between
        /// regular and italic fonts.
        /// </summary>
        public bool Invisible
        {
            get { return m_bInvisible; }
            set
            {
                buddy.Invisible = m_bInvisible = value;
                Invalidate();
            }
        }
        public bool UseContextMenu
        {
            get { return m_bUseContextMenu; }
            // The chained assignment gives the same value to both overlays and to the backing
            // field.
            set { group.UseContextMenu = buddy.UseContextMenu = m_bUseContextMenu = value; }
        }
        public bool BonusService
        {
            get { return m_bBonusService; }
            set { buddy.BonusService = m_bBonusService = value; }
        }
        /// <summary>
        /// Reads the culture only from the group overlay, while the setter writes it to both
        /// overlays.
        /// </summary>
        public CultureInfo Culture
        {
            get { return group.Culture; }
            set { group.Culture = buddy.Culture = value; }
        }
        #endregion

        #region Initialization Methods

        /// <summary>
        /// isCaroGame only changes how the buddy overlay is set up. Both overlays are added as
        /// hidden children, and their real bounds are set later from the selected row.
        /// </summary>
        public ListBoxPlus(bool isCaroGame)
        {
            // Insertion order must be kept, because each group row has to stay directly above the
            // buddies that PopulateBuddyList adds after it.
            Items.Sorted = false;

            group = new GroupPlus(String.Empty, GroupStatus.Expanded);
            buddy = new BuddyPlus(true, null);

            if (isCaroGame)
            {
                buddy.InitForCaroEntry();
            }

            Controls.Add(group);
            Controls.Add(buddy);

            group.Size = new Size(215, 20);
            buddy.Size = new Size(215, 32);

            HEIGHT_BUDDY = VelsanixUtil.GetScaledDistance(32, true);
            HEIGHT_GROUP = VelsanixUtil.GetScaledDistance(20, true);

            // Sets the inherited SCROLL_WIDTH together with the scrollbar width, so the base class
            // lays out with the scaled value.
            SCROLL_WIDTH = vScroll.Width = VelsanixUtil.GetScaledDistance(13, false);

            buddy.OnBuddyEvent += new BuddyEventHandle(BuddyEvent);
            group.OnGroupEvent += new BuddyEventHandle(BuddyEvent);
            group.OnGroupStatusChanged += new GroupStatusChanged(GroupStatusChange);
            group.Visible = buddy.Visible = false;

            // ItemHeight applies only to rows that are neither Group nor Buddy.
            ItemHeight = VelsanixUtil.GetScaledDistance(25, true);

            m_imgAttrib.SetColorKey(Color.Red, Color.Red);

            m_fntBuddyName = new Font(Font.Name, 8.0F, FontStyle.Regular);
            m_fntBuddyStatusStr = new Font(Font.Name, 7.5F, FontStyle.Regular);
            m_fntBuddyNameInvis = new Font(Font.Name, 8.0F, FontStyle.Italic);
            m_fntBuddyStatusStrInvis = new Font(Font.Name, 7.5F, FontStyle.Italic);
            m_fntGroupName = new Font(Font.Name, 8.0F, FontStyle.Bold);
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Keeps the visible overlay lined up with its row while scrolling; the top can go negative
        /// or past the bottom edge when the row scrolls out of view.
        /// </summary>
        protected override void OnScrollBarValueChanged(int newVal)
        {
            if (group.Visible)
            {
                group.Top = GetTopEdge(SelectedIndex);
                return;
            }
            else if (buddy.Visible)
            {
                buddy.Top = GetTopEdge(SelectedIndex);
            }
        }

        /// <summary>
        /// Overlays sit at x=1 and lose two pixels plus the scrollbar width. The null checks let
        /// this run before the constructor has assigned the fields.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            int offset = 0;

            if (vScroll != null)
            {
                offset = vScroll.Visible ? vScroll.Width : 0;
            }
            if (group != null)
            {
                group.Width = Width - offset - 2;
            }
            if (buddy != null)
            {
                buddy.Width = Width - offset - 2;
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Walks from the first visible row and adds row heights until the total passes MouseY.
        /// Example with group 20 and buddy 32, no scroll, rows group, buddy, buddy, MouseY 40: the
        /// total is 20 after row 0 and 52 after row 1, so the result is 1. A click below the last
        /// row returns Items.Count, which callers check against.
        /// </summary>
        protected override int CalcSelIndex(int MouseY)
        {
            int viewstart = ShowScrollbar ? vScroll.Value : 0;
            int totalHeight = 0;

            for (; viewstart < Items.Count; viewstart++)
            {
                totalHeight += Items[viewstart] is Group ? HEIGHT_GROUP : Items[viewstart] is Buddy ? HEIGHT_BUDDY : ItemHeight;

                if (totalHeight > MouseY)
                {
                    break;
                }
            }
            return viewstart;
        }

        /// <summary>
        /// Picks the drawing routine by item type; other item types fall back to the base drawing.
        /// </summary>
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
        /// Hides and deselects both overlays first. Application.DoEvents then handles pending
        /// messages so the rows underneath can repaint before the matching overlay is filled and
        /// shown on the new row.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                group.Visible = buddy.Visible = false;
                group.SelectedChanged(false);
                buddy.SelectedChanged(false);

                Application.DoEvents();

                int newTop = GetTopEdge(SelectedIndex);
                int newWidth = Width - (vScroll.Visible ? vScroll.Width : 0) - 2;
                SmartListItem item = Items[SelectedIndex];

                if (item is Group)
                {
                    group.Bounds = new Rectangle(1, newTop, newWidth, group.Height);
                    group.GroupName = ((Group)item).Name;
                    group.Status = ((Group)item).Status;
                    group.SelectedChanged(true);

                    group.Visible = true;
                }
                else
                {
                    buddy.Bounds = new Rectangle(1, newTop, newWidth, buddy.Height);
                    buddy.Email = ((Buddy)item).Email;
                    buddy.GroupName = ((Buddy)item).GroupName;
                    buddy.NickName = ((Buddy)item).Nick;
                    buddy.PhoneNumber = ((Buddy)item).PhoneNumber;
                    buddy.RealName = ((Buddy)item).RealName;
                    // Maps onto the overlay's two states; any status other than online shows as
                    // offline.
                    buddy.Status = ((Buddy)item).Status == BuddyStatus.STATUS_ONLINE ? BuddyPlus.STATUS_ONLINE : BuddyPlus.STATUS_OFFLINE;
                    buddy.StatusString = ((Buddy)item).StatusString;
                    buddy.SelectedChanged(true);

                    buddy.Visible = true;

                    // set avarta
                    buddy.Avarta = ((Buddy)item).avatar;
                }
            }
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Skips indexes past the end of BaseItems. The row's top comes from GetTopEdge, so rows
        /// above the scroll position get negative coordinates.
        /// </summary>
        protected override void PaintItem(Graphics graphics, int Index)
        {
            if (BaseItems.Count - 1 < Index)
            {
                return;
            }

            int heightForItem;

            if (Items[Index] is Group)
            {
                heightForItem = HEIGHT_GROUP;
            }
            else if (Items[Index] is Buddy)
            {
                heightForItem = HEIGHT_BUDDY;
            }
            else
            {
                heightForItem = itemHeight;
            }

            Rectangle itemBounds = new Rectangle(0, GetTopEdge(Index),
                itemWidth, heightForItem);

            DrawItemState state = Index == selectedIndex ? DrawItemState.Selected : DrawItemState.None;

            DrawItemEventArgs e = new DrawItemEventArgs(graphics, Font, itemBounds, Index, state);
            OnDrawItem(this, e);
        }

        /// <summary>
        /// After base handling, a click within 25 pixels of the left edge of a group row flips the
        /// status on the group overlay. The list itself is not rebuilt here.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int iSelIndex = CalcSelIndex(e.Y);

            if (iSelIndex >= 0 && iSelIndex < Items.Count && Items[iSelIndex] is Group &&
                e.X < 25)
            {
                group.Status = group.Status == GroupStatus.Collapsed ?
                    GroupStatus.Expanded : GroupStatus.Collapsed;
            }
        }

        /// <summary>
        /// Counts the rows that fit in Height, starting at the scroll position; every non-group row
        /// counts as a buddy row. Example: Height 100 with rows group, buddy, buddy, buddy gives
        /// totals 20, 52, 84 and 116, so the result is 3. If the rows end first, the leftover space
        /// is filled with buddy rows: group and buddy give 2-0-1 + 48/32 = 2.
        /// </summary>
        protected override int GetViewableItems()
        {
            int viewstart = vScroll.Visible ? vScroll.Value : 0;
            int totalHeight = 0;

            for (int i = viewstart; i < Items.Count; i++)
            {
                if (Items[i] is Group)
                {
                    totalHeight += HEIGHT_GROUP;
                }
                else
                {
                    totalHeight += HEIGHT_BUDDY;
                }

                if (totalHeight >= Height)
                {
                    return i - viewstart;
                }
            }
            return Items.Count - viewstart - 1 + (Height - totalHeight) / HEIGHT_BUDDY;
        }

        #endregion

        #region Auxilliary Method(s)

        /// <summary>
        /// Returns the row's offset from the client top. The start index is clamped to the last
        /// item. Later rows add heights and earlier rows subtract them. Example: starting at 2,
        /// index 0, rows group then buddy gives -32-20 = -52.
        /// </summary>
        private int GetTopEdge(int iSelIndex)
        {
            int top = 0;
            int viewstart = Math.Min(vScroll.Visible ? vScroll.Value : 0, Items.Count - 1);

            if (viewstart < iSelIndex)
            {
                for (int i = viewstart; i < iSelIndex; i++)
                {
                    if (Items[i] is Group)
                    {
                        top += HEIGHT_GROUP;
                    }
                    else
                    {
                        top += HEIGHT_BUDDY;
                    }
                }
            }
            else
            {
                for (int i = viewstart - 1; i >= iSelIndex; i--)
                {
                    if (Items[i] is Group)
                    {
                        top -= HEIGHT_GROUP;
                    }
                    else
                    {
                        top -= HEIGHT_BUDDY;
                    }
                }
            }
            return top;
        }

        /// <summary>
        /// The icon sits one third of HEIGHT_GROUP in from the row's edges and is one third of it
        /// in size, using integer division: 20 gives a 6x6 icon at (6,6). The name starts
        /// HEIGHT_GROUP pixels from the left.
        /// </summary>
        private static void DrawGroup(DrawItemEventArgs e, Group item)
        {
            Rectangle bounds = e.Bounds;
            Image img = item.Status == GroupStatus.Expanded ? m_imgGroupExpanded : m_imgGroupCollapsed;

            e.Graphics.DrawImage(img, new Rectangle(bounds.Left + (HEIGHT_GROUP / 3), bounds.Top + (HEIGHT_GROUP / 3),
                HEIGHT_GROUP / 3, HEIGHT_GROUP / 3),
                0, 0, img.Width, img.Height,
                GraphicsUnit.Pixel,
                m_imgAttrib);

            e.Graphics.DrawString(item.Name, m_fntGroupName, ControlPlusData.DarkDrawBrush,
                bounds.Left + HEIGHT_GROUP, bounds.Top + (3));
        }

        /// <summary>
        /// The icon is half of HEIGHT_BUDDY square at (3,3), so 32 gives 16x16. The name line shows
        /// "RealName (Nick)" when a real name is set and the nick alone otherwise. The status text
        /// goes on the lower half only for online buddies.
        /// </summary>
        private void DrawBuddy(DrawItemEventArgs e, Buddy item)
        {
            Rectangle bounds = e.Bounds;
            Image img = item.Status == BuddyStatus.STATUS_ONLINE ? m_imgBuddyOnline : m_imgBuddyOffline;

            e.Graphics.DrawImage(img, new Rectangle(bounds.Left + 3, bounds.Top + 3,
                HEIGHT_BUDDY / 2, HEIGHT_BUDDY / 2),
                0, 0, img.Width, img.Height,
                GraphicsUnit.Pixel,
                m_imgAttrib);

            Font fntBuddyNickName = m_bInvisible ? m_fntBuddyNameInvis : m_fntBuddyName;
            Font fntBuddyStatus = m_bInvisible ? m_fntBuddyStatusStrInvis : m_fntBuddyStatusStr;

            string nick = String.IsNullOrEmpty(item.RealName) ? item.Nick : item.RealName + " (" + item.Nick + ")";

            e.Graphics.DrawString(nick, fntBuddyNickName, new SolidBrush(e.ForeColor),
                bounds.Left + (HEIGHT_BUDDY / 2) + 6, bounds.Top + 1);

            if (item.Status == BuddyStatus.STATUS_ONLINE)
            {
                e.Graphics.DrawString(item.StatusString, fntBuddyStatus, new SolidBrush(e.ForeColor),
                    bounds.Left + (HEIGHT_BUDDY / 2) + 6, bounds.Top + (HEIGHT_BUDDY / 2) + 2);
            }
        }

        /// <summary>
        /// Rebuilds Items in group order. Every group row is added, but a collapsed group adds no
        /// buddies, buddies with an empty nick are skipped, and offline buddies appear only when
        /// showOffline is set. The old selection is kept by position, not by item, and clamped. For
        /// example, 7 with 5 rows becomes 4, and -1 becomes 0. The overlay is placed after
        /// EndUpdate.
        /// </summary>
        public void PopulateBuddyList(BuddyList lsBuddies, bool showOffline)
        {
            BeginUpdate();

            int iSelIndex = SelectedIndex;

            Items.Clear();

            foreach (Group group in lsBuddies.Groups)
            {
                Items.Add(group);

                if (group.Status == GroupStatus.Collapsed) continue;

                foreach (Buddy buddy in group.Buddies)
                {
                    if (buddy.Nick == String.Empty) continue;

                    if (buddy.Status == BuddyStatus.STATUS_ONLINE || showOffline)
                    {
                        Items.Add(buddy);
                    }
                }
            }

            if (iSelIndex < 0)
            {
                iSelIndex = 0;
            }
            else if (iSelIndex >= Items.Count)
            {
                iSelIndex = Items.Count - 1;
            }

            SelectedIndex = iSelIndex;

            EndUpdate();

            UpdateSelectedItem();
        }

        /// <summary>
        /// Returns only the groups currently in Items, in display order.
        /// </summary>
        public string[] GetGroupNames()
        {
            List<string> groupNames = new List<string>();

            foreach (SmartListItem item in Items)
            {
                if (item is Group)
                {
                    groupNames.Add(((Group)item).Name);
                }
            }
            return groupNames.ToArray();
        }

        /// <summary>
        /// Unlike OnSelectedIndexChanged, this does not hide first. It swaps overlays only when the
        /// row type changes. An overlay that is already visible keeps its status and selected
        /// state, and only its bounds and text fields are refreshed. An index out of range hides
        /// both overlays.
        /// </summary>
        public void UpdateSelectedItem()
        {
            if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
            {
                int newTop = GetTopEdge(SelectedIndex);
                int newWidth = Width - (vScroll.Visible ? vScroll.Width : 0) - 2;
                SmartListItem item = Items[SelectedIndex];

                if (item is Group)
                {
                    group.Bounds = new Rectangle(1, newTop, newWidth, HEIGHT_GROUP);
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
                    buddy.Bounds = new Rectangle(1, newTop, newWidth, HEIGHT_BUDDY);
                    buddy.Email = ((Buddy)item).Email;
                    buddy.GroupName = ((Buddy)item).GroupName;
                    buddy.NickName = ((Buddy)item).Nick;
                    buddy.PhoneNumber = ((Buddy)item).PhoneNumber;
                    buddy.RealName = ((Buddy)item).RealName;
                    buddy.StatusString = ((Buddy)item).StatusString;
                    // set the avarta
                    buddy.Avarta = ((Buddy)item).avatar;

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

        /// <summary>
        /// Always reports DetailView; the setter ignores the value.
        /// </summary>
        public BuddyViewStyle ViewStyle
        {
            get { return BuddyViewStyle.DetailView; }
            set { }
        }

        /// <summary>
        /// Returns the overlay control rather than the Buddy item, or null when a group row or
        /// nothing is selected.
        /// </summary>
        public BuddyPlus GetSelBuddy()
        {
            if (buddy.Visible && selectedIndex >= 0)
            {
                return buddy;
            }

            return null;
        } 
        #endregion
    }
}
