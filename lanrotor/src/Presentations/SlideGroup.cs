using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using RENVATRA;
using LANROTOR.Data;
using RENVATRA.Controls;
using RENVATRA.Documents;
using System.Windows.Controls;

namespace LANROTOR.Presentations
{
	public class SlideGroup
	{
		#region Fields (both instance and static)
		/// <summary>
		/// Supplies the document content; its XamlChanged event forces a full rebuild.
		/// </summary>
		ILiveDocumentNode xamlProvider;
		SlideSettings settings;
		Size slideSize;
		Thickness margins;

		List<Slide> slides;

		SlideCaptionStyle slideCaptionStyle;

		/// <summary>
		/// Flat, document-ordered list built by WalkBlocksRecursive. Null means it must be rebuilt
		/// from the source before ranges can be made.
		/// </summary>
		List<DependencyObject> intermediateObjects;
		SlideTextStylesheet slideTextStylesheet;

		/// <summary>
		/// Plain caption text, turned into a styled paragraph by CreateCaptionRange.
		/// </summary>
		string captionText;
		string copyrightXaml;
		TextRange captionRange;
		TextRange copyrightRange;

		/// <summary>
		/// Line limit for the caption range in every style but the rubric style, which gets
		/// int.MaxValue.
		/// </summary>
		int captionLineLimit = 1;

		/// <summary>
		/// Measured body ranges. Null means CreateRanges rebuilds them from the intermediate
		/// objects.
		/// </summary>
		RangeCollection ranges;

		/// <summary>
		/// Nesting counter. Slides are not rebuilt while it is above zero.
		/// </summary>
		int duringInit;
		#endregion


		#region Constructors
		/// <summary>
		/// Throws ArgumentNullException for a null provider, stylesheet or settings; the caption
		/// style is not checked. No slides are built here. They are built on the first indexer or
		/// Count access, or when a subscribed event fires.
		/// </summary>
		public SlideGroup(ILiveDocumentNode xamlProvider,
			SlideCaptionStyle slideCaptionStyle, SlideTextStylesheet stylesheet, SlideSettings slideSettings)
		{
			if (xamlProvider == null)
				throw new ArgumentNullException("xamlProvider");
			if (stylesheet == null)
				throw new ArgumentNullException("stylesheet");
			if (slideSettings == null)
				throw new ArgumentNullException("slideSettings");

			this.xamlProvider = xamlProvider;
			this.xamlProvider.XamlChanged += xamlSource_XamlChanged;

			this.slideCaptionStyle = slideCaptionStyle;
			this.slideTextStylesheet = stylesheet;
			this.slideTextStylesheet.PropertyChanged += slideTextStylesheet_PropertyChanged;
			this.slideTextStylesheet.ItemPropertyChanged += slideTextStylesheet_ItemPropertyChanged;

			this.settings = slideSettings;
			this.settings.PropertyChanged += settings_PropertyChanged;

			this.slideSize = settings.Size;
			this.margins = settings.Margins;
		}
		#endregion


		#region Events
		public event EventHandler SlidesChanged;
		#endregion


		#region Properties
		/// <summary>
		/// Builds all slides lazily on first access. An out-of-range index throws from the
		/// underlying list.
		/// </summary>
		public Slide this[int index]
		{
			get
			{
				if (slides == null)
					RegenerateSlides();

				return slides[index];
			}
		}

		/// <summary>
		/// Derived from the settings size, for example 1024 by 768 gives about 1.333.
		/// </summary>
		public double AspectRatio
		{
			get { return this.Width / this.Height; }
		}

		public string Caption
		{
			get { return captionText; }
			set
			{
				// Only a real change triggers work. ReflowRanges keeps the intermediate objects
				// and body ranges, so only the caption range nulled below gets recreated.
				if (captionText != value)
				{
					captionText = value;

					// invalidate the caption range
					this.captionRange = null;

					RecreateSlides(RecreateSlidesMode.ReflowRanges);
				}
			}
		}

