using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Shell;
using System.Windows.Automation;
using System.Windows.Media.Animation;


namespace RENVATRA
{
    /// <summary>
    /// Holds an old and a new value for change notifications.
    /// </summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        object oldValue;
        object newValue;

        public ObjectChangedEventArgs(object oldValue, object newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public object OldValue
        {
            get { return oldValue; }
        }

        public object NewValue
        {
            get { return newValue; }
        }
    }
}

namespace RENVATRA.Controls
{
    /// <summary>
    /// Shows thumbnails from several trays in one row, with the current slide centred at full
    /// opacity and the others dimmed.
    /// </summary>
    public class ThumbnailBrowser : Control
    {
        // --------- Base class overrides --------------
        
        static ThumbnailBrowser()
        {
            // This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base 
            //  class.
            // This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbnailBrowser), new FrameworkPropertyMetadata(typeof(ThumbnailBrowser)));

            NaturalHeightProperty = DependencyProperty.Register(
                "NaturalHeight",
                typeof(double),
                typeof(ThumbnailBrowser),
                new FrameworkPropertyMetadata(23.0, FrameworkPropertyMetadataOptions.AffectsMeasure),
                new ValidateValueCallback(ValidateNaturalHeightValue));
        }


        public event EventHandler CurrentIndexChanged;
        
        public SlideIndex CurrentIndex
        {
            get { return currentIndex; }
            set { SetCurrentIndex(value); }
        }
       
        public ISlideTray[] SlideTrays
        {
            get { return trays; }
            set { SetTrays(value); }
        }
        
        public double NaturalHeight
        {
            get { return (double)GetValue(NaturalHeightProperty); }
            set { SetValue(NaturalHeightProperty, value); }
        }

        public void SetTrays(ISlideTray[] trays)
        {
            SetTrays(trays, 0);
        }
        
        public void SetTrays(ISlideTray[] trays, int initialTray)
        {
            SetTraysInternal(trays, initialTray, true);
        }

        public void SetCurrentIndex(SlideIndex value)
        {
            SetCurrentIndex(value, true);
        }

        public void SetCurrentIndex(SlideIndex value, bool animate)
        {
            // Any out-of-range index, including any index while there are no trays, is treated as
            // Empty rather than rejected.
            if (!IsValidIndex(value))
            {
                value = SlideIndex.Empty;
            }

            if (currentIndex == value)
            {
                return;
            }

            // The canvas exists only after OnApplyTemplate. Until then only the latest requested
            // index is stored, and currentIndex stays unchanged.
            if (grid == null)
            {
                // Cannot set the index before the control is fully initialized.  Save the
                // value and come back to it later.
                setIndexOnInitialized = value;
                return;
            }

            SlideIndex oldIndex = currentIndex;
            currentIndex = value;
           
            // lastGoodIndex keeps the most recent non-Empty index as the animation start point. It
            // is Empty only before anything has been shown, or after trays change.
            if (oldIndex != SlideIndex.Empty)
                lastGoodIndex = oldIndex;

            if (value == SlideIndex.Empty)
            {
                // Going to Empty only dims the old slide. The visible thumbnails are left in place
                // and the event is still raised.
                DisableCurrentIndex(oldIndex);
                OnCurrentIndexChanged(EventArgs.Empty);
                return;
            }

            // With nothing shown before, there is no start position to animate from, so the slides
            // are placed directly.
            if (lastGoodIndex == SlideIndex.Empty)
            {
                PlaceNewIndex(value);
                return;
            }

            if (animate)
            {
                DisableCurrentIndex(oldIndex);
                // The slide starts from lastGoodIndex, not oldIndex, so that after an Empty spell
                // the strip moves from the last slide actually shown. The new slide is brightened
                // only in storyboard_Completed.
                AnimateToNewIndex(lastGoodIndex, value);
            }
            else
            {
                ShowNewIndexWithoutAnimation(oldIndex, value);
            }
        }

        // -------------- Variables -------------
        #region MemberVars

        // NaturalHeight is used to specify the size of the images.
        public static readonly DependencyProperty NaturalHeightProperty;

