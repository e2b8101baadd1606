/*
 * Builds XAML flow-document markup on top of XmlWriter, so that text always lands in a Run inside
 * a Span inside a Paragraph, opening any missing level on demand. OnAppendTag closes an open run
 * before any opening tag and tracks opened Span tags on styleStack. It also records where the last
 * Paragraph or LineBreak was placed and whether text followed it, which lets CloseParagraph(true)
 * drop an empty trailing paragraph or line break. BeginWrite resets the span stack and must
 * precede appending.
 */
using System;

namespace RENVATRA.Xml
{
	public class XamlWriter : XmlWriter
	{
		public const string ParagraphTag = "Paragraph";
		public const string RunTag = "Run";
		public const string SectionTag = "Section";
		public const string SpanTag = "Span";
		private XmlTagCollection familyOfLastParagraphTag;
		private bool contentSinceLastParagraphTag;
		private XmlTagCollection familyOfLastLineBreakTag;
		private bool contentSinceLastLineBreakTag;
		private XmlTagStack styleStack = new XmlTagStack();
		private int indexOfLastParagraphTag = -1;
		private int indexOfLastLineBreakTag = -1;
		
		public XamlWriter()
		{
		}
		
		public XamlWriter(string xaml)
		{
			BeginWrite();
			this.AppendXml(xaml);
		}

		public override void BeginWrite()
		{
			base.BeginWrite();
			styleStack.Clear();
		}

		public override string EndWrite()
		{
			return base.EndWrite();
		}
		
		public void CloseParagraph()
		{
			CloseParagraph(false);
		}

		public void CloseParagraph(bool removeLineBreak)
		{
			// Acts only when IsTagOpenInside reports an open Paragraph for the given Floater and
			// Figure names.
			if (IsTagOpenInside(ParagraphTag, new string[] { "Floater", "Figure" }))
			{
				if (removeLineBreak)
				{
					// No text since the paragraph opened: its opening tag is removed and open tags
					// are popped through the Paragraph, so the empty paragraph vanishes with no
					// close tag.
					if (!contentSinceLastParagraphTag)
					{
						if (familyOfLastParagraphTag != null)
						{
							familyOfLastParagraphTag.RemoveAt(indexOfLastParagraphTag);
							familyOfLastParagraphTag = null;
							indexOfLastParagraphTag = -1;
							XmlTag openTag;
							do
							{
								openTag = this.openTagStack.Pop();
							} while (!openTag.Name.Equals(ParagraphTag));
							return;
						}
					}
					else if (!contentSinceLastLineBreakTag)
					{
						// Text followed the paragraph but not the last LineBreak: that trailing
						// LineBreak is removed before the paragraph is closed.
						if (familyOfLastLineBreakTag != null)
						{
							familyOfLastLineBreakTag.RemoveAt(indexOfLastLineBreakTag);
							familyOfLastLineBreakTag = null;
							indexOfLastLineBreakTag = -1;
						}
					}
				}
				AppendTag(new XmlTag(ParagraphTag, TagGate.Close));
			}
		}
		
		public void CloseRun()
		{
			// Closes only the first of Run, SmallCaps or Superscript found open, checked in that
			// order.
			if (IsTagOpen(RunTag))
				AppendTag(new XmlTag(RunTag, TagGate.Close));
			else if (IsTagOpen("SmallCaps"))
				AppendTag(new XmlTag("SmallCaps", TagGate.Close));
			else if (IsTagOpen("Superscript"))
				AppendTag(new XmlTag("Superscript", TagGate.Close));
		}

		public void OpenParagraph()
		{
			if (!IsTagOpen(ParagraphTag))
			{
				XmlAttributeCollection attr = new XmlAttributeCollection();
				AppendTag(new XmlTag(ParagraphTag, TagGate.Open, attr));
			}
		}
		
		public void OpenSpan()
		{
			if (!IsTagOpen(SpanTag))
			{
				OpenParagraph();
				// Passes to base.OnAppendTag directly, carrying the attributes merged from
				// styleStack.
				base.OnAppendTag(new XmlTag(SpanTag, TagGate.Open, GetAllAppliedAttributes()));
			}
		}

		public void OpenRun()
		{
			if (!IsTagOpen(RunTag) && !IsTagOpen("SmallCaps") && !IsTagOpen("Superscript"))
			{
				OpenSpan();
				AppendTag(new XmlTag(RunTag, TagGate.Open));
			}
		}

		protected override TranslateTagAction OnAppendTag(XmlTag tag)
		{
			string tagName = tag.Name;

			if (tagName.Equals(SpanTag))
			{
				if (tag.Gate == TagGate.Open)
				{
					styleStack.Push(tag.Clone());
				}
				else
				{
					styleStack.Pop();
				}
			}
			
			if (tag.Gate == TagGate.Open)
			{
				// Closing the run first keeps every opening tag out of a Run.
				CloseRun();
			}

			switch (tagName)
			{
				case "LineBreak":
					OpenParagraph();
					this.familyOfLastLineBreakTag = this.OpenTagCollection;
					// Count at this point is the index CloseParagraph(true) later removes.
					this.indexOfLastLineBreakTag = this.familyOfLastLineBreakTag.Count;
					this.contentSinceLastLineBreakTag = false;
					break;

				case ParagraphTag:
					if (tag.Gate == TagGate.Open)
					{
						// A new paragraph first closes any open one, so paragraphs never nest
						// here.
						CloseParagraph();
						this.familyOfLastParagraphTag = this.OpenTagCollection;
						this.indexOfLastParagraphTag = this.familyOfLastParagraphTag.Count;
						this.contentSinceLastParagraphTag = false;
					}
					break;

				case SectionTag:
					if (tag.Gate == TagGate.Open)
					{
						CloseParagraph();
					}
					break;
				
				case RunTag:
				case "SmallCaps":
				case "Superscript":
					if (tag.Gate == TagGate.Open)
						OpenSpan();
					break;

				default:
					break;
			}
			return base.OnAppendTag(tag);
		}

		protected override bool OnAppendText(string text)
		{
			// Text opens Paragraph, Span and Run as needed and marks both trackers as no longer
			// empty.
			OpenRun();
			this.contentSinceLastParagraphTag = true;
			this.contentSinceLastLineBreakTag = true;
			if (!base.OnAppendText(text))
				return false;
			return true;
		}

		/// <summary>
		/// Walks styleStack from first to last, so a later span overrides an earlier one on the
		/// same attribute name: FontSize 12 then 14 yields 14.
		/// </summary>
		private XmlAttributeCollection GetAllAppliedAttributes()
		{
			XmlAttributeCollection attrs = new XmlAttributeCollection();

			{
				XmlAttributeCollection attrsCol;
				for (int i = 0; i < styleStack.Count; i++)
				{
					attrsCol = styleStack[i].Attributes;
					for (int j = 0; j < attrsCol.Count; j++)
					{
						attrs[attrsCol[j].Name] = attrsCol[j].Value;
					}
				}
			}
			return attrs;
		}
	}
}
