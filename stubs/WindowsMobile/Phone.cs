// Stand-in for the Windows Mobile phone call API (Microsoft.WindowsCE.Forms.Phone as the code
// calls it). A desktop cannot dial: the call is recorded, so a caller or a test can see which
// number was dialled.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.WindowsCE.Forms
{
	public static class Phone
	{
		private static readonly List<string> m_lsCalls = new List<string>();

		public static void MakeCall(string phoneNumber)
		{
			if (string.IsNullOrEmpty(phoneNumber))
				throw new ArgumentException("No phone number to call.", "phoneNumber");

			lock (m_lsCalls)
				m_lsCalls.Add(phoneNumber);
			Debug.WriteLine("Phone: call to " + phoneNumber);
		}

		/// <summary>
		/// The numbers dialled so far, oldest first.
		/// </summary>
		public static string[] Calls
		{
			get { lock (m_lsCalls) return m_lsCalls.ToArray(); }
		}
	}
}
