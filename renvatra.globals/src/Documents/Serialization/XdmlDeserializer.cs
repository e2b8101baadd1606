using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using RENVATRA.Imaging;
using static RENVATRA.AppUtilities;
using RENVATRA.Xml;

namespace RENVATRA.Documents.Serialization
{
	/// <summary>
	/// Provides an easy way to deserializing FlowDocument objects from a XAML string.
	/// NOTE: This need not be limited to only FlowDocument objects but is currently the construct
	/// this framework was built around.
	/// </summary>
	public sealed class XdmlDeserializer
	{
		/// <summary>
		/// Caches the content property name for each type, so the attribute lookup happens once per
		/// type for each deserializer instance.
		/// </summary>
		private readonly Dictionary<Type, string> contentPropertyNamesByType = new Dictionary<Type, string>();

		private XdmlDeserializer(XdmlPackage package)
		{
			if (package == null)
				throw new ArgumentNullException("package");

			this.package = package;

			string xaml = package.GetXaml();

			// Tags are parsed once in the constructor, and every DeserializeTo or
			// DeserializeObject call on this instance reads them.
			tags = XmlParser.GetAllTagsHierarchical(xaml);
		}

		private XdmlDeserializer(string xaml)
		{
			// With no package, image Uri keys are handed to SetProperty as plain properties and
			// are not loaded from package parts.
			this.package = null;

			tags = XmlParser.GetAllTagsHierarchical(xaml);
		}

		/// <summary>
		/// Deserializes the xaml string provided into the blocks of the FlowDocument.
		/// </summary>
		/// <param name="xaml">Valid document object xml.</param>
		/// <returns>true if the xaml was deserialized, otherwise false.</returns>
		public static bool DeserializeObjects(FlowDocument flowDocument, string xaml)
		{
			XdmlDeserializer reader = new XdmlDeserializer(xaml);

			return reader.DeserializeTo(flowDocument);
		}

		public static bool DeserializeObjects(FlowDocument flowDocument, XdmlPackage package)
		{
			XdmlDeserializer reader = new XdmlDeserializer(package);

			return reader.DeserializeTo(flowDocument);
		}

		public static bool DeserializeObjects(TextElement element, string xaml)
		{
			XdmlDeserializer reader = new XdmlDeserializer(xaml);

			return reader.DeserializeTo(element);
		}

		public static bool DeserializeObjects(TextElement element, XdmlPackage package)
		{
			XdmlDeserializer reader = new XdmlDeserializer(package);

			return reader.DeserializeTo(element);
		}

		public static bool DeserializeObjects(BlockCollection blocks, string xaml)
		{
			XdmlDeserializer reader = new XdmlDeserializer(xaml);

			// A null parent means no enclosing TextBoxBase is found, so no change batch is opened
			// around the load.
			return reader.DeserializeTo(null, blocks);
		}

		/// <summary>
		/// Deserializes the xaml string provided into a new object.
		/// </summary>
		/// <param name="xaml">Valid document object xml.</param>
		/// <returns>The deserialized object or null if the xaml contains no tags.</returns>
		public static object DeserializeObject(string xaml)
		{
			XdmlDeserializer reader = new XdmlDeserializer(xaml);

			return reader.DeserializeObject();
		}

		/// <summary>
		/// Deserializes the xaml of the package provided into a new object.
		/// </summary>
		/// <param name="package">Package holding valid document object xml.</param>
		/// <returns>The deserialized object or null if the xaml contains no tags.</returns>
		public static object DeserializeObject(XdmlPackage package)
		{
			XdmlDeserializer reader = new XdmlDeserializer(package);

			return reader.DeserializeObject();
		}

		/// <summary>
		/// Returns null for no tags and the single object for one tag. Several top-level Blocks are
		/// wrapped in a new Section and several Inlines in a new Span. With a mixed list, the cast
		/// of a later tag to the kind of the first one throws InvalidCastException.
		/// </summary>
		private object DeserializeObject()
		{
			if (tags.Count == 0)
				return null;

			object result = DeserializeObject(null, tags[0]);