        private int initialTray = 0;
        private SlideIndex? setIndexOnInitialized = null;
        private SlideIndex currentIndex = SlideIndex.Empty;
        private SlideIndex lastGoodIndex = SlideIndex.Empty;

        // Cache the visuals created so far
        private System.Collections.Generic.Dictionary<SlideIndex, FrameworkElement> cachedSlides = 
            new System.Collections.Generic.Dictionary<SlideIndex, FrameworkElement>();

        private const double IndexMargin = 12;
        private readonly Duration Duration = new Duration(TimeSpan.FromMilliseconds(200));

        private ISlideTray[] trays = new ISlideTray[] { };
        private bool jumpToClickedSlides = true;

        private Canvas grid;
        private NameScope nameScope;
        private int runningStoryboards = 0;
        private List<string> animatedTargets = new List<string>();
        private double center = double.NaN;

        //   animation acceleration and deceleration should be less than 1
        //   and additionally, (acceleration + deceleration) should be less than 1
        private const double AccelerationRatio = .2;
        private const double DecelerationRatio = .4;

        #endregion MemberVars

        #region Layout and cache methods
        
        /// <summary>
        /// Relayout the new slides.  This gets called to account for an actual resize of the
        /// control (for instance, if it's placed in a resizable floater) and for also
        /// re-centering the Canvas in case the Canvas is smaller than the containing control.
        /// </summary>
        private void ResetSize()
        {
            // The centre is half the canvas width, and all target positions are measured from it.
            center = grid.ActualWidth / 2.0;
            RefreshVisibleSlides();
        }

