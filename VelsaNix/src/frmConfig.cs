/*
 * Shows a settings dialog for the colour theme, language and notification options, reading the
 * stored values from VelsanixUtil on load and writing them back when the form closes. The
 * constructor builds the controls, then UpdateLocale replaces every visible text and refills both
 * combo lists for the current culture. Load runs after the constructor, so it selects list items
 * by index once the lists already exist. The OK and Cancel menu items set m_bIsOK before closing,
 * and the Closing handler saves only when it is true. SaveConfig maps the selected indices back to
 * a culture name and a theme colour, and also updates the shared draw colour.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Globalization;
using VelsaNix.Controls;
using GDIPlusLib.ControlPlus;
using VelsaNix.Utilities;


namespace VelsaNix
{
    public class frmConfig : Form
    {
        #region Controls

        /// <summary>
        /// Holds the culture that the last UpdateLocale call used for its lookups.
        /// </summary>
        private CultureInfo culture;
        private IContainer components;
        private MainMenu mnuMain;
        private MenuItem mnuOK;
        private MenuItem mnuCancel;
        private Label lblTheme;
        private ComboBox cmbTheme;
        private Label lblLang;
        private ComboBox cmbLang;
        private Label lblFriendList;
        private CheckBox chkCompactStyle;

        #endregion

        /// <summary>
        /// Starts true, so closing the form any way other than Cancel still saves.
        /// </summary>
        private bool m_bIsOK = true;
        private Label lblNotify;
        private CheckBox chkNotifyVibrate;
        private CheckBox chkNotifyPopup;
        private CheckBox chkNotifySound;


        #region Locale support
        
        /// <summary>
        /// InitializeComponent has to run before UpdateLocale, because UpdateLocale writes to
        /// controls that only exist after it.
        /// </summary>
        public frmConfig()
        {
            this.culture = VelsanixUtil.CurrentCulture;
            InitializeComponent();
            UpdateLocale();
            // Compact style stays disabled; only its text is localised.
            this.chkCompactStyle.Enabled = false;
        }
        
        /// <summary>
        /// Clearing the combo lists also clears their selection, so calling this after Load leaves
        /// both lists unselected, and SaveConfig would then store en-CA and black.
        /// </summary>
        public void UpdateLocale()
        {
            // Strings are looked up under this form's type; a key missing for the culture gives
            // null as the item or text.
            ResourceManager resources = new ResourceManager(typeof(frmConfig));
            // Reads the culture again so a later call picks up a change to
            // VelsanixUtil.CurrentCulture.
            culture = VelsanixUtil.CurrentCulture;
            this.lblTheme.Text = resources.GetString("lblTheme.Text", culture);
            this.lblLang.Text = resources.GetString("lblLang.Text", culture);
            this.lblFriendList.Text = resources.GetString("lblFriendList.Text", culture);
            this.lblNotify.Text = resources.GetString("lblNotify.Text", culture);

            // Order matters: frmConfig_Load and SaveConfig treat index 0, 1, 2 as en, en-AU,
            // en-CA.
            this.cmbLang.Items.Clear();
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items", culture));
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items1", culture));
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items2", culture));
            // Index 0 to 3 selects the four colours in SaveConfig and is stored as
            // ColorThemeChoice.
            this.cmbTheme.Items.Clear();
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items", culture));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items1", culture));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items2", culture));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items3", culture));
            this.chkCompactStyle.Text = resources.GetString("chkCompactStyle.Text", culture);
            this.chkNotifyPopup.Text = resources.GetString("chkNotifyPopup.Text", culture);
            this.chkNotifySound.Text = resources.GetString("chkNotifySound.Text", culture);
            this.chkNotifyVibrate.Text = resources.GetString("chkNotifyVibrate.Text", culture);
            this.mnuOK.Text = resources.GetString("mnuOK.Text", culture);
            this.mnuCancel.Text = resources.GetString("mnuCancel.Text", culture);
        }

        #endregion

        #region Events handlings

        #region Background Drawing

        /// <summary>
        /// Draws the bg bitmap anchored to the bottom-right corner and disposes it after each
        /// paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Bitmap bgImg = VelsaNix.Properties.Resources.bg;
            // For example, a 240 by 320 form with a 100 by 80 bitmap draws it at (140, 240).
            e.Graphics.DrawImage(bgImg, this.Width - bgImg.Width, this.Height - bgImg.Height);
            bgImg.Dispose();
        }

        #endregion

        #region Menu Events

        private void mnuOK_Click(object sender, EventArgs e)
        {
            m_bIsOK = true;
            this.Close();
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            // The flag must be cleared before Close, because Close raises Closing, which reads it
            // straight away.
            m_bIsOK = false;
            this.Close();
        }

        #endregion

        #region Closing

        /// <summary>
        /// Copies the stored settings into the controls before the form is first shown.
        /// </summary>
        private void frmConfig_Load(object sender, EventArgs e)
        {
            // The stored index must be -1 to 3, or setting SelectedIndex throws.
            cmbTheme.SelectedIndex = VelsanixUtil.ColorThemeChoice;
            // Any other stored culture leaves no language selected.
            switch (VelsanixUtil.CultureProfile)
            {
                // A stored "en-AU" selects index 1, and SaveConfig maps index 1 back to "en-AU",
                // so the value survives a round trip.
                case "en": cmbLang.SelectedIndex = 0; break;
                case "en-AU": cmbLang.SelectedIndex = 1; break;
                case "en-CA": cmbLang.SelectedIndex = 2; break;
            }
            // The three notification boxes map one to one onto the stored flags.
            chkNotifyPopup.Checked = VelsanixUtil.NotificationPopup;
            chkNotifySound.Checked = VelsanixUtil.NotificationSound;
            chkNotifyVibrate.Checked = VelsanixUtil.NotificationVibrate;
        }

        /// <summary>
        /// Runs after mnuOK or mnuCancel has set the flag, so saving depends on which one closed
        /// the form.
        /// </summary>
        private void frmConfig_Closing(object sender, CancelEventArgs e)
        {
            // e.Cancel is never set, so the form closes whether or not it saves.
            if (m_bIsOK)
            {
                SaveConfig();
            }
        }

        #endregion

        #endregion

        #region Configuration Storage

        private void SaveConfig()
        {
            // The empty start value never survives, because the default branch always assigns a
            // culture.
            String sLang = "";
            // No selection (-1) or any index above 1 saves as en-CA.
            switch (cmbLang.SelectedIndex)
            {
                case 0: sLang = "en"; break;
                case 1: sLang = "en-AU"; break;
                default: sLang = "en-CA"; break;
            }
            // A stored culture such as "fr" loads with no selection and is therefore saved back as
            // en-CA.
            VelsanixUtil.CultureProfile = sLang;

            // One value drives both the colour and the stored index, so the two cannot disagree.
            int choice = cmbTheme.SelectedIndex;

            Color thColor;
            // With no theme selected the colour falls back to black, and -1 is stored as the
            // choice.
            switch (choice)
            {
                case 0:
                    thColor = ControlPlusData.ColorThemeLightCyan;
                    break;
                case 1:
                    thColor = ControlPlusData.ColorThemeLightGreen;
                    break;
                case 2:
                    thColor = ControlPlusData.ColorThemeOrchid;
                    break;
                case 3:
                    thColor = ControlPlusData.ColorThemeGray;
                    break;
                default:
                    thColor = Color.Black;
                    break;
            }
            // Sets the shared draw colour immediately, besides storing the ARGB value and the
            // index.
            ControlPlusData.DrawColor = thColor;
            // ToArgb puts alpha in the high byte, so an opaque colour is stored as a negative
            // number, for example black as -16777216.
            VelsanixUtil.ColorTheme = thColor.ToArgb();
            VelsanixUtil.ColorThemeChoice = choice;

            // The checkbox states are stored as they are, with no check between them.
            VelsanixUtil.NotificationPopup = chkNotifyPopup.Checked;
            VelsanixUtil.NotificationSound = chkNotifySound.Checked;
            VelsanixUtil.NotificationVibrate = chkNotifyVibrate.Checked;
            
        }

        #endregion

        #region Generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components can be null when the form holds no container-managed parts; base.Dispose
            // runs in either case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmConfig));
            this.mnuMain = new MainMenu();
            this.mnuOK = new MenuItem();
            this.mnuCancel = new MenuItem();
            this.lblTheme = new Label();
            this.cmbTheme = new ComboBox();
            this.lblLang = new Label();
            this.cmbLang = new ComboBox();
            this.lblFriendList = new Label();
            this.chkCompactStyle = new CheckBox();
            this.lblNotify = new Label();
            this.chkNotifyVibrate = new CheckBox();
            this.chkNotifyPopup = new CheckBox();
            this.chkNotifySound = new CheckBox();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.MenuItems.Add(this.mnuOK);
            this.mnuMain.MenuItems.Add(this.mnuCancel);
            // 
            // mnuOK
            // 
            resources.ApplyResources(this.mnuOK, "mnuOK");
            this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
            // 
            // mnuCancel
            // 
            resources.ApplyResources(this.mnuCancel, "mnuCancel");
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // lblTheme
            // 
            resources.ApplyResources(this.lblTheme, "lblTheme");
            this.lblTheme.Name = "lblTheme";
            // 
            // cmbTheme
            // 
            resources.ApplyResources(this.cmbTheme, "cmbTheme");
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items"));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items1"));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items2"));
            this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items3"));
            this.cmbTheme.Name = "cmbTheme";
            // 
            // lblLang
            // 
            resources.ApplyResources(this.lblLang, "lblLang");
            this.lblLang.Name = "lblLang";
            // 
            // cmbLang
            // 
            resources.ApplyResources(this.cmbLang, "cmbLang");
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items"));
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items1"));
            this.cmbLang.Items.Add(resources.GetString("cmbLang.Items2"));
            this.cmbLang.Name = "cmbLang";
            // 
            // lblFriendList
            // 
            resources.ApplyResources(this.lblFriendList, "lblFriendList");
            this.lblFriendList.Name = "lblFriendList";
            // 
            // chkCompactStyle
            // 
            resources.ApplyResources(this.chkCompactStyle, "chkCompactStyle");
            this.chkCompactStyle.Name = "chkCompactStyle";
            // 
            // lblNotify
            // 
            resources.ApplyResources(this.lblNotify, "lblNotify");
            this.lblNotify.Name = "lblNotify";
            // 
            // chkNotifyVibrate
            // 
            resources.ApplyResources(this.chkNotifyVibrate, "chkNotifyVibrate");
            this.chkNotifyVibrate.Name = "chkNotifyVibrate";
            // 
            // chkNotifyPopup
            // 
            resources.ApplyResources(this.chkNotifyPopup, "chkNotifyPopup");
            this.chkNotifyPopup.Name = "chkNotifyPopup";
            // 
            // chkNotifySound
            // 
            resources.ApplyResources(this.chkNotifySound, "chkNotifySound");
            this.chkNotifySound.Name = "chkNotifySound";
            // 
            // frmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.chkNotifySound);
            this.Controls.Add(this.chkNotifyPopup);
            this.Controls.Add(this.chkNotifyVibrate);
            this.Controls.Add(this.lblNotify);
            this.Controls.Add(this.chkCompactStyle);
            this.Controls.Add(this.lblFriendList);
            this.Controls.Add(this.cmbLang);
            this.Controls.Add(this.lblLang);
            this.Controls.Add(this.cmbTheme);
            this.Controls.Add(this.lblTheme);
            this.KeyPreview = true;
            this.Menu = this.mnuMain;
            this.MinimizeBox = false;
            this.Name = "frmConfig";
            this.Load += new EventHandler(this.frmConfig_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmConfig_Closing);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion
    }
}
