using System;
using System.Text;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public sealed class CopyrightCollection : CreditBaseCollection<Copyright>
	{
		public CopyrightCollection()
		{
		}
		public CopyrightCollection(IContentPackage package)
			: base(package)
		{
		}

		#region ToString

		public override string ToString()
		{
			return this.ToString(null, null);
		}
		public string ToString(SelectedStanzaCollection selectedStanzas, PermissionCollection permissions)
		{
			return this.ToString(selectedStanzas, permissions, true);
		}
		public string ToString(SelectedStanzaCollection selectedStanzas, PermissionCollection permissions, bool lineBreaks)
		{
			string xaml = this.ToXaml(selectedStanzas, permissions, lineBreaks);
			return new XamlToTextTranslator().Translate(xaml);
		}
		public string ToXaml(SelectedStanzaCollection selectedStanzas, PermissionCollection permissions, bool lineBreaks)
		{
			if (this.Count == 0)
				return "";

			StringBuilder xaml = new StringBuilder();
			String lastPrefix = "";
			string copyrightPrefix;
			bool isUpdated = false;
			bool isBegun = false;

			foreach (Copyright copyright in this)
			{
				if (!isBegun) { xaml.Append("<Span><Run>"); isBegun = true; }
				copyrightPrefix = copyright.GetPrefix(selectedStanzas);
				if (String.IsNullOrEmpty(copyrightPrefix))
					continue;

				if (copyrightPrefix.Equals(lastPrefix))
				{
					xaml.Append("; ");
					xaml.Append(this.GetCopyrightXaml(false, copyright, permissions, selectedStanzas));
				}
				else
				{
					if (isUpdated)
					{
						if (lineBreaks) { xaml.Append("</Run></Span><LineBreak/>"); xaml.Append("<Span><Run>"); }
						else { xaml.Append("; "); }
					}

					xaml.Append(this.GetCopyrightXaml(true, copyright, permissions, selectedStanzas));
					isUpdated = true;
					lastPrefix = copyrightPrefix;
				}
			}

			if (isBegun) { xaml.Append("</Run></Span>"); }

			return xaml.ToString();
		}

		#endregion

		public void Merge(CopyrightCollection value)
		{
			Copyright sourceCopyright, valueCopyright;
			ContentName valueContentName;
			SelectedStanzaCollection sourceStanzas, valueStanzas;
			Stanza stanza;
			bool found;

			for (int j = 0; j < value.Count; j++)
			{
				valueCopyright = value[j];
				found = true;

				for (int i = 0; i < this.Count; i++)
				{
					sourceCopyright = this[i];
					if (sourceCopyright.copyrightHolderID.Equals(valueCopyright.copyrightHolderID)
						&& sourceCopyright.Origin.Equals(valueCopyright.Origin))
					{
						for (int k = 0; k < valueCopyright.ContentNames.Count; k++)
						{
							valueContentName = valueCopyright.ContentNames[k];
							if (!sourceCopyright.ContentNames.Contains(valueContentName))
								sourceCopyright.ContentNames.Add(valueContentName);
						}

						sourceStanzas = sourceCopyright.ApplicableStanzas;
						valueStanzas = valueCopyright.ApplicableStanzas;
						for (int k = 0; k < valueStanzas.Count; k++)
						{
							stanza = valueStanzas[k];
							if (!sourceStanzas.Contains(stanza))
								sourceStanzas.Add(stanza);
						}

						found = false;
					}
				}
				if (found)
					this.Add(valueCopyright);
			}
		}

		#region Block members

		public static CopyrightCollection PreLoad(string bytes)
		{
			CopyrightCollection authors = XmlObjectSerializer.ParseObject<CopyrightCollection>(bytes, null);
			// A null result from the serializer is replaced by an empty collection, so callers
			// never get null.
			return authors ?? new CopyrightCollection();
		}
		public static string PreSave(CopyrightCollection authors)
		{
			return XmlObjectSerializer.WriteObject(authors);
		}

		#endregion

		#region Private methods

		private string GetCopyrightXaml(bool showPrefix, Copyright copyright, PermissionCollection permissions, SelectedStanzaCollection selectedStanzas)
		{
			string copyrightXaml = copyright.ToString(false, selectedStanzas);
			string permissionXaml = GetPermissionXaml(copyright, permissions);

			// Avoids a doubled period: "Text." followed by ". Used by permission" becomes "Text.
			// Used by permission".
			if (copyrightXaml.EndsWith(".") && permissionXaml.StartsWith("."))
				return copyrightXaml + permissionXaml.Substring(1);

			return copyrightXaml + permissionXaml;
		}
		private string GetPermissionXaml(Copyright copyright, PermissionCollection permissions)
		{
			if (permissions == null)
				return "";

			if (copyright.HasAdministratorIn(this))
				return "";

			Permission permission = permissions[copyright];
			if (permission != null)
			{
				string permissionXaml = permission.ToString();
				if (permissionXaml.Length > 0)
					return ". " + permissionXaml;
				else
					return "";
			}
			else if (!copyright.IsEmpty && !copyright.IsPublic)
				return ". </Run></Span><Span Foreground=\"Red\" FontWeight=\"Bold\"><Run>Permission not obtained!</Run></Span><Span><Run>";
			else
				return "";
		}

		#endregion
	}
}
