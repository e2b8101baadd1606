/*
 * Application settings kept in an ini file through the inherited Ini object, mostly one property
 * per key that reads or writes the file on each access. Some settings are cached in fields after
 * their first read: the service formats, stylesheet, slide template, content types and
 * AutoRemoveElements. Most of these are resolved from stored Guids through Globals and fall back
 * to built-in defaults. The license expiration dates are decoded from the stored license number
 * and key, and are cached until that key is replaced. Writes can be grouped with BeginChanges,
 * then kept with Save or CommitChanges or dropped with Revert or RevertChanges.
 */
using System;
using System.Windows;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using RENVATRA.IO;
using LANROTOR.Data;
using LANROTOR.Data.Search;
using LANROTOR.UnlockWebServices;

namespace LANROTOR
{
	public sealed class Preferences : RenvatraDatabaseAppPreferences, IProxySettings, IEditableFormattingContext
	{
		/// <summary>
		/// Records the first run only once. When no day count is stored yet, today is saved as
		/// whole days since DateTime's year 1, the form FirstRun reads back. Later instances find
		/// the count set and leave it alone.
		/// </summary>
		public Preferences()
		{
			if (FirstRun == null)
			{
				// Dividing Ticks by TicksPerDay drops the time of day and leaves a day count that
				// fits in an int.
				int t = Convert.ToInt32(DateTime.Today.Ticks / TimeSpan.TicksPerDay);
				Ini.SetInt32("Program", "FirstRun", t);
			}
		}

		/// <summary>
		/// Turns the stored day count back into midnight of that day. A stored 0 means no first run
		/// was recorded and gives null; a stored 1, for example, gives the second day of year 1.
		/// </summary>
		public DateTime? FirstRun
		{
			get
			{
				int t = Ini.GetInt32("Program", "FirstRun");
				if (t == 0)
					return null;
				return new DateTime(t * TimeSpan.TicksPerDay);
			}
		}

		#region General
		public bool AutoDialModem
		{
			get { return Ini.GetBool("General", "AutoDialModem"); }
			set { Ini.SetBool("General", "AutoDialModem", value); }
		}

		/// <summary>
		/// Cache for AutoRemoveElements. It stays null until the first read loads it from the ini
		/// file, and the setter updates the cache and the file together.
		/// </summary>
		private bool? autoRemoveElements;
		public bool AutoRemoveElements
		{
			get { if (autoRemoveElements == null) autoRemoveElements = Ini.GetBool("General", "AutoRemoveElements"); return autoRemoveElements.Value; }
			set { autoRemoveElements = value; Ini.SetBool("General", "AutoRemoveElements", value); }
		}

		public bool AutoReports
		{
			get { return Ini.GetBool("General", "AutoReports"); }
			set { Ini.SetBool("General", "AutoReports", value); }
		}

		public bool AutoUpdates
		{
			get { return Ini.GetBool("General", "AutoUpdates"); }
			set { Ini.SetBool("General", "AutoUpdates", value); }
		}

		public bool CleanupOnExit
		{
			get { return Ini.GetBool("General", "CleanupOnExit"); }
			set { Ini.SetBool("General", "CleanupOnExit", value); }
		}

		public bool ConfirmDeleteElements
		{
			get { return Ini.GetBool("General", "ConfirmDeleteElements"); }
			set { Ini.SetBool("General", "ConfirmDeleteElements", value); }
		}

		/// <summary>
		/// Held as a day count in the same form as FirstRun; the TimeSince notification properties
		/// below read it back.
		/// </summary>
		public int DayOfLastHymnNotification
		{
			get { return Ini.GetInt32("General", "DayOfLastLiturgyNotification"); }
			set { Ini.SetInt32("General", "DayOfLastLiturgyNotification", value); }
		}

		public int DayOfLastLiturgyNotification
		{
			get { return Ini.GetInt32("General", "DayOfLastHymnNotification"); }
			set { Ini.SetInt32("General", "DayOfLastHymnNotification", value); }
		}

		/// <summary>
		/// Cache behind the Stylesheet property; null means it has not been looked up yet.
		/// </summary>
		private Stylesheet stylesheet;

