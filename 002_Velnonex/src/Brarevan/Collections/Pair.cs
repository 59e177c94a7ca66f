namespace Brarevan.Collections {
    /// <summary>
    /// Two values held together in public fields.
    /// </summary>
    public class Pair<T1, T2> {
        public T1 first;
        public T2 second;
        public Pair(T1 f, T2 s) {
            first = f;
            second = s;
        }
    }
}
