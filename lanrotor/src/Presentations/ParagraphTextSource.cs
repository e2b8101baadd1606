using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LANROTOR.Presentations
{
	/// <summary>
	/// Feeds a paragraph's runs and line breaks to the WPF TextFormatter, so that the paragraph
	/// can be cut into the lines a TextRange places on slides.
	/// </summary>
	internal sealed class ParagraphTextSource : TextSource
	{
		readonly List<TextRun> runs = new List<TextRun>();
		readonly List<int> starts = new List<int>();
		readonly List<string> texts = new List<string>();
		int length;

		ParagraphTextSource(Paragraph paragraph)
		{
			foreach (Inline inline in paragraph.Inlines)
				AddInline(inline);
			AddRun(new TextEndOfParagraph(1));
		}

		/// <summary>
		/// Formats the paragraph into lines no wider than width. The alignment is left to the
		/// caller, which places each line itself.
		/// </summary>
		public static List<TextLine> GetLines(Paragraph paragraph, double width)
		{
			ParagraphTextSource source = new ParagraphTextSource(paragraph);
			TextRunProperties defaults = new ElementRunProperties(paragraph);
			TextFormatter formatter = TextFormatter.Create();
			List<TextLine> lines = new List<TextLine>();
			TextLineBreak lineBreak = null;
			int position = 0;
			while (position < source.length)
			{
				TextLine line = formatter.FormatLine(source, position, width,
					new ParagraphProperties(paragraph, defaults, lines.Count == 0), lineBreak);
				lines.Add(line);
				position += line.Length;
				lineBreak = line.GetTextLineBreak();
			}
			return lines;
		}

		/// <summary>
		/// The paragraph's characters as its lines count them, a line break or the paragraph's end
		/// being a newline.
		/// </summary>
		public static string GetText(Paragraph paragraph)
		{
			ParagraphTextSource source = new ParagraphTextSource(paragraph);
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int i = 0; i < source.runs.Count; i++)
				text.Append(source.texts[i] ?? new string('\n', source.runs[i].Length));
			return text.ToString();
		}

		void AddInline(Inline inline)
		{
			Run run = inline as Run;
			if (run != null)
			{
				if (!string.IsNullOrEmpty(run.Text))
					AddRun(new TextCharacters(run.Text, new ElementRunProperties(run)), run.Text);
				return;
			}
			if (inline is LineBreak)
			{
				AddRun(new TextEndOfLine(1));
				return;
			}
			Span span = inline as Span;
			if (span != null)
			{
				foreach (Inline child in span.Inlines)
					AddInline(child);
			}
		}

		void AddRun(TextRun run)
		{
			AddRun(run, null);
		}

		void AddRun(TextRun run, string text)
		{
			texts.Add(text);
			starts.Add(length);
			runs.Add(run);
			length += run.Length;
		}

		public override TextRun GetTextRun(int textSourceCharacterIndex)
		{
			for (int i = 0; i < runs.Count; i++)
			{
				int offset = textSourceCharacterIndex - starts[i];
				if (offset < 0 || offset >= runs[i].Length)
					continue;
				TextCharacters characters = runs[i] as TextCharacters;
				if (characters == null || offset == 0)
					return runs[i];
				return new TextCharacters(texts[i].Substring(offset), characters.Properties);
			}
			return new TextEndOfParagraph(1);
		}

		public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
		{
			return new TextSpan<CultureSpecificCharacterBufferRange>(0,
				new CultureSpecificCharacterBufferRange(CultureInfo.CurrentUICulture, CharacterBufferRange.Empty));
		}

		public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
		{
			return textSourceCharacterIndex;
		}

		/// <summary>
		/// The font of a run or paragraph as the formatter wants it.
		/// </summary>
		sealed class ElementRunProperties : TextRunProperties
		{
			readonly TextElement element;
			readonly Typeface typeface;

			public ElementRunProperties(TextElement element)
			{
				this.element = element;
				typeface = new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch);
			}

			public override Typeface Typeface { get { return typeface; } }
			public override double FontRenderingEmSize { get { return element.FontSize; } }
			public override double FontHintingEmSize { get { return element.FontSize; } }
			public override TextDecorationCollection TextDecorations
			{
				get
				{
					Inline inline = element as Inline;
					return inline != null ? inline.TextDecorations : null;
				}
			}
			public override Brush ForegroundBrush { get { return element.Foreground; } }
			public override Brush BackgroundBrush { get { return element.Background; } }
			public override CultureInfo CultureInfo { get { return element.Language.GetSpecificCulture(); } }
			public override TextEffectCollection TextEffects { get { return null; } }
		}

		sealed class ParagraphProperties : TextParagraphProperties
		{
			readonly Paragraph paragraph;
			readonly TextRunProperties defaults;
			readonly bool firstLine;

			public ParagraphProperties(Paragraph paragraph, TextRunProperties defaults, bool firstLine)
			{
				this.paragraph = paragraph;
				this.defaults = defaults;
				this.firstLine = firstLine;
			}

			public override FlowDirection FlowDirection { get { return paragraph.FlowDirection; } }
			public override TextAlignment TextAlignment { get { return TextAlignment.Left; } }
			public override double LineHeight { get { return double.IsNaN(paragraph.LineHeight) ? 0 : paragraph.LineHeight; } }
			public override bool FirstLineInParagraph { get { return firstLine; } }
			public override TextRunProperties DefaultTextRunProperties { get { return defaults; } }
			public override TextWrapping TextWrapping { get { return TextWrapping.Wrap; } }
			public override TextMarkerProperties TextMarkerProperties { get { return null; } }
			public override double Indent { get { return double.IsNaN(paragraph.TextIndent) ? 0 : paragraph.TextIndent; } }
		}
	}
}