		/// <summary>
		/// Nothing is cached here. Each read converts the stored strings through
		/// Globals.PreLoadLicenses, and each write converts the array back through
		/// Globals.PreSaveLicenses.
		/// </summary>
		public MusicLicense[] MusicLicenses
		{
			get { return Globals.PreLoadLicenses(Ini.GetMultiString("General", "MusicLicenses")); }
			set { Ini.SetMultiString("General", "MusicLicenses", Globals.PreSaveLicenses(value)); }
		}

		public bool ShowHymnNumbersInResults
		{
			get { return Ini.GetBool("General", "ShowHymnNumbersInResults"); }
			set { Ini.SetBool("General", "ShowHymnNumbersInResults", value); }
		}

		public string StartupPage
		{
			get { return Ini.GetString("General", "StartupPage", "Home"); }
			set { Ini.SetString("General", "StartupPage", value); }
		}

		/// <summary>
		/// How far back the usage statistics reach.
		/// </summary>
		public StatisticsRange StatisticsRange
		{
			get { return Ini.GetEnum("General", "StatisticsRange", StatisticsRange.OneYear); }
			set { Ini.SetEnum("General", "StatisticsRange", value); }
		}

		/// <summary>
		/// Whether the updater offers beta releases of the program; kept in the updater's own
		/// ini file, in the entry whose executable is this program, where the updater reads it.
		/// Without that entry (the updater does not update this program) nothing is kept.
		/// </summary>
		public bool GimmeBetas
		{
			get { RenvatraApplicationUpdatePreferences app = UpdaterEntry; return app != null && app.GimmeBetas; }
			set { RenvatraApplicationUpdatePreferences app = UpdaterEntry; if (app != null) app.GimmeBetas = value; }
		}

		/// <summary>
		/// Opens a new IniFile on the updater's ini path on every access, so each read and each
		/// write of GimmeBetas acts on a fresh instance. ForExecutable then picks the entry that
		/// matches this program's executable name.
		/// </summary>
		private static RenvatraApplicationUpdatePreferences UpdaterEntry
		{
			get
			{
				string path = AppUtilities.GetAppIniPath(RenvatraApplicationUpdatePreferences.RENVATRA_UPDATE_DISPLAY_NAME, RenvatraApplicationUpdatePreferences.RENVATRA_UPDATE_EXECUTABLE_NAME);
				return RenvatraApplicationUpdatePreferences.ForExecutable(new IniFile(path), AppUtilities.ExecutableName);
			}
		}

		public bool UseAnimation
		{
			get { return Ini.GetBool("General", "UseAnimation", true); }
			set { Ini.SetBool("General", "UseAnimation", value); }
		}

		public bool WarnBeforeExportingToDocx
		{
			get { return Ini.GetBool("General", "WarnBeforeExportingToDocx", true); }
			set { Ini.SetBool("General", "WarnBeforeExportingToDocx", value); }
		}

		public bool WarnBeforeDeletingService
		{
			get { return Ini.GetBool("General", "WarnBeforeDeletingService", true); }
			set { Ini.SetBool("General", "WarnBeforeDeletingService", value); }
		}

		public bool WarnBeforeDeletingServiceElement
		{
			get { return Ini.GetBool("General", "WarnBeforeDeletingServiceElement", true); }
			set { Ini.SetBool("General", "WarnBeforeDeletingServiceElement", value); }
		}

		/// <summary>
		/// The property name and the ini key differ here, as they do for several settings below.
		/// The key is what stored files contain, so renaming it would lose values already saved.
		/// </summary>
		public bool WarnBeforeReplacingLiturgy
		{
			get { return Ini.GetBool("General", "ShowSelectLiturgyWarning", true); }
			set { Ini.SetBool("General", "ShowSelectLiturgyWarning", value); }
		}

		public bool WarnBeforeExportingTitleOfElectronicOnlyHymns
		{
			get { return Ini.GetBool("General", "CheckForElectronicOnlyHymns"); }
			set { Ini.SetBool("General", "CheckForElectronicOnlyHymns", value); }
		}

		/// <summary>
		/// Kept as a whole percentage. The setter truncates, so 125.7 is saved and read back as
		/// 125, and a missing key reads as 100.
		/// </summary>
		public double Zoom
		{
			get { return Ini.GetInt32("General", "Zoom", 100); }
			set { Ini.SetInt32("General", "Zoom", (int)value); }
		}

