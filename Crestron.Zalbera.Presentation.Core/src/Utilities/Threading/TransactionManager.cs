/*
 * Tracks pending request/response transactions, each with its own deadline. StartTransaction
 * stores the caller's success and failure callbacks under the transaction key and queues the
 * deadline. The matching CompleteWith call removes the entry and returns the stored callback for
 * the caller to run. A background thread sleeps until the earliest deadline, or until woken by a
 * new transaction. It then drops expired entries and queues their timeout callbacks to the thread
 * pool. Whichever side removes the key from waitingResponses first owns the transaction; the other
 * side finds nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Threading
{
    using System.Linq;
    using Crestron.Zalbera.Common.Impl.Canvas;

    /// <summary>
    /// The dictionary is built without a comparer, so keys are matched through the type's Equals
    /// and GetHashCode overrides.
    /// </summary>
    public class TransactionManager<TTransaction> where TTransaction : IEqualityComparer<TTransaction>
    {
        /// <summary>
        /// 24000 ms. This value also acts as the marker in StartTransaction for "use this manager's
        /// Timeout".
        /// </summary>
        private const int DefaultTimeout = 24000;
        public int Timeout { get; private set; }

        /// <summary>
        /// With nothing pending, the thread wakes every 5000 ms to recheck.
        /// </summary>
        private const int DefaultWaittime = 5000;
        /// <summary>
        /// nameof on a type parameter yields the literal text TTransaction, so every instance logs
        /// under the same name whatever the type argument.
        /// </summary>
        private string MODULE_NAME = "TransactionManager<" + nameof(TTransaction) + ">";
        /// <summary>
        /// Maps deadline to transaction key, kept in ascending deadline order, and is guarded by
        /// lock(timeouts).
        /// </summary>
        private SortedList<DateTime, TTransaction> timeouts;
        private ConcurrentDictionary<TTransaction, ResponseCacheData> waitingResponses;
        /// <summary>
        /// Signalled after each new deadline is added, so the thread recomputes its wait in case
        /// the new one is earliest.
        /// </summary>
        AutoResetEvent waitEvent;

        Thread timeOutThread;

        /// <summary>
        /// Non-generic base so one dictionary can hold entries with different callback types. The
        /// base returns null for both callbacks.
        /// </summary>
        private class ResponseCacheData
        {   
            public ResponseCacheData(TTransaction transactionId, DateTime subscribedTime, Action<TTransaction, TaskResult> timeoutAction, int timeOut)
            {
                TransactionId = transactionId;
                SubscribedTime = subscribedTime;
                TimeoutAction = timeoutAction;
                TimeoutRequested = timeOut;
            }

            public virtual object GetSuccessAction()
            {
                return null;
            }

            public virtual object GetFailAction()
            {
                return null;
            }

            public TTransaction TransactionId { get; private set; }
            public DateTime SubscribedTime { get; private set; }
            public int TimeoutRequested { get; private set; }
            public Action<TTransaction, TaskResult> TimeoutAction { get; private set; }
        }

        private class ResponseCacheData<TSuccess, TFail> : ResponseCacheData
        {
            public ResponseCacheData(TTransaction transactionId, TSuccess successDelegate, TFail failureDelegate, DateTime subscribedTime, Action<TTransaction, TaskResult> timeoutAction, int timeOut) : base (transactionId, subscribedTime, timeoutAction, timeOut)
            {
                FailureAction = failureDelegate;
                SuccessAction = successDelegate;
            }

            public override object GetSuccessAction()
            {
                return SuccessAction;
            }

            public override object GetFailAction()
            {
                return FailureAction;
            }

            public TFail FailureAction { get; private set; }
            public TSuccess SuccessAction { get; private set; }
        }

        /// <summary>
        /// The timeout thread starts at once and loops for the life of the process. Marking it
        /// background keeps it from holding the process open at exit.
        /// </summary>
        public TransactionManager(int timeout = DefaultTimeout)
        {
            Log.Info(MODULE_NAME, "TransactionManager construction: {0}", DefaultTimeout);
            waitingResponses = new ConcurrentDictionary<TTransaction, ResponseCacheData>();
            // The comparer never reports two deadlines equal, so transactions that share a deadline
            // are kept side by side (in start order) instead of the second Add throwing.
            timeouts = new SortedList<DateTime, TTransaction>(Comparer<DateTime>.Create((x, y) => x < y ? -1 : 1));
            // Auto-reset: one Set releases a single wait and clears itself.
            waitEvent = new AutoResetEvent(false);
            Timeout = timeout;

            timeOutThread = new Thread(timeoutThread);
            timeOutThread.IsBackground = true;
            timeOutThread.Start();

            Log.Info(MODULE_NAME, "TransactionManager construction complete ");
        }

        /// <summary>
        /// Returns false if the key is already pending or if a concurrent start won the add. The
        /// Timeout parameter shadows the property. Omitting it, or passing exactly 24000, means
        /// this manager's Timeout is used instead; a manager built with 10000 then gives a 10 s
        /// deadline.
        /// </summary>
        public bool StartTransaction<TSuccess, TFail>(TTransaction transactionId, TSuccess successAction, TFail failAction, Action<TTransaction, TaskResult> timeoutAction, int Timeout = DefaultTimeout)
        {
            // The ContainsKey check gives the clear log message. TryAdd below still catches a
            // concurrent start of the same key.
            if (waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "TransactionManager StartTransaction: {0} already subscribed", transactionId.ToString());
                return false;
            }

            if (Timeout == DefaultTimeout)
            {
                Timeout = this.Timeout;
            }

            // The subscribe time is local DateTime.Now, the same clock the timeout thread compares
            // against.
            ResponseCacheData<TSuccess, TFail> data = new ResponseCacheData<TSuccess, TFail>(transactionId, successAction, failAction, DateTime.Now, timeoutAction, Timeout);

            if (!waitingResponses.TryAdd(transactionId, data))
            {
                Log.Error(MODULE_NAME, "TransactionManager Error: Subscribing {0} failed", transactionId.ToString());
                return false;
            }

            lock (timeouts)
            {
                // Deadline is subscribe time plus Timeout. A transaction started at time T with
                // 24000 gets key T + 24 s.
                timeouts.Add(data.SubscribedTime.AddMilliseconds(Timeout), transactionId);
            }

            // Wakes the timeout thread so it does not keep sleeping past a deadline earlier than
            // the one it was waiting for.
            waitEvent.Set();
            return true;
        }

        /// <summary>
        /// Returns the stored success callback, or default when the key is not pending because it
        /// was already completed or timed out. TSuccess must match the type given to
        /// StartTransaction, or the cast throws.
        /// </summary>
        public TSuccess CompleteWithSuccess<TSuccess>(TTransaction transactionId)
        {
            TSuccess successAction = default(TSuccess);
            TTransaction unusedTransactionId;
            UnSubscribeSuccess(transactionId, out unusedTransactionId, out successAction);

            return successAction;
        }

        /// <summary>
        /// The out value is the key object stored by StartTransaction. This matters when keys
        /// compare equal by id alone but carry other data, such as TransactionInfo's GuardHandle.
        /// </summary>
        public TSuccess CompleteWithSuccess<TSuccess>(TTransaction transactionId, out TTransaction outTransactionId)
        {
            TSuccess successAction = default(TSuccess);
            UnSubscribeSuccess(transactionId, out outTransactionId, out successAction);

            return successAction;
        }

        public TFail CompleteWithFailure<TFail>(TTransaction transactionId)
        {
            TFail failAction = default(TFail);
            TTransaction unusedTransactionId;
            UnSubscribeFail(transactionId, out unusedTransactionId, out failAction);

            return failAction;
        }

        public TFail CompleteWithFailure<TFail>(TTransaction transactionId, out TTransaction outTransactionId)
        {
            TFail failAction = default(TFail);
            UnSubscribeFail(transactionId, out outTransactionId, out failAction);

            return failAction;
        }

        /// <summary>
        /// Returns the constant, not the timeout given to the constructor; the Timeout property
        /// holds that.
        /// </summary>
        public int GetDefaultTimeout()
        {
            return DefaultTimeout;
        }

        private void
            UnSubscribeSuccess<TSuccess>(TTransaction transactionId, out TTransaction outTransactionId,
                out TSuccess successAction)
        {   
            successAction = default(TSuccess);
            outTransactionId = default(TTransaction);

            // Only the log message depends on this check. TryRemove below decides whether this
            // call or the timeout thread owns the entry.
            if (!waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "UnSubscribeSuccess Error: Transaction Id not found to unsubscribe {0}", transactionId.ToString());
                return;
            }

            ResponseCacheData responseCacheData;

            // The deadline is left in timeouts. The timeout thread later fails to find the key,
            // logs it and drops the deadline.
            if (!waitingResponses.TryRemove(transactionId, out responseCacheData))
            {
                Log.Error(MODULE_NAME, "UnSubscribeSuccess Error: Failed to remove Transaction Id : {0}", transactionId.ToString());
                return;
            }
            
            successAction = (TSuccess)responseCacheData.GetSuccessAction();
            outTransactionId = responseCacheData.TransactionId;
        }

        private void
            UnSubscribeFail<TFail>(TTransaction transactionId, out TTransaction outTransactionId, out TFail failAction)
        {   
            failAction = default(TFail);
            outTransactionId = default(TTransaction);
            
            if (!waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "UnSubscribeFail Error: Transaction Id : {0} not found to unsubscribe", transactionId.ToString());
                return;
            }

            ResponseCacheData responseCacheData;

            if (!waitingResponses.TryRemove(transactionId, out responseCacheData))
            {
                Log.Error(MODULE_NAME, "UnSubscribeFail Error: Failed to remove Transaction Id : {0} ", transactionId.ToString());
                return;
            }
            
            // Same cast rule as the success path: TFail must match the type used at start.
            failAction = (TFail)responseCacheData.GetFailAction();
            outTransactionId = responseCacheData.TransactionId;
        }

        private void timeoutThread()
        {
            while (true)
            {
                int timeout = DefaultWaittime;
                int expiredCount = 0;
                lock (timeouts)
                {
                    if (timeouts.Count > 0)
                    {
                        // Keys are ascending, so index 0 is the earliest deadline. With a deadline
                        // 300 ms away, the wait is 300.
                        timeout = (int)(timeouts.Keys.ElementAt(0) - DateTime.Now).TotalMilliseconds;
                    }
                }

                // An overdue deadline gives a negative wait. WaitOne treats -1 as wait forever and
                // rejects other negatives, so the wait is clamped to 0 for an immediate scan.
                if (timeout <= 0)
                {
                    timeout = 0;
                }

                // Returns on a Set or after the timeout; either way the scan below runs.
                waitEvent.WaitOne(timeout);

                lock (timeouts)
                {
                    // Entries can't be removed while enumerating, so expired ones are counted here
                    // and removed afterwards. One clock reading, so the expired ones are a prefix.
                    DateTime now = DateTime.Now;
                    foreach (KeyValuePair<DateTime, TTransaction> timeoutEvent in timeouts)
                    {
                        double t = (timeoutEvent.Key - now).TotalMilliseconds;

                        if (t <= 0)
                        {
                            ResponseCacheData pendingData;
                            // A failed removal means the transaction already completed. Its
                            // deadline is still counted so it is removed below.
                            if (!waitingResponses.TryRemove(timeoutEvent.Value, out pendingData))
                            {
                                Log.Error(MODULE_NAME, "timeoutThread -- Transaction Id already unsubscribed.  No timeout event generated : {0} : {1} ", timeoutEvent.Key.ToString(), timeoutEvent.Value.ToString());
                                expiredCount++;
                            }
                            else
                            {
                                // The entry is removed before the callback is queued, so a late
                                // completion cannot run it as well, and the task never reads the
                                // dictionary. Running the callback on another thread
                                // keeps a slow callback from holding the timeouts lock.
                                Action<TTransaction, TaskResult> timeoutAction = pendingData.TimeoutAction;
                                // Copied into locals so the queued lambda captures only the
                                // callback and key, not the cache entry.
                                TTransaction transactionId = pendingData.TransactionId;

                                //  Invoke any timouts on a separate thread
                                Task.Run(() => timeoutAction.Invoke(transactionId, new TaskResult()));
                                expiredCount++;
                            }
                        }
                    }

                    // Removes the first expiredCount deadlines. With three pending and two
                    // expired, index 0 is removed twice, leaving the third.
                    while (expiredCount-- != 0)
                    {
                        timeouts.RemoveAt(0);
                    }
                }
            }
        }
    }
}
