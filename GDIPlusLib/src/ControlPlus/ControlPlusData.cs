using System;
using System.Drawing;
using System.Windows.Forms;

namespace GDIPlusLib.ControlPlus
{
	/// <summary>
	/// The theme every "Plus" control paints with. DrawColor is the theme colour chosen by the
	/// program; the highlight and dark colours are derived from it.
	/// </summary>
	public static class ControlPlusData
	{
		#region Constants
		internal const int WM_CLEAR = 0x0303;
		#endregion

		#region Theme Presets
		public static Color ColorThemeLightCyan
		{
			get { return Color.FromArgb(224, 255, 255); }
		}
		public static Color ColorThemeLightGreen
		{
			get { return Color.FromArgb(144, 238, 144); }
		}
		public static Color ColorThemeOrchid
		{
			get { return Color.FromArgb(218, 112, 214); }
		}
		public static Color ColorThemeGray
		{
			get { return Color.FromArgb(192, 192, 192); }
		}
		#endregion

		#region Theme Colours
		private static Color m_DrawColor = Color.FromArgb(224, 255, 255);
		private static SolidBrush m_brDarkDraw;

		/// <summary>
		/// The theme colour. Setting it changes the highlight and dark colours too.
		/// </summary>
		public static Color DrawColor
		{
			get { return m_DrawColor; }
			set
			{
				m_DrawColor = value;
				if (m_brDarkDraw != null)
				{
					m_brDarkDraw.Dispose();
					m_brDarkDraw = null;
				}
			}
		}

		/// <summary>
		/// The accent of the theme: the theme colour at 60% brightness, used for focus borders and
		/// headers.
		/// </summary>
		public static Color HighlightColor
		{
			get { return Scale(m_DrawColor, 0.6f); }
		}

		/// <summary>
		/// A dark shade of the theme colour for text on the theme background.
		/// </summary>
		private static Color DarkDrawColor
		{
			get { return Scale(m_DrawColor, 0.25f); }
		}

		/// <summary>
		/// Shared brush of DarkDrawColor; callers must not dispose it.
		/// </summary>
		public static Brush DarkDrawBrush
		{
			get
			{
				if (m_brDarkDraw == null) m_brDarkDraw = new SolidBrush(DarkDrawColor);
				return m_brDarkDraw;
			}
		}

		/// <summary>
		/// A new pen of the theme colour on every call; the caller disposes it.
		/// </summary>
		public static Pen DrawPen
		{
			get { return new Pen(m_DrawColor); }
		}

		/// <summary>
		/// A new pen of the highlight colour on every call; the caller disposes it.
		/// </summary>
		public static Pen HighlightPen
		{
			get { return new Pen(HighlightColor); }
		}

		private static Color Scale(Color c, float factor)
		{
			return Color.FromArgb(c.A, (int)(c.R * factor), (int)(c.G * factor), (int)(c.B * factor));
		}
		#endregion

		#region Window Messages
		/// <summary>
		/// Sends a message to a window of this process. WM_CLEAR deletes the selection of a text
		/// box; it returns 1 when the message was handled and 0 otherwise.
		/// </summary>
		public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
		{
			TextBoxBase textBox = Control.FromHandle(hWnd) as TextBoxBase;
			if (msg == WM_CLEAR && textBox != null)
			{
				textBox.SelectedText = string.Empty;
				return 1;
			}
			return 0;
		}
		#endregion
	}
}
