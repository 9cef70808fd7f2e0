using System;
using System.Drawing;

namespace GDIPlusLib.OpenNetCF.Windows.Forms
{
	/// <summary>
	/// A film strip: one image holding frames of equal width side by side.
	/// </summary>
	public static class ImageStrip
	{
		/// <summary>
		/// The number of whole frames in the strip (at least 1 for a non-empty image).
		/// </summary>
		public static int FrameCount(Image strip, int frameWidth)
		{
			if (strip == null) return 0;
			if (frameWidth <= 0 || frameWidth >= strip.Width) return 1;
			return strip.Width / frameWidth;
		}

		/// <summary>
		/// The source rectangle of a frame inside the strip.
		/// </summary>
		public static Rectangle FrameBounds(Image strip, int frameWidth, int frame)
		{
			int width = frameWidth <= 0 || frameWidth > strip.Width ? strip.Width : frameWidth;
			return new Rectangle(frame * width, 0, width, strip.Height);
		}
	}
}
