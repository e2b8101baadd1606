using System;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor, the Tools menu: the music licences the Preferences' licence sheet saves come
    // back as saved.
    public class LanrotorMenusTests {
        [Fact]
        public void Preferences_MusicLicensesSavedBySheet_ReadBackAsSaved() {
            // The licence sheet saves Preferences.MusicLicenses, stored as "name|number" lines.
            var saved = new[] { new MusicLicense { Name = "CCLI", Number = "1234" }, new MusicLicense { Name = "OneLicense", Number = "A-99" } };

            MusicLicense[] read = Globals.PreLoadLicenses(Globals.PreSaveLicenses(saved));

            Assert.Equal(new[] { "CCLI", "OneLicense" }, Array.ConvertAll(read, l => l.Name));
            Assert.Equal(new[] { "1234", "A-99" }, Array.ConvertAll(read, l => l.Number));
        }
    }
}
