/*
 * Adapts two caller-supplied delegates, one for equality and one for hashing, to the generic and
 * non-generic equality comparer interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace zalbera.utilities
{
    public class EqualityComparerMethod<T> : IEqualityComparer<T>, IEqualityComparer
    {
        public Func<T, int> Hasher { get; set; }

        public Func<T, T, bool> Comparer { get; set; }

        public bool Equals(T x, T y)
        {
            return Comparer(x, y);
        }

        /// <summary>
        /// Implemented explicitly so that it does not clash with the generic Equals; the arguments
        /// are cast to T, as in the non-generic GetHashCode below.
        /// </summary>
        bool IEqualityComparer.Equals(object x, object y)
        {
            return Comparer((T) x, (T) y);
        }

        public int GetHashCode(T x)
        {
            return Hasher(x);
        }

        public int GetHashCode(object x)
        {
            return Hasher((T) x);
        }
    }
}
