using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VelsaNix.Utilities;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VelsaNix.Tests")]

namespace VelsaNix.Controls
{
    /// <summary>
    /// Read-only chat transcript. Each message is a list of runs (text in one style and colour, or
    /// a smiley image); the runs are word-wrapped to the width of the control, drawn row by row,
    /// and the view follows the last row whenever a message is added.
    /// </summary>
    public class ChatBoxPlus : Control
    {
        #region Run
        /// <summary>
        /// A piece of a row: text in one style, or a smiley when Image is set. X and Width are
        /// filled by the layout.
        /// </summary>
        internal class Run
        {
            public string Text;
            public Image Image;
            public FontStyle Style;
            public Color Color;
            public int X;
            public int Width;
        }
        #endregion

        #region Fields
        private const int PAD = 2;
        private const int SMILEY_SIZE = 16;
        private const TextFormatFlags FLAGS = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;

        /// <summary>
        /// TreeDict.Parse writes each smiley as an img tag holding the file URL of its image.
        /// </summary>
        private static readonly Regex m_rxImg = new Regex("<img src='file://(.*?)'></img>");
        private static readonly Dictionary<string, Image> m_dictImages = new Dictionary<string, Image>();

        private readonly List<List<Run>> m_lsMessages = new List<List<Run>>();
        private readonly List<List<Run>> m_lsRows = new List<List<Run>>();
        private readonly List<int> m_lsRowTops = new List<int>();
        private int m_iTotalHeight;
        private readonly VScrollBar m_vScroll;
        private BorderStyle m_BorderStyle = BorderStyle.None;
        private readonly Dictionary<FontStyle, Font> m_dictFonts = new Dictionary<FontStyle, Font>();
        #endregion

        #region Constructor
        public ChatBoxPlus()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.BackColor = Color.White;
            this.m_vScroll = new VScrollBar();
            this.m_vScroll.ValueChanged += new EventHandler(this.vScroll_ValueChanged);
            this.Controls.Add(this.m_vScroll);
        }
        #endregion

        #region Properties
        /// <summary>
        /// None or a sunken (Fixed3D) / single line frame drawn around the transcript.
        /// </summary>
        public BorderStyle BorderStyle
        {
            get { return this.m_BorderStyle; }
            set
            {
                this.m_BorderStyle = value;
                this.Relayout();
            }
        }

        private int BorderWidth
        {
            get { return (this.m_BorderStyle == BorderStyle.Fixed3D) ? 2 : (this.m_BorderStyle == BorderStyle.FixedSingle) ? 1 : 0; }
        }

        /// <summary>
        /// The wrapped rows, top to bottom.
        /// </summary>
        internal List<List<Run>> Rows
        {
            get { return this.m_lsRows; }
        }

        internal VScrollBar ScrollBar
        {
            get { return this.m_vScroll; }
        }
        #endregion

        #region Adding content
        public void ClearContent()
        {
            this.m_lsMessages.Clear();
            this.LayoutAll();
        }

        /// <summary>
        /// A notice of the program (status changes, ads); an empty text adds nothing.
        /// </summary>
        public void AddSysMessage(string sMess)
        {
            if (String.IsNullOrEmpty(sMess))
                return;
            List<Run> msg = new List<Run>();
            this.AddText(msg, sMess, FontStyle.Italic, Color.Gray, false);
            this.AddMessage(msg);
        }

        public void AddBotWellComeMessage(string sMess)
        {
            List<Run> msg = new List<Run>();
            this.AddText(msg, sMess, FontStyle.Bold, Color.DarkGreen, true);
            this.AddMessage(msg);
        }

        public void AddBotMessages(List<string> lsMess)
        {
            foreach (string sMess in lsMess)
            {
                List<Run> msg = new List<Run>();
                this.AddText(msg, sMess, FontStyle.Regular, Color.DarkGreen, true);
                this.AddMessage(msg);
            }
        }