		public string Copyright
		{
			get { return copyrightXaml; }
			set
			{
				if (copyrightXaml != value)
				{
					copyrightXaml = value;

					// invalidate the copyright range
					this.copyrightRange = null;

					RecreateSlides(RecreateSlidesMode.ReflowRanges);
				}
			}
		}

		public int Count
		{
			get
			{
				if (slides == null)
					RegenerateSlides();

				return slides.Count;
			}
		}

		public double Height
		{
			get { return this.slideSize.Height; }
		}

		public Thickness Margins
		{
			get { return this.margins; }
		}

		public SlideCaptionStyle SlideCaptionStyle
		{
			get { return this.slideCaptionStyle; }
			set
			{
				if (slideCaptionStyle != value)
				{
					slideCaptionStyle = value;

					// invalidate the caption range
					this.captionRange = null;

					RecreateSlides(RecreateSlidesMode.ReflowRanges);
				}
			}
		}

		public SlideTextStylesheet SlideTextStylesheet
		{
			get { return this.slideTextStylesheet; }
			set
			{
				// A null stylesheet is accepted here and simply leaves no handlers attached.
				if (this.slideTextStylesheet != value)
				{
					// remove event handler from the format sheet
					if (slideTextStylesheet != null)
					{
						this.slideTextStylesheet.PropertyChanged -= slideTextStylesheet_PropertyChanged;
						this.slideTextStylesheet.ItemPropertyChanged -= slideTextStylesheet_ItemPropertyChanged;
					}

					this.slideTextStylesheet = value;

					// add event handler to the format sheet
					if (slideTextStylesheet != null)
					{
						this.slideTextStylesheet.PropertyChanged += slideTextStylesheet_PropertyChanged;
						this.slideTextStylesheet.ItemPropertyChanged += slideTextStylesheet_ItemPropertyChanged;
					}

					// The intermediate objects and body ranges depend on the stylesheet, so they
					// are all rebuilt.
					RegenerateSlides();
				}
			}
		}

		public double Width
		{
			get { return this.slideSize.Width; }
		}
		#endregion


		#region Methods
		/// <summary>
		/// Insets the full slide rectangle by the margins. For example, 800 by 600 with 40 on every
		/// side gives a rectangle at 40,40 sized 720 by 520. Margins larger than the slide make the
		/// size negative, which Rect rejects with an exception.
		/// </summary>
		public Rect GetSlideContentBounds()
		{
			Rect rect = new Rect(0, 0, this.slideSize.Width, this.slideSize.Height);
			rect.X += this.margins.Left;
			rect.Y += this.margins.Top;
			rect.Width -= this.margins.Left + this.margins.Right;
			rect.Height -= this.margins.Top + this.margins.Bottom;

			return rect;
		}

		public void ReflowSlides()
		{
			RecreateSlides(RecreateSlidesMode.RecreateRanges);
		}

		/// <summary>
		/// Full rebuild that re-parses the source document.
		/// </summary>
		public void RegenerateSlides()
		{
			RecreateSlides(RecreateSlidesMode.RecreateIntermediateObjects);
		}
		#endregion

		#region Methods (piece)
		/// <summary>
		/// Each call loads a new document from the provider's package. The styling done later
		/// therefore changes only these new elements.
		/// </summary>
		private FlowDocument CreateFlowDocument()
		{
			FlowDocument fdoc = new FlowDocument();
			XdmlPackage package = xamlProvider.ToXamlPackage();
			fdoc.LoadXdmlPackage(package);

			return fdoc;
		}

		private void CreateIntermediateObjects()
		{
			FlowDocument fdoc = CreateFlowDocument();

			// clear the intermediate object list
			if (intermediateObjects == null)
				intermediateObjects = new List<DependencyObject>();
			else
				intermediateObjects.Clear();

			// go through the document, pulling out text ranges
			WalkBlocksRecursive(fdoc.Blocks);
		}

