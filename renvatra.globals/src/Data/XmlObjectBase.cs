using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA.Xml;

namespace RENVATRA.Data
{
	/// <summary>
	/// Base class for objects read from and written to XML: scalar values as attributes,
	/// child collections and property objects as elements. Properties that no derived class
	/// reads are kept as raw text so they are written back unchanged. The object passes its
	/// record on to its collections and property objects, and raises one change notice
	/// (Changed and RecordFieldChanged) for its own property changes and those of its parts.
	/// </summary>
	public abstract class XmlObjectBase : AttachableObjectBase, IXmlObject
	{
		/// <summary>
		/// Unparsed properties by name, as raw text.
		/// </summary>
		protected Dictionary<string, string> properties = new Dictionary<string, string>();

		#region PropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null) PropertyChanged(this, e);
			OnObjectChanged();
		}
		private void part_Changed(object sender, EventArgs e)
		{
			OnObjectChanged();
		}

		#endregion

		#region AttachableObjectBase Members

		/// <summary>
		/// The record is passed on to every attachable collection and property object, whose
		/// changes then count as changes of this object.
		/// </summary>
		protected override void OnAttached(RecordEventArgs e)
		{
			foreach (IXmlObject part in GetParts())
			{
				IAttachableObject attachable = part as IAttachableObject;
				if (attachable != null)
					attachable.Attach(e.Record);
				part.Changed -= part_Changed;
				part.Changed += part_Changed;
			}
			base.OnAttached(e);
		}
		protected override void OnDetached(RecordEventArgs e)
		{
			foreach (IXmlObject part in GetParts())
			{
				IAttachableObject attachable = part as IAttachableObject;
				if (attachable != null)
					attachable.Detach();
				part.Changed -= part_Changed;
			}
			base.OnDetached(e);
		}

		private List<IXmlObject> GetParts()
		{
			List<IXmlObject> parts = new List<IXmlObject>();
			foreach (IXmlCollection collection in Collections.Values)
				if (collection != null && !ReferenceEquals(collection, this))
					parts.Add(collection);
			foreach (string name in Properties)
			{
				IXmlObject o = GetProperty(name);
				if (o != null && !ReferenceEquals(o, this))
					parts.Add(o);
			}
			return parts;
		}

		#endregion

		#region IXmlObject Members

		XmlAttributeCollection IXmlObject.ToAttributes() { return ToAttributes(); }
		bool IXmlObject.TryReadingAttribute(XmlAttribute attribute)
		{
			// A failed attribute read is logged and treated as unread rather than stopping the
			// load.
			try { return TryReadingAttribute(attribute); }
			catch (Exception ex)
			{
				AppUtilities.AppLog.WriteLine("XmlObjectBase.TryReadingAttribute: " + ex.Message);
				return false;
			}
		}
		Dictionary<string, IXmlCollection> IXmlObject.Collections { get { return Collections; } }
		List<string> IXmlObject.Properties { get { return Properties; } }
		IXmlObject IXmlObject.GetProperty(string name) { return GetProperty(name); }
		bool IXmlObject.TrySettingProperty(string name, string typeName, object context, out IXmlObject o) { return TrySettingProperty(name, typeName, context, out o); }
		List<string> IXmlObject.UnparsedProperties { get { return UnparsedProperties; } }
		string IXmlObject.GetUnparsedProperty(string name) { return GetUnparsedProperty(name); }
		bool IXmlObject.TrySettingUnparsedProperty(string name, string text) { return TrySettingUnparsedProperty(name, text); }
		string IXmlObject.DefaultProperty { get { return DefaultProperty; } }

		protected virtual XmlAttributeCollection ToAttributes() { return new XmlAttributeCollection(); }
		protected virtual bool TryReadingAttribute(XmlAttribute attribute) { return false; }
		/// <summary>
		/// Builds a new dictionary on every access; derived classes add their collections by name.
		/// </summary>
		protected virtual Dictionary<string, IXmlCollection> Collections { get { return new Dictionary<string, IXmlCollection>(); } }
		protected virtual List<string> Properties { get { return new List<string>(); } }
		protected virtual IXmlObject GetProperty(string name) { return null; }
		protected virtual bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o) { o = null; return false; }
		protected virtual List<string> UnparsedProperties { get { return new List<string>(properties.Keys); } }
		protected virtual string GetUnparsedProperty(string name)
		{
			string text;
			return properties.TryGetValue(name, out text) ? text : null;
		}
		/// <summary>
		/// Keeps the raw text of a property no derived class reads, replacing any earlier text.
		/// </summary>
		protected virtual bool TrySettingUnparsedProperty(string name, string text)
		{
			properties[name] = text;
			return true;
		}
		protected virtual string DefaultProperty { get { return null; } }

		/// <summary>
		/// Dynamic properties are named texts kept with the unparsed properties, so they are
		/// written and read back with the object without a field of their own. Setting or
		/// clearing one that changes it reports a change.
		/// </summary>
		protected bool ContainsDynamicProperty(string name) { return properties.ContainsKey(name); }
		protected string GetDynamicProperty(string name) { return GetUnparsedProperty(name); }
		protected void SetDynamicProperty(string name, string value)
		{
			string old;
			if (properties.TryGetValue(name, out old) && old == value) return;
			properties[name] = value;
			OnObjectChanged();
		}
		protected void ClearDynamicProperty(string name)
		{
			if (properties.Remove(name)) OnObjectChanged();
		}

		#endregion
	}
}
