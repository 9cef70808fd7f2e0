/*
 * Shows a small borderless, topmost popup for a buddy message, a buddy going online or offline, or
 * an advertisement. The constructors size the form from measured text, capped by
 * VelsanixUtil.GetScaledDistance(200, false), and size the icon square from the resulting height.
 * OnPaint draws off-screen and picks the advertisement or buddy layout by type. Show places the
 * form at the bottom right of the primary working area, can vibrate, and closes after a set
 * interval. ShowAds slides the form in from the left, 20 px per 500 ms, until it passes the right
 * edge.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

using VelsaNix.Properties;
using VelsaNix.Utilities;

namespace VelsaNix
{
    /// <summary>
    /// A notification form which is in charge of hosting the message/balloon
    /// and launches vibration if required.
    /// </summary>
    public class frmNotification : Form
    {
        #region Enumerations

        /// <summary>
        /// OfflineBuddy selects the offline user icon, BuddyMessage the two-line layout and
        /// Advertisement the image layout of PaintAds; OnlineBuddy uses the plain one-line buddy
        /// layout.
        /// </summary>
        public enum NotificationType
        {
            BuddyMessage,
            OnlineBuddy,
            OfflineBuddy,
            Advertisement
        }

        #endregion        

        #region Fields
        /// <summary>
        /// Created anew by each call to Show or ShowAds; its tick handler closes and disposes the
        /// form.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Screen position computed by Show or ShowAds just before the form is shown.
        /// </summary>
        private int topEdge;
        private int leftEdge;
        #endregion    

        #region Constructors
        /// <summary>
        /// Helper constructor that creates a notification which does not vibrate.
        /// </summary>
        /// <param name="text">Text of the notification form (in the form's title bar)</param>
        /// <param name="type"><see cref="Type"/></param>
        public frmNotification(string text, NotificationType type, string upperMess, string lowerMess)
            : this(text, false, type, upperMess, lowerMess)
        {
        }
        
        /// <summary>
        /// Creates a new notification form.        
        /// </summary>
        /// <param name="text">Text of the notification form (in the form's title bar)</param>
        /// <param name="vibrate"><see cref="Vibrate"/></param>
        /// <param name="type"><see cref="Type"/></param>
        public frmNotification(string text, bool vibrate, NotificationType type, string upperMess, string lowerMess)
        {
            InitializeComponent();

            this.Text = text;
            this.m_bVibrate = vibrate;
            this.m_iType = type;
            this.m_sUpperMess = upperMess;
            this.m_sLowerMess = lowerMess;

            // Width cap shared by both layouts.
            int max = VelsanixUtil.GetScaledDistance(200, false);
            using (Graphics g = this.CreateGraphics())
            {
                // Measured once with the regular font; its height sets the line height for both
                // layouts.
                SizeF size = g.MeasureString(upperMess, this.Font);

                if (this.m_iType != NotificationType.BuddyMessage)
                {
                    // One-line layout, 4 px taller and 30 px wider than the text: text measuring
                    // 100×13 gives a 130×17 form when 130 is below the cap.
                    this.Height = (int)size.Height + 4;
                    this.Width = Math.Min((int)size.Width + 30, max);
                }
                else
                {
                    // Two-line layout: height is two text lines plus 8 px. Width fits the wider of
                    // the bold upper line (+32) and the plain lower line, which starts right of the
                    // icon square (+Height +5), with the same cap.
                    this.Height = ((int)size.Height) * 2 + 8;
                    SizeF boldSize = g.MeasureString(upperMess, 
                        new Font(this.Font.Name, this.Font.Size, FontStyle.Bold));
                    SizeF lowerSize = g.MeasureString(lowerMess, this.Font);
                    
                    // Example: a line height of 13 gives Height 34. Lower text 80 wide then needs
                    // 80+34+5 = 119 and bold text 90 wide needs 122, so the width is 122 unless
                    // the cap is smaller.
                    int iMax = Math.Max((int)lowerSize.Width + this.Height + 5, (int)boldSize.Width + 32);
                    this.Width = Math.Min(iMax, max);
                }
            }
            // The icon square fills the height minus a 2 px margin on each side, so it must come
            // after Height is set; it replaces the 16×16 default on the field.
            rectStatus = new Rectangle(2, 2, this.Height - 4, this.Height - 4);
        }
        /// <summary>
        /// Advertisement Constructor
        /// </summary>
        /// <param name="text"></param>
        /// <param name="sContent"></param>
        /// <param name="image"></param>
        public frmNotification(string text, string sContent, Bitmap image)
        {
            InitializeComponent();

            this.Text = text;
            this.m_bVibrate = false;
            this.m_iType = NotificationType.Advertisement;
            this.m_sUpperMess = sContent;
            this.m_imgAds = image;

            int max = VelsanixUtil.GetScaledDistance(200, false);
            using (Graphics g = this.CreateGraphics())
            {
                SizeF size = g.MeasureString(sContent, this.Font);
                this.Height = (int)size.Height + 4;
                // One line of text with 20 px of extra width, against 30 in the buddy one-line
                // layout; no lower line is stored for advertisements.
                this.Width = Math.Min((int)size.Width + 20, max);
            }
            rectStatus = new Rectangle(2, 2, this.Height - 4, this.Height - 4);
        }

        /// <summary>
        /// Uses the bottom-left pixel as the transparent colour key, so that exact colour is left
        /// out wherever it appears in the image.
        /// </summary>
        private static ImageAttributes GetImgAttrib(Bitmap bmp)
        {
            ImageAttributes attr = new ImageAttributes();
            
            Color colorKey = bmp.GetPixel(0, bmp.Height - 1);
            attr.SetColorKey(colorKey, colorKey);

            return attr;
        }
        /// <summary>
        /// Halves each channel and adds 128, moving the colour halfway to white; for example, (0,
        /// 100, 255) becomes (128, 178, 255).
        /// </summary>
        private static Brush GetLightBrush(Color c)
        {
            int R = c.R / 2 + 128;
            int G = c.G / 2 + 128;
            int B = c.B / 2 + 128;
            return new SolidBrush(Color.FromArgb(R, G, B));
        }

        /// <summary>
        /// One black brush shared by all notifications for drawing text.
        /// </summary>
        private static readonly Brush m_brText = new SolidBrush(Color.Black);
        /// <summary>
        /// The icon area of this notification, set by its constructor from its height.
        /// </summary>
        private Rectangle rectStatus = new Rectangle(2, 2, 16, 16);

        /// <summary>
        /// Paints the HighlightColor background with a lighter top half and a goldenrod border. It
        /// scales the advertisement image's top-left Height/2 square into the icon area and draws
        /// the text at x=25.
        /// </summary>
        private void PaintAds(Image bmpOff)
        {
            using (Graphics g = Graphics.FromImage(bmpOff))
            {
                g.Clear(GDIPlusLib.ControlPlus.ControlPlusData.HighlightColor);
                g.FillRectangle(GetLightBrush(GDIPlusLib.ControlPlus.ControlPlusData.HighlightColor),
                    0, 0, this.Width, this.Height / 2);
                g.DrawRectangle(new Pen(Color.Goldenrod), 0, 0, this.Width - 1, this.Height - 1);

                if (m_imgAds != null)
                {
                    g.DrawImage(m_imgAds, rectStatus, 0, 0, this.Height / 2, this.Height / 2,
                    GraphicsUnit.Pixel, GetImgAttrib(m_imgAds));                    
                }

                g.DrawString(this.m_sUpperMess, this.Font, frmNotification.m_brText, 25, 2);
            }

        }
        /// <summary>
        /// Uses the same background and border as PaintAds; the icon is the offline user image for
        /// OfflineBuddy and the regular user image for every other type.
        /// </summary>
        private void PaintBuddies(Image bmpOff)
        {
            using (Graphics g = Graphics.FromImage(bmpOff))
            {
                g.Clear(GDIPlusLib.ControlPlus.ControlPlusData.HighlightColor);
                g.FillRectangle(GetLightBrush(GDIPlusLib.ControlPlus.ControlPlusData.HighlightColor),
                    0, 0, this.Width, this.Height / 2);
                g.DrawRectangle(new Pen(Color.Goldenrod), 0, 0, this.Width - 1, this.Height - 1);

                Bitmap buddyImg;
                if (m_iType == NotificationType.OfflineBuddy)
                {
                    buddyImg = Resources.off_user16;
                }
                else
                {
                    buddyImg = Resources.user16;
                }

                g.DrawImage(buddyImg, rectStatus, 0, 0,
                    buddyImg.Width, buddyImg.Height, 
                    GraphicsUnit.Pixel, GetImgAttrib(buddyImg));

                // Text starts at x=25 whatever the icon size, so wider icons from taller forms can
                // run under the text.
                if (m_iType != NotificationType.BuddyMessage)
                {
                    g.DrawString(this.m_sUpperMess, this.Font, frmNotification.m_brText, 25, 2);
                }
                else
                {
                    g.DrawString(this.m_sUpperMess, new Font(this.Font.Name, this.Font.Size,
                        FontStyle.Bold), frmNotification.m_brText, 25, 2);
                    // The lower line starts 2 px right of the icon square and at Height/2, below
                    // the bold first line.
                    g.DrawString(this.m_sLowerMess, this.Font, frmNotification.m_brText,
                        rectStatus.Right + 2, this.Height / 2 + 2);
                }
            }
        }

        /// <summary>
        /// A new form-sized bitmap is built on every paint and disposed after it is copied to the
        /// screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Double-buffering to stop flickering            
            Bitmap bmpOff = new Bitmap(this.Width, this.Height);            
            if (m_iType == NotificationType.Advertisement)
            {
                PaintAds(bmpOff);
            }
            else
            {
                PaintBuddies(bmpOff);
            }
            e.Graphics.DrawImage(bmpOff, 0, 0);
            bmpOff.Dispose();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Background is not painted to avoid flickering
        }
        #endregion
        

        /// <summary>
        /// Shows the form flush with the bottom of the working area.
        /// </summary>
        public void Show(int iVisibleTime)
        {
            this.Show(0, iVisibleTime);
        }

        /// <summary>
        /// Show the form at the bottom right of the screen for the given time.
        /// </summary>
        public void Show(int iHeight, int iVisibleTime)
        {
            if (this.m_bVibrate)
            {
                VelsanixUtil.Vibrate(500);
            }

            // The form sits 10 px from the right edge and iHeight above the bottom. For example, a
            // 240×320 working area, a 130×17 form and an iHeight of 20 give left 100 and top 283.
            this.leftEdge = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width - 10;
            this.topEdge = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - iHeight - this.Height;

            this.Location = new System.Drawing.Point(leftEdge, topEdge);

            base.Show();
            // DoEvents processes pending window messages, so the form is drawn right away instead
            // of after the caller returns.
            System.Windows.Forms.Application.DoEvents();

            // The timer starts only after the form is shown, and its first tick closes and
            // disposes it, so iVisibleTime is how long in milliseconds the popup stays up.
            this.timer = new Timer();
            this.timer.Interval = iVisibleTime;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            this.timer.Enabled = true;
        }

        public void ShowAds()
        {
            // Starts fully off-screen to the left, 2 px from the top; ShowAds never vibrates.
            this.leftEdge = -this.Width;
            this.topEdge = 2;
            this.Location = new System.Drawing.Point(leftEdge, topEdge);

            base.Show();
            System.Windows.Forms.Application.DoEvents();

            this.timer = new Timer();
            this.timer.Interval = 500;
            this.timer.Tick += new EventHandler(this.timerAds_Tick);
            this.timer.Enabled = true;
        }
                

        #region Events handler        

        private void timer_Tick(object sender, EventArgs e)
        {
            this.timer.Enabled = false;
            this.Close();
            base.Dispose();
        }

        private void timerAds_Tick(object sender, EventArgs e)
        {
            // Moves 20 px per tick until Left reaches the working-area width. A 130-wide form on a
            // 240-wide area starts at -130, makes 19 moves and closes on the 20th tick.
            if (this.Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
            {
                this.Left += 20;
            }
            else
            {
                this.timer.Enabled = false;
                this.Close();
                base.Dispose();
            }
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method.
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmNotification";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion

        #region Properties        
        /// <summary>
        /// Read only by Show; ShowAds ignores it.
        /// </summary>
        private bool m_bVibrate;
        /// <summary>
        /// Indicates that the system should vibrate (if it can of course!)
        /// </summary>
        public bool Vibrate
        {
            get
            {
                return this.m_bVibrate;
            }
            set
            {
                this.m_bVibrate = value;
            }
        }

        /// <summary>
        /// Set only by the advertisement constructor, and null for buddy notifications.
        /// </summary>
        private readonly Bitmap m_imgAds;
        private NotificationType m_iType;
        /// <summary>
        /// Type of the Notification used by forms.
        /// </summary>
        public NotificationType Type
        {
            get
            {
                return this.m_iType;
            }
            set
            {
                this.m_iType = value;
                // Invalidate repaints with the layout for the new type, but the size set by the
                // constructor is not recalculated.
                this.Invalidate();
            }
        }

        private readonly string m_sUpperMess;
        /// <summary>
        /// Set only by the buddy constructor and drawn only for BuddyMessage notifications.
        /// </summary>
        private readonly string m_sLowerMess;
        #endregion
    }
}
