/*
 * Exception type marking a user cancellation; it carries no extra data.
 */
using System;

namespace RENVATRA.Dialogs {
    public sealed class UserCancelException : Exception {
		public UserCancelException() {

		}
    }
}
