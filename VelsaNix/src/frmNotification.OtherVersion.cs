/*
 * Shows a small borderless, topmost popup for a buddy message, a buddy going online or offline, or
 * an advertisement. Each constructor measures its text once to set the popup size, capped at a
 * scaled 200, and makes the icon box a square that fits the height. Painting goes through an
 * off-screen bitmap, using PaintAds for advertisements and PaintBuddies for the other types. Show
 * places the popup at the bottom right and closes it when a timer fires, while ShowAds slides it
 * across the top from the left and closes it once it is off screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using VelsaNix.Utilities;
using VelsaNix.Properties;
using GDIPlusLib.ControlPlus;

namespace VelsaNix
{
    public class frmNotification : Form
    {
        private Timer timer;
        private bool m_bVibrate;
        public enum NotificationType
        {
            BuddyMessage,
            OnlineBuddy,
            OfflineBuddy,
            Advertisement
        }
        /// <summary>
        /// The icon box of this notice, set by its constructor from its height.
        /// </summary>
        private Rectangle rectStatus = new Rectangle(2, 2, 16, 16);
        /// <summary>
        /// Static and shared by every popup, so no single instance disposes it.
        /// </summary>
        static readonly Brush m_brText = new SolidBrush(Color.Black);
        readonly Bitmap m_imgAds;
        NotificationType m_iType;
        readonly string m_sUpperMess;
        readonly string m_sLowerMess;

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (components != null) 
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
            this.SuspendLayout();
        	// 
            // frmNotification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(135, 36);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmNotification";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    
        public NotificationType Type
        {
            get
            {
                return m_iType;
            }
            set
            {
                m_iType = value;
                // Repaints so the icon and layout match the new type, but the size stays as the
                // constructor measured it.
                Invalidate();
            }
        }

        /// <summary>
        /// Read only by Show(int, int), which vibrates before the popup appears.
        /// </summary>
        public bool Vibrate
        {
            get
            {
                return m_bVibrate;
            }
            set
            {
                this.m_bVibrate = value;
            }
        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        private int topEdge, leftEdge;

        /// <summary>
        /// Same as the full constructor with vibration turned off.
        /// </summary>
        public frmNotification(string text, NotificationType type, string upperMess, string lowerMess)
            : this(text, false, type, upperMess, lowerMess)
        {
        }

        public frmNotification(string text, bool vibrate, NotificationType type, string upperMess, string lowerMess)
        {
            InitializeComponent();
            Text = text;
            this.m_bVibrate = vibrate;
            this.m_iType = type;
            m_sUpperMess = upperMess;
            m_sLowerMess = lowerMess;
            int iMaxWidth = VelsanixUtil.GetScaledDistance(200, false);
            using (Graphics g = CreateGraphics())
            {
                SizeF sizeUpper = g.MeasureString(upperMess, Font);
                // Single-line types get the text height plus 4 and the text width plus 30 for the
                // icon, capped by iMaxWidth.
                if (m_iType != NotificationType.BuddyMessage)
                {
                    Height = (int)sizeUpper.Height + 4;
                    Width = Math.Min((int)sizeUpper.Width + 30, iMaxWidth);
                }
                else
                {
                    // Two lines: a bold nick above and the message below. The lower width adds the
                    // square icon box (Height) plus 5, the upper width adds 32, and the wider of
                    // the two wins before the cap. With a text height of 13 the popup is 34 high.
                    Height = (int)sizeUpper.Height * 2 + 8;
                    int iWidthLower = (int)g.MeasureString(lowerMess, Font).Width + Height + 5;
                    int iWidthUpper = (int)g.MeasureString(upperMess, new Font(this.Font.Name, this.Font.Size, FontStyle.Bold)).Width + 32;
                    int iWidth = Math.Max(iWidthLower, iWidthUpper);
                    Width = Math.Min(iWidth, iMaxWidth);
                }
            }
            // The icon box is a square inset 2 pixels on each side, for example 30 by 30 for a
            // height of 34.
            rectStatus = new Rectangle(2, 2, this.Height - 4, this.Height - 4);
        }

        /// <summary>
        /// Advertisement constructor.
        /// </summary>
        public frmNotification(string text, string sContent, Bitmap image)
        {
            InitializeComponent();
            Text = text;
            m_bVibrate = false;
            m_iType = NotificationType.Advertisement;
            m_sUpperMess = sContent;
            m_imgAds = image;
            int iMaxWidth = VelsanixUtil.GetScaledDistance(200, false);
            using (Graphics g = CreateGraphics())
            {
                SizeF size = g.MeasureString(sContent, Font);
                // Advertisements use a single line and add 20 to the width instead of 30.
                Height = (int)size.Height + 4;
                Width = Math.Min((int)size.Width + 20, iMaxWidth);
            }
            rectStatus = new Rectangle(2, 2, this.Height - 4, this.Height - 4);
        }

        private static ImageAttributes GetImgAttrib(Bitmap bmp)
        {
            ImageAttributes imgAttrib = new ImageAttributes();
            // The colour of the bottom-left pixel becomes transparent when the image is drawn, so
            // that pixel must hold the image's background colour.
            Color color = bmp.GetPixel(0, bmp.Height - 1);
            imgAttrib.SetColorKey(color, color);
            return imgAttrib;
        }

        private static Brush GetLightBrush(Color c)
        {
            // Moves each channel halfway to white, so (0, 0, 255) becomes (128, 128, 255).
            return (new SolidBrush(Color.FromArgb(c.R / 2 + 128, c.G / 2 + 128, c.B / 2 + 128)));
        }

        private void PaintAds(Image bmpOff)
        {
            using (Graphics g = Graphics.FromImage(bmpOff))
            {
                g.Clear(ControlPlusData.HighlightColor);
                // Lightens the upper half over the highlight background before the goldenrod frame
                // is drawn.
                g.FillRectangle(GetLightBrush(ControlPlusData.HighlightColor), 0, 0, Width, Height / 2);
                g.DrawRectangle(new Pen(Color.Goldenrod), 0, 0, Width - 1, Height - 1);
                // Only a square of Height/2 pixels from the image's top-left corner is scaled into
                // the icon box; with no image, only the text is drawn.
                if (m_imgAds != null)
                    g.DrawImage(m_imgAds, rectStatus, 0, 0, Height / 2, Height / 2, GraphicsUnit.Pixel, GetImgAttrib(m_imgAds));
                g.DrawString(m_sUpperMess, Font, m_brText, 25, 2);
            }
        }

        private void PaintBuddies(Image bmpOff)
        {
            using (Graphics g = Graphics.FromImage(bmpOff))
            {
                g.Clear(ControlPlusData.HighlightColor);
                g.FillRectangle(GetLightBrush(ControlPlusData.HighlightColor), 0, 0, Width, Height / 2);
                g.DrawRectangle(new Pen(Color.Goldenrod), 0, 0, Width - 1, Height - 1);
                Bitmap bitmap;
                // Offline buddies get the offline icon; every other type, messages included, gets
                // the normal user icon.
                if (m_iType == NotificationType.OfflineBuddy)
                    bitmap = Resources.off_user16;
                else
                    bitmap = Resources.user16;
                g.DrawImage(bitmap, rectStatus, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, GetImgAttrib(bitmap));
                if (m_iType != NotificationType.BuddyMessage)
                    g.DrawString(m_sUpperMess, Font, m_brText, 25, 2);
                else
                {
                    g.DrawString(m_sUpperMess, new Font(Font.Name, Font.Size, FontStyle.Bold), m_brText, 25, 2);
                    // The lower line starts 2 pixels right of the icon box.
                    g.DrawString(m_sLowerMess, Font, m_brText, rectStatus.Right + 2, Height / 2 + 2);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Everything is drawn into a bitmap that is copied to the screen once, and the bitmap
            // is rebuilt and disposed on every paint.
            Bitmap bmp = new Bitmap(Width, Height);
            if (m_iType == NotificationType.Advertisement)
                PaintAds(bmp);
            else
                PaintBuddies(bmp);
            e.Graphics.DrawImage(bmp, 0, 0);
            bmp.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing, prevent background from flicking
        }

        public void Show(int iVisibleTime)
        {
            this.Show(0, iVisibleTime);
        }

        public void Show(int iHeight, int iVisibleTime)
        {
            // The vibration happens before the popup appears.
            if (m_bVibrate) VelsanixUtil.Vibrate(500);
            leftEdge = Screen.PrimaryScreen.WorkingArea.Width - Width - 10;
            // The right edge sits 10 pixels in from the working area and the bottom edge iHeight
            // above its bottom. With a 240 by 294 area, a 135 by 34 popup and iHeight 40, the
            // popup goes to (95, 220). Show(int) passes 0, so the popup sits on the bottom edge.
            topEdge = Screen.PrimaryScreen.WorkingArea.Height - iHeight - Height;
            this.Location = new Point(leftEdge, topEdge);
            base.Show();
            // DoEvents lets the popup paint before the timer starts.
            Application.DoEvents();
            this.timer = new Timer();
            // Windows Forms Timer intervals are in milliseconds, so iVisibleTime is how long the
            // popup stays on screen.
            this.timer.Interval = iVisibleTime;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Enabled = true;
        }

        public void ShowAds()
        {
            // Starts just off the left edge, 2 pixels from the top.
            leftEdge = -Width;
            topEdge = 2;
            this.Location = new Point(leftEdge, topEdge);
            base.Show();
            Application.DoEvents();
            this.timer = new Timer();
            this.timer.Interval = 500;
            this.timer.Tick += new EventHandler(this.timerAds_Tick);
            this.timer.Enabled = true;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so that no further tick can close a form that is already disposed.
            timer.Enabled = false;
            Close();
            Dispose();
        }

        private void timerAds_Tick(object sender, EventArgs e)
        {
            // Each tick moves the popup 20 pixels right until Left reaches the working width. A
            // 120-wide popup on a 240-wide area makes 18 moves and closes on the next tick, about
            // 9.5 seconds at 500 ms per tick.
            if (Left < Screen.PrimaryScreen.WorkingArea.Width)
                Left += 20;
            else
            {
                timer.Enabled = false;
                Close();
                Dispose();
            }
        }
    }
}
