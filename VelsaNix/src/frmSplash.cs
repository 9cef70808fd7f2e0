/*
 * Splash screen that shows a prebuilt picture with the logo, version text and an empty progress
 * bar, then fills the bar as progress is reported. Draw renders everything into m_bmpDraw. OnPaint
 * copies that bitmap to the screen, and OnResize rebuilds it when the width changes. OnLoad
 * signals m_SplashEvent once the form is shown, so a waiting thread can continue; SetProgress and
 * KillMe match the EventHandler signature.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelsaNix;
using System.Threading;
using VelsaNix.Utilities;
using VelsaNix.Properties;

namespace VelsaNix
{
  public class frmSplash : System.Windows.Forms.Form
  {

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Starts unsignalled; OnLoad sets it after the form is shown and its pending messages are
    /// handled.
    /// </summary>
    public AutoResetEvent m_SplashEvent = new AutoResetEvent(false);
    private Bitmap m_bmpDraw;
    private Bitmap m_bmpLogo;
    private Rectangle m_rProgress;
    private Rectangle m_rLogo;
    private readonly Brush m_brText = new SolidBrush(Color.Blue);

    protected override void Dispose(bool disposing)
    {
      m_bmpDraw.Dispose();
      m_brText.Dispose();

      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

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
      WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.ResumeLayout(false);
    }


    public frmSplash()
    {

      InitializeComponent();
      Draw();

    }

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.DrawImage(m_bmpDraw, 0, 0);
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      if (m_bmpDraw == null || (m_bmpDraw.Width != Width))
      {
        Draw();
      }
    }

    /// <summary>
    /// Background erasing is skipped because OnPaint draws the full-size bitmap over the form.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      Show();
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
      // o is a boxed int step on a scale of 10: with a 144-pixel bar (3/5 of 240), step 5 gives
      // 5*144/10-3 = 69 pixels of green.
      int nProgressWidth = ((int)o * m_rProgress.Width / 10) - 3;
      // The fill is drawn straight onto the screen, not into m_bmpDraw.
      using (System.Drawing.Graphics g = CreateGraphics())
      {
        g.FillRectangle(new SolidBrush(Color.Green), m_rProgress.X + 2, m_rProgress.Y + 2, nProgressWidth, m_rProgress.Height - 3);
      }
    }

    private void Draw()
    {
      string version = VelsanixUtil.GetResString("General_sVersion", VelsanixUtil.CurrentCulture);
      m_bmpDraw = new Bitmap(Width, Height);
      m_bmpLogo = Resources.logo;
      // The bar spans the middle three fifths horizontally and starts at half height; on a 240x320
      // form that is x 48, y 160, width 144.
      m_rProgress = new Rectangle(Width / 5, Height / 2, 3 * Width / 5, VelsanixUtil.GetScaledDistance(14, true));
      using (Graphics g = Graphics.FromImage(m_bmpDraw))
      {
        SizeF size = g.MeasureString(version, this.Font);
        g.Clear(Color.White);
        // The background image is anchored to the bottom-right corner using its scaled size.
        g.DrawImage(Resources.bg, Width - VelsanixUtil.GetScaledDistance(Resources.bg.Width, false), Height - VelsanixUtil.GetScaledDistance(Resources.bg.Height, true));
        g.DrawRectangle(new Pen(Color.Black), m_rProgress);
        g.FillRectangle(new SolidBrush(Color.LightGray), m_rProgress.X + 1, m_rProgress.Y + 1, m_rProgress.Width - 2, m_rProgress.Height - 2);
        g.DrawString("Copyright (c) Fenrozo, 2008.", new Font(Font.Name, 7.5f, FontStyle.Regular), m_brText, 8, Height - (int)size.Height - 5);
        g.DrawString(version, Font, m_brText, Width / 2 - size.Width / 2, m_rProgress.Y - size.Height - 8);
        // The logo is centred horizontally and sits above the vertical midpoint by the text
        // height, its own height and a scaled 10-pixel gap.
        m_rLogo = new Rectangle((Width / 2) - (m_bmpLogo.Width / 2), (Height / 2) - (int)size.Height - m_bmpLogo.Height - VelsanixUtil.GetScaledDistance(10, true), m_bmpLogo.Width, m_bmpLogo.Height);
        g.DrawImage(m_bmpLogo, m_rLogo, new Rectangle(0, 0, m_rLogo.Width, m_rLogo.Height), GraphicsUnit.Pixel);
      }
    }
  }
}
