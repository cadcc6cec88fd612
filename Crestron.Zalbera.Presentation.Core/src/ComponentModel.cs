/*
 * Runs a component's work off the caller's thread and reports the outcome through completion or
 * error callbacks. Each model owns a work queue and an event queue: Execute and UpdateProperty put
 * a wrapped call on the work queue, and RaiseEvent puts subscriber calls on the event queue. The
 * ref-based UpdateProperty helpers change a field only when the new value differs. The nested
 * transaction types turn the callback style into a blocking one. A transaction starts its call in
 * its constructor, signals a wait handle when it reaches a final state, and records how long that
 * took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Zalbera.Common;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using CSharp.Toolkit.Tasks;

namespace Crestron.Zalbera.Presentation.Core
{
	/// <summary>
	/// DYNAMIC DATA MODEL FOR SYSTEM COMPONENTS.
	/// </summary>
	public abstract class ComponentModel
	{
		/// <summary>
		/// TAG FOR RUNTIME LOGGER MESSAGES.
		/// </summary>
		private const string Tag = "model.";

		/// <summary>
		/// Compared with the HResult of an exception thrown by an invoked method; a match is
		/// reported as ErrorCode.CertificateError instead of a generic internal error.
		/// </summary>
		private const int CertificateError = unchecked((int)(0x80131501));

		/// <summary>
		/// WAITS FOR EVERY HANDLE TO SIGNAL WITHIN ONE SHARED TIMEOUT.
		/// </summary>
		private static bool WaitAllSignals(WaitHandle[] handles, TimeSpan timeout)
		{
			// One stopwatch covers the whole loop, so the timeout is shared by all handles rather
			// than given to each. With 5s and a first handle that takes 3s, the second handle gets
			// 2s.
			var watch = Stopwatch.StartNew();
			foreach (var handle in handles)
			{
				var remaining = timeout - watch.Elapsed;
				// InfiniteTimeSpan is negative, so subtracting the elapsed time would give an ever
				// more negative span; it is passed through unchanged instead.
				if (timeout == Timeout.InfiniteTimeSpan)
					remaining = timeout;
				else if (remaining < TimeSpan.Zero)
					remaining = TimeSpan.Zero;
				// Once the budget is spent, the remaining span is zero and WaitOne only polls, so
				// handles that are already signalled still count as success.
				if (!handle.WaitOne(remaining))
					return false;
			}
			// An empty handle array also returns true, because there is nothing to wait for.
			return true;
		}

		protected abstract void EnsureLoaded();

		#region Constructor

		/// <summary>
		/// INITIALIZES AN INSTANCE OF THE <see cref="ComponentModel"/> CLASS.
		/// </summary>
		protected ComponentModel(string name)
		{
			// Both queue names come from the model name, so a model's work and events can be told
			// apart in the queue names.
			WorkQueue = new BackgroundTaskQueue("task." + name + ".work");
			EventQueue = new BackgroundTaskQueue("task." + name + ".events");
			Name = name;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Receives the work from Execute and UpdateProperty; a call made from its own thread runs
		/// inline instead of being queued.
		/// </summary>
		protected BackgroundTaskQueue WorkQueue { get; }

		/// <summary>
		/// Kept apart from WorkQueue so that subscriber code runs on the event queue, not on the
		/// thread doing model work.
		/// </summary>
		protected BackgroundTaskQueue EventQueue { get; }

		public string Name { get; private set; }

		#endregion

		#region Protected Methods

		/// <summary>
		/// DISPATCHES AN EVENT TO ANY REGISTERED SUBSCRIBERS.
		/// </summary>
		protected void RaiseEvent<TSource>(Action<TSource> handler, TSource source)
		{
			if (handler == null)
				return;

			// The handler delegate and its arguments are captured now, so subscribers added after
			// this call are not invoked for this event.
			EventQueue.Queue(new Action<Action<TSource>, TSource>((h, s) => h(s)), handler, source);
		}

		/// <summary>
		/// DISPATCHES AN EVENT TO ANY REGISTERED SUBSCRIBERS.
		/// </summary>
		protected void RaiseEvent<TSource, T>(Action<TSource, T> handler, TSource source, T @new)
		{
			if (handler == null)
				return;

			EventQueue.Queue(new Action<Action<TSource, T>, TSource, T>((h, s, n) => h(s, n)), handler, source, @new);
		}

		/// <summary>
		/// DISPATCHES AN EVENT TO ANY REGISTERED SUBSCRIBERS.
		/// </summary>
		protected void RaiseEvent<TSource, TParam1, TParam2>(Action<TSource, TParam1, TParam2> handler, TSource source, TParam1 parameter1, TParam2 parameter2)
		{
			if (handler == null)
				return;

			EventQueue.Queue(new Action<Action<TSource, TParam1, TParam2>, TSource, TParam1, TParam2>((h, s, p1, p2) => h(s, p1, p2)), handler, source, parameter1, parameter2);
		}

		/// <summary>
		/// EXECUTES A VOID METHOD ASYNCHRONOUSLY ON THE COMPONENT WORK QUEUE.
		/// </summary>
		protected void Execute<TSource>(TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			// Convenience overload that always calls EnsureLoaded before the method.
			Execute(true, onComplete, onError, src, onMethod, variadic);
		}

		/// <summary>
		/// EXECUTES A VOID METHOD ASYNCHRONOUSLY ON THE COMPONENT WORK QUEUE.
		/// </summary>
		protected void Execute<TSource>(bool ensureLoaded, TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			// The call and its completion are wrapped in one try, so an exception thrown by the
			// complete callback is also routed to the error callback.
			Action<bool, TaskCompleted<TSource>, TaskErrored<TSource>, TSource, Delegate, object[]> method = (check, complete, error, source, method_, parameters) =>
			{
				try
				{
					// With check false, EnsureLoaded is skipped, for methods that must run before
					// or without loading.
					if (check)
						EnsureLoaded();

					// ExecuteMethod
					method_.DynamicInvoke(parameters);

					complete(source);
				}
				catch (TaskException e)
				{
					Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method_.Method.Name, e);
					error(source, e.Code, e.Message);
				}
				catch (NotImplementedException e)
				{
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method_.Method.Name, e);
					error(source, ErrorCode.Unsupported, e.Message);
				}
				catch (TargetInvocationException e)
				{
					// DynamicInvoke wraps whatever the target throws in TargetInvocationException,
					// so the inner exception is unwrapped to recover a TaskException code and
					// message.
					var task = e.InnerException as TaskException;
					if (task == null)
					{
						Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method_.Method.Name, e.InnerException);
						// Null-conditional because InnerException can be null; in that case the
						// call falls through to InternalError.
						if (e.InnerException?.HResult == CertificateError)
							error(source, ErrorCode.CertificateError, e.InnerException.Message);
						else
							error(source, ErrorCode.InternalError, "Failed to execute method");
					}
					else
					{
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method_.Method.Name, task);
						error(source, task.Code, task.Message);
					}
				}
				catch (Exception e)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method_.Method.Name, e);
					error(source, ErrorCode.InternalError, "Failed to execute method");
				}
			};

			// When already on the work queue thread the lambda runs inline, so nested calls made
			// from queued work complete at once instead of being queued again.
			if (WorkQueue.IsTaskThread)
				method(ensureLoaded, onComplete, onError, src, onMethod, variadic);
			else
				WorkQueue.Queue(method, ensureLoaded, onComplete, onError, src, onMethod, variadic);
		}

		/// <summary>
		/// EXECUTES A METHOD TO RETURN SOME VALUE.
		/// </summary>
		protected void Execute<TSource, T>(TaskCompleted<TSource, T> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			Execute(true, onComplete, onError, src, onMethod, variadic);
		}

		/// <summary>
		/// EXECUTES A METHOD TO RETURN SOME VALUE.
		/// </summary>
		protected void Execute<TSource, T>(bool ensureLoaded, TaskCompleted<TSource, T> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			// Same wrapping as the void overload, except the invoke result is cast to T and passed
			// to complete. A null result with a value-type T fails the cast and ends in the
			// generic InternalError branch.
			Action<bool, TaskCompleted<TSource, T>, TaskErrored<TSource>, TSource, Delegate, object[]> method = (check, complete, error, source, method_, parameters) =>
			{
				try
				{
					// Every non-task inner exception maps to InternalError here; this overload has
					// no certificate check.
					if (check)
						EnsureLoaded();

					// ExecuteMethod
					var result = (T)method_.DynamicInvoke(parameters);

					complete(source, result);
				}
				catch (TaskException e)
				{
					Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method_.Method.Name, e);
					error(source, e.Code, e.Message);
				}
				catch (NotImplementedException e)
				{
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method_.Method.Name, e);
					error(source, ErrorCode.Unsupported, e.Message);
				}
				catch (TargetInvocationException e)
				{
					var task = e.InnerException as TaskException;
					if (task == null)
					{
						Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method_.Method.Name, e.InnerException);
						error(source, ErrorCode.InternalError, "Failed to execute method");
					}
					else
					{
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method_.Method.Name, task);
						error(source, task.Code, task.Message);
					}
				}
				catch (Exception e)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION", method_.Method.Name, e);
					error(source, ErrorCode.InternalError, "Failed to execute method");
				}
			};

			if (WorkQueue.IsTaskThread)
				method(ensureLoaded, onComplete, onError, src, onMethod, variadic);
			else
				WorkQueue.Queue(method, ensureLoaded, onComplete, onError, src, onMethod, variadic);
		}

		/// <summary>
		/// EXECUTES THE METHOD ASYNCHRONOUSLY ON THE TASK QUEUE.
		/// </summary>
		protected void UpdateProperty<TSource, T>(TaskPropertyUpdated<TSource, T> onComplete, TaskErrored<TSource, T> onError, TSource src, Func<T, PropertyUpdateResult<T>> onMethod, T input)
		{
			// The caller's function computes both old and new values and returns them in a
			// PropertyUpdateResult, which is forwarded to complete.
			Action<TaskPropertyUpdated<TSource, T>, TaskErrored<TSource, T>, TSource, Func<T, PropertyUpdateResult<T>>, T> method = (complete, error, source, method_, value) =>
			{
				try
				{
					EnsureLoaded();
					var update = method_(input);
					complete(source, update.Old, update.New);
				}
				catch (TaskException e)
				{
					// PropertyUnchanged is an expected outcome, so it is passed to the error
					// callback without an error log entry.
					if (e.Code != ErrorCode.PropertyUnchanged)
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method_.Method.Name, e);
					error(source, e.Code, e.Message, value);
				}
				catch (NotImplementedException e)
				{
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method_.Method.Name, e);
					error(source, ErrorCode.Unsupported, e.Message, value);
				}
				catch (Exception e)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION", method_.Method.Name, e);
					error(source, ErrorCode.PropertyError, "Failed to update property", value);
				}
			};

			if (WorkQueue.IsTaskThread)
				method(onComplete, onError, src, onMethod, input);
			else
				WorkQueue.Queue(method, onComplete, onError, src, onMethod, input);
		}

		/// <summary>
		/// DELEGATE FOR PROPERTY GETTER.
		/// </summary>
		/// <typeparam name="T">THE DATA TYPE.</typeparam>
		protected delegate T PropertyGetter<out T>();

		/// <summary>
		/// DELEGATE FOR PROPERTY SETTER.
		/// </summary>
		/// <typeparam name="T">THE DATA TYPE.</typeparam>
		protected delegate void PropertySetter<in T>(T old, T @new);

		/// <summary>
		/// DELEGATE FOR PROPERTY VALIDATION.
		/// </summary>
		/// <typeparam name="T">THE DATA TYPE.</typeparam>
		protected delegate bool PropertyValidator<in T>(T old, T @new);

		/// <summary>
		/// GET THE CURRENT PROPERTY VALUE OR DEFAULT.
		/// </summary>
		/// <typeparam name="TSource">THE OBJECT TYPE.</typeparam>
		/// <typeparam name="T">THE PROPERTY TYPE.</typeparam>
		/// <param name="source">THE OPTIONAL OBJECT INSTANCE.</param>
		/// <param name="property">THE GETTER METHOD.</param>
		/// <param name="default">THE DEFAULT FALLBACK METHOD.</param>
		/// <returns>RETURNS THE PROPERTY VALUE OR DEFAULT.</returns>
		protected static T
		GetProperty<TSource, T>(TSource source, Func<TSource, T> property, Func<T> @default)
		{
			return (source == null)
				? @default()
				: property(source);
		}

		/// <summary>
		/// UDPATES A PROPERTY ASYNCHRONOUSLY ON THE TASK QUEUE.
		/// </summary>
		protected void UpdateProperty<TSource, T>(TSource src, T value, PropertyGetter<T> onGet, PropertyValidator<T> onValidate, PropertySetter<T> onSet, TaskPropertyUpdated<TSource, T> onComplete, TaskErrored<TSource, T> onError)
		{
			// Reads the current value, asks the validator whether the change applies, calls the
			// setter, then reports old and new. The old value is read before the try so the catch
			// blocks can log it, which means an exception from the getter is not turned into an
			// error callback.
			Action<TSource, T, PropertyGetter<T>, PropertyValidator<T>, PropertySetter<T>, TaskPropertyUpdated<TSource, T>, TaskErrored<TSource, T>> method = (source, @new, @get, validate, @set, complete, error) =>
			{
				// ReSharper disable once InconsistentNaming
				var old = @get();

				try
				{
					EnsureLoaded();

					// A false validation becomes PropertyUnchanged, which callers receive through
					// onError, not onComplete.
					if (!validate(old, @new))
						throw new TaskException(ErrorCode.PropertyUnchanged, "Property not changed");

					@set(old, @new);

					complete(source, old, @new);
				}
				catch (TaskException e)
				{
					// PropertyUnchanged and InvalidValue are expected rejections and are logged at
					// debug level; any other code is logged as an error.
					switch (e.Code)
					{
					case ErrorCode.PropertyUnchanged:
					case ErrorCode.InvalidValue:
						// ##### DIAGNOSTIC ONLY
						Log.Debug(Tag + Name, "UpdateProperty  {0}  ==>  {1}  TASK EXCEPTION  {2}", old, @new, e);
						break;
					default:
						// ##### DIAGNOSTIC ONLY
						Log.Error(Tag + Name, "UpdateProperty  {0}  ==>  {1}  TASK EXCEPTION  {2}", old, @new, e);
						break;
					}

					error(source, e.Code, e.Message, @new);
				}
				catch (NotImplementedException e)
				{
					// ##### DIAGNOSTIC ONLY
					Log.Debug(Tag + Name, "UpdateProperty  {0}  ==>  {1}  NOT IMPLEMENTED EXCEPTION", old, @new, e);
					error(source, ErrorCode.Unsupported, e.Message, @new);
				}
				catch (Exception e)
				{
					// ##### DIAGNOSTIC ONLY
					Log.Error(Tag + Name, "UpdateProperty  {0}  ==>  {1}  EXCEPTION", old, @new, e);
					error(source, ErrorCode.PropertyError, "Exception updating the property", @new);
				}
			};

			if (WorkQueue.IsTaskThread)
				method(src, value, onGet, onValidate, onSet, onComplete, onError);
			else
				WorkQueue.Queue(method, src, value, onGet, onValidate, onSet, onComplete, onError);
		}

		/// <summary>
		/// Synchronous helper for setters: returns false and raises nothing when the value is
		/// equal, otherwise assigns and invokes the event on the calling thread, not through
		/// EventQueue.
		/// </summary>
		protected bool UpdateProperty<T>(
			ref T property,
			T value,
			Action<T> @event)
		{
			// Equality uses the current value's Equals, so a type that overrides Equals decides
			// what counts as a change.
			if (Check.IsValueEqual(property, value))
			{
				return false;
			}

			property = value;
			@event?.Invoke(value);
			return true;
		}

		protected bool UpdateProperty<T>(
			ref T property,
			T value,
			Action<T, T> @event)
		{
			if (Check.IsValueEqual(property, value))
			{
				return false;
			}

			var old = property;
			property = value;
			@event?.Invoke(old, value);
			return true;
		}

		/// <summary>
		/// String overload: two nulls are equal, null and empty differ, and comparison is
		/// case-sensitive and ordinal. Example: "A" to "a" updates and raises (old "A", new "a").
		/// </summary>
		protected bool UpdateProperty(
			ref string property,
			string value,
			Action<string, string> @event)
		{
			if (Check.IsStringEqual(property, value))
			{
				return false;
			}

			var old = property;
			property = value;
			@event?.Invoke(old, value);
			return true;
		}

		/// <summary>
		/// Despite the name, Check.IsReferenceEqual falls back to Equals, so a distinct but
		/// Equals-equal object leaves the field and the event untouched.
		/// </summary>
		protected bool UpdateReference<T>(
			ref T property,
			T value,
			Action<T, T> @event)
			where T : class
		{
			if (Check.IsReferenceEqual(property, value))
			{
				return false;
			}

			var old = property;
			property = value;
			@event?.Invoke(old, value);
			return true;
		}

		/// <summary>
		/// Lets an update function hand back both the replaced value and the value now in effect.
		/// </summary>
		protected class PropertyUpdateResult<T>
		{
			#region Public Properties

			public T New { get; private set; }

			public T Old { get; private set; }

			#endregion

			#region Constructor

			/// <summary>
			/// INITIALIZES AN INSTANCE OF THE <see cref="PropertyUpdateResult{T}"/> CLASS.
			/// </summary>
			public PropertyUpdateResult(T old, T @new)
			{
				Old = old;
				New = @new;
			}

			#endregion
		}

		/// <summary>
		/// STATIC EQUALITY HELPERS.
		/// </summary>
		protected static class Check
		{
			#region ==> Generics <==

			/// <summary>
			/// Two nulls are equal, one null is unequal, otherwise the left operand's Equals
			/// decides.
			/// </summary>
			internal static bool IsReferenceEqual<T>(T lhs, T rhs)
				where T : class
			{
				return lhs == null && rhs == null
					|| lhs != null && rhs != null && lhs.Equals(rhs);
			}

			/// <summary>
			/// Calls Equals on lhs directly, with no null handling.
			/// </summary>
			internal static bool IsValueEqual<T>(T lhs, T rhs)
				// ReSharper disable once PossibleNullReferenceException
				=> lhs.Equals(rhs);

			#endregion

			/// <summary>
			/// Same null rules as IsReferenceEqual, specialised for strings.
			/// </summary>
			internal static bool IsStringEqual(string lhs, string rhs)
			{
				return lhs != null && rhs != null
					? lhs.Equals(rhs)
					: lhs == null && rhs == null;
			}
		}

		#endregion

		#region Nested Types


		#region Transactions

		/// <summary>
		/// TRANSACTION LIFETIME.
		/// </summary>
		protected abstract class Transaction : IDisposable
		{
			#region Fields

			/// <summary>
			/// HIGH-RESOLUTION STOPWATCH.
			/// </summary>
			private static readonly Stopwatch _stopwatch = Stopwatch.StartNew();

			/// <summary>
			/// Registry of live transactions, shared by all subclasses and guarded by locking the
			/// list itself.
			/// </summary>
			private static readonly IList<Transaction> Active = new List<Transaction>();

			/// <summary>
			/// Read from the shared stopwatch when the field initializer runs, before the
			/// constructor body, so Time measures from object creation.
			/// </summary>
			private readonly TimeSpan _start = Now;

			private TimeSpan _time = TimeSpan.Zero;

			#endregion

			#region Protected Methods

			/// <summary>
			/// Shared monotonic clock, so all transaction times are comparable.
			/// </summary>
			protected static TimeSpan Now => _stopwatch.Elapsed;

			public TimeSpan Time
			{
				get { return _time; }
				private set
				{
					// Write-once: the first Remove fixes the duration and later Dispose calls keep
					// it. Example: created at 2.0s and disposed at 2.5s gives 0.5s.
					if (_time == TimeSpan.Zero)
						_time = (value - _start);
				}
			}

			#endregion

			protected Transaction()
			{
				Add();
			}

			/// <summary>
			/// The finalizer also removes and stamps Time for a transaction that was never
			/// disposed.
			/// </summary>
			~Transaction()
			{
				Remove();
			}

			private void Add()
			{
				Add(this);
			}

			/// <summary>
			/// Skips duplicates, so adding twice leaves one entry.
			/// </summary>
			private static void Add(Transaction transaction)
			{
				lock (Active)
					if (!Active.Contains(transaction))
						Active.Add(transaction);
			}

			private void Remove()
			{
				Remove(this);
				// Removes from the registry before stamping Time; both happen on every Dispose,
				// but Time only changes the first time.
				Time = Now;
			}

			private static void Remove(Transaction transaction)
			{
				lock (Active)
					Active.Remove(transaction);
			}

			public void Dispose()
			{
				Remove();
			}

			public override string ToString()
			{
				return $"transaction[time= {Time}]";
			}
		}

		protected abstract class TaskTransactionBase : Transaction
		{
			#region Fields

			private readonly object _sync = new object();

			private readonly ManualResetEvent _signal = new ManualResetEvent(false);

			private Status _state;

			#endregion

			/// <summary>
			/// Done means Errored, Complete or TimedOut. Completed, Error and Timeout have the same
			/// numeric values as their counterparts, so they compare equal.
			/// </summary>
			public enum Status
			{
				Idle = 0,
				InProgress = 1,
				Errored = 2,
				Complete = 3,
				TimedOut = 4,

				// Names the senders use for the members above
				Completed = Complete,
				Error = Errored,
				Timeout = TimedOut
			}

			#region Public Properties

			public Status State
			{
				get { return _state; }
				// Thread-safe and first-final-wins: once a done state is set, later writes such as
				// a callback arriving after a timeout, or a timeout after completion, are ignored.
				protected set
				{
					lock (_sync)
					{
						if (IsTransactionDone(_state))
							return;

						_state = value;

						if (!IsTransactionDone(value)) return;

						// Entering a done state wakes waiters and disposes this, which removes it
						// from the registry and stamps Time.
						using (this)
							_signal.Set();
					}
				}
			}

			public bool IsComplete => (State == Status.Complete);

			public bool IsErrored => (State == Status.Errored);

			public bool IsTimedOut => (State == Status.TimedOut);

			public bool IsInProgress => (State == Status.InProgress);

			public bool IsDone => IsTransactionDone(State);

			private static bool IsTransactionDone(Status status)
			{
				return status == Status.Errored
					   || status == Status.Complete
					   || status == Status.TimedOut;
			}

			protected WaitHandle Signal => _signal;

			#endregion

			protected TaskTransactionBase()
			{
				State = Status.Idle;
			}

			public override string ToString()
			{
				return $"transaction.method[status= {State} | time= {Time}]";
			}
		}

		protected abstract class TaskTransactionBase<TSource> : TaskTransactionBase
		{
			private readonly TSource _source;

			#region Public Properties

			public TSource Source => _source;

			/// <summary>
			/// Set before State moves to Errored, so a waiter woken by Signal sees the code and
			/// message.
			/// </summary>
			public ErrorCode ErrorCode { get; protected set; }

			public string ErrorMessage { get; protected set; }

			#endregion

			protected TaskTransactionBase(TSource source)
			{
				_source = source;
			}

			public override string ToString()
			{
				return IsErrored
					? $"transaction.method[status= {State} | time= {Time} | source= {Source} | error= {ErrorCode} · {ErrorMessage}]"
					: $"transaction.method[status= {State} | time= {Time} | source= {Source}]";
			}
		}

		protected abstract class MethodTaskTransactionBase<TSource> : TaskTransactionBase<TSource>
		{
			protected MethodTaskTransactionBase(TSource source)
				: base(source)
			{
			}

			/// <summary>
			/// Code and message are assigned before State, because setting State releases waiters.
			/// </summary>
			protected void OnErrored(TSource source, ErrorCode code, string message)
			{
				using (this)
				{
					ErrorCode = code;
					ErrorMessage = message;
					State = Status.Errored;
				}
			}
		}

		protected class MethodTaskTransaction<TSource> : MethodTaskTransactionBase<TSource>
		{
			#region Fields

			private readonly Method _method;

			#endregion

			#region Constructor

			/// <summary>
			/// The constructor starts the call, so creating the transaction begins execution.
			/// </summary>
			private static MethodTaskTransaction<TSource> Execute(TSource source, Method method)
			{
				return new MethodTaskTransaction<TSource>(source, method);
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A SINGLE TARGET.
			/// </summary>
			public static MethodTaskTransaction<TSource>
			Execute(TSource source, Method method, TimeSpan timeout)
			{
				var transaction = Execute(source, method);
				// On timeout State becomes TimedOut, unless a callback has already set a done
				// state, which the setter keeps.
				if (!transaction.Signal.WaitOne(timeout))
					transaction.State = TaskTransactionBase.Status.TimedOut;
				return transaction;
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A COLLECTION OF TARGETS.
			/// </summary>
			public static IEnumerable<MethodTaskTransaction<TSource>>
			Execute(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				// ToList starts every method before waiting. With no sources there is nothing to
				// wait on and the empty list is returned.
				var transactions = sources.Select(source => Execute(source, method)).ToList();

				// WAIT FOR ALL TRANSACTIONS TO SIGNAL
				if (!WaitAllSignals(transactions.Select(x => x.Signal).ToArray(), timeout))
				{
					// TIMEOUTS ..............
					foreach (var transaction in transactions)
						transaction.State = TaskTransactionBase.Status.TimedOut;
				}

				return transactions;
			}

			private MethodTaskTransaction(TSource source, Method method)
				: base(source)
			{
				_method = method;

				// Run is called from the constructor, and a method that calls back at once can
				// finish the transaction before the caller waits; the signal is then already set.
				Run();
			}

			#endregion

			#region Execution

			/// <summary>
			/// A null source errors at once with ModelNotAvailable and never calls the method.
			/// </summary>
			private void Run()
			{
				// REQUIRED MODE
				if (Source != null)
				{
					_method(Source, OnCompleted, OnErrored);
				}
				else
				{
					// ERROR  ERROR  ERROR  ERROR  ERROR
					OnErrored(Source, ErrorCode.ModelNotAvailable, "No valid source to execute method");
				}
			}

			/// <summary>
			/// Common method for Task Executed Task*Transaction.
			/// </summary>
			public delegate void
			Method(TSource source, TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError);

			/// <summary>
			/// Complete is the final state, so any later error callback for this transaction is
			/// ignored.
			/// </summary>
			private void OnCompleted(TSource source)
			{
				using (this)
					State = Status.Complete;
			}

			#endregion
		}

		protected class MethodTaskTransaction<TSource, TResult> : MethodTaskTransactionBase<TSource>
		{
			#region Fields

			private readonly Method _method;

			#endregion

			#region Public Properties

			/// <summary>
			/// Holds default(TResult) until completion; it is set before State so waiters see it.
			/// </summary>
			public TResult Result { get; private set; }

			#endregion

			#region Constructor

			private static
			MethodTaskTransaction<TSource, TResult> Execute(TSource source, Method method)
			{
				return new MethodTaskTransaction<TSource, TResult>(source, method);
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A SINGLE TARGET.
			/// </summary>
			public static MethodTaskTransaction<TSource, TResult>
			Execute(TSource source, Method method, TimeSpan timeout)
			{
				var transaction = Execute(source, method);
				if (!transaction.Signal.WaitOne(timeout))
					transaction.State = TaskTransactionBase.Status.TimedOut;
				return transaction;
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A COLLECTION OF TARGETS.
			/// </summary>
			public static IEnumerable<MethodTaskTransaction<TSource, TResult>>
			Execute(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				// ToList forces every transaction to start before the shared wait begins.
				var transactions = sources.Select(source => Execute(source, method)).ToList();

				// WAIT FOR ALL TRANSACTIONS TO SIGNAL
				if (!WaitAllSignals(transactions.Select(x => x.Signal).ToArray(), timeout))
				{
					// TIMEOUTS ..............
					foreach (var transaction in transactions)
						transaction.State = TaskTransactionBase.Status.TimedOut;
				}

				return transactions;
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A COLLECTION OF TARGETS.
			/// </summary>
			public static IEnumerable<MethodTaskTransaction<TSource, TResult>>
			AnySuccess(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				// Returns as soon as one transaction completes. Errored and timed-out ones are
				// dropped from the wait set, and the loop ends if none remain.
				var transactions = sources.Select(source => Execute(source, method)).ToList();

				do
				{
					// WAIT FOR ANY TRANSACTION TO SIGNAL
					var waits = transactions
						.Where(x => !x.IsDone || x.IsComplete)
						.Select(x => x.Signal).ToArray();

					// Empty when there are no sources or every transaction has failed, so the loop
					// exits instead of waiting on nothing.
					if (!waits.Any())
						break;

					// Each WaitAny gets the full timeout again, so the total wait can exceed it.
					// Example: one error at 1s and then nothing gives 1s plus a full timeout
					// before everything is marked TimedOut.
					if (WaitHandle.WaitAny(waits, timeout) == WaitHandle.WaitTimeout)
					{
						// TIMEOUTS ..............
						foreach (var transaction in transactions)
							transaction.State = TaskTransactionBase.Status.TimedOut;
						break;
					}
				}
				while (!transactions.Any(x => x.IsComplete));

				// IN CASE YOU NEED TO CHECK SINGLE RESULTS
				return transactions;
			}

			private MethodTaskTransaction(TSource source, Method method)
				: base(source)
			{
				_method = method;

				Run();
			}

			#endregion

			#region Execution

			private void Run()
			{
				// REQUIRED MODE
				if (Source != null)
					_method(Source, OnCompleted, OnErrored);
				else
					// ERROR  ERROR  ERROR  ERROR  ERROR
					OnErrored(Source, ErrorCode.ModelNotAvailable, "No valid source to execute method");
			}

			/// <summary>
			/// Common method for Task Executed Task*Transaction.
			/// </summary>
			public delegate void Method(TSource source, TaskCompleted<TSource, TResult> onComplete,
				TaskErrored<TSource> onError);

			/// <summary>
			/// Result is stored before State changes, so it is visible to any thread woken by
			/// Signal.
			/// </summary>
			private void OnCompleted(TSource source, TResult result)
			{
				using (this)
				{
					Result = result;
					State = Status.Complete;
				}
			}

			public override string ToString()
			{
				if (IsErrored)
					return $"transaction.method[status= {State} | time= {Time} | source= {Source} | error= {ErrorCode} · {ErrorMessage}]";
				// For list results the string shows only the element count.
				return Result is IList
					? $"transaction.method[status= {State} | time= {Time} | source= {Source} | result= {((IList) Result).Count}]"
					: $"transaction.method[status= {State} | time= {Time} | source= {Source} | result= {Result}]";
			}

			#endregion
		}

		/// <summary>
		/// Same transaction pattern for setting a value on a source, recording the value before and
		/// after the change.
		/// </summary>
		protected class PropertyTaskTransaction<TSource, TValue> : TaskTransactionBase<TSource>
		{
			#region Fields

			private readonly Property _property;

			#endregion

			#region Public Properties

			/// <summary>
			/// Starts as the requested value and is replaced by the value reported in the
			/// completion or error callback.
			/// </summary>
			public TValue Value { get; private set; }

			public TValue Old { get; private set; }

			#endregion

			#region Constructor

			private static
			PropertyTaskTransaction<TSource, TValue> Execute(TSource source, TValue value, Property property)
			{
				return new PropertyTaskTransaction<TSource, TValue>(source, value, property);
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A SINGLE TARGET.
			/// </summary>
			public static PropertyTaskTransaction<TSource, TValue>
			Execute(TSource source, TValue value, Property property, TimeSpan timeout)
			{
				var transaction = Execute(source, value, property);
				if (!transaction.Signal.WaitOne(timeout))
					transaction.State = TaskTransactionBase.Status.TimedOut;
				return transaction;
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A COLLECTION OF TARGETS.
			/// </summary>
			public static IEnumerable<PropertyTaskTransaction<TSource, TValue>>
			Execute(IEnumerable<TSource> sources, TValue value, Property property, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, value, property)).ToList();

				// WAIT FOR ALL TRANSACTIONS TO SIGNAL
				if (!WaitAllSignals(transactions.Select(x => x.Signal).ToArray(), timeout))
				{
					// TIMEOUTS ..............
					foreach (var transaction in transactions)
						transaction.State = TaskTransactionBase.Status.TimedOut;
				}

				return transactions;
			}

			/// <summary>
			/// TRY TO EXECUTE A METHOD ON A COLLECTION OF TARGETS.
			/// </summary>
			public static IEnumerable<PropertyTaskTransaction<TSource, TValue>>
			AnySuccess(IEnumerable<TSource> sources, TValue value, Property property, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, value, property)).ToList();

				do
				{
					// WAIT FOR ANY TRANSACTION TO SIGNAL
					var waits = transactions
						.Where(x => !x.IsDone || x.IsComplete)
						.Select(x => x.Signal).ToArray();

					if (!waits.Any())
						break;

					if (WaitHandle.WaitAny(waits, timeout) == WaitHandle.WaitTimeout)
					{
						// TIMEOUTS ..............
						foreach (var transaction in transactions)
							transaction.State = TaskTransactionBase.Status.TimedOut;
						break;
					}
				}
				while (!transactions.Any(x => x.IsComplete));

				// IN CASE YOU NEED TO CHECK SINGLE RESULTS
				return transactions;
			}

			/// <summary>
			/// Value is assigned before Run, because Run passes it to the property delegate and may
			/// complete synchronously.
			/// </summary>
			private PropertyTaskTransaction(TSource source, TValue value, Property property)
				: base(source)
			{
				Value = value;
				_property = property;

				Run();
			}

			#endregion

			#region Execution

			private void Run()
			{
				// REQUIRED MODE
				if (Source != null)
				{
					_property(Source, Value, OnCompleted, OnErrored);
				}
				else
				{
					// ERROR  ERROR  ERROR  ERROR  ERROR
					OnErrored(Source, ErrorCode.ModelNotAvailable, "No valid source to set property", Value);
				}
			}

			/// <summary>
			/// Common property for Task Execute Property Transaction
			/// </summary>
			public delegate void Property(TSource source, TValue value, TaskPropertyUpdated<TSource, TValue> onComplete,
				TaskErrored<TSource, TValue> onError);

			/// <summary>
			/// The reported new value may differ from the requested one; Old holds the value that
			/// was replaced.
			/// </summary>
			private void OnCompleted(TSource source, TValue old, TValue @new)
			{
				using (this)
				{
					Value = @new;
					Old = old;
					State = Status.Complete;
				}
			}

			/// <summary>
			/// Takes the extra value argument required by the TaskErrored&lt;TSource, TValue&gt;
			/// signature. That value is stored before State changes.
			/// </summary>
			private void OnErrored(TSource source, ErrorCode code, string message, TValue value)
			{
				using (this)
				{
					Value = value;
					ErrorCode = code;
					ErrorMessage = message;
					State = Status.Errored;
				}
			}

			public override string ToString()
			{
				return IsErrored
					? $"transaction.property[status= {State} | time= {Time} | source= {Source} | error= {ErrorCode} · {ErrorMessage}]"
					: $"transaction.property[status= {State} | time= {Time} | source= {Source} | {Old}  ==>  {Value}]";
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
