/*
 * Each instance is a tab page that serves one WebID and builds its content at runtime. A static
 * registry keeps one page per WebID: GetPage creates and registers pages on demand, and ClosePage
 * removes and disposes them. Content is built by calling SetPageTabs first, which stacks
 * collapsible PageTab headers from the CurrentAddedX/CurrentAddedY cursor. Controls are then
 * registered by component id through AddComponent so they can be focused later. A header click
 * runs Group_Click, which restacks every header, toggles the clicked group and closes the others,
 * while ShowMenu rebuilds the right menu item and opens it by injecting a key press.
 */
using System;
using System.Collections.Generic;
using System.Drawing ;
using VelsaNix.Data ;
using VelsaNix.Services;
using System.Globalization;
using VelsaNix.Utilities;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using System.Collections;
using GDIPlusLib.ConManager;
using GDIPlusLib.OpenNetCF;
using GDIPlusLib.HTML;
namespace VelsaNix.Controls
{
    public class VelsanixCustomPage : System.Windows.Forms.TabPage, IVelsanixPage
    {
        /// <summary>
        /// Virtual-key code that ShowMenu sends as a key-down followed by a key-up.
        /// </summary>
        private const ushort VK_F2 = 0x71;
        private int m_iWebID;
        private String m_strTitle;
        /// <summary>
        /// Layout cursor: SetPageTabs places each header at this point and moves the Y value past
        /// it, so later additions continue below the last header.
        /// </summary>
        private int m_iCurrentX;
        private int m_iCurrentY;
        private MainMenu m_Menu;
        private MenuItemPlus m_MenuLeft;
        private MenuItemPlus m_MenuRight;
        /// <summary>
        /// Headers in creation order, where the index equals tabId; it stays null until SetPageTabs
        /// runs, and Group_Click needs it.
        /// </summary>
        public PageTab[] pageTabs;
        public ArrayList linkLabels;

        public int CurrentAddedX
        {
            get { return m_iCurrentX; }
            set { m_iCurrentX = value; }
        }

        public int CurrentAddedY
        {
            get { return m_iCurrentY; }
            set { m_iCurrentY = value; }
        }
        public int WebID
        {
            get { return m_iWebID; }
            set { m_iWebID = value; }
        }

        public string Title
        {
            get { return m_strTitle; }
            set { m_strTitle = value;
            this.Text = value;
            }
        }
        /// <summary>
        /// Registry shared by all pages with at most one page per WebID; only GetPage adds to it
        /// and only ClosePage removes from it.
        /// </summary>
        public static Dictionary <int, VelsanixCustomPage> ListCustomPage = new Dictionary<int, VelsanixCustomPage>();

