/*
 * Identifies a transaction by its string id and carries an optional guard handle. Equality and
 * hashing use only the id, so two instances with the same id but different handles are equal. It
 * implements IEqualityComparer on itself to meet TransactionManager's type constraint.
 */
using System.Collections.Generic;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Threading
{
    public class TransactionInfo : IEqualityComparer<TransactionInfo>
    {
        public string TransactionId { get; }
        /// <summary>
        /// Defaults to 0 through the one-argument constructor, the value CommandGuard treats as no
        /// guard.
        /// </summary>
        public long GuardHandle { get; set; }

        public TransactionInfo(string transactionId) : this(transactionId, 0) { }
        public TransactionInfo(string transactionId, long guardHandle)
        {
            TransactionId = transactionId;
            GuardHandle = guardHandle;
        }

        public bool Equals(TransactionInfo other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return TransactionId == other.TransactionId;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so an instance of a derived type never
            // equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((TransactionInfo)obj);
        }

        public override int GetHashCode()
        {
            // A null TransactionId makes this throw NullReferenceException.
            return TransactionId.GetHashCode();
        }

        bool IEqualityComparer<TransactionInfo>.Equals(TransactionInfo x, TransactionInfo y)
        {
            // Delegates to x, so a null x throws rather than returning false.
            return x.Equals(y);
        }

        int IEqualityComparer<TransactionInfo>.GetHashCode(TransactionInfo obj)
        {
            return obj.GetHashCode();
        }

        public override string ToString()
        {
            return TransactionId;
        }
    }
}