		/// <summary>
		/// Flattens the block tree, in document order, into intermediateObjects, recursing into
		/// sections and custom list items. Custom list items are switched to printing mode, styled
		/// with the Body style and rerendered before their VisualBlocks are walked. Tables become
		/// one paragraph per row. Block types that match none of the branches add nothing.
		/// </summary>
		private void WalkBlocksRecursive(BlockCollection blocks)
		{
			// Looked up once per call and used for every paragraph and list item at this level.
			SlideTextStyle normalStyle = slideTextStylesheet[SlideStyleNames.Body];
			for (Block block = blocks.FirstBlock; block != null; block = block.NextBlock)
			{
				// check block type
				if (block is CustomListItem)
				{
					CustomListItem item = (CustomListItem)block;
					item.RenderMode = ResponsorialRenderMode.Printing;
					item.ForceOnLoadInitialization();

					// apply stylesheet
					normalStyle.ApplyStyle(item);
					item.Rerender();

					// Walks the blocks produced by rerendering, not the item's own children.
					WalkBlocksRecursive(item.VisualBlocks);
				}
				else if (block is Section)
				{
					WalkBlocksRecursive(((Section)block).Blocks);
				}
				else if (block is Paragraph)
				{
					Paragraph paragraph = (Paragraph)block;
					Inline inline = paragraph.Inlines.FirstInline;

					// if the paragraph contains only one UIContainer,
					// then we can paginate on that.  otherwise,
					// we'll paginate on the paragraph level
					if (paragraph.Inlines.Count == 1
						&& inline is InlineUIContainer)
					{
						// the child of a UI container might be a UI element or a block collection
						intermediateObjects.Add(
							(DependencyObject)((InlineUIContainer)inline).Child);
					}
					else
					{
						// apply left-margin from stylesheet
						Thickness thickness = paragraph.Margin;
						// All four sides add the style margin: its indents and paragraph spacing
						// inset the text.
						thickness.Left += normalStyle.Margin.Left;
						thickness.Top += normalStyle.Margin.Top;
						thickness.Right += normalStyle.Margin.Right;
						thickness.Bottom += normalStyle.Margin.Bottom;
						paragraph.Margin = thickness;

						// inset the text indent
						paragraph.TextIndent += normalStyle.TextIndent;
						// Line height is replaced, whereas margin and text indent are added to
						// what the paragraph already had.
						paragraph.LineHeight = normalStyle.LineHeight;

						// apply the style
						normalStyle.ApplyStyle(paragraph);


						// update the inlines with any changes to their properties
						// (we have to create a deep copy because FlowDocumentReader.Document (and some
						// other mechanisms) destroy their element semantic tree!
						paragraph.DoForTree(
							e =>
							{
								// Small caps text is refreshed after the style is applied, so it
								// reflects the styled properties.
								if (e is SmallCaps)
									((SmallCaps)e).RefreshText(true);
							},
							e =>
							{
								return e.GetCopyOfChildren();
							});

						// add the paragraph
						intermediateObjects.Add(paragraph);
					}
				}
				else if (block is BlockUIContainer)
				{
					// Only the container's child is kept. CreateRanges later turns it into a range
					// only if it is an Image.
					intermediateObjects.Add(
						(DependencyObject)((BlockUIContainer)block).Child);
				}
				else if (block is Table)
				{
					// A table that is not exactly two columns throws ArgumentException, which
					// aborts the whole rebuild.
					foreach (var paragraph in ConvertResponsorialTableToParagraphs((Table)block))
					{
						intermediateObjects.Add(paragraph);
					}
				}
			}
		}

		/// <summary>
		/// Calls may nest; each BeginInit needs a matching EndInit.
		/// </summary>
		protected void BeginInit()
		{
			duringInit++;
		}

		protected void EndInit()
		{
			// Never drops below zero. Reaching zero does not rebuild by itself, so a caller must
			// trigger a rebuild afterwards.
			if (duringInit > 0)
				duringInit--;
		}

		protected bool IsDuringInit
		{
			get { return duringInit > 0; }
		}

		/// <summary>
		/// Ranges are measured from the intermediate objects, so they are dropped as well.
		/// </summary>
		private void InvalidateIntermediateObjects()
		{
			this.intermediateObjects = null;

			InvalidateRanges();
		}

