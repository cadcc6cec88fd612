/*
 * Adapts a caller-supplied delegate to the generic and non-generic comparer interfaces, so a
 * lambda can be used where an IComparer is expected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace zalbera.utilities
{
    public class ComparerMethod<T> : IComparer<T>, IComparer
    {
        public Func<T, T, int> Comparer { get; set; }

        public int Compare(T x, T y)
        {
            return Comparer(x, y);
        }

        /// <summary>
        /// Casts both objects to T, so an argument of another type throws InvalidCastException;
        /// null reaches the delegate only when T allows null.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Comparer((T)x, (T)y);
        }
    }
}
