/*
 * Walks a WPF FlowDocument depth-first and turns each text element into paired begin and end
 * callbacks, which a concrete serializer implements to write the stream. The WriteDocument
 * overload that takes settings stores the stylesheet, paper settings and document info, then calls
 * the subclass's WriteDocument, which can call WalkFlowDocument. Styled sections and styled spans
 * become BeginStyle/EndStyle pairs. Other elements become BeginWriteObject/EndWriteObject pairs
 * and stay on OpenObjectStack while their children are written. Unless SupportsFigures is true,
 * figures are held back and written at the end of the enclosing paragraph.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Collections;

namespace RENVATRA.Documents.Serialization
{
	public abstract class FlowDocumentSerializerBase : IFlowDocumentSerializer
	{
		private Stream stream;
		private readonly Stack<FlowDocumentObject> openObjectStack = new Stack<FlowDocumentObject>();
		private PrintTextStylesheet stylesheet = new PrintTextStylesheet();
		private PaperSettings paperSettings = new PaperSettings();
		private DocumentInfo documentInfo = default(DocumentInfo);

		protected FlowDocumentSerializerBase(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			this.stream = stream;
		}

		public Stream Stream
		{
			get { return this.stream; }
		}

		public PrintTextStylesheet Stylesheet
		{
			get { return this.stylesheet; }
		}

		public PaperSettings PaperSettings
		{
			get { return this.paperSettings; }
		}

		public DocumentInfo DocumentInfo
		{
			get { return this.documentInfo; }
		}

		public Stack<FlowDocumentObject> OpenObjectStack
		{
			get { return this.openObjectStack; }
		}

		public abstract void WriteDocument(FlowDocument document);

		public void WriteDocument(FlowDocument document, PrintTextStylesheet stylesheet, PaperSettings paperSettings, DocumentInfo documentInfo)
		{
			// The settings are stored before the abstract overload runs, so the subclass can read
			// them through the properties while it writes.
			this.stylesheet = stylesheet;
			this.paperSettings = paperSettings;
			this.documentInfo = documentInfo;
			WriteDocument(document);
		}

		protected void WalkFlowDocument(FlowDocument document)
		{
			WalkTextTree(document.Blocks);
		}

        /// <summary>
        /// Holds at most one figure that was skipped because figures are unsupported, until a
        /// paragraph being closed writes it. A later figure that arrives before that point replaces
        /// the earlier one.
        /// </summary>
        Figure handleFigureAtEndOfParagraph = null;


		protected void WalkTextTree(IEnumerable elements)
		{
			if (elements == null) return;
			// Only TextElement items are visited, and any other kind of child is skipped.
			foreach (TextElement element in elements.OfType<TextElement>())
			{
                // Figures go through WriteObject only when the subclass supports them; otherwise
                // they are parked and the walk moves on. LiveDocumentSection and CustomListItem
                // write nothing themselves, and only their child blocks are walked.
                if (element is Figure && !SupportsFigures) { handleFigureAtEndOfParagraph = element as Figure; continue; }

                // Walk the textlayout tree

                if (element is LiveDocumentSection) WalkTextTree(((LiveDocumentSection)element).Blocks);
                else if (element is CustomListItem) WalkTextTree(((CustomListItem)element).VisualBlocks);
                else {
                    // Sections are normalized before their properties are captured into a
                    // FlowDocumentObject.
                    if (element is Section) ((Section)element).NormalizeSectionProperties();
                    WriteObject(element);
                }
			}
		}

		private void WriteObject(TextElement o)
		{
			FlowDocumentObject obj = new FlowDocumentObject(o);
			if (obj.IsStyleBlock)
			{
				BeginStyle(obj.TypeName, StyleType.Paragraph);
			}
			else if (obj.IsStyleSpan)
			{
				BeginStyle(obj.TypeName, StyleType.Run);
			}
			else
			{
				// Only non-style objects are pushed, so OpenObjectStack holds the ordinary
				// ancestors of the element being written and not the style wrappers.
				this.openObjectStack.Push(obj);
				BeginWriteObject(obj);
			}

			WalkTextTree(o.GetChildren());

            // The parked figure is written after the paragraph's own children but before the
            // paragraph is ended, preceded by a tab, so its text lands inside that paragraph.
            if (obj.DependencyObject is Paragraph && handleFigureAtEndOfParagraph != null)
            {
                WriteTab();
                // Only the inlines of the figure's first block are written, and only when it is a Paragraph.
                Paragraph figureParagraph = handleFigureAtEndOfParagraph.Blocks.FirstBlock as Paragraph;
                if (figureParagraph != null) WalkTextTree(figureParagraph.Inlines);
                handleFigureAtEndOfParagraph = null;
            }

			if (obj.IsStyleBlock)
			{
				EndStyle(obj.TypeName, StyleType.Paragraph);
			}
			else if (obj.IsStyleSpan)
			{
				EndStyle(obj.TypeName, StyleType.Run);
			}
			else
			{
				// The object is popped before EndWriteObject, so during that call it is no longer
				// on the stack.
				this.openObjectStack.Pop();
				EndWriteObject(obj);
			}
		}

		protected abstract void BeginWriteObject(FlowDocumentObject o);
		protected abstract void EndWriteObject(FlowDocumentObject o);
		protected abstract void BeginStyle(string name, StyleType type);
		protected abstract void EndStyle(string name, StyleType type);

        protected virtual void WriteTab() { }
        /// <summary>
        /// Overriding this to return true makes figures be written in place as ordinary objects.
        /// </summary>
        protected virtual bool SupportsFigures { get { return false; } }
	}
}