		private void InvalidateRanges()
		{
			this.ranges = null;
			this.captionRange = null;
			this.copyrightRange = null;
		}

		protected virtual void RecreateSlides(RecreateSlidesMode mode)
		{
			// Returns before any cache is touched, so nothing is invalidated while initialising.
			if (IsDuringInit)
				return;

			if (mode == RecreateSlidesMode.RecreateIntermediateObjects)
				InvalidateIntermediateObjects();
			else if (mode == RecreateSlidesMode.RecreateRanges)
				InvalidateRanges();

			// Also covers the first build, when no intermediate objects exist yet.
			if (intermediateObjects == null)
				CreateIntermediateObjects();


			Rect contentBounds = GetSlideContentBounds();
			// All ranges are measured at the content width, which is the slide width minus the
			// left and right margins.
			CreateRanges(contentBounds.Width);


			this.slides = new List<Slide>();

			SlideCaptionStyle captionStyle = this.SlideCaptionStyle;

			// With an empty body and any captioned style, a caption-only slide is still produced.
			// The local value only decides whether that slide is appended; Append takes the slide
			// layout from the stored style. With NoCaption and an empty body, the result has no
			// slides.
			if (ranges.Count == 0 && captionStyle != SlideCaptionStyle.NoCaption)
				captionStyle = SlideCaptionStyle.HeadingThenContent;

			if (captionStyle == SlideCaptionStyle.HeadingThenContent)
				this.Append(this.captionRange);

			if (ranges.Count > 0)
			{
				FlowContentSlides(this.ranges, contentBounds, this.captionRange);

				if (copyrightRange != null)
					this.slides[this.slides.Count - 1].CopyrightRange = this.copyrightRange;
			}


			// raise the event
			OnSlidesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Rebuilds each cache only if it is null, so a caller controls what is re-measured by
		/// nulling fields first. A paragraph tagged with the string "SlideBreak" becomes a break
		/// marker. Images become image ranges, and any other object yields no range.
		/// </summary>
		private void CreateRanges(double width)
		{
			if (this.ranges == null)
			{
				this.ranges = new RangeCollection();
				for (int i = 0; i < intermediateObjects.Count; i++)
				{
					DependencyObject item = intermediateObjects[i];

					if (item is Paragraph)
					{
						Paragraph paragraph = (Paragraph)item;

						if (paragraph.Tag is string && ((string)paragraph.Tag).Equals("SlideBreak"))
							this.ranges.Add(new SlideBreakRange());
						else
							this.ranges.Add(new TextRange(this, paragraph, width));
					}
					else if (item is Image)
					{
						this.ranges.Add(new ImageRange(this, (Image)item, width));
					}
				}
			}

			if (this.captionRange == null)
				this.captionRange = CreateCaptionRange(width);

			if (this.copyrightRange == null)
				this.copyrightRange = CreateCopyrightRange(width);
		}

		/// <summary>
		/// Returns null for NoCaption or empty text. Rubric and Title styles map to their own text
		/// styles, and every other caption style uses Heading. The caption text is run through the
		/// style's text transformations first.
		/// </summary>
		private TextRange CreateCaptionRange(double width)
		{
			if (this.SlideCaptionStyle == SlideCaptionStyle.NoCaption)
				return null;

			if (this.captionText == null || this.captionText.Length == 0)
				return null;


			SlideStyleNames styleName = SlideStyleNames.Heading;
			if (this.SlideCaptionStyle == SlideCaptionStyle.RubricThenContent)
				styleName = SlideStyleNames.Rubric;
			else if (this.SlideCaptionStyle == SlideCaptionStyle.TitleThenContent)
				styleName = SlideStyleNames.Title;

			SlideTextStyle textStyle = slideTextStylesheet[styleName];

			string captionText = textStyle.ApplyTextTransformations(this.captionText);
			// Only these two entities are turned back into characters; any other entity text stays
			// as written.
			captionText = captionText.Replace("&gt;", ">").Replace("&lt;", "<");

			Paragraph captionParagraph = new Paragraph();
			captionParagraph.Inlines.Add(new Run(captionText));
			captionParagraph.Inlines.Add(new LineBreak());

			captionParagraph.Style = textStyle.ApplyStyle(typeof(Paragraph));

			// For example, a heading caption is measured with a one-line limit, while a rubric
			// caption may take any number of lines.
			int lineLimit = captionLineLimit;
			if (styleName == SlideStyleNames.Rubric) // rubric style has no limit but the others do
				lineLimit = int.MaxValue;

			return new TextRange(this, captionParagraph, width, lineLimit);
		}

		private TextRange CreateCopyrightRange(double width)
		{
			if (copyrightXaml == null || copyrightXaml.Length == 0)
				return null;

			SlideTextStyle textStyle = slideTextStylesheet[SlideStyleNames.Copyright];

			Paragraph copyrightParagraph = new Paragraph();
			copyrightParagraph.LoadXdml(copyrightXaml);
			copyrightParagraph.Style = textStyle.ApplyStyle(typeof(Paragraph));

			return new TextRange(this, copyrightParagraph, width);
		}

		/// <summary>
		/// Fills slides in order, aiming each slide at a target height equal to its bounds times
		/// the optimal weight, so content spreads evenly instead of leaving one short slide at the
		/// end. When the rest of a paragraph run fits, it is appended whole. An oversized range is
		/// split, squeezed by scaling, or moved to a new slide. Split remainders are inserted right
		/// after the current index and handled on the next iteration.
		/// </summary>
		private void FlowContentSlides(RangeCollection ranges, Rect contentBounds, TextRange captionRange)
		{
			// calculate optimal weight
			double height = this.captionRange == null ? 0 : this.captionRange.Height;
			// Reads the caption height from the field, which RecreateSlides passes in as the same
			// range.
			double optimalWeight = GetOptimalWeightOfSlides(ranges, contentBounds, height);

			Rect newContentBounds;
			double targetHeight;
			Slide slide = AppendInternal(captionRange, optimalWeight, out newContentBounds, out targetHeight);


			for (int i = 0; i < ranges.Count; i++)
			{
				// The break marker ends up on the slide it closes, and the next range starts a new
				// slide.
				if (ranges[i] is SlideBreakRange)
				{
					// add slidebreak range to range collection
					slide.BodyRanges.Add(ranges[i]);

					// start new slide
					slide = AppendInternal(captionRange, optimalWeight, out newContentBounds, out targetHeight);
					continue;
				}

				// Zero-height ranges are skipped and placed on no slide.
				if (ranges[i].Height == 0)
				{
					continue;
				}

				double remainingHeightOfCurrentParagraph = 0;
				// Sums the heights from here up to the next break or the end. For example, ranges
				// of 120 and 80 give 200, which fits a slide with 520 content height and 300
				// already used, because 200 is less than 220.
				for (int j = i; j < ranges.Count; j++)
				{
					if (ranges[j] is SlideBreakRange)
						break;

					remainingHeightOfCurrentParagraph += ranges[j].Height;
				}
				double remainingHeightOfCurrentSlide = newContentBounds.Height - slide.TotalHeight;

				// if the remainder of this block element fits on the current slide,
				// just put it there
				if (remainingHeightOfCurrentParagraph < remainingHeightOfCurrentSlide)
				{
					for (; i < ranges.Count; i++)
					{
						if (ranges[i] is SlideBreakRange)
						{
							// Steps back so the outer loop's increment lands on the break, which
							// then starts a new slide.
							i--;
							break;
						}

						slide.BodyRanges.Add(ranges[i]);
					}

					continue;
				}

				// adjust content bounds to make room for caption
				double availableHeight = targetHeight - slide.TotalHeight;
				// The available height counts against the target fill, while the maximum counts
				// against the full bounds. A range may exceed the target but never the maximum.
				double maximumHeight = newContentBounds.Height - slide.TotalHeight;

				// if this block element shouldn't fit on the remaining space of this
				// slide, create a new slide and move the item there
				if (ranges[i].Height > availableHeight)
				{
					// For example, 150 available for a range of 250 gives 0.6.
					double heightRatio = availableHeight / ranges[i].Height;

					if (ranges[i].CanSplit(availableHeight, maximumHeight))
					{
						IRange remainderRange = ranges[i].Split(availableHeight, maximumHeight);
						// The remainder is processed as the next range and may itself be split
						// again.
						ranges.Insert(i + 1, remainderRange);
					}

					// If the content fits the maximum space and we are more
					// than half-loaded, or the slide is still empty,
					// then squeeze it into the remaining space.
					else if ((ranges[i].Height) <= maximumHeight && heightRatio >= 0.5
						|| slide.BodyRanges.Count == 0)
					{
						// Reached when the range fits the full remaining space and at least half
						// of it fits the target, or when the slide has no body yet. The range
						// stays on this slide, scaled if the range allows it.
						if (ranges[i].CanScale(availableHeight, maximumHeight))
							ranges[i].Scale(availableHeight, maximumHeight);
					}

					else // start new slide
					{
						// The range moves to a new slide. There it may be both split and scaled,
						// because the two checks are not exclusive.
						slide = AppendInternal(captionRange, optimalWeight, out newContentBounds, out targetHeight);
						// adjust content bounds to make room for caption

						maximumHeight = newContentBounds.Height - slide.TotalHeight;
						availableHeight = targetHeight - slide.TotalHeight;

						// if this block element shouldn't fit on the remaining space of this
						// slide, create a new slide and move the item there
						if (ranges[i].Height > availableHeight)
						{
							if (ranges[i].CanSplit(availableHeight, maximumHeight))
							{
								IRange remainderRange = ranges[i].Split(availableHeight, maximumHeight);
								ranges.Insert(i + 1, remainderRange);
							}

							if (ranges[i].CanScale(availableHeight, maximumHeight))
								ranges[i].Scale(availableHeight, maximumHeight);
						}
					}
				}

				// Reached for ranges that fit the target directly, and for ranges that were split,
				// scaled or moved.
				slide.BodyRanges.Add(ranges[i]);
			}
		}

		/// <summary>
		/// Used only for the weight estimate; Append decides the actual layout of each slide.
		/// </summary>
		private SlideLayout GetLayoutOfFirstSlide()
		{
			// use ContentWithCaption for the first slide
			// when the caption goes before or after the content
			if (this.slideCaptionStyle == SlideCaptionStyle.CaptionThenContent
				 || this.slideCaptionStyle == SlideCaptionStyle.ContentThenCaption)
				return SlideLayout.ContentWithCaption;

			// just use content for the others
			return SlideLayout.Content;
		}

		private SlideLayout GetLayoutOfSecondSlide()
		{
			// the following slides keep the caption only when it goes before the content
			if (this.slideCaptionStyle == SlideCaptionStyle.CaptionThenContent)
				return SlideLayout.ContentWithCaption;

			// just use content for the others
			return SlideLayout.Content;
		}

		/// <summary>
		/// Estimates how many slides the body needs and returns the fraction of their space it
		/// fills. For example, with content bounds of 520, a caption of 120 and the
		/// ContentThenCaption style, the first slide gives 400 and later ones 520. A body of 1000
		/// then grows the running total 400, 920, 1440, for a weight of about 0.694. An empty body
		/// gives 0.
		/// </summary>
		private double GetOptimalWeightOfSlides(RangeCollection ranges, Rect contentBounds, double captionHeight)
		{
			// calculate first slide's content height
			double firstHeight = contentBounds.Height;
			if (this.GetLayoutOfFirstSlide() == SlideLayout.ContentWithCaption)
				firstHeight -= captionHeight;

			double iterationHeight = contentBounds.Height;
			if (this.GetLayoutOfSecondSlide() == SlideLayout.ContentWithCaption)
				iterationHeight -= captionHeight;

			double contentHeight = ranges.TotalHeight;

			int slideCount = 1;
			double n = firstHeight;
			while (contentHeight > n)
			{
				slideCount++;
				n += iterationHeight;
			}

			// The running total is at least the first slide's height, so the weight is at most 1
			// when that height is positive.
			return contentHeight / n;
		}

		/// <summary>
		/// Appends a slide and reports its content bounds and target fill height. Bounds shrink by
		/// the caption height only when a caption exists and the layout shows it. For example,
		/// bounds of 520 minus a caption of 120 is 400, and times 0.694 gives a target of about
		/// 278.
		/// </summary>
		private Slide AppendInternal(TextRange captionRange, double optimalWeight, out Rect bounds, out double targetHeight)
		{
			Slide slide = this.Append(captionRange);

			// adjust content bounds to make room for caption
			bounds = this.GetSlideContentBounds();
			if (captionRange != null && slide.Layout == SlideLayout.ContentWithCaption)
				bounds.Height -= captionRange.Height;
			targetHeight = bounds.Height * optimalWeight;

			return slide;
		}

		/// <summary>
		/// Slide numbers are 1-based and follow the current count. Derived classes can override how
		/// slides are built and stored.
		/// </summary>
		protected virtual Slide Append(SlideLayout layout, TextRange captionRange)
		{
			int n = slides.Count + 1;
			Slide slide = new Slide(this, n, layout, captionRange, null);
			this.slides.Add(slide);

			return slide;
		}

		/// <summary>
		/// The layout follows the stored caption style and whether this is the group's first slide;
		/// unlisted style values take the default branch.
		/// </summary>
		private Slide Append(TextRange captionRange)
		{
			SlideLayout layout;
			switch (this.slideCaptionStyle)
			{
				case SlideCaptionStyle.CaptionThenContent:
					layout = SlideLayout.ContentWithCaption;
					break;
				case SlideCaptionStyle.NoCaption:
					layout = SlideLayout.Content;
					break;
				case SlideCaptionStyle.HeadingThenContent:
					if (slides.Count > 0)
						layout = SlideLayout.Content;
					else
						layout = SlideLayout.Heading;
					break;
				case SlideCaptionStyle.RubricThenContent:
					layout = SlideLayout.Rubric;
					break;
				case SlideCaptionStyle.TitleThenContent:
					layout = SlideLayout.Title;
					break;
				case SlideCaptionStyle.ContentThenCaption:
				default:
					if (slides.Count > 0)
						layout = SlideLayout.Content;
					else 
						layout = SlideLayout.ContentWithCaption;
					break;
			}

			return this.Append(layout, captionRange);
		}
		#endregion

		#region Event handlers
		void xamlSource_XamlChanged(object sender, EventArgs e)
		{
			this.OnXamlSourceChanged(e);
		}

		/// <summary>
		/// Called when the XAML source has changed.
		/// </summary>
		/// <param name="e">e</param>
		protected virtual void OnXamlSourceChanged(EventArgs e)
		{
			RecreateSlides(RecreateSlidesMode.RecreateIntermediateObjects);
		}

		/// <summary>
		/// Handles the PropertyChanged event of the settings object.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A size or margin change alters the content width, so everything is rebuilt from the
			// source.
			this.slideSize = settings.Size;
			this.margins = settings.Margins;

			RecreateSlides(RecreateSlidesMode.RecreateIntermediateObjects);
		}

