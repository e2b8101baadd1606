/*
 * Snapshot of one flow-document element for a serializer: its runtime type name, its locally set
 * properties as a read-only collection, and whether it is a styled section or a styled span.
 */
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;

namespace RENVATRA.Documents.Serialization
{
	public class FlowDocumentObject
	{
		private string typeName;
		private DependencyObject dependencyObject;
		private readonly List<LocalValueEntry> properties;
		private LocalValueEntryCollection lpc;
		private bool isStyleBlock;
		private bool isStyleSpan;

		internal FlowDocumentObject(DependencyObject o)
		{
            this.dependencyObject = o;
			this.typeName = o.GetType().Name;
			this.properties = System.Windows._SystemWindowsExtensions.GetLocalProperties(o);
			this.lpc = new LocalValueEntryCollection(this.properties);
			// Both flags test the element's runtime type, so subclasses of the styled base types
			// count too.
			this.isStyleBlock = (o is StyledSectionBase);
			this.isStyleSpan = (o is StyledSpanBase);
		}

		public DependencyObject DependencyObject
		{
			get { return this.dependencyObject; }
		}

		public LocalValueEntryCollection Properties
		{
			get { return this.lpc; }
		}

		public string TypeName
		{
			get { return this.typeName; }
		}

		public bool IsStyleBlock
		{
			get { return this.isStyleBlock; }
		}

		public bool IsStyleSpan
		{
			get { return this.isStyleSpan; }
		}
	}
}
