using System.IO;
using System.Linq;
using RENVATRA.IO;
using RENVATRA.Update;
using Xunit;

namespace LANROTOR.Tests {
    // Tools > Preferences (job 11): the beta choice of the General sheet lands where the updater
    // (004) reads it for this program.
    public class PreferencesTests {
        [Fact]
        public void GimmeBetas_LandsInTheUpdaterEntryWhoseExecutableIsTheProgram() {
            string path = Path.GetTempFileName();
            try {
                File.WriteAllText(path,
                    "[Proxy]\r\nHost=proxy.local\r\n" +
                    "[Other]\r\nExecutableName=other\r\n" +
                    "[Program]\r\nExecutableName=lanrotor\r\nInstallPath=C:\\LANROTOR\\\r\n");

                // Preferences.GimmeBetas writes through the entry found for its own executable name;
                // a program the updater does not list has no entry, and nothing is written.
                RenvatraApplicationUpdatePreferences.ForExecutable(new IniFile(path), "LANROTOR").GimmeBetas = true;
                Assert.Null(RenvatraApplicationUpdatePreferences.ForExecutable(new IniFile(path), "absent"));

                var ini = new Ini(path);
                Assert.Equal(new[] { "Proxy", "Other", "Program" }, ini.Sections.Where(s => s.Length > 0));
                Assert.Equal(new[] { false, true }, ini.UpdatableApps.Select(a => a.GimmeBetas));
            }
            finally { File.Delete(path); }
        }
    }
}
