/*
 * Builds page content by creating WinForms controls and stacking them down a VelsanixCustomPage.
 * Each Add method places its control at the page's CurrentAddedX/CurrentAddedY cursor and then
 * moves CurrentAddedY down past it. A control given a tab id other than -1 is instead positioned
 * at that tab's own currentAddedY, added to the tab's components list and hidden, though the page
 * cursor has already advanced by then. Link labels and combo boxes carry a byte array in Tag,
 * which Item_Click wraps in a Message and hands to CodeExecute.RunCodeBlockExecute. The cursors
 * are the shared state, so controls appear in the order the methods are called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using VelsaNix.Controls;
using VelsaNix.Networking;

using GDIPlusLib.OpenNetCF;
using GDIPlusLib.OpenNetCF.Windows.Forms;
using GDIPlusLib.ControlPlus;

namespace VelsaNix.Utilities
{
    public static class PageUtilities
    {
        /// <summary>
        /// Values for AddTextBox's iStyle; of these, AddTextBox itself tests only
        /// INPUT_TYPE_PASSWORD.
        /// </summary>
        public const int INPUT_TYPE_ANY = 0;
        public const int INPUT_TYPE_NUMERIC = 1;
        public const int INPUT_TYPE_PASSWORD = 2;

        /// <summary>
        /// Static, so one TabManager is shared by every caller of this class.
        /// </summary>
        private static TabManager m_tabParent;
        public static TabManager TabParent
        {
            set { m_tabParent = value; }
            get { return m_tabParent; }
        }

        public static LabelPlus AddLabel(String sCaption, VelsanixCustomPage page, int iTabBelong, int iColor)
        {
            LabelPlus label = new LabelPlus();
            label.Text = sCaption;
            label.AutoScroll = true;
            Point location = new Point();
            location.X = page.CurrentAddedX;
            location.Y = page.CurrentAddedY;
            // The label is sized to its measured caption rather than a fixed width.
            SizeF size = VelsanixUtil.MesureString(sCaption, label.Font);
            label.Width = (int)size.Width;
            label.Height = (int)size.Height;
            label.Location = location;
            label.ForeColor = Color.FromArgb(iColor);
            // The page cursor advances even when the label goes to a tab below, leaving a gap on
            // the page.
            page.CurrentAddedY += label.Height + VelsanixUtil.GetScaledDistance(5, false);

            if (iTabBelong == -1)
                label.Visible = true;

            else
            {
                // Every tab whose tabId matches gets the label, each at its own cursor and a
                // scaled 40 pixels right of the page X. If none match, the label keeps its page
                // position and its visibility is left as created.
                if (page.pageTabs != null)
                    for (int i = 0; i < page.pageTabs.Length; i++)
                        if (iTabBelong == page.pageTabs[i].tabId)
                        {
                            label.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.pageTabs[i].currentAddedY);
                            page.pageTabs[i].components.Add(label);
                            page.pageTabs[i].currentAddedY += label.Height + VelsanixUtil.GetScaledDistance(5, true);
                            label.Visible = false;
                        }
            }

            // Added to the page in both cases; a tab item is simply hidden at this point.
            page.Controls.Add(label);
            return label;
        }

        public static LinkLabel AddLinkLabel(VelsanixCustomPage page, String sCaption, int iColor, int iTabBelong, byte[] bClickAction)
        {
            try
            {
                LinkLabel llLabel = new LinkLabel();
                llLabel.Text = sCaption;
                SizeF size = VelsanixUtil.MesureString(sCaption, llLabel.Font);

                int screenW = page.Width;
                // Width spans the page less a scaled 15-pixel margin instead of the measured text;
                // the height stays the LinkLabel default.
                llLabel.Width = screenW - VelsanixUtil.GetScaledDistance(15, false);
                llLabel.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.CurrentAddedY);
                page.CurrentAddedY += llLabel.Height + VelsanixUtil.GetScaledDistance(5, true);
                llLabel.ForeColor = Color.FromArgb(iColor);
                // Item_Click reads this array back from Tag, so a click only runs when a byte
                // array was passed here.
                llLabel.Tag = bClickAction;
                llLabel.Click += new EventHandler(Item_Click);

                if (iTabBelong == -1)
                    llLabel.Visible = true;

                else
                {
                    if (page.pageTabs != null)
                        for (int i = 0; i < page.pageTabs.Length; i++)
                            if (iTabBelong == page.pageTabs[i].tabId)
                            {
                                llLabel.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.pageTabs[i].currentAddedY);
                                page.pageTabs[i].components.Add(llLabel);
                                page.pageTabs[i].currentAddedY += llLabel.Height + VelsanixUtil.GetScaledDistance(5, true);
                                llLabel.Visible = false;
                            }
                }


                page.Controls.Add(llLabel);
                return llLabel;
            }
            catch (Exception e)
            {
                // Any failure surfaces as a plain Exception whose message is the original's full
                // ToString text, stack trace included.
                throw new Exception(e.ToString());
            }
        }

        public static TextBoxPlus AddTextBox(VelsanixCustomPage page, String sCaption, int iStyle, int iTabBelongs)
        {
            LabelPlus label = new LabelPlus();
            label.Text = sCaption;
            // On the page the 40-pixel indent is unscaled, while tab placement uses the scaled 40.
            label.Location = new Point(page.CurrentAddedX + 40, page.CurrentAddedY);
            SizeF size = VelsanixUtil.MesureString(sCaption, label.Font);
            label.Width = (int)size.Width;
            label.Height = (int)size.Height;

            // No gap is added here, so on the page the text box sits directly under its caption.
            page.CurrentAddedY += label.Height;

            if (iTabBelongs == -1)
                label.Visible = true;
            else
            {
                if (page.pageTabs != null)
                    for (int i = 0; i < page.pageTabs.Length; i++)
                        if (iTabBelongs == page.pageTabs[i].tabId)
                        {
                            label.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.pageTabs[i].currentAddedY);
                            page.pageTabs[i].components.Add(label);
                            page.pageTabs[i].currentAddedY += label.Height + VelsanixUtil.GetScaledDistance(5, true);
                            label.Visible = false;
                        }
            }

            page.Controls.Add(label);

            TextBoxPlus textBox = new TextBoxPlus();
            textBox.Location = new Point(page.CurrentAddedX + 40, page.CurrentAddedY);

            page.CurrentAddedY += textBox.Height + VelsanixUtil.GetScaledDistance(5, true);

            // Only the password style alters the box; any other iStyle leaves it as a plain text
            // box.
            if (iStyle == INPUT_TYPE_PASSWORD)
                textBox.PasswordChar = '*';

            if (iTabBelongs == -1)
                textBox.Visible = true;
            else
            {
                if (page.pageTabs != null)
                    for (int i = 0; i < page.pageTabs.Length; i++)
                        if (iTabBelongs == page.pageTabs[i].tabId)
                        {
                            textBox.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.pageTabs[i].currentAddedY);
                            page.pageTabs[i].components.Add(textBox);
                            page.pageTabs[i].currentAddedY += textBox.Height + VelsanixUtil.GetScaledDistance(5, true);
                            textBox.Visible = false;
                        }
            }
            // Width is set after placement, so it applies to both page and tab items: page width
            // less a scaled 50 and a further unscaled 20.
            textBox.Width = page.Width - VelsanixUtil.GetScaledDistance(50, false) - 20;

            page.Controls.Add(textBox);

            return textBox;
        }

        public static Label AddText(VelsanixCustomPage page, String sCaption, int iTabBelong)
        {
            Label label = new Label();


            // Separates the text into lines that fit the page width
            int screenW, length;
            screenW = page.Width - VelsanixUtil.GetScaledDistance(10, false);
            List<String> lines = new List<String>();

            IntPtr hdc;
            // GetDC with a null window gives a screen device context, used here only to build a
            // Graphics that can measure text.
            hdc = Win32.GetDC(IntPtr.Zero);

            using (Graphics pg = Graphics.FromHdc(hdc))
            {
                String sLastLine, sConsolidatedWord, sLineAccumulator;
                sLineAccumulator = String.Empty;
                foreach (String sWordElement in sCaption.Split(new Char[] { ' ' }))
                {
                    // The accumulator starts empty, so the first line always begins with a space.
                    sConsolidatedWord = sLineAccumulator + " " + sWordElement;

                    // With 10-pixel characters and screenW 100, "hello big world" gives " hello
                    // big" at 100, which is not over the limit, then " hello big world" at 160,
                    // which flushes " hello big" and restarts the accumulator at "world".
                    if (pg.MeasureString(sConsolidatedWord, label.Font).Width > screenW)
                    {
                        // If the first word alone is too wide, an empty line is flushed first; a
                        // word wider than screenW is never split.
                        lines.Add(sLineAccumulator);
                        sLineAccumulator = sWordElement;                        
                    }
                    else
                        sLineAccumulator = sConsolidatedWord;
                }

                // No flush means the whole caption fit, and the accumulator is the only line.
                if (lines.Count == 0)
                    lines.Add(sLineAccumulator);

                else
                {
                    sLastLine = lines[lines.Count - 1];
                    // Leftover words join the previous line only when the result is strictly
                    // narrower than screenW; in the example, " hello big world" is 160, so "world"
                    // becomes a second line.
                    if (pg.MeasureString(sLastLine + " " + sLineAccumulator, label.Font).Width < screenW)
                        lines[lines.Count - 1] += " " + sLineAccumulator;
                    else
                        lines.Add(sLineAccumulator);
                }

                label.Width = screenW;
                // The whole caption is measured as one line to get a line height. That height plus
                // 5 is truncated and multiplied by the line count.
                label.Height = lines.Count * (int)(pg.MeasureString(sCaption, label.Font).Height + 5);
            }
            // Released only after the using block has disposed the Graphics built on this DC.
            Win32.ReleaseDC(IntPtr.Zero, hdc);
            String sResult = String.Empty;
            Boolean bFirst = true;

            // Lines are joined with "\n", with no separator before the first line or after the
            // last.
            foreach (String sCurrent in lines)
            {
                if (bFirst)
                {
                    sResult += sCurrent;
                    bFirst = false;
                    continue;
                }
                sResult += "\n" + sCurrent;
            }

            label.Text = sResult;

            // Conclude operations after compute length of string
            label.Location = new Point(page.CurrentAddedX, page.CurrentAddedY);

            // Unlike the other methods, the page gap here is an unscaled 2 pixels, and the page X
            // has no 40-pixel indent.
            page.CurrentAddedY += label.Height + 2;

            if (iTabBelong == -1)
                label.Visible = true;

            else
            {
                if (page.pageTabs != null)
                    for (int i = 0; i < page.pageTabs.Length; i++)
                        if (iTabBelong == page.pageTabs[i].tabId)
                        {
                            label.Location = new Point(page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), page.pageTabs[i].currentAddedY);
                            page.pageTabs[i].components.Add(label);
                            page.pageTabs[i].currentAddedY += label.Height + VelsanixUtil.GetScaledDistance(5, true);
                            label.Visible = false;
                        }
            }

            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// An item of no tab (-1) is shown on the page; an item of a tab is placed at that tab's
        /// cursor, registered with it and hidden until the tab opens.
        /// </summary>
        private static void PlaceInTab(VelsanixCustomPage page, Control c, int x, int iTabBelong)
        {
            if (iTabBelong == -1)
                c.Visible = true;
            else
            {
                if (page.pageTabs != null)
                    for (int i = 0; i < page.pageTabs.Length; i++)
                        if (iTabBelong == page.pageTabs[i].tabId)
                        {
                            // x is used only for tab placement; for a page item the caller must
                            // already have set Location.
                            c.Location = new Point(x, page.pageTabs[i].currentAddedY);
                            page.pageTabs[i].components.Add(c);
                            page.pageTabs[i].currentAddedY += c.Height + VelsanixUtil.GetScaledDistance(5, true);
                            c.Visible = false;
                        }
            }
        }

        public static PictureBox AddImage(VelsanixCustomPage page, Bitmap bm, int iTabBelong)
        {
            PictureBox picture = new PictureBox();
            // A null bitmap returns an empty PictureBox that is not added to the page and does not
            // move the cursor.
            if (bm != null)
            {
                int screenW = page.Width;
                // Centres the image: a 240-wide page and a 100-wide bitmap give x = 70; a bitmap
                // wider than the page gives a negative x.
                int middle = (screenW - bm.Width) / 2;

                picture.Size = bm.Size;
                picture.Location = new Point(middle, page.CurrentAddedY);
                page.CurrentAddedY += picture.Height + VelsanixUtil.GetScaledDistance(5, true);
                picture.Image = bm;

                PlaceInTab(page, picture, middle, iTabBelong);

                page.Controls.Add(picture);
                return picture;
            }
            return picture;
        }

        public static ComboBox AddComboBox(VelsanixCustomPage page, String sCaption, String[] sItems, int iTabBelong, byte[] bAction)
        {
            ComboBox comboBox = new ComboBox();
            Label label = new Label();
            label.Text = sCaption;
            // The label keeps its default size, so the cursor moves by the default Label height
            // rather than the caption's measured height.
            label.Location = new Point(page.CurrentAddedX + 40, page.CurrentAddedY);

            page.CurrentAddedY += label.Height;

            PlaceInTab(page, label, page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), iTabBelong);

            // sItems must not be null, or the foreach throws before anything is added.
            foreach (String sCurrItem in sItems)
                comboBox.Items.Add(sCurrItem);

            comboBox.Location = new Point(page.CurrentAddedX + 40, page.CurrentAddedY);
            page.CurrentAddedY += comboBox.Height + VelsanixUtil.GetScaledDistance(5, true);

            PlaceInTab(page, comboBox, page.CurrentAddedX + VelsanixUtil.GetScaledDistance(40, true), iTabBelong);
            comboBox.Width = page.Width - VelsanixUtil.GetScaledDistance(50, false) - 20;
            comboBox.Tag = bAction;
            // Any change of selection runs the Tag action; the items are filled before the handler
            // is attached.
            comboBox.SelectedIndexChanged += new EventHandler(Item_Click);
            // Both controls join the page only after placement, with the label added before the
            // box.
            page.Controls.Add(label);
            page.Controls.Add(comboBox);
            return comboBox;
        }

        public static ImageBox addImageBox(VelsanixCustomPage page, int[] imageItems, int w, int h, int iTabBelong)
        {
            // A scaled 5-pixel gap is added above the gallery as well as below it.
            page.CurrentAddedY += VelsanixUtil.GetScaledDistance(5, true);
            ImageBox gallery = new ImageBox();

            int screenW = page.Width;
            // Centring uses w, while the control is one pixel larger in each direction than w by
            // h.
            int middle = (screenW - w) / 2;

            gallery.Size = new Size(w + 1, h + 1);
            gallery.Location = new Point(middle, page.CurrentAddedY);
            page.CurrentAddedY += gallery.Height + VelsanixUtil.GetScaledDistance(5, true);
            // imageItems is handed to the gallery unchanged.
            gallery.setImageItems(imageItems);

            PlaceInTab(page, gallery, middle, iTabBelong);

            page.Controls.Add(gallery);

            return gallery;
        }

        /// <summary>
        /// Shared by AddLinkLabel clicks and AddComboBox selection changes. It replays the sender's
        /// Tag bytes as a message's data stream through CodeExecute.
        /// </summary>
        static void Item_Click(Object sender, EventArgs e)
        {
            VelsaNix.Networking.Message message = new VelsaNix.Networking.Message(0, 0);
            // The sender must be a Control whose Tag holds a byte array; any other Tag makes the
            // cast or the MemoryStream constructor throw.
            message.Data = new MemoryStream((byte[])((Control)sender).Tag);

            CodeExecute.RunCodeBlockExecute(message);
        }
    }
}
