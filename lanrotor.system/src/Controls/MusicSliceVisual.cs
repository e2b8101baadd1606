/*
 * A WPF control that displays one music slice. The constructor stores the slice and copies its
 * bitmap into the ImageSource dependency property. Three boolean dependency properties, all false
 * by default, carry hover, selection and mark state that a style can bind to. The slice itself is
 * exposed read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENVATRA.Imaging;

namespace LANROTOR.Controls
{
	/// <summary>
    /// Exterior visual for a music slice. This must be 
    /// publicly accessable for xaml binding.
	/// </summary>
	public class MusicSliceVisual : Control
	{
        #region DependencyProperty Declarations
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(MusicSliceVisual));
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.Register("IsHovered", typeof(bool), typeof(MusicSliceVisual), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(MusicSliceVisual), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsMarkedProperty = DependencyProperty.Register("IsMarked", typeof(bool), typeof(MusicSliceVisual), new FrameworkPropertyMetadata(false)); 
        #endregion

        static MusicSliceVisual()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // instead of using Control's, so the control's appearance comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MusicSliceVisual), new FrameworkPropertyMetadata(typeof(MusicSliceVisual)));
        }

        private Data.MusicSlice slice;

        public MusicSliceVisual(Data.MusicSlice slice)
		{
            this.slice = slice;

            // The image is read from the slice only here, at construction.
            this.SetValue(ImageSourceProperty, slice.Bitmap);
        }

		#region Public Properties
        public bool IsHovered
        {
            get { return ((bool)GetValue(IsHoveredProperty)); }
            set { SetValue(IsHoveredProperty, value); }
        }

        public bool IsSelected
        {
            get { return ((bool)GetValue(IsSelectedProperty)); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsMarked
        {
            get { return ((bool)GetValue(IsMarkedProperty)); }
            set { SetValue(IsMarkedProperty, value); }
        }

		public Data.MusicSlice MusicSlice
		{
			get
			{
				return slice;
			}
		}
		#endregion
	}
}
