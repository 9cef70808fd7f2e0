namespace GDIPlusLib.GetNameSpace
{
	/// <summary>
	/// Marks the namespace GDIPlusLib.GetNameSpace, which the program imports without using a
	/// type from it: a namespace exists in an assembly only through a type it holds.
	/// </summary>
	public static class NameSpaceMarker
	{
	}
}
