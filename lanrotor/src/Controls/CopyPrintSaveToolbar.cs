/*
 * Backs a toolbar with a text label and copy, print and save buttons. The label text also serves
 * as its tooltip, and each event forwards subscriptions straight to one button's Click, so
 * handlers receive that button as sender.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANROTOR.Controls {
	public partial class CopyPrintSaveToolbar : ToolbarBase {
		public CopyPrintSaveToolbar() {
			this.InitializeComponent();
		}

		public string Label {
			get { return this.label.Text; }
			set {
				this.label.Text = value;
				this.label.ToolTip = value;
			}
		}

		public event RoutedEventHandler Copy {
			add { this.btnCopy.Click += value; }
			remove { this.btnCopy.Click -= value; }
		}

		public event RoutedEventHandler Print {
			add { this.btnPrint.Click += value; }
			remove { this.btnPrint.Click -= value; }
		}

		public event RoutedEventHandler Save {
			add { this.btnSave.Click += value; }
			remove { this.btnSave.Click -= value; }
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// Measuring the canvas with unbounded space gives its natural width, which the grid
			// then takes, so the toolbar is sized by its content.
			this.canvas.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			this.grid.Width = this.canvas.DesiredSize.Width;
		}
	}
}
