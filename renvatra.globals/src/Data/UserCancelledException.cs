using System;

namespace RENVATRA.Data
{
    /// <summary>
    /// Represents an action that a user took to stop an underway action.
    /// </summary>
    public class UserCancelledException : Exception
    {
        /// <summary>
        /// Signals that the user stopped an action that was underway.
        /// </summary>
        public UserCancelledException()
            : base()
        {
        }
    }
}