		/// <summary>
		/// Kept only in memory: each new Preferences starts at Everything, and the value is never
		/// written to the ini file.
		/// </summary>
		private SearchRecordsetFilter filter = SearchRecordsetFilter.Everything;
		public SearchRecordsetFilter SearchFilter
		{
			get { return filter; }
			set { filter = value; }
		}

		public SearchSort SearchSort
		{
			get { return Ini.GetEnum<SearchSort>("General", "SearchSort", SearchSort.Alphabetically); }
			set { Ini.SetEnum<SearchSort>("General", "SearchSort", value); }
		}
		#endregion

		#region Files

		public string FileExtensionForCPS
		{
			get { return Ini.GetString("General", "FileExtensionForCPS", "doc"); }
			set { Ini.SetString("General", "FileExtensionForCPS", value); }
		}

		public string FileExtensionForPrint
		{
			get { return Ini.GetString("General", "FileExtensionForPrint", "doc"); }
			set { Ini.SetString("General", "FileExtensionForPrint", value); }
		}

		public string FileExtensionForPresentation
		{
			get { return Ini.GetString("General", "FileExtensionForPresentation", "pptx"); }
			set { Ini.SetString("General", "FileExtensionForPresentation", value); }
		}
		#endregion

		#region Formatting
		public bool ConcatenateImages
		{
			get { return Ini.GetBool("Formatting", "ConcatenateImages", true); }
			set { Ini.SetBool("Formatting", "ConcatenateImages", value); }
		}

		/// <summary>
		/// Fixed at false; assignments are ignored and nothing is stored.
		/// </summary>
		public bool OneStanzaPerSystem
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// Parsed from an XML string on every read, and replaced by a new default object when
		/// parsing gives null. Edits to the returned object reach the file only when the object is
		/// assigned back through the setter. SlideSettings below works the same way.
		/// </summary>
		public PaperSettings PaperSettings
		{
			get
			{
				PaperSettings t = XmlObjectSerializer.ParseObject<PaperSettings>(Ini.GetString("Formatting", "PaperSettings"), null);
				if (t == null)
					t = new PaperSettings();
				return t;
			}
			set { Ini.SetString("Formatting", "PaperSettings", XmlObjectSerializer.WriteObject(value)); }
		}

		public SlideSettings SlideSettings
		{
			get
			{
				SlideSettings t = XmlObjectSerializer.ParseObject<SlideSettings>(Ini.GetString("Formatting", "SlideSettings"), null);
				if (t == null)
					t = new SlideSettings();
				return t;
			}
			set { Ini.SetString("Formatting", "SlideSettings", XmlObjectSerializer.WriteObject(value)); }
		}

		#endregion

		#region Documents
		public double BulletinMaxDPI
		{
			get { return Ini.GetDouble("Formatting", "BulletinMaxDPI", 300); }
			set { Ini.SetDouble("Formatting", "BulletinMaxDPI", value); }
		}

		public double SlideMaxDPI
		{
			get { return Ini.GetDouble("Formatting", "SlideMaxDPI", 300); }
			set { Ini.SetDouble("Formatting", "SlideMaxDPI", value); }
		}

		public bool OneStanzaPerSlide
		{
			get { return Ini.GetBool("Formatting", "OneStanzaPerSlide", true); }
			set { Ini.SetBool("Formatting", "OneStanzaPerSlide", value); }
		}

		public bool OneVersePerSlide
		{
			get { return Ini.GetBool("Formatting", "OneVersePerSlide", false); }
			set { Ini.SetBool("Formatting", "OneVersePerSlide", value); }
		}

