/*
 * Describes a range that takes no height, draws nothing and has nothing to release. CanScale and
 * CanSplit both return false, while Scale and Split throw NotSupportedException, so callers must
 * check the Can methods first.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace LANROTOR.Presentations
{
	public class SlideBreakRange : IRange, IDisposable
	{
		public void Dispose()
		{
		}
		public double Height
		{
			get { return 0.0; }
		}
		public bool CanScale(double targetHeight, double maxHeight)
		{
			return false;
		}
		public bool CanSplit(double targetHeight, double maxHeight)
		{
			return false;
		}
		public void Draw(DrawingContext dc, double top, double width)
		{
		}
		public void Scale(double targetHeight, double maxHeight)
		{
			throw new NotSupportedException();
		}
		public IRange Split(double targetHeight, double maxHeight)
		{
			throw new NotSupportedException();
		}
	}
}
