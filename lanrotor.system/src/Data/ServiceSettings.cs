/*
 * Holds the layout and formatting settings of one service: paper and slide settings, music scaling
 * and stanza layout. It also holds a stylesheet, bulletin format, presentation format and master
 * slide template, each kept as an ID plus a lazily found object. A new instance takes its values
 * from the global preferences between BeginInit and EndInit. Changes are reported through
 * PropertyChanged, including changes inside the nested paper and slide settings. The object
 * serializes itself as XML attributes plus PaperSettings and SlideSettings child objects, and
 * PreLoad and PreSave convert it to and from text.
 */
namespace LANROTOR.Data
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using RENVATRA;
    using RENVATRA.Data;
    using RENVATRA.Documents;
    using RENVATRA.Xml;
    #endregion

    /// <summary>
    /// Represents the settings of a service.
    /// </summary>
    public class ServiceSettings : XmlObjectBase, IEditableFormattingContext
    {
        #region Private Fields
        private PaperSettings paperSettings;
        private SlideSettings slideSettings;
        private Stylesheet stylesheet;
        private ServiceFormat bulletinFormat;
        private ServiceFormat presentationFormat;
        private bool automaticallyScaleMusic = true;
        /// <summary>
        /// The template ID and the cached template object both start as Iron, so
        /// MasterSlideTemplate returns Iron without a lookup until an ID is read or set.
        /// </summary>
        private Guid masterSlideTemplateID = SlideTemplate.Iron.id;
        private double printMusicScale = 1.0;
        private double presentationMusicScale = 1.0;
        private bool oneStanzaPerSystem = false;
        /// <summary>
        /// The three IDs start empty. The constructor replaces them through the Stylesheet,
        /// BulletinFormat and PresentationFormat setters.
        /// </summary>
        private Guid stylesheetID = Guid.Empty;
        private Guid bulletinFormatID = Guid.Empty;
        private Guid presentationFormatID = Guid.Empty;
        private SlideTemplate masterSlideTemplate = SlideTemplate.Iron;
        /// <summary>
        /// True between BeginInit and EndInit, while the defaults are applied; no change is
        /// reported then.
        /// </summary>
        private bool isInitializing;
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new service settings with preferences.
        /// </summary>
        public ServiceSettings()
        {
            Preferences preferences = Globals.Preferences;
            // Until EndInit, the setters still store values and hook handlers, but their change
            // notifications are dropped.
            BeginInit();
            // Paper and slide settings are cloned, so edits made to this service do not reach the
            // preferences' objects. The stylesheet and both formats are assigned as they are, and
            // their IDs are recorded.
            PaperSettings = preferences.PaperSettings.Clone();
            SlideSettings = preferences.SlideSettings.Clone();
            Stylesheet = preferences.Stylesheet;
            BulletinFormat = preferences.BulletinFormat;
            PresentationFormat = preferences.PresentationFormat;
            EndInit();
        }
        #endregion
        #region Public Properties
        public bool AutomaticallyScaleMusic
        {
            get { return automaticallyScaleMusic; }
            // Like the other simple setters, this one raises PropertyChanged only when the value
            // actually differs, so assigning the current value is silent.
            set { if (automaticallyScaleMusic != value) { automaticallyScaleMusic = value; OnPropertyChanged("AutomaticallyScaleMusic"); } }
        }
        public Guid MasterSlideTemplateID
        {
            get { return masterSlideTemplateID; }
            set { if (masterSlideTemplateID != value) { masterSlideTemplateID = value; OnPropertyChanged("MasterSlideTemplateID"); } }
        }
        public double PrintMusicScale
        {
            get { return printMusicScale; }
            set { if (printMusicScale != value) { printMusicScale = value; OnPropertyChanged("PrintMusicScale"); } }
        }
        public PaperSettings PaperSettings
        {
            get { return paperSettings; }
            set
            {
                if (paperSettings != value)
                {
                    // The handler moves from the old object to the new one, so only the current
                    // paper settings forward their changes. Setting null leaves no handler
                    // attached.
                    if (paperSettings != null)
                        paperSettings.PropertyChanged -= paperSettings_PropertyChanged;
                    paperSettings = value;
                    if (paperSettings != null)
                        paperSettings.PropertyChanged += paperSettings_PropertyChanged;
                    OnPropertyChanged("PaperSettings");
                }
            }
        }
        public double PresentationMusicScale
        {
            get { return presentationMusicScale; }
            set { if (presentationMusicScale != value) { presentationMusicScale = value; OnPropertyChanged("PresentationMusicScale"); } }
        }
        public SlideSettings SlideSettings
        {
            get { return slideSettings; }
            set
            {
                if (slideSettings != value)
                {
                    if (slideSettings != null)
                        slideSettings.PropertyChanged -= slideSettings_PropertyChanged;
                    slideSettings = value;
                    if (slideSettings != null)
                        slideSettings.PropertyChanged += slideSettings_PropertyChanged;
                    OnPropertyChanged("SlideSettings");
                }
            }
        }
        public Guid StylesheetID
        {
            get { return stylesheetID; }
            set { if (stylesheetID != value) { stylesheetID = value; OnPropertyChanged("StylesheetID"); } }
        }
        public Guid BulletinFormatID
        {
            get { return bulletinFormatID; }
            set { if (bulletinFormatID != value) { bulletinFormatID = value; OnPropertyChanged("BulletinFormatID"); } }
        }
        public Guid PresentationFormatID
        {
            get { return presentationFormatID; }
            set { if (presentationFormatID != value) { presentationFormatID = value; OnPropertyChanged("PresentationFormatID"); } }
        }
        public bool ConcatenateImages
        {
            // This value is not stored with the service. It reads and writes the global
            // preferences and raises no change event here.
            get { return Globals.Preferences.ConcatenateImages; }
            set { Globals.Preferences.ConcatenateImages = value; }
        }
        public bool OneStanzaPerSystem
        {
            get { return oneStanzaPerSystem; }
            set { if (oneStanzaPerSystem != value) { oneStanzaPerSystem = value; OnPropertyChanged("OneStanzaPerSystem"); } }
        }
        public SlideTemplate MasterSlideTemplate
        {
            get
            {
                // The object is found from its ID on first use, and again after
                // TryReadingAttribute clears the cache. While the cache stays null, every access
                // repeats the lookup.
                if (masterSlideTemplate == null)
                    masterSlideTemplate = Globals.User.SlideTemplates.Find(masterSlideTemplateID);
                return masterSlideTemplate;
            }
            set
            {
                // The object is cached before the ID is set. The ID setter reports a change only
                // when the ID differs, so a different instance with the same ID raises nothing.
                // Null stores Guid.Empty.
                masterSlideTemplate = value;
                MasterSlideTemplateID = value == null ? Guid.Empty : value.id;
            }
        }
        public Stylesheet Stylesheet
        {
            get
            {
                if (stylesheet == null)
                    stylesheet = Globals.User.Stylesheets.Find(stylesheetID);
                return stylesheet;
            }
            set
            {
                stylesheet = value;
                StylesheetID = value == null ? Guid.Empty : value.id;
            }
        }
        public ServiceFormat BulletinFormat
        {
            get
            {
                // Same lazy lookup as MasterSlideTemplate, here in the user's service formats by
                // bulletinFormatID.
                if (bulletinFormat == null)
                    bulletinFormat = Globals.User.ServiceFormats.Find(bulletinFormatID);
                return bulletinFormat;
            }
            set
            {
                bulletinFormat = value;
                BulletinFormatID = value == null ? Guid.Empty : value.id;
            }
        }
        public ServiceFormat PresentationFormat
        {
            get
            {
                if (presentationFormat == null)
                    presentationFormat = Globals.User.ServiceFormats.Find(presentationFormatID);
                return presentationFormat;
            }
            set
            {
                presentationFormat = value;
                PresentationFormatID = value == null ? Guid.Empty : value.id;
            }
        }
        #endregion

        #region IEditableFormattingContext Members
        // The service's own formatting, edited by the bulletin and presentation format dialogs. Each
        // value is a dynamic property, so it is saved with the service; one never set is the
        // preferences' value.
        public ContentType DefaultContentTypeForHymns { get { return GetFormatting("DefaultContentTypeForHymns", Globals.Preferences.DefaultContentTypeForHymns); } set { SetFormatting("DefaultContentTypeForHymns", value); } }
        public ContentType DefaultContentTypeForReadings { get { return GetFormatting("DefaultContentTypeForReadings", Globals.Preferences.DefaultContentTypeForReadings); } set { SetFormatting("DefaultContentTypeForReadings", value); } }
        public ContentType DefaultContentTypeForPropers { get { return GetFormatting("DefaultContentTypeForPropers", Globals.Preferences.DefaultContentTypeForPropers); } set { SetFormatting("DefaultContentTypeForPropers", value); } }
        public ContentType DefaultContentTypeForLiturgies { get { return GetFormatting("DefaultContentTypeForLiturgies", Globals.Preferences.DefaultContentTypeForLiturgies); } set { SetFormatting("DefaultContentTypeForLiturgies", value); } }
        public CaptionNameSource DefaultCaptionNameForHymns { get { return GetFormatting("DefaultCaptionNameForHymns", Globals.Preferences.DefaultCaptionNameForHymns); } set { SetFormatting("DefaultCaptionNameForHymns", value); } }
        public CaptionNameSource DefaultCaptionNameForReadings { get { return GetFormatting("DefaultCaptionNameForReadings", Globals.Preferences.DefaultCaptionNameForReadings); } set { SetFormatting("DefaultCaptionNameForReadings", value); } }
        public CaptionNameSource DefaultCaptionNameForPropers { get { return GetFormatting("DefaultCaptionNameForPropers", Globals.Preferences.DefaultCaptionNameForPropers); } set { SetFormatting("DefaultCaptionNameForPropers", value); } }
        public CaptionNameSource DefaultCaptionNameForLiturgies { get { return GetFormatting("DefaultCaptionNameForLiturgies", Globals.Preferences.DefaultCaptionNameForLiturgies); } set { SetFormatting("DefaultCaptionNameForLiturgies", value); } }
        public bool IncludeChantPointing { get { return GetFormatting("IncludeChantPointing", Globals.Preferences.IncludeChantPointing); } set { SetFormatting("IncludeChantPointing", value); } }
        public bool IncludeHeadings { get { return GetFormatting("IncludeHeadings", Globals.Preferences.IncludeHeadings); } set { SetFormatting("IncludeHeadings", value); } }
        public bool IncludeStanzaNumbers { get { return GetFormatting("IncludeStanzaNumbers", Globals.Preferences.IncludeStanzaNumbers); } set { SetFormatting("IncludeStanzaNumbers", value); } }
        public bool IncludeVerseNumbers { get { return GetFormatting("IncludeVerseNumbers", Globals.Preferences.IncludeVerseNumbers); } set { SetFormatting("IncludeVerseNumbers", value); } }
        public bool IncludeWordsOfChristInRed { get { return GetFormatting("IncludeWordsOfChristInRed", Globals.Preferences.IncludeWordsOfChristInRed); } set { SetFormatting("IncludeWordsOfChristInRed", value); } }
        /// <summary>
        /// Turns a stored string back into a value. A ContentType is stored as its id and found
        /// again through Globals.FindContentType, an enum is parsed by name, and any other type is
        /// parsed as a bool. For example, IncludeHeadings set to false is stored as "False", which
        /// bool.Parse turns back into false.
        /// </summary>
        private T GetFormatting<T>(string name, T preference)
        {
            // With no stored value, the preference is read on every call, so later changes to the
            // preferences still show through.
            if (!ContainsDynamicProperty(name)) return preference;
            string text = GetDynamicProperty(name);
            if (typeof(T) == typeof(ContentType)) return (T)(object)Globals.FindContentType(new Guid(text));
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text) : (T)(object)bool.Parse(text);
        }
        private void SetFormatting(string name, object value)
        {
            // Stores a ContentType's id as a GUID string and any other value as its ToString,
            // matching the forms GetFormatting parses.
            SetDynamicProperty(name, value is ContentType ? ((ContentType)value).id.ToString() : value.ToString());
        }
        #endregion

        #region Public Methods
        public ServiceSettings Clone()
        {
            // The constructor runs first and fills in the values from the preferences. The
            // initializer then overwrites them, writing most fields directly and skipping change
            // events; paper and slide settings go through their properties so handlers move. The
            // cached stylesheet, format and template objects are copied along with their IDs.
            return new ServiceSettings()
            {
                automaticallyScaleMusic = automaticallyScaleMusic,
                masterSlideTemplateID = masterSlideTemplateID,
                masterSlideTemplate = masterSlideTemplate,
                printMusicScale = printMusicScale,
                PaperSettings = paperSettings.Clone(),
                presentationMusicScale = presentationMusicScale,
                oneStanzaPerSystem = oneStanzaPerSystem,
                SlideSettings = slideSettings.Clone(),
                stylesheetID = stylesheetID,
                stylesheet = stylesheet,
                bulletinFormatID = bulletinFormatID,
                bulletinFormat = bulletinFormat,
                presentationFormatID = presentationFormatID,
                presentationFormat = presentationFormat
            };
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Parses settings from XML text. When the parser returns null, fresh settings built from
        /// the preferences are returned instead, so the result is never null.
        /// </summary>
        public static ServiceSettings PreLoad(string value)
        {
            ServiceSettings settings = XmlObjectSerializer.ParseObject<ServiceSettings>(value, null);
            if (settings == null)
                settings = new ServiceSettings();
            return settings;
        }
        public static string PreSave(ServiceSettings value)
        {
            // The inverse of PreLoad: writes the attributes from ToAttributes and the child
            // objects named in Properties.
            return XmlObjectSerializer.WriteObject(value);
        }
        #endregion

        #region XmlObjectBase Members
        protected override XmlAttributeCollection ToAttributes()
        {
            var attributes = base.ToAttributes();

            // Values equal to their defaults (true, 1.0, false) are left out. A missing attribute
            // keeps the field's initial value on reading. GUIDs are always written, even when they
            // are Guid.Empty.
            attributes.AddAttributeIf("AutomaticallyScaleMusic", automaticallyScaleMusic.ToString(), !automaticallyScaleMusic);
            attributes.AddAttribute("MasterSlideTemplateID", masterSlideTemplateID);
            attributes.AddAttributeIf("PrintMusicScale", printMusicScale, printMusicScale != 1.0);
            attributes.AddAttributeIf("PresentationMusicScale", presentationMusicScale, presentationMusicScale != 1.0);
            attributes.AddAttributeIf("OneStanzaPerSystem", oneStanzaPerSystem.ToString(), oneStanzaPerSystem);
            attributes.AddAttribute("StylesheetID", stylesheetID);
            attributes.AddAttribute("BulletinFormatID", bulletinFormatID);
            attributes.AddAttribute("PresentationFormatID", presentationFormatID);

            return attributes;
        }
        protected override bool TryReadingAttribute(XmlAttribute attribute)
        {
            // Returns true when the attribute was recognised and parsed. A GUID that fails to
            // parse breaks out of the switch, and the method returns false. A GUID that parses
            // clears the matching cached object, so its getter looks it up again from the new ID.
            switch (attribute.Name)
            {
                case "AutomaticallyScaleMusic": return attribute.TryParseBoolean(ref automaticallyScaleMusic);
                case "MasterSlideTemplateID": if (attribute.TryParseGuid(ref masterSlideTemplateID)) { masterSlideTemplate = null; return true; } break;
                case "PrintMusicScale": return attribute.TryParseDouble(ref printMusicScale);
                case "PresentationMusicScale": return attribute.TryParseDouble(ref presentationMusicScale);
                case "OneStanzaPerSystem": return attribute.TryParseBoolean(ref oneStanzaPerSystem);
                case "StylesheetID": if (attribute.TryParseGuid(ref stylesheetID)) { stylesheet = null; return true; } break;
                case "BulletinFormatID": if (attribute.TryParseGuid(ref bulletinFormatID)) { bulletinFormat = null; return true; } break;
                case "PresentationFormatID": if (attribute.TryParseGuid(ref presentationFormatID)) { presentationFormat = null; return true; } break;
                // ToAttributes never writes SlideSize. When the attribute is present, it is
                // converted by DataUtilities.PreLoadSize and stored on the current slide settings
                // object.
                case "SlideSize": slideSettings.Size = RENVATRA.Data.DataUtilities.PreLoadSize(attribute.Value);  return true;
                default: return base.TryReadingAttribute(attribute);
            }
            return false;
        }
        /// <summary>
        /// Names the two nested objects, so the serializer writes and reads them as child objects
        /// through GetProperty and TrySettingProperty.
        /// </summary>
        protected override List<string> Properties
        {
            get
            {
                var list = base.Properties;
                list.Add("PaperSettings");
                list.Add("SlideSettings");
                return list;
            }
        }
        protected override IXmlObject GetProperty(string name)
        {
            switch (name)
            {
                case "PaperSettings": return paperSettings;
                case "SlideSettings": return slideSettings;
            }
            return base.GetProperty(name);
        }
        protected override bool TrySettingProperty(string name, string typeName, object context, out IXmlObject o)
        {
            switch (name)
            {
                case "PaperSettings":
                    if (typeName.Equals("PaperSettings"))
                    {
                        // The new object is assigned through the property, so the change handler
                        // moves to it, and it is returned in o for the serializer to fill. A
                        // mismatched type name falls through to the base.
                        o = PaperSettings = new PaperSettings();
                        return true;
                    }
                    break;
                case "SlideSettings":
                    if (typeName.Equals("SlideSettings"))
                    {
                        o = SlideSettings = new SlideSettings();
                        return true;
                    }
                    break;
            }
            return base.TrySettingProperty(name, typeName, context, out o);
        }
        #endregion
        /// <summary>
        /// BeginInit and EndInit only set and clear isInitializing. They do not count nesting, so
        /// one EndInit ends the suppression however many BeginInit calls preceded it.
        /// </summary>
        private void BeginInit()
        {
            isInitializing = true;
        }

        private void EndInit()
        {
            isInitializing = false;
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications that reach this override are dropped while isInitializing is set.
            if (!isInitializing)
                base.OnPropertyChanged(e);
        }
        #region Event Handlers
        /// <summary>
        /// Any change inside the paper settings is reported as a change of the whole PaperSettings
        /// property, so listeners need to watch only this object.
        /// </summary>
        private void paperSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("PaperSettings");
        }

        private void slideSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The same forwarding, for changes inside the slide settings.
            OnPropertyChanged("SlideSettings");
        }

        #endregion
    }
}
