/*
 * Carries one progress update from a background worker to the UI. Each setter stores its value and
 * also sets the matching public use flag, so the receiver can apply just the fields that this
 * report set.
 */
namespace RENVATRA.Dialogs {
	public sealed class ProgressReport {
		/// <summary>
		/// Every use flag starts false and becomes true only when its property setter runs.
		/// </summary>
		public bool useValue1;
		public bool useValue2;
		public bool useLabel1;
		public bool useShowValue2;
		public bool useLog;

		private double value1 = 0;
		private double value2 = 0;
		private string label1 = "";
		private bool showValue2 = false;
		private string log = "";
		private bool isIndeterminate;
		public bool useIsIndeterminate;

		public double Value1 {
			get { return value1; }
			set {
				// Values are clamped to 0–100, for example 130 is stored as 100 and -5 as 0.
				if(value < 0) { value = 0; }
				if(value > 100) { value = 100; }
				useValue1 = true;
				value1 = value;
			}
		}

		public double Value2 {
			get { return value2; }
			set {
				if(value < 0) { value = 0; }
				if(value > 100) { value = 100; }
				useValue2 = true;
				value2 = value;
			}
		}

		public string Label {
			get { return label1; }
			set {
				useLabel1 = true;
				label1 = value;
			}
		}

		public bool ShowValue2 {
			get { return showValue2; }
			set {
				useShowValue2 = true;
				showValue2 = value;
			}
		}

		public string Log {
			get { return log; }
			set {
				useLog = true;
				log = value;
			}
		}

		public bool IsIndeterminate {
			get { return isIndeterminate; }
			set {
				isIndeterminate = value;
				useIsIndeterminate = true;
			}
		}
	}
}
