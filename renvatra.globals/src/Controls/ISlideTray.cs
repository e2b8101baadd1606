using System;
using System.Windows;

namespace RENVATRA.Controls
{
	/// <summary>
	/// Renders a tray of slides at a prescriptive SlideWidth using a simple InitialIndex
	/// as a starting point, clicking a slide changes the InitialIndex, and the tray updates
	/// using the base-slide-plus-relative-index formula
	/// </summary>
	public interface ISlideTray : IDisposable
	{
		/// <summary>
		/// Raised when the set of slides or their layout changes, so the tray must re-query
		/// visuals.
		/// </summary>
		event EventHandler SlidesChanged;

		int Count { get; }
		/// <summary>
		/// Base index of the tray; shown slides are this value plus a relative offset.
		/// </summary>
		int InitialIndex { get; }
		double SlideWidth { get; }

		/// <summary>
		/// Gets the visual to display for an absolute index
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		FrameworkElement GetVisualForIndex(int index);
	}
}
