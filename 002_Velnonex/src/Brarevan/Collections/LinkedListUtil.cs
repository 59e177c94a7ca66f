using System;
using System.Collections.Generic;

namespace Brarevan.Collections {
    public static class LinkedListUtil {
        /// <summary>
        /// Calls action on every element in order and removes those for which it returns true.
        /// </summary>
        public static void ActionWithRemove<T>(LinkedList<T> list, Func<T, bool> action) {
            LinkedListNode<T> n = list.First;
            while (n != null) {
                LinkedListNode<T> next = n.Next;
                if (action(n.Value)) list.Remove(n);
                n = next;
            }
        }
    }
}
