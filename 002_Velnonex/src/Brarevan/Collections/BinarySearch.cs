using System.Collections.Generic;

namespace Brarevan.Collections {
    /// <summary>
    /// Searches a list sorted in ascending order by key. The comparator returns item minus key
    /// in sign: negative when the item lies before the key, 0 when equal, positive after.
    /// </summary>
    public static class BinarySearch<T, K> {
        public delegate int Comparator(T item, K key);

        /// <summary>
        /// Index of an item equal to the key, or -1.
        /// </summary>
        public static int FindExact(List<T> list, K key, Comparator comp) {
            int i = FindLowerBound(list, key, comp);
            return i < list.Count && comp(list[i], key) == 0 ? i : -1;
        }
        /// <summary>
        /// Index of the first item not before the key; list.Count when every item is before it.
        /// </summary>
        public static int FindLowerBound(List<T> list, K key, Comparator comp) {
            int lo = 0, hi = list.Count;
            while (lo < hi) {
                int mid = (lo + hi) / 2;
                if (comp(list[mid], key) < 0) lo = mid + 1; else hi = mid;
            }
            return lo;
        }
        /// <summary>
        /// Index of the first item after the key; list.Count when no item is after it.
        /// </summary>
        public static int FindUpperBound(List<T> list, K key, Comparator comp) {
            int lo = 0, hi = list.Count;
            while (lo < hi) {
                int mid = (lo + hi) / 2;
                if (comp(list[mid], key) <= 0) lo = mid + 1; else hi = mid;
            }
            return lo;
        }
    }
}
