/*
 * Checks what ProgressedMethodArgs reports through a BackgroundWorker. Each test hooks a collector
 * to ProgressChanged, sets Value or Value2, then reads the ProgressReport objects in arrival order
 * along with the args' own properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using Xunit;

namespace LANROTOR.Tests {
    // renvatra.globals dialogs: what a ProgressDialog's work reports.
    public class DialogsTests {
        static List<ProgressReport> Reports(BackgroundWorker worker) {
            var reports = new List<ProgressReport>();
            // Every report must carry a ProgressReport in UserState, or the cast throws.
            worker.ProgressChanged += (s, e) => reports.Add((ProgressReport)e.UserState);
            return reports;
        }

        [Fact]
        public void ProgressedMethodArgs_ReportsValueAsPercentageOfMaximum() {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var reports = Reports(worker);
            // The first maximum is 250, so setting Value to 50 should report 50 * 100 / 250 = 20
            // in Value1.
            var args = new ProgressedMethodArgs(worker, "arg", 250, 100, "Loading...", false);

            args.Value = 50;

            Assert.Equal("arg", args.Argument);
            Assert.Single(reports);
            Assert.True(reports[0].useValue1);
            Assert.False(reports[0].useLabel1);
            Assert.Equal(20, reports[0].Value1);
        }

        [Fact]
        public void ProgressedMethodArgs_OvershootIsClampedAndZeroMaximumGivesNoProgress() {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var reports = Reports(worker);
            // The maximum is 10 for Value and 0 for Value2, and reports[1] is the report made for
            // Value2.
            var args = new ProgressedMethodArgs(worker, null, 10, 0, "", false);

            args.Value = 12;   // 120 %
            args.Value2 = 5;   // maximum 0: no division by zero

            Assert.Equal(100, reports[0].Value1);
            Assert.Equal(0, args.Percentage2);
            Assert.True(reports[1].useValue2);
            Assert.Equal(0, reports[1].Value2);
        }
    }
}
