using System;

namespace Velnonex {
    /// <summary>
    /// An error in the program's own terms, whose message is shown to the user as it is.
    /// </summary>
    public class VelnonexException : ApplicationException {
        public VelnonexException(string message) : base(message) {
        }
    }
}
