/*
 * Disposable block of drawable content with a height. Scale and Split each have a matching Can
 * check against target and maximum heights, and Draw paints it at a top offset and width.
 */
#region

using System;
using System.Windows.Media;

#endregion

namespace LANROTOR.Presentations
{
	public interface IRange : IDisposable
	{
		double Height { get; }

		bool CanScale(double targetHeight, double maxHeight);

		void Scale(double targetHeight, double maxHeight);

		bool CanSplit(double targetHeight, double maxHeight);

		IRange Split(double targetHeight, double maxHeight);

		void Draw(DrawingContext dc, double top, double width);
	}
}
