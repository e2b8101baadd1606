/*
 * A worship location record. Its properties read and write named fields through the base indexer.
 * Missing or wrongly typed values fall back to defaults such as 0, Wednesday, null or an empty
 * Guid. The lectionary and three liturgies are found lazily from their stored IDs and cached.
 * LocalServices lazily filters the module's services by this location's id. A recordset handler
 * then keeps that list current. Delete removes those services before deleting the location and
 * keeps a copy, so undeleting can revert them. PreLoadField and PreSaveField convert the time
 * lists and service settings between their stored form and their in-memory form.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using RENVATRA;
using RENVATRA.Data;

#endregion

namespace LANROTOR.Data
{
    public sealed class Location : ModuleRecordBase<Location, Locations>
    {
        #region Instance Properties

        public int attendanceBracket
        {
            get
            {
                object obj = this["attendanceBracket"];
                // An unset or non-integer field reads as 0.
                return obj is Int32 ? (Int32)obj : 0;
            }
            set
            { this["attendanceBracket"] = value; }
        }

        public String[] weeklyTimes
        {
            get { return this["weeklyTimes"] as String[]; }
            set { this["weeklyTimes"] = value; }
        }

        /// <summary>
        /// This property reads and writes the "adventDay" field and stores the day as an Int32.
        /// When that field is not an Int32, it reads as Wednesday.
        /// </summary>
        public DayOfWeek midweekDay
        {
            get
            {
                object obj = this["adventDay"];
                return obj is Int32 ? (DayOfWeek)obj : DayOfWeek.Wednesday;
            }
            set { this["adventDay"] = (Int32)value; }
        }

        /// <summary>
        /// This property is stored in the "adventTimes" field, which PreLoadField turns into a
        /// string array.
        /// </summary>
        public String[] midweekTimes
        {
            get { return this["adventTimes"] as String[]; }
            set { this["adventTimes"] = value; }
        }


        /// <summary>
        /// Private; it is read and written only through the Lectionary property, which keeps it in
        /// step with the cached object. A missing value reads as Guid.Empty.
        /// </summary>
        Guid LectionaryID
        {
            get
            {
                object obj = this["lectionaryID"];
                return obj is Guid ? (Guid)obj : Guid.Empty;
            }
            set { this["lectionaryID"] = value; }
        }


        /// <summary>
        /// A missing field and Guid.Empty both read as null, so callers see a single "no liturgy"
        /// value. The same pattern is used for the Advent and Lenten IDs.
        /// </summary>
        public Guid? WeeklyLiturgyID
        {
            get
            {
                object obj = this["weeklyLiturgyID"];

                if (obj is Guid)
                {
                    Guid id = (Guid)this["weeklyLiturgyID"];

                    if (!id.Equals(Guid.Empty))
                        return id;
                }

                return null;
            }
            set { this["weeklyLiturgyID"] = value; }
        }

        public Guid? AdventLiturgyID
        {
            get
            {
                object obj = this["adventLiturgyID"];

                if (obj is Guid)
                {
                    Guid id = (Guid)this["adventLiturgyID"];

                    if (!id.Equals(Guid.Empty))
                        return id;
                }

                return null;
            }
            set { this["adventLiturgyID"] = value; }
        }

        public Guid? LentenLiturgyID
        {
            get
            {
                object obj = this["lentenLiturgyID"];

                if (obj is Guid)
                {
                    Guid id = (Guid)this["lentenLiturgyID"];

                    if (!id.Equals(Guid.Empty))
                        return id;
                }

                return null;
            }
            set { this["lentenLiturgyID"] = value; }
        }

        public ServiceSettings ServiceSettings
        {
            // A direct cast, so a value that PreLoadField did not turn into ServiceSettings throws
            // here.
            get { return (ServiceSettings)this["serviceSettings"]; }
            set { this["serviceSettings"] = value; }
        }

        #endregion

        #region Instance Varibles

        /// <summary>
        /// Caches for the lazily found related records. They are filled by the getters below and
        /// replaced by the setters.
        /// </summary>
        Lectionary lectionary;
        Liturgy weeklyLiturgy;
        Liturgy adventLiturgy;
        Liturgy lentenLiturgy;
        /// <summary>
        /// Built on first use of LocalServices and set back to null when the services recordset
        /// resets.
        /// </summary>
        List<Service> localServices;
        /// <summary>
        /// A copy of LocalServices taken during Delete. OnUndeleted reverts these services and then
        /// clears the copy.
        /// </summary>
        List<Service> deletedServices;
        /// <summary>
        /// Ensures the RecordsetChanged handler is added only once, even though LocalServices may
        /// be rebuilt after a reset.
        /// </summary>
        bool servicesHandlerAttached;

        #endregion

        #region Instance Methods

        public override void Delete()
        {
            if (!IsDeleted)
            {
                Services services = ((UserModule)Module).Services;
                // The snapshot is taken before removal, because RemoveMultiple changes the
                // recordset that LocalServices reflects.
                deletedServices = LocalServices.Clone<Service>();

                // If the services cannot be removed, the location is left as it is and base.Delete
                // is not called.
                if (!services.RemoveMultiple(LocalServices))
                    return;
            }

            base.Delete();
        }

        #endregion

        #region Overrides

        protected override void OnUndeleted(EventArgs e)
        {
            base.OnUndeleted(e);

            // base.OnUndeleted runs first. Then each service removed during Delete is reverted.
            if (deletedServices != null)
                foreach (Service service in deletedServices)
                    service.Revert();

            deletedServices = null;
        }

        protected override void OnInstantiateNew()
        {
            base.OnInstantiateNew();

            // A new location starts with empty time lists, default settings, bracket 0 and no
            // liturgies. The liturgy IDs are stored as Guid.Empty, and their getters report that
            // as null.
            this.ServiceSettings = new ServiceSettings();
            this.attendanceBracket = 0;
            this.weeklyTimes = new String[0];
            this.WeeklyLiturgyID = Guid.Empty;
            this.midweekTimes = new String[0];
            this.AdventLiturgyID = Guid.Empty;
            this.LentenLiturgyID = Guid.Empty;
        }

        protected override object PreLoadField(String field, Object value)
        {
            // The base conversion runs first. The three time-list fields are then turned from
            // stored bytes into a string, and from that string into a string array.
            value = base.PreLoadField(field, value);

            switch (field)
            {
                case "weeklyTimes":
                case "adventTimes":
                case "lentenTimes":
                    return Globals.PreLoadStrings(DataUtilities.PreLoadString(value as Byte[]));

                case "serviceSettings":
                    return LANROTOR.Data.ServiceSettings.PreLoad(value as String);
            }

            return value;
        }

        protected override object PreSaveField(String field, Object value)
        {
            // The reverse of PreLoadField: a string array becomes a string and then bytes, and
            // ServiceSettings becomes a string, after the base conversion has run.
            value = base.PreSaveField(field, value);

            switch (field)
            {
                case "weeklyTimes":
                case "adventTimes":
                case "lentenTimes":
                    return DataUtilities.PreSaveString(Globals.PreSaveStrings(value as String[]));

                case "serviceSettings":
                    return LANROTOR.Data.ServiceSettings.PreSave(value as Data.ServiceSettings);
            }

            return value;
        }

        protected override RecordFieldSchema[] schema
        { get { return _schema; } }

        /// <summary>
        /// The stored fields with their types, and with lengths for the string columns. The time
        /// lists are stored as bytes and the service settings as a string, matching the conversions
        /// above.
        /// </summary>
        static RecordFieldSchema[] _schema =
            { new RecordFieldSchema("id", typeof(Guid), true, false),
              new RecordFieldSchema("created3", typeof(Int64)),
              new RecordFieldSchema("createdBy", typeof(String), 50),
              new RecordFieldSchema("modified3", typeof(Int64)),
              new RecordFieldSchema("modifiedBy", typeof(String), 50),
              new RecordFieldSchema("name", typeof(String), 150),
              new RecordFieldSchema("lectionaryID", typeof(Guid)),
              new RecordFieldSchema("attendanceBracket", typeof(Int32)),
              new RecordFieldSchema("weeklyTimes", typeof(Byte[])),
              new RecordFieldSchema("weeklyLiturgyID", typeof(Guid)),
              new RecordFieldSchema("adventDay", typeof(Int32)),
              new RecordFieldSchema("adventTimes", typeof(Byte[])),
              new RecordFieldSchema("adventLiturgyID", typeof(Guid)),
              new RecordFieldSchema("lentenDay", typeof(Int32)),
              new RecordFieldSchema("lentenTimes", typeof(Byte[])),
              new RecordFieldSchema("lentenLiturgyID", typeof(Guid)),
              new RecordFieldSchema("serviceSettings", typeof(String))
            };

        #endregion

        #region Properties

        public Lectionary Lectionary
        {
            get
            {
                // Looked up once and then cached. A lookup that returns null is retried on the
                // next read.
                if (lectionary == null)
                    lectionary = Globals.Lectionaries.Find(this.LectionaryID);

                return lectionary;
            }
            set
            {
                lectionary = value;
                // A null lectionary is stored as Guid.Empty.
                this.LectionaryID = value == null ? Guid.Empty : value.ID;
            }
        }

        public Liturgy AdventLiturgy
        {
            get
            {
                // A null ID clears the cache. Otherwise the liturgy is found across all modules
                // only when nothing is cached yet. The same pattern is used for the Lenten and
                // weekly liturgies.
                if (this.AdventLiturgyID == null)
                    adventLiturgy = null;
                else if (adventLiturgy == null)
                    adventLiturgy = Extensions.FindLiturgy(Globals.Modules, this.AdventLiturgyID.Value);

                return adventLiturgy;
            }
            set
            {
                adventLiturgy = value;
                // A null liturgy stores a null ID. Otherwise the liturgy's id is stored.
                this.AdventLiturgyID = value == null ? null : (Guid?)value.id;
            }
        }

        public Liturgy LentenLiturgy
        {
            get
            {
                if (this.LentenLiturgyID == null)
                    lentenLiturgy = null;
                else if (lentenLiturgy == null)
                    lentenLiturgy = Extensions.FindLiturgy(Globals.Modules, this.LentenLiturgyID.Value);

                return lentenLiturgy;
            }
            set
            {
                lentenLiturgy = value;
                this.LentenLiturgyID = value == null ? null : (Guid?)value.id;
            }
        }

        public Liturgy WeeklyLiturgy
        {
            get
            {
                if (this.WeeklyLiturgyID == null)
                    weeklyLiturgy = null;
                else if (weeklyLiturgy == null)
                    weeklyLiturgy = Extensions.FindLiturgy(Globals.Modules, this.WeeklyLiturgyID.Value);

                return weeklyLiturgy;
            }
            set
            {
                weeklyLiturgy = value;
                this.WeeklyLiturgyID = value == null ? null : (Guid?)value.id;
            }
        }

        public List<Service> LocalServices
        {
            get
            {
                if (localServices == null)
                {
                    Services services = ((UserModule)this.Module).Services;
                    localServices = new List<Service>();

                    // Each service in the module is checked against this location's id, so the
                    // first read costs one pass over all services.
                    foreach (Service service in services)
                        if (service.LocationID.Equals(this.id))
                            localServices.Add(service);

                    // The handler is attached once and keeps the list current across rebuilds.
                    if (!servicesHandlerAttached)
                    {
                    servicesHandlerAttached = true;
                    services.RecordsetChanged +=
                        delegate(object sender, RecordsetChangedEventArgs e)
                        {
                            // Events that arrive while the list is unbuilt are ignored, because
                            // the next read rebuilds the list from scratch.
                            if (localServices == null)
                                return;

                            switch (e.Action)
                            {
                                // Actions other than Add, Remove and Reset leave the list
                                // unchanged.
                                default: return;
                                case RecordsetChangedAction.Add:
                                    foreach (Service svc in e.NewRecords)
                                        if (svc.LocationID.Equals(this.id))
                                            localServices.Add(svc);
                                    break;

                                case RecordsetChangedAction.Remove:
                                    foreach (Service svc in e.OldRecords)
                                        localServices.Remove(svc);
                                    break;

                                case RecordsetChangedAction.Reset:
                                    // The list is cleared so the next read of LocalServices
                                    // rebuilds it. The handler stays attached.
                                    localServices = null;
                                    break;
                            }
                        };
                    }
                }

                return localServices;
            }
        }

        #endregion
    }
}
