using System;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	/// <summary>
	/// A reference to a LANROTOR.Data.Packages.IPackage, resolved by calling Globals.ResolveReference.
	/// </summary>
	public class PackageReference : RecordReference
	{
		internal Guid packageID = Guid.Empty;
		private Packages.IPackage cachedPackage;
		private bool? isTemplatePackage = null;

		/// <summary>
		/// For use by the objectSerializer.
		/// </summary>
		public PackageReference()
		{
		}
		/// <summary>
		/// Initializes a new instance of <see cref="LANROTOR.Data.PackageReference"/> with
		/// the specified LANROTOR.Data.Packages.IPackage.
		/// </summary>
		public PackageReference(Packages.IPackage package)
			: base(package == null ? null : (IModuleRecord)package.Record)
		{
			// The base constructor has already run with a null record by the time this check
			// throws.
			if (package == null)
				throw new ArgumentNullException("package");

			this.packageID = package.PackageID;
			this.cachedPackage = package;
		}
		protected PackageReference(IModuleRecord record)
			: base(record)
		{
		}
		protected internal PackageReference(string recordsetName, Guid recordID, Guid packageID)
			: base(recordsetName, recordID)
		{
			this.packageID = packageID;
		}
		/// <summary>
		/// The ID of the referenced LANROTOR.Data.Packages.IPackage.
		/// </summary>
		public Guid PackageID
		{
			get { return this.packageID; }
		}
		/// <summary>
		/// Returns the referenced LANROTOR.Data.Packages.IPackage.
		/// </summary>
		public Packages.IPackage Package
		{
			get
			{
				// Without a package ID no lookup happens and Package stays null.
				if (this.cachedPackage == null && !this.packageID.Equals(Guid.Empty))
				{
					IModuleRecord record = this.Record;
					bool isTemplate;
					// IsTemplatePackage stays null until a lookup succeeds, so null means "not
					// known yet" rather than "not a template".
					if (record != null && record.TryFindingPackage(this.packageID, out isTemplate, ref this.cachedPackage))
						this.isTemplatePackage = isTemplate;
				}

				return this.cachedPackage;
			}
		}
		/// <summary>
		/// This hides RecordReference.IsValid rather than overriding it, so a PackageReference held
		/// as a RecordReference reports whether its record resolves, not its package.
		/// </summary>
		public bool IsValid
		{
			get { return this.Package != null; }
		}
		public bool? IsTemplatePackage
		{
			get { return this.isTemplatePackage; }
		}

		public override bool Equals(object value)
		{
			PackageReference reference = value as PackageReference;
			if (reference == null)
				return false;

			// Only the package ID is compared, and GetHashCode likewise uses only the package ID.
			return this.packageID.Equals(reference.packageID);
		}

		public override int GetHashCode()
		{
			return this.packageID.GetHashCode();
		}

		public static new PackageReference PreLoad(string oml)
		{
			return XmlObjectSerializer.ParseObject<PackageReference>(oml, null);
		}

		public static new string PreSave(PackageReference value)
		{
			return XmlObjectSerializer.WriteObject(value);
		}

		#region Overrides and interface for XmlObjectSerializer

		protected override XmlAttributeCollection ToAttributes()
		{
			var attributes = base.ToAttributes();
			// An empty package ID is left out of the XML, and reading it back gives Guid.Empty
			// again.
			attributes.AddAttributeIf("pid", this.packageID, !this.packageID.Equals(Guid.Empty));
			return attributes;
		}
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "pid":
					return attribute.TryParseGuid(ref this.packageID);
			}

			return base.TryReadingAttribute(attribute);
		}

		#endregion
	}
}
