/*
 * Frames JSON-RPC 2.0 traffic as strings. Outbound notifications, requests and responses are
 * serialized and handed to OutboundMessage subscribers, while inbound text is parsed, classified
 * and dispatched to NotificationReceived, to RequestReceived, or to the pending request it
 * answers. Each outbound request becomes a Transaction keyed by a process-wide id and stamped with
 * ZalbeRaCanvasSender.Now. A single one-shot timer is armed for the oldest pending deadline; when
 * it fires, expired transactions are removed and failed with TimedOut, and the timer is re-armed
 * while any remain. The _transactions dictionary also serves as the lock for the timer field, and
 * the scheduling helpers re-enter it freely because Monitor locks are re-entrant.
 */
using Crestron.Zalbera.Canvas.messaging;
using Crestron.Zalbera.Canvas.sender;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Crestron.Zalbera.Canvas.serialization
{
    internal class JsonSerializer
    {
        /// <summary>
        /// Callback for an outbound request; it receives the method and parameters that were sent,
        /// together with the result or the error.
        /// </summary>
        public interface IResponsePromise
        {
            void Succeeded(string method, object parameters, JToken result);
            void Failed(string method, object parameters, ErrorCodes code, string message, JToken data);
        }

        /// <summary>
        /// Handed to RequestReceived subscribers to answer an inbound request; each call sends a
        /// response carrying that request's id.
        /// </summary>
        public interface IResponse
        {
            void Success(object result);
            void Error(ErrorCodes code, string message, object data);
        }

        public class JsonMessage
        {
            [Newtonsoft.Json.JsonProperty("jsonrpc")]
            public string JsonRpc { get; set; }
        }

        public class JsonNotificationMessage : JsonMessage
        {
            [Newtonsoft.Json.JsonProperty("method")]
            public string Method { get; set; }

            [Newtonsoft.Json.JsonProperty("params")]
            public Object Parameters { get; set; }
        }

        public class JsonRequestMessage : JsonNotificationMessage
        {
            [Newtonsoft.Json.JsonProperty("id")]
            public int Id { get; set; }
        }

        public class JsonResponseMessage : JsonMessage
        {
            [Newtonsoft.Json.JsonProperty("result")]
            public Object Result { get; set; }

            [Newtonsoft.Json.JsonProperty("error")]
            public JsonResponseError Error { get; set; }

            [Newtonsoft.Json.JsonProperty("id")]
            public int Id { get; set; }
        }

        public class JsonResponseError
        {
            [Newtonsoft.Json.JsonProperty("code")]
            public int Code { get; set; }

            /// <summary>
            /// Required.Default here overrides the resolver's Required.Always, so an error may be
            /// written without a message.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.Default)]
            public string Message { get; set; }

            [Newtonsoft.Json.JsonProperty("data")]
            public Object Data { get; set; }
        }

        private const string Tag = "am.controllers.canvas.jsonRpc.msg.serializer";
        /// <summary>
        /// Property names stripped from request logs by SanitizeMessage; matching is exact and
        /// case-sensitive, at any depth.
        /// </summary>
        private static readonly IList<string> LogMessageRestrictedProperties = new List<string> { "Passcode" };

        /// <summary>
        /// Pending outbound requests by id; the dictionary is also the lock for _transactionTimer.
        /// </summary>
        private readonly Dictionary<int, Transaction> _transactions = new Dictionary<int, Transaction>();

        /// <summary>
        /// Written into every outgoing message; it is a mutable static shared by all instances.
        /// </summary>
        public static string JsonRpcVersion = "2.0";

        /// <summary>
        /// Measured from each transaction's Timestamp and read whenever expiry is checked or the
        /// timer is armed, so a change applies to already pending requests at the next check.
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        public event Action<JsonSerializer, string, JToken> NotificationReceived;
        public event Action<JsonSerializer, string, JToken, IResponse> RequestReceived;
        /// <summary>
        /// Carries each serialized outgoing message; with no subscriber the text is dropped, though
        /// a request is still recorded and will time out.
        /// </summary>
        public event Action<JsonSerializer, string> OutboundMessage;

        public JsonSerializer(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        /// <summary>
        /// Stops the timer and removes only the transactions already past Timeout, writing them to
        /// the console without calling their promises. Requests not yet expired stay pending, with
        /// no timer running until the next AddTransaction arms one.
        /// </summary>
        public void Disconnected()
        {
            StopTransactionTimer();

            var periphery = GetTimedOutTransactions();
            foreach (var transaction in periphery)
            {
                Console.WriteLine("Transaction  DISCARDED  method: {0}  sent: {1}",
                                  transaction.Method,
                                  (ZalbeRaCanvasSender.Now - transaction.Timestamp));
            }
        }

        /// <summary>
        /// Accepts only a single JSON object; an array (a JSON-RPC batch) or a scalar throws
        /// ArgumentOutOfRangeException, and malformed text throws from JToken.Parse.
        /// </summary>
        public void Inbound(string message)
        {
            var token = JToken.Parse(message);
            Logger.Log.Info(Tag, "Inbound: Message: " + token.ToString(Formatting.Indented));
            switch (token.Type)
            {
                case JTokenType.Object:
                    ProcessInbound((JObject)token);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("message");
            }
        }

        /// <summary>
        /// Has no id and creates no transaction, so nothing waits for a reply.
        /// NullValueHandling.Ignore drops null members, so null parameters leave "params" out.
        /// </summary>
        public void Notification(string method, object parameters)
        {
            var notification = new JsonNotificationMessage
            {
                JsonRpc = JsonRpcVersion,
                Method = method,
                Parameters = parameters,
            };

            var message = JsonConvert.SerializeObject(notification, Formatting.None,
                                                      new JsonSerializerSettings
                                                      {
                                                          NullValueHandling = NullValueHandling.Ignore,
                                                          ContractResolver = new JsonRequirePropertyResolver(),
                                                          MaxDepth = 128,
                                                      });

            RaiseOutbound(message);
        }

        public void Request(string method, object parameters, IResponsePromise response)
        {
            var request = new JsonRequestMessage
            {
                JsonRpc = JsonRpcVersion,
                Id = GenerateId(),
                Method = method,
                Parameters = parameters
            };

            var message = JsonConvert.SerializeObject(request, Formatting.Indented,
                                                      new JsonSerializerSettings
                                                      {
                                                          ContractResolver = new JsonRequirePropertyResolver(),
                                                          MaxDepth = 128,
                                                      });
            // Only the logged copy is sanitized; the message that is sent is unchanged.
            Logger.Log.Info(Tag, "Request: Message: " + SanitizeMessage(message));
            // The transaction is stored before the message goes out, so a reply delivered during
            // the OutboundMessage call already finds it.
            AddTransaction(request, response);
            RaiseOutbound(message);
        }

        /// <summary>
        /// Walks every property in the tree and removes those on the restricted list, so
        /// {"params":{"Passcode":"...","Room":1}} is logged as {"params":{"Room":1}}. The Remove
        /// extension snapshots the matches first, so the tree is not edited while the query walks
        /// it.
        /// </summary>
        private string SanitizeMessage(string json)
        {
            var fields = JObject.Parse(json);

            var removable = from field in fields.DescendantsAndSelf().OfType<JProperty>()
                            where LogMessageRestrictedProperties.Any(name => { return name == field.Name; })
                            select field;

            removable.Remove();
             
            return fields.ToString(Formatting.Indented);
        }

        /// <summary>
        /// Static and locked, so ids are unique across all serializer instances in the process.
        /// Zero is never returned: if the counter reaches 0 after wrapping through negative values,
        /// it moves on to 1.
        /// </summary>
        private static int GenerateId()
        {
            lock (IdSync)
            {
                _id++;
                if (_id == 0)
                {
                    _id++;
                }
                return _id;
            }
        }

        /// <summary>
        /// Does nothing when no timer is armed; clearing the field lets ScheduleTransactionTimer
        /// arm a fresh one.
        /// </summary>
        private void StopTransactionTimer()
        {
            lock (_transactions)
            {
                if (_transactionTimer == null)
                {
                    return;
                }

                _transactionTimer.Dispose();
                _transactionTimer = null;
            }
        }

        /// <summary>
        /// Fails expired transactions first, then stops the timer if none remain. An armed timer is
        /// kept, because transactions added after it have later deadlines than the one it covers.
        /// Otherwise a one-shot timer is armed for the oldest deadline: with Timeout 10 s, oldest
        /// Timestamp 100 s and now 104 s, dueTime is 6 s.
        /// </summary>
        private void ScheduleTransactionTimer()
        {
            lock (_transactions)
            {
                RaiseTimedOutTransactions();

                if (!_transactions.Any())
                {
                    StopTransactionTimer();
                    return;
                }

                if (_transactionTimer != null)
                {
                    return;
                }

                var timeout = Timeout;

                var transactionTime = _transactions.Values.Min(x => x.Timestamp) + timeout;

                var now = ZalbeRaCanvasSender.Now;

                // Now is read after expiry was checked, so the oldest deadline may already have
                // passed; in that case a 5 second delay is used instead of a negative due time.
                var dueTime = transactionTime > now ? transactionTime - now : TimeSpan.FromSeconds(5);

                // A period of -1 ms disables repetition, so the timer fires once and
                // OnTransactionTimeout re-arms it.
                _transactionTimer = new Timer(_ => OnTransactionTimeout(), null, dueTime, TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The spent timer is disposed and its field cleared first;
        /// otherwise ScheduleTransactionTimer would see the field still set and not arm a new
        /// timer.
        /// </summary>
        private void OnTransactionTimeout()
        {
            lock (_transactions)
            {
                StopTransactionTimer();
                ScheduleTransactionTimer();
            }
        }

        /// <summary>
        /// Removes and returns every transaction whose Timestamp plus Timeout is at or before now.
        /// </summary>
        private IEnumerable<Transaction> GetTimedOutTransactions()
        {
            lock (_transactions)
            {
                var now = ZalbeRaCanvasSender.Now;

                var timeout = Timeout;

                // Ids are copied to an array before GetTransaction removes entries, because
                // removing from a dictionary while enumerating it throws. The final ToArray runs
                // the removals now, inside the lock, rather than later when the caller enumerates.
                return _transactions.Values
                                    .Where(x => x.Timestamp + timeout <= now)
                                    .Select(x => x.Id)
                                    .ToArray()
                                    .Select(GetTransaction)
                                    .Where(x => x != null)
                                    .ToArray();
            }
        }

        /// <summary>
        /// Called only from ScheduleTransactionTimer under the lock, so promise callbacks run while
        /// the lock is held. The elapsed time in the message uses a now read before collection,
        /// giving text such as "timed-out: 00:00:10.2000000".
        /// </summary>
        private void RaiseTimedOutTransactions()
        {
            var now = ZalbeRaCanvasSender.Now;
            var periphery = GetTimedOutTransactions();
            foreach (var transaction in periphery)
            {
                try
                {
                    transaction.OnError(ErrorCodes.TimedOut,
                                        string.Format("Transaction  method: {0}  timed-out: {1}",
                                                      transaction.Method,
                                                      now - transaction.Timestamp),
                                        null);
                }
                catch
                {
                    // do not let the callbacks crash the timer thread
                }
            }
        }

        /// <summary>
        /// The Transaction constructor stamps the current time, so the timeout counts from here,
        /// just before the message is sent.
        /// </summary>
        private void AddTransaction(JsonRequestMessage request, IResponsePromise response)
        {
            AddTransaction(new Transaction(request.Id, request.Method, request.Parameters, response));
        }

        /// <summary>
        /// An entry with the same id is replaced. Scheduling runs on every add, which also fails
        /// any requests that have expired in the meantime.
        /// </summary>
        private void AddTransaction(Transaction transaction)
        {
            lock (_transactions)
            {
                _transactions[transaction.Id] = transaction;
                ScheduleTransactionTimer();
            }
        }

        /// <summary>
        /// Take-and-remove: returns null when the id is not pending, so each transaction is settled
        /// at most once, either by a reply or by timeout.
        /// </summary>
        private Transaction GetTransaction(int id)
        {
            Transaction transaction;

            lock (_transactions)
            {
                _transactions.TryGetValue(id, out transaction);

                _transactions.Remove(id);
            }

            return transaction;
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so a subscriber leaving in
        /// between cannot make the call fail; RaiseRequest and RaiseOutbound follow the same
        /// pattern.
        /// </summary>
        private void RaiseNotification(string method, JToken parameters)
        {
            var handler = NotificationReceived;
            if (handler != null)
            {
                handler(this, method, parameters);
            }
        }

        private void RaiseRequest(string method, JToken parameters, IResponse response)
        {
            var handler = RequestReceived;
            if (handler != null)
            {
                handler(this, method, parameters, response);
            }
        }

        private void RaiseOutbound(string message)
        {
            var handler = OutboundMessage;
            if (handler != null)
            {
                handler(this, message);
            }
        }

        /// <summary>
        /// Only the presence of "jsonrpc" is checked, not its value. A message that classifies as
        /// Unknown, such as {"jsonrpc":"2.0","id":3} with neither result nor error, throws.
        /// </summary>
        private void ProcessInbound(JObject message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (!message.Has("jsonrpc"))
            {
                throw new InvalidProgramException("Not valid jsonrpc");
            }

            switch (message.MessageType())
            {
                case JsonRpcExtension.TypeOfMessage.Notification:
                    HandleNotification(message);
                    break;

                case JsonRpcExtension.TypeOfMessage.Request:
                    HandleRequest(message);
                    break;

                case JsonRpcExtension.TypeOfMessage.Response:
                    HandleResponse(message);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleNotification(JObject message)
        {
            if (!message.Has("method"))
            {
                throw new ArgumentOutOfRangeException("message");
            }

            var method = (string)message["method"];

            if (string.IsNullOrWhiteSpace(method))
            {
                throw new ArgumentOutOfRangeException("message");
            }

            // "params" may be absent, in which case subscribers get a null token.
            RaiseNotification(method, message["params"]);
        }

        private void HandleRequest(JObject message)
        {
            if (!message.Has("id"))
            {
                throw new ArgumentOutOfRangeException("message");
            }

            // The id is read before the try, so a missing or non-integer id throws to the caller
            // with no reply. Once the id is known, any failure becomes an Internal error response
            // with that id.
            var id = (int)message["id"];

            try
            {
                if (!message.Has("method"))
                {
                    throw new ArgumentOutOfRangeException("message");
                }

                var method = (string)message["method"];

                if (string.IsNullOrWhiteSpace(method))
                {
                    throw new ArgumentOutOfRangeException("message");
                }

                // The Response is bound to this id and to RaiseOutbound, so a subscriber may
                // answer now or later; an exception a subscriber throws synchronously lands in the
                // catch below.
                RaiseRequest(method, message["params"], new Response(id, RaiseOutbound));
            }
            catch (Exception ex)
            {
                var response = Response.CreateErrorResponse(id, ErrorCodes.Internal,
                                                            string.Format("EXCEPTION  {0}", ex),
                                                            null);

                RaiseOutbound(response);
            }
        }

        /// <summary>
        /// An unknown id throws InvalidProgramException, including a reply that arrives after its
        /// transaction has timed out.
        /// </summary>
        private void HandleResponse(JObject message)
        {
            if (!message.Has("id"))
            {
                throw new ArgumentOutOfRangeException("message");
            }

            var id = (int)message["id"];

            var transaction = GetTransaction(id);
            if (transaction == null)
            {
                throw new InvalidProgramException("No transaction");
            }

            if (message.Has("error"))
            {
                var error = message["error"];

                // An "error" holding JSON null does not count as an error, so the message falls
                // through to the "result" check.
                if (error != null && error.Type != JTokenType.Null)
                {
                    if (error.Type != JTokenType.Object)
                    {
                        throw new ArgumentOutOfRangeException("message");
                    }

                    HandleResponseError(transaction, (JObject)error);

                    return;
                }
            }

            if (!message.Has("result"))
            {
                throw new ArgumentOutOfRangeException("message");
            }

            HandleResponseResult(transaction, message["result"]);
        }

        private void HandleResponseResult(Transaction transaction, JToken result)
        {
            transaction.OnSuccess(result);
        }

        /// <summary>
        /// The code is cast to ErrorCodes without a range check, so values outside the enum pass
        /// through as plain numbers. A missing message becomes an empty string, and missing data
        /// gives a null token.
        /// </summary>
        private void HandleResponseError(Transaction transaction, JObject error)
        {
            if (!error.Has("code"))
            {
                throw new ArgumentOutOfRangeException("error");
            }

            var code = (int)error["code"];

            var message = error.Has("message") ? (string)error["message"] : string.Empty;

            transaction.OnError((ErrorCodes)code, message, error["data"]);
        }

        /// <summary>
        /// A pending outbound request: its id, its send time from ZalbeRaCanvasSender.Now, and the
        /// method and parameters echoed back to the promise.
        /// </summary>
        private class Transaction
        {
            public readonly int Id;
            public readonly TimeSpan Timestamp;
            public readonly string Method;

            private readonly object _parameters;
            private readonly IResponsePromise _response;

            public Transaction(int id, string method, object parameters, IResponsePromise response)
            {
                Id = id;
                Timestamp = ZalbeRaCanvasSender.Now;
                Method = method;
                _parameters = parameters;
                _response = response;
            }

            public void OnSuccess(JToken result)
            {
                _response.Succeeded(Method, _parameters, result);
            }

            public void OnError(ErrorCodes code, string message, JToken data)
            {
                _response.Failed(Method, _parameters, code, message, data);
            }
        }

        /// <summary>
        /// Each Success or Error call sends another message through the outbound delegate; nothing
        /// here limits a request to one answer.
        /// </summary>
        public class Response : IResponse
        {
            private readonly int Id;
            private readonly Action<string> _outbound;

            public Response(int id, Action<string> outbound)
            {
                Id = id;
                _outbound = outbound;
            }

            public void Success(Object result)
            {
                _outbound.Invoke(CreateResponse(Id, result));
            }

            public void Error(ErrorCodes code, string message, Object data)
            {
                _outbound.Invoke(CreateErrorResponse(Id, code, message, data));
            }

            /// <summary>
            /// With NullValueHandling.Ignore the null Error is left out, so a success reply holds
            /// only jsonrpc, id and result, in compact form.
            /// </summary>
            public static string CreateResponse(int id, Object result)
            {
                var response = new JsonResponseMessage
                {
                    JsonRpc = JsonRpcVersion,
                    Id = id,
                    Result = result,
                };

                return JsonConvert.SerializeObject(response, Formatting.None,
                                                   new JsonSerializerSettings
                                                   {
                                                       NullValueHandling = NullValueHandling.Ignore,
                                                       ContractResolver = new JsonRequirePropertyResolver(),
                                                       MaxDepth = 128,
                                                   });
            }

            /// <summary>
            /// No Formatting argument is given, so the text is compact.
            /// </summary>
            public static string CreateErrorResponse(int id, ErrorCodes code, string message, Object data)
            {
                var response = new JsonResponseMessage
                {
                    JsonRpc = JsonRpcVersion,
                    Id = id,
                    Error = new JsonResponseError
                    {
                        Code = (int)code,
                        Message = message,
                        Data = data
                    }
                };

                return JsonConvert.SerializeObject(response,
                                                   new JsonSerializerSettings
                                                   {
                                                       ContractResolver = new JsonRequirePropertyResolver(),
                                                       MaxDepth = 128,
                                                   });
            }
        }

        /// <summary>
        /// Lock object and counter for GenerateId; both are static, so one id sequence serves every
        /// instance.
        /// </summary>
        private static readonly object IdSync = new object();
        private static int _id = 0;

        private TimeSpan _timeout;

        /// <summary>
        /// Null when no timer is armed; read and written only under the _transactions lock.
        /// </summary>
        private Timer _transactionTimer;
    }
}
