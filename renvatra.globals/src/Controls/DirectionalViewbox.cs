/*
 * Lays out one child like a Viewbox but lets the scaling be tied to a single axis. The child sits
 * inside a ContainerVisual that is created on first use and is the control's only visual child.
 * MeasureOverride and ArrangeOverride both call ComputeScaleFactor, which returns a scale for each
 * axis and, through its ref argument, may lengthen the child's size on the axis that is not
 * scaled. Measure uses that result to report a desired size. Arrange turns the scales into a
 * ScaleTransform on the container and arranges the child at the lengthened, unscaled size, so that
 * once scaled the child spans the box. Changing StretchDimensions or
 * ConstrainDimensionsInScaleDirection triggers a new measure pass.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Baml2006;

namespace RENVATRA.Controls
{
    /// <summary>
    /// <para>
    /// A <see cref="Viewbox"/> with a StretchDirection="Both" can upscale or downscale a given content. This DirectionalViewbox shows the
    /// upscaling or downscaling in the given direction only.
    /// </para>
    /// <para>
    /// The StretchDimensions property specifies the stretch dimension.<br></br>
    /// StretchDimensions=Vertical: The horizontal height is taken from the content.<br></br>
    /// StretchDimensions=Horizontal: The vertical height is taken from the content.<br></br>
    /// StretchDimensions=Both: A <see cref="Viewbox"/> with StretchDirection="Both". Has the same effect as setting the Viewbox.StretchDirection="Both" property .
    /// </para>
    /// <para>
    /// The ConstrainDimensionsInScaleDirection property specifies how the DirectionalViewbox calculate its desired size if a size in the scale
    /// direction is given. The default is True.<br></br>
    /// If set to True the wrong side is ignored. If set to False the wrong side has priority when properly measured.
    /// </para>
    /// </summary>
    public class DirectionalViewbox : Viewbox
    {
        /// <summary>
        /// Runs once for the type before any instance exists, so the static readonly property
        /// fields declared at the end of the class are set before any getter or setter reads them.
        /// </summary>
        static DirectionalViewbox()
        {
            StretchDirectionProperty.AddOwner(typeof(DirectionalViewbox));
            StretchProperty.AddOwner(typeof(DirectionalViewbox));

            // Defaults to true, so by default the child is measured with the scaled axis, or both
            // axes for Both, left unbounded.
            ConstrainDimensionsInScaleDirectionProperty
                = DependencyProperty.Register("ConstrainDimensionsInScaleDirection", typeof(bool), typeof(DirectionalViewbox),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure), null);

            // Defaults to Both, and ValidateStretchDimensionsValue refuses any value that is not
            // one of the three named members.
            StretchDimensionsProperty
                = DependencyProperty.Register("StretchDimensions", typeof(StretchDimensions), typeof(DirectionalViewbox),
                new FrameworkPropertyMetadata(StretchDimensions.Both, FrameworkPropertyMetadataOptions.AffectsMeasure),
                new ValidateValueCallback(ValidateStretchDimensionsValue));
        }

        #region Public Properties

        public bool ConstrainDimensionsInScaleDirection
        {
            get { return (bool)GetValue(ConstrainDimensionsInScaleDirectionProperty); }
            set { SetValue(ConstrainDimensionsInScaleDirectionProperty, value); }
        }
        public StretchDimensions StretchDimensions
        {
            get { return (StretchDimensions)GetValue(StretchDimensionsProperty); }
            set { SetValue(StretchDimensionsProperty, value); }
        }
        /// <summary>
        /// MyBaseChild
        /// </summary>
        public override UIElement Child
        {
            get
            {
                return InternalChild;
            }
            set
            {
                // Keeps the logical tree and the visual container in step: the old child leaves
                // the logical tree before the new one joins, then InternalChild swaps the visual
                // and a new measure pass is requested; assigning the current child again does
                // nothing.
                UIElement oldChild = InternalChild;
                if (oldChild != value)
                {
                    RemoveLogicalChild(oldChild);
                    if (value != null)
                    {
                        AddLogicalChild(value);
                    }
                    InternalChild = value;
                    InvalidateMeasure();
                }
            }
        }

        #endregion Public Properties

        #region Protected Methods
        /// <summary>
        /// ArrangeOverride
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = InternalChild;
            // Starts as the offered size, which is what gets returned when there is no child.
            Size resultSize = new Size(arrangeSize.Width, arrangeSize.Height);
            StretchDimensions stretchDimensions = this.StretchDimensions;
            StretchDirection stretchDirection = this.StretchDirection;
            Stretch stretch = this.Stretch;

            if (child != null)
            {
                // This is a copy, and ComputeScaleFactor may lengthen it on the unscaled axis; the
                // lengthened size is what the child is arranged at.
                Size childSize = child.DesiredSize;
                Size scale = ComputeScaleFactor(arrangeSize, ref childSize, stretch, stretchDirection, stretchDimensions);
                // The transform is placed on the container, so the child is arranged in unscaled
                // coordinates and scaled as a whole; a fresh transform replaces the old one on
                // every arrange.
                this.InternalTransform = new ScaleTransform(scale.Width, scale.Height);

                // The returned size is the scaled content, which can exceed arrangeSize under
                // UniformToFill.
                resultSize.Width = scale.Width * childSize.Width;
                resultSize.Height = scale.Height * childSize.Height;

                Rect rect = new Rect(0, 0, childSize.Width, childSize.Height);

                // Example with Both, arrange 200×100 and a 50×20 child: the scales are 4 and 5,
                // and the larger, 5, is used, giving 250×100. Then rect.X = (200 − 250) / 2 / 5 =
                // −5, which after scaling moves the child 25 px left and splits the overflow
                // evenly; the offset is divided by the scale because the child is in unscaled
                // coordinates.
                if (stretch == Stretch.UniformToFill)
                {
                    // center the content into the viewbox
                    rect.X = (arrangeSize.Width - resultSize.Width) / 2.0 / scale.Width;
                    rect.Y = (arrangeSize.Height - resultSize.Height) / 2.0 / scale.Height;
                }

                child.Arrange(rect);
            }
            return resultSize;
        }
        /// <summary>
        /// MeasureOverride
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = InternalChild;
            // With no child the desired size stays 0×0.
            Size resultSize = new Size();
            StretchDimensions stretchDimensions = this.StretchDimensions;

            if (child != null)
            {
                // Measure child length
                Size childConstraint = new Size(constraint.Width, constraint.Height);

                // An unbounded axis lets the child report its natural length there, which
                // ComputeScaleFactor then scales; with the flag false the child is measured within
                // the offered size on both axes.
                if (ConstrainDimensionsInScaleDirection)
                {
                    // Both matches each check, so Both frees the width and the height.
                    if (stretchDimensions == StretchDimensions.Both || stretchDimensions == StretchDimensions.Horizontal)
                    {
                        childConstraint.Width = double.PositiveInfinity;
                    }
                    if (stretchDimensions == StretchDimensions.Both || stretchDimensions == StretchDimensions.Vertical)
                    {
                        childConstraint.Height = double.PositiveInfinity;
                    }
                }
                child.Measure(childConstraint);

                Size childSize = child.DesiredSize;
                // Scales are computed against the original constraint, not childConstraint.
                // Example: Horizontal, Uniform, constraint 200×100, child 50×20 gives scaleX 4 and
                // scaleY 5; since 20 × 4 = 80 fits, both become 4, the height is lengthened to 100
                // / 4 = 25, and the result is 200×100.
                Size scale = ComputeScaleFactor(constraint, ref childSize, this.Stretch, this.StretchDirection, stretchDimensions);
                // ComputeScaleFactor fills the free axis from the offered length; when that length is
                // infinite the child's own length is kept, since a measure result must be finite.
                if (double.IsPositiveInfinity(childSize.Width))
                {
                    childSize.Width = child.DesiredSize.Width;
                }
                if (double.IsPositiveInfinity(childSize.Height))
                {
                    childSize.Height = child.DesiredSize.Height;
                }
                resultSize.Width = scale.Width * childSize.Width;
                resultSize.Height = scale.Height * childSize.Height;

                // On the axis that is not stretched, the box claims the whole offered length; if
                // that length is infinite the scaled content length is kept.
                if (stretchDimensions == StretchDimensions.Vertical && !double.IsPositiveInfinity(constraint.Width))
                {
                    resultSize.Width = constraint.Width;
                }

                if (stretchDimensions == StretchDimensions.Horizontal && !double.IsPositiveInfinity(constraint.Height))
                {
                    resultSize.Height = constraint.Height;
                }
            }
            return resultSize;
        }
        /// <summary>
        /// ComputeScaleFactor
        /// </summary>
        internal static Size ComputeScaleFactor(Size availableSize, ref Size contentSize, Stretch stretch, StretchDirection stretchDirection, StretchDimensions stretchDimensions)
        {
            // Returns a factor per axis, which stays 1×1 when Stretch is None or both available
            // lengths are infinite. contentSize is both read and written: on the unscaled axis it
            // may be replaced by a length that fills the available space once scaled.
            double scaleX = 1.0;
            double scaleY = 1.0;
            double constrainedWidth = 0.0;
            double constrainedHeight = 0.0;

            // With Vertical a zero-width child takes the available width, and with Horizontal a
            // zero-height child takes the available height; either may be infinite, which
            // MeasureOverride then replaces.
            if (contentSize.Width == 0 && stretchDimensions == StretchDimensions.Vertical)
            {
                contentSize.Width = availableSize.Width;
            }

            if (contentSize.Height == 0 && stretchDimensions == StretchDimensions.Horizontal)
            {
                contentSize.Height = availableSize.Height;
            }

            bool isConstrainedWidthInfinity = double.IsPositiveInfinity(availableSize.Width);
            bool isConstrainedHeightInfinity = double.IsPositiveInfinity(availableSize.Height);

            // Runs only when at least one axis is bounded; a near-zero content length yields a
            // scale of 0 instead of a huge ratio.
            if (stretch != Stretch.None && (!isConstrainedWidthInfinity || !isConstrainedHeightInfinity))
            {
                // Compute scaling factors for both axes
                scaleX = IsZero(contentSize.Width) ? 0.0 : availableSize.Width / contentSize.Width;
                scaleY = IsZero(contentSize.Height) ? 0.0 : availableSize.Height / contentSize.Height;

                // An unbounded axis copies the other axis's factor, because infinity divided by a
                // length is no usable scale; for example, available ∞×100 with content 50×20 gives
                // 5 on both axes.
                if (isConstrainedWidthInfinity)
                {
                    scaleX = scaleY;
                }
                else if (isConstrainedHeightInfinity)
                {
                    scaleY = scaleX;
                }

                // Clamping comes before the Uniform/UniformToFill step, so UpOnly and DownOnly
                // limit each axis first, and the min or max choice below works on the clamped
                // values; StretchDirection.Both leaves them unchanged.
                switch (stretchDirection)
                {
                    case StretchDirection.UpOnly:
                        if (scaleX < 1.0) scaleX = 1.0;
                        if (scaleY < 1.0) scaleY = 1.0;
                        break;

                    case StretchDirection.DownOnly:
                        if (scaleX > 1.0) scaleX = 1.0;
                        if (scaleY > 1.0) scaleY = 1.0;
                        break;
                }

                switch (stretch)
                {
                    case Stretch.Uniform:
                        // With Both the smaller factor is used on both axes, so all content stays
                        // visible.
                        if (stretchDimensions == StretchDimensions.Both)
                        {
                            double minscale = (scaleX < scaleY ? scaleX : scaleY);
                            scaleY = minscale;
                            scaleX = minscale;
                        }
                        else
                        {
                            // If the content scaled by the width factor would be taller than the
                            // available height, the height factor wins. For example, 200×100 with
                            // a 50×40 child gives factors 4 and 2.5; since 40 × 4 = 160 > 100,
                            // both become 2.5 and the child shows at 125×100. Otherwise the height
                            // is lengthened so the scaled child fills it.
                            if (stretchDimensions == StretchDimensions.Horizontal)
                            {
                                constrainedHeight = contentSize.Height * scaleX;
                                if (constrainedHeight > availableSize.Height)
                                    scaleX = scaleY; // taller than available
                                else
                                {
                                    scaleY = scaleX;
                                    if (scaleX > 0)
                                        contentSize.Height = availableSize.Height / scaleX;
                                }
                            }

                            // Mirrors the Horizontal case with the axes swapped; when the
                            // available width is infinite the comparison is false and the
                            // lengthened width becomes infinite.
                            if (stretchDimensions == StretchDimensions.Vertical)
                            {
                                constrainedWidth = contentSize.Width * scaleY;
                                if (constrainedWidth > availableSize.Width)
                                    scaleY = scaleX; // wider than available
                                else
                                {
                                    scaleX = scaleY;
                                    if (scaleY > 0)
                                        contentSize.Width = availableSize.Width / scaleY;
                                }
                            }
                        }
                        break;
                    case Stretch.UniformToFill:
                        // With Both the larger factor is used on both axes, so the box is filled
                        // and the surplus overflows, to be centred by ArrangeOverride.
                        if (stretchDimensions == StretchDimensions.Both)
                        {
                            double maxscale = (scaleX > scaleY ? scaleX : scaleY);
                            scaleY = maxscale;
                            scaleX = maxscale;
                        }
                        else
                        {
                            // The width factor is used on both axes, and a scaled height below the
                            // available height is lengthened to fill it. For example, 200×100 with
                            // a 50×40 child gives factor 4; since 160 > 100 the child stays 50×40,
                            // and ArrangeOverride offsets it by (100 − 160) / 2 / 4 = −7.5.
                            if (stretchDimensions == StretchDimensions.Horizontal)
                            {
                                scaleY = scaleX;
                                constrainedHeight = contentSize.Height * scaleX;
                                if (constrainedHeight < availableSize.Height && scaleY > 0)
                                    contentSize.Height = availableSize.Height / scaleY;
                            }
                            if (stretchDimensions == StretchDimensions.Vertical)
                            {
                                scaleX = scaleY;
                                constrainedWidth = contentSize.Width * scaleX;
                                if (constrainedWidth < availableSize.Width && scaleX > 0)
                                    contentSize.Width = availableSize.Width / scaleX;
                            }
                        }
                        break;
                    // Fill keeps the independent factors from above, so the content may be
                    // stretched out of proportion.
                    case Stretch.Fill:
                    default:
                        break;
                }
            }
            return new Size(scaleX, scaleY);
        }
        #endregion Protected Methods
        #region Private Methods

        private static bool ValidateStretchDimensionsValue(object value)
        {
            // An integer cast to the enum that matches no named member fails here, and WPF then
            // makes SetValue throw an ArgumentException.
            StretchDimensions sd = (StretchDimensions)value;
            return (sd == StretchDimensions.Vertical || sd == StretchDimensions.Horizontal || sd == StretchDimensions.Both);
        }

        #endregion Private Methods
        #region Protected Properties

        /// <summary>
        /// GetVisualChild
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid one, matching VisualChildrenCount; reading InternalVisual
            // here creates the container if it does not exist yet.
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return InternalVisual;
        }
        #endregion Protected Properties
        #region Private Properties
        private UIElement InternalChild
        {
            get
            {
                // The child is the container's first visual, or null when the container is empty.
                VisualCollection visualChildren = this.InternalVisual.Children;
                if (visualChildren.Count != 0)
                {
                    return (visualChildren[0] as UIElement);
                }
                return null;
            }

            set
            {
                VisualCollection visualChildren = this.InternalVisual.Children;
                // Clearing before adding keeps the container to a single entry.
                if (visualChildren.Count != 0)
                {
                    visualChildren.Clear();
                }
                visualChildren.Add(value);
            }
        }

        private Transform InternalTransform
        {
            get
            {
                return this.InternalVisual.Transform;
            }

            set
            {
                this.InternalVisual.Transform = value;
            }
        }
        private ContainerVisual InternalVisual
        {
            get
            {
                // Created on first access and registered with AddVisualChild, so any path that
                // touches the child or the transform also attaches the container.
                if (_internalVisual == null)
                {
                    _internalVisual = new ContainerVisual();
                    AddVisualChild(_internalVisual);
                }
                return _internalVisual;
            }
        }
        /// <summary>
        /// MyBaseLogicalChildren
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                if (InternalChild == null)
                {
                    return new SingleChildEnumerator(null);
                }
                return new SingleChildEnumerator(InternalChild);
            }
        }

        protected override int VisualChildrenCount
        {
            // The container counts as the one visual child even before it is created, because
            // GetVisualChild creates it on demand.
            get { return 1; }
        }
        #endregion Private Properties

        #region private Helpers

        private static bool IsZero(double value)
        {
            // Values within about 2.2e-15 of zero count as zero.
            return Math.Abs(value) < 2.220446049250313E-15;
        }
        #endregion Private Helpers

        #region DependencyProperties

        /// <summary>
        /// Both are assigned in the static constructor.
        /// </summary>
        public static readonly DependencyProperty StretchDimensionsProperty;
        public static readonly DependencyProperty ConstrainDimensionsInScaleDirectionProperty;

        #endregion DependencyProperties
        #region Private fields
        private ContainerVisual _internalVisual;
        #endregion Private fields
    }
}
