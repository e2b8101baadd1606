/*
 * Defines the psalm tone record: a schema with audit fields, sort position, name and an image. The
 * image is converted between its stored form and a BitmapSource through Globals helpers on load
 * and save. A static Empty record named "(No psalm tone)" serves as the recordset's default, and
 * ToPackage builds a package once and then reuses it.
 */
using System;
using System.Windows.Media.Imaging;
using RENVATRA.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data {
	public sealed class PsalmTone : ModuleRecordBase<PsalmTone, PsalmTones> {
		protected override RecordFieldSchema[] schema { get { return _schema; } }
		private static RecordFieldSchema[] _schema = new RecordFieldSchema[]{
				new RecordFieldSchema("id", typeof(Guid), true, false),
				new RecordFieldSchema("created3", typeof(long)),
				new RecordFieldSchema("createdBy", typeof(string), 50),
				new RecordFieldSchema("modified3", typeof(long)),
				new RecordFieldSchema("modifiedBy", typeof(string), 50),
				new RecordFieldSchema("position", typeof(int)),
				new RecordFieldSchema("name", typeof(string), 150),
				new RecordFieldSchema("image2", typeof(byte[])),
			};
		/// <summary>
		/// Set by the first ToPackage call and returned unchanged by every later call.
		/// </summary>
		private PsalmTonePackage cachedPackage = null;
		public static PsalmTone Empty;
		static PsalmTone() {
			Empty = CreateDefault();
			Empty.id = Guid.Empty;
			Empty.Name = "(No psalm tone)";
		}

		public BitmapSource image {
			// The as cast yields null when the field holds no BitmapSource.
			get { return this["image2"] as BitmapSource; }
			set { this["image2"] = value; }
		}

		public PsalmTonePackage ToPackage() {
			if(cachedPackage == null)
				cachedPackage = PsalmTonePackage.Create(this);
			return cachedPackage;
		}

		protected override object PreLoadField(string field, object value) {
			value = base.PreLoadField(field, value);
			switch(field) {
				case "image2":
					return Globals.PreLoadBitmapImage(value);
			}
			return value;
		}

		protected override object PreSaveField(string field, object value) {
			value = base.PreSaveField(field, value);
			switch(field) {
				case "image2":
					return Globals.PreSaveBitmapImage(value as BitmapSource);
			}
			return value;
		}
	}
}