        /// <summary>
        /// One chat line: the nick, blue for the user's own lines (direction 1) and red for
        /// received ones (0), then the text with its smileys.
        /// </summary>
        public void AddChatContent(string sNick, string sMess, int iDirection)
        {
            List<Run> msg = new List<Run>();
            this.AddText(msg, sNick + ": ", FontStyle.Bold, (iDirection == 1) ? Color.Blue : Color.Red, false);
            this.AddText(msg, StringValidation.FilterBadWord(sMess), FontStyle.Regular, this.ForeColor, true);
            this.AddMessage(msg);
        }

        /// <summary>
        /// A message kept by the server while the user was away, shown with the time it was sent.
        /// </summary>
        public void AddOfflineMess(string sNick, string sTime, string sMess)
        {
            List<Run> msg = new List<Run>();
            this.AddText(msg, sNick + " (" + sTime + "): ", FontStyle.Bold, Color.DarkRed, false);
            this.AddText(msg, StringValidation.FilterBadWord(sMess), FontStyle.Regular, this.ForeColor, true);
            this.AddMessage(msg);
        }

        public void AddBUZZ()
        {
            List<Run> msg = new List<Run>();
            this.AddText(msg, "BUZZ!!!", FontStyle.Bold, Color.Red, false);
            this.AddMessage(msg);
        }

        /// <summary>
        /// Appends text runs; with bSmileys the smiley codes become image runs.
        /// </summary>
        private void AddText(List<Run> msg, string sText, FontStyle style, Color color, bool bSmileys)
        {
            string[] parts = bSmileys ? m_rxImg.Split(TreeDict.Instance.Parse(sText)) : new string[] { sText };
            // Split keeps the captured paths at the odd places.
            for (int i = 0; i < parts.Length; i++)
            {
                Run run = new Run();
                run.Style = style;
                run.Color = color;
                if (i % 2 == 1)
                    run.Image = GetImage(parts[i].Replace("%20", " "));
                else if (parts[i].Length == 0)
                    continue;
                else
                    run.Text = parts[i];
                msg.Add(run);
            }
        }

        private void AddMessage(List<Run> msg)
        {
            this.m_lsMessages.Add(msg);
            this.LayoutMessage(msg);
            this.UpdateScroll(true);
        }

        /// <summary>
        /// The image of a smiley file, read once. The file is read through a stream so that under
        /// Mono a path with backslashes is mapped like every other file path of the program.
        /// A missing file gives null, drawn as an empty square.
        /// </summary>
        internal static Image GetImage(string sPath)
        {
            Image img;
            if (!m_dictImages.TryGetValue(sPath, out img))
            {
                img = File.Exists(sPath) ? Image.FromStream(new MemoryStream(File.ReadAllBytes(sPath))) : null;
                m_dictImages[sPath] = img;
            }
            return img;
        }

        /// <summary>
        /// The image TreeDict gives a smiley code, for the picker.
        /// </summary>
        internal static Image GetSmileyImage(string sCode)
        {
            Match m = m_rxImg.Match(TreeDict.Instance.Parse(sCode));
            return m.Success ? GetImage(m.Groups[1].Value.Replace("%20", " ")) : null;
        }
        #endregion

        #region Layout
        private int WrapWidth
        {
            get { return Math.Max(SMILEY_SIZE, this.Width - 2 * this.BorderWidth - this.m_vScroll.Width - 2 * PAD); }
        }

        private void LayoutAll()
        {
            this.m_lsRows.Clear();
            this.m_lsRowTops.Clear();
            this.m_iTotalHeight = 0;
            foreach (List<Run> msg in this.m_lsMessages)
                this.LayoutMessage(msg);
            this.UpdateScroll(false);
            this.Invalidate();
        }

