// Stand-in for the Poderosa platform: the root namespace (IAdaptable, RuntimeUtil).
using System;
using System.Windows.Forms;

namespace Poderosa {
    public interface IAdaptable {
        IAdaptable GetAdapter(Type adapter);
    }

    public static class RuntimeUtil {
        public static string messageBoxTitle = "Error";

        // Works with no host at all: a plain message box, or the console when no display can show one.
        public static void ReportException(Exception ex) {
            Console.Error.WriteLine(ex);
            try {
                MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace, messageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception) {
            }
        }

        public static void SilentReportException(Exception ex) {
            Console.Error.WriteLine(ex);
        }
    }
}
