using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTOR.Presentations
{
	/// <summary>
	/// An image placed on a slide: it starts at the slide's width (or its own, if narrower) and
	/// keeps its aspect ratio; it can shrink to fit the space left but cannot be split.
	/// </summary>
	public sealed class ImageRange : IRange
	{
		readonly SlideGroup group;
		readonly ImageSource source;
		double width;
		double height;

		public ImageRange(SlideGroup group, Image image, double width)
		{
			this.group = group;
			this.source = image.Source;
			if (source != null && source.Width > 0 && source.Height > 0)
			{
				this.width = Math.Min(width, source.Width);
				this.height = this.width * source.Height / source.Width;
			}
		}

		public double Height
		{
			get { return height; }
		}

		public bool CanScale(double targetHeight, double maxHeight)
		{
			return height > 0 && maxHeight > 0;
		}

		/// <summary>
		/// Shrinks the image to the target height, or to the maximum height when the target is
		/// less than nothing; the width follows the aspect ratio.
		/// </summary>
		public void Scale(double targetHeight, double maxHeight)
		{
			double newHeight = targetHeight > 0 ? Math.Min(targetHeight, maxHeight) : maxHeight;
			if (newHeight >= height)
				return;
			width = width * newHeight / height;
			height = newHeight;
		}

		public bool CanSplit(double targetHeight, double maxHeight)
		{
			return false;
		}

		public IRange Split(double targetHeight, double maxHeight)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Draws the image centred across the given width.
		/// </summary>
		public void Draw(DrawingContext dc, double top, double width)
		{
			if (source == null || height <= 0)
				return;
			dc.DrawImage(source, new Rect((width - this.width) / 2, top, this.width, height));
		}

		public void Dispose()
		{
		}
	}
}
