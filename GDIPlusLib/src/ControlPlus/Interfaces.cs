using System;
using System.Drawing;

namespace GDIPlusLib.ControlPlus
{
	/// <summary>
	/// A "Plus" control that paints in its own colour (UseOwnColor, OwnDrawColor) instead of the
	/// theme colour ControlPlusData.DrawColor.
	/// </summary>
	public interface IControlPlus
	{
		Color OwnDrawColor { get; set; }
		bool UseOwnColor { get; set; }
	}

	/// <summary>
	/// A control shown over a row of a SmartList. The list tells it when its row becomes selected or
	/// unselected and when its row index changes.
	/// </summary>
	public interface IExtendedListItem
	{
		bool ListItemVisible { get; set; }
		void SelectedChanged(bool isSelected);
		void PositionChanged(int index);
	}
}
