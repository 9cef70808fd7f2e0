/*
 * Contract for pages that relocalize, expose menu and culture, take focus and close.
 */
using System.Globalization;
using System.Windows.Forms;

namespace VelsaNix.Controls
{
	interface IVelsanixPage
	{
	    void UpdateLocale();

	    MainMenu Menu{get;}

	    CultureInfo Culture { get;}

        void SetFocus();

        void ClosePage();
	}
}
