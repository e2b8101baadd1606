using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Markup;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
	public sealed class Copyright : CreditBase
	{
		private Guid id;
		private bool isAdministrator;
		public Guid copyrightHolderID = Guid.Empty;
		private string origin = "";
		private CopyrightHolder cachedCopyrightHolder = CopyrightHolder.Empty;
		private bool deniesReprintPermission = false;
		private string additionalText = "";

		public Copyright()
		{
			this.id = Guid.NewGuid();
		}

		#region Public Properties

		public string AdditionalText
		{
			get
			{
				return additionalText;
			}
			set
			{
				if (!additionalText.Equals(value))
				{
					additionalText = value;
					OnPropertyChanged("AdditionalText");
				}
			}
		}

		public bool IsAdministrator
		{
			get
			{
				return isAdministrator;
			}
			set
			{
				if (isAdministrator != value)
				{
					isAdministrator = value;
					OnPropertyChanged("IsAdministrator");
				}
			}
		}

		public CopyrightHolder CopyrightHolder
		{
			get
			{
				// Empty counts as a cache miss, so every read repeats the module lookup for as
				// long as the cached value is Empty.
				if (cachedCopyrightHolder == null ||
					cachedCopyrightHolder == CopyrightHolder.Empty)
				{
					cachedCopyrightHolder =
						Globals.Modules.FindCopyrightHolder(copyrightHolderID);
				}
				return cachedCopyrightHolder;
			}
			set
			{
				// Null becomes Empty. The change check compares IDs, so assigning a different
				// object with the same ID neither replaces the cache nor notifies.
				if (value == null)
					value = CopyrightHolder.Empty;
				if (!copyrightHolderID.Equals(value.id))
				{
					cachedCopyrightHolder = value;
					copyrightHolderID = value.id;
					OnPropertyChanged("CopyrightHolder");
				}
			}
		}

		public bool DeniesPermissionToReprint
		{
			get
			{
				return deniesReprintPermission;
			}
			set
			{
				if (deniesReprintPermission != value)
				{
					deniesReprintPermission = value;
					OnPropertyChanged("DeniesPermissionToReprint");
				}
			}
		}

		public Guid CopyrightID { get { return id; } }

		public string Origin
		{
			get
			{
				return origin;
			}
			set
			{
				if (!origin.Equals(value))
				{
					origin = value;
					OnPropertyChanged("Origin");
				}
			}
		}

		public string Line
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Administrator lines get "admin. " and no © or origin, and public-domain or empty
				// holders get neither. Example: Origin "1999", holder named "Press" and additional
				// text "Used by permission" give "© 1999 Press Used by permission".
				if (IsAdministrator)
					sb.Append("admin. ");
				else if (!IsPublic && !IsEmpty)
				{
					sb.Append("© ");
					if (Origin != null && Origin.Length > 0)
					{
						sb.Append(Origin);
						sb.Append(" ");
					}
				}
				if (this.CopyrightHolder != null)
					sb.Append(this.CopyrightHolder.Name);
				if (additionalText.Length > 0)
				{
					sb.Append(" ");
					sb.Append(additionalText);
				}
				return sb.ToString();
			}
		}


		public bool IsEmpty
		{
			get
			{
				return this.CopyrightHolder == CopyrightHolder.Empty;
			}
		}

		public bool IsPublic
		{
			get
			{
				return this.CopyrightHolder == CopyrightHolder.PublicDomain;
			}
		}

		#endregion

		#region Public Methods

		public Copyright Clone()
		{
			return (Copyright)base.MemberwiseClone();
		}

		public override string ToString()
		{
			return this.ToString(true, null);
		}

		public string ToString(bool showPrefix, SelectedStanzaCollection selectedStanzas)
		{
			StringBuilder sb = new StringBuilder();
			if (showPrefix)
			{
				sb.Append(GetPrefix(selectedStanzas));
				sb.Append(": ");
			}
			sb.Append(Line);
			return sb.ToString();
		}

		public bool IsValid(bool validateStanzas)
		{
			if (validateStanzas)
			{
				if (ApplicableStanzas.Count == 0)
					return false;
			}
			if (this.CopyrightHolder == CopyrightHolder.Empty)
				return false;
			// Public domain is valid whatever the origin. Any other non-empty holder needs an
			// Origin of exactly four characters, so "1999" passes while "99" or null fails.
			if (this.CopyrightHolder == CopyrightHolder.PublicDomain)
				return true;
			return Origin != null && Origin.Length == 4;
		}

		public bool HasAdministratorIn(IList<Copyright> copyrights)
		{
			return FindAdministratorIn(copyrights) != null;
		}

		public Copyright FindAdministratorIn(IList<Copyright> copyrights)
		{
			for (int i = 0; i < copyrights.Count; i++)
			{
				Copyright editCopyright = copyrights[i];
				if (!EqualityComparer<Copyright>.Default.Equals(this, editCopyright) && editCopyright.IsAdministrator && editCopyright.GetPrefix().Equals(this.GetPrefix()))
				{
					return editCopyright;
				}
			}
			return null;
		}

		#endregion

		#region Protected Methods

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Line is derived from these four properties, so bindings to it are told to refresh.
			// DeniesPermissionToReprint does not affect Line and is not relayed.
			switch (e.PropertyName)
			{
				case "Origin":
				case "CopyrightHolder":
				case "AdditionalText":
				case "IsAdministrator":
					OnPropertyChanged("Line");
					break;
			}
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection ha = base.ToAttributes();
			// ID, holder ID and origin are always written. The two flags are written only when
			// true and AdditionalText only when non-empty, so a missing attribute reads back as
			// the field's default.
			ha.AddAttribute("ID", id);
			ha.AddAttributeIf("IsAdministrator", true, isAdministrator);
			ha.AddAttribute("CopyrightHolderID", copyrightHolderID);
			ha.AddAttribute("Origin", Origin);
			ha.AddAttributeIf("DeniesReprintPermission", true, deniesReprintPermission);
			ha.AddAttributeIf("AdditionalText", additionalText, additionalText.Length > 0);
			return ha;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			// Values go straight into the fields rather than through the setters, so nothing is
			// notified while loading. Names not handled here fall through to CreditBase.
			switch (attribute.Name)
			{
				case "IsAdministrator":
					return attribute.TryParseBoolean(ref isAdministrator);

				case "CopyrightHolderID":
					return attribute.TryParseGuid(ref copyrightHolderID);

				case "ID":
					return attribute.TryParseGuid(ref id);

				case "Origin":
					origin = attribute.Value;
					return true;

				case "DeniesReprintPermission":
					return attribute.TryParseBoolean(ref deniesReprintPermission);

				case "AdditionalText":
					additionalText = attribute.Value;
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}

		#endregion
	}
}
