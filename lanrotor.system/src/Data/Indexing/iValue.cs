/*
 * Represents one indexed object reference together with the hits that point at it, and derives
 * display values from the referenced record and package. The hits are held in an
 * XmlObjectCollection whose Changed event is relayed as a property change for "Hits". That
 * collection is registered for XML serialization under "Hits", which PreLoad and PreSave use to
 * convert a value to and from a string.
 */
using System;
using System.Collections.Generic;
using RENVATRA.Data;

namespace LANROTOR.Data.Indexing
{
    public class iValue : ObjectReference
    {
        #region Private Fields
        XmlObjectCollection<iHit> hits;
        #endregion

        #region Public Constructors
        public iValue()
        {
            SetSerializableHits(new XmlObjectCollection<iHit>());
        }

        /// <summary>
        /// Copies only the recordset name and the two IDs from r, then starts the hit list with the
        /// given hit.
        /// </summary>
        public iValue(ObjectReference r, iHit hit)
            : base(r.RecordsetName, r.RecordID, r.PackageID)
        {
            SetSerializableHits(new XmlObjectCollection<iHit>());
            Hits.Add(hit);
        }
        #endregion

        #region Public Properties
        public IList<iHit> Hits
        {
            get { return hits; }
        }

        public bool IsValid
        {
            get { return Record != null; }
        }

        /// <summary>
        /// Picks a display string from whichever of record and package resolve. With neither it
        /// returns "unknown", and with only one it returns that one's name or text. With both, the
        /// wording depends on the recordset; for example, a reading package on a "Holidays" record
        /// gives "&lt;package&gt; is read on &lt;record name&gt;".
        /// </summary>
        public string Title
        {
            get
            {
                IModuleRecord record = Record;
                Data.Packages.IPackage package = Package;

                if (package == null)
                {
                    if (record == null)
                        return "unknown";
                    else
                        return record.Name;
                }

                if (record == null)
                    return package.ToString();

                switch (RecordsetName)
                {
                    case "Hymns":
                    case "Collects":
                    case "Common Elements":
                        return record.ToString();

                    case "Holidays":
                        if (package is Data.Packages.ReadingPackage)
                            return package.ToString() + " is read on " + record.Name;
                        else
                            return package.ToString() + " for " + record.Name;
                }

                return package.ToString() + " (" + record.Name + ")";
            }
        }

        /// <summary>
        /// Returns 0 when there is no package or when it is not a proper package; a
        /// ProperPackageLink is first unwrapped to the package it links to.
        /// </summary>
        public int Year
        {
            get
            {
                Data.Packages.IPackage package = Package;
                if (package == null)
                    return 0;

                Data.Packages.IProperPackage properPackage = 
                    (package is Data.Packages.ProperPackageLink ? (package as Data.Packages.ProperPackageLink).Package : package) 
                    as Data.Packages.IProperPackage;

                if (properPackage == null)
                    return 0;

                return properPackage.Year;
            }
        }
        #endregion

        #region Preparation Methods
        public static iValue PreLoad(string oml)
        {
            return XmlObjectSerializer.ParseObject<iValue>(oml);
        }

        public static string PreSave(iValue value)
        {
            return XmlObjectSerializer.WriteObject(value);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The old collection is unhooked before the swap, so changes to a discarded collection no
        /// longer raise Hits changes on this value.
        /// </summary>
        private void SetSerializableHits(XmlObjectCollection<iHit> hits)
        {
            if (this.hits != null)
                this.hits.Changed -= new EventHandler(hits_Changed);

            this.hits = hits;

            if (this.hits != null)
                this.hits.Changed += new EventHandler(hits_Changed);
        }

        void hits_Changed(object sender, EventArgs e)
        {
            OnPropertyChanged("Hits");
        }
        #endregion

        #region ManagedXmlObject Overrides
        /// <summary>
        /// Adds the hits collection to those of the base class so it is serialized under the name
        /// "Hits".
        /// </summary>
        protected override Dictionary<string, IXmlCollection> Collections
        {
            get
            {
                Dictionary<string, IXmlCollection> dictionary = base.Collections;
                dictionary.Add("Hits", hits);
                return dictionary;
            }
        }

        protected override string DefaultProperty
        {
            get { return "Hits"; }
        }
        #endregion
    }
}