		/// <summary>
		/// Resolved once and then cached. The stored Guid, which defaults to
		/// ServiceFormat.Default's id, is looked up in the loaded modules, and
		/// ServiceFormat.Default is used when no module has it. The setter replaces the cache and
		/// writes Guid.Empty for null, so after a null assignment the next read looks the id up
		/// again.
		/// </summary>
		public ServiceFormat BulletinFormat
		{
			get
			{
				if (bulletinFormat == null)
				{
					Guid id = Ini.GetGuid("Formatting", "BulletinFormat", ServiceFormat.Default.id);
					bulletinFormat = Globals.Modules.FindServiceFormat(id);
					if (bulletinFormat == null)
						bulletinFormat = ServiceFormat.Default;
				}
				return bulletinFormat;
			}
			set
			{
				bulletinFormat = value;
				Ini.SetGuid("Formatting", "BulletinFormat", value == null ? Guid.Empty : value.id);
			}
		}
		#endregion

		#region Presentations
		/// <summary>
		/// Same lookup, fallback and caching as BulletinFormat, under its own key.
		/// </summary>
		public ServiceFormat PresentationFormat
		{
			get
			{
				if (presentationFormat == null)
				{
					Guid id = Ini.GetGuid("Formatting", "PresentationFormat", ServiceFormat.Default.id);
					presentationFormat = Globals.Modules.FindServiceFormat(id);
					if (presentationFormat == null)
						presentationFormat = ServiceFormat.Default;
				}
				return presentationFormat;
			}
			set
			{
				presentationFormat = value;
				Ini.SetGuid("Formatting", "PresentationFormat", value == null ? Guid.Empty : value.id);
			}
		}

		/// <summary>
		/// Same cached lookup as the formats, with Stylesheet.UIDefault used when no module has the
		/// stored id.
		/// </summary>
		public Stylesheet Stylesheet
		{
			get
			{
				if (stylesheet == null)
				{
					Guid id = Ini.GetGuid("Formatting", "Stylesheet", Stylesheet.UIDefault.id);
					stylesheet = Globals.Modules.FindStylesheet(id);
					if (stylesheet == null)
						stylesheet = Stylesheet.UIDefault;
				}
				return stylesheet;
			}
			set
			{
				stylesheet = value;
				Ini.SetGuid("Formatting", "Stylesheet", value == null ? Guid.Empty : value.id);
			}
		}
		#endregion

		#region Slides
		private SlideTemplate slideTemplate;
		public SlideTemplate SlideTemplate
		{
			get
			{
				if (slideTemplate == null)
				{
					Guid id = Ini.GetGuid("Formatting", "SlideTemplate", SlideTemplate.Basic.id);
					slideTemplate = Globals.Modules.FindSlideTemplate(id);
					if (slideTemplate == null)
						slideTemplate = SlideTemplate.Basic;
				}
				return slideTemplate;
			}
			set
			{
				slideTemplate = value;
				// Unlike the other setters, null stores Basic's id rather than Guid.Empty, so the
				// next read resolves Basic's id.
				Ini.SetGuid("Formatting", "SlideTemplate", value == null ? SlideTemplate.Basic.id : value.id);
			}
		}
		#endregion

		#region Scripture
		public bool ShowSummariesOfReadings
		{
			get { return Ini.GetBool("Scripture", "ShowSummariesOfReadings", true); }
			set { Ini.SetBool("Scripture", "ShowSummariesOfReadings", value); }
		}
		#endregion

		#region User
		/// <summary>
		/// Caches behind BulletinFormat and PresentationFormat; null means not looked up yet.
		/// </summary>
		private ServiceFormat bulletinFormat;
		private ServiceFormat presentationFormat;
		#endregion

		#region Activation
		/// <summary>
		/// A three-state value kept as a string. bool.ToString gives "True" or "False", which the
		/// getter maps back, and null is written as "Null". Any other stored text reads as null.
		/// </summary>
		public bool? AcceptedHymnLicenseEula
		{
			get
			{
				string value = Ini.GetString("Activation", "AcceptedHymnLicenseEula", "Null");
				switch (value)
				{
					case "True": return true;
					case "False": return false;
					default: return null;
				}
			}
			set { Ini.SetString("Activation", "AcceptedHymnLicenseEula", value == null ? "Null" : value.Value.ToString()); }
		}
		
		/// <summary>
		/// A value that ParseEnum cannot read falls back to Demo, which is also the default when
		/// the key is missing.
		/// </summary>
		public LANROTOREdition2 Edition
		{
			get
			{
				string value = Ini.GetString("Activation", "Edition", LANROTOREdition2.Demo.ToString());
				return DataUtilities.ParseEnum<LANROTOREdition2>(value, LANROTOREdition2.Demo);
			}
			set { Ini.SetString("Activation", "Edition", value.ToString()); }
		}

