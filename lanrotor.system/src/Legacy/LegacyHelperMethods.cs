using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Drawing.Drawing2D;
using RENVATRA;
using RENVATRA.IO;
using RENVATRA.Xml;
using RENVATRA.Data;

namespace LANROTOR.Legacy
{
	/// <summary>
	/// Defines methods that assist the RENVATRA GUI library
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Measures on a memory DC compatible with the screen, so no window handle is needed.
		/// </summary>
		public static SizeF MeasureText( string text, Font font, GraphicsUnit units )
		{
			SizeF result = SizeF.Empty;

			// These GDI methods are used instead of Graphics.FromHwnd(this.Handle)
			IntPtr desktopHdc = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
			using( Graphics g = Graphics.FromHdc(desktopHdc) )
			{
				g.PageUnit = units;
				result = g.MeasureString( text, font );
			}
			NativeMethods.DeleteDC( desktopHdc );

			return result;
		}

		/// <summary>
		/// Creates a rounded rectangle GraphicsPath.
		/// </summary>
		/// <param name="radius">The arc radius of the corners.</param>
		/// <param name="r">The rectangle from which to create the rounded rectangle path.</param>
		public static GraphicsPath CreateRoundRectangle(float radius, RectangleF r)
		{
			// Shrinking by one keeps the right and bottom edges inside the rectangle when the path
			// is drawn with a one-pixel pen.
			r.Height -= 1;
			r.Width -= 1;

			// Corner arcs sit in squares of side d, e.g. radius 4 gives 8x8 squares. The radius
			// should be at most half of the smaller side, or the edges overlap.
			float d = radius * 2.0F;
			GraphicsPath gp = new GraphicsPath();
			gp.AddLine(r.Left+radius, r.Top, r.Right-radius, r.Top);
			gp.AddArc(r.Right-d, r.Top, d, d, 270, 90);
			gp.AddLine(r.Right, r.Top+radius, r.Right, r.Bottom-radius);
			gp.AddArc(r.Right-d, r.Bottom-d, d, d, 0, 90);
			gp.AddLine(r.Right-radius, r.Bottom, r.Left+radius, r.Bottom);
			gp.AddArc(r.Left, r.Bottom-d, d, d, 90, 90);
			gp.AddLine(r.Left, r.Bottom-radius, r.Left, r.Top+radius);
			gp.AddArc(r.Left, r.Top, d, d, 180, 90);
			return gp;
		}

		/// <summary>
		/// Creates a rounded rectangle GraphicsPath.
		/// </summary>
		/// <param name="radius">The arc radius of the corners.</param>
		/// <param name="r">The rectangle from which to create the rounded rectangle path.</param>
		public static GraphicsPath CreateRoundRectangle(int radius, Rectangle r)
		{
			r.Height -= 1;
			r.Width -= 1;

			int d = radius * 2;
			GraphicsPath gp = new GraphicsPath();
			gp.AddLine(r.Left+radius, r.Top, r.Right-radius, r.Top);
			gp.AddArc(r.Right-d, r.Top, d, d, 270, 90);
			gp.AddLine(r.Right, r.Top+radius, r.Right, r.Bottom-radius);
			gp.AddArc(r.Right-d, r.Bottom-d, d, d, 0, 90);
			gp.AddLine(r.Right-radius, r.Bottom, r.Left+radius, r.Bottom);
			gp.AddArc(r.Left, r.Bottom-d, d, d, 90, 90);
			gp.AddLine(r.Left, r.Bottom-radius, r.Left, r.Top+radius);
			gp.AddArc(r.Left, r.Top, d, d, 180, 90);
			return gp;
		}

		public static Image FromResource(Assembly assembly, string resource)
		{
			Image image = null;
			Stream stream = assembly.GetManifestResourceStream(resource);
			if( stream != null )
			{
				// GDI+ needs the image's stream for the image's whole life, so the resource is copied
				// into a memory stream that stays open with the image.
				image = Image.FromStream( new MemoryStream( stream.ReadAllBytes() ) );
				stream.Close();
			}

			return image;
		}

		public static Bitmap LoadIMGtag( string tag )
		{
			return LoadIMGtag( tag, true, true );
		}
		public static Bitmap LoadIMGtag( string tag, bool notPreview, bool expect1bpp )
		{
			// The other two parameters are not used in this method. A missing file raises a plain
			// Exception rather than FileNotFoundException.
			string path = GetPathFromIMGtag( tag, notPreview );

			if( !File.Exists(path) )
				throw new Exception( "Bitmap not found" );

			return new Bitmap( path );
		}

		public static string GetPathFromIMGtag( string tag, bool notPreview )
		{
			// The match is case-sensitive: an uppercase SRC with a double quote is required, and
			// the path runs up to the next quote.
			int startPath = tag.IndexOf("SRC=\"");
			if( startPath == -1 )
			{
				if( !tag.StartsWith("<IMG") )
					throw new ArgumentException( "'tag' is not an <IMG> tag" );
				else
					throw new ArgumentException( "Could not find SRC attribute in <IMG> tag" );
			}
			startPath += 5;
			int length = tag.IndexOf( "\"", startPath ) - startPath;
			string relativePath = tag.Substring( startPath, length );
			string path = PathUtilities.URLToPath(relativePath).ToLower();
			if( notPreview )
				path = path.Replace( "_preview", "" );

			return path;
		}

		public static bool IsTagValid(string tag)
		{
			return tag != null && tag.Length > 2 && tag.StartsWith("<") && tag.EndsWith(">");
		}

		public static Size GetSizeOfBitmapForScreen( Bitmap bitmap )
		{
			PointF screenDpi = new PointF(ScreenResolution.Horizontal, ScreenResolution.Vertical);
			PointF bitmapDpi = new PointF(bitmap.HorizontalResolution, bitmap.VerticalResolution);

			Size size = new Size(bitmap.Width, bitmap.Height);

			if( screenDpi.X != bitmapDpi.X || screenDpi.Y != bitmapDpi.Y )
			{
				// Scales pixel size by screen DPI over bitmap DPI, e.g. a 300-pixel-wide image at
				// 300 dpi is 96 pixels wide on a 96 dpi screen.
				size.Width  = (int) Math.Round(size.Width  * (screenDpi.X / bitmapDpi.X));
				size.Height = (int) Math.Round(size.Height * (screenDpi.Y / bitmapDpi.Y));
			}

			return size;
		}
	}

	public static class ScreenResolution
	{
		/// <summary>
		/// Horizontal dpi under the current Windows resolution setting
		/// </summary>
		public static float Horizontal
		{
			get { return size.Width; }
		}

		/// <summary>
		/// Vertical dpi under the current Windows resolution setting
		/// </summary>
		public static float Vertical
		{
			get { return size.Height; }
		}

		/// <summary>
		/// Screen dpi under the current Windows resolution setting
		/// </summary>
		private static SizeF size
		{
			get
			{
				// The DPI is read once and cached for the life of the process, so later DPI
				// changes are not seen.
				if( _size == SizeF.Empty )
				{
					// These GDI methods are used instead of Graphics.FromHwnd()
					IntPtr desktopHdc = NativeMethods.CreateCompatibleDC(IntPtr.Zero);
					using( Graphics g = Graphics.FromHdc(desktopHdc) )
					{
						_size = new SizeF(g.DpiX, g.DpiY);
					}
					NativeMethods.DeleteDC( desktopHdc );
				}
				return _size;
			}
		}

		private static SizeF _size = SizeF.Empty;
	}
}
