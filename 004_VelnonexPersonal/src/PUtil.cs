/*
 * Shared helpers for the plugin. They convert between DateTime and yyyymmdd integers, step to
 * adjacent Tokyo market open dates and read the first or last date stored in a daily data file.
 * They also show warnings from any thread, build web requests, copy streams and extract zip
 * archives that must stay inside the target directory.
 */
using System;
using Velnonex.Data;
using System.IO;
using Ionic.Utils.Zip;
using System.Net;
using System.Windows.Forms;
using Poderosa;
using Velnonex;

namespace Velnonex.Personal {
    internal class PUtil {
        /// <summary>
        /// Packs a date as Year*10000 + Month*100 + Day, so month 3, day 5 ends in 0305 and the
        /// integers sort in date order.
        /// </summary>
        public static int DateTimeToInt(DateTime dt) {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        /// <summary>
        /// Inverse of DateTimeToInt; a value with an impossible month or day makes the DateTime
        /// constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime IntToDateTime(int date) {
            return new DateTime(date / 10000, (date % 10000) / 100, date % 100);
        }

        public unsafe static bool SneakDailyDataLastDate(string code, out int last_date) {
            return SneakDailyDataDate(code, false, out last_date);
        }

        public unsafe static bool SneakDailyDataFirstDate(string code, out int first_date) {
            return SneakDailyDataDate(code, true, out first_date);
        }

        /// <summary>
        /// Reads the first four bytes of the file's first 32-byte block, or of the block starting
        /// 32 bytes before the end, as a native-order int. Returns false with result_date 0 when
        /// the file is missing or any read fails; on the last-date path, a file shorter than 32
        /// bytes fails the backward seek.
        /// </summary>
        private unsafe static bool SneakDailyDataDate(string code, bool first, out int result_date) {
            result_date = 0;
            string path = Path.Combine(PersonalPlugin.Instance.VelnonexEnvironment.DataHomeDir, "daily", code);
            if(File.Exists(path)) {
                FileStream fs = null;
                try {
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    if(!first)
                        fs.Seek(-32, SeekOrigin.End);
                    byte[] b = new byte[32];
                    fs.Read(b, 0, b.Length);
                    fixed (byte* p = b) {
                        result_date = *((int*)p);
                    }
                    return true;
                }
                catch(Exception) {
                    return false;
                }
                finally {
                    if(fs!=null) 
                        fs.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Starts from the following day and advances one day at a time until the Tokyo calendar
        /// reports an open day, so the input date itself is never returned.
        /// </summary>
        public static int NextMarketOpenDate(int date) {
            DateTime dt = IntToDateTime(date);
            dt = dt.AddDays(1);
            while(!MarketUtil.IsMarketOpenDate(MarketCalendar.TOKYO, dt))
                dt = dt.AddDays(1);
            return DateTimeToInt(dt);
        }

        /// <summary>
        /// Mirror of NextMarketOpenDate, stepping backwards from the previous day.
        /// </summary>
        public static int PrevMarketOpenDate(int date) {
            DateTime dt = IntToDateTime(date);
            dt = dt.AddDays(-1);
            while(!MarketUtil.IsMarketOpenDate(MarketCalendar.TOKYO, dt))
                dt = dt.AddDays(-1);
            return DateTimeToInt(dt);
        }

        public static void ShowWarningMessageBox(Form parent, string message) {
            // A call from a non-UI thread is re-dispatched synchronously through MBDelegate to the
            // form's own thread, which then shows the box.
            if(parent.InvokeRequired) {
                parent.Invoke(new MBDelegate(ShowWarningMessageBox), parent, message);
                return;
            }
            MessageBox.Show(parent, message, VelnonexVersionInfo.APPLICATION_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static HttpWebRequest CreateHttpWebRequest(string uri) {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            // When the preference is off, the request keeps WebRequest's default proxy settings.
            if(Velnonex.VelnonexRoot.FixedPreferences.EnableWebProxy) {
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                req.Proxy = proxy;
            }
            return req;
        }

        /// <summary>
        /// Copies until Read returns 0, and neither stream is flushed or closed here. A buffer_size
        /// of 0 copies nothing, because reading into an empty buffer returns 0.
        /// </summary>
        public static void CopyStream(Stream input, Stream output, int buffer_size) {
            byte[] buf = new byte[buffer_size];
            int r = input.Read(buf, 0, buf.Length);
            while(r>0) {
                output.Write(buf, 0, r);
                r = input.Read(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Returns the name of the last extracted entry, or null for an empty archive. Entries are
        /// checked one at a time, so when a later entry is rejected the earlier ones are already
        /// written; show_dialog is not read.
        /// </summary>
        public static string Unzip(string zip_file, string dest_dir, bool show_dialog) {
            using(ZipFile zf = ZipFile.Read(zip_file)) {
                string lastname = null;
                string root = Path.GetFullPath(String.IsNullOrEmpty(dest_dir) ? "." : dest_dir);
                if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                foreach(ZipEntry e in zf) {
                    if(!IsInsideDirectory(root, e.FileName))
                        throw new IOException("invalid entry name in zip file: " + e.FileName);
                    e.Extract(dest_dir, true);
                    lastname = e.FileName;

                }
                return lastname;
            }
        }

        /// <summary>
        /// Resolves the entry against root and compares prefixes ignoring case. Because root ends
        /// with a separator, a sibling directory whose name merely starts with root's name does not
        /// match.
        /// </summary>
        private static bool IsInsideDirectory(string root, string entry_name) {
            string full = Path.GetFullPath(Path.Combine(root, entry_name));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        //プラグインマネージャから引いてくる
        public static Poderosa.IAdaptable DefaultGetAdapter(IAdaptable obj, Type adapter) {
            return PersonalPlugin.Instance.PoderosaWorld.AdapterManager.GetAdapter(obj, adapter);
        }

        private delegate void MBDelegate(Form form, string message);
    }
}