			if (tags.Count > 1)
			{
				if (result is Block)
				{
					// NOTE: Cannot simply add to container because we don't want its root parent to change, especially in singleton pattern
					Section section = new Section();
					section.Blocks.Add((Block)result);

					for (int i = 1; i < tags.Count; i++)
						section.Blocks.Add((Block)DeserializeObject(null, tags[i]));

					return section;
				}

				if (result is Inline)
				{
					// NOTE: Cannot simply add to container because we don't want its root parent to change, especially in singleton pattern
					Span span = new Span();
					span.Inlines.Add((Inline)result);

					for (int i = 1; i < tags.Count; i++)
						span.Inlines.Add((Inline)DeserializeObject(null, tags[i]));

					return span;
				}
			}

			return result;
		}

		private bool DeserializeTo(FlowDocument flowDocument)
		{
			return DeserializeTo(flowDocument, flowDocument.Blocks);
		}

		private bool DeserializeTo(TextElement element)
		{
			return DeserializeTo(element, element.GetChildren());
		}

		private bool DeserializeTo(object parent, IList blocks)
		{
			DependencyObject dependencyObject = parent as DependencyObject;
			// Loading inside an editor is wrapped in BeginChange and EndChange, so it becomes one
			// undo unit and one change notification.
			TextBoxBase textBoxBase = (dependencyObject == null) ? null : dependencyObject.FindLogicalParent<TextBoxBase>();

			try
			{
				if (textBoxBase != null)
					textBoxBase.BeginChange();

				DeserializeObjects(parent, blocks, tags);

				// NOTE: If we failed to deserialize a FlowDocument (not a TextElement)
				// we will not apply the contents, but add a message asking the user to edit the XAML tags
				// to correct the problem.
				return true;
			}
			catch (XamlParseException)
			{
				// Whatever was added before the failure is cleared, and the error notice replaces
				// it. Exceptions other than XamlParseException pass through, leaving any partial
				// content in place.
				blocks.Clear();

				blocks.Add(new Paragraph(new Run("There is an error in this XAML.")));

				Hyperlink link;
				blocks.Add(new Paragraph(link = new Hyperlink(new Run("Edit XAML."))));

				// The package, which may be null, is kept on the link so the click handler can
				// reach the markup source.
				link.Tag = package;
				link.Click += hyperlink_Click;

				return false;
			}
			finally
			{
				// The finally block makes sure every BeginChange is matched, even when the load
				// throws.
				if (textBoxBase != null)
					textBoxBase.EndChange();
			}
		}

		/// <summary>
		/// Property tags such as &lt;Section.Title&gt; are set on parent. Every other tag is built
		/// and added to collection, first wrapped so that it fits: text becomes a Run or Paragraph,
		/// an image goes into an InlineUIContainer, an Inline goes into a Paragraph, and a Block
		/// goes into a Figure.
		/// </summary>
		private void DeserializeObjects(object parent, IList collection, XmlTagCollection tags)
		{
			int count = tags.Count;

			for (int i = 0; i < count; i++)
			{
				XmlTag tag = tags[i];

				string propertyName;

				// If child is a member of the parent object
				// example Title in <Section.Title>
				if ((propertyName = tag.GetPropertyName()) != null)
				{
					DeserializeObjectsToProperty(parent, propertyName, tag.Children);
				}
				// otherwise an object so we will attempt to deserialize it and add it to the parent's content
				else
				{
					object child = DeserializeObject(parent, tag);

					if (child is string)
					{
						string text = (string)child;

						// We can append text to blocks or inlines
						if (collection is InlineCollection)
							child = new Run(text);

						else if (collection is BlockCollection)
							child = new Paragraph(new Run(text));
					}
					else if (child is ScalableImage)
					{
						// If this is a Block then put it Paragraph, otherwise an Inline so add to Run
						if (collection is BlockCollection)
							child = new Paragraph(new InlineUIContainer((ScalableImage)child));

						else if (collection is InlineCollection)
							child = new InlineUIContainer((ScalableImage)child);
					}
					// Inlines by default are added to Paragraphs if the collection contains Blocks
					else if (child is Inline && collection is BlockCollection)
					{
						child = new Paragraph((Inline)child);
					}
					// Blocks by default are floated in Figures if the collection contains Inlines
					else if (child is Block && collection is InlineCollection)
					{
						child = new Figure((Block)child);
					}

					// Null children, such as text or images headed for a collection that is
					// neither Block nor Inline, are dropped silently.
					if (child != null)
						collection.Add(child);
				}
			}
		}

