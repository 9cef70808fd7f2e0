// Stand-in for the OpenNETCF MarshalEx helper (GDIPlusLib.OpenNetCF.MarshalEx) of the Compact
// Framework: on the desktop the framework's Marshal already keeps the last Win32 error.
using System;
using System.Runtime.InteropServices;

namespace GDIPlusLib.OpenNetCF
{
	public static class MarshalEx
	{
		public static int GetLastWin32Error()
		{
			return Marshal.GetLastWin32Error();
		}
	}
}
