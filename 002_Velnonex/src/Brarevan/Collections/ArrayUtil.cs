namespace Brarevan.Collections {
    public static class ArrayUtil {
        /// <summary>
        /// A null array contains nothing.
        /// </summary>
        public static bool Contains(int[] array, int value) {
            return array != null && System.Array.IndexOf(array, value) >= 0;
        }
    }
}
