using System;
using System.Drawing;
using System.Windows.Forms;

using GDIPlusLib.Controls;
using GDIPlusLib.ControlPlus;
using Microsoft.WindowsCE.Forms;

namespace GDIPlusLib.Notification
{
	#region Soft Keys
	/// <summary>
	/// What a soft key does. One value per action; the other names used by the pages for the same
	/// action are aliases of it.
	/// </summary>
	public enum SoftKeyType
	{
		Dismiss = 0,				// closes the bubble, no answer
		Cancel = Dismiss,
		Clear = Dismiss,
		Back = Dismiss,

		Submit = 1,					// sends the form: ResponseSubmitted with "name=value"
		Accept = Submit,
		Default = Submit,
		Custom = Submit,

		Ok = 2,						// raises the key's click event (LeftSoftKeyClick), then closes
		LeftSoftKey = Ok
	}

	/// <summary>
	/// The action and the title of one soft key.
	/// </summary>
	public class NotificationSoftKey
	{
		private readonly SoftKeyType m_Type;
		private readonly string m_sTitle;

		public NotificationSoftKey(SoftKeyType type, string title)
		{
			this.m_Type = type;
			this.m_sTitle = title;
		}

		public SoftKeyType Type
		{
			get { return this.m_Type; }
		}

		public string Title
		{
			get { return this.m_sTitle; }
		}
	}
	#endregion

	/// <summary>
	/// A notification bubble: a small topmost window with the caption, the HTML text (an input
	/// box for each &lt;input name=...&gt;) and two soft keys. The window is made when the bubble
	/// is first shown, so the bubble can be built anywhere.
	/// </summary>
	public class NotificationWithSoftKeys
	{
		#region Constants
		private const int BUBBLE_WIDTH = 240;
		private const int KEY_HEIGHT = 24;
		#endregion

		#region Events
		public event ResponseSubmittedEventHandler ResponseSubmitted;
		public event EventHandler LeftSoftKeyClick;
		#endregion

		#region Public Properties
		public string Caption
		{
			get { return this.m_sCaption; }
			set
			{
				this.m_sCaption = value;
				if (IsShown) UpdateForm();
			}
		}

		/// <summary>
		/// Plain text or HTML with a &lt;form&gt; and &lt;input name=... value=...&gt; boxes.
		/// </summary>
		public string Text
		{
			get { return this.m_sText; }
			set
			{
				this.m_sText = value;
				if (IsShown) UpdateForm();
			}
		}

		/// <summary>
		/// Seconds the bubble stays before it hides itself; 0 keeps it up.
		/// </summary>
		public int InitialDuration
		{
			get { return this.m_iInitialDuration; }
			set { this.m_iInitialDuration = value; }
		}

		/// <summary>
		/// A critical bubble is drawn with a red caption.
		/// </summary>
		public bool Critical
		{
			get { return this.m_bCritical; }
			set
			{
				this.m_bCritical = value;
				if (IsShown) UpdateForm();
			}
		}

		/// <summary>
		/// Shows the time the bubble came up after the caption.
		/// </summary>
		public bool TitleTime
		{
			get { return this.m_bTitleTime; }
			set { this.m_bTitleTime = value; }
		}

		public NotificationSoftKey LeftSoftKey
		{
			get { return this.m_LeftKey; }
			set
			{
				this.m_LeftKey = value;
				if (IsShown) UpdateForm();
			}
		}

		public NotificationSoftKey RightSoftKey
		{
			get { return this.m_RightKey; }
			set
			{
				this.m_RightKey = value;
				if (IsShown) UpdateForm();
			}
		}

		/// <summary>
		/// True shows the bubble (again, with the current caption and text), false hides it.
		/// </summary>
		public bool Visible
		{
			get { return IsShown; }
			set
			{
				if (value) Show();
				else Hide();
			}
		}
		#endregion

		#region Showing
		private bool IsShown
		{
			get { return this.m_Form != null && !this.m_Form.IsDisposed && this.m_Form.Visible; }
		}

		private void Show()
		{
			if (this.m_Form == null || this.m_Form.IsDisposed) CreateForm();
			this.m_dtShown = DateTime.Now;
			UpdateForm();

			this.m_Timer.Enabled = false;
			if (this.m_iInitialDuration > 0)
			{
				this.m_Timer.Interval = (int)Math.Min(int.MaxValue, this.m_iInitialDuration * 1000L);
				this.m_Timer.Enabled = true;
			}
			if (!this.m_Form.Visible) this.m_Form.Show();
			this.m_Form.BringToFront();

			TextBox[] inputs = this.m_View.Inputs;
			if (inputs.Length > 0) inputs[0].Focus();
		}

