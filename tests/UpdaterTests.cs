/*
 * Checks the updater against files on disk and a local HTTP server. The first test writes an ini
 * naming an executable beside the test assembly and compares GetAppVersion with that file's
 * version packed as major * 1000000 + minor * 10000 + build. The second starts the Python server
 * script from the repository's stubs folder on a free port, asks the update web service for
 * updates of the ini's application, and downloads the one returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENVATRA;
using RENVATRA.Update;
using RENVATRA.UpdateWebServices;
using Xunit;

namespace LANROTOR.Tests {
    // The updater (RENVATRA.Update): the installed version it reads for an application its ini file names,
    // and its check and download against the update server stand-in (stubs/update-server).
    public class UpdaterTests {
        [Fact]
        public void InstalledVersion_IsReadFromTheExecutableTheIniNames() {
            // GetAppVersion reads the file version of InstallPath + ExecutableName + ".exe".
            string dir = Path.GetDirectoryName(typeof(Ini).Assembly.Location) + Path.DirectorySeparatorChar;
            // GetTempFileName creates an empty file, which WriteAllText then overwrites.
            string path = Path.GetTempFileName();
            try {
                File.WriteAllText(path, "[RENVATRA Software Updater]\r\nExecutableName=cphupdate\r\nInstallPath=" + dir + "\r\n");
                // Single fails unless the ini names exactly one updatable application.
                var app = new Ini(path).UpdatableApps.Single();
                var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(dir + "cphupdate.exe");
                Assert.Equal(info.FileMajorPart * 1000000 + info.FileMinorPart * 10000 + info.FileBuildPart, app.GetAppVersion());
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void CheckAndDownload_AgainstTheUpdateServerStandIn_GiveTheListedUpdate() {
            // AppWindow's check and download as far as they run without WPF (the connection test
            // needs PresentationFramework): the ini's application, the update service, the download.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = "http://127.0.0.1:" + port + "/", dir = AppDomain.CurrentDomain.BaseDirectory;
            var repo = new DirectoryInfo(dir);
            // Walks up from the test output folder until it finds a folder that holds stubs.
            while (!Directory.Exists(Path.Combine(repo.FullName, "stubs")))
                repo = repo.Parent;
            string script = Path.Combine(repo.FullName, "stubs", "update-server", "update_server.py");
            string ini = Path.GetTempFileName(), local = Path.GetTempFileName();
            using (var server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + port) { UseShellExecute = false })) {
                try {
                    // Retries the connection up to 51 times, 100 ms apart, about five seconds in
                    // all, and rethrows the last SocketException if the server never listens.
                    for (int i = 0; ; i++) {
                        try { using (new TcpClient("127.0.0.1", port)) break; }
                        catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); } // the stand-in is still starting
                    }
                    File.WriteAllText(ini, "[LANROTOR]\r\nExecutableName=lanrotor\r\nInstallPath=" + dir + "\r\nCustomerNumber=12345\r\n");
                    var app = new Ini(ini).UpdatableApps.Single();
                    // The path field is 1 when the ini enables betas and 2 otherwise, and the
                    // version is the installed one packed as in the first test.
                    var request = new UpdateRequest2 { type = UpdateType2.ApplicationUpdate, application = app.ApplicationName,
                        customerNumber = app.CustomerNumber, path = app.GimmeBetas ? 1 : 2, version = app.GetAppVersion() };

                    string error = "";
                    Update2[] updates = new Update2[0];
                    Assert.True(new UpdateServices2 { Url = root + "services/2.0/update.asmx" }.TryRequestingUpdates2(new[] { request }, ref error, ref updates));
                    Update2 update = updates.Single();
                    Assert.Equal("LANROTOR", update.request.application);
                    // 2050013 packs version 2.5.13 by the same rule.
                    Assert.Equal(2050013, update.version);

                    Assert.True(Downloader.DownloadUri(new Uri(update.url), local, null));
                    // The downloaded file's length must equal the size the service listed.
                    Assert.Equal(update.size, new FileInfo(local).Length);
                } finally {
                    // Kill runs inside the using block, before the process object is disposed, and
                    // the temporary files are removed even when an assertion fails.
                    server.Kill();
                    File.Delete(ini);
                    File.Delete(local);
                }
            }
        }
    }
}
