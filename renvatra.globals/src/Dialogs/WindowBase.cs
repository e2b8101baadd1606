/*
 * Base window for the app's dialogs. It gives a new window a loaded main window as owner and
 * centres it there, coerces Title to include the app title, raises FirstActivation on the first
 * activation only, and routes closing into OnAccept or OnReject by DialogResult. A close with no
 * DialogResult goes through OnCloseWithNoDialogResult, which by default asks whether to save and
 * can cancel the close.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace RENVATRA.Dialogs {
	public class WindowBase : Window {
		#region Constructor
		/// <summary>
		/// Every Title set is coerced: a non-empty value becomes the value, a dash and
		/// AppUtilities.AppTitle, so Settings becomes Settings - followed by the app title; null or
		/// empty gives the app title alone.
		/// </summary>
		static WindowBase() { Window.TitleProperty.AddOwner(typeof(WindowBase), new FrameworkPropertyMetadata("", null, new CoerceValueCallback(CoerceTitleCallback))); }
		public WindowBase() {
			Application app = Application.Current;
			Window mainWnd = app == null ? null : app.MainWindow;

			// WPF will not accept as owner a window that has not been shown, hence the IsLoaded
			// test; the identity test stops the main window from owning itself while it is being
			// built.
			if (mainWnd != null && mainWnd != this && mainWnd.IsLoaded) {
				this.Owner = Application.Current.MainWindow;
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			} else
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}
		#endregion

		#region Events
		private EventHandler firstActivation;

		public event EventHandler FirstActivation {
            add { firstActivation += value; }
            remove { firstActivation -= value; }
        }
        #endregion
        #region Properties
        #region ActionOnClose Property / Functions
        /// <summary>
		/// Indicates what action to take when dialog is closed and the dialog result has not been set
		/// </summary>
        public ActionOnClose ActionOnClose {
			get { return actionOnClose; }
			set {
				if( actionOnClose != value )
					actionOnClose = value;
			}
		}
		private ActionOnClose actionOnClose = ActionOnClose.Cancel;
		#endregion

		private bool neverBeenActive = true;

		/// <summary>
		/// Determines if the dialog has ever been acitvated
		/// </summary>
		public bool NeverBeenActive { get { return this.neverBeenActive; } }
		#endregion

		private static object CoerceTitleCallback(DependencyObject o, object baseValue) {
			string title = baseValue as string;
			string appTitle = AppUtilities.AppTitle;
			if( title != null && title.Length > 0 )
				return title + " - " + appTitle;
			return appTitle;
		}

		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);
			// The flag is cleared before the event fires, so an activation triggered by a handler
			// does not raise it again.
			if (this.neverBeenActive) {
                this.neverBeenActive = false;
                OnFirstActivation(e);
            }
		}
		protected virtual void OnFirstActivation(EventArgs e) {
			if( firstActivation != null )
				firstActivation( this, e );
		}

		protected virtual void OnAccept() {}

		/// <summary>
		/// A close already cancelled by an earlier handler skips everything. Otherwise a null
		/// result goes to the save prompt, and if the close still stands, true calls OnAccept while
		/// false or a still-null result calls OnReject.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if( !e.Cancel ) {
				if(this.DialogResult == null)
					this.OnCloseWithNoDialogResult(e);

				if( !e.Cancel ) {
					if( this.DialogResult == true )
						this.OnAccept();
					else
						this.OnReject();
				}
			}

			base.OnClosing(e);
		}
		/// <summary>
		/// Acts only when ActionOnClose is Cancel: Yes sets DialogResult true, No sets it false,
		/// Cancel keeps the window open. Any other ActionOnClose leaves the result null, which
		/// leads to OnReject.
		/// </summary>
		protected virtual void OnCloseWithNoDialogResult(CancelEventArgs e) {
			if( this.actionOnClose == ActionOnClose.Cancel ) {
				MessageBoxResult result = MessageBox.Show("Do you want to save your changes?", this.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if( result == MessageBoxResult.Cancel ) {
					e.Cancel = true;
					return;
				} else if( result == MessageBoxResult.Yes ) {
					this.DialogResult = true;
					return;
				}

				this.DialogResult = false;
			}
		}

		protected virtual void OnReject() {}
	}
}