		/// <summary>
		/// The customer number the activation service and the usage reports identify the user
		/// by; empty until the user enters one.
		/// </summary>
		public string CustomerNumber
		{
			get { return Ini.GetString("Activation", "CustomerNumber"); }
			set { Ini.SetString("Activation", "CustomerNumber", value ?? ""); }
		}

		/// <summary>
		/// Null is written as an empty string. HymnLicenseNumber below does the same.
		/// </summary>
		public string LiturgyLicenseNumber
		{
			get { return Ini.GetString("Activation", "LiturgyLicenseNumber"); }
			set
			{
				if (value == null)
					value = "";
				Ini.SetString("Activation", "LiturgyLicenseNumber", value);
			}
		}

		public string HymnLicenseNumber
		{
			get { return Ini.GetString("Activation", "HymnLicenseNumber"); }
			set
			{
				if (value == null)
					value = "";
				Ini.SetString("Activation", "HymnLicenseNumber", value);
			}
		}

		/// <summary>
		/// A key that Globals.IsKeyValid rejects is stored as an empty string. The cached
		/// expiration is cleared so the next LiturgyLicenseExpiration read decodes the new key.
		/// HymnLicenseKey follows the same steps for the hymn license.
		/// </summary>
		public string LiturgyLicenseKey
		{
			get { return Ini.GetString("Activation", "LiturgyLicenseKey"); }
			set
			{
				if (!Globals.IsKeyValid(value))
					value = "";
				Ini.SetString("Activation", "LiturgyLicenseKey", value);
				liturgyLicenseExpiration = null;
			}
		}

		public string HymnLicenseKey
		{
			get { return Ini.GetString("Activation", "HymnLicenseKey"); }
			set
			{
				if (!Globals.IsKeyValid(value))
					value = "";
				Ini.SetString("Activation", "HymnLicenseKey", value);
				hymnLicenseExpiration = null;
			}
		}

		/// <summary>
		/// Needs the Congregation edition and a license number that parses to a positive integer.
		/// An empty or non-numeric number leaves x at 0 and fails.
		/// </summary>
		public bool OwnsLiturgyLicense
		{
			get
			{
				int x = 0;
				int.TryParse(LiturgyLicenseNumber, out x);
				return Edition == LANROTOREdition2.Congregation && x > 0;
			}
		}

		/// <summary>
		/// Also needs the Congregation edition, but here zero is accepted: an empty number keeps x
		/// at -1 and fails, while "0" passes.
		/// </summary>
		public bool OwnsHymnLicense
		{
			get
			{
				int x = -1;
				if (!string.IsNullOrEmpty(HymnLicenseNumber))
					int.TryParse(HymnLicenseNumber, out x);
				return Edition == LANROTOREdition2.Congregation && x >= 0;
			}
		}

		/// <summary>
		/// Cache for LiturgyLicenseExpiration. It is null until the first decode and is reset
		/// whenever LiturgyLicenseKey is set.
		/// </summary>
		public DateTime? liturgyLicenseExpiration;
		/// <summary>
		/// Decodes once and caches the result. DecodeKey's return value is not checked, so a key
		/// that does not decode yields DateTime(0), the first day of year 1, as the expiration.
		/// </summary>
		public DateTime LiturgyLicenseExpiration
		{
			get
			{
				if (liturgyLicenseExpiration == null)
				{
					DateTime t;
					DecodeKey(LiturgyLicenseNumber, LiturgyLicenseKey, out t);
					liturgyLicenseExpiration = t;
				}
				return liturgyLicenseExpiration.Value;
			}
		}

		public DateTime? hymnLicenseExpiration;
		public DateTime HymnLicenseExpiration
		{
			get
			{
				if (hymnLicenseExpiration == null)
				{
					DateTime t;
					DecodeKey(HymnLicenseNumber, HymnLicenseKey, out t);
					hymnLicenseExpiration = t;
				}
				return hymnLicenseExpiration.Value;
			}
		}

