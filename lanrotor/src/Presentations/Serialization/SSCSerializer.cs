/*
 * Converts an array of slide trays into one XML cue document and streams it out as text.
 * WritePresentation writes a header, then one cue per tray through WriteSlideTray, then a footer.
 * Each cue is assembled as an XmlTag tree from helper builders and written with a single call.
 * WriteSlideTray sets the per-tray printStylesheet before the header, footer and play-order
 * builders read it, and the slide settings stored by WritePresentation feed GetTextData. Slide
 * text reaches the output by rebuilding each slide's formatted lines into a WPF FlowDocument and
 * converting that document to RTF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;


using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Documents;
using RENVATRA.Xml;

using LANROTOR;
using LANROTOR.Controls;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Presentations.Serialization
{
	/// <summary>
	/// Writes the cue document to the stream given to the constructor. A call to WritePresentation
	/// closes that stream, so each instance is good for one document.
	/// </summary>
	public class SSCSerializer : IPresentationSerializer
	{
		/// <summary>
		/// Target stream; the StreamWriter made in WritePresentation wraps it and closes it when
		/// the writer is closed.
		/// </summary>
		private Stream stream;
		private StreamWriter writer;
		/// <summary>
		/// Running cue counter that gives each cue element its name suffix (CueN0, CueN1, ...). It
		/// is not reset, so a second WritePresentation call would continue the numbering.
		/// </summary>
		private uint nSlide;
		/// <summary>
		/// Kept by WritePresentation so GetTextData can read slide size and margins while trays are
		/// written.
		/// </summary>
		private SlideSettings settings;
		/// <summary>
		/// Replaced for every tray in WriteSlideTray and read by GetHeader, GetFooter and GetRtf,
		/// so those builders must run after it is set.
		/// </summary>
		private PrintTextStylesheet printStylesheet;

		public SSCSerializer(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			this.stream = stream;
		}

		#region IPresentationSerializer Members

		/// <summary>
		/// Writes header, trays and footer in that order. The finally block closes the writer even
		/// when a tray fails, which also closes the underlying stream. A partial document may then
		/// be left in it.
		/// </summary>
		public void WritePresentation(ServiceElementSlideTray[] trays, SlideSettings slideSettings, DocumentInfo documentInfo)
		{
			this.settings = slideSettings;
			try
			{
				// The StreamWriter(Stream) constructor encodes UTF-8 without a byte order mark,
				// which agrees with the declaration written in the header.
				this.writer = new StreamWriter(this.stream);

				WritePresentationHeader(trays);
				foreach (var tray in trays)
					WriteSlideTray(tray);
				WritePresentationFooter();
			}
			finally
			{
				if (this.writer != null)
					this.writer.Close();
			}
		}

		#endregion

		/// <summary>
		/// Everything goes out with Write rather than WriteLine, so the document has no line breaks
		/// between elements. TotalCues equals trays.Length because exactly one cue element is
		/// written per tray.
		/// </summary>
		private void WritePresentationHeader(ServiceElementSlideTray[] trays)
		{
			this.writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
			this.writer.Write("<MediaShout_Document>");
			this.writer.Write("<Version>30</Version>");
			this.writer.Write("<Locked>0</Locked>");
			this.writer.Write("<Packed>0</Packed>");
			this.writer.Write("<TotalCues>");
			this.writer.Write(trays.Length);
			this.writer.Write("</TotalCues>");
		}

		private void WritePresentationFooter()
		{
			this.writer.Write("</MediaShout_Document>");
		}

		/// <summary>
		/// Builds one cue element for a tray and writes it. Common tags come first, then either the
		/// non-song block (split mode, header, footer, title screen) or the song block (metadata
		/// and content). Scripture cues are non-song, so they receive the non-song block plus the
		/// book and verse tags.
		/// </summary>
		private void WriteSlideTray(ServiceElementSlideTray tray)
		{
			var element = tray.ServiceElementSlideGroup.ServiceElement;

			// set content name
			var originalContentName = element.SelectedContentName;
			// When the selected content's format has images, the element is switched to its
			// package's text content for the duration of the write. The original name is put back
			// after writing.
			var contentName = element.GetActualContentName();
			if (contentName != null && contentName.Format.HasImages)
			{
				var package = element.ActualSelectedPackage;
				if (package != null)
					element.SelectedContentName = package.GetContentName(ContentType.Text);
			}

			// Must be set before the child tags below are built, because GetPlayOrder, GetHeader
			// and GetFooter render RTF with it.
			printStylesheet = tray.ServiceElementSlideGroup.SlideTemplate.Values.ToPrintTextStylesheet();

			var cueType = element.GetCueType();

			var cueTag = new XmlTag("CueN" + nSlide);
			nSlide++;
			// The array initializer calls its builders left to right, so the order of child tags
			// in the output follows this list.
			cueTag.Children.Add(new XmlTag[]
			{
				new XmlTag("CueType", ((int)cueType).ToString()),
				new XmlTag("Title", element.GetCaption(false)),
				new XmlTag("CreateTime", GetTimeTags()),
				new XmlTag("ModificationTime", GetTimeTags()),
				new XmlTag("TemplateModified", GetTimeTags()),
				new XmlTag("Template", "Standard"),
				new XmlTag("AutoExpand", "1"),
				new XmlTag("AutoCollapse", "1"),
				new XmlTag("NotShowOneSubcue", "1"),
				new XmlTag("HideThumbnails", "0"),
				new XmlTag("CueNameType", "1"),
				new XmlTag("TemplateFlags", "42"),
				new XmlTag("TemplateDescription", TagGate.Empty),
				GetForeground(tray),
				GetTextData(tray),
				GetPlayOrder(tray, cueType),
				new XmlTag("FGTransition", "0"),
				new XmlTag("FGTransitionSpeed", "0"),
				GetBackground(tray),
				GetSoundtrack(),
				new XmlTag("bFadeIn", "0"),
				new XmlTag("bFadeOut", "0"),
				new XmlTag("TimeFadeIn", "1"),
				new XmlTag("TimeFadeOut", "1"),
				new XmlTag("Skip", "0"),
				new XmlTag("Notes", TagGate.Empty),
			});
			// Scripture and every other non-song cue take this branch.
			if (cueType != CueType.Song)
			{
				cueTag.Children.Add(new XmlTag[]
				{
					new XmlTag("SplitMode", "1"),
					GetHeader(tray),
					GetFooter(tray),
					GetTitleScreen(tray),
					new XmlTag("IncludeTitleScreen", "0"),
					new XmlTag("IncludeBlankScreen", "0"),
					new XmlTag("IncludeBlankScreenTop", "0"),
				});
			}
			if (cueType == CueType.Song)
			{
				var songTitle = "LANROTOR Temp";
				var songId = "LANROTOR-0000";
				cueTag.Children.Add(new XmlTag[]
				{
					new XmlTag("SongTitle", songTitle),
					new XmlTag("SongID", songId),
					new XmlTag("Author", TagGate.Empty),
					new XmlTag("Copyright", TagGate.Empty),
					new XmlTag("CCLI", TagGate.Empty),
					new XmlTag("Info", TagGate.Empty),
					new XmlTag("Hymnal", TagGate.Empty),
					GetContent(tray),
					new XmlTag("Groups", new XmlTag[]
					{
						new XmlTag("ArraySize", "0")
					})
				});
			}
			if (cueType == CueType.Scripture)
			{
				var package = element.ActualSelectedPackage;
				var reading = package.Package as ReadingPackage;
				if (reading != null)
				{
					var pericope = reading.Pericope;
					var ranges = pericope.RangeList;
					// Sorts the pericope's range list in place, so the first entry holds the
					// lowest start and the last holds the highest end. This assumes the list has
					// at least one range.
					ranges.Sort(true);
					// Both positions are later split into chapter and verse through
					// Pericope.GetChapter and Pericope.GetVerse.
					var startPos = ranges[0].low;
					var endPos = ranges[ranges.Count - 1].high;
					cueTag.Children.Add(new XmlTag[]
					{
						new XmlTag("Book", pericope.BookName),
						new XmlTag("BookNumber", "102"),
						new XmlTag("Abbrev", "ESV"),
						new XmlTag("Version", "English Standard Verison"),
						new XmlTag("FirstChapter", Pericope.GetChapter(startPos).ToString()),
						new XmlTag("LastChapter", Pericope.GetChapter(endPos).ToString()),
						new XmlTag("FirstVerse", Pericope.GetVerse(startPos).ToString()),
						new XmlTag("LastVerse", Pericope.GetVerse(endPos).ToString()),
						new XmlTag("PageRange", TagGate.Empty),
					});
				}
				else
				{
					// When the selected package is not a ReadingPackage, fixed book, chapter and
					// verse values are written instead.
					cueTag.Children.Add(new XmlTag[]
					{
						new XmlTag("Book", "Genesis"),
						new XmlTag("BookNumber", "102"),
						new XmlTag("Abbrev", "ESV"),
						new XmlTag("Version", "English Standard Verison"),
						new XmlTag("FirstChapter", 1.ToString()),
						new XmlTag("LastChapter", 1.ToString()),
						new XmlTag("FirstVerse", 1.ToString()),
						new XmlTag("LastVerse", 1.ToString()),
						new XmlTag("PageRange", TagGate.Empty),
					});
				}
			}

			// The whole cue is serialized in one write. If building any part throws, nothing for
			// this cue reaches the stream.
			this.writer.Write(cueTag.ToStringHierarchical());

			// restore the original content name
			element.SelectedContentName = originalContentName;
		}

		/// <summary>
		/// Uses the stylesheet image path only when it is non-null and the file exists, with source
		/// type 0. Otherwise it writes the literal "(color)" with source type 7, leaving the packed
		/// colour as the background.
		/// </summary>
		private static XmlTag GetBackground(ServiceElementSlideTray tray)
		{
			var stylesheet = tray.ServiceElementSlideGroup.SlideTextStylesheet;
			int sourceType = 0;
			string background = stylesheet.BackgroundImagePath;
			if (background == null || !File.Exists(background))
			{
				background = "(color)";
				sourceType = 7;
			}
			var backgroundColor = stylesheet.BackgroundColor;
			// Packs the colour with red in the low byte: R=255, G=128, B=0 gives 255 + 32768 + 0 =
			// 33023. Alpha is dropped.
			int backgroundColorInt = backgroundColor.R + (backgroundColor.G << 8) + (backgroundColor.B << 16);
			return new XmlTag("Background", new ForegroundBackgroundOrSoundtrack
			{
				Layout = new ForegroundBackgroundOrSoundtrackLayout
				{
					Height = 7200,
					Width = 9600
				},
				LayoutType = 3,
				LayoutType2 = 3,
				TransNumber = 0,
				TransNumber1 = 0,
				TransitionName = "dissolve",
				Loop = 1,
				BackgroundColor = backgroundColorInt,
				Path = background,
				SourceType = sourceType,
				TemplateFlags = 133,
			}.ToTags());
		}

		/// <summary>
		/// Emits an ArraySize tag followed by one Element tag per slide, numbered from 1 in Number.
		/// Only song cues call it.
		/// </summary>
		private static XmlTag GetContent(ServiceElementSlideTray tray)
		{
			var content = new XmlTag("Content", new XmlTag[]
			{
				new XmlTag("ArraySize", tray.Count.ToString())
			});
			Slide slide;
			for (int i = 0; i < tray.Count; i++)
			{
				slide = tray.GetSlideForIndex(i);
				content.Children.Add(new XmlTag[]
				{
					new XmlTag("Element" + i.ToString(), new XmlTag[]
					{
						new XmlTag("Number", (i + 1).ToString()),
						new XmlTag("Type", "0"),
						new XmlTag("strText", GetPlainText(slide))
					})
				});
			}
			return content;
		}

		private XmlTag GetFooter(ServiceElementSlideTray tray)
		{
			string rtf =
				@"{\rtf1\ansi\ansicpg1252\uc0\deff0{\fonttbl {\f0\fswiss\fcharset0\fprq2 Arial;} {\f1\froman\fcharset2\fprq2 Symbol;}} {\colortbl;\red0\green0\blue0;\red255\green255\blue255;\red255\green255\blue255;} {\stylesheet{\s0\f0\fs24 [Normal];}{\*\cs10\additive Default Paragraph Font;}} {\*\generator TX_RTF32 10.1.323.500;} \deftab1134\paperw12240\paperh15840\margl0\margt0\margr0\margb0\pard\plain\f0\fs44\cf3\par }";
			int placement = 0;
			var slide = tray.Count > 0 ? tray.GetSlideForIndex(tray.Count - 1) : null;
			if (slide != null && slide.CopyrightRange != null)
			{
				placement = 3;
				var document = new FlowDocument();
				var copyright = new RENVATRA.Documents.Copyright();
				AddRangeToInlines(slide.CopyrightRange, copyright.Inlines);
				document.Blocks.Add(new Paragraph(copyright));
				rtf = document.ToRtf(this.printStylesheet);
			}
			return new XmlTag("Footer", new XmlTag[]
			{
				new XmlTag("RTFText", rtf),
				new XmlTag("Placement", placement.ToString()),
				new XmlTag("BreakOnLastPos", "0"),
			});
		}

		/// <summary>
		/// Foreground settings are the same for every cue; the tray argument does not affect the
		/// result.
		/// </summary>
		private static XmlTag GetForeground(ServiceElementSlideTray tray)
		{
			return new XmlTag("Foreground", new ForegroundBackgroundOrSoundtrack
			{
				TransitionName = "dissolve",
				TransNumber1 = 1,
				TransNumber = 1,
				Grain = 1,
				SourceType = 1,
				TemplateFlags = 6,
				LayoutType = 2,
				LayoutType2 = 2,
				Layout = new ForegroundBackgroundOrSoundtrackLayout
				{
					Width = 7200,
					Height = 7200,
				},
			}.ToTags());
		}

		/// <summary>
		/// Maps caption style Top to placement 1 and Bottom to placement 2; any other style gives 0
		/// and keeps the fixed blank RTF. For a non-empty tray with placement above 0, the RTF is
		/// regenerated from the first slide even when that slide has no caption, giving an empty
		/// document's RTF.
		/// </summary>
		private XmlTag GetHeader(ServiceElementSlideTray tray)
		{
			string rtf =
				@"{\rtf1\ansi\ansicpg1252\uc0\deff0{\fonttbl {\f0\fswiss\fcharset0\fprq2 Arial;} {\f1\froman\fcharset2\fprq2 Symbol;}} {\colortbl;\red0\green0\blue0;\red255\green255\blue255;\red255\green255\blue255;} {\stylesheet{\s0\f0\fs24 [Normal];}{\*\cs10\additive Default Paragraph Font;}} {\*\generator TX_RTF32 10.1.323.500;} \deftab1134\paperw12240\paperh15840\margl0\margt0\margr0\margb0\pard\plain\f0\fs44\cf3\par }";
			var captionStyle = tray.ServiceElementSlideGroup.SlideCaptionStyle;
			int placement = 0;
			if (captionStyle == SlideCaptionStyle.Top)
				placement = 1;
			else if (captionStyle == SlideCaptionStyle.Bottom)
				placement = 2;
			if (tray.Count > 0 && placement > 0)
			{
				var document = new FlowDocument();
				var slide = tray.GetSlideForIndex(0);
				if (slide.CaptionRange != null)
				{
					var caption = new Caption();
					AddRangeToBlocks(slide.CaptionRange, caption.Blocks);
					document.Blocks.Add(caption);
				}
				rtf = document.ToRtf(this.printStylesheet);
			}
			return new XmlTag("Header", new XmlTag[]
			{
				new XmlTag("RTFText", rtf),
				new XmlTag("Placement", placement.ToString()),
				new XmlTag("BreakOnLastPos", "0"),
			});
		}

		private static string GetPlainText(Slide slide)
		{
			return "";
		}

		/// <summary>
		/// Writes one Element per slide. For song cues, Number counts 1..n with Type 0 and Sub 0.
		/// For other cues, Number is 0 with Type 201 and Sub counting 1..n. With 3 non-song slides
		/// this gives Sub values 1, 2 and 3.
		/// </summary>
		private XmlTag GetPlayOrder(ServiceElementSlideTray tray, CueType cueType)
		{
			var playOrder = new XmlTag("PlayOrder", new XmlTag[]
			{
				new XmlTag("ArraySize", tray.Count.ToString())
			});
			bool isLast;
			Slide slide;
			int container, how, subNumber;
			int nextSymbol = 0;
			for (int i = 0; i < tray.Count; i++)
			{
				isLast = i + 1 == tray.Count;
				slide = tray.GetSlideForIndex(i);
				container = 201;
				how = 0;
				subNumber = i + 1;
				if (cueType == CueType.Song)
				{
					container = 0;
					how = i + 1;
					subNumber = 0;
				}
				// NextSymbol is 12 only for a non-last slide that ends with a slide break. The
				// last slide always gets 0, whatever its break flag says.
				if (isLast || !slide.EndsWithSlideBreak)
					nextSymbol = 0;
				else
					nextSymbol = 12;
				playOrder.Children.Add(new XmlTag[]
				{
					new XmlTag("Element" + i.ToString(), new XmlTag[]
					{
						new XmlTag("Number", how.ToString()),
						new XmlTag("Type", container.ToString()),
						new XmlTag("Title", TagGate.Empty),
						new XmlTag("TitleType", "0"),
						new XmlTag("Note", TagGate.Empty),
						new XmlTag("NoteType", "0"),
						new XmlTag("Sub", subNumber.ToString()),
						new XmlTag("NextSymbol", nextSymbol.ToString()),
						new XmlTag("LastBreak", "0"),
						new XmlTag("FirstBlank", "0"),
						new XmlTag("Text", GetRtf(slide, tray.ServiceElementSlideGroup.SlideTextStylesheet, cueType)),
						new XmlTag("Background", new ForegroundBackgroundOrSoundtrack
						{
							PiconMark = 1000,
							AdvanceTime = 5000,
							SourceType = -1
						}.ToTags()),
						GetSoundtrack(),
						new XmlTag("PageNumber", TagGate.Empty),
					})
				});
			}
			return playOrder;
		}

		/// <summary>
		/// Builds the slide's FlowDocument and renders it to RTF using the current tray's
		/// printStylesheet.
		/// </summary>
		private string GetRtf(Slide slide, SlideTextStylesheet template, CueType cueType)
		{
			var document = this.CreateFlowDocument(slide, cueType);
			return document.ToRtf(this.printStylesheet);
		}

		/// <summary>
		/// A record with every field at its class default, used both for the cue soundtrack and for
		/// each play-order element.
		/// </summary>
		private static XmlTag GetSoundtrack()
		{
			return new XmlTag("Soundtrack", new ForegroundBackgroundOrSoundtrack().ToTags());
		}

		/// <summary>
		/// Slide size is scaled by 8.333... and margins by 12, each truncated toward zero. A width
		/// of 1024 gives 8533, and a left margin of 10 gives 120. Vertical alignment is 2 for the
		/// two description caption styles and 0 otherwise.
		/// </summary>
		private XmlTag GetTextData(ServiceElementSlideTray tray)
		{
			var screenConversion = 8.333333333333334;
			var width = (int)(this.settings.Size.Width * screenConversion);
			var height = (int)(this.settings.Size.Height * screenConversion);
			var left = (int)(this.settings.Margins.Left * 12.0);
			var top = (int)(this.settings.Margins.Top * 12.0);
			var right = (int)(this.settings.Margins.Right * 12.0);
			var bottom = (int)(this.settings.Margins.Bottom * 12.0);
			var alignment = 0;
			var captionStyle = tray.ServiceElementSlideGroup.SlideCaptionStyle;
			if (captionStyle == SlideCaptionStyle.DescriptionCenterLyrics || captionStyle == SlideCaptionStyle.DescriptionBelowLyrics)
				alignment = 2;
			return new XmlTag("TextData", new XmlTag[]
			{
				new CharacterFormat().ToTag(),
				new ParagraphFormat().ToTag(),
				new XmlTag("GridLines", "1"),
				new XmlTag("TopIndent", top.ToString()),
				new XmlTag("BottomIndent", bottom.ToString()),
				new XmlTag("LeftIndent", left.ToString()),
				new XmlTag("RightIndent", right.ToString()),
				new XmlTag("AlignmentVert", alignment.ToString()),
				new TextEffect().ToTag(),
				new XmlTag("SizeScreenX", width.ToString()),
				new XmlTag("SizeScreenY", height.ToString()),
				new XmlTag("Flags", "0"),
			});
		}

		/// <summary>
		/// Reads local time once per call, and each cue calls this three times, so the three time
		/// tags can differ when a second boundary passes between calls.
		/// </summary>
		private static XmlTagCollection GetTimeTags()
		{
			var t = DateTime.Now;
			var collection = new XmlTagCollection();
			collection.Add(new XmlTag[] { new XmlTag("Second", t.Second.ToString()) });
			collection.Add(new XmlTag[] { new XmlTag("Minute", t.Minute.ToString()) });
			// The "%" prefix makes H a custom format specifier, giving the 24-hour hour without a
			// leading zero. A bare "H" would be parsed as a standard format string and rejected.
			collection.Add(new XmlTag[] { new XmlTag("Hour", t.ToString("%H")) });
			collection.Add(new XmlTag[] { new XmlTag("Day", t.Day.ToString()) });
			collection.Add(new XmlTag[] { new XmlTag("Month", t.Month.ToString()) });
			collection.Add(new XmlTag[] { new XmlTag("Year", t.Year.ToString()) });
			return collection;
		}

		/// <summary>
		/// Always writes the fixed blank RTF with placement 0; the tray does not affect the result.
		/// </summary>
		private static XmlTag GetTitleScreen(ServiceElementSlideTray tray)
		{
			string rtf =
				@"{\rtf1\ansi\ansicpg1252\uc0\deff0{\fonttbl {\f0\fswiss\fcharset0\fprq2 Arial;} {\f1\froman\fcharset2\fprq2 Symbol;}} {\colortbl;\red0\green0\blue0;\red255\green255\blue255;\red255\green255\blue255;} {\stylesheet{\s0\f0\fs24 [Normal];}{\*\cs10\additive Default Paragraph Font;}} {\*\generator TX_RTF32 10.1.323.500;} \deftab1134\paperw12240\paperh15840\margl0\margt0\margr0\margb0\pard\plain\f0\fs44\cf3\par }";
			return new XmlTag("TitleScreen", new XmlTag[]
			{
				new XmlTag("RTFText", rtf),
				new XmlTag("Placement", "0"),
				new XmlTag("BreakOnLastPos", "0"),
			});
		}

		private FlowDocument CreateFlowDocument(Slide slide, CueType cueType)
		{
			var document = new FlowDocument();
			if (slide.CaptionRange != null && cueType == CueType.Song)
			{
				var caption = new Caption();
				AddRangeToBlocks(slide.CaptionRange, caption.Blocks);
				document.Blocks.Add(caption);
			}
			if (slide.BodyRanges.Count > 0)
			{
				var body = new Body();
				foreach (var range in slide.BodyRanges)
				{
					// Only TextRange body ranges are converted. Any other range type is logged and
					// skipped, so the slide is still written without that content.
					var textRange = range as TextRange;
					if (textRange != null)
						AddRangeToBlocks(textRange, body.Blocks);
					else
						AppLog.WriteLine("SSCSerializer.CreateFlowDocument: unrecognized range '" + range.GetType().Name + "'.");
				}
				document.Blocks.Add(body);
			}
			if (slide.CopyrightRange != null && cueType == CueType.Song)
			{
				var copyright = new RENVATRA.Documents.Copyright();
				AddRangeToInlines(slide.CopyrightRange, copyright.Inlines);
				document.Blocks.Add(new Paragraph(copyright));
			}
			return document;
		}

		/// <summary>
		/// Groups consecutive lines into paragraphs. A paragraph is opened lazily before the next
		/// line and closed when a line's last text run is an end-of-paragraph marker. With lines A,
		/// B (ending a paragraph) and C, the result is one paragraph holding A and B, and a second
		/// holding C.
		/// </summary>
		private void AddRangeToBlocks(TextRange textRange, BlockCollection blocks)
		{
			var lines = textRange.Lines;
			Paragraph paragraph = null;
			IList<TextSpan<TextRun>> spans;
			for (int i = 0; i < lines.Count; i++)
			{
				var line = lines[i];
				if (paragraph == null)
				{
					paragraph = new Paragraph();
					blocks.Add(paragraph);
					// Each new paragraph copies the locally set properties of the range's source
					// paragraph, so all paragraphs from one range share its formatting.
					CopyParagraphProperties(textRange.OriginalParagraph, paragraph);
				}
				AddTextLineToInlines(line, paragraph.Inlines);
				spans = line.GetTextRunSpans();
				// Reads the last span of the line, so each line is expected to have at least one
				// text run.
				if (spans[spans.Count - 1].Value is TextEndOfParagraph)
					paragraph = null;
			}
		}

		/// <summary>
		/// Appends all lines to the same inline collection with no separators or paragraph breaks.
		/// </summary>
		private void AddRangeToInlines(TextRange textRange, InlineCollection inlines)
		{
			var lines = textRange.Lines;
			foreach (var line in lines)
				AddTextLineToInlines(line, inlines);
		}

		/// <summary>
		/// Each glyph run becomes its own Span wrapping one Run. The run's characters are copied
		/// into the text, and its font family, size and weight go onto the span.
		/// </summary>
		private static void AddTextLineToInlines(TextLine line, InlineCollection inlines)
		{
			Run run;
			Span span;
			foreach (var cluster in line.GetIndexedGlyphRuns())
			{
				var glyphRun = cluster.GlyphRun;
				span = new Span(run = new Run());
				CopySpanProperties(glyphRun, span);
				var chars = glyphRun.Characters;
				var charArray = new char[chars.Count];
				chars.CopyTo(charArray, 0);
				run.Text = new string(charArray);
				inlines.Add(span);
			}
		}

		/// <summary>
		/// Walks only the values set locally on the source paragraph. Read-only properties are
		/// skipped because SetValue on them throws.
		/// </summary>
		private static void CopyParagraphProperties(Paragraph originalParagraph, Paragraph openParagraph)
		{
			LocalValueEntry property;
			var propertyEnumerator = originalParagraph.GetLocalValueEnumerator();
			while (propertyEnumerator.MoveNext())
			{
				property = propertyEnumerator.Current;
				if (!property.Property.ReadOnly)
					openParagraph.SetValue(property.Property, property.Value);
			}
		}

		private static void CopySpanProperties(GlyphRun glyphRun, Span span)
		{
			var glyphTypeface = glyphRun.GlyphTypeface;
			// The family name is looked up for the current culture's entry in the typeface's
			// name table, or the first entry if that culture is not listed.
			span.FontFamily = new FontFamily(GetFamilyName(glyphTypeface));
			span.FontSize = glyphRun.FontRenderingEmSize;
			// Carries the typeface weight across through its OpenType numeric value. Style and
			// stretch are not copied.
			span.FontWeight = FontWeight.FromOpenTypeWeight(glyphTypeface.Weight.ToOpenTypeWeight());
		}

		/// <summary>
		/// Returns null when the typeface lists no family names at all.
		/// </summary>
		private static string GetFamilyName(GlyphTypeface glyphTypeface)
		{
			string name;
			if (glyphTypeface.FamilyNames.TryGetValue(System.Globalization.CultureInfo.CurrentCulture, out name))
				return name;
			foreach (var entry in glyphTypeface.FamilyNames)
				return entry.Value;
			return null;
		}

		/// <summary>
		/// Fixed character format written as a "cf" element, with fields emitted in declaration
		/// order. GetTextData always uses the defaults.
		/// </summary>
		private class CharacterFormat
		{
			public int Mask = -536870897;
			public string Face = "Georgia";
			public int Effects;
			public int Height = 720;
			public int Offset;
			public int Color = 16777215;
			public int CharSet;
			public int PitchAndFamily = 18;
			public int BackColor;
			public int UnderlineType;

			public XmlTag ToTag()
			{
				var tags = new XmlTagCollection();
				tags.Add(new XmlTag[]
				{
					new XmlTag("Mask", Mask.ToString()),
					new XmlTag("Face", Face),
					new XmlTag("Effects", Effects.ToString()),
					new XmlTag("Height", Height.ToString()),
					new XmlTag("Offset", Offset.ToString()),
					new XmlTag("Color", Color.ToString()),
					new XmlTag("CharSet", CharSet.ToString()),
					new XmlTag("PitchAndFamily", PitchAndFamily.ToString()),
					new XmlTag("BackColor", BackColor.ToString()),
					new XmlTag("UnderlineType", UnderlineType.ToString()),
				});
				return new XmlTag("cf", tags);
			}
		}

		/// <summary>
		/// Fixed paragraph format written as a "pf" element. All fields are 0 except Alignment,
		/// which is 1.
		/// </summary>
		private class ParagraphFormat
		{
			public int StartIndent;
			public int RightIndent;
			public int Offset;
			public int Alignment = 1;
			public int SpaceBefore;
			public int SpaceAfter;
			public int LineSpacing;
			public int LineSpacingRule;

			public XmlTag ToTag()
			{
				var tags = new XmlTagCollection();
				tags.Add(new XmlTag[]
				{
					new XmlTag("StartIndent", StartIndent.ToString()),
					new XmlTag("RightIndent", RightIndent.ToString()),
					new XmlTag("Offset", Offset.ToString()),
					new XmlTag("Alignment", Alignment.ToString()),
					new XmlTag("SpaceBefore", SpaceBefore.ToString()),
					new XmlTag("SpaceAfter", SpaceAfter.ToString()),
					new XmlTag("LineSpacing", LineSpacing.ToString()),
					new XmlTag("LineSpacingRule", LineSpacingRule.ToString()),
				});
				return new XmlTag("pf", tags);
			}
		}

		/// <summary>
		/// Fixed shadow and outline settings written as a TextEffect element, with fields in
		/// declaration order.
		/// </summary>
		private class TextEffect
		{
			public int TextEffectType;
			public int ShadowX = 2;
			public int ShadowY = -2;
			public int ShadowOpacity = 70;
			public int ShadowColor = 1118481;
			public int OutlineWidth = 1;
			public int OutlineOpacity = 100;
			public int OutlineColor = 1118481;

			public XmlTag ToTag()
			{
				var tags = new XmlTagCollection();
				tags.Add(new XmlTag[]
				{
					new XmlTag("TextEffectType", TextEffectType.ToString()),
					new XmlTag("ShadowX", ShadowX.ToString()),
					new XmlTag("ShadowY", ShadowY.ToString()),
					new XmlTag("ShadowOpacity", ShadowOpacity.ToString()),
					new XmlTag("ShadowColor", ShadowColor.ToString()),
					new XmlTag("OutlineWidth", OutlineWidth.ToString()),
					new XmlTag("OutlineOpacity", OutlineOpacity.ToString()),
					new XmlTag("OutlineColor", OutlineColor.ToString()),
				});
				return new XmlTag("TextEffect", tags);
			}
		}

		/// <summary>
		/// One flat record shared by foreground, background, soundtrack and per-slide background
		/// tags. Callers override the fields they need and leave the rest at these defaults. ToTags
		/// returns the children without a wrapping element, so the caller supplies the element
		/// name.
		/// </summary>
		private class ForegroundBackgroundOrSoundtrack
		{
			public int PiconMark = 1000;
			public int Advance;
			public int AdvanceTime = 5000;
			public int PlayFrom = 1;
			public int PlayTo = 1;
			public int PlayTimes = 1;
			public int SoundVolume = 10;
			public int BackgroundColor;
			public int LayoutType2 = 2;
			public int LayoutType = 2;
			/// <summary>
			/// Each instance gets its own layout object, so setting Width or Height on one record
			/// does not affect another.
			/// </summary>
			public ForegroundBackgroundOrSoundtrackLayout Layout = new ForegroundBackgroundOrSoundtrackLayout();
			public int RotateAngle;
			public int FlipHorz;
			public int FlipVert;
			public int ShearAngle;
			public int EndsWithCue;
			public int FadeIn = 3000;
			public int FadeOut = 3000;
			public int NeedFadeIn;
			public int NeedFadeOut;
			public int Mute;
			public int TransNumber1;
			public int TransNumber;
			public int SubTrans;
			public string TransitionName;
			public string SubTransitionName;
			public int Grain;
			public int StepDelay;
			public int SetBGColor;
			public int Loop;
			public int SoundAllow;
			public int IsSolar;
			public int Solar;
			public int IsOil;
			public int Oil;
			public int IsPoster;
			public int Poster;
			public int IsMosaic;
			public int Mosaic;
			public int IsNoise;
			public int Noise;
			public int Opacity;
			public int Contrast;
			public int Sharp;
			public int Hue;
			public int Sat;
			public int Lum;
			public int Invert;
			public int Emboss;
			public int BW;
			public int WinLottery;
			public int ThisSubcueOnly1;
			public int ThisSubcueOnly;
			public string Path;
			public int SourceType = -1;
			public int TemplateFlags;
			public int DVDTitle;
			public int DVDChapter;
			public int AudioStream;
			public int Subtitles;
			public int Duration;

			/// <summary>
			/// Emits every field in a fixed order, with the layout nested under Layout. InBookmark
			/// and ThumbBookmark are always written empty, since the class has no fields for them.
			/// </summary>
			public XmlTagCollection ToTags()
			{
				var tags = new XmlTagCollection();
				tags.Add(new XmlTag[]
				{
					new XmlTag("PiconMark", PiconMark.ToString()),
					new XmlTag("Advance", Advance.ToString()),
					new XmlTag("AdvanceTime", AdvanceTime.ToString()),
					new XmlTag("PlayFrom", PlayFrom.ToString()),
					new XmlTag("PlayTo", PlayTo.ToString()),
					new XmlTag("PlayTimes", PlayTimes.ToString()),
					new XmlTag("SoundVolume", SoundVolume.ToString()),
					new XmlTag("BackgroundColor", BackgroundColor.ToString()),
					new XmlTag("LayoutType2", LayoutType2.ToString()),
					new XmlTag("LayoutType", LayoutType.ToString()),
					new XmlTag("Layout", Layout.ToTags()),
					new XmlTag("RotateAngle", RotateAngle.ToString()),
					new XmlTag("FlipHorz", FlipHorz.ToString()),
					new XmlTag("FlipVert", FlipVert.ToString()),
					new XmlTag("ShearAngle", ShearAngle.ToString()),
					new XmlTag("EndsWithCue", EndsWithCue.ToString()),
					new XmlTag("FadeIn", FadeIn.ToString()),
					new XmlTag("FadeOut", FadeOut.ToString()),
					new XmlTag("NeedFadeIn", NeedFadeIn.ToString()),
					new XmlTag("NeedFadeOut", NeedFadeOut.ToString()),
					new XmlTag("Mute", Mute.ToString()),
					new XmlTag("TransNumber1", TransNumber1.ToString()),
					new XmlTag("TransNumber", TransNumber.ToString()),
					new XmlTag("SubTrans", SubTrans.ToString()),
					new XmlTag("TransitionName", TransitionName),
					new XmlTag("SubTransitionName", SubTransitionName),
					new XmlTag("Grain", Grain.ToString()),
					new XmlTag("StepDelay", StepDelay.ToString()),
					new XmlTag("SetBGColor", SetBGColor.ToString()),
					new XmlTag("Loop", Loop.ToString()),
					new XmlTag("SoundAllow", SoundAllow.ToString()),
					new XmlTag("IsSolar", IsSolar.ToString()),
					new XmlTag("Solar", Solar.ToString()),
					new XmlTag("IsOil", IsOil.ToString()),
					new XmlTag("Oil", Oil.ToString()),
					new XmlTag("IsPoster", IsPoster.ToString()),
					new XmlTag("Poster", Poster.ToString()),
					new XmlTag("IsMosaic", IsMosaic.ToString()),
					new XmlTag("Mosaic", Mosaic.ToString()),
					new XmlTag("IsNoise", IsNoise.ToString()),
					new XmlTag("Noise", Noise.ToString()),
					new XmlTag("Opacity", Opacity.ToString()),
					new XmlTag("Contrast", Contrast.ToString()),
					new XmlTag("Sharp", Sharp.ToString()),
					new XmlTag("Hue", Hue.ToString()),
					new XmlTag("Sat", Sat.ToString()),
					new XmlTag("Lum", Lum.ToString()),
					new XmlTag("Invert", Invert.ToString()),
					new XmlTag("Emboss", Emboss.ToString()),
					new XmlTag("BW", BW.ToString()),
					new XmlTag("WinLottery", WinLottery.ToString()),
					new XmlTag("ThisSubcueOnly1", ThisSubcueOnly1.ToString()),
					new XmlTag("ThisSubcueOnly", ThisSubcueOnly.ToString()),
					new XmlTag("Path", Path),
					new XmlTag("SourceType", SourceType.ToString()),
					new XmlTag("TemplateFlags", TemplateFlags.ToString()),
					new XmlTag("DVDTitle", DVDTitle.ToString()),
					new XmlTag("DVDChapter", DVDChapter.ToString()),
					new XmlTag("AudioStream", AudioStream.ToString()),
					new XmlTag("InBookmark", TagGate.Empty),
					new XmlTag("ThumbBookmark", TagGate.Empty),
					new XmlTag("Subtitles", Subtitles.ToString()),
					new XmlTag("Duration", Duration.ToString()),
				});
				return tags;
			}
		}

		/// <summary>
		/// Size and position block nested under Layout. Height and Width default to 0 unless the
		/// caller sets them.
		/// </summary>
		private class ForegroundBackgroundOrSoundtrackLayout
		{
			public int KeepRatio = 1;
			public int HorzPos = 1;
			public int VertPos = 1;
			public int Height;
			public int Width;
			public int X;
			public int Y;

			public XmlTagCollection ToTags()
			{
				var tags = new XmlTagCollection();
				tags.Add(new XmlTag[]
				{
					new XmlTag("KeepRatio", KeepRatio.ToString()),
					new XmlTag("HorzPos", HorzPos.ToString()),
					new XmlTag("VertPos", VertPos.ToString()),
					new XmlTag("Height", Height.ToString()),
					new XmlTag("Width", Width.ToString()),
					new XmlTag("X", X.ToString()),
					new XmlTag("Y", Y.ToString()),
				});
				return tags;
			}
		}
	}
}
