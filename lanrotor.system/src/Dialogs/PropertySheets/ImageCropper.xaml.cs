/*
 * Lets the user crop a one-bit indexed bitmap by dragging four lines over its preview. Setting
 * Image stores the bitmap, proposes lines that trim transparent edges, and places the line
 * controls. The Image getter returns a CroppedBitmap built from the lines, cached until a line
 * moves or a new bitmap is set. Lines are kept in pixel coordinates and converted whenever they
 * are drawn, hit-tested or dragged, using the ratio of the bitmap's pixel size to the image
 * control's actual size.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANROTOR.Dialogs.PropertySheets {
	/// <summary>
	/// Interaction logic for ImageCropper.xaml
	/// </summary>
	public partial class ImageCropper {
		public ImageCropper() {
			this.InitializeComponent();
		}

		private struct Int32Point {
			public int X { get; set; }
			public int Y { get; set; }
		}

		private struct DoubleCropLines {
			public double Left { get; set; }
			public double Top { get; set; }
			public double Right { get; set; }
			public double Bottom { get; set; }
			public double GetWidth() { return this.Right - this.Left; }
			public double GetHeight() { return this.Bottom - this.Top; }
		}

		private struct Int32CropLines {
			public int Left { get; set; }
			public int Top { get; set; }
			public int Right { get; set; }
			public int Bottom { get; set; }
			public int GetWidth() { return this.Right - this.Left; }
			public int GetHeight() { return this.Bottom - this.Top; }
		}
		
		private enum CropLine {
			Left,
			Top,
			Right,
			Bottom,
			None
		}

		private const double CutMargin = 4;
		private BitmapSource originalBitmap;
		private Int32CropLines cropLines;

		private BitmapSource cachedResult;
		public BitmapSource Image {
			get {
				if (this.cachedResult == null) {
					// Min and Abs keep the rectangle valid even when a line has been dragged past
					// its opposite; for example, Left 50 and Right 20 give X 20 and Width 30.
					Int32Rect r = new Int32Rect();
					r.X = Math.Min(this.cropLines.Left, this.cropLines.Right);
					r.Y = Math.Min(this.cropLines.Top, this.cropLines.Bottom);
					r.Width = Math.Abs(this.cropLines.GetWidth());
					r.Height = Math.Abs(this.cropLines.GetHeight());
					this.cachedResult = new CroppedBitmap(this.originalBitmap, r);
				}
				return this.cachedResult;
			}
			set {
				if (value.Format != PixelFormats.Indexed1) {
					throw new ArgumentException();
				}
				// Setting the same bitmap again keeps the current lines and cached crop.
				if (this.originalBitmap != value) {
					this.cachedResult = null;
					this.originalBitmap = value;
					this.image.Source = this.originalBitmap;
					this.cropLines = this.SuggestCropLines(value);
					this.RefreshCropLines();
				}
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
			base.OnRenderSizeChanged(sizeInfo);
			// Lines are stored in pixels, so a new rendered size needs them rescaled to the
			// displayed image. Before an image is set there are no lines to place.
			if (this.originalBitmap != null)
				this.RefreshCropLines();
		}

		private Int32CropLines SuggestCropLines(BitmapSource bitmap) {
			// Right and Bottom start at the last pixel index. Each loop moves one edge inward
			// while that row or column of pixels is transparent.
			Int32CropLines c = new Int32CropLines();
			c.Left = 0;
			c.Top = 0;
			c.Right = bitmap.PixelWidth - 1;
			c.Bottom = bitmap.PixelHeight - 1;
			int stride;
			byte[] pixels = bitmap.GetPixels(out stride);
			// Each loop stops at the opposite edge, so an image with no visible pixel ends with
			// the lines meeting there.
			while (c.Left < c.Right && pixels.IsColumnTransparent(stride, c.Left)) {
				c.Left++;
			}
			while (c.Top < c.Bottom && pixels.IsRowTransparent(stride, bitmap.PixelWidth, c.Top)) {
				c.Top++;
			}
			while (c.Right > c.Left && pixels.IsColumnTransparent(stride, c.Right)) {
				c.Right--;
			}
			while (c.Bottom > c.Top && pixels.IsRowTransparent(stride, bitmap.PixelWidth, c.Bottom)) {
				c.Bottom--;
			}
			return c;
		}

		private void RefreshCropLines() {
			DoubleCropLines cl = this.GetCropLinesInWpfSpace(this.cropLines);
			this.left.X1 = this.left.X2 = cl.Left;
			this.top.Y1 = this.top.Y2 = cl.Top;
			this.right.X1 = this.right.X2 = cl.Right;
			this.bottom.Y1 = this.bottom.Y2 = cl.Bottom;
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			Point cursor = Mouse.GetPosition(this.image);
			CropLine cl = this.GetLineFromPoint(cursor);
			if (e.LeftButton == MouseButtonState.Pressed) {
				if (cl != CropLine.None) {
					// The CropLine value itself is the drag data, which OnDragOver reads back to
					// know which line to move.
					DragDrop.DoDragDrop(this, cl, DragDropEffects.Move);
				}
			} else {
				// Without a pressed button, the cursor only shows which way the line under it can
				// move.
				switch (cl) {
					case CropLine.Left:
					case CropLine.Right:
						this.Cursor = Cursors.SizeWE;
						break;
					case CropLine.Top:
					case CropLine.Bottom:
						this.Cursor = Cursors.SizeNS;
						break;
					default:
						this.Cursor = null;
						break;
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnDragOver(DragEventArgs e) {
			if (!e.Data.GetDataPresent(typeof(CropLine))) {
				e.Effects = DragDropEffects.None;
			} else {
				CropLine cl = (CropLine)e.Data.GetData(typeof(CropLine));
				Point cursor = e.GetPosition(this.image);
				// The drag position is converted to pixels by truncating toward zero; for example,
				// with a 200-pixel-wide bitmap shown 100 units wide, a cursor at X 61.3 gives
				// pixel 122.
				Int32Point point = this.GetPointInPixelSpace(cursor);
				switch (cl) {
					case CropLine.Left:
						// Every line is clamped between 0 and the pixel width or height, one past
						// the last index.
						this.cropLines.Left = Math.Min(Math.Max(point.X, 0), this.originalBitmap.PixelWidth);
						// Clearing the cached crop makes the next Image read rebuild it from the
						// moved line.
						this.cachedResult = null;
						break;
					case CropLine.Top:
						this.cropLines.Top = Math.Min(Math.Max(point.Y, 0), this.originalBitmap.PixelHeight);
						this.cachedResult = null;
						break;
					case CropLine.Right:
						this.cropLines.Right = Math.Max(Math.Min(point.X, this.originalBitmap.PixelWidth), 0);
						this.cachedResult = null;
						break;
					case CropLine.Bottom:
						this.cropLines.Bottom = Math.Max(Math.Min(point.Y, this.originalBitmap.PixelHeight), 0);
						this.cachedResult = null;
						break;
				}
				this.RefreshCropLines();
			}
			base.OnDragOver(e);
		}

		private CropLine GetLineFromPoint(Point cursor) {
			DoubleCropLines cl = this.GetCropLinesInWpfSpace(this.cropLines);
			// A line is hit when the cursor is strictly within CutMargin units of it. Lines are
			// tested in the order Left, Top, Right, Bottom, so where two are that close the
			// earlier one wins.
			if ((cursor.X - CutMargin < cl.Left) && (cursor.X + CutMargin > cl.Left)) {
				return CropLine.Left;
			}
			if ((cursor.Y - CutMargin < cl.Top) && (cursor.Y + CutMargin > cl.Top)) {
				return CropLine.Top;
			}
			if ((cursor.X - CutMargin < cl.Right) && (cursor.X + CutMargin > cl.Right)) {
				return CropLine.Right;
			}
			if ((cursor.Y - CutMargin < cl.Bottom) && (cursor.Y + CutMargin > cl.Bottom)) {
				return CropLine.Bottom;
			}
			return CropLine.None;
		}

		private Int32CropLines GetCropLinesInPixelSpace(DoubleCropLines cropLines) {
			// Converts WPF lengths to pixels by multiplying by pixels per rendered unit and
			// truncating, the inverse of GetCropLinesInWpfSpace up to rounding.
			double factorX = this.originalBitmap.PixelWidth / this.image.ActualWidth;
			double factorY = this.originalBitmap.PixelHeight / this.image.ActualHeight;
			Int32CropLines ret = new Int32CropLines();
			ret.Left = (int)(cropLines.Left * factorX);
			ret.Top = (int)(cropLines.Top * factorY);
			ret.Right = (int)(cropLines.Right * factorX);
			ret.Bottom = (int)(cropLines.Bottom * factorY);
			return ret;
		}

		private DoubleCropLines GetCropLinesInWpfSpace(Int32CropLines cropLines) {
			// Scales pixel lines to the image control's rendered size; for example, a 200-pixel
			// width shown 100 units wide gives a factor of 0.5, so pixel 120 maps to 60.
			double factorX = this.image.ActualWidth / this.originalBitmap.PixelWidth;
			double factorY = this.image.ActualHeight / this.originalBitmap.PixelHeight;
			DoubleCropLines ret = new DoubleCropLines();
			ret.Left = cropLines.Left * factorX;
			ret.Top = cropLines.Top * factorY;
			ret.Right = cropLines.Right * factorX;
			ret.Bottom = cropLines.Bottom * factorY;
			return ret;
		}

		private Int32Point GetPointInPixelSpace(Point p) {
			// Uses the same scaling as GetCropLinesInPixelSpace, applied to a single point.
			double factorX = this.originalBitmap.PixelWidth / this.image.ActualWidth;
			double factorY = this.originalBitmap.PixelHeight / this.image.ActualHeight;
			Int32Point ret = new Int32Point();
			ret.X = (int)(p.X * factorX);
			ret.Y = (int)(p.Y * factorY);
			return ret;
		}

	}
}