		/// <summary>
		/// Measured from the report queue's last report when there is one with nonzero ticks, and
		/// from FirstRun otherwise. FirstRun.Value depends on the constructor having stored the
		/// first-run day.
		/// </summary>
		public TimeSpan TimeSinceLastReport
		{
			get
			{
				ReportQueue log = Globals.User.ReportQueue;
				long lastReport = FirstRun.Value.Ticks;
				if (log != null && log.LastReport.Ticks > 0)
					lastReport = log.LastReport.Ticks;
				return new TimeSpan(DateTime.Now.Ticks - lastReport);
			}
		}

		public TimeSpan TimeSinceLastLiturgyNotification
		{
			// Today minus the stored day count. A stored 0 gives the whole span since year 1, so
			// it reads as a very long time since the last notification.
			get { return new TimeSpan(DateTime.Today.Ticks - (DayOfLastLiturgyNotification * TimeSpan.TicksPerDay)); }
		}

		public TimeSpan TimeSinceLastHymnNotification
		{
			get { return new TimeSpan(DateTime.Today.Ticks - (DayOfLastHymnNotification * TimeSpan.TicksPerDay)); }
		}

		/// <summary>
		/// Turns an eight-character key into a date with the help of the license number. Each key
		/// character's position in the key alphabet, minus the matching digit of the license
		/// number, becomes one character of a yyyymmdd string. It returns false, with expiration
		/// left at DateTime(0), when the number fails validation, the key is not eight characters
		/// long, a character is missing from the alphabet, or a date part does not parse.
		/// </summary>
		private static bool DecodeKey(string licenseNumber, string code, out DateTime expiration)
		{
			expiration = new DateTime(0);

			code = code.ToUpper();

			if (!Globals.IsLicenseNumberValid(licenseNumber))
				return false;

			if (code.Length != 8)
				return false;

			// The eight characters after the first one give the digit for each key position.
			licenseNumber = licenseNumber.Substring(1, 8);

			Char[] yyyymmdd = new char[8];
			int i;
			string key = "LICENSE_KEY_ALPHABET";

			for (int x = 0; x < 8; x++)
			{
				i = key.IndexOf(code[x]);
				if (i == -1) return false;
				// For example, a key character at alphabet index 9 paired with license digit 2
				// gives the character '7'.
				yyyymmdd[x] = (Char)(i - (licenseNumber[x] - '0') + '0');
			}

			string strYear, strMonth, strDay;

			strYear = new string(yyyymmdd, 0, 4);
			strMonth = new string(yyyymmdd, 4, 2);
			strDay = new string(yyyymmdd, 6, 2);

			int year, month, day;

			if (!int.TryParse(strYear, out year)) return false;
			if (!int.TryParse(strMonth, out month)) return false;
			if (!int.TryParse(strDay, out day)) return false;
			// DateTime's constructor throws, rather than this method returning false, when the
			// parsed parts form no real date, such as month 13.
			expiration = new DateTime(year, month, day);
			return true;
		}
		#endregion

		#region Location
		/// <summary>
		/// Looks up the stored Guid among the user's locations. If it is not found, the first
		/// location is used, and null comes back only when the user has no locations.
		/// </summary>
		public Location DefaultLocation
		{
			get
			{
				Guid id = Ini.GetGuid("General", "DefaultLocation", Guid.Empty);
				Location l = Globals.User.Locations.Find(id);
				if (l == null && Globals.User.Locations.Count > 0)
					l = Globals.User.Locations[0];
				return l;
			}
			set
			{
				Guid id = (value == null) ? Guid.Empty : value.id;
				Ini.SetGuid("General", "DefaultLocation", id);
			}
		}
		#endregion

		public PrintTextStylesheet PrintTextStylesheet
		{
			get { return this.Stylesheet.Values; }
		}