		/// <summary>
		/// Handles the ItemPropertyChanged event of the slideTextStylesheet object.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void slideTextStylesheet_ItemPropertyChanged(object sender, RENVATRA.Data.ItemPropertyChangedEventArgs e)
		{
			// An item's style change can affect the styling applied during the walk, so the
			// intermediate objects are rebuilt.
			RegenerateSlides();
		}

		/// <summary>
		/// Handles the PropertyChanged event of the slideTextStylesheet object.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void slideTextStylesheet_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A stylesheet-level change only re-measures the ranges; the styled intermediate
			// objects are kept.
			ReflowSlides();
		}
		#endregion

		protected virtual void OnSlidesChanged(EventArgs e)
		{
			if (SlidesChanged != null)
				SlidesChanged(this, e);
		}

		protected enum RecreateSlidesMode
		{
			RecreateIntermediateObjects,
			RecreateRanges,
			ReflowRanges,
		}

		/// <summary>
		/// Turns each row of a two-column table into one paragraph, in row-group order. The first
		/// column's absolute width becomes a hanging indent, and auto or star widths give no
		/// indent.
		/// </summary>
		public static List<Paragraph> ConvertResponsorialTableToParagraphs(Table table)
		{
			List<Paragraph> paragraphs = new List<Paragraph>();

			if (table.Columns.Count != 2)
				throw new ArgumentException("table");

			// get the grid length
			GridLength width = table.Columns[0].Width;
			double indent = width.IsAbsolute ? width.Value : 0;

			// add a paragraph for each row
			foreach (TableRowGroup rowGroup in table.RowGroups)
			{
				foreach (TableRow row in rowGroup.Rows)
				{
					paragraphs.Add(ConvertResponsorialTableRowToParagraph(row, indent));
				}
			}

			return paragraphs;
		}

