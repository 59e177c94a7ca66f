namespace Brarevan.IO {
    public static class FileUtil {
        public static byte[] ReadAllFile(string filename) {
            return System.IO.File.ReadAllBytes(filename);
        }
    }
}