		/// <summary>
		/// PrintTextStylesheet is derived from Stylesheet.Values. A Stylesheet change notice is
		/// therefore followed by one for PrintTextStylesheet, so bindings to either property
		/// refresh.
		/// </summary>
		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.PropertyName.Equals("Stylesheet"))
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("PrintTextStylesheet"));
		}

		#region MediaLibrary - Ini only
		/// <summary>
		/// Caption sources default by kind: hymns to PackageName, and liturgies, propers and
		/// readings to ElementName.
		/// </summary>
		public CaptionNameSource DefaultCaptionNameForHymns
		{
			get { return Ini.GetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForHymns", CaptionNameSource.PackageName); }
			set { Ini.SetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForHymns", value); }
		}

		public CaptionNameSource DefaultCaptionNameForLiturgies
		{
			get { return Ini.GetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForLiturgies", CaptionNameSource.ElementName); }
			set { Ini.SetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForLiturgies", value); }
		}

		public CaptionNameSource DefaultCaptionNameForPropers
		{
			get { return Ini.GetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForPropers", CaptionNameSource.ElementName); }
			set { Ini.SetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForPropers", value); }
		}

		public CaptionNameSource DefaultCaptionNameForReadings
		{
			get { return Ini.GetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForReadings", CaptionNameSource.ElementName); }
			set { Ini.SetEnum<CaptionNameSource>("Formatting", "DefaultCaptionNameForReadings", value); }
		}

		private ContentType defaultContentTypeForHymns;

		/// <summary>
		/// Cached lookup of the stored content type id, which defaults to ContentType.Text's id.
		/// Unlike the formats there is no fallback: if Globals.FindContentType gives null, the
		/// property returns null and looks up again on the next read. The three properties below
		/// follow the same pattern with their own keys.
		/// </summary>
		public ContentType DefaultContentTypeForHymns
		{
			get
			{
				if (defaultContentTypeForHymns == null)
				{
					Guid id = Ini.GetGuid("Formatting", "DefaultContentTypeForHymns", ContentType.Text.id);
					defaultContentTypeForHymns = Globals.FindContentType(id);
				}
				return defaultContentTypeForHymns;
			}
			set { defaultContentTypeForHymns = value; Ini.SetGuid("Formatting", "DefaultContentTypeForHymns", value == null ? Guid.Empty : value.id); }
		}

		private ContentType defaultContentTypeForLiturgies;

		public ContentType DefaultContentTypeForLiturgies
		{
			get
			{
				if (defaultContentTypeForLiturgies == null)
				{
					Guid id = Ini.GetGuid("Formatting", "DefaultContentTypeForLiturgies", ContentType.Text.id);
					defaultContentTypeForLiturgies = Globals.FindContentType(id);
				}
				return defaultContentTypeForLiturgies;
			}
			set { defaultContentTypeForLiturgies = value; Ini.SetGuid("Formatting", "DefaultContentTypeForLiturgies", value == null ? Guid.Empty : value.id); }
		}

		private ContentType defaultContentTypeForPropers;

		public ContentType DefaultContentTypeForPropers
		{
			get
			{
				if (defaultContentTypeForPropers == null)
				{
					Guid id = Ini.GetGuid("Formatting", "DefaultContentTypeForPropers", ContentType.Text.id);
					defaultContentTypeForPropers = Globals.FindContentType(id);
				}
				return defaultContentTypeForPropers;
			}
			set { defaultContentTypeForPropers = value; Ini.SetGuid("Formatting", "DefaultContentTypeForPropers", value == null ? Guid.Empty : value.id); }
		}

		private ContentType defaultContentTypeForReadings;

		public ContentType DefaultContentTypeForReadings
		{
			get
			{
				if (defaultContentTypeForReadings == null)
				{
					Guid id = Ini.GetGuid("Formatting", "DefaultContentTypeForReadings", ContentType.Text.id);
					defaultContentTypeForReadings = Globals.FindContentType(id);
				}
				return defaultContentTypeForReadings;
			}
			set { defaultContentTypeForReadings = value; Ini.SetGuid("Formatting", "DefaultContentTypeForReadings", value == null ? Guid.Empty : value.id); }
		}

		/// <summary>
		/// Several of these flags are kept in the Scripture or General sections under keys that
		/// differ from the property names, such as ShowChantLines for IncludeChantPointing.
		/// </summary>
		internal bool IncludeAntiphon
		{
			get { return Ini.GetBool("Formatting", "IncludeAntiphon", true); }
			set { Ini.SetBool("Formatting", "IncludeAntiphon", value); }
		}

		public bool IncludeChantPointing
		{
			get { return Ini.GetBool("Scripture", "ShowChantLines", true); }
			set { Ini.SetBool("Scripture", "ShowChantLines", value); }
		}

		internal bool IncludeContext
		{
			get { return Ini.GetBool("Formatting", "IncludeContext", false); }
			set { Ini.SetBool("Formatting", "IncludeContext", value); }
		}

		internal bool IncludeGloriaPatri
		{
			get { return Ini.GetBool("Scripture", "UseGloriaPatri", true); }
			set { Ini.SetBool("Scripture", "UseGloriaPatri", value); }
		}

		public bool IncludeHeadings
		{
			get { return Ini.GetBool("Scripture", "ShowHeadingsInScripture", false); }
			set { Ini.SetBool("Scripture", "ShowHeadingsInScripture", value); }
		}

		internal bool IncludeSelahs
		{
			get { return Ini.GetBool("Formatting", "IncludeSelahs", false); }
			set { Ini.SetBool("Formatting", "IncludeSelahs", value); }
		}

		public bool IncludeStanzaNumbers
		{
			get { return Ini.GetBool("General", "ShowStanzaNumbers", true); }
			set { Ini.SetBool("General", "ShowStanzaNumbers", value); }
		}

		public bool IncludeVerseNumbers
		{
			get { return Ini.GetBool("Scripture", "ShowVerseNumbers", false); }
			set { Ini.SetBool("Scripture", "ShowVerseNumbers", value); }
		}

		public bool IncludeWordsOfChristInRed
		{
			get { return Ini.GetBool("Formatting", "IncludeWordsOfChristInRed", false); }
			set { Ini.SetBool("Formatting", "IncludeWordsOfChristInRed", value); }
		}
		#endregion

		/// <summary>
		/// The congregation's name, entered in the setup wizard.
		/// </summary>
		public string CongregationName
		{
			get { return Ini.GetString("General", "CongregationName"); }
			set { Ini.SetString("General", "CongregationName", value ?? ""); }
		}

		/// <summary>
		/// Writes the changes of an open change block to the ini file; changes made outside a
		/// block are already written.
		/// </summary>
		public void Save()
		{
			Ini.CommitChanges();
		}

		/// <summary>
		/// Rereads the ini file, dropping the changes not yet written.
		/// </summary>
		public void Revert()
		{
			Ini.RevertChanges();
		}

		#region IProxySettings
		public bool ProxyUseProxy
		{
			get { return Ini.GetBool("Proxy", "UseProxy"); }
			set { Ini.SetBool("Proxy", "UseProxy", value); }
		}

		public string ProxyHost
		{
			get { return Ini.GetString("Proxy", "Host"); }
			set { Ini.SetString("Proxy", "Host", value); }
		}

		/// <summary>
		/// A missing key reads as port 80.
		/// </summary>
		public int ProxyPort
		{
			get { return Ini.GetInt32("Proxy", "Port", 80); }
			set { Ini.SetInt32("Proxy", "Port", value); }
		}

		public bool ProxyLogin
		{
			get { return Ini.GetBool("Proxy", "Login"); }
			set { Ini.SetBool("Proxy", "Login", value); }
		}

		public string ProxyUsername
		{
			get { return Ini.GetString("Proxy", "Username"); }
			set { Ini.SetString("Proxy", "Username", value); }
		}

		public string ProxyPassword
		{
			get { return Ini.GetString("Proxy", "Password"); }
			set { Ini.SetString("Proxy", "Password", value); }
		}

		public string[] ProxyBypassList
		{
			// A missing key reads as an empty array.
			get { return Ini.GetMultiString("Proxy", "BypassList", new string[0]); }
			set { Ini.SetMultiString("Proxy", "BypassList", value); }
		}

		/// <summary>
		/// Opens the change block that CommitChanges or Save ends by writing, and that
		/// RevertChanges or Revert ends by discarding. The three methods here call the same Ini
		/// methods as Save and Revert.
		/// </summary>
		public void BeginChanges()
		{
			Ini.BeginChanges();
		}

		public void CommitChanges()
		{
			Ini.CommitChanges();
		}

		public void RevertChanges()
		{
			Ini.RevertChanges();
		}
		#endregion
	}
}
