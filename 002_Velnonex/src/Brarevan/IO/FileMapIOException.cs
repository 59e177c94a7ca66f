/*
 * An IOException that carries a Win32 error code, which Message appends in parentheses when it is
 * nonzero. For example, code 2 gives the base message followed by " (2)".
 */
namespace Brarevan.IO {
    public class FileMapIOException : System.IO.IOException {
        private int m_win32Error;
        public int Win32ErrorCode {
            get { return m_win32Error; }
        }
        public override string Message {
            get {
                if (Win32ErrorCode != 0)
                    return base.Message + " (" + Win32ErrorCode + ")";
                else
                    return base.Message;
            }
        }
        public FileMapIOException(int error) {
            m_win32Error = error;
        }
        /// <summary>
        /// The code stays 0 here, so Message is just the given text.
        /// </summary>
        public FileMapIOException(string message) : base(message) { }
    }

}
