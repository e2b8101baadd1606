/*
 * Recordset of service formats whose defaults are the four built-in ServiceFormat instances. When
 * the recordset is created, it also appends a "User Settings" format filled from the global
 * preferences and saves it.
 */
using RENVATRA.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data {
	public sealed class ServiceFormats : ModuleRecordsetBase<ServiceFormat, ServiceFormats> {
		public ServiceFormats(UserModule user) : base(user, new string[] { "name" }) { }
		protected override ServiceFormat[] GetDefaults() {
			return new[] { ServiceFormat.Default, ServiceFormat.TitleOnly, ServiceFormat.TextOnly, ServiceFormat.HymnList };
		}
		protected override void OnCreated() {
			base.OnCreated();
			var preferences = Globals.Preferences;
			// The groups are assigned before SetDefaultSubcaptionValues, which reads them, and
			// Save runs last so the record is stored with its computed subcaptions.
			var format = Append();
			format.Name = "User Settings";
			// Caption visibility and IsVisible stay at their defaults; only the caption source and
			// content type come from the preferences.
			format.HymnFormat = new GroupFormat { CaptionName = preferences.DefaultCaptionNameForHymns, ContentType = preferences.DefaultContentTypeForHymns };
			format.ReadingFormat = new GroupFormat { CaptionName = preferences.DefaultCaptionNameForReadings, ContentType = preferences.DefaultContentTypeForReadings };
			format.ProperFormat = new GroupFormat { CaptionName = preferences.DefaultCaptionNameForPropers, ContentType = preferences.DefaultContentTypeForPropers };
			format.LiturgyFormat = new GroupFormat { CaptionName = preferences.DefaultCaptionNameForLiturgies, ContentType = preferences.DefaultContentTypeForLiturgies };
			format.IncludeChantPointing = preferences.IncludeChantPointing;
			format.IncludeHeadings = preferences.IncludeHeadings;
			format.IncludeStanzaNumbers = preferences.IncludeStanzaNumbers;
			format.IncludeVerseNumbers = preferences.IncludeVerseNumbers;
			format.IncludeWordsOfChristInRed = preferences.IncludeWordsOfChristInRed;
			format.SetDefaultSubcaptionValues();
			format.Save();
		}
	}
}
