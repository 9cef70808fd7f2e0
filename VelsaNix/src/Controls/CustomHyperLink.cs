using System.Windows.Forms;

namespace VelsaNix.Controls
{
	/// <summary>
	/// Summary description for CustomHyperLink.
	/// </summary>
	public class Link : System.Windows.Forms.LinkLabel
	{
		/// <summary>
		/// Index of the tab that this link is shown on.
		/// </summary>
		public int iTabBelong;
		
		public Link()
		{
		}
	}

	/// <summary>
	/// Summary description for CustomComponent.
	/// </summary>
	class Component
	{
		/// <summary>
		/// Index of the tab that this item belongs to.
		/// </summary>
		public int iTabBelong;

		public Component()
		{
		}
	}
}
