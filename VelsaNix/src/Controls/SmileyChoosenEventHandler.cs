/*
 * Callback type that receives the chosen smiley as a string.
 */
using System.Windows.Forms;

namespace VelsaNix.Controls
{
    public delegate void SmileyChoosenEventHandler(string sSmiley);
}
