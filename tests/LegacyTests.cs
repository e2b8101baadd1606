using LANROTOR.Legacy;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system's legacy part: the user migration (MigrateUser) as far as it runs here, where
    // no old installation stands (the OleDb reading of user.mdb runs only on Windows).
    public class LegacyTests {
        [Fact]
        public void DoMigration_WithoutAnOldInstallationStopsBeforeTouchingTheUserModule() {
            // No old version is installed here, so the migration ends at the look-up of user.mdb,
            // before any user module exists.
            var worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true };
            var e = new RENVATRA.Controls.ProgressedMethodArgs(worker, null, 100, 100, "", false);
            MigrateUser.DoMigration(e);
            Assert.Equal(14, e.Maximum);
            Assert.Equal(0, e.Value);
            Assert.Equal("Looking for user.mdb...", e.Label);
        }
    }
}
