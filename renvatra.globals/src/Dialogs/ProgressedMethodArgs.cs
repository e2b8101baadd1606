/*
 * Gives a method run on a BackgroundWorker its argument, a result slot, and progress with two
 * bars, a label and a log. Each setter that changes visible state builds a fresh ProgressReport
 * holding only that field and sends it through ReportProgress with percentage 0, so the receiver
 * reads the report rather than the percentage. Raw values become 0–100 percentages through scales
 * derived from the two maxima. GetIProgressForValue2 wraps the second bar so code written against
 * IProgress can drive it.
 */
using System;
using System.ComponentModel;
using RENVATRA.Dialogs;
using System.Windows.Threading;
using System.Windows;

namespace RENVATRA.Controls {
	public sealed class ProgressedMethodArgs : EventArgs, IProgress {
		private readonly BackgroundWorker backgroundWorker;
		private object argument;
		private double maximum1 = 100;
		/// <summary>
		/// Holds 100 divided by maximum1 and is set only through Maximum, never directly.
		/// </summary>
		private double _scale1 = 1;
		private double value1;
		private double maximum2 = 100;
		private double _scale2 = 1;
		private double value2;
		private string label = "";
		private bool showValue2 = false;
		private string log = "";
		private object result;
		private bool isIndeterminate;

		public ProgressedMethodArgs(BackgroundWorker backgroundWorker, object argument, double maximum1, double maximum2, string label, bool isIndeterminate) {
			this.backgroundWorker = backgroundWorker;
			this.argument = argument;
			// The maxima go through their properties so that the scales are computed, while label
			// and isIndeterminate are stored without sending a report.
			Maximum = maximum1;
			Maximum2 = maximum2;
			this.label = label;
			this.isIndeterminate = isIndeterminate;
		}

		public object Argument {
			get { return argument; }
		}

		public string Label {
			get { return label; }
			set {
				label = value;
				ProgressReport prgRpt = new ProgressReport();
				prgRpt.Label = value;
				// BackgroundWorker.ReportProgress throws InvalidOperationException unless the
				// worker has WorkerReportsProgress set.
				backgroundWorker.ReportProgress(0, prgRpt);
			}
		}

		public double Maximum {
			get { return maximum1; }
			set {
				maximum1 = value;
				// A maximum of 0 gives a scale of 0, so the percentage stays 0 instead of dividing
				// by zero. For example, Maximum 400 gives scale 0.25, so Value 100 reports 25.
				if(value == 0) {
					_scale1 = 0;
				}
				else {
					_scale1 = 100 / value;
				}
			}
		}

		public double Maximum2 {
			get { return maximum2; }
			set {
				maximum2 = value;
				if(value == 0) {
					_scale2 = 0;
				}
				else {
					_scale2 = 100 / value;
				}
			}
		}

		public object Result {
			get { return result; }
			set { result = value; }
		}

		public bool ShowValue2 {
			get { return showValue2; }
			set {
				showValue2 = value;
				ProgressReport prgRpt = new ProgressReport();
				prgRpt.ShowValue2 = showValue2;
				backgroundWorker.ReportProgress(0, prgRpt);
			}
		}

		public bool UserCancelled {
			// This becomes true once CancelAsync has been called on the worker, and the running
			// method must poll it to stop.
			get { return backgroundWorker.CancellationPending; }
		}

		public double Value {
			get { return value1; }
			set {
				value1 = value;
				ProgressReport prgRpt = new ProgressReport();
				// The raw value is converted through _scale1, and a result above 100 is clamped by
				// ProgressReport.
				prgRpt.Value1 = this.Percentage;
				backgroundWorker.ReportProgress(0, prgRpt);
			}
		}

		public double Value2 {
			get { return value2; }
			set {
				value2 = value;
				ProgressReport prgRpt = new ProgressReport();
				prgRpt.Value2 = this.Percentage2;
				backgroundWorker.ReportProgress(0, prgRpt);
			}
		}

		#region IProgress Members

		public bool IsVisible {
			// Always true; the setter ignores its value.
			get { return true; }
			set { }
		}

		public bool IsIndeterminate {
			get { return isIndeterminate; }
			set {
				isIndeterminate = value;
				ProgressReport prgRpt = new ProgressReport();
				prgRpt.IsIndeterminate = isIndeterminate;
				backgroundWorker.ReportProgress(0, prgRpt);
			}
		}

		#endregion

		public IProgress GetIProgressForValue2() {
			return new ProgressedMethodArgs2(this);
		}

		public void LogWriteLine(string value) {
			if(value == null) {
				return;
			}
			// The log accumulates, and each report carries the whole text so far rather than only
			// the new line; a null line is ignored.
			log += value + "\r\n";
			ProgressReport prgRpt = new ProgressReport();
			prgRpt.Log = log;
			backgroundWorker.ReportProgress(0, prgRpt);
		}

		public double Percentage {
			get { return value1 * _scale1; }
		}

		public double Percentage2 {
			get { return value2 * _scale2; }
		}
	}
}
