/*
 * Base for credits tied to a content package. It holds the content names and a selection from the
 * package's stanzas, and builds display text such as "Text (sts. ...), Tune" from them. Setting
 * Package rebuilds the stanza selection. Each collection's change event is rewired when the
 * collection is replaced and relayed as a change to the matching string property. Both values are
 * written as XML attributes and, on reading, resolved against Package, which must be set first.
 */
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public abstract class CreditBase : XmlObjectBase
	{
		IContentPackage package;
		ContentNameCollection contentNames;
		SelectedStanzaCollection applicableStanzas;
		
		public CreditBase()
		{
			this.ContentNames = new ContentNameCollection();
		}
		
		/// <summary>
		/// The setter unhooks the old collection's handler before hooking the new one, so a
		/// replaced collection no longer raises change notices for this credit.
		/// </summary>
		public ContentNameCollection ContentNames
		{
			get { return contentNames; }
			private set
			{
				if (contentNames !=  null)
					((AssimilatingCollection<ContentName>)contentNames).CollectionChanged -= contentNames_Changed;
				
				contentNames = value;
				
				if (contentNames != null)
					((AssimilatingCollection<ContentName>)contentNames).CollectionChanged += contentNames_Changed;
			}
		}
		
		public SelectedStanzaCollection ApplicableStanzas
		{
			get { return applicableStanzas; }
			private set
			{
				if (applicableStanzas != null)
					applicableStanzas.CollectionChanged -= applicableStanzas_Changed;
				
				applicableStanzas = value;
				
				if (applicableStanzas != null)
					applicableStanzas.CollectionChanged += applicableStanzas_Changed;
			}
		}

		public string StanzasString
		{
			get { return StanzasToString(null); }
		}
		
		public string ContentNamesString
		{
			get { return GetPrefix(); }
		}
		
		/// <summary>
		/// Only a different package resets the selection. ApplicableStanzas becomes a new
		/// SelectedStanzaCollection over the new package's stanzas, or null when the package is
		/// cleared, which discards any earlier selection.
		/// </summary>
		internal IContentPackage Package
		{
			get { return package; }
			set
			{
				if (package != value)
				{
					package = value;
					
					ApplicableStanzas = package == null ? null :
						new SelectedStanzaCollection(package.Stanzas);
				}
			}
		}
		
		/// <summary>
		/// The overloads without a stanza selection pass null, so their result is only the joined
		/// content names.
		/// </summary>
		public string GetPrefix()
		{
			return GetPrefix(", ");
		}

		public string GetPrefix(string concatenator)
		{
			return GetPrefix(concatenator, concatenator);
		}

		public string GetPrefix(string concatenator, string lastConcatenator)
		{
			return GetPrefix(null, concatenator, lastConcatenator);
		}

		public string GetPrefix(SelectedStanzaCollection selectedStanzas)
		{
			return GetPrefix(selectedStanzas, ", ", ", ");
		}

		/// <summary>
		/// Stanza text is added only when the joined names start with "Text" and a non-empty,
		/// partial selection is given. Every "Text" in the string is then replaced; for example,
		/// names "Text, Tune" with stanza text "sts. 1-2" become "Text (sts. 1-2), Tune".
		/// </summary>
		public virtual string GetPrefix(SelectedStanzaCollection selectedStanzas,
			string concatenator, string lastConcatenator)
		{
			string prefix = contentNames.ToText(concatenator, lastConcatenator);
			
			if (prefix.StartsWith("Text") && selectedStanzas != null &&
				selectedStanzas.Count > 0 && !selectedStanzas.AllStanzasSelected)
			{
				var stanzasString = StanzasToString(selectedStanzas);
				if (stanzasString.Length > 0)
					prefix = prefix.Replace("Text",
						string.Format("Text ({0})", stanzasString));
			}
			return prefix;
		}
		
		/// <summary>
		/// Returns "" when there are no applicable stanzas, no selection, or all stanzas are
		/// selected. Otherwise it returns the package stanzas' rendering of the selection, prefixed
		/// "st. " for one stanza and "sts. " for more.
		/// </summary>
		public string StanzasToString(SelectedStanzaCollection selectedStanzas)
		{
			if (SelectedStanzaCollection.IsNullOrEmpty(ApplicableStanzas))
				return "";
			if (SelectedStanzaCollection.IsNullOrEmpty(selectedStanzas))
				return "";
			if (selectedStanzas.AllStanzasSelected)
				return "";
				
			var prefix = selectedStanzas.Count == 1 ? "st. " : "sts. ";
			
			string stanzasString = ApplicableStanzas.ToString(selectedStanzas);
			if (stanzasString.Length > 0)
				stanzasString = prefix + stanzasString;
			return stanzasString;
		}

		/// <summary>
		/// Builds a new list on each call, which is empty when no package stanzas are set.
		/// </summary>
		public List<string> stanzaNumbers
		{
			get
			{
				var result = new List<string>();
				if (ApplicableStanzas != null)
				{
					foreach (var stanza in ApplicableStanzas)
						result.Add(stanza.Number);
				}
				return result;
			}
		}

		#region private methods
		
		void contentNames_Changed(object sender, CollectionChangedEventArgs e)
		{
			this.OnPropertyChanged("ContentNames");
		}

		/// <summary>
		/// The property name raised here matches the XML attribute name used for the stanzas.
		/// </summary>
		void applicableStanzas_Changed(object sender, CollectionChangedEventArgs e)
		{
			this.OnPropertyChanged("SelectedStanzas");
		}
		
		#endregion
		
		#region base overrides

		/// <summary>
		/// Relays each collection change to the matching string property, so bindings on
		/// ContentNamesString and StanzasString refresh.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			
			if (e.PropertyName.Equals("ContentNames"))
				base.OnPropertyChanged("ContentNamesString");

			if (e.PropertyName.Equals("SelectedStanzas"))
				base.OnPropertyChanged("StanzasString");
		}
		
		protected override XmlAttributeCollection ToAttributes()
		{
			var attributes = base.ToAttributes();
			
			attributes.AddAttribute("ContentNames",
				ContentNameCollection.PreSave(contentNames));
			attributes.AddAttribute("SelectedStanzas",
				SelectedStanzaCollection.PreSave(applicableStanzas));
			
			return attributes;
		}
		
		/// <summary>
		/// Throws when Package is null, because both values are resolved against the package's
		/// content names and stanzas; assign Package before reading attributes.
		/// </summary>
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "ContentNames":
					if (package == null) throw new System.NullReferenceException();
					ContentNames = ContentNameCollection.PreLoad(package.QueryContentNames(), attribute.Value);
					return true;
				case "SelectedStanzas":
					if (package == null) throw new System.NullReferenceException();
					ApplicableStanzas = SelectedStanzaCollection.PreLoad(package.Stanzas, attribute.Value);
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}
		
		#endregion
	}
}
