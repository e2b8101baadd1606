/*
 * Holds one slot per schema field and converts each field lazily: a raw value from text or the
 * database becomes the original value on first read, and assignments go into a separate current
 * value. A non-null current value is what marks a field as changed. HasChanges, GetChanges,
 * AcceptChanges and RevertFields all read that marker. When a stored value can report its own
 * edits or can be attached, it is hooked on set and unhooked on replace. An attached recordset is
 * told of each change and handles saving, reverting and removal. Records move in and out of
 * packages as one XML part each.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;

using static RENVATRA.AppUtilities;

namespace RENVATRA.Data {
	public abstract partial class RecordBase<RecordT, RecordsetT> : IXmlObject, INotifyPropertyChanged, IRecord, IExportable
		where RecordT : RecordBase<RecordT, RecordsetT>, new()
		where RecordsetT : RecordsetBase<RecordT, RecordsetT> {
		/// <summary>
		/// Index i here matches index i in fields. The constructor reads this property, so an
		/// override runs before the derived class's own constructor body and must not depend on its
		/// instance fields.
		/// </summary>
		protected abstract RecordFieldSchema[] schema { get; }

		/// <summary>
		/// Set only by CreateDefault; ExportTo skips default records.
		/// </summary>
		private bool isDefault;
		/// <summary>
		/// Written by the recordset; AcceptChanges clears both.
		/// </summary>
		internal bool _isAdded, _isDeleted;
		/// <summary>
		/// Non-null means attached; only Attach and Detach change it.
		/// </summary>
		private RecordsetT recordset;

		private RecordField[] fields;
		/// <summary>
		/// A struct, so every edit is made on a copy and must be written back to fields[index], or
		/// it is lost.
		/// </summary>
		private struct RecordField {
			public bool loaded;
			//raw is a string when loaded from a text file, and DBNull if loaded from a db
			public object raw;
			/// <summary>
			/// Null until raw has been converted, and also null for a stored null.
			/// </summary>
			public object originalValue;
			/// <summary>
			/// Null means unchanged, which is why a pending value is never null.
			/// </summary>
			public object currentValue;
		}

		private object tag;

		/// <summary>
		/// Slots start not loaded, so the first read of a field on an attached record queries its
		/// table.
		/// </summary>
		protected internal RecordBase() {
			fields = new RecordField[schema.Length];
			OnInstantiate();
		}
		/// <summary>
		/// Gives the id slot a fresh GUID as raw, then marks every slot loaded so no read goes to
		/// the database; other fields have no raw and read as null.
		/// </summary>
		public static RecordT Create() {
			RecordT record = new RecordT();
			int index = record.IndexOf("id");
			if (index >= 0) {
				Guid id = Guid.NewGuid();
				RecordField @field = record.fields[index];
				@field.raw = id;
				@field.loaded = true;
				record.fields[index] = @field;
			}
			for (index = 0; index < record.fields.Length; ++index) {
				RecordField @field = record.fields[index];
				@field.loaded = true;
				record.fields[index] = @field;
			}
			record.OnInstantiateNew();
			return record;
		}
		/// <summary>
		/// Same as Create, but flagged so ExportTo skips it.
		/// </summary>
		public static RecordT CreateDefault() {
			RecordT record = Create();
			record.isDefault = true;
			return record;
		}

		protected virtual void OnInstantiate() {}
		protected virtual void OnInstantiateNew() {}

		/// <summary>
		/// Reads the whole part as text and parses it into a RecordT. Any failure is logged and
		/// null is returned; the stream is closed in either case.
		/// </summary>
		public static RecordT Import(PackagePart part) {
			RecordT record = null;
			Stream stream = null;

			try {
				stream = part.GetStream(FileMode.Open, FileAccess.Read);
				string xml = stream.ReadAllText();
				record = XmlObjectSerializer.ParseObject<RecordT>(xml, null);
			} catch(Exception exception) {
				AppLog.WriteLine(typeof(RecordT).Name + ".Import: " + exception.Message);
			} finally {
				if (stream != null)
					stream.Close();
			}
			return record;
		}

		public event RecordFieldChangedEventHandler AfterFieldChanged;
		public event RecordAttachedEventHandler Attached;
		public event EventHandler Deleted;
		public event RecordEventHandler Detached;
		public event EventHandler Reloaded;

		public int FieldCount { get { return fields.Length; } }
		
		[Browsable(false), ReadOnly(true)]
		public bool IsAdded { get { return _isAdded; } }
		//note that a record could be "attached" but not added to the recordset;
		//this is because we always attach the record immediately as we're setting data in it before it's added
		[Browsable(false)]
		public bool IsAttached { get { return recordset != null; } }
		[Browsable(false), ReadOnly(true)]
		public bool IsDeleted { get { return _isDeleted; } }
		public bool IsDefault {
			get { return isDefault; }
		}
		/// <summary>
		/// True as soon as any field holds a pending current value.
		/// </summary>
		[ReadOnly(true), Browsable(false)]
		public bool HasChanges {
			get {
				for (int i = 0; i < fields.Length; ++i)
					if (fields[i].currentValue != null)
						return true;
				return false;
			}
		}
		[ReadOnly(true), Browsable(false)]
		public RecordsetT Recordset {
			get { return recordset; }
		}

		/// <summary>
		/// When id holds no Guid, a new one is assigned through the indexer, so later reads return
		/// that same value.
		/// </summary>
		[Browsable(false), ReadOnly(true)]
		public Guid id {
			get {
				object value = this["id"];
				if (value is Guid)
					return (Guid)value;
				Guid newID = Guid.NewGuid();
				//need to set this so that the field is set with original (GetFieldOriginalValue sets it, so we don't worry about it)
				this["id"] = newID;
				return newID;
			}
			set { this["id"] = value; }
		}
		[ReadOnly(true), Browsable(false)]
		public long created { get { return (long)this["created3"]; } }
		[ReadOnly(true), Browsable(false)]
		public string createdBy {
			get {
				object value = this["createdBy"];
				if (value is string)
					return (string)value;
				//fix for DBNull
				return "";
			}
		}
		[ReadOnly(true), Browsable(false)]
		public long modified { get { return (long)this["modified3"]; } }
		[Browsable(false), ReadOnly(true)]
		public string modifiedBy {
			get {
				object value = this["modifiedBy"];
				if (value is string)
					return (string)value;
				//fix for DBNull
				return "";
			}
		}

		[Browsable(false), ReadOnly(true)]
		public object this[string fieldName] {
			get { return this[IndexOf(fieldName)]; }
			set { this[IndexOf(fieldName)] = value; }
		}
		[Browsable(false), ReadOnly(true)]
		public object this[int index] {
			// A pending value wins; otherwise the original is produced, which may hit the database
			// on first read.
			get {
				if (index < 0 || index >= fields.Length)
					return null;
				RecordField @field = fields[index];
				if (@field.currentValue != null)
					return @field.currentValue;
				return GetFieldOriginalValue(@field, index);
			}
			// Example: original "a", nothing pending. Setting "b" unhooks "a", hooks "b", stores
			// "b" and reports a to b. Setting "a" next unhooks "b", rehooks "a", clears the
			// pending value and reports b to a. Setting "a" again changes nothing and raises no
			// event.
			set {
				if (index < 0 || index >= fields.Length)
					return;
				RecordField @field = fields[index];
				RecordFieldSchema fieldSchema = schema[index];
				string fieldName = fieldSchema.name;
				// Assigning the value that is already pending is a no-op.
				if (DataUtilities.AreValuesEqual(@field.currentValue, value))
					return;
				// Loading the original may write the slot back, so the local copy is re-read;
				// writing back the stale copy would undo the load.
				object oldValue = GetFieldOriginalValue(@field, index);
				@field = fields[index];
				object fieldValue;
				if (DataUtilities.AreValuesEqual(oldValue, value)) {	//if it's the same as original, delete the new value
					if (@field.currentValue == null)	//field wasn't changed
						return;
					fieldValue = @field.currentValue;
					OnUnsetValue(fieldName, @field.currentValue);
					OnSetValue(fieldName, @field.originalValue);
					@field.currentValue = null;
				} else {
					if (@field.currentValue == null) {
						fieldValue = @field.originalValue;
						OnUnsetValue(fieldName, @field.originalValue);
					} else {
						fieldValue = @field.currentValue;
						OnUnsetValue(fieldName, @field.currentValue);
					}
					OnSetValue(fieldName, value);
					@field.currentValue = value;
				}
				fields[index] = @field;

				// The event fires only after the slot is stored, so handlers read the new value.
				OnAfterFieldChanged(new RecordFieldChangedEventArgs(fieldName, fieldValue, value));
				if (recordset != null)
					recordset.OnRecordModified(new RecordsetFieldChangedEventArgs(this, fieldName));
			}
		}

		public object Tag { get { return tag; } set { tag = value; } }

		public string RecordsetName { get { return typeof(RecordsetT).Name; } }

		/// <summary>
		/// Does nothing while attached. A detached record gets modified3 stamped with the current
		/// timestamp, and its changes are folded in.
		/// </summary>
		public void AcceptChanges() {
			if (!IsAttached) {
				long timestamp = DataUtilities.GetTimestamp();
				AcceptChanges(timestamp);
			}
		}
		/// <summary>
		/// Copies every slot except id. The clone is detached, so its empty id slot yields a fresh
		/// GUID on first read.
		/// </summary>
		public virtual RecordT Clone() {
			RecordT recordClone = new RecordT();
			string fieldName;
			for (int i = 0; i < fields.Length; ++i) {
				fieldName = schema[i].name;
				if (!fieldName.Equals("id"))
					recordClone.fields[i] = CloneField(fieldName, fields[i]);
			}
			return recordClone;
		}
		public bool Contains(string fieldName) { return IndexOf(fieldName) >= 0; }
		/// <summary>
		/// When attached and Remove returns false, no Deleted event is raised; a detached record
		/// raises it directly.
		/// </summary>
		public virtual void Delete() {
			if (recordset != null && !recordset.Remove(this as RecordT))
				return;
			OnDeleted(EventArgs.Empty);
		}
		public void ExportAllTo(Package package) {
			ExportAllTo(package, GetAssociatedRecords());
		}
		public void ExportAllTo(Package package, Func<AssociatedRecord, bool> predicate) {
			ExportAllTo(package, GetAssociatedRecords().Where(predicate));
		}
		/// <summary>
		/// Writes one part at /&lt;recordset type&gt;/&lt;id&gt;.xml; reading id may assign one.
		/// Failures, such as a part that already exists, are only logged.
		/// </summary>
		public void ExportTo(Package package) {
			if (IsDefault)
				return;
			try {
				string path = "/" + typeof(RecordsetT).Name + "/" + id.ToString() + ".xml";
				package.CreatePart(path, XmlObjectSerializer.WriteObject(this), "text/xml");
			} catch(Exception exception) {
				AppLog.WriteLine(GetType().Name + ".Export: " + exception.Message);
			}
		}

		public virtual AssociatedRecordCollection GetAssociatedRecords() {
			return new AssociatedRecordCollection();
		}
		/// <summary>
		/// Names of fields with pending values, in schema order.
		/// </summary>
		public List<string> GetChanges() {
			List<string> changes = new List<string>(schema.Length);
			for (int i = 0; i < fields.Length; ++i)
				if (fields[i].currentValue != null)
					changes.Add(schema[i].name);
			return changes;
		}

		/// <summary>
		/// Compares stored hashes before names to skip most string comparisons. A match therefore
		/// needs the schema's hash to come from the same string GetHashCode used here.
		/// </summary>
		public int IndexOf(string fieldName) {
			int hash = fieldName.GetHashCode();
			RecordFieldSchema[] fieldSchemas = schema;
			for (int i = 0; i < fieldSchemas.Length; ++i)
				if (fieldSchemas[i].hash == hash && fieldSchemas[i].name.Equals(fieldName))
					return i;
			return -1;
		}
		/// <summary>
		/// No bounds check: an unknown name passed to the string overload arrives as -1 and throws.
		/// </summary>
		public bool IsFieldLoaded(int index) {
			return fields[index].loaded;
		}
		public bool IsFieldLoaded(string fieldName) {
			return IsFieldLoaded(IndexOf(fieldName));
		}
		public virtual void Revert() {
			if (recordset == null)
				return;
			recordset.RevertInternal(this as RecordT);
		}
		public virtual void Save() {
			if (recordset == null)
				return;
			long timestamp = DataUtilities.GetTimestamp();
			recordset.Save(this as RecordT, timestamp);
		}

		/// <summary>
		/// Identity is the id alone; reading id on a record without one assigns a new GUID.
		/// </summary>
		public override bool Equals(object that) {
			return Equals(that as RecordT);
		}
		public bool Equals(RecordT that) {
			if (that == null)
				return false;
			return this.id.Equals(that.id);
		}
		//override hashcode:
		public override int GetHashCode() {
			return id.GetHashCode();
		}

		/// <summary>
		/// Associated records are exported first and this record last; an entry pointing back at
		/// this record is skipped so it is written once.
		/// </summary>
		private void ExportAllTo(Package package, IEnumerable<AssociatedRecord> associatedRecords) {
			foreach (AssociatedRecord associatedRecord in associatedRecords)
				if (associatedRecord.Record != this)
					associatedRecord.Record.ExportTo(package);
			ExportTo(package);
		}

		protected internal object GetFieldCurrentValue(int index) {
			return fields[index].currentValue;
		}
		/// <summary>
		/// Example: a string column loaded as DBNull converts to "" and is kept as the original. An
		/// unloaded field is queried; a DBNull reply counts as loaded, while a null reply (no
		/// recordset or no row) leaves the slot unloaded so a later read retries. After conversion
		/// raw is cleared and the value is hooked through OnSetValue.
		/// </summary>
		protected internal object GetFieldOriginalValue(int index) {
			RecordField field = fields[index];
			if (field.originalValue == null) {	//it will still be null for nulls in the database or fields that haven't been changed
				RecordFieldSchema fieldSchema = schema[index];
				if (!field.loaded) {
					field.raw = GetFieldRawValueDirect(fieldSchema);
					if (field.raw != null) {
						field.loaded = true;
						fields[index] = field;
					}
				}
				if (field.raw != null) {	//it will still be null for nulls that were never loaded
					object value = PreLoadField(fieldSchema, field.raw);
					OnSetValue(fieldSchema.name, value);
					field.originalValue = value;
					field.raw = null;
					fields[index] = field;
				}
			}
			return field.originalValue;
		}
		/// <summary>
		/// Reads a field that was not loaded with the record straight from its table. Null when the
		/// record is in no recordset or its row is not stored; a stored null comes back as DBNull.
		/// </summary>
		private object GetFieldRawValueDirect(RecordFieldSchema fieldSchema) {
			// id is excluded because the query below reads id itself; fetching id this way would
			// recurse back here.
			if (recordset == null || fieldSchema.name == "id")
				return null;
			// Field and table names are placed in brackets; the id goes in as a parameter.
			string commandText = "SELECT [" + fieldSchema.name + "] FROM [" + recordset.TableName + "] WHERE ([id]=@id)";
			return recordset.ExecuteScalar(commandText, new Dictionary<string, object> { { "@id", id } });
		}
		/// <summary>
		/// Resets the slot to a raw value, dropping converted and pending values without unhooking
		/// them or raising events.
		/// </summary>
		protected internal void InitializeField(int index, object rawValue) {
			RecordField @field = fields[index];
			@field.raw = rawValue;
			@field.loaded = true;
			@field.originalValue = null;
			@field.currentValue = null;
			fields[index] = @field;
		}
		/// <summary>
		/// A slot whose raw value is not yet converted copies only raw; a converted slot copies
		/// both values through CloneFieldValue.
		/// </summary>
		private RecordField CloneField(string name, RecordField @field) {
			RecordField fieldClone = new RecordField();
			fieldClone.loaded = @field.loaded;
			if (fieldClone.loaded) {
				fieldClone.raw = @field.raw;
				if (fieldClone.raw == null) {
					fieldClone.originalValue = CloneFieldValue(name, @field.originalValue);
					fieldClone.currentValue = CloneFieldValue(name, @field.currentValue);
				}
			}
			return fieldClone;
		}
		private object GetFieldOriginalValue(RecordField @field, int index) {
			return GetFieldOriginalValue(index);
		}
		/// <summary>
		/// Returns the same reference by default, so a clone shares mutable values with its source
		/// unless this is overridden.
		/// </summary>
		protected virtual object CloneFieldValue(string name, object value) {
			return value;
		}

		/// <summary>
		/// DBNull becomes "" for string fields and null otherwise; a plain null string also becomes
		/// "". The name-based hook then runs.
		/// </summary>
		protected internal object PreLoadField(RecordFieldSchema schema, object value) {
			if (value is DBNull) {
				//all records that have strings should convert DBNull back into ""
				if (schema.type == typeof(string))
					value = "";
				else
					value = null;
			} else if (value == null && schema.type == typeof(string))
				value = "";
			return PreLoadField(schema.name, value);
		}

		protected internal virtual object PreLoadField(string field, object value) {
			return value;
		}

		protected internal virtual object PreSaveField(string field, object value) {
			return value;
		}
		/// <summary>
		/// Paired with OnUnsetValue: each path that replaces a value unsets the old one before
		/// setting the new one.
		/// </summary>
		protected internal virtual void OnSetValue(string field, object newValue) {
			//attaches the notify field changed event handler:
			INotifyRecordFieldChanged notifyNewValue = newValue as INotifyRecordFieldChanged;
			if (notifyNewValue != null) {
				notifyNewValue.SetFieldName(field);
				notifyNewValue.RecordFieldChanged += FieldValueChanged;
			}
			//also attaches the attached property change event handler:
			IAttachableObject attachableValue = newValue as IAttachableObject;
			if (attachableValue != null)
				attachableValue.Attach(this);
		}
		protected internal virtual void OnUnsetValue(string field, object oldValue) {
			//detaches the notify field changed event handler:
			INotifyRecordFieldChanged notifyOldValue = oldValue as INotifyRecordFieldChanged;
			if (notifyOldValue != null)
				notifyOldValue.RecordFieldChanged -= FieldValueChanged;
			//and also detaches the attached property change event handler:
			IAttachableObject attachableValue = oldValue as IAttachableObject;
			if (attachableValue != null)
				attachableValue.Detach();
		}

		/// <summary>
		/// A stored value changed in place, so its reference is unchanged; MarkChanged copies the
		/// original into the pending slot so the field counts as changed.
		/// </summary>
		private void FieldValueChanged(object sender, RecordFieldChangedEventArgs e) {
			MarkChanged(e.Field);
			OnAfterFieldChanged(e);
		}
		/// <summary>
		/// An unknown name gives index -1 and throws. Raw is converted here without OnSetValue when
		/// the original was never produced.
		/// </summary>
		protected void MarkChanged(string fieldName) {
			int index = IndexOf(fieldName);
			RecordField @field = fields[index];
			RecordFieldSchema fieldSchema = schema[index];
			if (@field.currentValue == null) {
				if (@field.originalValue == null && @field.raw != null) {
					@field.originalValue = PreLoadField(fieldSchema, @field.raw);
					@field.raw = null;
				}
				@field.currentValue = @field.originalValue;
			}
			fields[index] = @field;
		}

		/// <summary>
		/// modified3 goes through the indexer first, so it raises change events and is folded in
		/// with the rest. Pending values become originals without rehooking, since the same objects
		/// stay stored.
		/// </summary>
		internal void AcceptChanges(long timestamp) {
			//mark as modified:
			this["modified3"] = timestamp;
			//set current values into original ones
			RecordField @field;
			for (int i = 0; i < fields.Length; ++i) {
				@field = fields[i];
				if (@field.currentValue != null) {
					@field.originalValue = @field.currentValue;
					@field.currentValue = null;
				}
				fields[i] = @field;
			}
			_isDeleted = false;
			_isAdded = false;
		}
		/// <summary>
		/// Builds a throwaway instance only to read its schema; OnInstantiate still runs.
		/// </summary>
		internal static RecordFieldSchema[] GetRecordSchema() {
			return new RecordT().schema;
		}
		internal void Attach(RecordsetT recordset) {
			this.recordset = recordset;
			OnAttached(new RecordAttachedEventArgs(this, recordset));
		}
		internal void Detach() {
			this.recordset = null;
			OnDetached(new RecordEventArgs(this));
		}

		/// <summary>
		/// When the recordset caches only changed records, each change also registers this record
		/// with it.
		/// </summary>
		protected internal virtual void OnAfterFieldChanged(RecordFieldChangedEventArgs e) {
			if (AfterFieldChanged != null) AfterFieldChanged(this, e);
			//autocache modified records, since handling this is fast as long as the record isn't new
			if (recordset != null && recordset.CachesOnlyChangedRecords)
				recordset.AddChangedRecord(this as RecordT);
		}
		protected virtual void OnAttached(RecordAttachedEventArgs e) {
			if (Attached != null) Attached(this, e);
		}
		protected internal virtual void OnDeleted(EventArgs e) {
			if (Deleted != null) Deleted(this, e);
		}
		protected virtual void OnDetached(RecordEventArgs e) {			
			if (Detached != null) Detached(this, e);
		}
		protected virtual void OnReloaded(EventArgs e) {
			if (Reloaded != null) Reloaded(this, e);
		}
		protected internal virtual void OnUndeleted(EventArgs e) {}

		/// <summary>
		/// Drops every pending value and rehooks the original. Raw values are not reloaded, and the
		/// added and deleted flags are left as they are.
		/// </summary>
		internal void RevertFields() {
			RecordField @field;
			for (int i = 0; i < fields.Length; ++i) {
				@field = fields[i];
				if (@field.currentValue != null) {
					OnUnsetValue(schema[i].name, @field.currentValue);
					OnSetValue(schema[i].name, @field.originalValue);
				}
				@field.currentValue = null;
				fields[i] = @field;
			}
		}

		/// <summary>
		/// Compares values at matching indexes and skips the bookkeeping fields listed below;
		/// reading this[i] may load fields from the database.
		/// </summary>
		protected virtual bool Compare(RecordT that) {
			if (that == null)
				return false;
			int fieldCount = schema.Length;
			for (int i = 0; i < fieldCount; ++i) {
				if (schema[i].name.Equals("created3") || schema[i].name.Equals("createdBy") ||
					schema[i].name.Equals("modified3") || schema[i].name.Equals("modifiedBy") ||
					schema[i].name.Equals("position") || schema[i].name.Equals("locationID") ||
					schema[i].name.Equals("lastOpened") ||
					schema[i].name.Equals("settings") ||
					schema[i].name.Equals("permissions") || schema[i].name.Equals("metadata")) {
					//ignore these fields, as they may have changed since this reference was from another thread
					continue;
				}
				if (!DataUtilities.AreValuesEqual(this[i], that[i], EqualityFlags.UseIComparable2))
					return false;
			}
			return true;
		}

		//-------- Code using Interfaces --------

		#region IRecord Members

		IRecordset IRecord.Recordset {
			get { return recordset; }
		}

		#endregion

		#region IExportable Members

		bool IExportable.Compare(IExportable exportable) {
			return Compare(exportable as RecordT);
		}

		ITable IExportable.Table {
			get { return recordset; }
		}

		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Handlers are discarded, so this event never fires; changes are reported through
		/// AfterFieldChanged instead.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
			add {}
			remove {}
		}

		#endregion

		#region IXmlObject Members

		/// <summary>
		/// Lists every schema field name in schema order.
		/// </summary>
		List<string> IXmlObject.UnparsedProperties {
			get {
				List<string> fields = new List<string>();
				for (int i = 0; i < schema.Length; ++i)
					fields.Add(schema[i].name);
				return fields;
			}
		}
		/// <summary>
		/// Reads through the indexer, so a pending value is written in place of the original, after
		/// PreSaveField.
		/// </summary>
		string IXmlObject.GetUnparsedProperty(string fieldName) {
			object value = PreSaveField(fieldName, this[fieldName]);
			return value.ToUnparsedText();
		}
		/// <summary>
		/// An unknown name or text that fails to parse returns false and leaves the field
		/// untouched. A parsed value is stored as raw, so the record shows no changes and converts
		/// it on first read.
		/// </summary>
		bool IXmlObject.TrySettingUnparsedProperty(string fieldName, string text) {
			int index = IndexOf(fieldName);
			if (index < 0)
				return false;
			RecordFieldSchema field = schema[index];
			object value;
			if (!text.TryParsingToType(field.type, out value))
				return false;
			InitializeField(index, value);
			return true;
		}

		event EventHandler IXmlObject.Changed {
			add {}
			remove {}
		}
		/// <summary>
		/// A record has no collections, child objects or attributes; all of its data goes through
		/// the unparsed properties above.
		/// </summary>
		Dictionary<string, IXmlCollection> IXmlObject.Collections {
			get { return new Dictionary<string, IXmlCollection>(); }
		}
		string IXmlObject.DefaultProperty {
			get { return ""; }
		}
		List<string> IXmlObject.Properties {
			get { return new List<string>(); }
		}
		IXmlObject IXmlObject.GetProperty(string name) {
			return null;
		}
		Xml.XmlAttributeCollection IXmlObject.ToAttributes() {
			return new Xml.XmlAttributeCollection();
		}
		bool IXmlObject.TryReadingAttribute(Xml.XmlAttribute attribute) {
			return false;
		}
		bool IXmlObject.TrySettingProperty(string name, string typeName, object context, out IXmlObject o) {
			o = null;
			return false;
		}

		#endregion
	}
}
