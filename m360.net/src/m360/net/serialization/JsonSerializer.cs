/*
 * Implements JSON-RPC 2.0 messaging without owning a transport. Notification and Request serialize
 * outgoing messages and hand the text to OutboundMessage. Request also records a Transaction under
 * a generated id. Inbound parses received text and sorts it by which members it has: notifications
 * and requests go to the NotificationReceived and RequestReceived handlers, and responses are
 * matched by id to a pending Transaction, whose promise receives the result or the error. A
 * one-shot timer, re-armed after each firing, fails transactions older than Timeout, and
 * Disconnected fails everything still pending. The _transactions dictionary is also the lock that
 * guards the timer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using m360.net.messaging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace m360.net.serialization
{
	internal class JsonSerializer
	{
		/// <summary>
		/// Remembers a request's method, parameters and promise, and stamps the send time from
		/// M360Tx.Now so the timeout sweep can measure its age.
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
				Timestamp = M360Tx.Now;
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
		/// Given to RequestReceived handlers so they can reply later. Success or Error serializes a
		/// response carrying the inbound request's id and passes the text to the outbound delegate.
		/// </summary>
		private class Response : IResponse
		{
			private readonly int Id;
			private readonly Action<string> _outbound;

			internal Response(int id, Action<string> outbound)
			{
				Id = id;
				_outbound = outbound;
			}

			public void Success(object result)
			{
				_outbound(CreateResponse(Id, result));
			}

			public void Error(ErrorCodes code, string message, object data)
			{
				_outbound(CreateErrorResponse(Id, code, message, data));
			}

			private static string CreateResponse(int id, object result)
			{
				var response = new JsonResponseMessage
				{
					JsonRpc = JsonRpcVersion,
					Id = id,
					Result = result
				};

				// Ignoring nulls keeps the null Error out of a success reply. A null result is
				// dropped as well.
				return JsonConvert.SerializeObject(response, Formatting.None,
					new JsonSerializerSettings
					{
						NullValueHandling = NullValueHandling.Ignore
					});
			}

			internal static string CreateErrorResponse(int id, ErrorCodes code, string message, object data)
			{
				var response = new JsonResponseMessage
				{
					JsonRpc = JsonRpcVersion,
					Id = id,
					Error = new JsonResponseError
					{
						Code = (int) code,
						Message = message,
						Data = data
					}
				};

				// Default settings write null members, so an error reply also contains "result":
				// null, plus "data": null when no data is given.
				return JsonConvert.SerializeObject(response);
			}
		}

		private class JsonMessage
		{
			[JsonProperty("jsonrpc")]
			public string JsonRpc { get; set; }
		}

		private class JsonNotificationMessage : JsonMessage
		{
			[JsonProperty("method")]
			public string Method { get; set; }
			[JsonProperty("params")]
			public object Parameters { get; set; }
		}

		private class JsonRequestMessage : JsonNotificationMessage
		{
			[JsonProperty("id")]
			public int Id { get; set; }
		}

		private class JsonResponseMessage : JsonMessage
		{
			[JsonProperty("result")]
			public object Result { get; set; }
			[JsonProperty("error")]
			public JsonResponseError Error { get; set; }
			[JsonProperty("id")]
			public int Id { get; set; }
		}

		private class JsonResponseError
		{
			[JsonProperty("code")]
			public int Code { get; set; }
			[JsonProperty("message")]
			public string Message { get; set; }
			[JsonProperty("data")]
			public object Data { get; set; }
		}

		private static readonly string JsonRpcVersion = "2.0";
		private static readonly object IdSync = new object();
		/// <summary>
		/// Static, so ids are drawn from one counter shared by every serializer in the process.
		/// </summary>
		private static int _id = 0;
		private TimeSpan _timeout;
		private Timer _transactionTimer;
		/// <summary>
		/// Pending requests keyed by id. The dictionary is also the lock object for
		/// _transactionTimer.
		/// </summary>
		private readonly Dictionary<int, Transaction> _transactions = new Dictionary<int, Transaction>();

		public JsonSerializer(TimeSpan timeout)
		{
			_timeout = timeout;
		}

		public TimeSpan Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		public interface IResponse
		{
			void Success(object result);
			void Error(ErrorCodes code, string message, object data);
		}

		public interface IResponsePromise
		{
			void Succeeded(string method, object parameters, JToken result);
			void Failed(string method, object parameters, ErrorCodes code, string message, JToken data);
		}

		public event Action<JsonSerializer, string, JToken> NotificationReceived;
		public event Action<JsonSerializer, string, JToken, IResponse> RequestReceived;
		public event Action<JsonSerializer, string> OutboundMessage;

		/// <summary>
		/// All pending transactions are removed, logged and failed with a TimedOut error.
		/// </summary>
		public void Disconnected()
		{
			// The timer is stopped before draining, so no further scheduled sweep is left pending
			// for transactions that are being discarded.
			StopTransactionTimer();

			Transaction[] pending;
			lock (_transactions)
			{
				// The keys are copied first because GetTransaction removes each entry while the
				// loop runs. The promises are called after the lock is released, and an exception
				// from one of them is swallowed so the remaining ones are still failed.
				pending = _transactions.Keys.ToArray().Select(GetTransaction).Where(x => x != null).ToArray();
			}

			foreach (var transaction in pending)
			{
				Console.WriteLine("Transaction  DISCARDED  method: {0}  sent: {1}", transaction.Method, M360Tx.Now - transaction.Timestamp);
				try
				{
					transaction.OnError(ErrorCodes.TimedOut, string.Format("Transaction  method: {0}  disconnected: {1}", transaction.Method, M360Tx.Now - transaction.Timestamp), null);
				}
				catch (Exception) {}
			}
		}

		public void Inbound(string message)
		{
			// Invalid JSON throws from JToken.Parse. Only a single object is accepted, so an array
			// batch is rejected.
			var response = JToken.Parse(message);
			switch (response.Type)
			{
				case JTokenType.Object:
					ProcessInbound((JObject)response);
					break;
				default:
					throw new ArgumentOutOfRangeException("message");
			}
		}

		public void Notification(string method, object parameters)
		{
			var notify = new JsonNotificationMessage
			{
				JsonRpc = JsonRpcVersion,
				Method = method,
				Parameters = parameters
			};

			// With nulls ignored, a null parameters value leaves "params" out of the notification
			// entirely.
			var raw = JsonConvert.SerializeObject(notify, Formatting.None,
				new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				});

			RaiseOutbound(raw);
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

			// Default settings keep a null "params" in the request text.
			var raw = JsonConvert.SerializeObject(request);

			// The transaction is registered before the text is emitted, so a response handled
			// during the OutboundMessage handler already finds it.
			AddTransaction(request, response);

			RaiseOutbound(raw);
		}

		/// <summary>
		/// Ids start at 1. Increments are unchecked by default, so after int.MaxValue the counter
		/// wraps to negative numbers. Zero is skipped when the counter passes it again (-1 goes to
		/// 0 and then to 1).
		/// </summary>
		private static int GenerateId()
		{
			lock (IdSync)
			{
				_id++;
				if (_id == 0)
					_id++;
				return _id;
			}
		}

		private void StopTransactionTimer()
		{
			lock (_transactions)
			{
				if (_transactionTimer == null)
					return;

				_transactionTimer.Dispose();
				_transactionTimer = null;
			}
		}

		/// <summary>
		/// First fails expired transactions. If nothing remains, the timer is stopped. If a timer
		/// is already armed, it is left alone. Otherwise a timer is armed for the oldest
		/// transaction's deadline. For example, with a 30 s timeout, the oldest sent at 100 s and
		/// now at 110 s, the timer fires in 20 s. A deadline already in the past falls back to 5 s.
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
					return;

				var timeout = Timeout;
				var lowest = _transactions.Values.Min(x => x.Timestamp) + timeout;

				var now = M360Tx.Now;
				var callbackTime = lowest > now ? lowest - now : TimeSpan.FromSeconds(5);

				// A period of -1 ms makes the timer fire once. OnTransactionTimeout re-arms it.
				_transactionTimer = new Timer(x => { OnTransactionTimeout(); }, null, callbackTime,
					TimeSpan.FromMilliseconds(-1));
			}
		}

		/// <summary>
		/// Disposing the timer first clears the field, so ScheduleTransactionTimer arms a new timer
		/// for the next oldest transaction instead of returning early. Monitor locks are
		/// re-entrant, so the nested lock calls do not deadlock.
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
		/// Ids are collected into an array before GetTransaction removes the entries, because
		/// removing entries while still enumerating Values would throw.
		/// </summary>
		private IEnumerable<Transaction> GetTimedOutTransactions()
		{
			lock (_transactions)
			{
				var now = M360Tx.Now;
				var timeout = Timeout;
				return
					_transactions.Values.Where(x => x.Timestamp + timeout <= now)
						.Select(x => x.Id)
						.ToArray()
						.Select(GetTransaction)
						.Where(x => x != null)
						.ToArray();
			}
		}

		/// <summary>
		/// When this runs from ScheduleTransactionTimer, the promise callbacks execute while
		/// _transactions is locked.
		/// </summary>
		private void RaiseTimedOutTransactions()
		{
			var now = M360Tx.Now;
			foreach (var transaction in GetTimedOutTransactions())
			{
				try
				{
					transaction.OnError(ErrorCodes.TimedOut, string.Format("Transaction  method: {0}  timed-out: {1}", transaction.Method, now - transaction.Timestamp), null);
				}
				catch (Exception) {}
			}
		}

		private void AddTransaction(JsonRequestMessage request, IResponsePromise response)
		{
			AddTransaction(new Transaction(request.Id, request.Method, request.Parameters, response));
		}

		private void AddTransaction(Transaction transaction)
		{
			lock (_transactions)
			{
				// A transaction with the same id replaces the earlier one.
				_transactions[transaction.Id] = transaction;
				// Every add triggers a sweep of expired entries. The timer is re-armed only when
				// none is active.
				ScheduleTransactionTimer();
			}
		}

		/// <summary>
		/// Finds and removes the transaction in one step, so each one completes at most once. It
		/// returns null if the id is absent.
		/// </summary>
		private Transaction GetTransaction(int id)
		{
			Transaction found;
			lock (_transactions)
			{
				if (_transactions.TryGetValue(id, out found))
					_transactions.Remove(id);
			}

			return found;
		}

		private void RaiseNotification(string method, JToken parameters)
		{
			// Copying the delegate to a local first avoids a null call if the last handler
			// unsubscribes between the check and the call.
			var inbound = NotificationReceived;
			if (inbound != null)
				inbound(this, method, parameters);
		}

		private void RaiseRequest(string method, JToken parameters, IResponse response)
		{
			var inbound = RequestReceived;
			if (inbound != null)
				inbound(this, method, parameters, response);
		}

		private void RaiseOutbound(string message)
		{
			var outbound = OutboundMessage;
			if (outbound != null)
				outbound(this, message);
		}

		private void ProcessInbound(JObject message)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			// Only the presence of "jsonrpc" is checked. Its value is not.
			if (!message.Has("jsonrpc"))
				throw new InvalidProgramException("Not valid jsonrpc");

			// A message with "method" and "id" is a request, and one with "method" only is a
			// notification. A message with "id" plus "result" or "error" is a response. Anything
			// else is Unknown and throws.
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
				throw new ArgumentOutOfRangeException("message");

			var method = (string)message["method"];
			if (string.IsNullOrWhiteSpace(method))
				throw new ArgumentOutOfRangeException("message");

			RaiseNotification(method, message["params"]);
		}

		private void HandleRequest(JObject message)
		{
			if (!message.Has("id"))
				throw new ArgumentOutOfRangeException("message");

			// The cast throws if the id is not an integer. That happens outside the try, so no
			// error reply is sent.
			var id = (int)message["id"];

			try
			{
				if (!message.Has("method"))
					throw new ArgumentOutOfRangeException("message");

				var method = (string)message["method"];
				if (string.IsNullOrWhiteSpace(method))
					throw new ArgumentOutOfRangeException("message");

				// Replies are bound to RaiseOutbound. An exception thrown while validating or
				// handling is sent back as an Internal error containing the exception text.
				RaiseRequest(method, message["params"], new Response(id, RaiseOutbound));
			}
			catch (Exception ex)
			{
				RaiseOutbound(Response.CreateErrorResponse(id, ErrorCodes.Internal, string.Format("EXCEPTION  {0}", ex), null));
			}
		}

		private void HandleResponse(JObject message)
		{
			if (!message.Has("id"))
				throw new ArgumentOutOfRangeException("message");

			var id = (int) message["id"];

			// An unknown, completed or timed-out id throws. The transaction is removed before the
			// rest of the message is checked, so a malformed response still consumes it without
			// calling the promise.
			var transaction = GetTransaction(id);
			if (transaction == null)
				throw new InvalidProgramException("No transaction");

			// An "error" member holding JSON null counts as absent, and the message is then
			// treated as a success carrying "result".
			if (message.Has("error"))
			{
				var error = message["error"];
				if (error != null && error.Type != JTokenType.Null)
				{
					if (error.Type != JTokenType.Object)
						throw new ArgumentOutOfRangeException("message");

					HandleResponseError(transaction, (JObject) error);
					return;
				}
			}

			if (!message.Has("result"))
				throw new ArgumentOutOfRangeException("message");

			HandleResponseResult(transaction, message["result"]);
		}

		private void HandleResponseResult(Transaction transaction, JToken result)
		{
			transaction.OnSuccess(result);
		}

		private void HandleResponseError(Transaction transaction, JObject error)
		{
			if (!error.Has("code"))
				throw new ArgumentOutOfRangeException("error");

			// The numeric code is cast straight to ErrorCodes, so values with no named member pass
			// through.
			var code = (ErrorCodes)(int)error["code"];
			// A missing message becomes an empty string. Missing data reaches the promise as null.
			var message = error.Has("message") ? (string)error["message"] : string.Empty;

			transaction.OnError(code, message, error["data"]);
		}
	}

	internal static class JsonRpcExtension
	{
		public enum TypeOfMessage
		{
			Unknown,
			Notification,
			Request,
			Response
		}

		/// <summary>
		/// A member whose value is JSON null is a JValue of type Null rather than a C# null, so it
		/// counts as present.
		/// </summary>
		public static bool Has(this JToken token, string field)
		{
			return token != null && !string.IsNullOrWhiteSpace(field) && token[field] != null;
		}

		public static TypeOfMessage MessageType(this JObject token)
		{
			if (token.Has("method"))
			{
				return token.Has("id")
					? TypeOfMessage.Request
					: TypeOfMessage.Notification;
			}

			if (token.Has("id") && (token.Has("result") || token.Has("error")))
				return TypeOfMessage.Response;

			return TypeOfMessage.Unknown;
		}
	}
}
