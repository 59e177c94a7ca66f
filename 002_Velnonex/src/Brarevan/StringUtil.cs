using System;
using System.Collections.Generic;
using System.Text;

namespace Brarevan {
    public static class StringUtil {
        /// <summary>
        /// Joins the texts that f makes of the items, separated by sep.
        /// </summary>
        public static string ConcatObject<T>(IEnumerable<T> items, Converter<T, string> f, char sep) {
            StringBuilder bld = new StringBuilder();
            foreach (T item in items) {
                if (bld.Length > 0) bld.Append(sep);
                bld.Append(f(item));
            }
            return bld.ToString();
        }
        public static string ConcatString(List<string> items, string sep) {
            return string.Join(sep, items.ToArray());
        }
    }
}
