/*
 * Refers to a module record by its recordset name and ID, and these two values drive equality,
 * hashing and the "rn" and "rid" XML attributes. The record itself is looked up lazily by asking
 * each module in Globals.Modules, and it is cached once found.
 */
using System;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
	/// <summary>
	/// A reference to a LANROTOR.Data.IModuleRecord, resolved by calling Globals.ResolveReference.
	/// </summary>
	public class RecordReference : XmlObjectBase
	{
		internal string recordsetName = "";
		internal Guid recordID = Guid.Empty;
		/// <summary>
		/// Set by the record constructor or by the first successful lookup in Record.
		/// </summary>
		private IModuleRecord cachedRecord;

		/// <summary>
		/// For use by the objectSerializer.
		/// </summary>
		public RecordReference()
		{
		}
		/// <summary>
		/// Initializes a new instance of <see cref="LANROTOR.Data.RecordReference"/>
		/// with the specified LANROTOR.Data.IModuleRecord.
		/// </summary>
		public RecordReference(IModuleRecord record)
			: this((record == null || record.Recordset == null) ? "" : record.Recordset.Name,
				record == null ? Guid.Empty : record.id)
		{
			// The chained constructor takes the name and ID from the record, using "" and
			// Guid.Empty when the record or its recordset is null.
			this.cachedRecord = record;
		}
		internal RecordReference(string recordsetName, Guid recordID)
		{
			this.recordsetName = recordsetName;
			this.recordID = recordID;
		}
		/// <summary>
		/// Name of the referenced LANROTOR.Data.IModuleRecord's recordset.
		/// </summary>
		public string RecordsetName
		{
			get { return this.recordsetName; }
		}
		/// <summary>
		/// The ID of the referenced LANROTOR.Data.IModuleRecord.
		/// </summary>
		public Guid RecordID
		{
			get { return this.recordID; }
		}
		/// <summary>
		/// Returns the referenced LANROTOR.Data.IModuleRecord.
		/// </summary>
		public IModuleRecord Record
		{
			get
			{
				// A failed lookup leaves the cache null, so each later read searches the modules
				// again.
				if (this.cachedRecord == null)
					this.cachedRecord = this.FindRecord();

				return this.cachedRecord;
			}
		}
		public bool IsValid
		{
			get { return this.Record != null; }
		}

		public override bool Equals(object value)
		{
			RecordReference reference = value as RecordReference;
			if (reference == null)
				return false;

			// Equal when both the recordset name and the ID match, whether or not either record
			// has been resolved; GetHashCode combines the same two fields.
			return this.recordsetName.Equals(reference.recordsetName)
				&& this.recordID.Equals(reference.recordID);
		}

		public override int GetHashCode()
		{
			return this.recordsetName.GetHashCode() ^ this.recordID.GetHashCode();
		}

		public static RecordReference PreLoad(string oml)
		{
			return XmlObjectSerializer.ParseObject<RecordReference>(oml, null);
		}

		public static string PreSave(RecordReference value)
		{
			return XmlObjectSerializer.WriteObject(value);
		}


		private IModuleRecord FindRecord()
		{
			IModuleRecord record = null;
			// The first module that finds the record wins; the result is null when none does.
			foreach (IModule module in Globals.Modules)
				if (module.TryFindingRecord(this.recordsetName, this.recordID, ref record))
					break;

			return record;
		}

		#region Overrides and interface for XmlObjectSerializer

		protected override XmlAttributeCollection ToAttributes()
		{
			var attributes = base.ToAttributes();
			attributes.AddAttribute("rn", this.recordsetName);
			attributes.AddAttribute("rid", this.recordID);
			return attributes;
		}
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "rn":
					this.recordsetName = attribute.Value;
					return true;
				case "rid":
					return attribute.TryParseGuid(ref this.recordID);
			}

			// Attribute names other than "rn" and "rid" are passed to the base class.
			return base.TryReadingAttribute(attribute);
		}

		#endregion
	}
}
