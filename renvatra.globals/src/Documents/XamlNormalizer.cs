/*
 * Rewrites flow-document XAML into a plainer form by passing each parsed tag through TranslateTag,
 * which either drops it or hands it to the XamlWriter. Switches set in the constructor decide
 * which elements are dropped along with their content, which wrapper tags are simply left out, and
 * which formatting attributes are stripped. Preparse first scans every Margin attribute to find
 * the smallest left margin, so that left margins can later be shifted relative to it. The
 * NormalizeTag and NormalizeAttribute events let callers replace or drop tags and attributes. The
 * writer's CloseEmptyTag event decides whether empty tags stay in the output.
 */
using System;
using System.Windows;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	public class XamlNormalizer : XmlTranslatorBase<XamlWriter>
	{
		#region Fields

		private bool removeEmptyParagraphs;
		/// <summary>
		/// 9999 marks that no Margin was seen; in that case NormalizeTagAttributes sets left
		/// margins to 0 instead of subtracting.
		/// </summary>
		private double minimumLeftMargin = 9999;

		#endregion

		#region Events

		public event EventHandler<NormalizeTagEventArgs> NormalizeTag;

		public event EventHandler<NormalizeAttributeEventArgs> NormalizeAttribute;

		#endregion

		#region Constructors

		public XamlNormalizer()
			: base(new XamlWriter())
		{
			NormalizeBackground = true;
			NormalizeFontFamily = true;
			NormalizeFontSize = true;
			NormalizeFontStyle = true;
			NormalizeFontWeight = true;
			NormalizeForeground = true;
			NormalizeLineHeight = true;
			NormalizeMargins = true;
			NormalizeTextAlignment = true;
			NormalizeTextDecorations = true;
			NormalizeTextIndent = false;
			OneImagePerParagraph = false;
			RemoveAnchoredBlocks = true;
			RemoveEmptyTags = true;
			RemoveHyperlinks = true;
			RemoveLists = true;
			RemoveTables = true;
			RemoveImages = false;

			// The handler reads RemoveEmptyTags and RemoveEmptyParagraphs on each call, so changes
			// made after construction still apply.
			Writer.CloseEmptyTag += new EventHandler<CloseEmptyTagEventArgs>(Writer_CloseEmptyTag);
		}

		#endregion

		#region Properties

		public bool NormalizeBackground { get; set; }

		public bool NormalizeFontFamily { get; set; }

		public bool NormalizeFontSize { get; set; }

		public bool NormalizeFontStyle { get; set; }

		public bool NormalizeFontWeight { get; set; }

		public bool NormalizeForeground { get; set; }

		public bool NormalizeLineHeight { get; set; }

		public bool NormalizeMargins { get; set; }

		public bool NormalizeTextAlignment { get; set; }

		public bool NormalizeTextDecorations { get; set; }

		public bool NormalizeTextIndent { get; set; }

		public bool OneImagePerParagraph { get; set; }

		public bool RemoveAnchoredBlocks { get; set; }

		/// <summary>
		/// Reads true whenever RemoveEmptyTags is true, whatever value was stored; setting it to
		/// false has an effect only once RemoveEmptyTags is false.
		/// </summary>
		public bool RemoveEmptyParagraphs
		{
			get
			{
				return RemoveEmptyTags || removeEmptyParagraphs;
			}
			set
			{
				removeEmptyParagraphs = value;
			}
		}

		public bool RemoveEmptyTags { get; set; }

		public bool RemoveHyperlinks { get; set; }

		public bool RemoveLists { get; set; }

		public bool RemoveTables { get; set; }

		public bool RemoveImages { get; set; }

		#endregion

		#region Protected Methods

		/// <summary>
		/// Margins "20,0,0,0" and "50,0,0,0" give a minimum of 20, so the later rewrite writes left
		/// margins of 0 and 30.
		/// </summary>
		protected override void Preparse(string xml)
		{
			if (NormalizeMargins)
			{
				var hierarchy = XmlParser.GetAllTagsHierarchical(xml);
				hierarchy.DoRecursive(tag =>
					{
						if (tag.Attributes.Contains("Margin"))
						{
							var margin = DataUtilities.PreLoadThickness(tag.Attributes["Margin"]);
							minimumLeftMargin = Math.Min(margin.Left, minimumLeftMargin);
						}
					});
			}

			base.Preparse(xml);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// The order is: built-in tag rules, then attribute normalization, then the NormalizeTag
		/// event, which may replace or skip the tag, then writing.
		/// </summary>
		protected override TranslateTagAction TranslateTag(XmlTag tag)
		{
			NormalizeTagEventArgs e;

			switch (tag.Name)
			{
				// Returning Continue before AppendTag keeps this tag out of the output; unlike
				// SkipTagAndContent, it is not told to drop the content.
				case "Bold":
					if (NormalizeFontWeight)
						return TranslateTagAction.Continue;
					break;

				case "Figure":
				case "Floater":
					if (RemoveAnchoredBlocks)
						return TranslateTagAction.SkipTagAndContent;
					break;

				case "Hyperlink":
					if (RemoveHyperlinks)
						return TranslateTagAction.SkipTagAndContent;
					break;

				case "InlineUIContainer":
				case "Image":
				case "ScalableImage":
				case "BlockUIContainer":
					if (RemoveImages)
						return TranslateTagAction.SkipTagAndContent;
					break;

				case "Italic":
					if (NormalizeFontStyle)
						return TranslateTagAction.Continue;
					break;

				case "List":
				case "ListItem":
					if (RemoveLists)
						return TranslateTagAction.Continue;
					break;

				case "Table":
				case "Table.Columns":
				case "TableColumn":
				case "TableRowGroup":
				case "TableCell":
				case "TableRow":
					if (RemoveTables)
						return TranslateTagAction.SkipTagAndContent;
					break;

				case "Underline":
					if (NormalizeTextDecorations)
						return TranslateTagAction.Continue;
					break;
			}

			NormalizeTagAttributes(tag.Attributes);

			// Handlers receive the tag after its attributes are normalized; SkipTag drops just
			// this tag, and a new e.Tag is written in its place.
			if (NormalizeTag != null)
			{
				e = new NormalizeTagEventArgs(tag);
				NormalizeTag(this, e);
				if (e.SkipTag)
					return TranslateTagAction.Continue;

				tag = e.Tag;
			}

			Writer.AppendTag(tag);
			// With OneImagePerParagraph set, any image tag whose gate is not Open closes the
			// current paragraph after it is written.
			switch (tag.Name)
			{
				case "InlineUIContainer":
				case "Image":
				case "ScalableImage":
					if (OneImagePerParagraph)
					{
						if (tag.Gate != TagGate.Open)
							Writer.CloseParagraph();
					}
					break;
			}
			return TranslateTagAction.Continue;
		}

		/// <summary>
		/// RemoveEmptyTags removes every empty tag; otherwise only empty Paragraph, Run and Span
		/// tags are removed, and only when RemoveEmptyParagraphs is set.
		/// </summary>
		private void Writer_CloseEmptyTag(object sender, CloseEmptyTagEventArgs e)
		{
			if (RemoveEmptyTags)
				e.RemoveEmptyTag = true;
			else
			{
				switch (e.Tag.Name)
				{
					case "Paragraph":
					case "Run":
					case "Span":
						if (RemoveEmptyParagraphs)
							e.RemoveEmptyTag = true;
						break;
				}
			}
		}

		/// <summary>
		/// i advances only when an attribute stays, since RemoveAt shifts the next one into slot i.
		/// A Handled event result overrides the built-in rules: a null Attribute deletes it, any
		/// other value replaces it.
		/// </summary>
		private void NormalizeTagAttributes(XmlAttributeCollection attributes)
		{
			XmlAttribute attribute;
			NormalizeAttributeEventArgs ea;
			for (int i = 0; i < attributes.Count; )
			{
				attribute = attributes[i];

				if (NormalizeAttribute != null)
				{
					ea = new NormalizeAttributeEventArgs(attribute);
					NormalizeAttribute(this, ea);
					if (ea.Handled)
					{
						if (ea.Attribute == null)
							attributes.RemoveAt(i);
						else
						{
							attributes[i] = ea.Attribute;
							i++;
						}
						continue;
					}
				}

				switch (attribute.Name)
				{
					case "Background":
						if (NormalizeBackground)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "FontFamily":
						// A FontFamily equal to "lsbsymbol", in any case, is kept even when font
						// families are normalized.
						if (NormalizeFontFamily && !attribute.Value.Equals("lsbsymbol", StringComparison.CurrentCultureIgnoreCase))
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "FontSize":
						if (NormalizeFontSize)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "FontStyle":
						if (NormalizeFontStyle)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "FontWeight":
						if (NormalizeFontWeight)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "Foreground":
						if (NormalizeForeground)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "LineHeight":
						if (NormalizeLineHeight)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "Margin":
						if (NormalizeMargins)
						{
							var margin = DataUtilities.PreLoadThickness(attribute.Value);
							// With a minimum of 20, "50,10,5,10" becomes a left margin of 30 with
							// every other side 0.
							if (minimumLeftMargin.Equals(9999d))
								margin.Left = 0;
							else
								margin.Left -= minimumLeftMargin;
							margin.Bottom = 0;
							margin.Right = 0;
							margin.Top = 0;
							attribute.Value = DataUtilities.PreSaveThickness(margin);
						}
						// Margin attributes are never removed, only rewritten.
						i++;
						break;

					case "TextAlignment":
						if (NormalizeTextAlignment)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "TextDecorations":
						if (NormalizeTextDecorations)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					case "TextIndent":
						if (NormalizeTextIndent)
							attributes.RemoveAt(i);
						else
							i++;
						break;

					default:
						i++;
						break;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Gives NormalizeTag handlers the tag to replace through Tag or drop through SkipTag.
	/// </summary>
	public class NormalizeTagEventArgs : EventArgs
	{
		#region Constructors

		public NormalizeTagEventArgs(XmlTag tag)
		{
			Tag = tag;
			SkipTag = false;
		}

		#endregion

		#region Properties

		public XmlTag Tag { get; set; }

		public bool SkipTag { get; set; }

		#endregion
	}

	public class NormalizeAttributeEventArgs : EventArgs
	{
		#region Constructors

		public NormalizeAttributeEventArgs(XmlAttribute attribute)
		{
			// Handlers edit a clone, so their changes reach the tag only when Handled is set.
			Attribute = attribute.Clone();
		}

		#endregion

		#region Properties

		public XmlAttribute Attribute { get; set; }

		public bool Handled { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Marks the attribute handled with a null value, which makes NormalizeTagAttributes delete
		/// it.
		/// </summary>
		public void RemoveAttribute()
		{
			Attribute = null;
			Handled = true;
		}

		#endregion
	}
}
