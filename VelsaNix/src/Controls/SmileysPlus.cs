/*
 * Shows a hidden-by-default picker that lays out smiley codes as a grid of 22-pixel cells and
 * turns a mouse-up into one event. CellBounds places each code from its index using a column count
 * derived from the width, and both painting and hit testing go through it, so the drawn cells and
 * the clickable cells always match. The codes are read lazily from TreeDict. Each image comes from
 * ChatBoxPlus.GetSmileyImage, so the picker and the chat transcript share the same cached images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VelsaNix.Controls
{
    /// <summary>
    /// Smiley picker: a grid of the smileys of TreeDict with a close box at the top right. A tap on
    /// a smiley raises SmileyChoosen with its code; a tap on the close box raises
    /// CloseButtonClicked. It starts hidden, like the unchecked Emoticons menu that shows it.
    /// </summary>
    public class SmileysPlus : Control
    {
        #region Fields
        private const int CELL = 22;
        private const int CLOSE = 16;

        private List<string> m_lsCodes = null;

        public event SmileyChoosenEventHandler SmileyChoosen;
        public event EventHandler CloseButtonClicked;
        #endregion

        #region Constructor
        public SmileysPlus()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.BackColor = Color.White;
            this.Visible = false;
        }

        protected override Size DefaultSize
        {
            // The default height fits two rows of cells plus a 2-pixel margin above and below: 2 *
            // 22 + 4 = 48.
            get { return new Size(240, 2 * CELL + 4); }
        }
        #endregion

        #region Grid
        /// <summary>
        /// The codes are read from TreeDict when the grid is first needed.
        /// </summary>
        private List<string> Codes
        {
            get
            {
                // The codes are copied on first use and kept from then on, so painting and clicks
                // see the same list and the same order.
                if (this.m_lsCodes == null)
                    this.m_lsCodes = new List<string>(TreeDict.Instance.Codes);
                return this.m_lsCodes;
            }
        }

        private int Columns
        {
            // Room for the close box and the margins is taken off before dividing; a width of 240
            // gives (240 - 16 - 4) / 22 = 10 columns. The minimum of 1 keeps the division in
            // CellBounds away from zero on a very narrow control.
            get { return Math.Max(1, (this.Width - CLOSE - 4) / CELL); }
        }

        private Rectangle CloseBox
        {
            get { return new Rectangle(this.Width - CLOSE - 2, 2, CLOSE, CLOSE); }
        }

        private Rectangle CellBounds(int i)
        {
            // With 10 columns, index 13 lands in column 3 of row 1, so its cell starts at (2 + 66,
            // 2 + 22) = (68, 24).
            return new Rectangle(2 + (i % this.Columns) * CELL, 2 + (i / this.Columns) * CELL, CELL, CELL);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The close box is tested first, and a click inside it returns without raising
            // SmileyChoosen.
            if (this.CloseBox.Contains(e.Location))
            {
                if (this.CloseButtonClicked != null)
                    this.CloseButtonClicked(this, EventArgs.Empty);
                return;
            }
            for (int i = 0; i < this.Codes.Count; i++)
            {
                if (this.CellBounds(i).Contains(e.Location))
                {
                    if (this.SmileyChoosen != null)
                        this.SmileyChoosen(this.Codes[i]);
                    return;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(this.BackColor);
            for (int i = 0; i < this.Codes.Count; i++)
            {
                Rectangle rc = this.CellBounds(i);
                Image img = ChatBoxPlus.GetSmileyImage(this.Codes[i]);
                // When a code has no image, its text is centred in the cell instead.
                if (img != null)
                    g.DrawImage(img, rc.X + (CELL - img.Width) / 2, rc.Y + (CELL - img.Height) / 2, img.Width, img.Height);
                else
                    TextRenderer.DrawText(g, this.Codes[i], this.Font, rc, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }
            Rectangle rcClose = this.CloseBox;
            g.DrawRectangle(Pens.Gray, rcClose.X, rcClose.Y, rcClose.Width - 1, rcClose.Height - 1);
            // The cross is inset 4 pixels on each side; Right and Bottom lie one pixel past the
            // box, so 5 is taken off them.
            g.DrawLine(Pens.Black, rcClose.X + 4, rcClose.Y + 4, rcClose.Right - 5, rcClose.Bottom - 5);
            g.DrawLine(Pens.Black, rcClose.Right - 5, rcClose.Y + 4, rcClose.X + 4, rcClose.Bottom - 5);
            // The outer frame is drawn last so that it stays on top of the cells.
            g.DrawRectangle(Pens.Gray, 0, 0, this.Width - 1, this.Height - 1);
        }
        #endregion
    }
}
