/*
 * Holds the splash-screen thread handling, two Windows CE icon imports, app startup wiring and the
 * designer layout of the main form. StartSplash runs on its own thread: it creates the splash
 * form, signals m_SplashCreated, then runs that form's message loop until EndSplash closes it
 * through Invoke. InitApp loads the dictionary, sets the drawing color, makes tabMain the listener
 * of four message handlers and opens the server connection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using VelsaNix.Networking;
using VelsaNix.Handlers;
using VelsaNix.Controls;
using VelsaNix.Utilities;
using GDIPlusLib.ControlPlus;


namespace VelsaNix
{
    //included in the file so it won't interfere with the wince template
    partial class frmMain
    {
        /// <summary>
        /// Signalled once m_splash has been assigned, so the constructor can wait on it before it
        /// uses the splash form.
        /// </summary>
        private readonly AutoResetEvent m_SplashCreated = new AutoResetEvent(false);

        frmSplash m_splash;
        //splash screen thread
        readonly Thread m_ThreadSplash;
        /// <summary>
        /// coredll.dll is the Windows CE system library that supplies these calls.
        /// </summary>
        [DllImport("coredll.dll")]
        internal static extern IntPtr LoadIcon(IntPtr hInst, string IconName);
        [DllImport("coredll.dll")]
        internal static extern IntPtr GetModuleHandle(string lpModuleName);

        void StartSplash()
        {
            //the splash screen
            m_splash = new frmSplash();
            // Signalled before Application.Run because Run blocks this thread until the splash
            // form closes.
            m_SplashCreated.Set();
            Application.Run(m_splash);
        }

        //kill splash screen
        void EndSplash()
        {
            if (m_splash == null) return;
            // The splash form belongs to the splash thread, so KillMe is marshalled onto that
            // thread through Invoke.
            m_splash.Invoke(new EventHandler(m_splash.KillMe));
            m_splash.Dispose();
            m_splash = null;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        private void InitApp()
        {
            //parse dictionary
            TreeDict.Instance.Parse(".");
            ControlPlusData.DrawColor = Color.FromArgb(VelsanixUtil.ColorTheme);

            // Any exception is only written to debug output, so startup carries on with whichever
            // handlers were set up before the failure.
            try
            {
                ChatHandler.GetInstance().Listener = this.tabMain;
                DatingHandler.GetInstance().Listener = this.tabMain;
                ChatHandler.GetInstance().SetMessageHandlers();
                DatingHandler.GetInstance().SetMessageHandlers();

                AddFriendHandler.GetInstance().Listener = this.tabMain;
                AddFriendHandler.GetInstance().SetMessageHandlers();

                ConferenceHandler.GetInstance().Listener = this.tabMain;
                ConferenceHandler.GetInstance().SetMessageHandlers();

                CNetwork.GetInstance(NetworkInstance.Velsanix).InitConnection(VelsanixUtil.ServerIP,
                    VelsanixUtil.ServerPort, false);
                

            }
            catch (Exception)
            {
                System.Diagnostics.Debug.WriteLine("Init error!");
            }

        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// tabMain takes the full 240x294 client area and sends its SelectedIndexChanged event to
        /// tabMain_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabMain = new VelsaNix.Controls.TabManager();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMain.Dock = System.Windows.Forms.DockStyle.None;
            this.tabMain.Location = new System.Drawing.Point(0, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(240, 294);
            this.tabMain.TabIndex = 0;
            this.tabMain.SelectedIndexChanged += new System.EventHandler(this.tabMain_SelectedIndexChanged);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.tabMain);
            this.Name = "frmMain";
            this.Text = "Velsanix for PPC";
            this.ResumeLayout(false);
        }
        private VelsaNix.Controls.TabManager tabMain;
        #endregion
    }
}