        /// <summary>
        /// Repeated calls with the same id return the same instance until that page is closed;
        /// after that a fresh page is built.
        /// </summary>
        public static VelsanixCustomPage GetPage(int iWebID)
        {
            if (VelsanixCustomPage.ListCustomPage.ContainsKey(iWebID))
            {
                return VelsanixCustomPage.ListCustomPage[iWebID];
            }
            VelsanixCustomPage vcp = new VelsanixCustomPage(iWebID);
            VelsanixCustomPage.ListCustomPage.Add(iWebID, vcp);
            return vcp;
        }
        /// <summary>
        /// Controls keyed by component id; AddComponent keeps the first control given for an id and
        /// ignores later ones.
        /// </summary>
        private Dictionary<int, System.Windows.Forms.Control> ListComponent = new Dictionary<int, System.Windows.Forms.Control>();
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Only the left menu item exists at first; the right item is created by the first ShowMenu
        /// call.
        /// </summary>
        protected VelsanixCustomPage(int iWebID) {
            InitializeComponent();
            m_Menu = new MainMenu();
            m_MenuLeft = new MenuItemPlus();
            m_MenuLeft.Text = "Tuy Chon";
            m_Menu.MenuItems.Add(m_MenuLeft);
            this.AutoScroll = true;
            m_iWebID = iWebID;
            linkLabels = new ArrayList();
        }
        /// <summary>
        /// Get CustomPage reference from webID
        /// </summary>
        /// <param name="iWebID"></param>
        /// <returns></returns>
        public static VelsanixCustomPage GetCustomPageFromWebID(int iWebID)
        {
            // Unlike GetPage, this lookup never creates a page; an unknown id gives null.
            if (!ListCustomPage.ContainsKey(iWebID)) return null;
            else return ListCustomPage[iWebID];
        }
        /// <summary>
        /// Get CustomPage reference from its title
        /// </summary>
        /// <param name="sTitle"></param>
        /// <returns></returns>
        public static VelsanixCustomPage GetPageFromTitle(String sTitle) {
            // Linear scan in dictionary order; if several pages share a title, the first one
            // enumerated is returned.
            foreach (KeyValuePair<int, VelsanixCustomPage> keyValue in ListCustomPage) {
                if (keyValue.Value.Title == sTitle) {
                    return keyValue.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Remamove a page from webID
        /// </summary>
        /// <param name="iWebID"></param>
        public static void RemovePageFromWebID(int iWebID) {
            // Unknown ids are ignored; a known page is unregistered and disposed by ClosePage.
            VelsanixCustomPage vcp = GetCustomPageFromWebID(iWebID);
            if (vcp != null)vcp.ClosePage();
        }
        /// <summary>
        /// Remove a CustomPage from its title
        /// </summary>
        /// <param name="sTitle"></param>
        public static void RemovePageFromTitle(String sTitle) {
            VelsanixCustomPage vcp = GetPageFromTitle(sTitle);
            if (vcp != null) vcp.ClosePage();
        }
        /// <summary>
        /// Focus to a component having iCompID as id
        /// </summary>
        /// <param name="iComID"></param>
        public void RequestComponentFocus(int iComID) {
            // The dictionary indexer is used directly, so an id never passed to AddComponent, or
            // any id after ClosePage, throws KeyNotFoundException.
            GetComponentFromComID(iComID).Focus();
        }
        public System.Windows.Forms.Control GetComponentFromComID(int iComID) {
            return ListComponent[iComID];
        }
        /// <summary>
        /// Close this page
        /// </summary>
        public void ClosePage()
        {
            // Both maps are emptied before disposal, so later lookups by WebID or component id no
            // longer reach the disposed page.
            ListComponent.Clear();
            ListCustomPage.Remove(m_iWebID);
            // The focus leaves the page first: Mono's TabControl fails to remove its selected last
            // page while a control on it holds the focus.
            if (ContainsFocus && Parent != null) Parent.Focus();
            base.Dispose();
        }
        /// <summary>
        /// Focus to a control
        /// </summary>
        /// <param name="iComponent">Id that refer to a control, it was specified when you call the "AddComponent" method </param>
        public void RequesComponentFocus(int iComponent) {
            // Unlike RequestComponentFocus, an unregistered id does nothing here instead of
            // throwing.
            foreach (KeyValuePair<int, System.Windows.Forms.Control> keyValuePair in ListComponent) {
                if (keyValuePair.Key == iComponent) keyValuePair.Value.Focus();
            }
        }
        public void AddMenuToPage(MenuItemPlus mn, byte bPosition) {
            // The item is always appended under the left menu item.
            m_MenuLeft.MenuItems.Add(mn);
        }
        public void RequestOpenTab(int iTabID) {
        }
        /// <summary>
        /// This methods always be called first to create tabs in client's window
        /// </summary>
        /// <param name="sTabList"> </param>
        public void SetPageTabs(String[] sTabList) {
            int iNumTab = sTabList.Length;
            pageTabs = new PageTab[iNumTab];
            for (int i = 0; i < iNumTab; i++) {
                pageTabs[i] = new PageTab(sTabList[i]);
                pageTabs[i].tabId = i;
                SizeF size = VelsanixUtil.MesureString(sTabList[i], pageTabs[i].Font);
                // Each header spans the page width less a scaled margin and sits below the
                // previous one with a scaled gap.
                pageTabs[i].Width = this.Width - VelsanixUtil.GetScaledDistance(15, false);
                pageTabs[i].Location = new Point(CurrentAddedX, CurrentAddedY);
                // Example: with CurrentAddedY at 0, header height 20 and a scaled gap of 5, the
                // headers land at Y 0, 25 and 50. currentAddedY then records the Y just below each
                // header.
                CurrentAddedY += pageTabs[i].Height + VelsanixUtil.GetScaledDistance(5, true);
                pageTabs[i].currentAddedY = CurrentAddedY;
                pageTabs[i].ForeColor = Color.Blue;
                pageTabs[i].Click += new EventHandler(Group_Click);
                this.Controls.Add(pageTabs[i]);
            }
        }
        public void AddComponent(int iCompID, System.Windows.Forms.Control c) {
            if (!ListComponent.ContainsKey(iCompID))ListComponent.Add(iCompID, c);
        }
        /// <summary>
        /// Replace the right menu with the given items and open it by a simulated key press
        /// </summary>
        /// <param name="lsMenu"></param>
        public void ShowMenu(int iPos, List<MenuItemPlus> lsMenu) {
            // The same right item is reused: it is detached, emptied and added again, so it always
            // follows the left item in the bar.
            if (m_Menu.MenuItems.Contains(m_MenuRight)) m_Menu.MenuItems.Remove(m_MenuRight);
            if (m_MenuRight != null)m_MenuRight.MenuItems.Clear();
            else m_MenuRight = new MenuItemPlus();
            m_MenuRight.Text = "Menu";
            m_Menu.MenuItems.Add(m_MenuRight);
            foreach(MenuItemPlus item in lsMenu){
                m_MenuRight.MenuItems.Add(item);
            }
            // A key-down and a key-up (the second carries KEYEVENTF_KEYUP) are sent in one
            // SendInput call so the key is not left held.
            Win32.KEYBOARDINPUT[] input = new Win32.KEYBOARDINPUT[2];
            input[0].type = (uint)Win32.INPUT_TYPE.INPUT_KEYBOARD;
            input[1].type = (uint)Win32.INPUT_TYPE.INPUT_KEYBOARD;
            input[1].wVk = VK_F2;
            input[0].wVk = VK_F2;

            input[1].dwFlags = (uint)Win32.KEYBOARDINPUT_FLAGS.KEYEVENTF_KEYUP;
            uint icnt = Win32.SendInput(2, input, 7 * 4);
            // SendInput returns how many events it inserted; a shortfall is only written to debug
            // output with the Win32 error code, and the menu stays rebuilt.
            if (icnt != 2)
            {
                
                int err = MarshalEx.GetLastWin32Error();
                System.Diagnostics.Debug.WriteLine(string.Format("Send Input err {0}", err));
            }
        }
        public void Group_Click(object sender, EventArgs e) {
            // AutoScroll stays off while the headers move and is turned back on at the end, before
            // the scroll target is set.
            this.AutoScroll = false;
            int iCurrentY;
            // Restacking starts at the first header's current Top. Each header goes 5 below the
            // previous one, but an opening group pushes the next header below its last control
            // plus a scaled gap. Example: with 20-high headers at Top 0, opening the first one,
            // whose last control ends at 80 with a gap of 5, puts the second header at 85 and the
            // third at 110.
            iCurrentY = pageTabs[0].Top;
            foreach (PageTab pt in pageTabs) {
                pt.Top = iCurrentY;
                iCurrentY = pt.Top + pt.Height + 5;
                this.Refresh();
                if (pt.Equals(sender)) {
                    foreach (System.Windows.Forms.Control c in pt.components) {
                        c.Visible = !c.Visible;
                    }
                    // This is checked before isOpened flips, so it is true only while the group is
                    // opening; an empty group never pushes later headers down.
                    if (pt.isOpened == false && pt.components.Count > 0) {
                        iCurrentY = ((System.Windows.Forms.Control)pt.components[pt.components.Count - 1]).Top + ((System.Windows.Forms.Control)pt.components[pt.components.Count - 1]).Height + VelsanixUtil.GetScaledDistance(5, true);
                    }
                    pt.isOpened = !pt.isOpened;
                } else {
                    // Every group other than the sender is forced closed, so at most one group is
                    // open after a click.
                    foreach (System.Windows.Forms.Control c in pt.components) {
                        c.Visible = false;
                    }
                    this.Refresh();
                    pt.isOpened = false;
                }
            }
            this.AutoScroll = true;
            // The clicked header's new Top, less 75, becomes the scroll target; the sender is cast
            // to Control, so any other sender throws.
            this.AutoScrollPosition = new Point(0, ((System.Windows.Forms.Control)sender).Top - 75);
        }
        public void UpdateLocale() {
        }

        /// <summary>
        /// Gets menu control associated with this page
        /// </summary>
        public System.Windows.Forms.MainMenu Menu
        {
            get { return m_Menu; }
            set { m_Menu = value; }
        }

        /// <summary>
        /// Gets culture info associated with this page
        /// </summary>
        public CultureInfo Culture
        {
            // The culture comes from the shared VelsanixUtil setting, not from the page.
            get { return VelsanixUtil.CurrentCulture; }
        }

        /// <summary>
        /// Set input focus to this page
        /// </summary>
        public void SetFocus()
        {
        }
       
        /// <summary>
        /// ClosePage reaches this override through base.Dispose(); it releases the container made
        /// in InitializeComponent before the base TabPage cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
