/*
 * Holds one stanza's id, labels, language, scripture references and flags as an XML-serializable
 * object. Setters raise property-change notifications only when a value actually changes. The
 * Scripture setter is the exception and raises on every assignment. Reading from XML writes the
 * fields directly, so loading raises no notifications.
 */
using System;
using RENVATRA.Xml;
using RENVATRA.Data;
using RENVATRA.IO;

namespace LANROTOR.Data
{
	public sealed class Stanza : XmlObjectBase
	{
		#region factory methods
		/// <summary>
		/// Each new stanza gets a fresh Guid, which keeps stanzas distinct even when they share a
		/// name.
		/// </summary>
		public static Stanza CreateNew()
		{
			Stanza result = new Stanza();
			result.Id = Guid.NewGuid();
			result.Name = "New Stanza";
            result.IsSelectedDefault = true;
			return result;
		}
		#endregion

        #region fields
		private Guid id;
		private string name;
		private string number;
		private string language;
		private string[] scripture;
		private bool isRefrain;
		private bool isDoxological;
        /// <summary>
        /// Starts as true so that a stanza read from XML without this attribute is selected by
        /// default.
        /// </summary>
        private bool isSelectedDefault = true;
        #endregion

		#region properties
		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set
			{
				// String.Equals is null-safe here, so going from null to null raises nothing.
				if (String.Equals(name, value))
					return;

				name = value;
				OnPropertyChanged("Name");
			}
		}

		public string Number
		{
			get { return number; }
			set
			{
				if (String.Equals(number, value))
					return;

				number = value;
				OnPropertyChanged("Number");
			}
		}

		public string Language
		{
			get { return language; }
			set
			{
				if (String.Equals(language, value))
					return;

				language = value;
				OnPropertyChanged("Language");
			}
		}

		public string[] Scripture
		{
			get { return scripture; }
			// An array is compared by reference, so every assignment raises Name-style
			// notification for Scripture, even when the contents are the same.
			set
			{
				scripture = value;
				OnPropertyChanged("Scripture");
			}
		}

		public bool IsRefrain
		{
			get { return isRefrain; }
			set
			{
				if (isRefrain == value)
					return;
				isRefrain = value;
				OnPropertyChanged("IsRefrain");
			}
		}

		public bool IsDoxological
		{
			get { return isDoxological; }
			set
			{
				if (isDoxological == value)
					return;
				isDoxological = value;
				OnPropertyChanged("IsDoxological");
			}
		}

		public bool IsSelectedDefault
		{
			get { return isSelectedDefault; }
			set
			{
				if (isSelectedDefault == value)
					return;
				isSelectedDefault = value;
				OnPropertyChanged("IsSelectedDefault");
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares the same Scripture array with the
		/// original.
		/// </summary>
		public Stanza Clone()
		{
			return base.MemberwiseClone() as Stanza;
		}

		public override string ToString()
		{
			return name;
		}
		#endregion

		#region XmlObjectBase
		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection result = new XmlAttributeCollection();

			result.AddAttribute("StanzaID", id);
			result.AddAttribute("Name", name);
			result.AddAttribute("Number", number);
			result.AddAttribute("Language", language);
			// The string array is packed into a single attribute value by
			// PreSaveStringsForAttribute and unpacked again by TryParseStrings when read.
			result.AddAttribute("Scripture", DataUtilities.PreSaveStringsForAttribute(Scripture));
			// The flags are written only when true; when they are absent, they read back as false.
			result.AddAttributeIf("IsRefrain", true, isRefrain);
			result.AddAttributeIf("IsDoxological", true, isDoxological);
            // Because an absent attribute reads back as true, IsSelectedDefault is written only
            // when false.
            result.AddAttributeIf("IsSelectedDefault", false, !isSelectedDefault);
			return result;
		}

		/// <summary>
		/// Fields are assigned directly instead of through the setters, so no change notifications
		/// fire during loading. Unknown attributes are passed to the base class.
		/// </summary>
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case ("StanzaID"):
					return attribute.TryParseGuid(ref id);
				case ("Name"):
					name = attribute.Value;
					return true;
				case ("Number"):
					number = attribute.Value;
					return true;
				case ("Language"):
					language = attribute.Value;
					return true;
				case ("Scripture"):
					return attribute.TryParseStrings(ref scripture);
				case ("IsRefrain"):
					return attribute.TryParseBoolean(ref isRefrain);
				case ("IsDoxological"):
					return attribute.TryParseBoolean(ref isDoxological);
                case ("IsSelectedDefault"):
                    return attribute.TryParseBoolean(ref isSelectedDefault);
				default:
					return base.TryReadingAttribute(attribute);
			}
		}
		#endregion
	}
}
