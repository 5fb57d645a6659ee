using System;

namespace Choice.Lib.Exceptions {
    /// <summary>
    /// Thrown when a user does not hold a privilege on a screen.
    /// </summary>
    public class PrivilegeDeniedException : Exception {
        public PrivilegeDeniedException(string screenName, string privilege, string userId)
            : base($"User {userId} does not hold {privilege} on {screenName}.") {
        }
    }
}
