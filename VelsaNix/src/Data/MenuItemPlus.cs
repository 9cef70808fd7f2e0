/*
 * A Windows Forms menu item that carries an arbitrary object in Tag for its handlers to read.
 */
using System.Windows.Forms;

namespace VelsaNix.Data
{
    public class MenuItemPlus : MenuItem
    {
        private object m_Tag;

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public MenuItemPlus() : base()
        {
            
        }
    }
}
