/*
 * Wraps a borderless TextBox inside a control that paints its own eight-sided border, highlighted
 * while the inner box has focus. While the box is empty and unfocused it shows a grey italic
 * prompt. Most text properties pass straight through to the inner box, and the inner box's key,
 * text and focus events are raised again as this control's own. The private UsePrompt flag drives
 * the prompt: the Text getter reports prompt text as empty, losing focus or joining a parent
 * brings the prompt back, and gaining focus clears it. A custom context menu replaces the system
 * one and enables its items from the selection, password mode, clipboard and undo state each time
 * it opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GDIPlusLib.ControlPlus
{
	/// <summary>
	/// TextBox with prompt text and a rounded border
	/// </summary>
	public class TextBoxPlus : Control, IControlPlus
	{
		#region Inner TextBox and Context Menu
		/// <summary>
		/// The real edit control; it sits 3 pixels inside the border and is anchored on all sides
		/// so it follows resizes.
		/// </summary>
		private TextBox m_textBox;
		private ContextMenu mnuContext;
		private MenuItem mnuContextUndo;
		private MenuItem mnuContextBreak1;
		private MenuItem mnuContextCut;
		private MenuItem mnuContextCopy;
		private MenuItem mnuContextPaste;
		private MenuItem mnuContextDelete;
		private MenuItem mnuContextBreak2;
		private MenuItem mnuContextSelAll;
		#endregion

		#region Others
		/// <summary>
		/// Nine corner points of the border, with the last repeating the first so that DrawLines
		/// closes the outline; OnResize rebuilds them.
		/// </summary>
		private Point[] m_arrBorder;
		/// <summary>
		/// True while the box shows TextPrompt rather than user text; change it only through
		/// UsePrompt so the font and colour follow.
		/// </summary>
		private bool usePrompt;
		#endregion

		#region Constructor, Destructor
		public TextBoxPlus()
		{
			this.Initialize();
			// Built from the size the control has right after Initialize. For example, a 100x27
			// control gives points (2,0), (97,0), (99,2), (99,24), (97,26), (2,26), (0,24) and
			// (0,2), cutting each corner by two pixels.
			this.m_arrBorder = new Point[9] 
			{
				new Point(2, 0),
				new Point(Width - 3, 0),
				new Point(Width - 1, 2), 
				new Point(Width - 1, Height - 3),
				new Point(Width - 3, Height - 1),
				new Point(2, Height - 1),
				new Point(0, Height - 3),
				new Point(0, 2),
				new Point(2, 0)
			};
		}
	
		protected void Initialize()
		{
			m_textBox = new TextBox();
			// Font and ForeColor pass through to the inner box, which would otherwise ask this
			// control for them as its parent's ambient values, and so on without end.
			m_textBox.Font = Control.DefaultFont;
			m_textBox.ForeColor = SystemColors.WindowText;

			mnuContext = new ContextMenu();
			mnuContextUndo = new MenuItem();
			mnuContextBreak1 = new MenuItem();
			mnuContextCut = new MenuItem();
			mnuContextCopy = new MenuItem();
			mnuContextPaste = new MenuItem();
			mnuContextDelete = new MenuItem();
			mnuContextBreak2 = new MenuItem();
			mnuContextSelAll = new MenuItem();

			this.SuspendLayout();

			this.mnuContext.MenuItems.Add(this.mnuContextUndo);
			this.mnuContext.MenuItems.Add(this.mnuContextBreak1);
			this.mnuContext.MenuItems.Add(this.mnuContextCut);
			this.mnuContext.MenuItems.Add(this.mnuContextCopy);
			this.mnuContext.MenuItems.Add(this.mnuContextPaste);
			this.mnuContext.MenuItems.Add(this.mnuContextDelete);
			this.mnuContext.MenuItems.Add(this.mnuContextBreak2);
			this.mnuContext.MenuItems.Add(this.mnuContextSelAll);
			this.mnuContext.Popup += new System.EventHandler(this.mnuContext_Popup);

			this.mnuContextUndo.Text = "&Undo";
			this.mnuContextUndo.Click += new System.EventHandler(this.mnuContextUndo_Click);
			this.mnuContextBreak1.Text = "-";
			this.mnuContextCut.Text = "Cu&t";
			this.mnuContextCut.Click += new System.EventHandler(this.mnuContextCut_Click);
			this.mnuContextCopy.Text = "&Copy";
			this.mnuContextCopy.Click += new System.EventHandler(this.mnuContextCopy_Click);
			this.mnuContextPaste.Text = "&Paste";
			this.mnuContextPaste.Click += new System.EventHandler(this.mnuContextPaste_Click);
			this.mnuContextDelete.Text = "&Delete";
			this.mnuContextDelete.Click += new System.EventHandler(this.mnuContextDelete_Click);
			this.mnuContextBreak2.Text = "-";
			this.mnuContextSelAll.Text = "&Select All";
			this.mnuContextSelAll.Click += new System.EventHandler(this.mnuContextSelAll_Click);
			
			this.m_textBox.BorderStyle = BorderStyle.None;
			this.m_textBox.ContextMenu = mnuContext;
			// The width is read before the height is set below, and is inset 3 pixels on each
			// side.
			this.m_textBox.Bounds = new Rectangle(3, 3, this.Width - 6, this.m_textBox.Height);
			this.m_textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.m_textBox.GotFocus += new EventHandler(m_textBox_GotFocus);
			this.m_textBox.LostFocus += new EventHandler(m_textBox_LostFocus);
			this.m_textBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_textBox_KeyDown);
			this.m_textBox.KeyPress += new KeyPressEventHandler(this.m_textBox_KeyPress);
			this.m_textBox.KeyUp += new KeyEventHandler(this.m_textBox_KeyUp);
			this.m_textBox.TextChanged += new EventHandler(this.m_textBox_TextChanged);

			// The control is 7 pixels taller than the inner box, leaving 3 pixels above it and 4
			// below.
			this.Height = this.m_textBox.Height + 7;
			// The same menu also serves right-clicks on the border area.
			this.ContextMenu = mnuContext;

			this.Controls.Add(this.m_textBox);
			this.ResumeLayout(false);
		}


		#endregion

		#region Context Menu (Events)
		private void mnuContextSelAll_Click(object sender, System.EventArgs e)
		{
			this.m_textBox.SelectAll();
		}

		private void mnuContextDelete_Click(object sender, System.EventArgs e)
		{
			// WM_CLEAR deletes the current selection without touching the clipboard.
			ControlPlusData.SendMessage(m_textBox.Handle, ControlPlusData.WM_CLEAR, 0, 0);
		}

		/// <summary>
		/// Pasting inserts the clipboard string at the caret, or replaces the selection, through the
		/// box's own paste so that Undo still works. A read-only box takes nothing, and a box with
		/// a length limit takes only as much as fits. The caret returns to the original start,
		/// which is before the pasted text.
		/// </summary>
		private void mnuContextPaste_Click(object sender, System.EventArgs e)
		{
			if(m_textBox.ReadOnly) return;
			IDataObject iData = Clipboard.GetDataObject();
			string text = (string)(iData.GetData(typeof(string)));
			int cursor = m_textBox.SelectionStart;
			// Room is MaxLength minus the text that stays. For example, MaxLength 10 with 8
			// characters, 3 of them selected, leaves 5, so a 7-character string is cut to 5.
			// Math.Max keeps the cut at zero when the box already holds more than MaxLength.
			int room = m_textBox.MaxLength - (m_textBox.TextLength - m_textBox.SelectionLength);
			if(text.Length > room) text = text.Substring(0, Math.Max(room, 0));
			m_textBox.Paste(text);
			m_textBox.Select(cursor, 0);
		}

		private void mnuContextCopy_Click(object sender, System.EventArgs e)
		{ 
			// While a password character is set, the menu copies nothing.
			if(PasswordChar == 0)
				Clipboard.SetDataObject(this.m_textBox.SelectedText);
		}

		private void mnuContextCut_Click(object sender, System.EventArgs e)
		{
			if(PasswordChar == 0)
			{
				Clipboard.SetDataObject(this.m_textBox.SelectedText);
				ControlPlusData.SendMessage(m_textBox.Handle, ControlPlusData.WM_CLEAR, 0, 0);
			}
		}

		private void mnuContextUndo_Click(object sender, System.EventArgs e)
		{
			this.m_textBox.Undo();
		}

		private void mnuContext_Popup(object sender, System.EventArgs e)
		{
			// Opening the menu moves focus to the inner box, which also clears the prompt through
			// m_textBox_GotFocus before the states below are read.
			if(!this.m_textBox.Focused) this.m_textBox.Focus();
			// Cut and copy need a selection and no password character; delete needs only a
			// selection.
			mnuContextCopy.Enabled = mnuContextCut.Enabled = (PasswordChar == 0) && (this.m_textBox.SelectionLength > 0);
			mnuContextDelete.Enabled = this.m_textBox.SelectionLength > 0;
			IDataObject iData = Clipboard.GetDataObject();
			// Here an empty clipboard gives no data object at all.
			mnuContextPaste.Enabled = iData != null && iData.GetDataPresent(typeof(string));
			mnuContextUndo.Enabled = this.m_textBox.CanUndo;
			// This reads the inner box directly rather than the overridden Text.
			mnuContextSelAll.Enabled = this.m_textBox.Text != string.Empty;
		}
		#endregion

		#region Event Handlers

		private void m_textBox_GotFocus(object sender, System.EventArgs e)
		{
			if(UsePrompt)
			{
				// Turning the prompt off first restores the regular font and the saved colour; the
				// prompt text is removed afterwards.
				UsePrompt = false;
				Text = string.Empty;
			}
			Invalidate();
			// Calling base.OnGotFocus tells GotFocus subscribers of this control without running
			// the override, which only refocuses the inner box.
			base.OnGotFocus(e);
		}

		private void m_textBox_LostFocus(object sender, System.EventArgs e)
		{
			// A user who typed exactly the prompt text also gets the prompt back, and that text is
			// then read as empty.
			if((TextLength == 0) || (Text == TextPrompt))
			{
				UsePrompt = true;
				Text = TextPrompt;
			}
			Invalidate();
			OnLostFocus(e);
		}

		private void m_textBox_TextChanged(object sender, EventArgs e)
		{
			// Re-raising lets handlers on TextBoxPlus see every change to the inner box, including
			// the prompt being put in or taken out.
			OnTextChanged(e);
		}
		
		private void m_textBox_KeyUp(object sender, KeyEventArgs e)
		{
			OnKeyUp(e);
		}

		private void m_textBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			OnKeyPress(e);
		}

		private void m_textBox_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
		}
		
		#region Override ControlEvents
		protected override void OnResize(EventArgs e)
		{
			// Uses the client size: for example, 120x27 gives a right edge at x 119 and a bottom
			// edge at y 26, with two-pixel corner cuts.
			int x = this.ClientSize.Width;
			int y = this.ClientSize.Height;
			this.m_arrBorder = new Point[9] 
			{
				new Point(2, 0),
				new Point(x - 3, 0),
				new Point(x - 1, 2), 
				new Point(x - 1, y - 3),
				new Point(x - 3, y - 1),
				new Point(2, y - 1),
				new Point(0, y - 3),
				new Point(0, 2),
				new Point(2, 0)
			};
			base.OnResize (e);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Pen p;
			try
			{
				g.Clear(BackColor);
		
				// Highlight border
				if (this.m_textBox.Focused) p = ControlPlusData.HighlightPen; else p = ControlPlusData.DrawPen;
        
				// The inner box covers most of the control, so only the 3-pixel frame around it
				// stays visible after clearing and outlining.
				g.DrawLines(p, this.m_arrBorder);
				p.Dispose();
			}
			finally
			{
				if(g != null) g.Dispose();
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Focus given to the wrapper is passed on to the inner box, so typing always lands
			// there.
			m_textBox.Focus();
		}
		protected override void OnParentChanged(EventArgs e)
		{
			// If TextPrompt is still empty at this point, the inner box gets an empty string in
			// prompt styling until TextPrompt is set.
			if(string.IsNullOrEmpty(Text))
			{
				UsePrompt = true;
				Text = TextPrompt;
			}
			base.OnParentChanged (e);
		}
		
		/// <summary>
		/// 백그라운드를 그리지 않는다.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		#endregion
		#endregion
		

		#region Extended Property & Methods

		public override string Text
		{
			get
			{
				// While the prompt shows, callers read an empty string, so prompt text is never
				// returned as user data.
				if (UsePrompt) return string.Empty;
				else
					return this.m_textBox.Text;			
			}
			set
			{
				// A real value ends prompt mode, but the prompt string itself does not, so showing
				// the prompt again keeps its styling.
				if (UsePrompt && !string.IsNullOrEmpty(value) && value != TextPrompt)
				UsePrompt = false;
				
				// Empty text on an unfocused box that has a prompt brings the prompt back. The
				// nested assignment then reaches the else branch, because its value is not empty
				// and equals TextPrompt.
				if(string.IsNullOrEmpty(value) && !m_textBox.Focused && !string.IsNullOrEmpty(textPrompt))
				{
					UsePrompt = true;
					Text = TextPrompt;
				}
				else
					this.m_textBox.Text = value;
			}
		}

		public override Font Font
		{
			get
			{
				// Font and ForeColor live only on the inner box; the border is drawn with
				// ControlPlusData pens, not with ForeColor.
				return m_textBox.Font;
			}
			set
			{
				m_textBox.Font = value;
			}
		}

		public override Color ForeColor
		{
			get
			{
				return m_textBox.ForeColor;
			}
			set
			{
				m_textBox.ForeColor = value;
			}
		}
		
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				// Both use the same colour, so the painted frame and the edit area look like one
				// field.
				base.BackColor = m_textBox.BackColor = value;
			}
		}

		public bool AcceptsReturn
		{
			get
			{
				return this.m_textBox.AcceptsReturn;
			}
			set
			{
				this.m_textBox.AcceptsReturn = value;
			}
		}

		public bool AcceptsTab
		{
			get
			{
				return this.m_textBox.AcceptsTab;
			}
			set
			{
				this.m_textBox.AcceptsTab = value;
			}
		}

		public int MaxLength
		{
			get
			{
				return this.m_textBox.MaxLength;
			}
			set
			{
				this.m_textBox.MaxLength = value;
			}
		}

		public bool HideSelection
		{
			get
			{
				return this.m_textBox.HideSelection;
			}
			set
			{
				this.m_textBox.HideSelection = value;
			}
		}

		public bool Modified
		{
			get
			{
				return this.m_textBox.Modified;
			}
			set
			{
				this.m_textBox.Modified = value;
			}
		}
		public bool Multiline
		{
			get
			{
				return this.m_textBox.Multiline;
			}
			set
			{
				this.m_textBox.Multiline = value;
				// A single-line box kept its one-line height; a multiline one fills the control again.
				this.m_textBox.Bounds = new Rectangle(3, 3, this.Width - 6, this.Height - 7);
			}
		}
		public char PasswordChar
		{
			get
			{
				return this.m_textBox.PasswordChar;
			}
			set
			{
				this.m_textBox.PasswordChar = value;
			}
		}
		public bool ReadOnly
		{
			get
			{
				return this.m_textBox.ReadOnly;
			}
			set
			{
				this.m_textBox.ReadOnly = value;
			}
		}

		public ScrollBars ScrollBars
		{
			get
			{
				return this.m_textBox.ScrollBars;
			}
			set
			{
				this.m_textBox.ScrollBars = value;
			}
		}
		
		public string SelectedText
		{
			get
			{
				return this.m_textBox.SelectedText;
			}
			set
			{
				this.m_textBox.SelectedText = value;
			}
		}
		public int SelectionStart
		{
			get
			{
				return this.m_textBox.SelectionStart;
			}
			set
			{
				this.m_textBox.SelectionStart = value;
			}
		}
		public int SelectionLength
		{
			get
			{
				return this.m_textBox.SelectionLength;
			}
			set
			{
				this.m_textBox.SelectionLength = value;
			}
		}
		public HorizontalAlignment TextAlign
		{
			get
			{
				return this.m_textBox.TextAlign;
			}
			set
			{
				this.m_textBox.TextAlign = value;
			}
		}
		public int TextLength
		{
			get
			{
				return this.m_textBox.TextLength;
			}
		}

		public void ScrollToCaret()
		{
			this.m_textBox.ScrollToCaret();
		}
		public void Select(int start, int length)
		{
			this.m_textBox.Select(start, length);
		}
		public void SelectAll()
		{
			this.m_textBox.SelectAll();
		}

		public string TextPrompt
		{
			get
			{
				return textPrompt;
			}
			set
			{
				textPrompt = value;
				// A new prompt replaces the shown one at once, but only in prompt mode; setting an
				// empty prompt leaves the old prompt text in the box.
				if(UsePrompt && !string.IsNullOrEmpty(textPrompt))
				{
					this.Text = value;			
				}
			}
		}

		private bool UsePrompt
		{
			get
			{
				return usePrompt;
			}

			// Each change rebuilds the font with the same name and size. The foreground colour is
			// saved before turning grey, and only when the prompt was not shown yet, so that
			// clearing the prompt can restore it.
			set
			{
				bool bWasPrompt = this.usePrompt;
				this.usePrompt = value;
			
				if(usePrompt)
				{
					this.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Italic);
					if(!bWasPrompt) this.m_OldForeColor = this.ForeColor;
					this.ForeColor = Color.Gray;
				}
				else
				{
					this.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Regular);
					this.ForeColor = m_OldForeColor;
				}
			}
		}

		#endregion

		#region Implements IControlPlus
		/// <summary>
		/// Kept for IControlPlus; OnPaint here does not read either value.
		/// </summary>
		private bool m_bUseOwnColor = false;
		private Color m_OwnDrawColor = Color.White;

		public Color OwnDrawColor
		{
			get
			{
				return this.m_OwnDrawColor;
			}
			set
			{
				this.m_OwnDrawColor = value;
			}
		}
		public bool UseOwnColor
		{
			get
			{
				return this.m_bUseOwnColor;
			}
			set
			{
				this.m_bUseOwnColor = value;
			}
		}
		#endregion

		#region Private Fields
		private string textPrompt = string.Empty;		
		/// <summary>
		/// The colour restored when the prompt ends; it stays black until the first switch into
		/// prompt mode saves the real one.
		/// </summary>
		private Color m_OldForeColor = Color.Black;
		#endregion
	}
}
