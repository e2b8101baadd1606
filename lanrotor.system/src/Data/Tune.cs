using System;
using System.Collections.Generic;
using System.Windows;
using RENVATRA.Data;

namespace LANROTOR.Data
{
    public sealed class Tune : ModuleRecordBase<Tune, Tunes>
    {
        private static RecordFieldSchema[] _schema =
        {
            // Field Name           Type            Length  Key     Index   Default                Read-Only
            new RecordFieldSchema("id", typeof(Guid), true, false),
            new RecordFieldSchema("created3", typeof(Int64)),
            new RecordFieldSchema("createdBy", typeof(string), 50),
            new RecordFieldSchema("modified3", typeof(Int64)),
            new RecordFieldSchema("modifiedBy", typeof(string), 50),
            new RecordFieldSchema("name", typeof(string), 150),
            new RecordFieldSchema("position", typeof(Int32)),
            new RecordFieldSchema("alternate", typeof(string), 150),
            new RecordFieldSchema("meter", typeof(string), 50),
            new RecordFieldSchema("authors2", typeof(string)),
            new RecordFieldSchema("copyrights2", typeof(string))
        };

        /// <summary>
        /// Shared placeholder whose id is set to Guid.Empty and whose name is None. It is the
        /// fallback of the FindTune extension and FindTuneByName, the only default row of Tunes,
        /// and the optional first entry of GetStandardValues.
        /// </summary>
        public static Tune Empty;

        static Tune()
        {
            Empty = CreateDefault();
            Empty.id = Guid.Empty;
            Empty.Name = "None";
        }

        protected override RecordFieldSchema[] schema { get { return _schema; } }

        public string alternate
        {
            get { return this["alternate"] as string; }
            set
            {
                // Null is stored as an empty string, and anything past the 150-character schema
                // length is cut; a 180-character value keeps its first 150 characters.
                if (value == null) value = "";
                if (value.Length > 150) value = value.Substring(0, 150);
                this["alternate"] = value;
            }
        }

        public string meter
        {
            get { return this["meter"] as string; }
            set
            {
                // Same rule as alternate, with the 50-character schema limit for meter.
                if (value == null) value = "";
                if (value.Length > 50) value = value.Substring(0, 50);
                this["meter"] = value;
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public AuthorCollection authors
        {
            // The as-cast yields null instead of throwing when the stored value is not an
            // AuthorCollection.
            get { return this["authors2"] as AuthorCollection; }
            set { this["authors2"] = value; }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(true)]
        public CopyrightCollection copyrights
        {
            get { return this["copyrights2"] as CopyrightCollection; }
            set { this["copyrights2"] = value; }
        }

        protected override bool FieldChangeRequiresReindex(string fieldName)
        {
            switch (fieldName)
            {
                case "meter": return true;
                case "authors2": return true;
                case "copyrights2": return true;
                default: return base.FieldChangeRequiresReindex(fieldName);
            }
        }

        protected override object PreLoadField(string field, object value)
        {
            // The base conversion runs first, and then the stored strings of the two list fields
            // are parsed into collections. Any other field passes through as the base returned it.
            value = base.PreLoadField(field, value);

            switch (field)
            {
                case "authors2": return AuthorCollection.PreLoad(value as string);
                case "copyrights2": return CopyrightCollection.PreLoad(value as string);
            }

            return value;
        }

        protected override object PreSaveField(string field, object value)
        {
            // Mirror of PreLoadField: the base step runs first, and then the collections are
            // turned back into their stored string form.
            value = base.PreSaveField(field, value);

            switch (field)
            {
                case "authors2": return AuthorCollection.PreSave(value as AuthorCollection);
                case "copyrights2": return CopyrightCollection.PreSave(value as CopyrightCollection);
            }

            return value;
        }
    }

    public sealed class Tunes : ModuleRecordsetBase<Tune, Tunes>
    {
        /// <summary>
        /// The indexed fields depend on the module's open mode. In Empty mode position is left out;
        /// otherwise name, position, alternate and meter are indexed.
        /// </summary>
        public Tunes(ModuleBase module)
            : base(module,
                module.OpenMode == ModuleOpenMode.Empty ? // indexed values
                new string[] { "name", "alternate", "meter" } :
                new string[] { "name", "position", "alternate", "meter" }
            ) { }
            
        protected override Tune[] GetDefaults()
        {
            return new Tune[]
            {
                Tune.Empty
            };
        }

        public override bool BelongsInWordIndex { get { return true; } }

        public override ImportPriority ImportPriority { get { return ImportPriority.Early; } }

        /// <summary>
        /// Returns the records in recordset order, optionally preceded by Tune.Empty. With 3
        /// records and includeEmpty true, the array has 4 entries, with Empty at index 0.
        /// </summary>
        public Tune[] GetStandardValues(bool includeEmpty)
        {
            int count = this.Count;
            if (includeEmpty)
                count++;

            Tune[] values = new Tune[count];
            int i = 0;

            if (includeEmpty)
                values[i++] = Tune.Empty;

            foreach (Tune record in this)
                values[i++] = record;

            return values;
        }

        /// <summary>
        /// Linear scan using string.Equals, so the match is exact and case-sensitive. The first
        /// tune in index order wins, and Tune.Empty comes back when none matches.
        /// </summary>
        public Tune FindTuneByName(string name)
        {
            Tune tune;
            for (int i = 0; i < Count; i++)
            {
                tune = this[i];
                if (tune.Name.Equals(name))
                {
                    return tune;
                }
            }

            return Tune.Empty;
        }

        /// <summary>
        /// Collects every tune whose meter exactly equals the argument, in index order; no match
        /// gives an empty list, not null.
        /// </summary>
        public List<Tune> FindTunesByMeter(string meter)
        {
            List<Tune> matches = new List<Tune>();
            Tune tune;
            for (int i = 0; i < Count; i++)
            {
                tune = this[i];
                if (tune.meter.Equals(meter))
                    matches.Add(tune);
            }

            return matches;
        }

        /// <summary>
        /// Skips null and empty meters and drops duplicates while keeping first-seen order, so
        /// meters CM, LM, CM give [CM, LM].
        /// </summary>
        public string[] GetUniqueMeters()
        {
            List<string> meters = new List<string>();
            string meter;
            Tune tune;

            for (int i = 0; i < Count; i++)
            {
                tune = this[i];
                meter = tune.meter;

                if (meter != null && meter.Length > 0 && !meters.Contains(meter))
                    meters.Add(meter);
            }

            string[] uniqueMeters = new string[meters.Count];
            for (int i = 0; i < meters.Count; i++)
                uniqueMeters[i] = meters[i];

            return uniqueMeters;
        }
    }

    /// <summary>
    /// Equality, hash code and ToString all use Name alone, so wrappers around different tunes with
    /// the same name count as equal.
    /// </summary>
    public sealed class TuneEx
    {
        public readonly String Name;
        public readonly Tune Tune;

        public TuneEx(String name, Tune tune)
        {
            this.Name = name;
            this.Tune = tune;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public override bool Equals(object obj)
        {
            return (obj is TuneEx) && this.Name == ((TuneEx)obj).Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public static explicit operator Tune(TuneEx tx)
        {
            // A null wrapper converts to Tune.Empty rather than null.
            return (object)tx == null ? Tune.Empty : tx.Tune;
        }

        public static bool operator ==(TuneEx a, TuneEx b)
        {
            // A null on either side makes == false and != true.
            if ((object)a == null || (object)b == null) return false;
            return a.Name == b.Name;
        }

        public static bool operator !=(TuneEx a, TuneEx b)
        {
            return !(a == b);
        }
    }
}
