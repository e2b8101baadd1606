/*
 * Lays out one paragraph as text lines at a given width, so that slide layout can place it and
 * split it across slides by whole lines. The public constructors format the paragraph. Split uses
 * the private constructor to build the remainder, with start giving that remainder's character
 * offset in the paragraph text. Lines holds the lines that are drawn and counted in Height, while
 * AllLines holds every laid-out line, including any past a line limit. Scaling is refused; the
 * rules for splitting are in GetLinesKept.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LANROTOR.Presentations
{
	using DocParagraph = System.Windows.Documents.Paragraph;

	public sealed class TextRange : UIElement, IRange, System.IDisposable
	{
		/// <summary>
		/// A split never leaves this many lines or fewer on either side.
		/// </summary>
		private const int MINIMUM_ORPHANED_LINES = 1;

		readonly SlideGroup group;
		readonly DocParagraph paragraph;
		readonly List<TextLine> lines = new List<TextLine>();
		List<TextLine>          allLines = new List<TextLine>();
		readonly int           start; // where the first line starts in the paragraph's text
		double                  totalHeight;

		#region Constructors

		/// <summary>
		/// No line limit: every laid-out line is kept.
		/// </summary>
		public TextRange(SlideGroup group, DocParagraph paragraph, double width) : this(group, paragraph, width, int.MaxValue)
		{
		}

		public TextRange(SlideGroup group, DocParagraph paragraph, double width, int lineLimit) : this(group, paragraph, ParagraphTextSource.GetLines(paragraph, width), lineLimit, 0)
		{
			
		}

		private TextRange(SlideGroup group, DocParagraph paragraph, List<TextLine> lines, int lineLimit, int start)
		{
			this.group = group;
			this.start = start;
			this.paragraph = paragraph;

			//remove the blank line that might follow
			if (lines.Count > 0)
			{
				TextLine line = lines[lines.Count - 1];

				// A line holding only its newline is the empty line after the paragraph break; it
				// is dropped so that it adds no height.
				if (line.Length == line.NewlineLength)
				{
					lines.Remove(line);
				}
			}

			for (int i = 0; i < lines.Count; i++)
			{
				allLines.Add(lines[i]);
				
				// Lines beyond lineLimit go into allLines only; they are not drawn and do not
				// count toward Height.
				if (i < lineLimit)
					this.lines.Add(lines[i]);
			}

			totalHeight = 0;

			for (int i = 0; i < this.lines.Count; i++)
			{
				totalHeight += this.lines[i].Height;
			}
		}

		#endregion

		#region IRange Members

		public void Dispose()
		{
			while (lines.Count > 0)
			{
				lines[0].Dispose();
				lines.RemoveAt(0);
			}

			totalHeight = 0;
		}

		#endregion

		#region Properties

		public List<TextLine> AllLines
		{
			get { return allLines; }
		}

		public double Height
		{
			get { return totalHeight; }
		}
		public List<TextLine> Lines
		{
			get { return lines; }
		}

		/// <summary>
		/// The text of the lines kept, a line break being a newline.
		/// </summary>
		public string Text
		{
			get
			{
				string text = ParagraphTextSource.GetText(paragraph);
				// Takes the kept lines' character count from start, clipped at the end of the
				// text, and drops trailing newlines. For example, start 0 with lines of 10 and 8
				// characters gives the first 18 characters.
				return text.Substring(start, System.Math.Min(GetLength(lines), text.Length - start)).TrimEnd('\n');
			}
		}

		public DocParagraph OriginalParagraph
		{
			get {
				return paragraph;
			}
		}

		#endregion

		#region IRange Members

		public bool CanScale(double targetHeight, double maxHeight)
		{
			return false;
		}

		public void Scale(double targetHeight, double maxHeight)
		{
			// CanScale is false: text is split, never scaled.
			throw new System.NotSupportedException();
		}

		public bool CanSplit(double targetHeight, double maxHeight)
		{
			int linesKept = GetLinesKept(targetHeight, maxHeight);
			return linesKept > 0 && linesKept < lines.Count;
		}

		public void Draw(DrawingContext dc, double top, double width)
		{
			var textAlignment = paragraph.TextAlignment;

			foreach (var line in lines)
			{
				// TextLine.Start is the line's indent, so it counts toward the width used for
				// alignment; justified and left-aligned text start at x = 0.
				var textWidth = line.Start + line.Width;
				double x;

				if (textAlignment == TextAlignment.Right)
				{
					x = width - textWidth;
				}
				else if (textAlignment == TextAlignment.Center)
				{
					x = (width - textWidth)/2;
				}
				else
				{
					x = 0;
				}

				line.Draw(dc, new Point (x, top), InvertAxes.None);
				top += line.Height;
			}
		}

		/// <summary>
		/// Keeps the first GetLinesKept lines here and moves the rest, with their heights, into a
		/// new range. That range starts at the character just after the kept lines. After a split,
		/// AllLines is the same list as Lines.
		/// </summary>
		public IRange Split(double targetHeight, double maxHeight)
		{
			int linesKept = GetLinesKept(targetHeight, maxHeight);

			List<TextLine> splitLines = new List<TextLine>();

			while (lines.Count > linesKept)
			{
				splitLines.Add(lines[linesKept]);
				totalHeight -= lines[linesKept].Height;
				lines.RemoveAt(linesKept);
			}

			allLines = lines;
			return new TextRange(group, paragraph, splitLines, int.MaxValue, start + GetLength(lines));
		}

		#endregion

		static int GetLength(List<TextLine> lines)
		{
			int length = 0;
			foreach (TextLine line in lines)
				length += line.Length;
			return length;
		}

		/// <summary>
		/// Returns every line when the whole range is shorter than maxHeight, 0 when the paragraph
		/// should move whole, and otherwise the number of lines to keep.
		/// </summary>
		int GetLinesKept(double targetHeight, double maxHeight)
		{
			int linesKept = lines.Count;
			int linesFitted = 0;
			int linesOver = linesKept;
			double top = 0;

			if (((IRange)this).Height < maxHeight)
			{
				return linesKept;
			}

			// Counts the lines that fit entirely within targetHeight.
			foreach (TextLine line in lines)
			{
				if (line.Height + top > targetHeight)
				{
					break;
				}

				linesFitted++;
				linesOver--;
				top += line.Height;
			}

			// Splitting would leave one line or none behind, so every line is kept.
			if (linesOver <= MINIMUM_ORPHANED_LINES)
			{
				return linesKept;
			}

			// With at least three lines over, one more line is taken if it still fits within
			// maxHeight and lands nearer targetHeight. For example, five 20-unit lines with target
			// 50 and max 90: two lines reach 40 and three reach 60. Both are 10 away, so two lines
			// are kept and three move on.
			if (linesOver > MINIMUM_ORPHANED_LINES + 1)
			{
				double heightWithExtraLine = top + lines[linesFitted].Height;

				if (heightWithExtraLine <= maxHeight)
				{
					// see if it's closer to include that extra line.
					double diffWithoutExtraLine = System.Math.Abs(top - targetHeight);
					double diffWithExtraLine = System.Math.Abs(heightWithExtraLine - targetHeight);

					if (diffWithExtraLine < diffWithoutExtraLine)
					{
						linesFitted++;
						linesOver--;
						top = heightWithExtraLine;
					}
				}
			}

			// if we won't leave enough lines off, don't split this paragraph.
			if (linesFitted <= MINIMUM_ORPHANED_LINES)
			{
				return 0;
			}

			return linesFitted;
		}
	}
}