        /// <summary>
        /// Places the runs of one message on new rows. Text breaks after a space; a word longer
        /// than the row is cut where the row ends. A line break in the text starts a new row.
        /// </summary>
        private void LayoutMessage(List<Run> msg)
        {
            int iWidth = this.WrapWidth;
            List<Run> row = this.NewRow();
            int x = 0;
            foreach (Run run in msg)
            {
                if (run.Image != null || run.Text == null)
                {
                    int w = (run.Image != null) ? run.Image.Width : SMILEY_SIZE;
                    if (x > 0 && x + w > iWidth)
                    {
                        row = this.NewRow();
                        x = 0;
                    }
                    row.Add(new Run { Image = run.Image, X = x, Width = w });
                    x += w;
                    continue;
                }
                Font font = this.GetFont(run.Style);
                foreach (Match m in Regex.Matches(run.Text.Replace("\r", ""), @"\n|[^\s\n]*[^\S\n]*"))
                {
                    string sWord = m.Value;
                    if (sWord == "\n")
                    {
                        row = this.NewRow();
                        x = 0;
                        continue;
                    }
                    while (sWord.Length > 0)
                    {
                        // Only the word itself must fit; its trailing spaces may pass the edge.
                        int n = sWord.TrimEnd().Length;
                        int w = this.MeasureWidth(sWord.Substring(0, n), font);
                        if (x > 0 && x + w > iWidth)
                        {
                            row = this.NewRow();
                            x = 0;
                        }
                        bool bWhole = x + w <= iWidth;
                        while (n > 1 && x + w > iWidth)
                        {
                            n--;
                            w = this.MeasureWidth(sWord.Substring(0, n), font);
                        }
                        string sPiece = sWord.Substring(0, bWhole ? sWord.Length : Math.Max(1, n));
                        w = this.MeasureWidth(sPiece, font);
                        row.Add(new Run { Text = sPiece, Style = run.Style, Color = run.Color, X = x, Width = w });
                        x += w;
                        sWord = sWord.Substring(sPiece.Length);
                    }
                }
            }
            this.CloseRows();
        }

        /// <summary>
        /// Width of a text piece; trailing spaces count as the width of a space each, as the
        /// measure of the text alone leaves them out.
        /// </summary>
        private int MeasureWidth(string sText, Font font)
        {
            string sTrim = sText.TrimEnd();
            int w = (sTrim.Length == 0) ? 0 : TextRenderer.MeasureText(sTrim, font, Size.Empty, FLAGS).Width;
            if (sTrim.Length < sText.Length)
                w += (sText.Length - sTrim.Length) * (TextRenderer.MeasureText("x x", font, Size.Empty, FLAGS).Width - TextRenderer.MeasureText("xx", font, Size.Empty, FLAGS).Width);
            return w;
        }

        private List<Run> NewRow()
        {
            List<Run> row = new List<Run>();
            this.m_lsRows.Add(row);
            return row;
        }

        /// <summary>
        /// Gives the rows added since the last call their tops, now that their heights are known.
        /// </summary>
        private void CloseRows()
        {
            for (int i = this.m_lsRowTops.Count; i < this.m_lsRows.Count; i++)
            {
                this.m_lsRowTops.Add(this.m_iTotalHeight);
                this.m_iTotalHeight += this.RowHeight(this.m_lsRows[i]);
            }
        }

        private int RowHeight(List<Run> row)
        {
            int h = this.Font.Height;
            foreach (Run run in row)
                h = Math.Max(h, (run.Text != null) ? this.GetFont(run.Style).Height : (run.Image != null) ? run.Image.Height : SMILEY_SIZE);
            return h;
        }

        private Font GetFont(FontStyle style)
        {
            Font font;
            if (!this.m_dictFonts.TryGetValue(style, out font))
            {
                font = new Font(this.Font, style);
                this.m_dictFonts[style] = font;
            }
            return font;
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// The scroll bar counts pixels; with bToEnd the view moves to the last row.
        /// </summary>
        private void UpdateScroll(bool bToEnd)
        {
            int iView = Math.Max(1, this.Height - 2 * this.BorderWidth);
            this.m_vScroll.Maximum = Math.Max(0, this.m_iTotalHeight - 1);
            this.m_vScroll.LargeChange = iView;
            this.m_vScroll.SmallChange = this.Font.Height;
            this.m_vScroll.Enabled = this.m_iTotalHeight > iView;
            int iLast = Math.Max(0, this.m_iTotalHeight - iView);
            this.m_vScroll.Value = bToEnd ? iLast : Math.Min(this.m_vScroll.Value, iLast);
            this.Invalidate();
        }

        private void ScrollBy(int iDelta)
        {
            int iLast = Math.Max(0, this.m_iTotalHeight - this.m_vScroll.LargeChange);
            this.m_vScroll.Value = Math.Max(0, Math.Min(iLast, this.m_vScroll.Value + iDelta));
        }

        private void vScroll_ValueChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || base.IsInputKey(keyData);
        }