		private void Hide()
		{
			if (this.m_Timer != null) this.m_Timer.Enabled = false;
			if (this.m_Form != null && !this.m_Form.IsDisposed) this.m_Form.Hide();
		}

		private void CreateForm()
		{
			this.m_Form = new Form();
			this.m_Form.Name = "NotificationWithSoftKeys";
			this.m_Form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.m_Form.ControlBox = false;
			this.m_Form.ShowInTaskbar = false;
			this.m_Form.TopMost = true;
			this.m_Form.StartPosition = FormStartPosition.Manual;
			this.m_Form.BackColor = Color.White;

			this.m_View = new HtmlView();
			this.m_View.Name = "htmlView";
			this.m_View.Location = new Point(0, 0);

			this.m_btnLeft = new Button();
			this.m_btnLeft.Name = "btnLeftSoftKey";
			this.m_btnLeft.Click += new EventHandler(this.btnLeft_Click);
			this.m_btnRight = new Button();
			this.m_btnRight.Name = "btnRightSoftKey";
			this.m_btnRight.Click += new EventHandler(this.btnRight_Click);

			this.m_Form.Controls.Add(this.m_View);
			this.m_Form.Controls.Add(this.m_btnLeft);
			this.m_Form.Controls.Add(this.m_btnRight);

			if (this.m_Timer == null)
			{
				this.m_Timer = new Timer();
				this.m_Timer.Tick += new EventHandler(this.m_Timer_Tick);
			}
		}

		/// <summary>
		/// Puts the caption, the text and the keys on the window, sized to the text, at the bottom
		/// of the screen.
		/// </summary>
		private void UpdateForm()
		{
			string caption = this.m_sCaption ?? string.Empty;
			if (this.m_bTitleTime) caption += " " + this.m_dtShown.ToString("t");
			this.m_Form.Text = caption;
			this.m_Form.ForeColor = this.m_bCritical ? Color.DarkRed : SystemColors.ControlText;

			this.m_View.Width = BUBBLE_WIDTH;
			this.m_View.Html = this.m_sText ?? string.Empty;
			this.m_View.Height = Math.Max(this.m_View.ContentHeight, KEY_HEIGHT);

			SetKey(this.m_btnLeft, this.m_LeftKey, 0);
			SetKey(this.m_btnRight, this.m_RightKey, BUBBLE_WIDTH / 2);
			this.m_btnLeft.BackColor = this.m_btnRight.BackColor = ControlPlusData.DrawColor;

			this.m_Form.ClientSize = new Size(BUBBLE_WIDTH, this.m_View.Height + KEY_HEIGHT);
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			this.m_Form.Location = new Point(area.Left, area.Bottom - this.m_Form.Height);
		}

		private void SetKey(Button btn, NotificationSoftKey key, int left)
		{
			btn.Visible = key != null;
			btn.Text = key != null ? key.Title : string.Empty;
			btn.Bounds = new Rectangle(left, this.m_View.Height, BUBBLE_WIDTH / 2, KEY_HEIGHT);
		}
		#endregion

		#region Soft Keys
		private void btnLeft_Click(object sender, EventArgs e)
		{
			PressKey(this.m_LeftKey, true);
		}

		private void btnRight_Click(object sender, EventArgs e)
		{
			PressKey(this.m_RightKey, false);
		}

		/// <summary>
		/// Submit sends the form data (the text of the key when the text has no input) and hides
		/// the bubble; Ok raises the left key's click and hides; Dismiss only hides.
		/// </summary>
		private void PressKey(NotificationSoftKey key, bool isLeft)
		{
			if (key == null) return;

			string response = this.m_View.GetFormData();
			Hide();
			switch (key.Type)
			{
				case SoftKeyType.Submit:
					if (response.Length == 0) response = key.Title;
					if (this.ResponseSubmitted != null)
						this.ResponseSubmitted(this, new ResponseSubmittedEventArgs(response));
					break;
				case SoftKeyType.Ok:
					if (isLeft && this.LeftSoftKeyClick != null)
						this.LeftSoftKeyClick(this, EventArgs.Empty);
					break;
			}
		}

		private void m_Timer_Tick(object sender, EventArgs e)
		{
			Hide();
		}
		#endregion

		#region Private Fields
		private string m_sCaption = string.Empty;
		private string m_sText = string.Empty;
		private int m_iInitialDuration;
		private bool m_bCritical;
		private bool m_bTitleTime;
		private NotificationSoftKey m_LeftKey;
		private NotificationSoftKey m_RightKey;
		private DateTime m_dtShown;

		private Form m_Form;
		private HtmlView m_View;
		private Button m_btnLeft;
		private Button m_btnRight;
		private Timer m_Timer;
		#endregion
	}
}
