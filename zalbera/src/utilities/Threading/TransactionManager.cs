/*
 * Tracks pending transactions by id, each holding caller-supplied success and failure values plus
 * a timeout callback. StartTransaction stores the entry in waitingResponses and its expiry time in
 * the sorted timeouts list, then wakes the background timeout thread. CompleteWithSuccess and
 * CompleteWithFailure remove the entry and hand the stored value back; the manager never invokes
 * it. At expiry, the timeout thread removes the entry if it is still present and runs its timeout
 * callback. Because removal from the concurrent dictionary is atomic, only one of success, failure
 * or timeout gets a given entry.
 */
using zalbera.services.definitions;
using CSharp.Toolkit.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace zalbera.utilities.Threading
{
    internal class TransactionManager<TTransaction> where TTransaction : IEqualityComparer<TTransaction>
    {
        /// <summary>
        /// Sorted by expiry time, so index 0 is always the next to expire. Completing a transaction
        /// leaves its entry here. The timeout thread discards it once that time passes.
        /// </summary>
        private SortedList<DateTime, TTransaction> timeouts;
        /// <summary>
        /// Whichever path removes an id from here first owns its cached data. Later attempts to
        /// remove it log an error and get defaults.
        /// </summary>
        private ConcurrentDictionary<TTransaction, TransactionManager<TTransaction>.ResponseCacheData> waitingResponses;
        /// <summary>
        /// Signalled by StartTransaction so the timeout thread stops waiting and recomputes its
        /// wait from the new earliest expiry.
        /// </summary>
        private AutoResetEvent waitEvent;
        private Thread timeOutThread;

        private const int DEFAULT_TIMEOUT = 24000;
        /// <summary>
        /// Milliseconds the timeout thread waits when no expiries are queued, unless it is woken
        /// earlier.
        /// </summary>
        private const int DEFAULT_WAITTIME = 5000;
        private string MODULE_NAME = "TransactionManager<TTransaction>";

        public TransactionManager(int timeout = DEFAULT_TIMEOUT)
        {
            Log.Info(MODULE_NAME, "TransactionManager construction: {0}", DEFAULT_TIMEOUT);
            waitingResponses = new ConcurrentDictionary<TTransaction, TransactionManager<TTransaction>.ResponseCacheData>();
            timeouts = new SortedList<DateTime, TTransaction>();
            waitEvent = new AutoResetEvent(false);
            Timeout = timeout;

            // A background thread does not keep the process alive. The loop has no exit, so it
            // runs for the manager's lifetime.
            timeOutThread = new Thread(timeoutThread);
            timeOutThread.IsBackground = true;
            timeOutThread.Start();
            Log.Info(MODULE_NAME, "TransactionManager construction complete ");
        }

        public int Timeout { get; private set; }

        /// <summary>
        /// Subscribe to the transaction to capture the success or failure responses.
        /// A timeout event will apply to all subscribed requests.
        /// </summary>
        /// <param name="transactionId">The unique transaction id</param>
        /// <param name="successAction">Action to call upon success</param>
        /// <param name="failAction">Action to call upon failure</param>
        /// <param name="timeoutAction">Action to call upon timeout</param>
        /// <param name="Timeout">Timeout to apply for this transaction</param>
        /// <returns>true if succeeded otherwise false</returns>
        public bool StartTransaction<TSuccess, TFail>(TTransaction transactionId, TSuccess successAction, TFail failAction,
            Action<TTransaction, TaskResult> timeoutAction, int Timeout = DEFAULT_TIMEOUT) 
        {
            // This check gives a clear log for duplicates. TryAdd below still rejects a second
            // caller that races past it.
            if (waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "TransactionManager StartTransaction: {0} already subscribed", transactionId.ToString());
                return false;
            }

            // SubscribedTime uses local time (DateTime.Now), and the timeout thread compares
            // expiries against DateTime.Now as well. The Timeout parameter shadows the property,
            // so omitting it gives DEFAULT_TIMEOUT rather than the constructor's value.
            ResponseCacheData<TSuccess, TFail> newResponseToCache = new ResponseCacheData<TSuccess, TFail>(
                    transactionId,
                    successAction,
                    failAction,
                    DateTime.Now,
                    timeoutAction,
                    Timeout);

            if (!waitingResponses.TryAdd(transactionId, newResponseToCache))
            {
                Log.Error(MODULE_NAME, "TransactionManager Error: Subscribing {0} failed", transactionId.ToString());
                return false;
            }

            lock (timeouts)
            {
                // Example: subscribed at 10:00:00.000 with Timeout 24000, so expiry is
                // 10:00:24.000. If that key already exists, it becomes 10:00:24.0000001, and so
                // on. SortedList throws on duplicate keys.
                DateTime expiry = newResponseToCache.SubscribedTime.AddMilliseconds(Timeout);
                while (timeouts.ContainsKey(expiry))
                    expiry = expiry.AddTicks(1);
                timeouts.Add(expiry, transactionId);
            }
            // Without this, a transaction that expires sooner than the current earliest would wait
            // out the thread's previous wait, up to 5000 ms.
            waitEvent.Set();
            return true;
        }

        /// <summary>
        /// Call this method to complete the transaction with success.
        /// Parameters sent from the StartTransaction will be returned to the caller.
        /// </summary>
        /// <param name="transactionId">The unique transaction id</param>
        /// <returns></returns>
        public TSuccess CompleteWithSuccess<TSuccess>(TTransaction transactionId)
        {
            // Returns default(TSuccess) if the id is unknown or was already completed or timed
            // out. The caller invokes the returned value itself.
            TSuccess successAction = default(TSuccess);
            TTransaction outTransactionId;

            UnSubscribeSuccess<TSuccess>(transactionId, out outTransactionId, out successAction);

            return successAction;
        }

        /// <summary>
        /// Call this method to complete the transaction with success
        /// </summary>
        /// <param name="transactionId">The unique transaction id</param>
        /// <param name="outTransactionId">The unique id to be used by the subscriber</param>
        /// <returns></returns>
        public TSuccess CompleteWithSuccess<TSuccess>(TTransaction transactionId, out TTransaction outTransactionId)
        {
            TSuccess successAction = default(TSuccess);
            UnSubscribeSuccess<TSuccess>(transactionId, out outTransactionId, out successAction);
            return successAction;
        }

        /// <summary>
        /// Call this method to complete the transaction with failure.
        /// Parameters sent from the StartTransaction will be returned to the caller.
        /// </summary>
        /// <param name="transactionId">The unique transaction id</param>
        /// <returns></returns>
        public TFail CompleteWithFailure<TFail>(TTransaction transactionId)
        {
            TFail failAction = default(TFail);
            TTransaction outTransactionId;

            UnSubscribeFail<TFail>(transactionId, out outTransactionId, out failAction);

            return failAction;
        }

        /// <summary>
        /// Call this method to complete the transaction with failure
        /// </summary>
        /// <param name="transactionId">The unique transaction id</param>
        /// <param name="outTransactionId">The unique id to be used by the subscriber</param>
        /// <returns></returns>
        public TFail CompleteWithFailure<TFail>(TTransaction transactionId, out TTransaction outTransactionId)
        {
            TFail failAction = default(TFail);

            UnSubscribeFail<TFail>(transactionId, out outTransactionId, out failAction);

            return failAction;
        }

        /// <summary>
        /// Retrieve the default timeout value that is held by the manager
        /// </summary>
        /// <returns></returns>
        public int GetDefaultTimeout()
        {
            // Always the constant, not the Timeout set by the constructor.
            return DEFAULT_TIMEOUT;
        }

        private void UnSubscribeSuccess<TSuccess>(
            TTransaction transactionId,
            out TTransaction outTransactionId,
            out TSuccess successAction)
        {
            successAction = default(TSuccess);
            outTransactionId = default(TTransaction);

            // Between this check and TryRemove, the timeout thread or another completion may take
            // the entry. That case is handled separately below.
            if (!waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "UnSubscribeSuccess Error: Transaction Id not found to unsubscribe {0}", transactionId.ToString());
                return;
            }
            ResponseCacheData cachedResponse;
            if (!waitingResponses.TryRemove(transactionId, out cachedResponse))
            {
                Log.Error(MODULE_NAME, "UnSubscribeSuccess Error: Failed to remove Transaction Id : {0}", transactionId.ToString());
                return;
            }
            // Throws InvalidCastException if TSuccess differs from the type passed to
            // StartTransaction.
            successAction = (TSuccess)cachedResponse.GetSuccessAction();
            outTransactionId = cachedResponse.TransactionId;
        }

        private void UnSubscribeFail<TFail>(
            TTransaction transactionId,
            out TTransaction outTransactionId,
            out TFail failAction)
        {
            failAction = default(TFail);
            outTransactionId = default(TTransaction);

            if (!waitingResponses.ContainsKey(transactionId))
            {
                Log.Error(MODULE_NAME, "UnSubscribeFail Error: Transaction Id : {0} not found to unsubscribe", transactionId.ToString());
                return;
            }

            ResponseCacheData cachedResponse;
            if (!waitingResponses.TryRemove(transactionId, out cachedResponse))
            {
                Log.Error(MODULE_NAME, "UnSubscribeFail Error: Failed to remove Transaction Id : {0} ", transactionId.ToString());
                return;
            }

            // Throws InvalidCastException if TFail differs from the type passed to
            // StartTransaction.
            failAction = (TFail)cachedResponse.GetFailAction();
            outTransactionId = cachedResponse.TransactionId;
        }

        /// <summary>
        /// Holds the typed success and failure values. The non-generic base lets one dictionary
        /// store entries with different TSuccess/TFail types, read back as object and cast by the
        /// caller.
        /// </summary>
        private class ResponseCacheData<TSuccess, TFail> : ResponseCacheData
        {
            public ResponseCacheData(
                TTransaction transactionId,
                TSuccess successDelegate,
                TFail failureDelegate,
                DateTime subscribedTime,
                Action<TTransaction, TaskResult> timeoutAction,
                int timeOut)
                : base(transactionId, subscribedTime, timeoutAction, timeOut)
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

        private class ResponseCacheData
        {
            public ResponseCacheData(
                TTransaction transactionId,
                DateTime subscribedTime,
                Action<TTransaction, TaskResult> timeoutAction,
                int timeOut
                )
            {
                TransactionId = transactionId;
                SubscribedTime = subscribedTime;
                TimeoutAction = timeoutAction;
                TimeoutRequested = timeOut;
            }

            /// <summary>
            /// Only the generic subclass is ever stored, so these null returns are not reached
            /// through the manager.
            /// </summary>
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

        private void timeoutThread()
        {
            while (true)
            {
                int waitTime = DEFAULT_WAITTIME;
                int timeoutCleanup = 0;

                lock (timeouts)
                {
                    if (timeouts.Count > 0)
                    {
                        // Example: the earliest expiry is 1500 ms away, so the thread waits 1500
                        // ms. A past expiry gives a negative value, which is clamped below.
                        waitTime = (int)(timeouts.Keys[0] - DateTime.Now).TotalMilliseconds;
                    }
                }

                // WaitOne throws for negatives other than -1, and -1 would wait forever, so
                // overdue entries are handled at once with 0.
                if (waitTime <= 0)
                {
                    waitTime = 0;
                }
                
                // Returns early when StartTransaction signals, after which the expiry scan runs
                // anyway.
                waitEvent.WaitOne(waitTime);
                lock (timeouts)
                {
                    // Entries are in ascending expiry order, so expired ones form a prefix. They
                    // are counted here and removed after the loop, because changing a SortedList
                    // while enumerating it throws.
                    foreach (KeyValuePair<DateTime, TTransaction> transactionTimeout in timeouts)
                    {
                        if ((transactionTimeout.Key - DateTime.Now).TotalMilliseconds <= 0)
                        {
                            ResponseCacheData cachedResponse;
                            // Fails when the transaction was already completed. The entry is still
                            // counted so its stale expiry is dropped.
                            if(!waitingResponses.TryRemove(transactionTimeout.Value, out cachedResponse))
                            {
                                Log.Error(MODULE_NAME, "timeoutThread -- Transaction Id already unsubscribed.  No timeout event generated : {0} : {1} ", transactionTimeout.Key.ToString(), transactionTimeout.Value.ToString());
                                timeoutCleanup++;
                                continue;
                            }
                            TTransaction transactionId = cachedResponse.TransactionId;
                            Action<TTransaction, TaskResult> timeoutAction = cachedResponse.TimeoutAction;

                            // Runs the callback on the thread pool so it does not hold the
                            // timeouts lock or delay other expirations. transactionId and
                            // timeoutAction are fresh locals for each iteration, so each task
                            // captures its own values.
                            Task.Run(() =>
                                {
                                    timeoutAction(transactionId, new TaskResult());
                                });

                            timeoutCleanup++;
                        }
                    }

                    // Removes exactly the counted prefix, starting from index 0 each time.
                    while (timeoutCleanup-- != 0)
                    {
                        timeouts.RemoveAt(0);
                    }
                }
            }
        }
    }
}