		private void DeserializeObjectsToProperty(object parent, string propertyName, XmlTagCollection tags)
		{
			if (tags.Count == 0)
				return;

			if (parent == null)
				return;

			Type parentType = parent.GetType();
			PropertyInfo propertyInfo = parentType.GetProperty(propertyName);

			// Some xaml supported properties are skipped, all other missing properties
			// are reported as unsupported property names.
			if (propertyInfo == null)
			{
				// These names are skipped on purpose, the same list SetProperty ignores, so
				// ordinary saved XAML does not fail on them.
				if (propertyName.StartsWith("Typography")
					|| propertyName.StartsWith("NumberSubstitution")
					|| propertyName.StartsWith("xml:")
					|| propertyName.Equals("xmlns"))
				{
					return;
				}

				ReportError("XdmlDeserializer.DeserializeObjectsToProperty: PropertyInfo was not found for \"" + parent.GetType().Name + "." + propertyName + "\"!");

				return;
			}

			// All values are in the form of primitives or TextElement types
			// the collection so we will add items to the collection
			Type propertyType = propertyInfo.PropertyType;

			// object value will be null if the object is not static (created at class creation time)
			// and wasn't previously deserialized for the current instance.
			object value = propertyInfo.GetValue(parent, null);

			// Add items to an existing collection
			if (value is IList)
				DeserializeObjects(parent, (IList)value, tags);

			// Otherwise assign an object
			else
			{
				object obj = DeserializeObject(parent, tags[0]);

				if (obj != null)
					SetProperty(parent, propertyInfo, obj, obj.GetType());
			}
		}

		private object DeserializeObject(object parent, XmlTag tag)
		{
			// Primitives are handled separately
			if (tag.Gate == TagGate.Text)
				return DeserializeText(tag.Name);

			// An unknown tag name makes CreateObject call ReportError, which throws, so the null
			// branch below is never reached for an unknown name.
			DependencyObject obj = CreateObject(tag.Name);

			// If the object doesn't exist then we will skip it on our way to creating the rest of the object list.
			if (obj == null)
				return null;

			// Properties are set between BeginInit and EndInit so that objects such as BitmapImage
			// load only once their settings are complete. EndInit is skipped if something throws
			// in between.
			ISupportInitialize initializer = obj as ISupportInitialize;

			if (initializer != null)
				initializer.BeginInit();

			Type objectType = obj.GetType();
			Type stringType = typeof(string);
			XmlAttributeCollection attributes = tag.Attributes;

			int count = attributes.Count;

			// First apply properties to the object.
			for (int index = 0; index < count; index++)
			{
				XmlAttribute attribute = attributes[index];

				// This isn't intended to handle attached properties!
				SetProperty(obj, attribute.Name, attribute.Value, stringType);
			}

			string name;
			XmlTagCollection unassignedTags = new XmlTagCollection();
			XmlTagCollection children = tag.Children;

			count = children.Count;

			// Then set member properties
			for (int i = 0; i < count; i++)
			{
				XmlTag childTag = children[i];

				if ((name = childTag.GetPropertyName()) == null)
				{
					// We will attempt to add all nonproperty child tags to the default content member if there is one
					unassignedTags.Add(childTag);
				}
				else
				{
					DeserializeObjectsToProperty(obj, name, childTag.Children);
				}
			}

			// NOTE: This isn't yet strictly correct as I'm not sure how to deal with
			// objects that have options for different collection containers for content like
			// ListItem can have a TextElementCollection or BlockCollection
			if (unassignedTags.Count > 0)
			{
				// Content tags go through the standard WPF base type's ContentProperty. A custom
				// type that is not derived from one of the listed types fails in GetStandardType.
				Type standardType = GetStandardType(obj);

				if (standardType != null)
				{
					string contentPropertyName = GetContentPropertyName(standardType);

					if (contentPropertyName.Length == 0)
						ReportError("XdmlDeserializer.DeserializeObject: no default content property found for \"" + objectType.Name + "\".");

					else
						DeserializeObjectsToProperty(obj, contentPropertyName, unassignedTags);
				}
			}

			// If this is an image, make sure we scale the it 1/1 with the source size if it was specified in the xaml
			// if not we will use the default size for UIElement which is basically infinite.
			ScalableImage scalableImage = obj as ScalableImage;

			// Without setting the size explicitly, an image would take the default UIElement size,
			// which is effectively unbounded. Width and Height are set from the source so the
			// image shows at 1:1.
			if (scalableImage != null && scalableImage.Source != null)
			{
				scalableImage.Width = scalableImage.Source.Width;
				scalableImage.Height = scalableImage.Source.Height;
			}

