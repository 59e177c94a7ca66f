/*
 * A minimal generic set that stores each value as both key and value of a non-generic Hashtable,
 * so counting, membership and removal follow the Hashtable's hashing and equality. Enumeration
 * wraps the Hashtable's dictionary enumerator and yields its keys cast back to T, so the order is
 * the Hashtable's and not the order in which values were added.
 */
using System.Collections;
using System.Collections.Generic;

namespace Brarevan.Collections {
    public class HashSet<T> : IEnumerable<T> {
        Hashtable _data;
        public HashSet() {
            _data = new Hashtable();
        }
        public int Count { get { return _data.Count; } }

        public void Add(T val) {
            // Hashtable.Add throws ArgumentException when the value is already present and
            // ArgumentNullException for null, so callers must check Contains first if duplicates
            // are possible.
            _data.Add(val, val);
        }
        public void Remove(T val) {
            // Removing a value that is not present does nothing.
            _data.Remove(val);
        }
        public bool Contains(T val) {
            return _data.ContainsKey(val);
        }

        public IEnumerator<T> GetEnumerator() {
            IDictionaryEnumerator e = _data.GetEnumerator();
            return new Enumerator(e);
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return new Enumerator(_data.GetEnumerator());
        }

        private class Enumerator : IEnumerator<T> {
            IDictionaryEnumerator _enumerator;
            public Enumerator(IDictionaryEnumerator e) {
                _enumerator = e;
            }
            public T Current {
                get { return (T)_enumerator.Key; }
            }
            public void Dispose() {
            }
            object IEnumerator.Current {
                get { return _enumerator.Key; }
            }
            public bool MoveNext() {
                return _enumerator.MoveNext();
            }
            public void Reset() {
                _enumerator.Reset();
            }
        }
    }
}
