/*
 * Stores an accept delegate and an optional cancel delegate with their argument arrays, and
 * late-binds the matching one through DynamicInvoke when Accept or Cancel is called. Any exception
 * either delegate throws goes to the shared exception reporter, and the process exits with code -1
 * unless that reporter returns true.
 */
using System;

namespace LANROTOR.Controls {
	public class AsyncResultCallback {
		private Delegate acceptDelegate, cancelDelegate;
		private object[] acceptArgs, cancelArgs;
		/// <summary>
		/// Accept and cancel share one argument array here, and the cancel delegate is null, so
		/// Cancel does nothing.
		/// </summary>
		public AsyncResultCallback(Delegate acceptDelegate, params object[] args)
			: this(acceptDelegate, null, args, args) {
		}
		public AsyncResultCallback(Delegate acceptDelegate, Delegate cancelDelegate, params object[] args)
			: this(acceptDelegate, cancelDelegate, args, args) {
		}
		public AsyncResultCallback(Delegate acceptDelegate, Delegate cancelDelegate, object[] acceptArgs, object[] cancelArgs) {
			this.acceptDelegate = acceptDelegate;
			this.cancelDelegate = cancelDelegate;
			this.acceptArgs = acceptArgs;
			this.cancelArgs = cancelArgs;
		}
		public void Accept() {
			if(acceptDelegate != null) {
				try {
					acceptDelegate.DynamicInvoke(acceptArgs);
				} catch(Exception e) {
					if(RENVATRA.AppUtilities.ReportException(e) != true)
						Environment.Exit(-1);
				}
			}
		}
		public void Cancel() {
			if(cancelDelegate != null) {
				try {
					cancelDelegate.DynamicInvoke(cancelArgs);
				} catch(Exception e) {
					if(RENVATRA.AppUtilities.ReportException(e) != true)
						Environment.Exit(-1);
				}
			}
		}
	}
}
