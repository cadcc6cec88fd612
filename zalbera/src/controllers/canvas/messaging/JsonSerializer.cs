/*
 * Implements JSON-RPC 2.0 messaging over strings. Outgoing notifications and requests are
 * serialized and handed to the OutboundMessage event, and text passed to Inbound is parsed and
 * dispatched as a notification, request or response. Each outgoing request is recorded in a
 * transaction table keyed by its id, and the matching response removes the entry and completes the
 * caller's IResponsePromise with the result or the error. A one-shot timer, guarded by the lock on
 * the transaction table, fires at the earliest expiry, fails expired transactions with TimedOut,
 * and rearms itself while any remain. Incoming requests are raised through RequestReceived with a
 * Response object that sends the reply back out through the same outbound event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSharp.Toolkit.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zalbera.services.canvas.serialization;

namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// Instances share the request id counter, since GenerateId and its state are static, but each
    /// instance keeps its own transaction table and timer.
    /// </summary>
    internal class JsonSerializer
    {
        public static String JsonRpcVersion = "2.0";

        /// <summary>
        /// Log tag passed to every Log.Info call in this class.
        /// </summary>
        private const String Tag = "am.controllers.canvas.jsonRpc.msg.serializer";
        /// <summary>
        /// Pending requests keyed by request id. It is also the lock object for the timer field and
        /// for every read or change of this table.
        /// </summary>
        private readonly Dictionary<Int32, Transaction> _transactions = new Dictionary<Int32, Transaction>();
        /// <summary>
        /// Property names stripped from messages before they are logged. Matching is by exact,
        /// case-sensitive name at any depth.
        /// </summary>
        private static readonly IList<String> LogMessageRestrictedProperties = new List<String> { "Passcode" };
        private TimeSpan _timeout;
        /// <summary>
        /// One-shot timer that is non-null only while an expiry check is pending.
        /// ScheduleTransactionTimer creates it and StopTransactionTimer disposes it.
        /// </summary>
        private System.Threading.Timer _transactionTimer;

        //********************************************************
        // Constructor
        //********************************************************
        public JsonSerializer (TimeSpan timeout)
        {
            _timeout = timeout;
        }


        //********************************************************
        // Properties
        //********************************************************
        public TimeSpan Timeout
        {
            // Read at each expiry check and whenever the timer is armed, so a change applies to
            // later checks while an already armed timer keeps its wait.
            get { return _timeout; }
            set { _timeout = value; }
        }


        //********************************************************
        // Events
        //********************************************************
        public event Action<JsonSerializer, String, JToken> NotificationReceived;
        /// <summary>
        /// Handlers get an IResponse to send their reply. If a handler throws, an Internal error
        /// response is sent instead.
        /// </summary>
        public event Action<JsonSerializer, String, JToken, IResponse> RequestReceived;
        /// <summary>
        /// Receives every serialized message to transmit. With no subscriber, messages are dropped
        /// without notice.
        /// </summary>
        public event Action<JsonSerializer, String> OutboundMessage;

        /// <summary>
        /// Stops the timer and removes only the transactions already past the timeout, printing
        /// each one to the console instead of failing its promise. Transactions still within the
        /// timeout stay registered.
        /// </summary>
        public void Disconnected()
        {
			StopTransactionTimer ();
			foreach (var transaction in GetTimedOutTransactions ())
			{
				System.Console.WriteLine ("Transaction  DISCARDED  method: {0}  sent: {1}", transaction.Method, (ZalbeRaCanvasSender.Now - transaction.Timestamp));
			}
		}
			

        //********************************************************
        // Methods - Public
        //********************************************************
        public void Inbound (String message)
        {
            // Throws the Json.NET reader exception on text that is not valid JSON.
            var value = JToken.Parse (message);
            // Objects are logged through SanitizeMessage, which parses the text again, so
            // restricted properties never reach the log. Other token types are logged as is before
            // being rejected.
            Log.Info (Tag, "Inbound: Message: " + (value.Type == JTokenType.Object ? SanitizeMessage (message) : value.ToString (Formatting.Indented)));
            switch (value.Type)
            {
                case JTokenType.Object:
                    ProcessInbound ((JObject) value);
                    break;
                // Only a single object is processed. An array (a JSON-RPC batch) or a bare value
                // is rejected.
                default:
                    throw new ArgumentOutOfRangeException ("message");
            }
        }

        public void Notification (String method, Object parameters)
        {
            // A notification has no id, so no transaction is recorded and no reply is expected.
            var request = new JsonNotificationMessage
                {
                    JsonRpc = JsonRpcVersion,
                    Method = method,
					Parameters = parameters
                };
            // Null values are omitted, so null parameters leave out "params" entirely.
            RaiseOutbound (JsonConvert.SerializeObject (request,
                                                        Formatting.None,
                                                        new JsonSerializerSettings
                                                            {
                                                                NullValueHandling = NullValueHandling.Ignore,
                                                                ContractResolver = new JsonRequirePropertyResolver()
                                                            }));
        }

        public void Request (String method, Object parameters, IResponsePromise response)
        {
            // The id comes from the shared counter and is the key that the response will be
            // matched by.
            var request = new JsonRequestMessage
                {
                    JsonRpc = JsonRpcVersion,
                    Id = GenerateId (),
                    Method = method,
                    Parameters = parameters
                };
            // Unlike notifications, nulls are not ignored here, so null parameters are written as
            // "params": null, and the text is indented.
            var message = JsonConvert.SerializeObject (request,
                                                       Formatting.Indented,
                                                       new JsonSerializerSettings
                                                           {
                                                               ContractResolver = new JsonRequirePropertyResolver()
                                                           });

            Log.Info (Tag, "Request: Message: " + SanitizeMessage (message));

            // The transaction is registered before the message is raised, so a response that
            // arrives while the outbound handler is still running finds its entry.
            AddTransaction (request, response);
            RaiseOutbound (message);
        }

        /// <summary>
        /// Works on a parsed copy, so the text actually sent is unchanged. It expects a JSON
        /// object, because JObject.Parse throws for other text.
        /// </summary>
        private String SanitizeMessage (string json)
        {
            var message = JObject.Parse (json);
            // Every property at any depth whose name is in the restricted list is removed from its
            // parent. For example, {"params":{"Passcode":"x","a":1}} is logged as
            // {"params":{"a":1}}.
            message.DescendantsAndSelf ().OfType <JProperty> ().Where (
                value =>
                    {
                        foreach (var str in LogMessageRestrictedProperties)
                        {
                            if (value.Name == str)
                            {
                                return true;
                            }
                        }
                        return false;
                    })
                .Remove ();
            return message.ToString (Formatting.Indented);
        }

        //********************************************************
        // Methods - Private - JSON-RPC
        //********************************************************
        private static readonly object IdSync = new object ();
        /// <summary>
        /// Shared by all instances; the lock keeps concurrent callers from getting the same id.
        /// </summary>
        private static int _id = 0;
        private static Int32 GenerateId ()
        {
            lock (IdSync)
            {
                _id++;

                // With default unchecked arithmetic the counter wraps from Int32.MaxValue to
                // Int32.MinValue and climbs through the negatives. When it reaches 0 it is bumped
                // again, so -1 is followed by 1 and 0 is never issued.
                if (_id == 0)
                    _id++;

                return _id;
            }
        }

        /// <summary>
        /// Takes the same lock as the table. Monitor locks are re-entrant, so this works when
        /// called from ScheduleTransactionTimer or OnTransactionTimeout while they already hold the
        /// lock.
        /// </summary>
        private void StopTransactionTimer ()
        {
            lock (_transactions)
            {
                if (_transactionTimer == null)
                    return;

                _transactionTimer.Dispose ();
                _transactionTimer = null;
            }
        }

        /// <summary>
        /// Called after each new transaction and on each timer tick. Expired transactions are
        /// failed and removed first, so they no longer count as pending.
        /// </summary>
        private void ScheduleTransactionTimer()
        {
            lock (_transactions)
            {
                // This runs while the lock is held, so promise Failed callbacks execute under the
                // lock on the table.
                RaiseTimedOutTransactions ();

                if (!_transactions.Any ())
                {
                    StopTransactionTimer ();
					return;
				}

                // An armed timer is left as it is. Only OnTransactionTimeout clears it, so that a
                // fresh wait is computed.
                if(_transactionTimer != null)
                    return;

				var timeout = Timeout;
				// Example: with a timeout of 30 s, the oldest pending transaction stamped at 100 s
				// and now at 110 s, earliest is 130 s and the wait is 20 s. If that moment is not
				// after now, the check is retried 5 seconds later.
				var earliest = _transactions.Values.Min (x => x.Timestamp) + timeout;
				var now = ZalbeRaCanvasSender.Now;
				var wait = (earliest > now) ? earliest - now : TimeSpan.FromSeconds(5);

				// A period of -1 ms disables periodic signalling, so the callback runs once per
				// arming.
				_transactionTimer = new System.Threading.Timer (delegate (object state) {
					OnTransactionTimeout ();
				}, null, wait, TimeSpan.FromMilliseconds (-1));
            }
        }

        /// <summary>
        /// Clears the fired timer first. Otherwise ScheduleTransactionTimer would see a non-null
        /// timer and return without arming a new one.
        /// </summary>
        private void OnTransactionTimeout ()
        {
            lock (_transactions)
            {
                StopTransactionTimer ();
                ScheduleTransactionTimer ();
            }
        }

		/// <summary>
		/// Returns the expired transactions and, through GetTransaction, removes them from the
		/// table, so each one is reported at most once.
		/// </summary>
		private IEnumerable<Transaction> GetTimedOutTransactions ()
		{
			lock (_transactions)
			{
				var now = ZalbeRaCanvasSender.Now;
				var timeout = Timeout;

				// Ids are copied to an array before GetTransaction removes entries, since removing
				// from the dictionary while its Values are being enumerated would throw.
				return _transactions.Values
				 .Where (x => (x.Timestamp + timeout) <= now)
				 .Select (x => x.Id)
				 .ToArray ()
				 .Select (GetTransaction)
				 .Where (x => x != null)
				 .ToArray ();
			}
		}

        /// <summary>
        /// Uses one timestamp for all messages. Exceptions from a promise are swallowed, so the
        /// remaining transactions are still failed and the timer is still rearmed.
        /// </summary>
        private void RaiseTimedOutTransactions()
        {
            var now = ZalbeRaCanvasSender.Now;
            foreach (var transaction in GetTimedOutTransactions ())
            {
                try
                {
                    // Runs on the caller of Request when reached through AddTransaction, or on the
                    // timer's callback thread when reached through OnTransactionTimeout.
                    transaction.OnError (ErrorCodes.TimedOut, 
						String.Format("Transaction  method: {0}  timed-out: {1}", transaction.Method, (now - transaction.Timestamp)),
                                         null);
                }
                catch
                {}
            }
        }

        private void AddTransaction (JsonRequestMessage request, IResponsePromise response)
        {
            AddTransaction (new Transaction (request.Id, request.Method, request.Parameters, response));
        }

        private void AddTransaction (Transaction transaction)
        {
            lock (_transactions)
            {
                // The indexer replaces any existing entry with the same id instead of throwing.
                _transactions[transaction.Id] = transaction;
                ScheduleTransactionTimer ();
            }
        }

        /// <summary>
        /// Lookup and removal happen under one lock, so each transaction is handed out once. It
        /// returns null for an unknown id.
        /// </summary>
        private Transaction GetTransaction (Int32 id)
        {
            Transaction transaction;
            lock (_transactions)
            {
                _transactions.TryGetValue (id, out transaction);
                _transactions.Remove (id);
            }
            return transaction;
        }

        private void RaiseNotification (String method, JToken parameters)
        {
            // The delegate is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a NullReferenceException. RaiseRequest and RaiseOutbound use
            // the same pattern.
            var callback = NotificationReceived;
            if (callback != null)
            {
                callback (this, method, parameters);
            }
        }

        private void RaiseRequest (String method, JToken parameters, IResponse response)
        {
            var callback = RequestReceived;
            if (callback != null)
            {
                callback (this, method, parameters, response);
            }
        }

        private void RaiseOutbound (String message)
        {
            var callback = OutboundMessage;
            if (callback != null)
            {
                callback (this, message);
            }
        }

        private void ProcessInbound (JObject message)
        {
            if (message == null)
            {
                throw new ArgumentNullException ("message");
            }
            // Has and MessageType are extension methods. Only the presence of "jsonrpc" is
            // checked, not its value.
            if (!message.Has ("jsonrpc"))
            {
                throw new InvalidProgramException ("Not valid jsonrpc");
            }
            switch (message.MessageType())
            {
                case JsonRpcExtension.TypeOfMessage.Notification:
                    HandleNotification (message);
                    break;
                case JsonRpcExtension.TypeOfMessage.Request:
                    HandleRequest (message);
                    break;
                case JsonRpcExtension.TypeOfMessage.Response:
                    HandleResponse (message);
                    break;
                default:
                    // Any other message type fails the whole inbound call.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A missing or blank method throws. "params" may be absent, in which case the handler
        /// receives null.
        /// </summary>
        private void HandleNotification (JObject message)
        {
            if (!message.Has ("method"))
            {
                throw new ArgumentOutOfRangeException ("message");
            }
            var method = (String) message [ "method" ];
            if (String.IsNullOrWhiteSpace (method))
            {
                throw new ArgumentOutOfRangeException ("message");
            }
            RaiseNotification (method, message [ "params" ]);
        }

        private void HandleRequest (JObject message)
        {
            // A request without an id cannot be answered, so it throws to the caller of Inbound
            // rather than producing an error response.
            if (!message.Has ("id"))
            {
                throw new ArgumentOutOfRangeException ("message");
            }
            // Read before the try block so the catch can address its error response. A non-numeric
            // id throws here, outside the try.
            var id = (Int32) message [ "id" ];
            try
            {
                if (!message.Has ("method"))
                {
                    throw new ArgumentOutOfRangeException ("message");
                }
                var method = (String) message [ "method" ];
                if (String.IsNullOrWhiteSpace (method))
                {
                    throw new ArgumentOutOfRangeException ("message");
                }
                // The Response holds the id and RaiseOutbound, so the handler can reply later
                // through Success or Error.
                RaiseRequest (method, message [ "params" ], new Response (id, RaiseOutbound));
            }
            catch (Exception e)
            {
                // Validation failures and exceptions from RequestReceived handlers both become an
                // Internal error response whose message contains the exception text.
                RaiseOutbound (Response.CreateErrorResponse (id, ErrorCodes.Internal, String.Format ("EXCEPTION  {0}", e), null));
            }
        }

        private void HandleResponse (JObject message)
        {
            if (!message.Has ("id"))
            {
                throw new ArgumentOutOfRangeException ("message");
            }
            var id = (Int32) message [ "id" ];
            // The transaction is removed here, before the rest of the message is validated.
            var transaction = GetTransaction (id);
            if (transaction == null)
            {
                // A response whose id is unknown, already answered or already timed out throws.
                throw new InvalidProgramException ("No transaction");
            }
            // An "error" that is present but JSON null counts as absent. For example,
            // {"id":3,"error":null,"result":5} takes the result path and completes with 5.
            if (message.Has ("error") &&
                (message [ "error" ] != null) &&
                (message [ "error" ].Type != JTokenType.Null))
            {
                if (message [ "error" ].Type != JTokenType.Object)
                {
                    throw new ArgumentOutOfRangeException ("message");
                }
                HandleResponseError (transaction, (JObject) message [ "error" ]);
            }
            else
            {
                // The "result" key must be present, though its value may be null.
                if (!message.Has ("result"))
                {
                    throw new ArgumentOutOfRangeException ("message");
                }
                HandleResponseResult (transaction, message [ "result" ]);
            }
        }

        private void HandleResponseResult (Transaction transaction, JToken result)
        {
            transaction.OnSuccess (result);
        }

        private void HandleResponseError (Transaction transaction, JObject error)
        {
            if (!error.Has ("code"))
            {
                throw new ArgumentOutOfRangeException ("error");
            }
            // Any integer code is cast to ErrorCodes, including values with no named member.
            var code = (Int32) error [ "code" ];
            // A missing "message" becomes an empty string. "data" is passed on as null when
            // absent.
            var message = error.Has ("message") ? (String) error [ "message" ] : String.Empty;
            transaction.OnError ((ErrorCodes) code, message, error [ "data" ]);
        }


        //********************************************************
        // Nested Types - JSON-RPC
        //********************************************************

        private class Transaction
        {
            //********************************************************
            // Member Variables
            //********************************************************
            public readonly Int32 Id;
            /// <summary>
            /// Taken from ZalbeRaCanvasSender.Now when the transaction is created. Expiry is this
            /// value plus the current Timeout.
            /// </summary>
            public readonly TimeSpan Timestamp;
            public readonly String Method;
            /// <summary>
            /// Kept only to be handed back to the promise along with the outcome.
            /// </summary>
            private readonly Object _parameters;
            private readonly IResponsePromise _response;


            //********************************************************
            // Constructors
            //********************************************************
            public Transaction (Int32 id, String method, Object parameters, IResponsePromise response)
            {
				Id = id;
				Timestamp = ZalbeRaCanvasSender.Now;
				Method = method;
                _parameters = parameters;
                _response = response;
            }


            //********************************************************
            // Methods - Public
            //********************************************************
            public void OnSuccess (JToken result)
            {
                _response.Succeeded (Method, _parameters, result);
            }

            public void OnError (ErrorCodes code, String message, JToken data)
            {
                _response.Failed (Method, _parameters, code, message, data);
            }
        }

        /// <summary>
        /// Reply handle given to RequestReceived handlers. Each call serializes a response carrying
        /// the request id and sends it through the outbound delegate.
        /// </summary>
        public class Response : IResponse
        {
            private readonly Int32 Id;
            private readonly Action<String> _outbound;

            public Response (Int32 id, Action<String> outbound)
            {
                Id = id;
                _outbound = outbound;
            }

            public void Success (Object result)
            {
                _outbound.Invoke (CreateResponse (Id, result));
            }

            public void Error (ErrorCodes code, String message, Object data)
            {
                _outbound.Invoke (CreateErrorResponse (Id, code, message, data));
            }

            /// <summary>
            /// Nulls are ignored, so a null result omits "result" and the unset Error omits
            /// "error".
            /// </summary>
            public static String CreateResponse (Int32 id, Object result)
            {
                return JsonConvert.SerializeObject (new JsonResponseMessage
                    {
                        JsonRpc = JsonRpcVersion,
                        Id = id,
                        Result = result
                    },
                                                    Formatting.None,
                                                    new JsonSerializerSettings
                                                        {
                                                            NullValueHandling = NullValueHandling.Ignore,
                                                            ContractResolver = new JsonRequirePropertyResolver()
                                                        });
            }

            /// <summary>
            /// No null handling is set here, so the message includes "result": null next to the
            /// error object.
            /// </summary>
            public static String CreateErrorResponse (Int32 id, ErrorCodes code, String message, Object data)
            {
                return JsonConvert.SerializeObject (new JsonResponseMessage
                    {
                        JsonRpc = JsonRpcVersion,
                        Id = id,
                        Error = new JsonResponseError
                            {
                                Code = (Int32) code,
                                Message = message,
                                Data = data
                            }
                    },
				new JsonSerializerSettings { ContractResolver = new zalbera.services.canvas.serialization.JsonRequirePropertyResolver ()});
            }
        }

        /// <summary>
        /// Base of every outgoing message, carrying the "jsonrpc" version field.
        /// </summary>
        public class JsonMessage
        {
            [JsonProperty ("jsonrpc")]
            public String JsonRpc { get; set; }
        }

        public class JsonNotificationMessage : JsonMessage
        {
            [JsonProperty ("method")]
            public String Method { get; set; }

            [JsonProperty ("params")]
            public Object Parameters { get; set; }
        }

        /// <summary>
        /// A request is a notification plus the "id" that the response must echo.
        /// </summary>
        public class JsonRequestMessage : JsonNotificationMessage
        {
            [JsonProperty ("id")]
            public Int32 Id { get; set; }
        }

        public class JsonResponseMessage : JsonMessage
        {
            [JsonProperty ("result")]
            public Object Result { get; set; }

            [JsonProperty ("error")]
            public JsonResponseError Error { get; set; }

            [JsonProperty ("id")]
            public Int32 Id { get; set; }
        }

        public class JsonResponseError
        {
            [JsonProperty ("code")]
            public Int32 Code { get; set; }

            [JsonProperty ("message", Required = Required.Default)]
            public String Message { get; set; }

            [JsonProperty ("data")]
            public Object Data { get; set; }
        }

        /// <summary>
        /// Implemented by Response and given to RequestReceived handlers to answer an incoming
        /// request.
        /// </summary>
        public interface IResponse
        {
            void Success (Object result);
            void Error (ErrorCodes code, String message, Object data);
        }

        /// <summary>
        /// Supplied by callers of Request. It receives the outcome together with the method name
        /// and the original parameters.
        /// </summary>
        public interface IResponsePromise
        {
            void Succeeded (String method, Object parameters, JToken result);
            void Failed (String method, Object parameters, ErrorCodes code, String message, JToken data);
        }
    }

}
