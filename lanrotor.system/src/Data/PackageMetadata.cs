using RENVATRA.Xml;
using System;

namespace LANROTOR.Data
{
	/// <summary>
	/// Liturgy package
	/// </summary>
	public class PackageMetadata : RENVATRA.Data.XmlObjectBase
	{
		#region Private Fields
		/// <summary>
		/// Written through the property list, not as an attribute, so it is saved as a nested
		/// object.
		/// </summary>
		LiturgyElementPackage selectedPackage;
		string elementName = "";
		#endregion

		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PackageMetadata"/> class.
		/// </summary>
		public PackageMetadata()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PackageMetadata"/> class.
		/// </summary>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="selectedPackage">The selected package.</param>
		public PackageMetadata(string elementName, LiturgyElementPackage selectedPackage)
		{
			this.elementName = elementName;
			this.selectedPackage = selectedPackage;
		}
		#endregion

		#region Public Required Field Properties
		/// <summary>
		/// Gets or sets the name of the element.
		/// </summary>
		/// <value>The name of the element.</value>
		public string ElementName
		{
			get { return elementName; }
			set
			{
				// Equals is called on the current value, so elementName must never be null; a null
				// passed to the constructor would make this throw.
				if (!elementName.Equals(value))
				{
					elementName = value;
					OnPropertyChanged("ElementName");
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected package.
		/// </summary>
		/// <value>The selected package.</value>
		public LiturgyElementPackage SelectedPackage
		{
			get { return selectedPackage; }
			set
			{
				if (selectedPackage != value)
				{
					selectedPackage = value;
					OnPropertyChanged("SelectedPackage");
				}
			}
		}

		#endregion
		#region Protected Methods
		/// <summary>
		/// Gets the attributes.
		/// </summary>
		/// <returns>Xml Attributes</returns>
		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection atts = base.ToAttributes();
			// Only the name is an attribute; the package is saved through Properties.
			atts.AddAttribute("ElementName", elementName);
			return atts;
		}

		/// <summary>
		/// Tries reading an attribute while loading.
		/// </summary>
		/// <param name="attribute">Attribute to read.</param>
		/// <returns>True if it read the attribute.</returns>
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "ElementName":
					elementName = attribute.Value;
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}

		/// <summary>
		/// Gets the properties used for serialization.
		/// </summary>
		protected override System.Collections.Generic.List<string> Properties
		{
			get
			{
				System.Collections.Generic.List<string> properties = base.Properties;
				// The base list is extended, so its own properties are saved too.
				properties.Add("SelectedPackage");
				return properties;
			}
		}

		/// <summary>
		/// Gets the GetProperty
		/// </summary>
		/// <param name="name">Name of the property.</param>
		/// <returns>The property object.</returns>
		protected override RENVATRA.Data.IXmlObject GetProperty(string name)
		{
			switch (name)
			{
				case "SelectedPackage":
					return selectedPackage;
			}
			return base.GetProperty(name);
		}

		/// <summary>
		/// Tries setting the property.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		/// <param name="typeName">Name of the type for this property.</param>
		/// <param name="context">The loading context.</param>
		/// <param name="o">The value of this property.</param>
		/// <returns></returns>
		protected override bool TrySettingProperty(string name, string typeName, object context, out RENVATRA.Data.IXmlObject o)
		{
			switch (name)
			{
				case "SelectedPackage":
					// Only this type name is accepted; for another type false is returned with o
					// null and the package is left unchanged.
					if (typeName.Equals("LiturgyElementPackage"))
					{
						// A fresh package is set through the property so listeners are notified;
						// the loader then fills it through o.
						SelectedPackage = new LiturgyElementPackage();
						o = SelectedPackage;
						return true;
					}
					else
					{
						o = null;
						return false;
					}
			}
			return base.TrySettingProperty(name, typeName, context, out o);
		}
		#endregion
	}
}
