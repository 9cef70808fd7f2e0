/*
 * A LinkLabel used as a tab caption, with public fields for an ID, an open flag, a component list
 * and X/Y offsets; it starts closed.
 */
using System.Windows.Forms;
using System.Collections;
using System.Resources;

namespace VelsaNix.Controls
{
    public class PageTab : LinkLabel
    {
        public int tabId;
        public bool isOpened;
        public ArrayList components;
        public int currentAddedY;
        public int currentAddedX;

        public PageTab(string caption)
        {
            this.components = new ArrayList();
            this.Text = caption;
            this.isOpened = false;
        }
    }
}
