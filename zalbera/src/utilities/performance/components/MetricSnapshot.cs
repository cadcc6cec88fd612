using System;
using System.Collections.Generic;
using System.Linq;

namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Basic metric snapshot holding the query timestamp and the units.
    /// </summary>
    public class MetricSnapshot
    {
        /// <summary>
        /// Corresponds to when the metric was queried.
        /// </summary>
        public readonly TimeSpan Timestamp;

        /// <summary>
        /// Metric units.
        /// </summary>
        public readonly MetricUnits Units;

        public MetricSnapshot(TimeSpan timestamp, MetricUnits units)
        {
            Timestamp = timestamp;
            Units = units;
        }
    }

    /// <summary>
    /// Metric snapshot holding a typed value.
    /// </summary>
    /// <typeparam name="T">Snapshot value type.</typeparam>
    public class MetricSnapshot<T> : MetricSnapshot, IComparable<MetricSnapshot<T>>
        where T : struct
    {
        /// <summary>
        /// Actual queried metric snapshot value.
        /// </summary>
        public readonly T Value;

        public MetricSnapshot(TimeSpan timestamp, T value, MetricUnits units)
            : base(timestamp, units)
        {
            Value = value;
        }

        /// <summary>
        /// Computes the average value of a collection of snapshots.
        /// </summary>
        public static T Avg(IEnumerable<MetricSnapshot<T>> items, int count)
        {
            // count is the divisor and should equal the number of items. For 2, 4 and 6 with a
            // count of 3 the result is 4. A count of 0 returns default(T).
            if (count == 0) return default(T);
            // Summed as double, so integer values are neither truncated nor overflowed before the
            // division.
            var avg = items.Select(x => MetricConversions<T, double>.Convert(x.Value)).Aggregate(0.0, (current, value) => value + current) / count;
            return MetricConversions<double, T>.Convert(avg);
        }

        /// <summary>
        /// Returns the snapshot with the maximum value between two employed snapshots.
        /// </summary>
        public static MetricSnapshot<T> Max(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) 
        {
            // Ties return lhs.
            return lhs >= rhs ? lhs : rhs;
        }

        /// <summary>
        /// Returns the snapshot with the minimum value between two employed snapshots.
        /// </summary>
        public static MetricSnapshot<T> Min(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs)
        {
            return lhs <= rhs ? lhs : rhs;
        }

        // ReSharper disable InconsistentNaming
        public static bool operator ==(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return MetricOperations<T>.AreEqual(lhs.Value, rhs.Value); }
        /// <summary>
        /// These operators compare Value only, never Timestamp. Comparing a snapshot with null
        /// through == dereferences null and throws. Test with "is null" or ReferenceEquals instead.
        /// </summary>
        public static bool operator !=(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return !MetricOperations<T>.AreEqual(lhs.Value, rhs.Value); }
        public static bool operator < (MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return  MetricOperations<T>.LessThan(lhs.Value, rhs.Value); }
        public static bool operator <=(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return  MetricOperations<T>.LessThanOrEqual(lhs.Value, rhs.Value); }
        public static bool operator > (MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return  MetricOperations<T>.GreaterThan(lhs.Value, rhs.Value); }
        public static bool operator >=(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return  MetricOperations<T>.GreaterThanOrEqual(lhs.Value, rhs.Value); }

        /// <summary>
        /// Arithmetic yields a bare T, not a new snapshot.
        /// </summary>
        public static T operator +(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return MetricOperations<T>.Add(lhs.Value, rhs.Value); }
        public static T operator -(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return MetricOperations<T>.Subtract(lhs.Value, rhs.Value); }
        public static T operator *(MetricSnapshot<T> lhs, MetricSnapshot<T> rhs) { return MetricOperations<T>.Multiply(lhs.Value, rhs.Value); }
        public static T operator *(MetricSnapshot<T> lhs, T rhs) { return MetricOperations<T>.Multiply(lhs.Value, rhs); }
        public static T operator /(MetricSnapshot<T> num, MetricSnapshot<T> den) { return MetricOperations<T>.Divide(num.Value, den.Value); }
        public static T operator /(MetricSnapshot<T> num, T den) { return MetricOperations<T>.Divide(num.Value, den); }
        // ReSharper restore InconsistentNaming

        public int CompareTo(MetricSnapshot<T> other)
        {
            // Uses the tolerant == above, so float and double snapshots within the epsilon sort as
            // equal.
            if (this == other) return 0;
            if (this < other) return -1;
            return 1;
        }

        public string Format()
        {
            return MetricFormat<T>.Format(Value, Units);
        }

        public override string ToString()
        {
            // Renders as "[timestamp · formatted value]", with the TimeSpan in its default format.
            return $"[{Timestamp} · {Format()}]";
        }
    }
}
