using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LANROTOR.Data.Packages
{
	using RENVATRA.Data;
	using LANROTOR.Data.Formats;
    using LANROTOR.Data.Indexing;

	/// <summary>
	/// Stores a Collect.
	/// </summary>
	public sealed class CollectPackage
		: ContentPackageBase<CollectPackage>
	{
        /// <summary>
        /// Gets the collect that this package is storing.
        /// 
        /// This package requires a reference to the collect to be a Record. Otherwise, this property will return null.
        /// </summary>
        public Collect Collect
        {
            get
            {
                // Null when the record is missing or not a Collect; every member below checks for
                // that.
                return this.Record as LANROTOR.Data.Collect;
            }
        }

        /// <summary>
        /// Gets the collect name.
        /// </summary>
        /// <value>The collect name.</value>
        public override string Name
        {
            get
            {
                var collect = this.Collect;

                if (collect == null)
                    return "";

                return collect.ToString();
            }
        }

        /// <summary>
        /// Gets the page number of the collect, if any.
        /// 
        /// This package requires a reference to the collect to be a Record. Otherwise, this property will return null.
        /// </summary>
        /// <value>
        /// The page number of the collect, if any.
        /// </value>
        public override int? PageNumber
        {
            get
            {
                var collect = this.Collect;

                if (collect == null)
                    return null;

                return collect.pageNumber;
            }
            // The page number comes from the collect record, so assignments are ignored.
            set
            {

            }
        }

        /// <summary>
        /// Gets the index of the collect, if any.
        /// 
        /// This package requires a reference to the collect to be a Record. Otherwise, this property will return null.
        /// </summary>
        /// <value>The index of the collect, if any.</value>
        public int? Index
        {
            get
            {
                var collect = this.Collect;

                if (collect == null)
                    return null;

                int index;
                // The collect index is stored as text; a non-numeric value yields null.
                if (int.TryParse(collect.index, out index))
                    return index;

                return null;
            }
        }

        /// <summary>Prepares the specified bytes.</summary>
		/// <param name="bytes">The bytes.</param>
        /// <param name="collect">The collect.</param>
		/// <returns>The packaged document.</returns>
		public static CollectPackage PreLoad(string bytes, Collect collect)
		{
			CollectPackage doc = XmlObjectSerializer.ParseObject<CollectPackage>(bytes, collect);
			// A failed parse yields an empty package rather than null.
			if (doc == null)
				doc = new CollectPackage();
			return doc;
		}

		/// <summary>
		/// Prepares the specified package.
		/// </summary>
		/// <param name="package">The package.</param>
		/// <returns>The xml to save the package content in.</returns>
		public static string PreSave(CollectPackage package)
		{
			return XmlObjectSerializer.WriteObject(package);
		}

        /// <summary>
        /// Gets the text that should be indicated for this package.
        /// </summary>
        /// <param name="hit">The hit.</param>
        /// <returns>
        /// the text indicating this package.
        /// </returns>
        public override string GetPericopesIndicated(iHit hit)
        {
            string str = base.GetPericopesIndicated(hit);

            Collect collect = this.Collect;
            if (collect != null)
            {
                string[] scriptures = collect.scripture;
                int index = hit.Index;
                // The hit index selects one scripture reference of the collect; out-of-range
                // indexes and invalid pericopes add nothing.
                if (index >= 0 && index < scriptures.Length)
                {
                    Pericope p = Pericope.Parse(scriptures[index]);
                    if (p.IsValid)
                    {
                        str += p.WellFormatedPassage + "\r\n";
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Gets the context text indicating the specified hit.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="hits">The hits.</param>
        /// <returns>the text indicating this hit</returns>
        public override IList<string> GetTextIndicated(iHitContext context, IList<LANROTOR.Data.Indexing.iHit> hits)
        {
            var str = base.GetTextIndicated(context, hits);

            Collect collect = this.Collect;

            if (collect != null)
            {
                // Field names must match the ones used by PopulateWordIndex: "Topics", "Index" and
                // "PageNumber".
                if (context.Field.Equals("Topics"))
                {
                    var topics = collect.topics;
                    var idx = context.Index;
                    if (idx >= 0 && idx < topics.Length)
                    {
                        str.Add("Topic: " + topics[idx]);
                    }
                }

                if (context.Field.Equals("PageNumber"))
                {
                    str.Add("page " + collect.pageNumber.ToString());
                }

                if (context.Field.Equals("Index"))
                {
                    str.Add(collect.index);
                }
            }

            return str;
        }

        /// <summary>
        /// Populates the scripture index.
        /// </summary>
        /// <param name="index">The index.</param>
        public override void PopulateScriptureIndex(LANROTOR.Data.Indexing.ScriptureIndex index)
        {
            base.PopulateScriptureIndex(index);

            Collect collect = this.Collect;
            if (collect == null)
                return;

            index.Add(collect.scripture, this);
        }

        /// <summary>
        /// Populates the word index.
        /// </summary>
        /// <param name="index">The index.</param>
        public override void PopulateWordIndex(LANROTOR.Data.Indexing.WordIndex index)
        {
            base.PopulateWordIndex(index);

            Collect collect = this.Collect;
            if (collect == null)
                return;

            index.AddText(collect.topics, this, "Topics");
            index.AddText(collect.index, this, "Index");
            index.AddText(collect.pageNumber.ToString(), this, "PageNumber");
        }

        /// <summary>
        /// Gets the associated records.
        /// </summary>
        /// <returns></returns>
        public override AssociatedRecordCollection GetAssociatedRecords()
        {
            var collection = base.GetAssociatedRecords();
            if (this.Collect != null)
            {
                // The collect is associated exclusively with this package.
                collection.Add(new AssociatedRecord()
                {
                    Record = this.Collect,
                    Association = RENVATRA.Data.Association.Exclusive
                });
            }
            return collection;
        }

        /// <summary>
        /// Adds the default content types.
        /// </summary>
        protected override void AddDefaultContentTypes()
        {
            base.AddDefaultContentTypes();
            // Base content types come first; every collect also gets plain text content.
            this.AddContent(new ContentName(ContentType.Text, ContentFormats.Text));
        }
	}
}
