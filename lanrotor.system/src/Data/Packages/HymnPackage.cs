#region Using Directives

using System;
using LANROTOR.Data;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Indexing;
using RENVATRA.Documents;
using RENVATRA.Data;
using RENVATRA.Xml;
using System.Collections.Generic;

#endregion

namespace LANROTOR.Data.Packages
{
	/// <summary>
	/// Represents an InfoPackage that is specific to hymns.
	/// </summary>
	public sealed class HymnPackage : ContentPackageBase<HymnPackage>
	{
		/// <summary>
		/// Gets the official name for this package.
		/// </summary>
		public override String Name
		{
			get
			{
				Hymn hymn = this.Hymn;
				return hymn == null ? "" : hymn.ToString();
			}
		}

		/// <summary>
		/// Gets the hymn recorded associated with this package.
		/// </summary>
		public Hymn Hymn
		{
			get
			{
				return this.Record as Hymn;
			}
		}

		/// <summary>
		/// Gets the page number representing the hymn recorded 
		/// associated with this package.
		/// </summary>
		public override Int32? PageNumber
		{
			get
			{
				Hymn hymn = this.Hymn;
				if (hymn == null)
					return null;

				Int32 i;
				// A hymn number that is not a plain integer gives no page number.
				if (Int32.TryParse(hymn.number, out i))
				{
					return i;
				}

				return null;
			}
			// Page number comes only from the hymn record; assigned values, such as from Clone,
			// are dropped.
			set
			{
			}
		}

		/// <summary>
		/// Returns a new <see cref="HymnPackage"/> instance for the given 
		/// byte array of data and a possible <see cref="Hymn"/> hymn
		/// record to populate the package's managed content with.
		/// </summary>
		/// <param name="bytes">An ISO-8859-1 encoded <see cref="String"/> array of bytes.</param>
		/// <param name="hymn">A <see cref="Hymn"/> record instance.</param>
		/// <returns>A <see cref="HymnPackage"/> object.</returns>
		public static HymnPackage PreLoad(String bytes, Hymn hymn)
		{
			// Falls back to an empty package if parsing yields null, so callers always get an
			// instance; that fallback has no default content names.
			HymnPackage package = XmlObjectSerializer.ParseObject<HymnPackage>(
				bytes, hymn);
			if (package == null)
				package = new HymnPackage();

			return package;
		}

		/// <summary>
		/// Returns a string representing a serialization of a hymn package.
		/// </summary>
		/// <param name="package">A <see cref="HymnPackage"/> instance.</param>
		/// <returns>A serialized <see cref="String"/> object.</returns>
		public static String PreSave(HymnPackage package)
		{
			return XmlObjectSerializer.WriteObject(package);
		}

		#region Base Class Overrides

		/// <summary>
		/// Returns a <see cref="IList{T}"/> of <see cref="string"/>-
		/// representations of the text indicated by the given 
		/// <see cref="iHitContext"/> and the collection of 
		/// <see cref="iHit"/> instances in a result set.
		/// </summary>
		/// <param name="context">The <see cref="iHitContext"/>.</param>
		/// <param name="hits">The collection of <see cref="iHit"/>s.</param>
		/// <returns>
		/// A collection of plain text representations of the hit's content.
		/// </returns>
		public override IList<String> GetTextIndicated(
			iHitContext context, IList<iHit> hits)
		{
			IList<String> strings = base.GetTextIndicated(context, hits);

			Hymn hymn = this.Hymn;
			// A Field of null skips hymn fields; Topics uses context.Index and ignores
			// out-of-range indexes.
			if (hymn != null && context.Field != null)
			{
				if (context.Field.Equals("Topics"))
				{
					String[] values = hymn.topics;
					Int32 index = context.Index;
					if (index >= 0 && index < values.Length)
					{
						strings.Add("Topic: " + values[index]);
					}
				}

				if (context.Field.Equals("Tune"))
				{
					// Assumes the hymn has a Tune; unlike PopulateWordIndex, no null or Empty
					// check is made.
					strings.Add("Tune: " + hymn.Tune.Name);
				}

				if (context.Field.Equals("Meter"))
				{
					strings.Add("Meter: " + hymn.Tune.meter);
				}

				if (context.Field.Equals("SharedRole"))
				{
					strings.Add(hymn.SharedRole.Name);
				}
			}

			return strings;
		}

		/// <summary>
		/// Populates the specified <see cref="ScriptureIndex"/> with 
		/// additional content from this package that can be considered 
		/// searchable content in scripture search scenarios.
		/// </summary>
		/// <param name="index">The index to populate.</param>
		public override void PopulateScriptureIndex(ScriptureIndex index)
		{
			base.PopulateScriptureIndex(index);
		}

		/// <summary>
		/// Populates the specified <see cref="WordIndex"/> with additional
		/// content from this package that can be considered searchable 
		/// content in text search scenarios.
		/// </summary>
		/// <param name="index">The index to populate.</param>
		public override void PopulateWordIndex(WordIndex index)
		{
			base.PopulateWordIndex(index);

			Hymn hymn = this.Hymn;
			if (hymn == null)
				return;

			index.AddText(hymn.topics, this, "Topics");
			// The hymn number is indexed as text under PageNumber, so non-numeric numbers remain
			// searchable.
			index.AddText(hymn.number, this, "PageNumber");

			Tune tune = hymn.Tune;
			// Empty tunes and shared roles are not indexed.
			if (tune != null && tune != Tune.Empty)
			{
				index.AddText(tune.Name, this, "Tune");
				index.AddText(tune.meter, this, "Meter");
			}

			SharedRole role = hymn.SharedRole;
			if (role != null && role != SharedRole.Empty)
			{
				index.AddText(hymn.SharedRole.Name, this, "SharedRole");
			}


		}

		/// <summary>
		/// Returns a new <see cref="AssociatedRecordCollection"/> based on 
		/// available records in this package.
		/// </summary>
		/// <returns></returns>
		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			AssociatedRecordCollection records = base.GetAssociatedRecords();

			if (this.Hymn != null)
				records.Add(new AssociatedRecord()
				{
					Record = this.Hymn,
					Association = Association.Navigatable
				});

			return records;
		}

		#endregion
		#region Protected Members

		protected override void AddDefaultContentTypes()
		{
			base.AddDefaultContentTypes();

			// Text, Melody and Tune are the default names; AddContent skips any already present.
			this.AddContent(new ContentName(
				ContentType.Text,
				ContentFormats.SlicedText,
				"Text"));
			this.AddContent(new ContentName(
				ContentType.Melody,
				ContentFormats.SlicedMusic,
				"Melody"));
			this.AddContent(new ContentName(
				ContentType.Tune,
				ContentFormats.Midi,
				"Tune"));
		}

		#endregion
	}
}