		/// <summary>
		/// For example, an indent of 48 gives a left margin of 48 and a first-line indent of minus
		/// 48. The first cell's text therefore starts at the left edge and later lines align with
		/// the second column.
		/// </summary>
		private static Paragraph ConvertResponsorialTableRowToParagraph(TableRow row, double indent)
		{
			Paragraph p = new Paragraph();
			p.Margin = new Thickness(indent, 0, 0, 0);
			p.TextIndent = -indent;

			if (row.Cells.Count != 2)
				throw new ArgumentException();

			List<Paragraph> cell1 = GetParagraphsInTableCell(row.Cells[0]);
			List<Paragraph> cell2 = GetParagraphsInTableCell(row.Cells[1]);

			// The first cell must flatten to exactly one paragraph. The second cell may hold
			// several paragraphs, which are joined with line breaks after a tab.
			if (cell1.Count != 1)
				throw new ArgumentException();

			CopyInlines(cell1[0].Inlines, p.Inlines);
			p.Inlines.Add(new Run("\t"));

			for (int i = 0; i < cell2.Count; i++)
			{
				if (i > 0)
					p.Inlines.Add(new LineBreak());

				Paragraph p2 = cell2[i];
				CopyInlines(p2.Inlines, p.Inlines);
			}

			return p;
		}

