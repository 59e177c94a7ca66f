using System;
using System.IO;
using MMF = System.IO.MemoryMappedFiles;

namespace Brarevan.IO {
    public enum MapProtection {
        PageReadOnly,
        PageReadWrite
    }
    public enum MapAccess {
        FileMapRead,
        FileMapWrite
    }

    /// <summary>
    /// A file mapped into memory. MapView returns a raw pointer that stays valid until Dispose.
    /// </summary>
    public class MemoryMappedFile : IDisposable {
        private MMF.MemoryMappedFile _file;
        private MMF.MemoryMappedViewAccessor _view;

        private MemoryMappedFile(MMF.MemoryMappedFile file) {
            _file = file;
        }

        /// <summary>
        /// Maps size bytes of the file at path. name may be null for an unnamed mapping.
        /// </summary>
        public static MemoryMappedFile Create(string path, MapProtection protection, long size, string name) {
            bool ro = protection == MapProtection.PageReadOnly;
            try {
                FileStream fs = new FileStream(path, FileMode.Open, ro ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite);
                return new MemoryMappedFile(MMF.MemoryMappedFile.CreateFromFile(fs, name, size,
                    ro ? MMF.MemoryMappedFileAccess.Read : MMF.MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, false));
            }
            catch (IOException ex) {
                throw new FileMapIOException(ex.Message);
            }
            catch (UnauthorizedAccessException ex) {
                throw new FileMapIOException(ex.Message);
            }
        }

        /// <summary>
        /// Pointer to the byte at offset; one view per file, released by Dispose.
        /// </summary>
        public IntPtr MapView(MapAccess access, long offset, int size) {
            if (_view != null)
                throw new FileMapIOException("view already mapped");
            _view = _file.CreateViewAccessor(offset, size, access == MapAccess.FileMapRead ? MMF.MemoryMappedFileAccess.Read : MMF.MemoryMappedFileAccess.ReadWrite);
            // The accessor holds the handle until Dispose, so the address stays valid till then.
            return new IntPtr(_view.SafeMemoryMappedViewHandle.DangerousGetHandle().ToInt64() + _view.PointerOffset);
        }

        public void Dispose() {
            if (_view != null) {
                _view.Dispose();
                _view = null;
            }
            if (_file != null) {
                _file.Dispose();
                _file = null;
            }
        }
    }
}
