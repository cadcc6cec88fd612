/*
 * Identifies a transaction by its id alone for equality and hashing. GuardHandle can change and
 * plays no part in comparison, so two instances with the same id but different handles are equal.
 * The class also acts as its own IEqualityComparer by passing to the instance methods.
 */
using System.Collections.Generic;

namespace zalbera.services.canvas {
    class TransactionInfo : IEqualityComparer<TransactionInfo> {
        public string TransactionId { get; }
        public long GuardHandle { get; set; }

        public TransactionInfo(string transactionId) : this(transactionId, 0L) { }

        public TransactionInfo(string transactionId, long guardHandle) {
            TransactionId = transactionId;
            GuardHandle = guardHandle;
        }

        public bool Equals(TransactionInfo other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            // GuardHandle is not compared here.
            return TransactionId == other.TransactionId;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            // The exact runtime type must match, so an instance of a derived type never equals a
            // base instance.
            if (obj.GetType() != GetType()) {
                return false;
            }
            return Equals((TransactionInfo)obj);
        }

        public override int GetHashCode() {
            return TransactionId.GetHashCode();
        }

        bool IEqualityComparer<TransactionInfo>.Equals(TransactionInfo x, TransactionInfo y) {
            // x must be non-null, because the call is made on it.
            return x.Equals(y);
        }

        int IEqualityComparer<TransactionInfo>.GetHashCode(TransactionInfo obj) {
            return obj.GetHashCode();
        }

        public override string ToString() {
            return TransactionId;
        }
    }
}
