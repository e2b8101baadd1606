/*
 * Adapts a service element's slide group to ISlideTray and draws each slide as a bordered
 * thumbnail. The constructor builds the group from the element. The tray relays the group's
 * SlidesChanged event after recomputing the thumbnail size, and Dispose removes that subscription.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using RENVATRA.Controls;
using LANROTOR.Data;
using LANROTOR.Presentations;

namespace LANROTOR.Controls
{
	public class ServiceElementSlideTray : ISlideTray
	{
		#region Constants

		/// <summary>
		/// Thumbnail height in device-independent units; the width follows the slides' aspect
		/// ratio, e.g. 60 × 16/9 ≈ 106.7.
		/// </summary>
		private const double NaturalHeight = 60;

		#endregion

		#region Fields

		readonly ServiceElement serviceElement;
		ServiceElementSlideGroup slideGroup;
		Size thumbnailSize;

		#endregion

		#region Constructors

		public ServiceElementSlideTray(ServiceElement serviceElement)
		{
			this.serviceElement = serviceElement;

			this.slideGroup = new ServiceElementSlideGroup(serviceElement);
			this.slideGroup.SlidesChanged += slideGroup_SlidesChanged;
			this.thumbnailSize = new Size(NaturalHeight * slideGroup.AspectRatio, NaturalHeight);
		}

		#endregion

		#region Events

		public event EventHandler SlidesChanged;

		#endregion

		#region Properties

		public ServiceElementSlideGroup ServiceElementSlideGroup
		{
			get { return slideGroup; }
		}

		#endregion
	
		#region ISlideTray Members

		public int Count
		{
			get { return slideGroup.Count; }
		}

		public int InitialIndex
		{
			get { return 0; }
		}

		public double SlideWidth
		{
			get { return thumbnailSize.Width; }
		}

		/// <summary>
		/// Each call builds a new rectangle painted with a VisualBrush of the slide, so the
		/// thumbnail shows the slide's current appearance.
		/// </summary>
		public FrameworkElement GetVisualForIndex(int index)
		{
			var rect = new Rectangle();
			var slide = GetSlideForIndex(index);

			rect.SnapsToDevicePixels = true;
			rect.Height = NaturalHeight;
			rect.Width = thumbnailSize.Width;
			rect.Fill = new VisualBrush(slide);
			rect.Stroke = Brushes.Black;
			rect.StrokeThickness = 1;

			return rect;
		}

		/// <summary>
		/// Out-of-range indices return null instead of throwing; on an empty group this is true of
		/// every index.
		/// </summary>
		public Slide GetSlideForIndex(int index)
		{
			if (index < 0 || index >= this.Count)
			{
				return null;
			}
			else
			{
				return slideGroup[index];
			}
		}

		/// <summary>
		/// Stops following the element's slides, so the tray no longer raises SlidesChanged.
		/// </summary>
		public void Dispose()
		{
			this.slideGroup.SlidesChanged -= slideGroup_SlidesChanged;
		}

		#endregion

		#region Event Handlers

		private void slideGroup_SlidesChanged(object sender, EventArgs e)
		{
			// Recomputed because the new slides may have a different aspect ratio.
			this.thumbnailSize = new Size(NaturalHeight * slideGroup.AspectRatio, NaturalHeight);

			if (this.SlidesChanged != null)
			{
				this.SlidesChanged(this, e);
			}
		}

		#endregion
	}
}
