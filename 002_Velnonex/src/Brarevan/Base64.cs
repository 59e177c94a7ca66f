using System;
using System.Text;

namespace Brarevan {
    /// <summary>
    /// Base64 with the text kept as ASCII bytes on the encoding side.
    /// </summary>
    public static class Base64 {
        public static byte[] Encode(byte[] data) {
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
        }
        public static byte[] Decode(string text) {
            return Convert.FromBase64String(text);
        }
    }
}
