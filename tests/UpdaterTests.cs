using System.IO;
using System.Linq;
using RENVATRA;
using RENVATRA.Update;
using Xunit;

namespace LANROTOR.Tests {
    // The updater (004): the applications its ini file lists, and the packed version numbers by
    // which an update counts as newer than what is installed.
    public class UpdaterTests {
        [Fact]
        public void Ini_ReadsTheUpdatableApplicationsAndProxy() {
            string path = Path.GetTempFileName();
            try {
                File.WriteAllText(path,
                    "[Proxy]\r\nUseProxy=True\r\nHost=proxy.local\r\nPort=3128\r\n" +
                    "[LANROTOR]\r\nExecutableName=lanrotor\r\nInstallPath=C:\\LANROTOR\\\r\nCustomerNumber=12345\r\nGimmeBetas=True\r\nIsRenvatraDatabaseApplication=True\r\n" +
                    "[Notes]\r\nText=not an application\r\n" +
                    "[RENVATRA Software Updater]\r\nExecutableName=cphupdate\r\n");
                var ini = new Ini(path);

                var apps = ini.UpdatableApps;
                Assert.Equal(new[] { "LANROTOR", "RENVATRA Software Updater" }, apps.Select(a => a.ApplicationName));
                Assert.Equal("12345", apps[0].CustomerNumber);
                Assert.True(apps[0].GimmeBetas);
                Assert.True(apps[0].IsRenvatraDatabaseApplication);
                Assert.False(apps[1].GimmeBetas);
                Assert.Equal("C:\\LANROTOR\\lanrotor.exe", apps[0].GetExecutablePath());
                Assert.True(ini.ProxyUseProxy);
                Assert.Equal("proxy.local", ini.ProxyHost);
                Assert.Equal(3128, ini.ProxyPort);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void InstalledVersion_IsPackedSoThatANewerVersionIsGreater() {
            // The installed version is sent to the update server packed into one number, and an
            // update is newer when its packed version is greater: 2.10.0 must follow 2.9.15.
            int installed = 0, update = 0;
            Assert.True(AppUtilities.TryParsingVersion("2.9.15", ref installed));
            Assert.True(AppUtilities.TryParsingVersion("2.10.0", ref update));
            Assert.True(update > installed);

            string shown = null;
            AppUtilities.TryParsingVersion(update, ref shown);
            Assert.Equal("2.10.0", shown);
        }

        [Fact]
        public void InstalledVersion_IsReadFromTheExecutableTheIniNames() {
            // GetAppVersion reads the file version of InstallPath + ExecutableName + ".exe".
            string dir = Path.GetDirectoryName(typeof(Ini).Assembly.Location) + Path.DirectorySeparatorChar;
            string path = Path.GetTempFileName();
            try {
                File.WriteAllText(path, "[RENVATRA Software Updater]\r\nExecutableName=cphupdate\r\nInstallPath=" + dir + "\r\n");
                var app = new Ini(path).UpdatableApps.Single();
                var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(dir + "cphupdate.exe");
                Assert.Equal(info.FileMajorPart * 1000000 + info.FileMinorPart * 10000 + info.FileBuildPart, app.GetAppVersion());
            }
            finally { File.Delete(path); }
        }
    }
}
