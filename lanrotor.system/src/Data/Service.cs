/*
 * Keeps one church service as a persisted record whose columns are listed in a static schema and
 * read or written through the base indexer (this["field"]). Typed properties wrap those columns,
 * and several of them cache related objects (church year, holiday, liturgy, location, category,
 * season) that are looked up through Globals or the module and cleared again by field changes or a
 * reload. OnAfterFieldChanged, OnSetValue and OnUnsetValue react to writes: they reset caches,
 * raise LiturgyChanged, and wire element and settings events that rebuild element warnings and
 * refresh element xaml. PreLoadField and PreSaveField convert between the stored byte and string
 * forms and the in-memory objects. Create and SetLiturgy build a new service and turn a liturgy's
 * elements into service elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Data;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Controls;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
    /// <summary>
    /// A service record with its cached lookups, its element warnings and the event wiring that
    /// keeps element xaml in step with settings and the slide template.
    /// </summary>
    public sealed class Service : LiturgyRecordBase<ServiceElement, Service, Services, ServiceElementCollection, ModuleBase>
    {
        protected override RecordFieldSchema[] schema
        {
            get { return _schema; }
        }

        /// <summary>
        /// Each name here is the key used with this[...] in this class and in the switch statements
        /// of OnAfterFieldChanged, PreLoadField and PreSaveField, so renaming a field means
        /// changing every one of those strings. potentialTimes and serviceTimes are stored as byte
        /// arrays but become string[] in memory through PreLoadField.
        /// </summary>
        private static RecordFieldSchema[] _schema = new RecordFieldSchema[] 
        { 
            new RecordFieldSchema("id", typeof(Guid), true, false),
            new RecordFieldSchema("created3", typeof(long)),
            new RecordFieldSchema("createdBy", typeof(String), 50),
            new RecordFieldSchema("modified3", typeof(long)),
            new RecordFieldSchema("modifiedBy", typeof(String), 50),
            new RecordFieldSchema("name", typeof(String), 150),
            new RecordFieldSchema("whereCategoryID", typeof(Guid)),
            new RecordFieldSchema("date", typeof(DateTime)), 
            new RecordFieldSchema("lastOpened", typeof(Int64)), 
            new RecordFieldSchema("locationID", typeof(Guid)),
            new RecordFieldSchema("holidayID", typeof(Guid)),
            new RecordFieldSchema("liturgyID", typeof(Guid)),
            new RecordFieldSchema("potentialTimes", typeof(Byte[])),
            new RecordFieldSchema("serviceTimes", typeof(Byte[])),
            new RecordFieldSchema("xaml", typeof(String)),
            new RecordFieldSchema("notes", typeof(String)),
            new RecordFieldSchema("settings", typeof(String)),
            new RecordFieldSchema("permissions", typeof(String)),
            new RecordFieldSchema("metadata", typeof(String))
        };

        /// <summary>
        /// Metadata is assigned before the base call because the "xaml" branch of
        /// OnAfterFieldChanged dereferences Metadata, so it has to exist before any field change
        /// can reach that branch. Assigning Settings goes through OnSetValue, which subscribes to
        /// its PropertyChanged and picks up its slide template and stylesheet.
        /// </summary>
        protected override void OnInstantiateNew()
        {
            Metadata = new ServiceMetadata();
            base.OnInstantiateNew();
            Permissions = new PermissionCollection();
            Settings = new ServiceSettings();
        }

        /// <summary>
        /// holidayInstance must not be null, since its Name is read and the HolidayInstance setter
        /// dereferences it. Date and Location are set before SetLiturgy because
        /// ConvertLiturgyElement checks Season, which comes from the church year of this Date under
        /// the lectionary reached through Location, to drop elements omitted in that season.
        /// </summary>
        public static Service Create(DateTime date, HolidayInstance holidayInstance, Location location)
        {
            Service service = Service.Create();
            service.Date = date;
            // Guarded because the Location setter throws ArgumentNullException on null.
            if (location != null) { service.Location = location; }
            service.HolidayInstance = holidayInstance;
            service.Name = holidayInstance.Name;
            if (location != null)
            {
                service.ServiceTimes = location.weeklyTimes;
                service.PotentialTimes = location.weeklyTimes;
                // Builds the element tree from the location's weekly liturgy and raises
                // LiturgyChanged.
                service.SetLiturgy(location.WeeklyLiturgy);
            }
            else
            {
                service.ServiceTimes = new string[0];
                service.PotentialTimes = new string[0];
                // Setting this clears the cached liturgy and reaches the "liturgyID" branch of
                // OnAfterFieldChanged, which can raise LiturgyChanged.
                service.LiturgyID = null;
            }
            return service;
        }

        /// <summary>
        /// Hides the base Date. An unset or non-DateTime field reads as DateTime.MinValue instead
        /// of throwing.
        /// </summary>
        new public DateTime Date
        {
            get
            {
                object rawValue = this["date"];
                if (rawValue is DateTime)
                {
                    return (DateTime)rawValue;
                }
                return DateTime.MinValue;
            }
            set
            {
                this["date"] = value;
            }
        }

        /// <summary>
        /// The stored value is read once and kept in _lastOpened. The setter updates the cache and
        /// the field together, so the two stay equal as long as writes go through this property.
        /// </summary>
        public Int64 LastOpened
        {
            get
            {
                if (!_lastOpened.HasValue)
                {
                    
                    object rawValue = this["lastOpened"];
                    if (rawValue is Int64) { _lastOpened = (Int64)rawValue; }
                    else { _lastOpened = 0; }
                }
                return _lastOpened.Value;
            }
            set
            {
                _lastOpened = value;
                this["lastOpened"] = value;
            }
        }
        /// <summary>
        /// null means the field has not been read yet, not that the stored value is empty.
        /// </summary>
        private Int64? _lastOpened = null;

        /// <summary>
        /// Guid.Empty stands for "no location". Only this private setter changes the ID, and the
        /// public LocationID exposes it read-only.
        /// </summary>
        private Guid locationID
        {
            get
            {
                object rawValue = this["locationID"];
                if (rawValue is Guid) { return (Guid)rawValue; }
                return Guid.Empty;
            }
            set { this["locationID"] = value; }
        }
        /// <summary>
        /// Guid.Empty stands for "no holiday". The Holiday property keeps this in step with its
        /// cached object.
        /// </summary>
        private Guid HolidayID
        {
            get
            {
                object rawValue = this["holidayID"];
                if (rawValue is Guid) { return (Guid)rawValue; }
                return Guid.Empty;
            }
            set { this["holidayID"] = value; }
        }
        /// <summary>
        /// Returns null rather than Guid.Empty when the field holds no Guid. The setter drops the
        /// cached liturgy so the next Liturgy read looks it up again for the new ID.
        /// </summary>
        public Guid? LiturgyID
        {
            get
            {
                object rawValue = this["liturgyID"];
                if (rawValue is Guid) { return (Guid)rawValue; }
                return null;
            }
            set
            {
                liturgy = null;
                this["liturgyID"] = value;
            }
        }
        /// <summary>
        /// The `as` cast gives null when the field was never loaded or set, so callers must allow
        /// for null.
        /// </summary>
        public string[] PotentialTimes
        {
            get { return this["potentialTimes"] as string[]; }
            set { this["potentialTimes"] = value; }
        }
        public string[] ServiceTimes
        {
            get { return this["serviceTimes"] as string[]; }
            set { this["serviceTimes"] = value; }
        }

        /// <summary>
        /// Hides the base Settings. A missing value is replaced by a new ServiceSettings stored
        /// through the setter, so OnSetValue wires its events before it is returned. The direct
        /// cast throws if the field holds some other type.
        /// </summary>
        new public ServiceSettings Settings
        {
            get
            {
                ServiceSettings settings = (ServiceSettings)this["settings"];
                if (settings == null)
                {
                    this.Settings = settings = new ServiceSettings();
                }
                return settings;
            }
            set { this["settings"] = value; }
        }

        public override PermissionCollection Permissions
        {
            get { return (PermissionCollection)this["permissions"]; }
            set { this["permissions"] = value; }
        }

        /// <summary>
        /// Only OnInstantiateNew sets this in the code here. After a load, PreLoadField supplies an
        /// empty ServiceMetadata in place of null.
        /// </summary>
        public ServiceMetadata Metadata
        {
            get { return (ServiceMetadata)this["metadata"]; }
            private set { this["metadata"] = value; }
        }

        /// <summary>
        /// Raised by SetLiturgy and by any other change to the liturgyID field, unless SetLiturgy
        /// is suppressing the second raise.
        /// </summary>
        public event EventHandler LiturgyChanged;
        /// <summary>
        /// Raised only through the internal OnBeforeStaticPackageChanged. The handler type suggests
        /// listeners can cancel the change.
        /// </summary>
        public event StaticPackageCancelEventHandler BeforeStaticPackageChanged;
        /// <summary>
        /// Forwards the element collection's event of the same name after it has been re-raised on
        /// this service.
        /// </summary>
        public event ServiceElementEventHandler AfterElementContentChanged;

        #region RENVATRA.Data.Service

        /// <summary>
        /// Lazily filled caches; null means "not resolved yet". OnReloaded clears churchYear,
        /// holiday, liturgy, location and whereCategory. Field changes clear season and churchYear.
        /// </summary>
        private ChurchYear churchYear = null;
        private Holiday holiday = null;
        private Liturgy liturgy = null;
        private Location location = null;
        private Category whereCategory = null;
        private SlideTemplate slideTemplate = null;
        private ServiceFormat serviceFormat = null;
        private Season season = null;

        /// <summary>
        /// Resolved through GetChurchYear with the current Lectionary. If no lectionary can be
        /// found it stays null and the lookup is tried again on every read.
        /// </summary>
        public ChurchYear ChurchYear
        {
            get
            {
                if (churchYear == null)
                {
                    churchYear = GetChurchYear(this.Lectionary);
                }
                return churchYear;
            }
        }
        /// <summary>
        /// Assigning a different reference re-applies the format to every element.
        /// SetServiceFormatRepresentation writes the field directly and skips that refresh.
        /// </summary>
        public override ServiceFormat ServiceFormat
        {
            get
            {
                return serviceFormat;
            }
            set
            {
                if (serviceFormat != value)
                {
                    serviceFormat = value;
                    RefreshFormatOfElements(delegate(ServiceElement se) { return true; });
                }
            }
        }
        public Holiday Holiday
        {
            get
            {
                // The lookup runs when nothing is cached, and again whenever the cache holds the
                // Empty placeholder while a holiday ID is stored, so a lookup that failed earlier
                // is retried instead of being kept.
                if (holiday == null || (holiday == Holiday.Empty && !HolidayID.Equals(Guid.Empty)))
                {
                    // Lectionaries are searched in order and the first one that holds the ID wins.
                    foreach (Lectionary lect in Globals.Lectionaries)
                    {
                        if (lect.Holidays.TryFind(HolidayID, ref holiday))
                        {
                            break;
                        }
                    }
                    // Keeps Empty in place of null so callers can compare against Holiday.Empty,
                    // and so that a service with no stored ID does not search again on every read.
                    if (holiday == null)
                    {
                        holiday = Holiday.Empty;
                    }
                }
                return holiday;
            }
            set
            {
                if (holiday != value)
                {
                    holiday = value;
                    // Writing HolidayID reaches the "holidayID" branch of OnAfterFieldChanged,
                    // which reloads lectionary data and clears the season and church-year caches.
                    // Assigning null stores Guid.Empty.
                    HolidayID = value == null ? Guid.Empty : value.id;
                }
            }
        }
        public HolidayInstance HolidayInstance
        {
            get
            {
                // Returns the Empty instance, not null, when there is no holiday or no church year
                // can be resolved.
                if (this.Holiday != Holiday.Empty && this.ChurchYear != null)
                {
                    return this.Holiday.GetInstance(this.ChurchYear);
                }
                return HolidayInstance.Empty;
            }
            set
            {
                // Only the holiday is kept; the instance's own date is not stored, and the
                // instance is later rebuilt from the church year of Date.
                this.Holiday = value.Holiday;
            }
        }
        [Browsable(false)]
        public Lectionary Lectionary
        {
            get
            {
                // A service inside a ServiceCollection uses that collection's lectionary.
                // Otherwise it uses its location's lectionary, or null when no location resolves.
                if (this.Module is ServiceCollection)
                {
                    return ((ServiceCollection)this.Module).Lectionary;
                }
                Location l = this.Location;
                if (l == null)
                {
                    return null;
                }
                return l.Lectionary;
            }
        }
        public Liturgy Liturgy
        {
            get
            {
                // A null ID also clears any cached object, so a stale liturgy is never returned.
                if (LiturgyID == null)
                {
                    liturgy = null;
                }
                else if (liturgy == null)
                {
                    liturgy = Globals.Modules.FindLiturgy(LiturgyID.Value);
                }
                return liturgy;
            }
            set
            {
                // Compares against the resolved Liturgy, which can trigger a lookup. LiturgyID is
                // written first because its setter nulls the cache, and the given object is then
                // cached so no lookup is needed afterwards.
                if (this.Liturgy != value)
                {
                    LiturgyID = (value != null) ? (Guid?)value.id : null;
                    liturgy = value;
                }
            }
        }        
        public Guid LocationID
        {
            get { return locationID; }
        }
        [Browsable(false)]
        public Location Location
        {
            get
            {
                if (location == null)
                {
                    // Looked up among the current user's locations by the stored ID. If nothing is
                    // found it stays null and is looked up again on the next read.
                    location = Globals.User.Locations.Find(locationID);
                }
                return location;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Nothing happens when the new location has the same ID as the stored one.
                if (locationID != value.id)
                {
                    location = value;
                    locationID = value.id;
                    var target = this.Settings;
                    var source = value.ServiceSettings;
                    // Copying the master slide template ID into this service's settings lets
                    // settings_PropertyChanged, if the settings raise that change, swap the slide
                    // template and refresh element xaml.
                    target.MasterSlideTemplateID = source.MasterSlideTemplateID;
                    // The lectionary can come from the location, so lectionary-supplied element
                    // data is reloaded for the new one.
                    Elements.ReloadLectionaryData();
                }
            }
        }
        public Category WhereCategory
        {
            get
            {
                // Resolved from the module's categories by the stored ID.
                if (whereCategory == null)
                {
                    object rawValue = this["whereCategoryID"];
                    if (rawValue is Guid)
                    {
                        whereCategory = Module.Categories.Find((Guid)rawValue);
                    }
                }
                // Once Category.Empty is cached, no new lookup happens until the setter or a
                // reload clears the cache.
                if (whereCategory == null)
                {
                    whereCategory = Category.Empty;
                }
                return whereCategory;
            }
            set
            {
                whereCategory = null;
                // null is stored as Guid.Empty, and clearing the cache makes the next read resolve
                // the new ID.
                this["whereCategoryID"] = value == null ? Guid.Empty : value.id;
            }
        }
        public Season Season
        {
            get
            {
                // Derived from Date within the current church year, and stays null when there is
                // no church year. The date and holidayID field changes clear it.
                if (season == null)
                {
                    ChurchYear cy = this.ChurchYear;
                    season = (cy != null) ? cy.GetSeasonOfDate(this.Date) : null;
                }
                return season;
            }
        }
        public SlideTemplate SlideTemplate
        {
            get { return slideTemplate; }
            private set
            {
                // Unsubscribes from the old template before subscribing to the new one, so only
                // the current template's changes trigger xaml refreshes and a replaced template no
                // longer holds this service through its events.
                if (slideTemplate != value)
                {
                    if (slideTemplate != null)
                    {
                        slideTemplate.PropertyChanged -= slideTemplate_PropertyChanged;
                        slideTemplate.ItemPropertyChanged -= slideTemplate_ItemPropertyChanged;
                    }
                    slideTemplate = value;
                    if (slideTemplate != null)
                    {
                        slideTemplate.PropertyChanged += slideTemplate_PropertyChanged;
                        slideTemplate.ItemPropertyChanged += slideTemplate_ItemPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the field directly, bypassing the property setter, so element formats are not
        /// refreshed here. The format is the representation's record with the service's own
        /// formatting applied.
        /// </summary>
        public void SetServiceFormatRepresentation(ServiceFormatRepresentation representation)
        {
            if (representation == ServiceFormatRepresentation.Bulletin)
            {
                serviceFormat = Settings.BulletinFormat;
            }
            else
            {
                serviceFormat = Settings.PresentationFormat;
            }
            // Settings creates its own value on demand, but the chosen format must be non-null,
            // because ApplyFormatting is called on it.
            serviceFormat = serviceFormat.ApplyFormatting(Settings);
        }

        public HolidayInstance GetHolidayInstance()
        {
            return GetHolidayInstance(this.Lectionary);
        }
        public HolidayInstance GetHolidayInstance(Lectionary lectionary)
        {
            // With no holiday this returns Empty without needing a church year.
            if (this.Holiday == Holiday.Empty)
            {
                return HolidayInstance.Empty;
            }

            // Unlike the HolidayInstance property, which returns Empty here, this throws when no
            // church year can be resolved, for example when the lectionary is null and nothing is
            // cached.
            ChurchYear cy = GetChurchYear(lectionary);
            if (cy == null)
            {
                throw new ArgumentNullException();
            }
            return this.Holiday.GetInstance(cy);
        }
        /// <summary>
        /// Caches by calendar year: for example, with a cached year of 2015 and a Date in 2015 the
        /// cache is reused, and a Date in 2016 asks the lectionary again. With a null lectionary
        /// whatever is cached is returned unchanged. The result is written to the shared churchYear
        /// field, so passing a different lectionary also changes what ChurchYear returns.
        /// </summary>
        public ChurchYear GetChurchYear(Lectionary lectionary)
        {
            DateTime date = this.Date;
            if (churchYear == null || churchYear.year != date.Year)
            {
                if (lectionary != null)
                {
                    churchYear = lectionary.Holidays.GetChurchYear(date);
                }
            }
            return churchYear;
        }
        public HolidayInstanceCollection GetHolidaysInRange(int range)
        {
            ChurchYear cy = this.ChurchYear;
            // range is passed to ChurchYear.GetHolidaysInRange around Date, and the result is an
            // empty collection when there is no church year.
            HolidayInstanceCollection holidays = (cy == null) ? new HolidayInstanceCollection() : cy.GetHolidaysInRange(this.Date, range);

            int i = 0;
            // Removes every instance of this service's own holiday. The index only advances when
            // nothing was removed, so neighbouring matches are all removed.
            while (i < holidays.Count)
            {
                if (holidays[i].Holiday == this.Holiday)
                {
                    holidays.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            return holidays;
        }
        public List<LiturgyElementPackage> GetSuggestedPropers(string properName)
        {
            return GetSuggestedPropers(properName, 0);
        }
        /// <summary>
        /// This service's own holiday is searched first, without the observed label. Only when
        /// range is positive are the nearby holidays added, each marked as observed. A range of 0
        /// returns only the service's own propers.
        /// </summary>
        public List<LiturgyElementPackage> GetSuggestedPropers(string properName, int range)
        {
            List<LiturgyElementPackage> list = new List<LiturgyElementPackage>();
            GetSuggestedPropers(this.HolidayInstance, properName, false, ref list);
            if (range > 0)
            {
                HolidayInstanceCollection holidays = this.GetHolidaysInRange(range);
                foreach (HolidayInstance hi in holidays)
                {
                    GetSuggestedPropers(hi, properName, true, ref list);
                }
            }
            return list;
        }
        public List<LiturgyElementPackage> GetReadings()
        {
            List<LiturgyElementPackage> list = new List<LiturgyElementPackage>();
            HolidayInstance hi = this.HolidayInstance;
            // A service without a holiday has no readings, so the list is empty.
            if (hi.Equals(HolidayInstance.Empty)) { return list; }
            
            DateTime date = hi.Date;
            Holiday holiday = hi.Holiday;
            
            // Propers are picked by the instance's date, and only readings with a non-empty
            // reference are kept, each named by that reference.
            foreach (IProperPackage proper in holiday.PropersForYear[date])
            {
                var reading = proper as ReadingPackage;
                if (reading != null && reading.Reference.Length > 0)
                {
                    LiturgyElementPackage liturgyElementPackage = new LiturgyElementPackage(reading);
                    liturgyElementPackage.Name = reading.Reference;
                    list.Add(liturgyElementPackage);
                }
            }
            return list;
        }
        public List<Copyright> GetUsedCopyrights()
        {
            List<Copyright> copyrights = new List<Copyright>();
            GetUsedCopyrightsRecursive(this.Elements, copyrights);
            return copyrights;
        }
        public void GetUsedCopyrightsRecursive(ServiceElementCollection elements, List<Copyright> copyrights)
        {
            for (int index = 0; index < elements.Count; index++)
            {
                var element = elements[index];
                var copyrightsOfElement = element.GetUsedCopyrights();
                for (int i = 0; i < copyrightsOfElement.Count; i++)
                {
                    var usedCopyright = copyrightsOfElement[i];
                    copyrights.Add(usedCopyright);
                }
                GetUsedCopyrightsRecursive(element.Elements, copyrights);
            }
        }

        public string[] GetLessonReferences()
        {
            List<string> list = new List<string>();
            // Collects in document order through the private recursive overload, then copies into
            // an array.
            this.GetLessonReferences(this.Elements, list);
            string[] strArray = new string[list.Count];
            for (int x = 0; x < list.Count; x++) { strArray[x] = list[x]; }
            return strArray;
        }

        /// <summary>
        /// A null liturgy leaves the current elements in place and only clears the liturgy. The
        /// result is always true.
        /// </summary>
        public bool SetLiturgy(Liturgy liturgy)
        {
            if (liturgy != null)
            {
                ServiceElementCollection elements = new ServiceElementCollection();
                // Each liturgy element goes through ConvertLiturgyElement, so elements omitted for
                // the current Season can come back null.
                elements.Convert(liturgy.Elements, ConvertLiturgyElement);
                // The metadata is applied to the new elements before they are assigned as this
                // service's Elements.
                this.Metadata.PluginSelectedPackages(elements);
                this.Elements = elements;
            }
            // The flag stops the liturgyID field change from raising LiturgyChanged inside
            // OnAfterFieldChanged, so the explicit call below raises it exactly once, even when
            // the liturgy itself did not change.
            this.ignoreLiturgyIdChange = true;
            this.Liturgy = liturgy;
            this.ignoreLiturgyIdChange = false;
            this.OnLiturgyChanged(EventArgs.Empty);
            return true;
        }
        /// <summary>
        /// Passes itself to FromLiturgyElement so nested elements are converted by the same rules.
        /// An element omitted in the season is returned as null only when it is marked for silent
        /// removal or the user prefers automatic removal. Otherwise it is kept, and
        /// GenerateWarnings flags it.
        /// </summary>
        private ServiceElement ConvertLiturgyElement(LiturgyElement liturgyElement)
        {
            if (liturgyElement.OmitDuringSeason(this.Season))
            {
                if (liturgyElement.SilentRemoval || Globals.Preferences.AutoRemoveElements)
                {
                    return null;
                }
            }
            return ServiceElement.FromLiturgyElement(liturgyElement, ConvertLiturgyElement);
        }
        public ILiveDocumentNodeCollection GetLiveDocumentNodes(bool includeAcknowledgments)
        {
            var list = this.GetLiveDocumentNodes();
            // The acknowledgments node is appended after all the other live document nodes.
            if (includeAcknowledgments) { list.Add(new ServiceAcknowledgments(this)); }
            return list;
        }
        private void GetSuggestedPropers(HolidayInstance hi, string properName, bool isObserved, ref List<LiturgyElementPackage> packages)
        {
            // Does nothing for an Empty instance, an empty or null proper name, or a null list.
            if (hi.Equals(HolidayInstance.Empty) || string.IsNullOrEmpty(properName) || packages == null) { return; }

            DateTime date = hi.Date;
            Holiday holiday = hi.Holiday;

            foreach (IProperPackage proper in holiday.PropersForYear[date])
            {
                // Names are matched with invariant culture, ignoring case, so "introit" matches
                // "Introit".
                if (proper != null && proper.Name.Equals(properName, StringComparison.InvariantCultureIgnoreCase))
                {
                    LiturgyElementPackage liturgyElementPackage;

                    if (proper is ProperPackage)
                    {
                        // A ProperPackage is wrapped in a link that also carries the holiday, and
                        // any other proper is wrapped as it is.
                        liturgyElementPackage = new LiturgyElementPackage(new ProperPackageLink(holiday, (ProperPackage)proper));
                    }
                    else
                    {
                        liturgyElementPackage = new LiturgyElementPackage(proper);
                    }

                    if (proper is ReadingPackage)
                    {
                        var reading = (ReadingPackage)proper;
                        // A reading without a reference is skipped, and the package just built for
                        // it is dropped.
                        if (reading.Reference.Length == 0 ) 
                        { 
                            continue; 
                        }
                        if (isObserved)
                        {
                            // For example, reference "John 3:16" from a nearby holiday "Lent 2" is
                            // named "John 3:16 (Lent 2)".
                            liturgyElementPackage.Name = string.Format("{0} ({1})", reading.Reference, hi.Name);
                        }
                        else
                        {
                            liturgyElementPackage.Name = reading.Reference;
                        }
                    }
                    else
                    {
                        // For example, proper "Introit" for "Easter Day" is named "Introit for
                        // Easter Day", and from a nearby holiday "Introit for Easter Day
                        // (observed)".
                        liturgyElementPackage.Name = string.Format("{0} for {1}", proper.Name, hi.Name);
                        if (isObserved) { liturgyElementPackage.Name += " (observed)"; }
                    }
                    packages.Add(liturgyElementPackage);
                }
            }
        }
        private void GetLessonReferences(ServiceElementCollection elements, List<string> references)
        {
            foreach (ServiceElement element in elements)
            {
                // An option that is not selected is skipped together with all its descendants, and
                // all other elements are always descended into.
                if (!element.IsOption || element.IsOptionSelected)
                {
                    // Only reading elements with a selected package add a reference, which is the
                    // package's Name.
                    if (element.FunctionalType.IsReading && element.SelectedPackage != null)
                    {
                        references.Add(element.SelectedPackage.Name);
                    }
                    GetLessonReferences(element.Elements, references);
                }
            }
        }

        #endregion

        /// <summary>
        /// True only while SetLiturgy is writing the liturgy, so that the liturgyID field change
        /// does not raise LiturgyChanged a second time.
        /// </summary>
        private bool ignoreLiturgyIdChange;

        protected override void OnAfterFieldChanged(RecordFieldChangedEventArgs e)
        {
            base.OnAfterFieldChanged(e);
            switch (e.Field)
            {
                case "liturgyID":
                    if (ignoreLiturgyIdChange) { return; }
                    OnLiturgyChanged(EventArgs.Empty);
                    break;
                // Changing the holiday changes lectionary-supplied content and invalidates the
                // season and church-year caches.
                case "holidayID":
                    this.Elements.ReloadLectionaryData();
                    season = null;
                    churchYear = null;
                    break;
                // The church year is cached by Date's calendar year and the season depends on
                // Date, so both are cleared.
                case "date":
                    season = null;
                    churchYear = null;
                    break;
                case "xaml":
                    // Records the elements' selected packages into the metadata and marks
                    // "metadata" changed so that it is saved along with the xaml.
                    Metadata.RecordSelectedPackages(this.Elements);
                    this.MarkChanged("metadata");
                    break;
                case "permissions":
                    OnXamlChanged(EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// After the change is forwarded to this service's listeners, warnings for the whole
        /// element tree are rebuilt.
        /// </summary>
        private void elements_AfterElementContentChanged(object sender, ServiceElementEventArgs e)
        {
            OnAfterElementContentChanged(e);
            GenerateWarnings(this.Elements);
        }
        protected override void OnNodePropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnNodePropertyChanged(e);
            // Selecting or deselecting an option changes which elements count, so warnings are
            // rebuilt.
            if (e.PropertyName.Equals("IsOptionSelected"))
            {
                GenerateWarnings(this.Elements);
            }
        }
        private void elements_CollectionChanged(object sender, CollectionChangedEventArgs e)
        {
            GenerateWarnings(this.Elements);
        }
        /// <summary>
        /// The cached lookups are cleared before the base method runs, so anything reacting to the
        /// reload resolves them again from the reloaded fields.
        /// </summary>
        protected override void OnReloaded(EventArgs e)
        {
            churchYear = null;
            holiday = null;
            liturgy = null;
            location = null;
            whereCategory = null;
            base.OnReloaded(e);
        }
        /// <summary>
        /// Walks every node and gives each an entry in both dictionaries, starting at null, so
        /// warnings and errors left over from earlier runs are cleared at the end. Adding the same
        /// element twice would throw. Within one node a later assignment wins, so the season-omit
        /// warning replaces the "Electronic Only" warning, which replaces a to-do flag. Duplicate
        /// checks run afterwards and only fill empty slots.
        /// </summary>
        private void GenerateWarnings(ServiceElementCollection testElements)
        {
            Index<Hymn, ServiceElement> indexOfHymns = new Index<Hymn, ServiceElement>();
            Index<Tune, ServiceElement> indexOfTunes = new Index<Tune, ServiceElement>();
            Dictionary<ServiceElement, ServiceElementWarning> warnings = new Dictionary<ServiceElement, ServiceElementWarning>();
            Dictionary<ServiceElement, ServiceElementWarning> errors = new Dictionary<ServiceElement, ServiceElementWarning>();
            var season = this.Season;

            testElements.DoRecursive(delegate(ServiceElement node)
            {
                ServiceElement element = node;
                if (element == null) { return; }

                errors.Add(element, null);
                warnings.Add(element, null);

                // Elements inside an unselected option keep null warning and error.
                if (element.IsInUnselectedOption) { return; }

                LiturgyElementPackage elementPackage = element.ActualSelectedPackage;
                if (elementPackage == null)
                {
                    // A missing selection is flagged only on elements the user can edit.
                    if (element.IsEditable) { warnings[element] = GenerateTodoFlag(element); }
                }
                else
                {
                    IPackage package = elementPackage.Package;
                    // The package is a link whose target could not be found. The error text
                    // depends on whether it links to a hymn, a collect or other content.
                    if (package is IPackageProvider && ((IPackageProvider)package).Package == null)
                    {
                        if (package is HymnPackageLink)
                        {
                            errors[element] = GenerateWarning("Missing hymn", "This elements refers to a hymn that does not appear to exist.");
                        }
                        else if (package is CollectPackageLink)
                        {
                            errors[element] = GenerateWarning("Missing collect", "This elements refers to a collect that does not appear to exist.");
                        }
                        else
                        {
                            errors[element] = GenerateWarning("Missing content", "This elements refers to content that does not appear to exist.");
                        }
                    }

                    var hymnPackage = package.ToContentPackage() as HymnPackage;
                    if (hymnPackage != null)
                    {
                        var foundHymn = hymnPackage.Hymn;
                        if (foundHymn != null)
                        {
                            indexOfHymns.Add(foundHymn, element);
                            var tune = foundHymn.Tune;
                            // Tunes are indexed from both hymns and static packages, so a hymn and
                            // a static piece that share a tune count as duplicates. Empty or null
                            // tunes are ignored.
                            if (tune != null && tune != Tune.Empty) { indexOfTunes.Add(tune, element); }

                            int num;
                            // The hymn must come from the module with this exact name and have a
                            // number that parses above 966. For example, "967" is flagged, and
                            // "966" or a non-numeric number is not.
                            if (foundHymn.Module.Name.Equals("Lutheran Service Book") && int.TryParse(foundHymn.number, out num) && num > 966)
                            {
                                warnings[element] = GenerateWarning("Electronic Only", "This hymn appears only in Lutheran Service Builder.", "It is not found in the Pew Edition of Lutheran Service Book.");
                            }
                        }
                    }

                    var staticPackage = package.ToContentPackage() as StaticPackage;
                    if (staticPackage != null && staticPackage.Tune != Tune.Empty && staticPackage.Tune != null)
                    {
                        indexOfTunes.Add(staticPackage.Tune, element);
                    }
                }

                if (season != null && element.OmitDuringSeason(season))
                {
                    warnings[element] = GenerateWarning("Omit during " + season.name, "This element is usually omitted during the season of " + season.name + ".");
                }
            });

            List<ServiceElement> elementsImpl;

            // For example, a hymn used by two elements gives both "Duplicate Hymn" unless they
            // already carry a warning. Their shared tune is then indexed twice, but the tune pass
            // skips them because their slots are no longer empty.
            foreach (Hymn hymn in indexOfHymns.Keys)
            {
                elementsImpl = indexOfHymns[hymn];
                if (elementsImpl.Count > 1)
                {
                    foreach (ServiceElement element in elementsImpl)
                    {
                        if (warnings[element] == null)
                        {
                            warnings[element] = GenerateWarning("Duplicate Hymn", "This hymn appears more than once in your service.");
                        }
                    }
                }
            }

            foreach (Tune tune in indexOfTunes.Keys)
            {
                elementsImpl = indexOfTunes[tune];
                if (elementsImpl.Count > 1)
                {
                    foreach (ServiceElement element in elementsImpl)
                    {
                        if (warnings[element] == null)
                        {
                            warnings[element] = GenerateWarning("Duplicate Tune", "The tune \"" + tune.Name + "\" is used more than once in your service.");
                        }
                    }
                }
            }

            // Every visited element is assigned, including null values that clear old flags.
            foreach (ServiceElement element in warnings.Keys)
            {
                element.Warning = warnings[element];
                element.Error = errors[element];
            }
        }
        private ServiceElementWarning GenerateWarning(string caption, params string[] lines)
        {
            return ServiceElementWarning.Generate(caption, lines);
        }
        /// <summary>
        /// Returns null for a null element. For a lectionary-supplied element the caption uses the
        /// element's ProperName when it has one, or else the type name: for example, "Introit"
        /// gives "Select an Introit" and "Gradual" gives "Select a Gradual". An empty name would
        /// throw when its first character is read.
        /// </summary>
        public ServiceElementWarning GenerateTodoFlag(ServiceElement element)
        {
            if (element == null) { return null; }
            LiturgyElementType elementType = element.FunctionalType;
            switch (elementType.ContentSource)
            {
                case ContentSource.Hymn:
                    return GenerateWarning("Select a Hymn", "You have not chosen a hymn for \"" + element.Name + "\".");
                case ContentSource.Collect:
                    return GenerateWarning("Select a Collect", "You have not chosen a collect for \"" + element.Name + "\".");
                case ContentSource.LectionarySupplied:
                    string name = elementType.Name;
                    if (!string.IsNullOrEmpty(element.ProperName)) { name = element.ProperName; }
                    string article = "a";
                    switch (name.ToLower()[0])
                    {
                        case 'a':
                        case 'e':
                        case 'i':
                        case 'o':
                        case 'u':
                            article = "an";
                            break;
                    }
                    return GenerateWarning("Select " + article + " " + name, "You have not chosen a " + name + " for \"" + element.Name + "\".");
                default:
                    return GenerateWarning("Select content", "There is currently not content for \"" + element.Name + "\".");
            }
        }

        #region -- Load/Save/Db --

        /// <summary>
        /// The base conversion runs first. The time lists are turned from stored bytes into a
        /// string and then into a string array. Settings and permissions are parsed from their
        /// strings. A metadata value that does not parse becomes an empty ServiceMetadata, so
        /// Metadata is not null after a load.
        /// </summary>
        protected override object PreLoadField(string field, object value)
        {
            value = base.PreLoadField(field, value);
            switch (field)
            {
                case "serviceTimes":
                case "potentialTimes":
                    return Globals.PreLoadStrings(DataUtilities.PreLoadString(value as byte[]));
                case "settings":
                    return ServiceSettings.PreLoad(value as string);
                case "permissions":
                    return PermissionCollection.PreLoad(value as string);
                case "metadata":
                    ServiceMetadata smd = ServiceMetadata.PreLoad(value as string);
                    if (smd == null) { smd = new ServiceMetadata(); }
                    return smd;
            }
            return value;
        }
        /// <summary>
        /// The reverse of PreLoadField, again after the base conversion: the string arrays are
        /// joined and encoded back to bytes, and settings, permissions and metadata are written
        /// back to strings. Other fields pass through unchanged.
        /// </summary>
        protected override object PreSaveField(string field, object value)
        {
            value = base.PreSaveField(field, value);
            switch (field)
            {
                case "serviceTimes":
                case "potentialTimes":
                    return DataUtilities.PreSaveString(Globals.PreSaveStrings(value as string[]));
                case "settings":
                    return ServiceSettings.PreSave(value as ServiceSettings);
                case "permissions":
                    return PermissionCollection.PreSave(value as PermissionCollection);
                case "metadata":
                    return ServiceMetadata.PreSave(value as ServiceMetadata);
            }
            return value;
        }
        /// <summary>
        /// Paired with OnUnsetValue. A stored element collection is subscribed and its warnings are
        /// computed at once. Stored settings are subscribed, and their slide template and
        /// stylesheet are adopted.
        /// </summary>
        protected override void OnSetValue(string field, object value)
        {
            base.OnSetValue(field, value);
            if (value is ServiceElementCollection)
            {
                ServiceElementCollection elements = value as ServiceElementCollection;
                elements.CollectionChanged += elements_CollectionChanged;
                elements.AfterElementContentChanged += elements_AfterElementContentChanged;
                GenerateWarnings(elements);
            }
            if (value is ServiceSettings)
            {
                ServiceSettings settings = value as ServiceSettings;
                settings.PropertyChanged += settings_PropertyChanged;
                SlideTemplate = settings.MasterSlideTemplate;
                Stylesheet = settings.Stylesheet;
            }
        }
        /// <summary>
        /// Undoes OnSetValue for a value being replaced, so an old collection or settings object no
        /// longer drives this service. Clearing ServiceFormat through its setter refreshes element
        /// formats when a format was set.
        /// </summary>
        protected override void OnUnsetValue(string field, object value)
        {
            base.OnUnsetValue(field, value);
            if (value is ServiceElementCollection)
            {
                ServiceElementCollection elements = value as ServiceElementCollection;
                elements.CollectionChanged -= elements_CollectionChanged;
                elements.AfterElementContentChanged -= elements_AfterElementContentChanged;
            }
            if (value is ServiceSettings)
            {
                ServiceSettings settings = value as ServiceSettings;
                settings.PropertyChanged -= settings_PropertyChanged;
                ServiceFormat = null;
                Stylesheet = null;
                SlideTemplate = null;
            }
        }
        private void OnLiturgyChanged(EventArgs e)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            var handler = LiturgyChanged;
            if (handler != null) { handler(this, e); }
        }
        internal void OnBeforeStaticPackageChanged(StaticPackageCancelEventArgs e)
        {
            var handler = BeforeStaticPackageChanged;
            if (handler != null) { handler(this, e); }
        }
        internal void OnAfterElementContentChanged(ServiceElementEventArgs e)
        {
            var handler = AfterElementContentChanged;
            if (handler != null) { handler(this, e); }
        }

        #endregion

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new master slide template or stylesheet ID is resolved through Settings, and then
            // the xaml of every element is rebuilt.
            switch (e.PropertyName)
            {
                case "MasterSlideTemplateID":
                    SlideTemplate = Settings.MasterSlideTemplate;
                    RefreshXamlOfElements(delegate(ServiceElement se) { return true; });
                    break;
                case "StylesheetID":
                    Stylesheet = Settings.Stylesheet;
                    RefreshXamlOfElements(delegate(ServiceElement se) { return true; });
                    break;
            }
        }
        private void slideTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// A Foreground change on the text style named "Body" refreshes only elements that have
        /// images. Any other Foreground change, and any LetterCase, Prefix or Suffix change,
        /// refreshes every element.
        /// </summary>
        private void slideTemplate_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Foreground":
                    if (e.Item is RENVATRA.Documents.TextStyle && ((RENVATRA.Documents.TextStyle)e.Item).Name.Equals("Body"))
                    {
                        RefreshXamlOfElements(delegate(ServiceElement se) { return se.HasImages; });
                    }
                    else
                    {
                        RefreshXamlOfElements(delegate(ServiceElement se) { return true; });
                    }
                    break;
                case "LetterCase":
                case "Prefix":
                case "Suffix":
                    RefreshXamlOfElements(delegate(ServiceElement se) { return true; });
                    break;
            }
        }
    }
}
