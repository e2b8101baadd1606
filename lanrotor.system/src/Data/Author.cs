using System;
using System.Collections.Generic;
using System.Text;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
	/// <summary>
	/// An author credit of a package: the author's name and years, whether the author translated
	/// or the text was altered, and (from CreditBase) the content names and stanzas it covers.
	/// </summary>
	public sealed class Author : CreditBase
	{
		private string name = "";
		private string birth = "";
		private string death = "";
		private bool isTranslator;
		private bool isAltered;

		public Author()
		{
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (value == null) value = "";
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Year (or any text, e.g. "c. 1500") of birth; empty when unknown.
		/// </summary>
		public string Birth
		{
			get { return birth; }
			set
			{
				if (value == null) value = "";
				if (birth != value)
				{
					birth = value;
					OnPropertyChanged("Birth");
				}
			}
		}

		public string Death
		{
			get { return death; }
			set
			{
				if (value == null) value = "";
				if (death != value)
				{
					death = value;
					OnPropertyChanged("Death");
				}
			}
		}

		public bool IsTranslator
		{
			get { return isTranslator; }
			set
			{
				if (isTranslator != value)
				{
					isTranslator = value;
					OnPropertyChanged("IsTranslator");
				}
			}
		}

		public bool IsAltered
		{
			get { return isAltered; }
			set
			{
				if (isAltered != value)
				{
					isAltered = value;
					OnPropertyChanged("IsAltered");
				}
			}
		}

		/// <summary>
		/// When stanzas are validated, the author must cover at least one stanza; a name is always
		/// required.
		/// </summary>
		public bool IsValid(bool validateStanzas)
		{
			if (name.Length == 0)
				return false;
			if (validateStanzas && (ApplicableStanzas == null || ApplicableStanzas.Count == 0))
				return false;
			return true;
		}

		/// <summary>
		/// This is a shallow copy: the clone shares the stanza selection and package.
		/// </summary>
		public Author Clone()
		{
			return (Author)base.MemberwiseClone();
		}

		public override string ToString()
		{
			return this.ToString(true, null);
		}

		/// <summary>
		/// Produces "Prefix: Name (Birth-Death), tr., alt.", where each part after the name
		/// appears only when it applies.
		/// </summary>
		public string ToString(bool showPrefix, SelectedStanzaCollection selectedStanzas)
		{
			StringBuilder sb = new StringBuilder();
			if (showPrefix)
			{
				sb.Append(GetPrefix(selectedStanzas));
				sb.Append(": ");
			}
			sb.Append(name);
			if (birth.Length > 0 || death.Length > 0)
			{
				sb.Append(" (");
				sb.Append(birth);
				sb.Append("-");
				sb.Append(death);
				sb.Append(")");
			}
			if (isTranslator)
				sb.Append(", tr.");
			if (isAltered)
				sb.Append(", alt.");
			return sb.ToString();
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute("Name", name);
			attributes.AddAttributeIf("Birth", birth, birth.Length > 0);
			attributes.AddAttributeIf("Death", death, death.Length > 0);
			// Flags are written only when set; a missing attribute means false.
			attributes.AddAttributeIf("IsTranslator", true, isTranslator);
			attributes.AddAttributeIf("IsAltered", true, isAltered);
			return attributes;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Name": name = attribute.Value; return true;
				case "Birth": birth = attribute.Value; return true;
				case "Death": death = attribute.Value; return true;
				case "IsTranslator": return attribute.TryParseBoolean(ref isTranslator);
				case "IsAltered": return attribute.TryParseBoolean(ref isAltered);
			}
			return base.TryReadingAttribute(attribute);
		}
	}

	public sealed class AuthorCollection : CreditBaseCollection<Author>
	{
		public AuthorCollection()
		{
		}

		public AuthorCollection(LANROTOR.Data.Packages.IContentPackage package)
			: base(package)
		{
		}

		public static AuthorCollection PreLoad(string xml)
		{
			AuthorCollection authors = XmlObjectSerializer.ParseObject<AuthorCollection>(xml, null);
			// A failed or empty parse gives an empty collection instead of null.
			return authors ?? new AuthorCollection();
		}

		public static string PreSave(AuthorCollection authors)
		{
			return XmlObjectSerializer.WriteObject(authors);
		}
	}
}