			if (initializer != null)
				initializer.EndInit();

			return obj;
		}

		private string DeserializeText(string text)
		{
			return XamlParser.ConvertEscapeCodesToUnicode(text);
		}

		private string GetContentPropertyName(Type type)
		{
			if (contentPropertyNamesByType.ContainsKey(type))
				return contentPropertyNamesByType[type];

			ContentPropertyAttribute contentAttribute =
				(ContentPropertyAttribute)(type.GetCustomAttributes(true)
				.FirstOrDefault(o => o is ContentPropertyAttribute));

			// Assumes the attribute exists. A type without ContentPropertyAttribute gives
			// contentAttribute null and throws NullReferenceException, not XamlParseException.
			contentPropertyNamesByType.Add(type, contentAttribute.Name);

			return contentAttribute.Name;
		}

		private void SetProperty(object obj, string propertyName, object value, Type valueType)
		{
			if (obj == null || string.IsNullOrEmpty(propertyName) || propertyName.StartsWith("Typography") || propertyName.StartsWith("NumberSubstitution") || propertyName.StartsWith("xml:") || propertyName.Equals("xmlns"))
				return;

			// For a ScalableImage inside a package, Uri is treated as a part key. The bitmap loads
			// with OnLoad so the stream can be closed straight after.
			if (propertyName.Equals("Uri") && obj is ScalableImage && package != null)
			{
				// Will this load from cache?
				string key = value as string;

				if (!string.IsNullOrEmpty(key))
				{
					PackagePart part = package.GetPart(key);

					if (part != null)
					{
						using (Stream stream = part.GetStream())
							((ScalableImage)obj).Source = (System.Windows.Media.ImageSource)ImageSerializationUtilities.LoadBitmap(stream, BitmapCacheOption.OnLoad);
					}
				}
			}
			else
			{
				PropertyInfo propertyInfo = obj.GetType().GetProperty(propertyName);

				if (propertyInfo == null)
				{
					ReportError("XdmlDeserializer.SetProperty: PropertyInfo was not found for \"" + obj.GetType().Name + "." + propertyName + "\"!");
					return;
				}

				SetProperty(obj, propertyInfo, value, valueType);
			}
		}

		private void SetProperty(object obj, PropertyInfo propertyInfo, object value, Type valueType)
		{
			if (obj == null || propertyInfo == null)
				return;

			if (!propertyInfo.CanWrite)
			{
				ReportError("XdmlDeserializer.SetProperty: \"" + obj.GetType().Name + "." + propertyInfo.Name + "\" is readonly!");
				return;
			}

			try
			{
				Type propertyType = propertyInfo.PropertyType;

				// If the object is specifying Auto but the property type is a Double, set it for
				// double.NaN representation
				if (Equals(value, "Auto") && (propertyType.Name.Equals("Double")))
				{
					value = double.NaN;
				}

				// Some Image elements will specify the source as an embedded? Get resource?
				else if (propertyInfo.Name.Equals("UriSource"))
				{
					// Will this load from cache?
					BitmapImage bitmapImage = obj as BitmapImage;
					string key = value as string;

					if (!string.IsNullOrEmpty(key))
					{
						if (bitmapImage != null)
						{
							PackagePart part = package.GetPart(key);

							if (part != null)
							{
								using (Stream stream = part.GetStream())
								{
									// The part stream is disposed as soon as this block ends, so
									// its bytes are copied into a memory stream that the bitmap
									// reads at EndInit.
									MemoryStream memoryStream = new MemoryStream();
									stream.CopyTo(memoryStream);
									memoryStream.Position = 0;
									bitmapImage.StreamSource = memoryStream;
									bitmapImage.CacheOption = BitmapCacheOption.Default;
								}
							}
						}
					}
				}
				else if (!propertyType.IsAssignableFrom(valueType))
				{
					TypeConverter typeConverter = TypeDescriptor.GetConverter(propertyInfo.PropertyType);

					if (typeConverter == null)
					{
						ReportError("XdmlDeserializer.SetProperty: Could not find a type converter for \"" + propertyType.Name + "\".");
						return;
					}

					if (!typeConverter.CanConvertFrom(valueType))
					{
						ReportError("XdmlDeserializer.SetProperty: TypeConverter for \"" + propertyType.Name + "\" cannot convert from \"" + valueType + "\".");
						return;
					}

					// Conversion from a string uses the invariant culture, as XAML values do.
					value = typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
				}

				propertyInfo.SetValue(obj, value, null);
			}
			catch (Exception exception)
			{
				AppLog.WriteLine("XdmlDeserializer.SetProperty: " + exception.Message);
			}
		}