		/// <summary>
		/// Adds clones, not the originals, since a WPF element can belong to only one collection;
		/// the source collection is left in place.
		/// </summary>
		public static void CopyInlines(InlineCollection source, InlineCollection destination)
		{
			for (Inline il = source.FirstInline; il != null; il = il.NextInline)
			{
				Inline newInline = CloneInline(il);
				destination.Add(newInline);
			}
		}

		/// <summary>
		/// Whatever the clone already holds, a Span's children are copied in by recursion and a
		/// Run's Text is set from the source.
		/// </summary>
		static Inline CloneInline(Inline inline)
		{
			Inline newInline = (Inline)inline.Clone();

			if (newInline is Span)
			{
				CopyInlines(((Span)inline).Inlines, ((Span)newInline).Inlines);
			}
			else if (newInline is Run)
			{
				((Run)newInline).Text = ((Run)inline).Text;
			}

			return newInline;
		}

		/// <summary>
		/// Sections inside the cell are flattened, so nested paragraphs are returned in document
		/// order.
		/// </summary>
		private static List<Paragraph> GetParagraphsInTableCell(TableCell cell)
		{
			List<Paragraph> paragraphs = new List<Paragraph>();
			GetParagraphsInBlocksRecursive(cell.Blocks, paragraphs);

			return paragraphs;
		}

		private static void GetParagraphsInBlocksRecursive(BlockCollection blocks, List<Paragraph> paragraphs)
		{
			for (Block block = blocks.FirstBlock; block != null; block = block.NextBlock)
			{
				if (block is Paragraph)
				{
					paragraphs.Add((Paragraph)block);
				}
				else if (block is Section)
				{
					GetParagraphsInBlocksRecursive(((Section)block).Blocks, paragraphs);
				}
				else
				{
					// Any block in a cell other than a paragraph or section rejects the whole
					// table.
					throw new ArgumentException();
				}
			}
		}
	}
}
