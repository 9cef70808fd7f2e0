/*
 * Shows a full-screen splash that is drawn once into an off-screen bitmap and copied to the screen
 * on every paint. Draw lays out the progress bar, version text, logo and corner image from the
 * current width and height, and it runs again when the width changes. OnLoad signals m_SplashEvent
 * once the form has been shown and pumped. SetProgress and KillMe take the (object, EventArgs)
 * shape, so they can be passed as event handler delegates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using GDIPlusLib;
using VelsaNix.Utilities;
using VelsaNix.Properties;

namespace VelsaNix
{
	public class frmSplash : Form
	{
		#region Private Fields
		private Bitmap m_bmpDraw;
		private Bitmap m_bmpLogo;
		/// <summary>
		/// AutoResetEvent releases one waiting thread per Set and then resets itself.
		/// </summary>
		public AutoResetEvent m_SplashEvent = new AutoResetEvent(false);
		private Rectangle m_rProgress;
		private Rectangle m_rLogo;
		private readonly Brush m_brText = new SolidBrush(Color.Blue);
		#endregion Private Fields

		#region Constructor & Destroctor
		public frmSplash()
		{
			InitializeComponent();
			Draw();
		}
		#endregion Constructor & Destroctor

		#region Override Event

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(m_bmpDraw, 0, 0);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Only a width change triggers a redraw; a change in height alone keeps the old
			// bitmap.
			if (m_bmpDraw == null || m_bmpDraw.Width != Width)
			{
				Draw();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Don't need to paint background
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Show();
			// DoEvents lets the pending paint run before the event is set, so a thread waiting on
			// it resumes with the splash already on screen.
			Application.DoEvents();
			m_SplashEvent.Set();
		}

		public void KillMe(object o, EventArgs e)
		{
            m_bmpDraw.Dispose();
            m_bmpLogo.Dispose();
            m_brText.Dispose();
            Close();
		}

		public void SetProgress(object o, EventArgs e)
		{
			// o is a step out of 10, scaled with integer maths. For a bar 144 wide, step 5 gives 5
			// * 144 / 10 - 3 = 69 pixels. Step 10 gives 141, which ends exactly at the right edge
			// of the grey inner fill.
			int w = ((int)o) * m_rProgress.Width / 10 - 3;

            using (Graphics g = CreateGraphics()) {
                g.FillRectangle( new SolidBrush(Color.Green)
                               , m_rProgress.X + 2
                               , m_rProgress.Y + 2
                               , w
                               , m_rProgress.Height - 3);
            }
		}
		#endregion Override Event

		#region Private Methods
		private void Draw()
		{
            string version = VelsanixUtil.GetResString("General_sVersion", VelsanixUtil.CurrentCulture);
            
            m_bmpDraw = new Bitmap(Width, Height);

            //Progress
            m_rProgress = new Rectangle(Width / 5, Height / 2,
                                        3 * Width / 5, VelsanixUtil.GetScaledDistance(14, true));

			//Logo
			m_bmpLogo = Resources.logo;
			
			//Copyright
			SizeF size;
            using (Graphics g = Graphics.FromImage(m_bmpDraw)) {
    			size = g.MeasureString(version, Font);

    			//Fill background
    			g.Clear(Color.White);
    			
    			// Draw icon
    			g.DrawImage(Resources.bg, Width - VelsanixUtil.GetScaledDistance(Resources.bg.Width, false),
    									  Height - VelsanixUtil.GetScaledDistance(Resources.bg.Height, true));
    			
    			//Draw progress
    			g.DrawRectangle(new Pen(Color.Black), m_rProgress);
    			// The grey fill is inset by one pixel so the black outline stays visible, and
    			// SetProgress insets its green fill by one more.
    			g.FillRectangle(new SolidBrush(Color.LightGray), m_rProgress.X + 1, m_rProgress.Y + 1,
    								 m_rProgress.Width - 2, m_rProgress.Height - 2);

    			//Draw copyright
    			g.DrawString("Copyright (c) Fenrozo, 2008.", new Font(Font.Name, 7.5f, FontStyle.Regular),
    				m_brText, 8, Height - (int)size.Height - 5);
    				
    			// Draw version
    			g.DrawString(version, Font, m_brText,
    				Width / 2 - size.Width / 2,
    				m_rProgress.Y - size.Height - 8);
    				
    			//Draw logo
    			m_rLogo = new Rectangle(Width / 2 - m_bmpLogo.Width / 2,
    									Height / 2 - (int)size.Height - m_bmpLogo.Height - VelsanixUtil.GetScaledDistance(10, true),
    									m_bmpLogo.Width, m_bmpLogo.Height);
    			// The logo sits above the version text. Its bottom edge is the vertical centre
    			// minus the text height minus a scaled 10-pixel gap.
    			g.DrawImage(m_bmpLogo, m_rLogo, new Rectangle(0, 0, m_rLogo.Width, m_rLogo.Height), GraphicsUnit.Pixel);
    			
            }
		}
		#endregion Private Methods

        protected override void Dispose(bool disposing)
        {
            m_bmpDraw.Dispose();
            m_brText.Dispose();
            
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// frmSplash
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "frmSplash";
			this.Text = "frmSplash";
			this.WindowState = FormWindowState.Maximized;
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
