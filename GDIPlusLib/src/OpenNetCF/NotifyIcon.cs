using System;
using System.Drawing;

namespace GDIPlusLib.OpenNetCF
{
	/// <summary>
	/// The program's icon in the system tray; a tap on it raises Click. Over the Windows Forms
	/// tray icon.
	/// </summary>
	public class NotifyIcon : IDisposable
	{
		#region Events
		public event EventHandler Click;
		#endregion

		#region Constructor
		public NotifyIcon()
		{
			this.m_Icon = new System.Windows.Forms.NotifyIcon();
			this.m_Icon.Icon = SystemIcons.Application;
			this.m_Icon.Click += new EventHandler(this.m_Icon_Click);
		}
		#endregion

		#region Public Properties
		public string Text
		{
			get { return this.m_Icon.Text; }
			set { this.m_Icon.Text = value; }
		}

		/// <summary>
		/// The icon to show, as a native icon handle; IntPtr.Zero shows the application icon.
		/// </summary>
		public IntPtr IconHandle
		{
			get { return this.m_hIcon; }
			set
			{
				this.m_hIcon = value;
				this.m_Icon.Icon = value == IntPtr.Zero ? SystemIcons.Application : Icon.FromHandle(value);
			}
		}

		public bool Visible
		{
			get { return this.m_Icon.Visible; }
			set { this.m_Icon.Visible = value; }
		}
		#endregion

		#region Handle Events
		private void m_Icon_Click(object sender, EventArgs e)
		{
			if (this.Click != null)
				this.Click(this, e);
		}
		#endregion

		public void Dispose()
		{
			this.m_Icon.Visible = false;
			this.m_Icon.Dispose();
		}

		#region Private Fields
		private readonly System.Windows.Forms.NotifyIcon m_Icon;
		private IntPtr m_hIcon;
		#endregion
	}
}
