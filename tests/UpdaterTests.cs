using System.IO;
using System.Linq;
using RENVATRA;
using RENVATRA.Update;
using Xunit;

namespace LANROTOR.Tests {
    // The updater (004): the installed version it reads for an application its ini file names.
    public class UpdaterTests {
        [Fact]
        public void InstalledVersion_IsReadFromTheExecutableTheIniNames() {
            // GetAppVersion reads the file version of InstallPath + ExecutableName + ".exe".
            string dir = Path.GetDirectoryName(typeof(Ini).Assembly.Location) + Path.DirectorySeparatorChar;
            string path = Path.GetTempFileName();
            try {
                File.WriteAllText(path, "[RENVATRA Software Updater]\r\nExecutableName=RENVATRA.Update\r\nInstallPath=" + dir + "\r\n");
                var app = new Ini(path).UpdatableApps.Single();
                var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(dir + "RENVATRA.Update.exe");
                Assert.Equal(info.FileMajorPart * 1000000 + info.FileMinorPart * 10000 + info.FileBuildPart, app.GetAppVersion());
            }
            finally { File.Delete(path); }
        }
    }
}
