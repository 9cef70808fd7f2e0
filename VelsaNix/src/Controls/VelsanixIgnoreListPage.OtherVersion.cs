/*
 * Lets the user see, add and remove nicks on an ignore list. The constructor calls
 * SwitchState(true), which shows a waiting panel and sends the black-list request.
 * OnIgnoreListComing then fills the list box and shows the list panel. Adding a nick uses a
 * soft-key notification form whose response is parsed for the typed nick. Adding and removing both
 * update the list box and call sendBlackUser with the host user.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using GDIPlusLib.ControlPlus;

namespace VelsaNix.Controls
{
	using System.Windows.Forms;
	using System.Drawing;
	using Microsoft.WindowsCE.Forms;
	using GDIPlusLib.Notification;
    using GDIPlusLib.OpenNetCF;
	using VelsaNix.Data;
	using Utilities;
    
	/// <summary>
	/// Summary description for VelsanixIgnoreListPage.
	/// </summary>
	public class VelsanixIgnoreListPage : TabPage, IVelsanixPage
	{
		/// <summary>
		/// Shared page created on demand by Instance. ClosePage clears it so a new page can be made
		/// later.
		/// </summary>
		private static VelsanixIgnoreListPage m_Instance = null;

		/// <summary>
		/// Created on first use and kept, so its response handler is attached only once.
		/// </summary>
		private NotificationWithSoftKeys ntfAdd = null;

		private Panel pnlWaitting;
		private GDIPlusLib.OpenNetCF.AnimateCtl anmWaitting;
		private Label lblWaitting;
		private Panel pnlIgnoreList;
		private Label lblIgnore;
		private ListBox lstIgnore;
		private MenuItem mnuMenu;
		private MenuItem mnuMenuAdd;
		private MenuItem mnuMenuRemove;
		private MenuItem mnuClose;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mnuMain = null;

		protected VelsanixIgnoreListPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // UpdateLocale needs the controls built by InitializeComponent. SwitchState(true) also
            // sends the first request for the list.
            UpdateLocale();
			SwitchState(true);
		}

		public static VelsanixIgnoreListPage Instance
		{
			get
			{
				if (m_Instance == null)
					m_Instance = new VelsanixIgnoreListPage();
				return m_Instance;
			}
		}

		#region IVelsanixPage Members
        private CultureInfo culture;
		public void UpdateLocale()
		{
			ResourceManager res = new ResourceManager(typeof(VelsanixIgnoreListPage));
			culture = VelsanixUtil.CurrentCulture;

            // Two specific culture names get their own literal titles. Any other culture gets
            // "Ignore List".
            Text = (culture.Name == "en-AU") ? "DS tu choi" : (culture.Name == "en-CA") ? "DS từ chối" : "Ignore List";

            lblIgnore.Text = res.GetString("lblIgnore.Text", culture);
			lblWaitting.Text = res.GetString("lblWaitting.Text", culture);
            mnuClose.Text = res.GetString("mnuClose.Text", culture);
			mnuMenu.Text = res.GetString("mnuMenu.Text", culture);
			mnuMenuAdd.Text = res.GetString("mnuMenuAdd.Text", culture);
			mnuMenuRemove.Text = res.GetString("mnuMenuRemove.Text", culture);
		}

		public MainMenu Menu
		{
			get
			{
				return mnuMain;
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
			lstIgnore.Focus();
		}

		/// <summary>
		/// Removes the page from a TabControl parent, clears the singleton and disposes the page.
		/// </summary>
		public void ClosePage()
		{
            if (this.Parent is TabControl)
            {
                TabControl tc = (TabControl)this.Parent;
                tc.TabPages.RemoveAt(tc.TabPages.IndexOf(this));
            }

			m_Instance = null;
			base.Dispose();
		}
		#endregion

		/// <summary>
		/// Centres a square busy animation horizontally. With a scaled size of 16 on a page 240
		/// pixels wide, the left edge is 112.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (anmWaitting != null)
			{
                int size = VelsanixUtil.GetScaledDistance(16, true);
                anmWaitting.Bounds = new Rectangle(this.Width / 2 - size / 2, anmWaitting.Top, size, size);
			}
		}

		/// <summary>
		/// Rebuilds the caption, form text and soft keys on every use, so a culture change made
		/// since the last use is picked up.
		/// </summary>
		private void mnuMenuAdd_Click(object sender, EventArgs e)
		{
			if (ntfAdd == null)
			{
				ntfAdd = new NotificationWithSoftKeys();
				ntfAdd.ResponseSubmitted += new ResponseSubmittedEventHandler(ntfAdd_ResponseSubmitted);
			}

			ntfAdd.Caption = VelsanixUtil.GetResString("General_sVelsanix", culture);
            ntfAdd.Text = "<form>" + VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddContact", culture) + "<br/><input name=\"nick\" type=\"text\" /></form>";
			// A very long duration keeps the form on screen until the user answers.
			ntfAdd.InitialDuration = 99999;
			ntfAdd.LeftSoftKey = new NotificationSoftKey(SoftKeyType.Accept, VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddOK", culture));
			ntfAdd.RightSoftKey = new NotificationSoftKey(SoftKeyType.Dismiss, VelsanixUtil.GetResString("VelsanixIgnoreListPage_sAddCancel", culture));
			ntfAdd.Visible = true;
		}

		/// <summary>
		/// The response holds the form field as name=value. "nick=bob" gives "bob", while "nick="
		/// ends with "=" and adds nothing. A nick already in the list is selected instead of being
		/// sent again. The notification is hidden in every case.
		/// </summary>
		private void ntfAdd_ResponseSubmitted(object sender, ResponseSubmittedEventArgs e)
		{
			string s = e.Response;
			if (!s.EndsWith("="))
			{
				s = s.Substring(s.IndexOf("=") + 1);				

				if (!lstIgnore.Items.Contains(s))
				{
                    VelsaNix.Services.VelsanixOutService.sendBlackUser(VelsanixUtil.HostUser, s);
					lstIgnore.Items.Add(s);
				}
				else
					lstIgnore.SelectedIndex = lstIgnore.Items.IndexOf(s);				
			} 

			ntfAdd.Visible = false;
		}

		/// <summary>
		/// Does nothing when no row is selected. Otherwise it sends the nick and then removes it
		/// from the list box.
		/// </summary>
		private void mnuMenuRemove_Click(object sender, EventArgs e)
		{
			if (lstIgnore.SelectedIndex >= 0)
			{
				string bdNick = lstIgnore.SelectedItem.ToString();

                VelsaNix.Services.VelsanixOutService.sendBlackUser(VelsanixUtil.HostUser, bdNick);

				lstIgnore.Items.Remove(bdNick);
			}
		}

		private void mnuClose_Click(object sender, EventArgs e)
		{
			ClosePage();
		}

		/// <summary>
		/// Entering the waiting state sends a new list request each time. Leaving it only stops the
		/// animation.
		/// </summary>
		private void SwitchState(bool toWaitting)
		{
			pnlWaitting.Visible = toWaitting;
			pnlIgnoreList.Visible = !toWaitting;

			if (toWaitting)
			{
                VelsaNix.Services.VelsanixOutService.SendRequestBlackList();

				anmWaitting.StartAnimation();
			}
			else
				anmWaitting.StopAnimation();
		}

		/// <summary>
		/// Expects a List of strings. It replaces the whole list box content, then shows the list
		/// panel.
		/// </summary>
		public void OnIgnoreListComing(Object bdlist, EventArgs e)
		{
            List<string> blackNicks = (List<string>)bdlist;

			lstIgnore.Items.Clear();
			foreach (string s in blackNicks)
				lstIgnore.Items.Add(s);

			SwitchState(false);
		}

		#region Code automatically generated by CF Designer, DO NOT MODIFY

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VelsanixIgnoreListPage));
            this.pnlWaitting = new System.Windows.Forms.Panel();
            this.anmWaitting = new GDIPlusLib.OpenNetCF.AnimateCtl();
            this.lblWaitting = new System.Windows.Forms.Label();
            this.pnlIgnoreList = new System.Windows.Forms.Panel();
            this.lstIgnore = new System.Windows.Forms.ListBox();
            this.lblIgnore = new System.Windows.Forms.Label();
            this.mnuMain = new System.Windows.Forms.MainMenu();
            this.mnuClose = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuMenuAdd = new System.Windows.Forms.MenuItem();
            this.mnuMenuRemove = new System.Windows.Forms.MenuItem();
            this.pnlWaitting.SuspendLayout();
            this.pnlIgnoreList.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlWaitting
            // 
            resources.ApplyResources(this.pnlWaitting, "pnlWaitting");
            this.pnlWaitting.Controls.Add(this.anmWaitting);
            this.pnlWaitting.Controls.Add(this.lblWaitting);
            this.pnlWaitting.Name = "pnlWaitting";
            // 
            // anmWaitting
            // 
            resources.ApplyResources(this.anmWaitting, "anmWaitting");
            this.anmWaitting.DelayInterval = 100;
            this.anmWaitting.FrameWidth = 16;
            this.anmWaitting.Name = "anmWaitting";
            // 
            // lblWaitting
            // 
            resources.ApplyResources(this.lblWaitting, "lblWaitting");
            this.lblWaitting.Name = "lblWaitting";
            // 
            // pnlIgnoreList
            // 
            resources.ApplyResources(this.pnlIgnoreList, "pnlIgnoreList");
            this.pnlIgnoreList.Controls.Add(this.lstIgnore);
            this.pnlIgnoreList.Controls.Add(this.lblIgnore);
            this.pnlIgnoreList.Name = "pnlIgnoreList";
            // 
            // lstIgnore
            // 
            resources.ApplyResources(this.lstIgnore, "lstIgnore");
            this.lstIgnore.Name = "lstIgnore";
            // 
            // lblIgnore
            // 
            resources.ApplyResources(this.lblIgnore, "lblIgnore");
            this.lblIgnore.Name = "lblIgnore";
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuClose);
            this.mnuMain.MenuItems.Add(this.mnuMenu);
            // 
            // mnuClose
            // 
            resources.ApplyResources(this.mnuClose, "mnuClose");
            this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
            // 
            // mnuMenu
            // 
            resources.ApplyResources(this.mnuMenu, "mnuMenu");
            this.mnuMenu.MenuItems.Add(this.mnuMenuAdd);
            this.mnuMenu.MenuItems.Add(this.mnuMenuRemove);
            // 
            // mnuMenuAdd
            // 
            resources.ApplyResources(this.mnuMenuAdd, "mnuMenuAdd");
            this.mnuMenuAdd.Click += new System.EventHandler(this.mnuMenuAdd_Click);
            // 
            // mnuMenuRemove
            // 
            resources.ApplyResources(this.mnuMenuRemove, "mnuMenuRemove");
            this.mnuMenuRemove.Click += new System.EventHandler(this.mnuMenuRemove_Click);
            // 
            // VelsanixIgnoreListPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pnlIgnoreList);
            this.Controls.Add(this.pnlWaitting);
            this.Name = "VelsanixIgnoreListPage";
            this.pnlWaitting.ResumeLayout(false);
            this.pnlIgnoreList.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
