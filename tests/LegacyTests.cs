using System;
using LANROTOR.Legacy;
using Xunit;

namespace LANROTOR.Tests {
    // lanrotor.system's legacy part: the text rules of the old IMG tags and of Access SQL values
    // (the OleDb reading itself runs only on Windows).
    public class LegacyTests {
        [Fact]
        public void GetPathFromIMGtag_TurnsTheSrcUrlIntoALowerCaseFullSizePath() {
            string tag = "<IMG SRC=\"file:///C:/My%20Data/Hymn_Preview.BMP\" WIDTH=\"10\">";
            Assert.Equal("c:\\my data\\hymn.bmp", Utilities.GetPathFromIMGtag(tag, true));
            Assert.Equal("c:\\my data\\hymn_preview.bmp", Utilities.GetPathFromIMGtag(tag, false));
        }

        [Fact]
        public void GetPathFromIMGtag_TellsANonImageTagFromAnImageWithoutSrc() {
            var notImage = Assert.Throws<ArgumentException>(() => Utilities.GetPathFromIMGtag("<A HREF=\"x\">", true));
            Assert.Equal("'tag' is not an <IMG> tag", notImage.Message);
            var noSrc = Assert.Throws<ArgumentException>(() => Utilities.GetPathFromIMGtag("<IMG src='x.bmp'>", true));
            Assert.Equal("Could not find SRC attribute in <IMG> tag", noSrc.Message);
        }

        [Fact]
        public void FormatSQLValueForAccess_CutsTheValueBeforeDoublingQuotes() {
            // Cutting "O'Neil" to two characters keeps the quote doubled and the literal closed.
            Assert.Equal("'O'''", OleDbDataUtilities.FormatSQLValueForAccess("O'Neil", typeof(string), 2));
            Assert.Equal("'O''Neil'", OleDbDataUtilities.FormatSQLValueForAccess("O'Neil"));
        }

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
