/*
 * A package whose metadata is kept as string dynamic properties. Typed accessors convert the key,
 * page number, scripture and topic lists, and tune ID to and from their stored text. The tune
 * object is resolved from the stored TuneID through Globals.Modules and then cached. The index
 * overrides add these values to the word and scripture indexes under the field names "Topics",
 * "PageNumber", "Tune" and "Meter". GetTextIndicated matches the same field names to turn a search
 * hit back into display text.
 */
using System;

using LANROTOR.Data.Indexing;

using RENVATRA;

namespace LANROTOR.Data.Packages
{
	public sealed class StaticPackage :
		ContentPackageBase<StaticPackage>
	{
		/// <summary>
		/// Tune.Empty here means not yet looked up; the Tune getter retries the lookup while the
		/// cache holds it.
		/// </summary>
		Tune cachedTune = Tune.Empty;

		public StaticPackage()
		{
		}

		public KeySignature Key {
			get { return Globals.PreLoadKey( this.GetDynamicProperty("Key") ); }
			set { this.SetDynamicProperty( "Key", Globals.PreSaveKey(value) ); }
		}

		/// <summary>
		/// A missing or non-numeric value reads as null, so "12" gives 12 and "12a" gives null.
		/// Setting null removes the property.
		/// </summary>
		public override int? PageNumber {
			get {
				if( this.ContainsDynamicProperty("PageNumber") == false )
					return null;

				int num;
				if( int.TryParse(this.GetDynamicProperty("PageNumber"), out num) )
					return num;

				return null;
			}
			set {
				if( value != null )
					this.SetDynamicProperty( "PageNumber", value.Value.ToString() );
				else
					this.ClearDynamicProperty( "PageNumber" );
			}
		}

		public string[] RelatedScripture {
			get { return RENVATRA.Data.DataUtilities.PreLoadStringsForAttribute(this.GetDynamicProperty("RelatedScripture")); }
			set { this.SetDynamicProperty( "RelatedScripture", RENVATRA.Data.DataUtilities.PreSaveStringsForAttribute(value) ); }
		}

		public string[] RelatedTopics {
			get { return RENVATRA.Data.DataUtilities.PreLoadStringsForAttribute(this.GetDynamicProperty("RelatedTopics")); }
			set { this.SetDynamicProperty( "RelatedTopics", RENVATRA.Data.DataUtilities.PreSaveStringsForAttribute(value) ); }
		}

		public Guid TuneID {
			get {
				string result = this.GetDynamicProperty("TuneID");

				// A missing value, or one not in the 32-character "N" form written by the setter, reads as Guid.Empty
				// instead of throwing.
				if( result == null || result.Length != 32 ) // The GUID is 32 chars long (in its short version).
					return Guid.Empty;

				return new Guid( result );
			}
			// Guid.Empty removes the property. Any other value is stored as 32 hex digits without
			// hyphens, which is the only form the getter parses.
			set {
				if( value.Equals(Guid.Empty) )
					this.ClearDynamicProperty( "TuneID" );
				else
					this.SetDynamicProperty( "TuneID", value.ToString("N") );
			}
		}

		/// <summary>
		/// Only a record that is an IModuleRecord but not a CommonElement gets its parent's name
		/// appended. For example, Name "X" with parent "Y" gives "X (Y)".
		/// </summary>
		public override string LongName {
			get {
				if( this.Record is CommonElement )
					return base.LongName;
				IModuleRecord parent = this.Record as IModuleRecord;
				if( parent == null )
					return base.LongName;
				return Name + " (" + parent.Name + ")";
			}
		}

		public Tune Tune {
			get {
				// The tune is looked up lazily while the cache is null or still Tune.Empty.
				if( (cachedTune == null || cachedTune == Tune.Empty) && properties.ContainsKey("TuneID") )
					cachedTune = Globals.Modules.FindTune( TuneID );
				return cachedTune;
			}
			// Keeps the cache and the stored TuneID in step; null clears the stored ID.
			set {
				cachedTune = value;
				if( value == null )
					this.ClearDynamicProperty( "TuneID" );
				else
					TuneID = value.id;
			}
		}

		public override System.Collections.Generic.IList<string> GetTextIndicated( iHitContext context, System.Collections.Generic.IList<iHit> hits )
		{
			System.Collections.Generic.IList<string> result = base.GetTextIndicated( context, hits );

			// For topics, context.Index selects one entry of RelatedTopics, and an index out of
			// range adds nothing.
			if( context.Field.Equals("Topics") ) {
				string[] topics = this.RelatedTopics;
				int index = context.Index;
				if( index >= 0 && index < topics.Length )
					result.Add( "Topic: " + topics[context.Index] );
			}

			// A null page number prints as "page " alone, since a null int? formats as an empty
			// string.
			if( context.Field.Equals("PageNumber") )
				result.Add( "page " + this.PageNumber.ToString() );

			if( context.Field.Equals("Tune") )
				result.Add( "Tune: " + this.Tune.Name );

			if( context.Field.Equals("Meter") )
				result.Add( "Meter: " + this.Tune.meter );

			return result;
		}

		/// <summary>
		/// hit.Index selects one RelatedScripture entry. It is appended, followed by CRLF, only
		/// when Pericope.Parse accepts it.
		/// </summary>
		public override string GetPericopesIndicated( iHit hit )
		{
			string result = base.GetPericopesIndicated( hit );

			string[] scriptures = this.RelatedScripture;
			int index = hit.Index;
			if( index >= 0 && index < scriptures.Length ) {
				Pericope pericope = Pericope.Parse( scriptures[index] );
				if( pericope.IsValid )
					result += pericope.WellFormatedPassage + "\r\n";
			}

			return result;
		}

		public override void  PopulateScriptureIndex( ScriptureIndex index )
		{
			base.PopulateScriptureIndex( index );
			index.Add( RelatedScripture, this );
		}

		public override void PopulateWordIndex( WordIndex index )
		{
 			base.PopulateWordIndex( index );

			index.AddText( RelatedTopics, this, "Topics" );
			// A null page number is indexed as empty text.
			index.AddText( this.PageNumber.ToString(), this, "PageNumber" );

			Tune tune = this.Tune;
			// Tune name and meter are indexed only when a real tune has been resolved.
			if( tune != null && tune != Tune.Empty ) {
				index.AddText( tune.Name, this, "Tune" );
				index.AddText( tune.meter, this, "Meter" );
			}
		}

		public override RENVATRA.Data.AssociatedRecordCollection GetAssociatedRecords()
		{
			RENVATRA.Data.AssociatedRecordCollection result = base.GetAssociatedRecords();

			// A resolved tune is reported as the parent record of this package.
			if( this.Tune != Tune.Empty )
				result.Add( new RENVATRA.Data.AssociatedRecord {
					Association = RENVATRA.Data.Association.Parent,
					Record = this.Tune,
				} );

			return result;
		}

		protected override void AddDefaultContentTypes()
		{
			base.AddDefaultContentTypes();
			this.AddContent( new ContentName(ContentType.Text, Formats.ContentFormats.Text) );
		}
	}
}
