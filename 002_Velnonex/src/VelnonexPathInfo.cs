/*
 * Works out the application folder and the per-user data folder once, at construction, and derives
 * the extension folder and options file path from them.
 */
using System;

namespace Velnonex {
    public class VelnonexPathInfo {
        private string _homeDir; //アプリケーションが存在しているディレクトリ
        private string _dataHomeDir; //ユーザーディレクトリ

        //userdataフォルダの中のパス
        private string _extensionDir;
        private string _preferenceFile;

        public VelnonexPathInfo() {
            string location = typeof(VelnonexRoot).Assembly.Location;
            // The trailing backslash is kept so file names can be appended directly. For example,
            // C:\App\Velnonex.dll becomes C:\App\.
            _homeDir = location.Substring(0, location.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            // The user data path goes under the roaming application data folder, with backslashes
            // in USER_DATA_PATH turned into the platform separator; CreateDirectory also creates
            // missing parent folders.
            _dataHomeDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar + VelnonexVersionInfo.USER_DATA_PATH.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (!System.IO.Directory.Exists(_dataHomeDir)) {
                System.IO.Directory.CreateDirectory(_dataHomeDir);
            }
            // The separator is added only after the existence check, so PreferenceFile is the data
            // folder plus options.conf.
            _dataHomeDir = _dataHomeDir + System.IO.Path.DirectorySeparatorChar;

            // ExtensionDir has no trailing separator, unlike the two home folders.
            _extensionDir = _homeDir + "extension";
            _preferenceFile = _dataHomeDir + "options.conf";
        }

        public string DataHomeDir {
            get {
                return _dataHomeDir;
            }
        }

        public string AppHomeDir {
            get {
                return _homeDir;
            }
        }

        public string ExtensionDir {
            get {
                return _extensionDir;
            }
        }

        public string PreferenceFile {
            get {
                return _preferenceFile;
            }
        }
    }
}
