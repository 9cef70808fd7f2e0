/*
 * Shows a tab page that lists caro matches in progress and lets the user open one to watch.
 * CreateCaroList turns the parallel arrays of a CaroInfo into one group of entries. Each entry
 * holds the two players as nick, the game ID as real name and a viewer count as status, and the
 * group is handed to the ListBoxPlus. The View menu records the chosen entry in m_lsViewList, then
 * either asks the server to view the game or selects the game's existing tab; GetBuddyName later
 * takes that entry back out by game ID. GetInstance keeps one shared instance, and ClosePage
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using GDIPlusLib.ControlPlus;
using VelsaNix.Data;
using System.Resources;
using VelsaNix.Utilities;
using System.Globalization;

namespace VelsaNix.Controls
{
  public class VelsanixCaroRoomPage : TabPage, IVelsanixPage
  {
    private System.ComponentModel.IContainer components;
    private MainMenu mMainMenu;
    private ListBoxPlus lsCaroMatchs;
    private MenuItem mnView;
    private MenuItem mnMenu;
    private MenuItem mnClose;
    private MenuItem mnMoreMatches;

    /// <summary>
    /// Shared instance handed out by GetInstance; ClosePage sets it back to null so the next call
    /// builds a fresh page.
    /// </summary>
    private static VelsanixCaroRoomPage m_Instance = null;
    private System.Globalization.CultureInfo culture;
    /// <summary>
    /// Entries the user chose to view, kept until GetBuddyName finds and removes them by game ID.
    /// </summary>
    public IList<GDIPlusLib.ControlPlus.BuddyPlus> m_lsViewList;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixCaroRoomPage));
      this.mMainMenu = new System.Windows.Forms.MainMenu();
      this.mnView = new System.Windows.Forms.MenuItem();
      this.mnMenu = new System.Windows.Forms.MenuItem();
      this.mnClose = new System.Windows.Forms.MenuItem();
      this.mnMoreMatches = new System.Windows.Forms.MenuItem();
      this.lsCaroMatchs = new ListBoxPlus(true);
      this.SuspendLayout();
      // 
      // mMainMenu
      // 
      this.mMainMenu.MenuItems.Add(this.mnView);
      this.mMainMenu.MenuItems.Add(this.mnMenu);
      // 
      // mnView
      // 
      resources.ApplyResources(this.mnView, "mnView");
      this.mnView.Click += new System.EventHandler(this.mnView_Click);
      // 
      // mnMenu
      // 
      this.mnMenu.MenuItems.Add(this.mnClose);
      this.mnMenu.MenuItems.Add(this.mnMoreMatches);
      resources.ApplyResources(this.mnMenu, "mnMenu");
      // 
      // mnClose
      // 
      resources.ApplyResources(this.mnClose, "mnClose");
      this.mnClose.Click += new System.EventHandler(this.mnClose_Click_1);
      // 
      // mnMoreMatches
      // 
      resources.ApplyResources(this.mnMoreMatches, "mnMoreMatches");
      this.mnMoreMatches.Click += new System.EventHandler(this.mnMoreMatches_Click);
      // 
      // lsCaroMatchs
      // 
      this.lsCaroMatchs.BackgroundImage = null;
      resources.ApplyResources(this.lsCaroMatchs, "lsCaroMatchs");
      this.lsCaroMatchs.Name = "lsCaroMatchs";
      // 
      // VelsanixCaroRoomPage
      // 
      this.Controls.Add(this.lsCaroMatchs);
      this.Name = "VelsanixCaroRoomPage";
      resources.ApplyResources(this, "$this");
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Each CreateCaroList call replaces this with a new list; the group toggle handler and
    /// UpdateLocale work on whichever list is current.
    /// </summary>
    private Data.BuddyList m_lsBuddies;

    public Data.BuddyList BuddyList
    {
      get
      {
        return m_lsBuddies;
      }
    }

    public static VelsanixCaroRoomPage GetInstance()
    {
      if (m_Instance == null)
      {
        m_Instance = new VelsanixCaroRoomPage();
      }
      return m_Instance;
    }

    public VelsanixCaroRoomPage()
    {

      InitializeComponent();
      m_lsBuddies = new BuddyList();
      lsCaroMatchs.UseContextMenu = false;
      lsCaroMatchs.BonusService = false;
      lsCaroMatchs.OnGroupStatusChanged += new GroupStatusChanged(lsCaroMatchs_OnGroupStatusChanged);
      m_lsViewList = new List<BuddyPlus>();
      // Runs after m_lsBuddies is created, so the null check passes; if the new list has no
      // groups, only the texts are set.
      UpdateLocale();
    }

    public void UpdateLocale()
    {
      ResourceManager resources = new System.Resources.ResourceManager(typeof(VelsanixCaroRoomPage));
      culture = VelsanixUtil.CurrentCulture;
      // The tab title is a fixed string and is not read from resources.
      this.Text = "Caro Game";
      lsCaroMatchs.Culture = culture;

      
      
      mnView.Text = resources.GetString("mnView.Text", culture);
      mnClose.Text = resources.GetString("mnClose.Text", culture);

      mnMoreMatches.Text = resources.GetString("mnMoreMatches.Text", culture);

      try
      {
        // This is inside the try, so a missing list or a list with no groups ends the method after
        // the menu texts are set.
        if (null == m_lsBuddies || m_lsBuddies.Groups.Count == 0)
          return;
        m_lsBuddies.Groups[0].Name = VelsanixUtil.GetResString("VelsanixCaroRoomPage_Matches");
        for(int i = 0; i < m_lsBuddies.Groups[0].Buddies.Count; i++)
        {       
          string sTemp = m_lsBuddies.Groups[0].Buddies[i].StatusString;
          char[] delimiter = { ' ' };
          // The status is rebuilt from its first space-separated word, which must be the viewer
          // count: a status beginning "3 " yields 3, which is reformatted in the new language. A
          // parse failure jumps to the empty catch and leaves this entry and later ones unchanged.
          string[] arrTmp = sTemp.Split(delimiter);
          int nCountView = int.Parse(arrTmp[0]);

          sTemp = string.Format(VelsanixUtil.GetResString("VelsanixCaroPage_sIsViewing"), nCountView);
          m_lsBuddies.Groups[0].Buddies[i].StatusString = sTemp;
        }
      }
      catch (Exception) { }
    }
    #region IVelsanixPage Members
    public MainMenu Menu
    {
      get
      {
        return this.mMainMenu;
      }
    }

    public CultureInfo Culture
    {
      get
      {
        return culture;
      }
    }
    public void SetFocus()
    {
    }

    /// <summary>
    /// The shared instance is cleared before disposing so that GetInstance creates a new page
    /// afterward.
    /// </summary>
    public void ClosePage()
    {
      m_Instance = null;
      Dispose(true);
    }
    #endregion

    public void CreateCaroList(object sender, EventArgs e)
    {
      // sender must be a CaroInfo whose game ID, player and view arrays run in parallel; the game
      // ID array sets the count, so the other arrays must be at least as long.
      Data.CaroInfo caInfo = (Data.CaroInfo)sender;
      string sMatches = VelsanixUtil.GetResString("VelsanixCaroRoomPage_Matches");
      Group matches = new Group(sMatches);
      m_lsBuddies = new BuddyList();

      int nSizeArray = caInfo.getGameID().Length;
      for (int i = 0; i < nSizeArray; i++)
      {
        Buddy rbBuddy = new Buddy();
        rbBuddy.Nick = caInfo.getPlayer1()[i] + " - " + caInfo.getPlayer2()[i];
        rbBuddy.RealName = caInfo.getGameID()[i].ToString();
        rbBuddy.Status = BuddyStatus.STATUS_ONLINE;
        rbBuddy.StatusString = string.Format(VelsanixUtil.GetResString("VelsanixCaroPage_sIsViewing"), caInfo.getView()[i]);
        matches.AddBuddy(rbBuddy);
      }
      m_lsBuddies.AddGroup(matches);
      // The whole list is handed to the control on each rebuild.
      lsCaroMatchs.PopulateBuddyList(m_lsBuddies, true);
    }

    private void lsCaroMatchs_OnGroupStatusChanged(object sender, bool isCollapsed)
    {
      string groupName = ((GroupPlus)sender).GroupName;
      // Only the first group with the toggled name is updated; the list is then repopulated so the
      // control shows the stored state.
      foreach (Group g in m_lsBuddies.Groups)
      {
        if (g.Name == groupName)
        {
          g.Status = isCollapsed ? GroupStatus.Collapsed : GroupStatus.Expanded;
          break;
        }
      }
      lsCaroMatchs.PopulateBuddyList(m_lsBuddies, true);
    }

    private void mnClose_Click_1(object sender, EventArgs e)
    {
      this.ClosePage();
    }

    private void mnMoreMatches_Click(object sender, EventArgs e)
    {
      Services.VelsanixOutService.GameCaroRequestPlayingList();
    }

    public string GetBuddyName(string GameID)
    {
      for (int i = 0; i < m_lsViewList.Count; i++)
      {
        BuddyPlus rBuddy = m_lsViewList[i];
        // The first match is removed, so each view recorded by mnView_Click yields its nick once;
        // an unknown ID gives an empty string.
        if (rBuddy.RealName.Equals(GameID))
        {
          m_lsViewList.Remove(rBuddy);
          return rBuddy.NickName;
        }
      }
      return string.Empty;
    }

    private void mnView_Click(object sender, EventArgs e)
    {
      // Parent must be a TabControl; the cast throws otherwise.
      TabControl tabControl = (TabControl)Parent;
      BuddyPlus rBuddy = lsCaroMatchs.GetSelBuddy();
      if (null == rBuddy)
        return;
      string sGameID = rBuddy.RealName;
      // Recorded before the branch so GetBuddyName can later return this entry's nick by game ID.
      m_lsViewList.Add(rBuddy);
      // IndexOf gives -1 when no tab holds this game's page, so the server is asked for the game;
      // otherwise the existing tab is selected.
      int nIndex = tabControl.TabPages.IndexOf(VelsanixCaroPage.GetPage(sGameID));
      if (nIndex < 0)
        Services.VelsanixOutService.GameCaroRequestViewGame(sGameID);
      else
        tabControl.SelectedIndex = nIndex;
    }
  }
}