        /// <summary>
        /// Up/Down move by a line, PageUp/PageDown by a screen, Home/End to the first/last row.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up: this.ScrollBy(-this.m_vScroll.SmallChange); break;
                case Keys.Down: this.ScrollBy(this.m_vScroll.SmallChange); break;
                case Keys.PageUp: this.ScrollBy(-this.m_vScroll.LargeChange); break;
                case Keys.PageDown: this.ScrollBy(this.m_vScroll.LargeChange); break;
                case Keys.Home: this.ScrollBy(-this.m_iTotalHeight); break;
                case Keys.End: this.ScrollBy(this.m_iTotalHeight); break;
                default: base.OnKeyDown(e); return;
            }
            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            this.ScrollBy(-e.Delta / 120 * 3 * this.m_vScroll.SmallChange);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.Focus();
            base.OnMouseDown(e);
        }
        #endregion

        #region Drawing
        /// <summary>
        /// The scroll bar sits inside the frame; the rows are laid out again for the new width and
        /// the view stays at the end if it was there.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.Relayout();
            base.OnResize(e);
        }

        private void Relayout()
        {
            int b = this.BorderWidth;
            this.m_vScroll.Bounds = new Rectangle(this.Width - b - this.m_vScroll.Width, b, this.m_vScroll.Width, Math.Max(0, this.Height - 2 * b));
            bool bAtEnd = this.m_vScroll.Value + this.m_vScroll.LargeChange >= this.m_iTotalHeight;
            this.LayoutAll();
            this.UpdateScroll(bAtEnd);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            foreach (Font font in this.m_dictFonts.Values)
                font.Dispose();
            this.m_dictFonts.Clear();
            this.LayoutAll();
            base.OnFontChanged(e);
        }

        /// <summary>
        /// Draws the rows that meet the visible part, each at its top less the scroll position.
        /// Text sits at the bottom of a row that is taller because of a smiley.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int b = this.BorderWidth;
            g.Clear(this.BackColor);
            g.SetClip(new Rectangle(b, b, Math.Max(0, this.Width - 2 * b - this.m_vScroll.Width), Math.Max(0, this.Height - 2 * b)));
            int iTop = this.m_vScroll.Value;
            for (int i = 0; i < this.m_lsRows.Count; i++)
            {
                int y = b + this.m_lsRowTops[i] - iTop;
                int h = this.RowHeight(this.m_lsRows[i]);
                if (y + h < 0 || y > this.Height)
                    continue;
                foreach (Run run in this.m_lsRows[i])
                {
                    int x = b + PAD + run.X;
                    if (run.Text != null)
                    {
                        Font font = this.GetFont(run.Style);
                        TextRenderer.DrawText(g, run.Text, font, new Point(x, y + h - font.Height), run.Color, FLAGS);
                    }
                    else if (run.Image != null)
                        g.DrawImage(run.Image, x, y + (h - run.Image.Height) / 2, run.Image.Width, run.Image.Height);
                    else
                        g.DrawRectangle(Pens.LightGray, x, y + (h - SMILEY_SIZE) / 2, SMILEY_SIZE - 1, SMILEY_SIZE - 1);
                }
            }
            g.ResetClip();
            if (this.m_BorderStyle == BorderStyle.Fixed3D)
                ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.Sunken);
            else if (this.m_BorderStyle == BorderStyle.FixedSingle)
                ControlPaint.DrawBorder(g, this.ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
        }
        #endregion
    }
}
