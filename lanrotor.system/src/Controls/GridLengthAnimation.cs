using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace LANROTOR.Controls
{
    /// <summary>
    /// Animates a GridLength between two values.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// The property name for this animation.
        /// </summary>
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From",
          typeof(GridLength),
          typeof(GridLengthAnimation));
        /// <summary>
        /// The property name for this animation.
        /// </summary>
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To",
          typeof(GridLength),
          typeof(GridLengthAnimation));

        public override System.Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// Required by Freezable so that clones of the timeline are GridLengthAnimation instances.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>
        /// The property from which to animate.
        /// </summary>
        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        /// <summary>
        /// The property to which to animate, i.e. what your grid length will be!
        /// </summary>
        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        #region AnimationTimeline Overrides
        // Gets the current value for the animator
        public override object GetCurrentValue(
          object defaultOriginValue,
          object defaultDestinationValue,
          AnimationClock animationClock)
        {
            // Uses only From and To, ignoring the default origin and destination. It returns a
            // pixel GridLength, so star or auto units are dropped.
            double from, to, old = ((GridLength)GetValue(FromProperty)).Value;
            from = old;
            to = ((GridLength)GetValue(ToProperty)).Value;
            // Either branch interpolates linearly from From to To. For example, From 200 and To 50
            // at progress 0.4 yield 0.6 × 150 + 50 = 140.
            if (from > to)
            {
                return new GridLength((1.0d - animationClock.CurrentProgress.Value) * (from - to) + to);
            }
            else
            {
                return new GridLength(animationClock.CurrentProgress.Value * (to - from) + from);
            }
        }
        #endregion
    }
}
