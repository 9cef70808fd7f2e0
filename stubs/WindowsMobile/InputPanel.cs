// Stand-in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework (the Pocket PC
// soft input panel, SIP). On the desktop there is no soft keyboard: the panel keeps its
// Enabled flag, raises EnabledChanged and reports the screen area it would leave uncovered.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel : Component
	{
		#region Constants
		// Height of the Pocket PC soft keyboard.
		private const int SIP_HEIGHT = 80;
		#endregion

		#region Private Fields
		private bool m_bEnabled;
		#endregion

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) return;
				m_bEnabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The working area of the screen, less the keyboard height while the panel is shown.
		/// </summary>
		public Rectangle VisibleDesktop
		{
			get
			{
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				if (m_bEnabled)
					area.Height = Math.Max(0, area.Height - SIP_HEIGHT);
				return area;
			}
		}
	}
}
