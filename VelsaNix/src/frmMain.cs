/*
 * Runs the main form's startup and switches menus when the tab changes. The constructor starts the
 * splash thread and waits for it, then runs initialisation steps and reports progress 2, 4, 6, 8
 * and 10 to the splash form through Invoke. OnLoad shows the form and then closes the splash. Each
 * tab change moves the selected page's menu onto the form, refreshes the page's locale if its
 * culture differs from the current one, and focuses the page. On close the tray icon is hidden and
 * disposed and the registry is closed.
 */
using System;
using System.Windows.Forms;
using GDIPlusLib.ControlPlus;
using VelsaNix.Controls;
using VelsaNix.Handlers;
using VelsaNix.Networking;
using VelsaNix.Utilities;

namespace VelsaNix
{

    public partial class frmMain : Form
    {
        #region ----- Attributes -----

        GDIPlusLib.OpenNetCF.NotifyIcon ntfIcon;
        #endregion ------------------

        #region ----- Construction -----
        public frmMain()
        {
            //your application startup code
            m_ThreadSplash = new System.Threading.Thread(StartSplash);
            m_ThreadSplash.Start();
            // Without this wait m_splash could still be null on the next line.
            m_SplashCreated.WaitOne();
            //wait for the splash screen to open before continuing... 
            //you may run into dead locks without this when creating controls on other threads
            m_splash.m_SplashEvent.WaitOne();
            // The progress value travels as the sender argument of the EventHandler, with null
            // event args, and SetProgress runs on the splash thread.
            m_splash.Invoke(new EventHandler(m_splash.SetProgress), new object[] { 2, null });
            
            InitializeComponent();
            m_splash.Invoke(new EventHandler(m_splash.SetProgress), new object[] { 4, null });
            InitApp();
            m_splash.Invoke(new EventHandler(m_splash.SetProgress), new object[] { 6, null });
            // Read after InitializeComponent has set the form's scaling.
            VelsanixUtil.CurrentScaleDimension = this.CurrentAutoScaleDimensions;
            VelsanixUtil.AddTabPage(tabMain, VelsanixLoginPage.GetInstance());
            tabMain.SelectedIndex = 0;
            // Setting the index it already has raises no event here, so the first page's menu is applied directly.
            tabMain_SelectedIndexChanged(tabMain, EventArgs.Empty);
           
            m_splash.Invoke(new EventHandler(m_splash.SetProgress), new object[] { 8, null });
            AddNotifyIcon();
            m_splash.Invoke(new EventHandler(m_splash.SetProgress), new object[] { 10, null });
        }


        /// <summary>
        /// Any failure while creating the tray icon is only logged, and the form starts anyway.
        /// </summary>
        private void AddNotifyIcon()
        {
            try
            {
                ntfIcon = new GDIPlusLib.OpenNetCF.NotifyIcon();
                ntfIcon.Text = "Velsanix for PPC";
                // The icon is loaded from this executable's own module, which a null module name
                // selects.
                ntfIcon.IconHandle = LoadIcon(GetModuleHandle(null), "#32512");
                ntfIcon.Click += new EventHandler(ntfIcon_Click);
                ntfIcon.Visible = true;               
            }
            catch
            {
                System.Diagnostics.Debug.WriteLine("Error when creating NotifyIcon!");
            }     
        }


        /// <summary>
        /// Clicking the tray icon shows the form again.
        /// </summary>
        private void ntfIcon_Click(object sender, EventArgs e)
        {
            this.Show();
        }
        #endregion ------------------------

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
          
            this.Show();
            // Handles pending messages so the main form is painted before the splash screen is
            // removed.
            Application.DoEvents();
           
            EndSplash();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Hidden before disposal so the icon leaves the tray.
            ntfIcon.Visible = false;
             
            ntfIcon.Dispose();
            VelsanixUtil.CloseRegistry();
        }

        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no tab is selected, and indexing TabPages with it would
            // throw.
            if(tabMain.SelectedIndex < 0)return;
            // Pages that do not implement IVelsanixPage leave the current menu, locale and focus
            // unchanged.
            if (tabMain.TabPages[tabMain.SelectedIndex] is IVelsanixPage)
            {
                IVelsanixPage page = (IVelsanixPage)tabMain.TabPages[tabMain.SelectedIndex];

                this.Menu = page.Menu;
                // Locales are compared by LCID, so a page whose culture is already current is not
                // refreshed again.
                if (page.Culture.LCID != VelsanixUtil.CurrentCulture.LCID)
                    page.UpdateLocale();
                page.SetFocus();
            }
        }
    }
}
