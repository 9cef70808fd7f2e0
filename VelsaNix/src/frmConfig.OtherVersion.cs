/*
 * Shows a settings dialog whose theme, language and notification controls are filled from
 * Utilities.VelsanixUtil when the form loads and written back to it when the form closes. The
 * constructor runs the designer setup and then UpdateLocale, which replaces control texts and
 * combo items with strings for the current culture. Because of that, the item order must stay in
 * step with the index mappings in frmConfig_Load and SaveConfig. The OK and Cancel menu items set
 * m_bIsOK before closing, and frmConfig_Closing reads that flag to decide whether SaveConfig runs.
 * OnPaint draws a background bitmap anchored to the lower-right corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GDIPlusLib;
using System.Globalization;

namespace VelsaNix
{
	/// <summary>
	/// Summary description for frmConfig.
	/// </summary>
	public class frmConfig : System.Windows.Forms.Form
	{
		// Paramater Section
		private CultureInfo culture;

		#region Showing Section
		/// <summary>
		/// Updates controls while showing to locale configuration
		/// </summary>
		public void UpdateLocale()
		{
			// Strings are looked up by key for the culture read on the next line, so calling this
			// again after the current culture changes relabels the open form.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmConfig));
			culture = Utilities.VelsanixUtil.CurrentCulture;
			
			this.lblTheme.Text = resources.GetString("lblTheme.Text", culture);
			this.lblLang.Text = resources.GetString("lblLang.Text", culture);
			this.lblFriendList.Text = resources.GetString("lblFriendList.Text", culture);
			this.lblNotify.Text = resources.GetString("lblNotify.Text", culture);
			
			// Initialize combobox after
			this.cmbLang.Items.Clear();
			// The list is cleared first because InitializeComponent has already added designer
			// items. Index 0, 1 and 2 here correspond to en, en-AU and en-CA in frmConfig_Load and
			// SaveConfig.
			this.cmbLang.Items.Add(resources.GetString("cmbLang.Items", culture));
			this.cmbLang.Items.Add(resources.GetString("cmbLang.Items1", culture));
			this.cmbLang.Items.Add(resources.GetString("cmbLang.Items2", culture));

			this.cmbTheme.Items.Clear();
			// The four entries map to theme indexes 0 to 3 in SaveConfig, so adding or reordering
			// items needs a matching change there.
			this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items", culture));
			this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items1", culture));
			this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items2", culture));
			this.cmbTheme.Items.Add(resources.GetString("cmbTheme.Items3", culture));
			
			// check boxes
			this.chkCompactStyle.Text = resources.GetString("chkCompactStyle.Text", culture);
			this.chkNotifyPopup.Text = resources.GetString("chkNotifyPopup.Text", culture);
			this.chkNotifySound.Text = resources.GetString("chkNotifySound.Text", culture);
			this.chkNotifyVibrate.Text = resources.GetString("chkNotifyVibrate.Text", culture);

			// menu items
			this.mnuOK.Text = resources.GetString("mnuOK.Text", culture);
			this.mnuCancel.Text = resources.GetString("mnuCancel.Text", culture);
		}
		#endregion

		#region PaintSection
		/// <summary>
		/// Paints the background image aligned to the bottom-right corner of the dialog.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			Bitmap backImage = Properties.Resources.bg;
			// Subtracting the image size from the form size lines up the two lower-right corners.
			// For example, a 240x268 form and a 100x80 image draw at (140, 188); an image larger
			// than the form gets a negative offset and loses its top or left edge.
			g.DrawImage(backImage, this.Width - backImage.Width, this.Height - backImage.Height);

			backImage.Dispose();
		}
		#endregion

		
		public frmConfig()
		{
			// culture is set here before InitializeComponent and read again inside UpdateLocale,
			// which then overwrites the designer texts.
			this.culture = Utilities.VelsanixUtil.CurrentCulture;
			// Required designer commands
			InitializeComponent();
			
			// Localize form and controls
			this.UpdateLocale();

			// mini VelsaNix has no support for compact view in this release
			this.chkCompactStyle.Enabled = false;
		}

		
		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem mnuOK;
		private System.Windows.Forms.MenuItem mnuCancel;
		/// <summary>
		/// Starts true, so a close that does not come through mnuCancel_Click still saves the
		/// settings.
		/// </summary>
		private bool m_bIsOK = true;
		
		System.Windows.Forms.Label lblTheme;
		System.Windows.Forms.ComboBox cmbTheme;
		private System.Windows.Forms.Label lblLang;
		private System.Windows.Forms.ComboBox cmbLang;
		private System.Windows.Forms.Label lblFriendList;

		// friend list items here
		private System.Windows.Forms.CheckBox chkCompactStyle;
		private System.Windows.Forms.Label lblNotify;
		private System.Windows.Forms.CheckBox chkNotifyVibrate;
		private System.Windows.Forms.CheckBox chkNotifyPopup;
		private System.Windows.Forms.CheckBox chkNotifySound;
		private System.ComponentModel.IContainer components = null;

		private void mnuOK_Click(object sender, System.EventArgs e)
		{
			m_bIsOK = true;
			Close();
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			m_bIsOK = false;
			Close();
		}

		// load confi here
		private void frmConfig_Load(object sender, System.EventArgs e)
		{
			// Load config

			// -------------- COLOR THEME --------------
			// Throws if the stored choice is outside 0..3, since cmbTheme is filled with exactly
			// four items by UpdateLocale before Load runs.
			cmbTheme.SelectedIndex = Utilities.VelsanixUtil.ColorThemeChoice;

			// -------------- LANGUAGE --------------
			string sLang = Utilities.VelsanixUtil.CultureProfile;

			// A null or unmatched profile leaves cmbLang with no selection, that is index -1.
			if(sLang != null)
			{
				switch(sLang)
				{
					case "en":
						cmbLang.SelectedIndex = 0;
						break;

					case "en-AU":
						cmbLang.SelectedIndex = 1;
						break;

					case "en-CA":
						cmbLang.SelectedIndex = 2;
						break;
				}
			}
			// -------------- NOTIFICATION --------------
			this.chkNotifyPopup.Checked = Utilities.VelsanixUtil.NotificationPopup;
			this.chkNotifySound.Checked = Utilities.VelsanixUtil.NotificationSound;	
			this.chkNotifyVibrate.Checked = Utilities.VelsanixUtil.NotificationVibrate;
		}

		// save new configuration here
		private void frmConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Both menu handlers set the flag before calling Close, so it is already decided when
			// this event fires.
			if(this.m_bIsOK)
				this.SaveConfig();
		}

		private void SaveConfig()
		{
			// language

			string sLang;
			// Any index other than 0 or 1 saves en-CA, including -1 when no language was selected.
			switch (cmbLang.SelectedIndex)
			{
				case 0:
					sLang = "en";
					break;
				case 1:
					sLang = "en-AU";
					break;
				default :
					sLang = "en-CA";
					break;
			}
			Utilities.VelsanixUtil.CultureProfile = sLang;
			
			// change theme

			// save to config
			int index = cmbTheme.SelectedIndex;
			Color colorTheme;
			
			// Index -1, when no theme is selected, reaches the default branch and gives
			// Color.Black.
			switch(index)
			{
				case 0:
					colorTheme = GDIPlusLib.ControlPlus.ControlPlusData.ColorThemeLightCyan;
					break;

				case 1:
					colorTheme = GDIPlusLib.ControlPlus.ControlPlusData.ColorThemeLightGreen;
					break;

				case 2:
					colorTheme = GDIPlusLib.ControlPlus.ControlPlusData.ColorThemeOrchid;
					break;

				case 3:
					colorTheme = GDIPlusLib.ControlPlus.ControlPlusData.ColorThemeGray;
					break;

				default:
					colorTheme = Color.Black;
					break;
			}

			// The color is applied to the drawing data at once and stored both as an ARGB integer
			// and as the combo index; the index is what frmConfig_Load reads back.
			GDIPlusLib.ControlPlus.ControlPlusData.DrawColor = colorTheme;
			
			Utilities.VelsanixUtil.ColorTheme = colorTheme.ToArgb();
			Utilities.VelsanixUtil.ColorThemeChoice = index;
			
			// notification
			Utilities.VelsanixUtil.NotificationPopup = this.chkNotifyPopup.Checked;
			Utilities.VelsanixUtil.NotificationSound = this.chkNotifySound.Checked;
			Utilities.VelsanixUtil.NotificationVibrate = chkNotifyVibrate.Checked;

		}



		

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is released only when disposing is true; the base call runs
			// either way.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfig));
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuOK = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.lblTheme = new System.Windows.Forms.Label();
			this.cmbTheme = new System.Windows.Forms.ComboBox();
			this.lblLang = new System.Windows.Forms.Label();
			this.cmbLang = new System.Windows.Forms.ComboBox();
			this.lblFriendList = new System.Windows.Forms.Label();
			this.chkCompactStyle = new System.Windows.Forms.CheckBox();
			this.lblNotify = new System.Windows.Forms.Label();
			this.chkNotifyVibrate = new System.Windows.Forms.CheckBox();
			this.chkNotifyPopup = new System.Windows.Forms.CheckBox();
			this.chkNotifySound = new System.Windows.Forms.CheckBox();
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
			this.Load += new System.EventHandler(this.frmConfig_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmConfig_Closing);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
