using System;
using System.Drawing;
using System.Windows.Forms;

namespace GDIPlusLib.ControlPlus
{
	/// <summary>
	/// A picture box whose image is drawn over its parent's background: with a transparent
	/// BackColor the parent shows through around and under the image.
	/// </summary>
	public class PictureBoxEx : PictureBox
	{
		public PictureBoxEx()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.SizeMode = PictureBoxSizeMode.StretchImage;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (this.BackColor.A < 255 && this.Parent != null)
			{
				// Paint the parent's colour and background image where this box sits.
				using (SolidBrush br = new SolidBrush(this.Parent.BackColor))
					e.Graphics.FillRectangle(br, this.ClientRectangle);
				if (this.Parent.BackgroundImage != null)
					e.Graphics.DrawImage(this.Parent.BackgroundImage, new Rectangle(-this.Left, -this.Top, this.Parent.BackgroundImage.Width, this.Parent.BackgroundImage.Height));
				return;
			}
			base.OnPaintBackground(e);
		}
	}
}
