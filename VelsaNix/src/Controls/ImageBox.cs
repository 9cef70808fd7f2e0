/*
 * Draws small images at signed offsets from the centre of the control, using packed integers given
 * through setImageItems. OnPaint decodes each entry into X and Y offsets and an image id, then
 * fetches that image from ImageManager. It draws the image with the colour of its top-left pixel
 * made transparent, then outlines the control. getImage renders the same kind of entries onto a
 * fixed 50 by 120 bitmap, taking entry 0 as the background colour and drawing entries from index 3
 * on.
 */
namespace VelsaNix.Controls
{
	using System;
	using System.Drawing;
	using GDIPlusLib.OpenNetCF;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;

	using VelsaNix.Utilities;

	public class ImageBox : System.Windows.Forms.Control
	{
		private Image image;
		private int preferW;
		private int preferH;
		public bool paintBorder=true;
		private int tabBelongTo;
		/// <summary>
		/// Each entry packs a signed X offset in bits 24–31, a signed Y offset in bits 16–23 and a
		/// signed image id in bits 0–15.
		/// </summary>
		private int[] imgItems=null;

		#region Default Methods
		public ImageBox()
		{
		}
		

		/// <summary>
		/// Sets the control's size directly; the preferW and preferH fields are not assigned.
		/// </summary>
		public void setPreferSize(int preferW, int preferH)
		{
			this.Width = preferW;
			this.Height = preferH;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;


			if(imgItems!=null)
			{
				for(int i = 0; i < imgItems.Length; i++)
				{
					int addX = imgItems[i]>>(8+16);
					// Arithmetic shifts keep the sign, so 0x05FE0007 gives addX 5, addY -2 and
					// imageId 7.
					int addY = (imgItems[i] << 8)>>(8+16);
					short imageId = (short)((imgItems[i] << 16)>>16);

					Image image = ImageManager.getImage(imageId);
					// Entries with a negative id are skipped.
					if(imageId < 0)
						continue;
					Bitmap temp = new Bitmap(image);
					if(image != null)
					{
						// Images equal to ImageManager.defaultImage are not drawn.
						if(image.Equals(ImageManager.defaultImage))
							continue;
						ImageAttributes am = new ImageAttributes();
						// This pixel's colour becomes the transparent key for the whole image.
						Color key = temp.GetPixel(0, 0);
        
						// The image's top-left corner sits at the centre of the client area
						// plus the offset. A control 33 wide gives (32>>1) = 16.
						Rectangle r = new Rectangle(this.ClientRectangle.X + ((this.ClientRectangle.Width - 1) >> 1) + addX, 
							this.ClientRectangle.Y + ((this.ClientRectangle.Height - 1) >> 1) + addY, 
							image.Width, 
							image.Height);
        
						am.SetColorKey(key, key);
						g.DrawImage(
							image, 
							r, 
							0, 0, 
							image.Width, 
							image.Height, 
							GraphicsUnit.Pixel, 
							am);
					}
				}
			}

			if(this.paintBorder)
			{
				// The table holds RGB values; the device draws them opaque, so the alpha is set here.
				g.DrawRectangle(new Pen(Color.FromArgb(255, Color.FromArgb(ColorTable.buttonBorder_method()))), 
					this.ClientRectangle.X, 
					this.ClientRectangle.Y, 
					this.ClientRectangle.Width - 1, 
					this.ClientRectangle.Height - 1);
			}
			base.OnPaint(e);
		}

		#endregion

		public Image getImage()
		{
			Image image = new Bitmap(50, 120);
			Graphics g = Graphics.FromImage(image);
			bool hasImage = false;


			if(imgItems!=null)
			{
				// Entry 0 is read as a full ARGB colour, alpha included, and entries 1 and 2 are
				// not drawn.
				g.FillRectangle(new SolidBrush(Color.FromArgb(imgItems[0])), 0, 0, image.Width, image.Height);
				g.DrawRectangle(new Pen(Color.Gray), 0, 0, image.Width - 1, image.Height);
				for(int i = 3; i < imgItems.Length; i++)
				{
					int addX = imgItems[i]>>(8+16);
					int addY = (imgItems[i] << 8)>>(8+16);
					short imageId = (short)((imgItems[i] << 16)>>16);

					Image itemImage = ImageManager.getImage(imageId);
					Bitmap temp = new Bitmap(itemImage);
					if(itemImage != null)
					{
						if(itemImage.Equals(ImageManager.defaultImage))
							continue;
						ImageAttributes am = new ImageAttributes();
						Color key = temp.GetPixel(0, 0);
					        
						Rectangle r = new Rectangle(((image.Width - 1) >> 1) + addX, 
							((image.Height - 1) >> 1) + addY, 
							itemImage.Width, 
							itemImage.Height);
					        
						am.SetColorKey(key, key);
						g.DrawImage(
							itemImage, 
							r, 
							0, 0, 
							itemImage.Width, 
							itemImage.Height, 
							GraphicsUnit.Pixel, 
							am);
					}
				}
			}
			// The caller owns the returned bitmap.
			g.Dispose();
			return image;
		}

		public void setImage(Image i)
		{
			image = i;
		}


		public void setImageItems(int[] imageItems)
		{
			this.imgItems = imageItems;
		}

		#region Destructors
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
	}
}