		/// <summary>
		/// Maps an object to the WPF base type that carries the ContentPropertyAttribute. Order
		/// matters because subclasses match the earlier checks first.
		/// </summary>
		private static Type GetStandardType(object obj)
		{
			if (obj is BlockUIContainer)
				return typeof(BlockUIContainer);

			if (obj is Figure)
				return typeof(Figure);

			if (obj is Floater)
				return typeof(Floater);

			if (obj is InlineUIContainer)
				return typeof(InlineUIContainer);

			if (obj is LineBreak)
				return typeof(LineBreak);

			if (obj is System.Windows.Documents.List)
				return typeof(System.Windows.Documents.List);

			if (obj is System.Windows.Documents.ListItem)
				return typeof(System.Windows.Documents.ListItem);

			if (obj is Paragraph)
				return typeof(Paragraph);

			if (obj is Run)
				return typeof(Run);

			if (obj is Section)
				return typeof(Section);

			if (obj is SmallCaps)
				return typeof(SmallCaps);

			if (obj is Span)
				return typeof(Span);

			if (obj is System.Windows.Documents.Table)
				return typeof(System.Windows.Documents.Table);

			if (obj is System.Windows.Documents.TableCell)
				return typeof(System.Windows.Documents.TableCell);

			if (obj is System.Windows.Documents.TableRow)
				return typeof(System.Windows.Documents.TableRow);

			if (obj is TableRowGroup)
				return typeof(TableRowGroup);

			ReportError("XdmlDeserializer.GetStandardType: \"" + (obj == null ? "<null>" : obj.GetType().Name) + "\" is an unknown type.");

			return null;
		}

		private static DependencyObject CreateObject(string typeName)
		{
			switch (typeName)
			{
				// NOTE: We do not support \"MediaElement\" since WPF cannnot stream this type
				case "BitmapImage":
					return new BitmapImage();
				case "BlockUIContainer":
					return new BlockUIContainer();
				case "Body":
					return new Body();
				case "Caption":
					return new Caption();
				case "Copyright":
					return new Copyright();
				case "CustomListItem":
					return new CustomListItem(false);
				case "Figure":
					return new Figure();
				case "Floater":
					return new Floater();
				case "Heading":
					return new Heading();
				case "Hyperlink":
					return new Hyperlink();
				case "InlineUIContainer":
					return new InlineUIContainer();
				case "Image":
				case "ScalableImage":
					return new ScalableImage();
				case "LineBreak":
					return new LineBreak();
				case "List":
					return new System.Windows.Documents.List();
				case "ListItem":
					return new System.Windows.Documents.ListItem();
				case "Paragraph":
					return new Paragraph();
				case "Responsorial":
					return new Responsorial(false);
				case "Rubric":
					return new Rubric();
				case "Run":
					return new Run();
				case "Section":
					return new Section();
				case "SmallCaps":
					return new SmallCaps();
				case "Span":
					return new Span();
				case "Subcaption":
					return new Subcaption();
				case "Superscript":
					return new Superscript();
				case "Table":
					return new System.Windows.Documents.Table();
				case "TableCell":
					return new System.Windows.Documents.TableCell();
				case "TableColumn":
					return new System.Windows.Documents.TableColumn();
				case "TableRow":
					return new System.Windows.Documents.TableRow();
				case "TableRowGroup":
					return new TableRowGroup();

				default:
					ReportError("XdmlDeserializer.GetObjectType: \"" + typeName + "\" is an unknown type.");
					return null;
			}
		}

		/// <summary>
		/// Every reported problem throws, so one unknown tag or property aborts the whole load and
		/// DeserializeTo shows the error notice.
		/// </summary>
		private static void ReportError(string message)
		{
			// throw an exception so that DeserializeTo
			// can catch the exception and respond gracefully.
			throw new XamlParseException(message);
		}

		private void hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = (Hyperlink)sender;
		}

		private XdmlPackage package;
		private XmlTagCollection tags;
	}
}
