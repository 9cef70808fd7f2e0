// Stand-in for the OpenNETCF Win32 wrapper (GDIPlusLib.OpenNetCF.Win32) over coredll.dll:
// GetDC/ReleaseDC lend a device context for measuring text and SendInput injects key presses.
// On the desktop the DC is lent by a 1x1 bitmap's Graphics (Graphics.FromHdc accepts it on
// .NET and Mono), and injected keys are recorded in order (SentInputs). A press of a soft key
// (VK_F1 left, VK_F2 right) opens that soft-key menu of the focused form, as the device's menu
// bar does: under Mono the form's MainMenu is its menu bar, and the item is dropped down there.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GDIPlusLib.OpenNetCF
{
	public static class Win32
	{
		#region Structures and Enums
		[StructLayout(LayoutKind.Sequential)]
		public struct KEYBOARDINPUT
		{
			public uint type;
			public ushort wVk;
			public ushort wScan;
			public uint dwFlags;
			public uint time;
			public uint dwExtraInfo;
			public uint unused1;
			public uint unused2;
		}

		public enum INPUT_TYPE : uint
		{
			INPUT_KEYBOARD = 1
		}

		public enum KEYBOARDINPUT_FLAGS : uint
		{
			KEYEVENTF_KEYUP = 0x0002
		}
		#endregion

		#region Private Fields
		// Lent DCs and what holds them until ReleaseDC.
		private static readonly Dictionary<IntPtr, Graphics> m_dcGraphics = new Dictionary<IntPtr, Graphics>();
		private static readonly Dictionary<IntPtr, Bitmap> m_dcBitmaps = new Dictionary<IntPtr, Bitmap>();
		private static readonly List<KEYBOARDINPUT> m_lsInputs = new List<KEYBOARDINPUT>();
		private const ushort VK_F1 = 0x70;
		private const ushort VK_F2 = 0x71;
		private static MenuItem m_OpenedMenu;
		#endregion

		#region Device Context
		/// <summary>
		/// Lends a device context. hWnd is ignored: the desktop build always lends a screen-like
		/// DC of a 1x1 bitmap, which is enough for measuring text.
		/// </summary>
		public static IntPtr GetDC(IntPtr hWnd)
		{
			Bitmap bmp = new Bitmap(1, 1);
			Graphics g = Graphics.FromImage(bmp);
			IntPtr hdc = g.GetHdc();
			lock (m_dcGraphics)
			{
				m_dcGraphics[hdc] = g;
				m_dcBitmaps[hdc] = bmp;
			}
			return hdc;
		}

		/// <summary>
		/// Returns 1 when the DC was lent by GetDC and is now released, 0 otherwise.
		/// </summary>
		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			Graphics g;
			Bitmap bmp;
			lock (m_dcGraphics)
			{
				if (!m_dcGraphics.TryGetValue(hDC, out g)) return 0;
				bmp = m_dcBitmaps[hDC];
				m_dcGraphics.Remove(hDC);
				m_dcBitmaps.Remove(hDC);
			}
			g.ReleaseHdc(hDC);
			g.Dispose();
			bmp.Dispose();
			return 1;
		}
		#endregion

		#region Input
		/// <summary>
		/// Records the keyboard inputs in order and returns how many were taken. A size that is not
		/// the structure's takes none, as on the device. The release of a soft key opens its menu.
		/// </summary>
		public static uint SendInput(uint nInputs, KEYBOARDINPUT[] pInputs, int cbSize)
		{
			if (pInputs == null || cbSize != Marshal.SizeOf(typeof(KEYBOARDINPUT))) return 0;

			uint count = 0;
			lock (m_lsInputs)
			{
				for (; count < nInputs && count < pInputs.Length; count++)
					m_lsInputs.Add(pInputs[count]);
			}
			for (int i = 0; i < count; i++)
				if ((pInputs[i].wVk == VK_F1 || pInputs[i].wVk == VK_F2) && (pInputs[i].dwFlags & (uint)KEYBOARDINPUT_FLAGS.KEYEVENTF_KEYUP) != 0)
					OpenSoftKeyMenu(pInputs[i].wVk - VK_F1);
			return count;
		}

		/// <summary>
		/// Drops down soft-key menu <paramref name="index"/> (0 left, 1 right) of the focused form's
		/// MainMenu. Mono keeps a MenuTracker per menu bar; selecting the item there opens it as a
		/// click on it would.
		/// </summary>
		private static void OpenSoftKeyMenu(int index)
		{
			Form form = Form.ActiveForm;
			if (form == null && Application.OpenForms.Count > 0) form = Application.OpenForms[0];
			if (form == null || form.Menu == null || form.Menu.MenuItems.Count <= index) return;

			MenuItem item = form.Menu.MenuItems[index];
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			FieldInfo trackerField = typeof(Menu).GetField("tracker", flags);
			object tracker = (trackerField != null) ? trackerField.GetValue(form.Menu) : null;
			if (tracker == null) return;
			tracker.GetType().GetField("active", flags).SetValue(tracker, true);
			tracker.GetType().GetMethod("SelectItem", flags).Invoke(tracker, new object[] { form.Menu, item, true });
			m_OpenedMenu = item;
		}

		/// <summary>
		/// The soft-key menu the last soft-key press opened (null before any).
		/// </summary>
		public static MenuItem OpenedMenu
		{
			get { return m_OpenedMenu; }
		}

		/// <summary>
		/// The keyboard inputs sent so far, oldest first.
		/// </summary>
		public static KEYBOARDINPUT[] SentInputs
		{
			get { lock (m_lsInputs) return m_lsInputs.ToArray(); }
		}
		#endregion
	}
}