        /// <summary>
        /// Relayout the currently visible slides and release the others into the cache.
        /// Typically, this function is called to resize, but it can also be caused by a trays change.
        /// </summary>
        private void RefreshVisibleSlides()
        {
            if (currentIndex == SlideIndex.Empty)
                return;

            List<SlideIndex> indices =
                GetIndicesInTranslation(currentIndex, currentIndex);

            int iCurrentIndex = indices.IndexOf(currentIndex);

            double[] positions = GetTargetPositionsOfIndices(iCurrentIndex, indices);
            for (int i = 0; i < indices.Count; i++)
            {
                SlideIndex index = indices[i];
                FrameworkElement element = AssertElementForIndex(index);
                element.SetValue(Canvas.LeftProperty, positions[i]);
            }

            // Release any elements no longer visible
            int iChild = 0;
            // The counter does not advance after a release, because removing a child shifts the
            // next one into the same slot.
            while (grid.Children.Count > iChild)
            {
                FrameworkElement element = (FrameworkElement)grid.Children[iChild];
                SlideIndex index = (SlideIndex)element.Tag;
                if (indices.Contains(index))
                    iChild++;
                else
                    ReleaseElement(element);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResetSize();
        }

        private void ClearCachedVisuals()
        {
            cachedSlides.Clear();
            if (grid != null)
            {
                grid.Children.Clear();
                SetupCanvas(); 
            }
        }

        /// <summary>
        /// Should be called whenever the canvas changes (namely after
        /// ClearCachedVisuals)
        /// </summary>
        private void SetupCanvas()
        {
            // A new name scope is needed after clearing, because the old one still holds the names
            // of removed thumbnails.
            NameScope.SetNameScope(grid, nameScope = new NameScope());
        }
        
        #endregion

        #region Trays change methods

        /// <summary>
        /// Entry point for changing the trays we bind to.
        /// </summary>
        private void SetTraysInternal(ISlideTray[] trays, int initialTray, bool useInitialIndex)
        {
            // This is a reference comparison; passing the same array again does nothing, even if
            // its contents changed.
            if (this.trays == trays)
            {
                return;
            }

            // Release cached visuals
            ClearCachedVisuals();

            // Unhook from old trays
            if (this.trays != null)
            {
                for (int i = 0; i < this.trays.Length; i++)
                {
                    this.trays[i].SlidesChanged -= Tray_SlidesChanged;
                    // The browser owns the trays it is given and disposes them when they are
                    // replaced.
                    this.trays[i].Dispose();
                }
            }

            // Set new values
            this.trays = trays;

            // Hook to new trays
            if (this.trays != null)
            {
                for (int i = 0; i < this.trays.Length; i++)
                {
                    this.trays[i].SlidesChanged += Tray_SlidesChanged;
                }
            }

            lastGoodIndex = SlideIndex.Empty;
            currentIndex = SlideIndex.Empty;

            this.initialTray = initialTray;
            if (useInitialIndex && this.trays != null && this.trays.Length > 0)
            {
                // initialTray must be a valid position in the new array, or this indexing throws.
                ISlideTray tray = this.trays[this.initialTray];
                SetCurrentIndex(new SlideIndex(this.initialTray, tray.InitialIndex));
            }
        }

        /// <summary>
        /// Handle a tray's SlidesChanged event.
        /// </summary>
        private void Tray_SlidesChanged(object sender, EventArgs e)
        {
            // The tray is found by reference; a sender that is not in the current array is ignored
            // when nothing is shown.
            ISlideTray tray = sender as ISlideTray;

            // The thumbnail generator will call this event with the initial slides
            // once it's ready to add slides.
            ClearCachedVisuals();

            if (currentIndex == SlideIndex.Empty)
            {
                // We don't have any slides yet, check if we should
                int i = GetIndexOfTray(tray);
                if (i >= 0)
                {
                    SetCurrentIndex(new SlideIndex(i, tray.InitialIndex));
                }
            }
            else
            {
                // The tray has changed, but we were already showing slides.
                // Find a valid index near the current index, and try to show that.

                SlideIndex newIndex = currentIndex;

                // Walks backwards from the old index until it is valid, crossing into the previous
                // tray's last slide. For example, with tray 1 shrunk to 3 slides, (1,7) becomes
                // (1,2). If it runs past tray 0, the result is Empty.
                while (!IsValidIndex(newIndex))
                {
                    newIndex.slide--;
                    if (newIndex.slide < 0)
                    {
                        newIndex.tray--;
                        if (newIndex.tray < 0)
                        {
                            newIndex = SlideIndex.Empty;
                            break;
                        }
                        // The index lands on the last slide of the earlier tray. If that tray is
                        // empty this gives -1, which fails validation and keeps the loop stepping
                        // back.
                        newIndex.slide = trays[newIndex.tray].Count - 1;
                    }
                }

                // We need to reset the oldIndex to "Empty", otherwise the new selected slide does not show the border in case of a fast move and the slidesource was previously empty.
                lastGoodIndex = SlideIndex.Empty;
                currentIndex = SlideIndex.Empty;

                SetCurrentIndex(newIndex);
            }
        }

        private int GetIndexOfTray(ISlideTray tray)
        {
            if (trays != null && tray != null)
            {
                for (int i = 0; i < trays.Length; i++)
                {
                    if (trays[i] == tray)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        #endregion

        #region Template methods
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Fetch named items
            grid = (Canvas)GetTemplateChild("grid");
            SetupCanvas();

            center = grid.ActualWidth / 2.0;

            // Replays an index requested before the template was applied; it is cleared afterwards
            // so it is applied only once.
            if (setIndexOnInitialized != null)
            {
                SetCurrentIndex(setIndexOnInitialized.Value);
                setIndexOnInitialized = null;
            }
        }
        #endregion

        #region SetCurrentIndex methods
        
        private void DisableCurrentIndex(SlideIndex oldIndex)
        {
            if (cachedSlides.ContainsKey(oldIndex))
            {
                FrameworkElement oldvisual = cachedSlides[oldIndex];
                // Dimmed slides use opacity 0.4, the same constant as the animation's deceleration
                // ratio, so changing DecelerationRatio also changes how bright non-current
                // thumbnails look.
                oldvisual.Opacity = DecelerationRatio;
            }
        }

        private void EnableCurrentIndex(SlideIndex newIndex)
        {
            if (cachedSlides.ContainsKey(newIndex))
            {
                cachedSlides[newIndex].Opacity = 1;
            }
        }

        private void ShowNewIndexWithoutAnimation(SlideIndex oldIndex, SlideIndex newIndex)
        {
            DisableCurrentIndex(oldIndex);
            RefreshVisibleSlides();
            EnableCurrentIndex(newIndex);
            OnCurrentIndexChanged(EventArgs.Empty);
        }

        private void PlaceNewIndex(SlideIndex newIndex)
        {
            List<SlideIndex> indices;
            indices = GetIndicesInTranslation(newIndex, newIndex);
            int iNewIndex = indices.IndexOf(newIndex);

            double[] positions = GetTargetPositionsOfIndices(iNewIndex, indices);
            for (int i = 0; i < indices.Count; i++)
            {
                SlideIndex index = indices[i];
                FrameworkElement element = AssertElementForIndex(index);
                element.SetValue(Canvas.LeftProperty, positions[i]);
            }

            if (cachedSlides.ContainsKey(newIndex))
            {
                cachedSlides[newIndex].Opacity = 1;
            }

            OnCurrentIndexChanged(EventArgs.Empty);
        }

        private void AnimateToNewIndex(SlideIndex oldIndex, SlideIndex newIndex)
        {
            List<SlideIndex> indices =
                GetIndicesInTranslation(oldIndex, newIndex);

            int iOldIndex = indices.IndexOf(oldIndex);
            int iNewIndex = indices.IndexOf(newIndex);

            double[] oldPositions = GetTargetPositionsOfIndices(iOldIndex, indices);
            double[] newPositions = GetTargetPositionsOfIndices(iNewIndex, indices);

            Storyboard storyboard = new Storyboard();
            List<string> targets = new List<string>();
            for (int i = 0; i < indices.Count; i++)
            {
                SlideIndex index = indices[i];
                FrameworkElement element = AssertElementForIndex(index);

                // An element whose name is not registered in the canvas scope cannot be targeted
                // by name. It is logged and left out of the storyboard, so it keeps its current
                // Canvas.Left.
                if (nameScope.FindName(element.Name) == null)
                {
                    AppUtilities.AppLog.WriteLine(new object[] { "ThumbnailBrowser.AnimateToNewIndex: \"" + element.Name + "\" not found in name scope." });
                }
                else
                {
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.From = oldPositions[i];
                    animation.To = newPositions[i];

                    Storyboard.SetTargetName(animation, element.Name);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.LeftProperty));

                    // With Stop, each animated Canvas.Left goes back to its base value when the
                    // clock ends. storyboard_Completed therefore writes the final To value itself,
                    // or the slides would jump back.
                    animation.FillBehavior = FillBehavior.Stop;

                    animation.Duration = Duration;
                    animation.AccelerationRatio = AccelerationRatio;
                    animation.DecelerationRatio = DecelerationRatio;

                    storyboard.Children.Add(animation);
                    targets.Add(element.Name);
                }
            }

            storyboard.Completed += new EventHandler(storyboard_Completed);
            try
            {
                // Compose layers this storyboard on any running one, so a quick second change
                // continues from the current animated positions. If Begin throws, the strip is
                // laid out at once without animation.
                storyboard.Begin(grid, HandoffBehavior.Compose);
                runningStoryboards++;
                animatedTargets.AddRange(targets);
            }
            catch (Exception exn)
            {
                AppUtilities.AppLog.WriteEx(exn, false);
                ShowNewIndexWithoutAnimation(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Return the proper left position of "index" based on the currently centered
        /// slide.
        /// </summary>
        /// <param name="centeredIndex">The index moved to the center.</param>
        /// <param name="index">The index we're trying to place.</param>
        private double GetTargetPositionOfIndex(SlideIndex centeredIndex, SlideIndex index)
        {
            if (centeredIndex == SlideIndex.Empty)
                return double.NaN;

            bool gotIt = false;
            // Starts at the centred slide's left edge and steps outward one slide at a time. With
            // center 200, width 100 and margin 12, the centred slide sits at 150 and the next one
            // at 262.
            double left = GetWidthOfIndex(centeredIndex);
            left = center - left / 2.0;

            // This relies on SlideIndex ordering by tray and then by slide, which matches the
            // order MoveIndexForward walks.
            if (centeredIndex <= index)
            {
                do
                {
                    if (centeredIndex == index)
                    {
                        return left;
                    }
                    left += GetWidthOfIndex(centeredIndex) + IndexMargin;
                    gotIt = MoveIndexForward(ref centeredIndex);
                } while (gotIt);
                // Infinity marks an index that cannot be reached from the centre.
                // AssertElementForIndex then leaves Canvas.Left unset.
                return double.PositiveInfinity;
            }
            else
            {
                bool keepGoing;
                do
                {
                    keepGoing = MoveIndexBackward(ref centeredIndex);
                    if (keepGoing)
                    {
                        left -= GetWidthOfIndex(centeredIndex) + IndexMargin;
                    }
                } while (keepGoing && centeredIndex != index);
                if (centeredIndex == index)
                {
                    return left;
                }
                return double.NegativeInfinity;
            }
        }

        /// <summary>
        /// Returns canvas positions to be associated with the elements found at
        /// the following indices, such that the element found at iCenteredIndex
        /// is centered.
        /// </summary>
        private double[] GetTargetPositionsOfIndices(int iCenteredIndex, List<SlideIndex> indices)
        {
            double[] result = new double[indices.Count];

            SlideIndex centeredIndex = indices[iCenteredIndex];
            double width = GetWidthOfIndex(centeredIndex);

            // rightMargin already includes the gap, so with center 200 and width 100 the next
            // slide's left edge is 262. To the left, each slide's own width plus 12 is subtracted.
            double leftMargin = center - width / 2;
            double rightMargin = center + width / 2 + IndexMargin;

            result[iCenteredIndex] = leftMargin;

            for (int i = iCenteredIndex + 1; i < indices.Count; i++)
            {
                result[i] = rightMargin;
                rightMargin += GetWidthOfIndex(indices[i]) + IndexMargin;
            }

            for (int i = iCenteredIndex - 1; i >= 0; i--)
            {
                leftMargin -= GetWidthOfIndex(indices[i]) + IndexMargin;
                result[i] = leftMargin;
            }

            return result;
        }

        private double GetWidthOfIndex(SlideIndex index)
        {
            try
            {
                ISlideTray tray = trays[index.tray];
                double width = tray.SlideWidth;
                if (double.IsNaN(width))
                {
                    // When the tray gives no fixed width, the element is created if needed and its
                    // measured width is used. This is 0 before it has been laid out.
                    FrameworkElement element = AssertElementForIndex(index);
                    return element.ActualWidth;
                }
                else
                {
                    return width;
                }
            }
            catch (Exception)
            {
                // Any failure, such as an out-of-range tray, counts as zero width, so layout goes
                // on instead of throwing.
                return 0;
            }
        }
 
        /// <summary>
        /// Return true if the given index is currently valid; i.e., that we have the index's
        /// slide source and that the slide source actually has the index's slide index.
        /// </summary>
        public bool IsValidIndex(SlideIndex index)
        {
            if (index.tray < 0)
            {
                return false;
            }
            if (trays == null || index.tray >= trays.Length)
            {
                return false;
            }
            if (index.slide < 0)
            {
                return false;
            }
            if (index.slide >= trays[index.tray].Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create a list of indices that should be visible, including index1 and index2.
        /// </summary>
        private List<SlideIndex> GetIndicesInTranslation(SlideIndex index1, SlideIndex index2)
        {
            // The result is in slide order and always contains the valid endpoints. It is empty
            // only when neither index is valid.
            List<SlideIndex> result = new List<SlideIndex>();

            bool index1Valid = IsValidIndex(index1);
            bool index2Valid = IsValidIndex(index2);

            if (!index1Valid && !index2Valid)
            {
                return result;
            }

            if (!index1Valid)
            {
                index1 = index2;
            }
            else if (!index2Valid)
            {
                index2 = index1;
            }

            SlideIndex begin, end;

            // Create a list in order of the slides from begin to end
            if (index1 == index2)
            {
                result.Add(index1);
            }
            else if (index1 < index2)
            {
                begin = index1;
                end = index2;
                while (begin <= end)
                {
                    result.Add(begin);
                    MoveIndexForward(ref begin);
                }
            }
            else
            {
                begin = index2;
                end = index1;
                while (begin <= end)
                {
                    result.Add(begin);
                    MoveIndexForward(ref begin);
                }
            }

            // Fit additional slides near the visible slides so that there's no
            // gap when they slide in.
            List<SlideIndex> leftAdjunctSlides = FitSlidesNextToCenteredIndex(result[0], LogicalDirection.Backward);
            List<SlideIndex> rightAdjunctSlides = FitSlidesNextToCenteredIndex(result[result.Count - 1], LogicalDirection.Forward);
            int i;
            // Left neighbours come nearest-first, so inserting each at position 0 leaves the list
            // in forward slide order.
            for (i = 0; i < leftAdjunctSlides.Count; i++)
            {
                result.Insert(0, leftAdjunctSlides[i]);
            }
            for (i = 0; i < rightAdjunctSlides.Count; i++)
            {
                result.Add(rightAdjunctSlides[i]);
            }

            return result;
        }

        /// <summary>
        /// Return a list of slides (that are not in the slideshow) that should be
        /// visible on the screen
        /// </summary>
        private List<SlideIndex> FitSlidesNextToCenteredIndex(SlideIndex index, LogicalDirection direction)
        {
            List<SlideIndex> result = new List<SlideIndex>();
            if (!IsValidIndex(index))
            {
                return result;
            }

            // Go through the next indices in the appropriate direction and accumulate until
            // everything we have fills up the whole slideshow.
            FrameworkElement element = AssertElementForIndex(index);
            // Adds neighbours until half the canvas beyond the edge slide is covered. If Width is
            // NaN, the comparison is false and no neighbours are added.
            double width = center - (element.Width / 2 + IndexMargin);
            while (width > 0)
            {
                bool moved;
                if (direction == LogicalDirection.Forward)
                {
                    moved = MoveIndexForward(ref index);
                }
                else
                {
                    moved = MoveIndexBackward(ref index);
                }
                if (!moved)
                {
                    break;
                }

                element = AssertElementForIndex(index);
                width -= element.Width + IndexMargin;
                result.Add(index);
            }

            return result;
        }

        /// <summary>
        /// Return an image that represents the index's slide and is added to the browser
        /// and is in the cache.
        /// </summary>
        private FrameworkElement AssertElementForIndex(SlideIndex index)
        {
            if (cachedSlides.ContainsKey(index))
            {
                return cachedSlides[index];
            }

            ISlideTray slideSource = trays[index.tray];
            FrameworkElement element = slideSource.GetVisualForIndex(index.slide);
            // The name is registered in the canvas name scope, so it must be unique per index; the
            // animations find their targets by this name.
            element.Name = "thumb_" + index;
            element.Visibility = Visibility.Visible;
            element.Tag = index;

            // Start each as "disabled"
            element.Opacity = DecelerationRatio;

            if (jumpToClickedSlides)
            {
                element.MouseUp += element_MouseUp;
                element.Cursor = Cursors.Hand;
            }
            
            // The element must be in the canvas and its name registered before it is cached, so
            // that ReleaseElement can undo all three steps.
            grid.Children.Add(element);
            grid.RegisterName(element.Name, element);

            cachedSlides.Add(index, element);

            // New elements are placed relative to the current index. Unreachable positions (NaN or
            // infinity) leave Canvas.Left at its default.
            double pos = GetTargetPositionOfIndex(currentIndex, index);
            if (!double.IsNaN(pos) && !double.IsInfinity(pos))
            {
                element.SetValue(Canvas.LeftProperty, pos);
            }

            return element;
        }
        #endregion

        #region Event handlers

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // Completed is raised by the storyboard's root clock, whose timeline holds the
            // animations added in AnimateToNewIndex.
            ClockGroup group = (ClockGroup)sender;
            TimelineGroup timeline = group.Timeline;
            // A later storyboard is still running when this one is not the last begun.
            bool superseded = --runningStoryboards > 0;
            for (int i = 0; i < timeline.Children.Count; i++)
            {
                DoubleAnimation child = timeline.Children[i] as DoubleAnimation;
                if (child != null)
                {
                    string name = Storyboard.GetTargetName(child);
                    FrameworkElement element = grid.FindName(name) as FrameworkElement;
                    // An element still animated by any later storyboard is left to that one.
                    animatedTargets.Remove(name);
                    if (element != null && !animatedTargets.Contains(name))
                    {
                        double value = child.To.Value;
                        // Slides whose final position lies completely outside the canvas are
                        // released, keeping only visible thumbnails cached.
                        if (value + element.ActualWidth < 0 ||
                            value > grid.ActualWidth)
                        {
                            ReleaseElement(element);
                        }
                        else
                        {
                            element.SetValue(Canvas.LeftProperty, value);
                        }
                    }
                }
            }

            if (superseded)
            {
                return;
            }

            // The current slide is brightened only here, once the slide-in has finished.
            if (cachedSlides.ContainsKey(currentIndex))
            {
                cachedSlides[currentIndex].Opacity = 1;
            }

            OnCurrentIndexChanged(EventArgs.Empty);
        }

        private void ReleaseElement(FrameworkElement element)
        {
            grid.UnregisterName(element.Name);
            grid.Children.Remove(element);
            cachedSlides.Remove((SlideIndex)element.Tag);
        }

        private void OnCurrentIndexChanged(EventArgs e)
        {
            if (CurrentIndexChanged != null)
            {
                CurrentIndexChanged(this, e);
            }
        }
        #endregion

        #region Value validation
        
        /// <summary>
        /// Only positive, non-NaN heights pass; positive infinity is accepted.
        /// </summary>
        private static bool ValidateNaturalHeightValue(object value)
        {
            double newValue = (double)value;
            if (double.IsNaN(newValue))
            {
                return false;
            }
            if (newValue <= 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Automation Properties  

        public void MoveIndexForward()
        {
            SlideIndex index = CurrentIndex;
            if (MoveIndexForward(ref index))
            {
                CurrentIndex = index;
            }
        }

        public void MoveIndexBackward()
        {
            SlideIndex index = CurrentIndex;
            if (MoveIndexBackward(ref index))
            {
                CurrentIndex = index;
            }
        }

        /// <summary>
        /// Return true if we can move to the next slide index, without actually change it.
        /// </summary>
        public bool CanMoveIndex(int x)
        {
            SlideIndex index = CurrentIndex;
            // Steps one slide at a time, so this can cross tray boundaries. A count of 0 is always
            // true, even when the current index is Empty.
            if (x < 0)
            {
                // Move backward "-x" number of times.
                x = -x;
                for (int i = 0; i < x; i++)
                {
                    if (!MoveIndexBackward(ref index))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Move forward "x" number of times
                for (int i = 0; i < x; i++)
                {
                    if (!MoveIndexForward(ref index))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool CanMoveIndexForward
        {
            get
            {
                SlideIndex index = CurrentIndex;
                return MoveIndexForward(ref index);
            }
        }

        public bool CanMoveIndexBackward
        {
            get
            {
                SlideIndex index = CurrentIndex;
                return MoveIndexBackward(ref index);
            }
        }

        /// <summary>
        /// Handle mouse-up events on the slides in the thumbnail grid.
        /// </summary>
        private void element_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            SlideIndex index = (SlideIndex)element.Tag;

            // Jump to the clicked slide
            CurrentIndex = index;
        }

        /// <summary>
        /// Update "index" with the index that proceeds it.
        /// Return false if there is no next index.
        /// </summary>
        private bool MoveIndexForward(ref SlideIndex index)
        {
            if (!IsValidIndex(index))
            {
                return false;
            }

            index.slide++;
            // Empty trays are skipped, so forward steps always land on an existing slide or return
            // false.
            if (index.slide >= trays[index.tray].Count)
            {
                do
                {
                    index.tray++;
                    if (index.tray >= trays.Length)
                    {
                        return false;
                    }
                }
                while (trays[index.tray].Count == 0);

                index.slide = 0;
            }
            return true;
        }

        /// <summary>
        /// Update "index" with the index that precedes it.
        /// Return false if there is no previous index.
        /// </summary>
        private bool MoveIndexBackward(ref SlideIndex index)
        {
            if (!IsValidIndex(index))
            {
                return false;
            }

            index.slide--;
            if (index.slide < 0)
            {
                // Empty trays are skipped going backwards as well, landing on the last slide of
                // the nearest non-empty tray.
                do
                {
                    index.tray--;
                    if (index.tray < 0)
                    {
                        return false;
                    }
                }
                while (trays[index.tray].Count == 0);

                index.slide = trays[index.tray].Count - 1;
            }
            return true;
        }
        #endregion
    }
}
