using System;
using System.IO;
using RENVATRA.Data;
using RENVATRA.IO;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005), the Tools menu: the zip that Backup writes of the user module's files
    // (Database.SaveState) unpacks under the names Restore (Database.LoadState) moves back; the
    // music licences the Preferences' licence sheet saves come back as saved. Detaching and
    // attaching the module need SQL Server and are not run here.
    public class LanrotorMenusTests {
        static string TempFolder() {
            string path = Path.Combine(Path.GetTempPath(), "lanrotor-menus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void BackupThenRestore_BringsBackTheModuleFilesUnderTheStateName() {
            string from = TempFolder(), to = TempFolder();
            try {
                // Backup zips the copied module files "<state>.mdf" and "<state>_log.ldf" as
                // "<state>.zip"; restore extracts them and expects those names back.
                string state = DataUtilities.GetState();
                string mdf = Path.Combine(from, state + ".mdf"), ldf = Path.Combine(from, state + "_log.ldf");
                File.WriteAllBytes(mdf, new byte[] { 1, 2, 3, 4 });
                File.WriteAllText(ldf, "log");
                string zip = Path.Combine(from, state + ".zip");
                ZipUtilities.Zip(zip, null, new[] { mdf, ldf });

                ZipUtilities.Extract(zip, to, null);

                string stateName = Path.GetFileNameWithoutExtension(zip);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(to, stateName + ".mdf")));
                Assert.Equal("log", File.ReadAllText(Path.Combine(to, stateName + "_log.ldf")));
            } finally {
                Directory.Delete(from, true);
                Directory.Delete(to, true);
            }
        }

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
