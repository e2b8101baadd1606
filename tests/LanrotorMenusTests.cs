using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LANROTOR.UnlockWebServices;
using RENVATRA.IO;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor (005), the Tools menu: Backup and Restore pack a module's files into a zip and
    // unpack them where the restore looks for them; the music licences the Preferences' licence
    // sheet saves come back as saved; Activate against the refusing licence server stand-in
    // (stubs/licence-server) leaves the program unactivated.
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
                string state = "123456789";
                string mdf = Path.Combine(from, state + ".mdf"), ldf = Path.Combine(from, state + "_log.ldf");
                File.WriteAllBytes(mdf, new byte[] { 1, 2, 3, 4 });
                File.WriteAllText(ldf, "log");
                string zip = Path.Combine(from, state + ".zip");
                ZipUtilities.Zip(zip, null, new[] { mdf, ldf });

                Assert.True(ZipUtilities.Extract(zip, to, null));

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

        static string RepoRoot() {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }

        [Fact]
        public void Activate_AgainstTheRefusingLicenceServer_LeavesTheProgramUnactivated() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string script = Path.Combine(RepoRoot(), "stubs", "licence-server", "licence_server.py");
            using (var server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port) { UseShellExecute = false })) {
                try {
                    var services = new UnlockServices2 { Url = "http://127.0.0.1:" + port + "/services/2.0/unlock.asmx" };
                    string error = null;
                    LANROTOREdition2 edition = LANROTOREdition2.Congregation;
                    string liturgyLicense, hymnLicense;
                    for (int i = 0; error == null; i++) {
                        try {
                            error = services.CheckEdition("12345678", out edition, out liturgyLicense, out hymnLicense);
                        } catch (WebException) {
                            if (i == 50) throw;
                            Thread.Sleep(100); // the stand-in is still starting
                        }
                    }

                    Assert.NotEqual("", error);
                    Assert.True(StartupChecks.RequiresActivation(edition, "12345678"));
                } finally {
                    server.Kill();
                }
            }
        }
    }
}
