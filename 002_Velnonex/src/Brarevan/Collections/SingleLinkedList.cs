using System;
using System.Collections;
using System.Collections.Generic;

namespace Brarevan.Collections {
    /// <summary>
    /// Singly linked list for short lists; elements keep their order of addition.
    /// </summary>
    public class SingleLinkedList<T> : IEnumerable<T> {
        private class Node {
            public T value;
            public Node next;
        }
        private Node _head, _tail;
        private int _count;

        public int Count { get { return _count; } }

        public void Add(T value) {
            Node n = new Node();
            n.value = value;
            if (_tail == null) _head = n; else _tail.next = n;
            _tail = n;
            _count++;
        }
        /// <summary>
        /// Removes the first element equal to value; returns false when there is none.
        /// </summary>
        public bool Remove(T value) {
            Node prev = null;
            for (Node n = _head; n != null; prev = n, n = n.next) {
                if (EqualityComparer<T>.Default.Equals(n.value, value)) {
                    if (prev == null) _head = n.next; else prev.next = n.next;
                    if (_tail == n) _tail = prev;
                    _count--;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// First element that matches, or default(T).
        /// </summary>
        public T Find(Predicate<T> match) {
            for (Node n = _head; n != null; n = n.next)
                if (match(n.value)) return n.value;
            return default(T);
        }

        public IEnumerator<T> GetEnumerator() {
            for (Node n = _head; n != null; n = n.next)
                yield return n.value;
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
