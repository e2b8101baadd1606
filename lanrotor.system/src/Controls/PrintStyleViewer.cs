/*
 * Shows a fixed sample liturgy page rendered with a print stylesheet and lets the user pick a
 * style, either by clicking its sample text or by choosing its name in comboStyle. GenerateXaml
 * builds markup from the stylesheet and the constant sample strings. RefreshXaml loads that markup
 * into viewer, then walks the new document to index each element with a string Tag and hook its
 * mouse handlers. The selection is held as a TextElement, but its tag name is what carries across
 * a rebuild. Stylesheet events either rebuild the document or just pass the stylesheet to
 * styleProvider again.
 */
namespace LANROTOR.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using RENVATRA;
	using RENVATRA.Controls;
	using RENVATRA.Documents;

	public partial class PrintStyleViewer : UserControl
	{
		public const string bodyXaml = @"<Responsorial Icon=""P"" Text=""Pastor"" Which=""Icon""><Paragraph>In the name of the Father and of the <Span FontFamily=""LANROTORSymbol"">T</Span> Son and of the Holy Spirit.</Paragraph></Responsorial><Responsorial Icon=""C"" Text=""People"" Which=""Icon""><Paragraph FontWeight=""Bold"">Amen.</Paragraph></Responsorial>";
		public const string captionText = @"Invocation";
		public const string headingText = @"Confession and Absolution";
		public const string rubricText = @"The sign of the cross may be made by all in remembrance of their Baptism.";
		public const string subcaptionText = @"Matthew 28:19b; [18:20]";
		public const string copyrightXaml = @"<LineBreak/><Run>Public Domain</Run>";
		/// <summary>
		/// Shared by every instance. The field initializer below assigns it without going through
		/// the Stylesheet setter, so its change events are not subscribed until that property is
		/// set.
		/// </summary>
		private static readonly PrintTextStylesheet DefaultStylesheet = new PrintTextStylesheet();
		private const string ParagraphOpen = "<Paragraph><Run>";
		private const string ParagraphClose = "</Run></Paragraph>";
		private PrintTextStylesheet stylesheet = DefaultStylesheet;
		/// <summary>
		/// Maps each Tag string to its element in the current document and is rebuilt on every
		/// refresh. Tags must be unique, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		private Dictionary<string, TextElement> taggedTextElements = new Dictionary<string,TextElement>();
		/// <summary>
		/// Last element the pointer entered, kept so its highlight can be cleared when the pointer
		/// leaves the whole control.
		/// </summary>
		private TextElement hoveredTextElement;
		private TextElement selectedTextElement;

		public event EventHandler SelectionChanged;

		public PrintStyleViewer()
		{
			this.InitializeComponent();

			// lists
			this.comboStyle.ItemsSource = new string[] { "Body", "Caption", "Copyright", "Heading", "Rubric", "Subcaption" };
			this.RefreshXaml();
			this.styleProvider.Stylesheet = this.stylesheet;
		}

		public string SelectedStyleName
		{
			get
			{
				if (this.selectedTextElement == null)
					return null;
				else
					return this.selectedTextElement.Tag as string;
			}
			set
			{
				// Setting the current value returns at once. This also ends the loop between this
				// setter, SelectTextElement and comboStyle_SelectionChanged, which write each
				// other's values.
				if (this.SelectedStyleName == value)
					return;

				this.comboStyle.SelectedItem = value;
				TextElement textElement = null;
				// A name with no element in the document leaves textElement null and clears the
				// selection. Subcaption is one such name when the separator is not BeforeText.
				this.taggedTextElements.TryGetValue(value, out textElement);
				this.SelectTextElement(textElement);
			}
		}
		public PrintTextStylesheet Stylesheet
		{
			get
			{
				return this.stylesheet;
			}
			set
			{
				if (this.stylesheet != value)
				{
					// Handlers move from the old stylesheet to the new one, so only the current
					// stylesheet drives refreshes. Null is allowed on either side.
					if (this.stylesheet != null)
					{
						this.stylesheet.ItemPropertyChanged -= this.stylesheet_ItemPropertyChanged;
						this.stylesheet.PropertyChanged -= this.stylesheet_PropertyChanged;
					}

					this.stylesheet = value;

					if (this.stylesheet != null)
					{
						this.stylesheet.ItemPropertyChanged += this.stylesheet_ItemPropertyChanged;
						this.stylesheet.PropertyChanged += this.stylesheet_PropertyChanged;
					}

					this.RefreshXaml();
					this.styleProvider.Stylesheet = this.stylesheet;
				}
			}
		}

		private void RefreshXaml()
		{
			this.viewer.Xaml = this.GenerateXaml();
			this.viewer.IsEnabled = (this.stylesheet != null);

			this.taggedTextElements.Clear();
			this.FindAllTaggedBlocksRecursive(this.viewer.Document.Blocks.FirstBlock);

			// The old selection still points into the replaced document, but its tag remains
			// readable. The element with the same tag in the new document is selected instead, or
			// the selection clears if that tag is gone.
			if (this.SelectedStyleName != null)
			{
				TextElement textElement = null;
				this.taggedTextElements.TryGetValue(this.SelectedStyleName, out textElement);
				this.SelectTextElement(textElement);
			}
		}

		private string GenerateXaml()
		{
			StringBuilder builder = new StringBuilder();

			if (this.stylesheet != null)
			{
				// heading
				PrintTextStyle tmp = this.stylesheet[PrintStyleNames.Heading];
				builder.Append(@"<Heading Tag=""Heading"">");
				builder.Append(ParagraphOpen);
				builder.Append(tmp != null ? tmp.ApplyTextTransformations(headingText) : headingText);
				builder.Append(ParagraphClose);
				builder.Append(@"</Heading>");

				// LinesAfterCaption sets the blank paragraphs after the heading and after the
				// rubric too; a value of 2 puts two empty paragraphs after each.
				for (int i = 0; i < stylesheet.LinesAfterCaption; i++)
					builder.Append(@"<Paragraph></Paragraph>");

				// rubric
				tmp = this.stylesheet[PrintStyleNames.Rubric];
				builder.Append(@"<Rubric Tag=""Rubric"">");
				builder.Append(ParagraphOpen);
				builder.Append(tmp != null ? tmp.ApplyTextTransformations(rubricText) : rubricText);
				builder.Append(ParagraphClose);
				builder.Append(@"</Rubric>");

				for (int i = 0; i < stylesheet.LinesAfterCaption; i++)
					builder.Append(@"<Paragraph></Paragraph>");

				// caption
				tmp = this.stylesheet[PrintStyleNames.Caption];
				// The Caption block carries no Tag; the caption is selected through the tagged Run
				// inside it.
				builder.Append(@"<Caption>");
				builder.Append(@"<Paragraph>");

				// subcaption
				if (stylesheet.SubcaptionSeparator == SubcaptionSeparator.BeforeText)
				{
					builder.Append(@"<Figure><Paragraph>");
					builder.Append(@"<Subcaption Tag=""Subcaption"">");
					builder.Append(@"<Run>");
					builder.Append(subcaptionText);
					builder.Append(@"</Run>");
					builder.Append(@"</Subcaption>");
					builder.Append(@"</Paragraph></Figure>");
				}

				builder.Append(@"<Run Tag=""Caption"">");
				builder.Append(tmp != null ? tmp.ApplyTextTransformations(captionText) : captionText);
				builder.Append(@"</Run>");
				builder.Append(@"</Paragraph>");
				builder.Append(@"</Caption>");

				builder.Append(@"<Body Tag=""Body"">");

				// body
				builder.Append(bodyXaml);

				// copyright
				builder.Append(@"<Paragraph>");
				builder.Append(@"<Copyright Tag=""Copyright"">");
				builder.Append(copyrightXaml);
				builder.Append(@"</Copyright>");
				builder.Append(@"</Paragraph>");

				builder.Append(@"</Body>");
			}

			return builder.ToString();
		}

		/// <summary>
		/// Depth-first walk: the element itself, then its children, then its next sibling. Children
		/// are followed only for Figure, Paragraph, Section and Span, so tagged elements under
		/// other containers are not indexed. Handlers are attached on every refresh because each
		/// refresh yields new elements.
		/// </summary>
		private void FindAllTaggedBlocksRecursive(TextElement textElement)
		{
			if (textElement == null)
				return;

			string tag = textElement.Tag as string;
			if ((tag != null) && (tag.Length > 0))
			{
				this.taggedTextElements.Add(tag, textElement);

				textElement.MouseEnter += new MouseEventHandler(this.block_MouseEnter);
				textElement.MouseLeave += new MouseEventHandler(this.block_MouseLeave);
				textElement.PreviewMouseUp += new MouseButtonEventHandler(this.block_PreviewMouseUp);
			}

			if (textElement is Figure)
				this.FindAllTaggedBlocksRecursive(((Figure)textElement).Blocks.FirstBlock);
			else if (textElement is Paragraph)
				this.FindAllTaggedBlocksRecursive(((Paragraph)textElement).Inlines.FirstInline);
			else if (textElement is Section)
				this.FindAllTaggedBlocksRecursive(((Section)textElement).Blocks.FirstBlock);
			else if (textElement is Span)
				this.FindAllTaggedBlocksRecursive(((Span)textElement).Inlines.FirstInline);

			if (textElement is Block)
				this.FindAllTaggedBlocksRecursive(((Block)textElement).NextBlock);
			else if (textElement is Inline)
				this.FindAllTaggedBlocksRecursive(((Inline)textElement).NextInline);
		}
		private void block_MouseLeave(object sender, MouseEventArgs e)
		{
			TextElement textElement = sender as TextElement;
			if (textElement == null)
				return;

			if (this.selectedTextElement != textElement)
				textElement.Background = Brushes.Transparent;
		}
		private void block_MouseEnter(object sender, MouseEventArgs e)
		{
			TextElement textElement = sender as TextElement;
			if (textElement == null)
				return;

			if (textElement != this.selectedTextElement)
				textElement.Background = LiveDocumentViewer.highlightBrush;

			this.hoveredTextElement = textElement;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			if (this.hoveredTextElement != null)
			{
				if (this.hoveredTextElement != this.selectedTextElement)
					this.hoveredTextElement.Background = Brushes.Transparent;

				this.hoveredTextElement = null;
			}
		}
		private void block_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			TextElement element = sender as TextElement;
			this.SelectTextElement(element);
		}

		private void SelectTextElement(TextElement textElement)
		{
			if (this.selectedTextElement != textElement)
			{
				// The old element is reset before the field changes. comboStyle is updated
				// afterwards, so SelectedStyleName already returns the new tag and the combo's
				// change event hits the setter's early return.
				if (this.selectedTextElement != null)
					this.selectedTextElement.Background = Brushes.Transparent;

				this.selectedTextElement = textElement;
				this.comboStyle.SelectedItem = this.SelectedStyleName;

				if (this.selectedTextElement != null)
					this.selectedTextElement.Background = LiveDocumentViewer.selectionBrush;

				this.OnSelectionChanged(EventArgs.Empty);
			}
		}
		private void OnSelectionChanged(EventArgs e)
		{
			if (this.SelectionChanged != null)
				this.SelectionChanged(this, e);
		}

		/// <summary>
		/// LetterCase, Prefix and Suffix change the sample text itself, so the markup is
		/// regenerated. Any other item property only needs the stylesheet handed to styleProvider
		/// again.
		/// </summary>
		private void stylesheet_ItemPropertyChanged(object sender, RENVATRA.Data.ItemPropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "LetterCase":
				case "Prefix":
				case "Suffix":
					this.RefreshXaml();
					break;

				default:
					this.styleProvider.Stylesheet = this.stylesheet;
					break;
			}
		}
		/// <summary>
		/// A stylesheet-level property such as LinesAfterCaption or SubcaptionSeparator can change
		/// the layout, so the document is rebuilt.
		/// </summary>
		private void stylesheet_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RefreshXaml();
		}

		private void comboStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.SelectedStyleName = this.comboStyle.SelectedItem as string;
		}
	}
}
