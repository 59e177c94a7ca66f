// Stand-in for the zip library's Ionic.Utils.Zip.ZipFile / ZipEntry, with only what the program calls;
// the work is handed on to System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Ionic.Utils.Zip {
    public class ZipFile : IDisposable, IEnumerable<ZipEntry> {
        private readonly ZipArchive _archive;

        private ZipFile(ZipArchive archive) {
            _archive = archive;
        }

        public static ZipFile Read(string zipFileName) {
            return new ZipFile(new ZipArchive(new FileStream(zipFileName, FileMode.Open, FileAccess.Read), ZipArchiveMode.Read));
        }

        public IEnumerator<ZipEntry> GetEnumerator() {
            foreach (ZipArchiveEntry e in _archive.Entries)
                yield return new ZipEntry(e);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public void Dispose() {
            _archive.Dispose();
        }
    }

    public class ZipEntry {
        private readonly ZipArchiveEntry _entry;

        internal ZipEntry(ZipArchiveEntry entry) {
            _entry = entry;
        }

        // the name as stored in the archive, folders separated by '/'
        public string FileName {
            get { return _entry.FullName; }
        }

        // writes the entry below baseDirectory, keeping its folders; a folder entry only makes the folder
        public void Extract(string baseDirectory, bool overwrite) {
            string path = Path.Combine(baseDirectory, _entry.FullName.Replace('/', Path.DirectorySeparatorChar));
            if (_entry.FullName.EndsWith("/")) {
                Directory.CreateDirectory(path);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!overwrite && File.Exists(path))
                throw new IOException("the file exists: " + path);
            using (Stream input = _entry.Open())
            using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
                input.CopyTo(output);
        }
    }
}
