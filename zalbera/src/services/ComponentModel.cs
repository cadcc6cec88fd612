/*
 * Base for named components that run work and raise events on two background queues. Execute and
 * the first UpdateProperty overloads take a delegate, call EnsureLoaded and the delegate on the
 * work queue, and report through completion or error callbacks. Exceptions are turned into
 * ErrorCode values along the way. The ref-based UpdateProperty helpers change a field at once and
 * fire a change event only when the value differs. The nested Transaction classes wrap these
 * callback methods so a caller can block on one or many sources with a timeout. They record the
 * outcome, elapsed time and any error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CSharp.Toolkit.Logging;
using CSharp.Toolkit.Tasks;
using zalbera.services.definitions;

namespace zalbera.services
{
	public abstract class ComponentModel
	{
		/// <summary>
		/// Each instance owns two queues named from the component, e.g. name "disk" gives
		/// "task.disk.work" and "task.disk.events".
		/// </summary>
		protected ComponentModel(string name)
		{
			_workQueue = new BackgroundTaskQueue("task." + name + ".work");
			_eventQueue = new BackgroundTaskQueue("task." + name + ".events");
			Name = name;
		}

		/// <summary>
		/// Called on the work thread before each Execute that asks for it and before every queued
		/// property update. Anything it throws is routed to the caller's error callback like a
		/// failure of the method itself.
		/// </summary>
		protected abstract void EnsureLoaded();

		protected BackgroundTaskQueue WorkQueue { get { return _workQueue; } }
		protected BackgroundTaskQueue EventQueue { get { return _eventQueue; } }


		/// <summary>
		/// Log category is this prefix plus Name, e.g. "model.disk".
		/// </summary>
		const string Tag = "model.";


		private readonly BackgroundTaskQueue _workQueue;
		private readonly BackgroundTaskQueue _eventQueue;

		public string Name { get; private set; }


		/// <summary>
		/// Queues the call on the event queue, not the work queue. The handler value is captured
		/// now, so subscribers added after this call are not invoked for it. A null handler queues
		/// nothing.
		/// </summary>
		protected void RaiseEvent<TSource>(Action<TSource> handler, TSource source)
		{
			if (handler == null) return;

			// The lambda has no type of its own, so it is cast to a concrete Action and handed to
			// the queue with its arguments.
			EventQueue.Queue((Action<Action<TSource>, TSource>)((h, s) =>
			{
				h(s);
			}), handler, source);
		}

		protected void RaiseEvent<TSource, T>(Action<TSource, T> handler, TSource source, T @new)
		{
			if (handler == null) return;

			EventQueue.Queue((Action<Action<TSource, T>, TSource, T>)((h, s, n) =>
			{
				h(s, n);
			}), handler, source, @new);
		}

		protected void RaiseEvent<TSource, TParam1, TParam2>(Action<TSource, TParam1, TParam2> handler, TSource source, TParam1 parameter1, TParam2 parameter2)
		{
			if (handler == null) return;

			EventQueue.Queue((Action<Action<TSource, TParam1, TParam2>, TSource, TParam1, TParam2>)((h, s, p1, p2) =>
			{
				h(s, p1, p2);
			}), handler, source, parameter1, parameter2);
		}


		/// <summary>
		/// Same as the full overload with ensureLoaded set to true.
		/// </summary>
		protected void Execute<TSource>(TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			Execute(ensureLoaded: true, onComplete: onComplete, onError: onError, src: src, onMethod: onMethod, variadic: variadic);
		}

		protected void Execute<TSource>(bool ensureLoaded, TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			// Everything Do needs arrives as parameters, so the same delegate can run inline or be
			// queued with its argument list.
			var Do = new Action<bool, TaskCompleted<TSource>, TaskErrored<TSource>, TSource, Delegate, object[]>((check, complete, error, source, method, parameters) =>
			{
				// An exception thrown by complete itself is caught below as well, so error can be
				// called after complete has already run.
				try
				{
					// Check ready state if required
					if (check) EnsureLoaded();

					// Execute the method
					method.DynamicInvoke(parameters);

					// Invoke the completion method
					complete(source);
				}
				catch (TaskException exception)
				{
					// A bare TaskException here comes from EnsureLoaded or complete. DynamicInvoke
					// wraps exceptions from the invoked method in TargetInvocationException
					// instead.
					Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method.Method.Name, exception);

					error(source, exception.Code, exception.Message);
				}
				catch (NotImplementedException exception)
				{
					// Unimplemented methods report NotSupported with the exception's message
					// rather than a generic failure.
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method.Method.Name, exception);

					error(source, ErrorCode.NotSupported, exception.Message);
				}
				catch (TargetInvocationException exception)
				{
					// Unwraps the target's exception. A TaskException keeps its own code and
					// message, and any other type becomes MethodInvocationException.
					var task = exception.InnerException as TaskException;
					if (task == null)
					{
						Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method.Method.Name, exception.InnerException);

						error(source, ErrorCode.MethodInvocationException, "Failed to execute method");
					}
					else
					{
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method.Method.Name, task);

						error(source, task.Code, task.Message);
					}
				}
				catch (Exception exception)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method.Method.Name, exception);

					error(source, ErrorCode.MethodInvocationException, "Failed to execute method");
				}
			});

			// On the work thread the call runs inline, so a call made from queued work does not go
			// to the back of its own queue. From any other thread it is queued.
			if (WorkQueue.IsTaskThread)
				Do(ensureLoaded, onComplete, onError, src, onMethod, variadic);
			else
				WorkQueue.Queue(Do, ensureLoaded, onComplete, onError, src, onMethod, variadic);
		}

		protected void Execute<TSource, T>(TaskCompleted<TSource, T> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			Execute<TSource, T>(ensureLoaded: true, onComplete: onComplete, onError: onError, src: src, onMethod: onMethod, variadic: variadic);
		}

		protected void Execute<TSource, T>(bool ensureLoaded, TaskCompleted<TSource, T> onComplete, TaskErrored<TSource> onError, TSource src, Delegate onMethod, params object[] variadic)
		{
			// Same flow as the untyped Execute, but the method's return value is passed to
			// complete.
			var Do = new Action<bool, TaskCompleted<TSource, T>, TaskErrored<TSource>, TSource, Delegate, object[]>((check, complete, error, source, method, parameters) =>
			{
				// The cast to T throws for a null return when T is a value type. That lands in the
				// general catch as MethodInvocationException.
				try
				{
					// Check ready state if required
					if (check) EnsureLoaded();

					// Execute the method
					var output = (T) method.DynamicInvoke(parameters);

					// Invoke the completion method
					complete(source, output);
				}
				catch (TaskException exception)
				{
					Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method.Method.Name, exception);

					error(source, exception.Code, exception.Message);
				}
				catch (NotImplementedException exception)
				{
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method.Method.Name, exception);

					error(source, ErrorCode.NotSupported, exception.Message);
				}
				catch (TargetInvocationException exception)
				{
					var task = exception.InnerException as TaskException;
					if (task == null)
					{
						Log.Error(Tag + Name, "Execute  {0}  EXCEPTION  {1}", method.Method.Name, exception.InnerException);

						error(source, ErrorCode.MethodInvocationException, "Failed to execute method");
					}
					else
					{
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method.Method.Name, task);

						error(source, task.Code, task.Message);
					}
				}
				catch (Exception exception)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION", method.Method.Name, exception);

					error(source, ErrorCode.MethodInvocationException, "Failed to execute method");
				}
			});

			if (WorkQueue.IsTaskThread)
				Do(ensureLoaded, onComplete, onError, src, onMethod, variadic);
			else
				WorkQueue.Queue(Do, ensureLoaded, onComplete, onError, src, onMethod, variadic);
		}


		/// <summary>
		/// Runs a property-changing function on the work thread and reports its Old and New values.
		/// The error callback also receives the requested value.
		/// </summary>
		protected void UpdateProperty<TSource, T>(TaskPropertyUpdated<TSource, T> onComplete, TaskErrored<TSource, T> onError, TSource src, Func<T, PropertyUpdateResult<T>> onMethod, T input)
		{
			var Do = new Action<TaskPropertyUpdated<TSource, T>, TaskErrored<TSource, T>, TSource, Func<T, PropertyUpdateResult<T>>, T>((complete, error, source, method, value) =>
			{
				try
				{
					// Check ready state
					EnsureLoaded();

					// Update property on this thread
					var output = method.Invoke(input);

					// Invoke the completion method
					complete(source, output.Old, output.New);
				}
				catch (TaskException exception)
				{
					// PropertyNotChanged still reaches the error callback but is not logged, since
					// it reports an update that was not needed.
					if (exception.Code != ErrorCode.PropertyNotChanged)
						Log.Error(Tag + Name, "Execute  {0}  TASK EXCEPTION  {1}", method.Method.Name, exception);

					error(source, exception.Code, exception.Message, value);
				}
				catch (NotImplementedException exception)
				{
					Log.Debug(Tag + Name, "Execute  {0}  NOT IMPLEMENTED EXCEPTION", method.Method.Name, exception);

					error(source, ErrorCode.NotSupported, exception.Message, value);
				}
				catch (Exception exception)
				{
					Log.Error(Tag + Name, "Execute  {0}  EXCEPTION", method.Method.Name, exception);

					error(source, ErrorCode.PropertyUpdateException, "Failed to update property", value);
				}
			});

			if (WorkQueue.IsTaskThread)
				Do(onComplete, onError, src, onMethod, input);
			else
				WorkQueue.Queue(Do, onComplete, onError, src, onMethod, input);
		}

		protected delegate T PropertyGetter<out T>();
		protected delegate void PropertySetter<in T>(T old, T @new);
		protected delegate bool PropertyValidator<in T>(T old, T @new);

		protected class PropertyUpdateResult<T>
		{
			public T New { get; private set; }
			public T Old { get; private set; }

			public PropertyUpdateResult(T old, T @new) { Old = old; New = @new; }
		}

		/// <summary>
		/// A null source yields the default factory's value without calling property. When TSource
		/// is a value type the source is never null, so property is always used.
		/// </summary>
		protected static T GetProperty<TSource, T>(TSource source, Func<TSource, T> property, Func<T> @default)
		{
			return source != null ? property(source) : @default();
		}
		/// <summary>
		/// Update in the order get, EnsureLoaded, validate, set, complete, all on the work thread.
		/// The old value is read before the loaded check, so complete and the log lines see the
		/// value from before set.
		/// </summary>
		protected void UpdateProperty<TSource, T>(TSource src, T value, PropertyGetter<T> onGet, PropertyValidator<T> onValidate, PropertySetter<T> onSet, TaskPropertyUpdated<TSource, T> onComplete, TaskErrored<TSource, T> onError)
		{
			var Do = new Action<TSource, T, PropertyGetter<T>, PropertyValidator<T>, PropertySetter<T>, TaskPropertyUpdated<TSource, T>, TaskErrored<TSource, T>>((source, @new, get, validate, set, complete, error) =>
			{
				// get runs outside the try, so an exception from it is not turned into an error
				// callback. It leaves Do.
				var old = get();

				try
				{
					// Check ready state
					EnsureLoaded();

					// Validate property update
					if (!validate(old, @new))
						throw new TaskException(ErrorCode.PropertyNotChanged, "Property not changed");

					// Update property on background queue
					set(old, @new);

					// Invoke the completion method
					complete(source, old, @new);
				}
				catch (TaskException exception)
				{
					// PropertyNotChanged and PropertyNotSettable log at debug level, and every
					// other code logs as an error. All codes still reach error with the requested
					// value.
					switch (exception.Code)
					{
						case ErrorCode.PropertyNotChanged:
						case ErrorCode.PropertyNotSettable:
							Log.Debug(Tag + Name, "UpdateProperty  {0}  ==>  {1}  TASK EXCEPTION  {2}", old, @new, exception);
							break;
						default:
							Log.Error(Tag + Name, "UpdateProperty  {0}  ==>  {1}  TASK EXCEPTION  {2}", old, @new, exception);
							break;
					}

					error(source, exception.Code, exception.Message, @new);
				}
				catch (NotImplementedException exception)
				{
					Log.Debug(Tag + Name, "UpdateProperty  {0}  ==>  {1}  NOT IMPLEMENTED EXCEPTION", old, @new, exception);

					error(source, ErrorCode.NotSupported, exception.Message, @new);
				}
				catch (Exception exception)
				{
					Log.Error(Tag + Name, "UpdateProperty  {0}  ==>  {1}  EXCEPTION", old, @new, exception);

					error(source, ErrorCode.PropertyUpdateException, "Exception updating the property", @new);
				}
			});

			if (WorkQueue.IsTaskThread)
				Do(src, value, onGet, onValidate, onSet, onComplete, onError);
			else
				WorkQueue.Queue(Do, src, value, onGet, onValidate, onSet, onComplete, onError);
		}

		/// <summary>
		/// Synchronous field update on the calling thread. Returns false and skips the event when
		/// equal, e.g. 3 to 3. For 3 to 5 it assigns first, then raises the event with 5.
		/// </summary>
		protected bool UpdateProperty<T>(ref T property, T value, Action<T> @event)
		{
			if (Check.IsValueEqual(property, value)) return false;

			property = value;
			if (@event != null) @event(value);

			return true;
		}
		/// <summary>
		/// Like the single-argument form, but the event gets the previous value too, e.g. 3 to 5
		/// raises event(3, 5) after the field already holds 5.
		/// </summary>
		protected bool UpdateProperty<T>(ref T property, T value, Action<T, T> @event)
		{
			if (Check.IsValueEqual(property, value)) return false;

			var last = property;
			property = value;
			if (@event != null) @event(last, value);

			return true;
		}

		/// <summary>
		/// String form uses IsStringEqual, so null to null counts as unchanged while null to any
		/// string counts as a change.
		/// </summary>
		protected bool UpdateProperty(ref string property, string value, Action<string, string> @event)
		{
			if (Check.IsStringEqual(property, value)) return false;

			var last = property;
			property = value;
			if (@event != null) @event(last, value);

			return true;
		}

		/// <summary>
		/// Change is judged with Equals, not identity, so two distinct objects that compare equal
		/// leave the field and its event untouched.
		/// </summary>
		protected bool UpdateReference<T>(ref T property, T value, Action<T, T> @event) where T : class
		{
			if (Check.IsReferenceEqual(property, value)) return false;

			var last = property;
			property = value;
			if (@event != null) @event(last, value);

			return true;
		}

		protected static class Check
		{
			/// <summary>
			/// Two nulls are equal and one null is unequal. Otherwise the type's Equals override
			/// decides.
			/// </summary>
			internal static bool IsReferenceEqual<T>(T lhs, T rhs) where T : class { return (lhs == null && rhs == null) || (lhs != null && rhs != null && lhs.Equals(rhs)); }
			internal static bool IsValueEqual<T>(T lhs, T rhs) { return lhs.Equals(rhs); }
			/// <summary>
			/// Non-null strings compare with string.Equals, which is ordinal and case-sensitive.
			/// </summary>
			internal static bool IsStringEqual(string lhs, string rhs) { return lhs != null && rhs != null ? lhs.Equals(rhs) : (lhs == null && rhs == null); }
		}

		/// <summary>
		/// Base for anything timed from creation to disposal. Construction registers the instance
		/// in Active, and Dispose or the finalizer removes it and stamps Time.
		/// </summary>
		protected abstract class Transaction : IDisposable
		{
			/// <summary>
			/// One stopwatch shared by every transaction, so Now values from different instances
			/// share the same zero.
			/// </summary>
			private readonly static Stopwatch _stopwatch = Stopwatch.StartNew();

			/// <summary>
			/// Every registered transaction, guarded by locking the list itself.
			/// </summary>
			readonly static IList<Transaction> Active = new List<Transaction>();

			protected static TimeSpan Now { get { return _stopwatch.Elapsed; } }

			public TimeSpan Time
			{
				get { return _time; }
				// Only the first assignment sticks while _time is zero. A repeated Dispose leaves
				// the first measured span in place.
				private set { if (_time == TimeSpan.Zero) _time = value - _start; }
			}

			/// <summary>
			/// Field initializer captures the start before the constructor body runs Add.
			/// </summary>
			private readonly TimeSpan _start = Now;
			private TimeSpan _time = TimeSpan.Zero;


			protected Transaction()
			{
				Add();
			}

			~Transaction()
			{
				Remove();
			}


			private void Add()
			{
				Add(this);
			}

			/// <summary>
			/// Contains check keeps a transaction from being listed twice.
			/// </summary>
			private static void Add(Transaction transaction)
			{
				lock (Active)
				{
					if (!Active.Contains(transaction)) Active.Add(transaction);
				}
			}


			/// <summary>
			/// Removal happens first, then Time becomes the span since _start, e.g. started at 2.0
			/// s and removed at 2.5 s gives 0.5 s.
			/// </summary>
			private void Remove()
			{
				Remove(this);
				Time = Now;
			}

			private static void Remove(Transaction transaction)
			{
				lock (Active)
				{
					Active.Remove(transaction);
				}
			}


			public void Dispose()
			{
				Remove();
			}


			public override string ToString()
			{
				return string.Format("transaction[time= {0}]", Time);
			}
		}

		/// <summary>
		/// Adds a state machine and a wait handle that is set once the state becomes final.
		/// </summary>
		protected abstract class TaskTransactionBase : Transaction
		{
			/// <summary>
			/// Errored, Complete and TimedOut are final, while Idle and InProgress are not.
			/// </summary>
			public enum Status
			{
				Idle = 0,

				InProgress = 1,
				Errored = 2,
				Complete = 3,
				TimedOut = 4
			}

			readonly object _sync = new object();
			/// <summary>
			/// Starts unsignalled and is set exactly when a final state is first reached.
			/// </summary>
			readonly ManualResetEvent _signal = new ManualResetEvent(false);

			private Status _state;

			public Status State
			{
				get { return _state; }
				protected set
				{
					// Once final, later assignments are ignored. A transaction marked TimedOut
					// stays TimedOut even if its callback completes afterwards, and a completed
					// one is not overwritten by a late timeout.
					lock (_sync)
					{
						if (IsTransactionDone(_state)) return;
						_state = value;

						// Entering a final state disposes the transaction, stopping its clock and
						// removing it from Active, then wakes every waiter.
						if (IsTransactionDone(value)) using (this) _signal.Set();
					}
				}
			}

			public bool IsComplete { get { return State == Status.Complete; } }
			public bool IsErrored { get { return State == Status.Errored; } }
			public bool IsTimedOut { get { return State == Status.TimedOut; } }
			public bool IsInProgress { get { return State == Status.InProgress; } }
			public bool IsDone { get { return IsTransactionDone(State); } }

			private static bool IsTransactionDone(Status status)
			{
				return status == Status.Errored || status == Status.Complete || status == Status.TimedOut;
			}

			protected WaitHandle Signal { get { return _signal; } }


			protected TaskTransactionBase()
			{
				State = Status.Idle;
			}


			public override string ToString()
			{
				return string.Format("transaction.method[status= {0} | time= {1}]", State, Time);
			}
		}

		/// <summary>
		/// Adds the source being worked on plus the error code and message recorded on failure.
		/// </summary>
		protected abstract class TaskTransactionBase<TSource> : TaskTransactionBase
		{
			private readonly TSource _source;

			public TSource Source { get { return _source; } }
			public ErrorCode ErrorCode { get; protected set; }
			public string ErrorMessage { get; protected set; }

			protected TaskTransactionBase(TSource source)
			{
				_source = source;
			}


			public override string ToString()
			{
				return IsErrored ? string.Format("transaction.method[status= {0} | time= {1} | source= {2} | error= {3} · {4}]", State, Time, Source, ErrorCode, ErrorMessage) : string.Format("transaction.method[status= {0} | time= {1} | source= {2}]", State, Time, Source);
			}
		}

		protected abstract class MethodTaskTransactionBase<TSource> : TaskTransactionBase<TSource>
		{
			protected MethodTaskTransactionBase(TSource source) : base(source)
			{
			}


			/// <summary>
			/// Error details are stored before State changes, so a waiter woken by the signal
			/// already sees them.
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

		/// <summary>
		/// Wraps a callback-style method on one source. The constructor starts it immediately, and
		/// the static Execute methods block until it finishes or times out.
		/// </summary>
		protected class MethodTaskTransaction<TSource> : MethodTaskTransactionBase<TSource>
		{
			public delegate void Method(TSource source, TaskCompleted<TSource> onComplete, TaskErrored<TSource> onError);

			private readonly Method _method;

			static MethodTaskTransaction<TSource> Execute(TSource source, Method method) { return new MethodTaskTransaction<TSource>(source, method); }
			/// <summary>
			/// If the method finished inside the constructor the signal is already set and WaitOne
			/// returns at once. Otherwise the caller blocks up to timeout and then marks the
			/// transaction TimedOut.
			/// </summary>
			public static MethodTaskTransaction<TSource> Execute(TSource source, Method method, TimeSpan timeout)
			{
				var transaction = Execute(source, method);
				if (!transaction.Signal.WaitOne(timeout)) transaction.State = Status.TimedOut;

				return transaction;
			}
			/// <summary>
			/// Starts every source before waiting on all of them. On timeout every transaction is
			/// set to TimedOut, but those already final keep their state. WaitAll accepts at most
			/// 64 handles.
			/// </summary>
			public static IEnumerable<MethodTaskTransaction<TSource>> Execute(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, method)).ToList();
				if (!WaitHandle.WaitAll(transactions.Select(x => x.Signal).ToArray(), timeout)) foreach (var transaction in transactions) transaction.State = Status.TimedOut;

				return transactions;
			}


			/// <summary>
			/// Run is called from the constructor, so the method can call back before the static
			/// Execute starts waiting.
			/// </summary>
			private MethodTaskTransaction(TSource source, Method method) : base(source)
			{
				_method = method;

				Run();
			}


			/// <summary>
			/// A null source never reaches the method and ends as Errored with ErrorCode.Null.
			/// </summary>
			private void Run()
			{
				if (Source != null)
					_method(Source, OnCompleted, OnErrored);
				else
					OnErrored(Source, ErrorCode.Null, "No valid source to execute method");
			}


			/// <summary>
			/// Setting State disposes again. The second removal finds nothing, and Time keeps its
			/// first value.
			/// </summary>
			private void OnCompleted(TSource source)
			{
				using (this)
				{
					State = Status.Complete;
				}
			}
		}

		/// <summary>
		/// Same as the untyped transaction, but the completion callback also stores Result.
		/// </summary>
		protected class MethodTaskTransaction<TSource, TResult> : MethodTaskTransactionBase<TSource>
		{
			public delegate void Method(TSource source, TaskCompleted<TSource, TResult> onComplete, TaskErrored<TSource> onError);

			private readonly Method _method;

			public TResult Result { get; private set; }

			static MethodTaskTransaction<TSource, TResult> Execute(TSource source, Method method) { return new MethodTaskTransaction<TSource, TResult>(source, method); }
			public static MethodTaskTransaction<TSource, TResult> Execute(TSource source, Method method, TimeSpan timeout)
			{
				var transaction = Execute(source, method);
				if (!transaction.Signal.WaitOne(timeout)) transaction.State = Status.TimedOut;

				return transaction;
			}
			public static IEnumerable<MethodTaskTransaction<TSource, TResult>> Execute(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, method)).ToList();
				if (!WaitHandle.WaitAll(transactions.Select(x => x.Signal).ToArray(), timeout)) foreach (var transaction in transactions) transaction.State = Status.TimedOut;

				return transactions;
			}

			/// <summary>
			/// Returns once any source completes, all are final without a completion, or a wait
			/// times out. Each WaitAny gets the full timeout, so the total wait can exceed it.
			/// </summary>
			public static IEnumerable<MethodTaskTransaction<TSource, TResult>> AnySuccess(IEnumerable<TSource> sources, Method method, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, method)).ToList();

				do
				{
					// Errored and timed-out transactions drop out of the wait set. For sources A,
					// B and C where B errors first, the next wait covers only A and C.
					var unfinished = transactions.Where(x => !x.IsDone || x.IsComplete).Select(x => x.Signal).ToArray();
					if (!unfinished.Any()) break;

					// On timeout the still-running transactions become TimedOut, while errored
					// ones keep Errored.
					if (WaitHandle.WaitAny(unfinished, timeout) == WaitHandle.WaitTimeout)
					{
						foreach (var transaction in transactions) transaction.State = Status.TimedOut;
						break;
					}
				} while (!transactions.Any(x => x.IsComplete));

				return transactions;
			}


			private MethodTaskTransaction(TSource source, Method method) : base(source)
			{
				_method = method;

				Run();
			}


			private void Run()
			{
				if (Source != null)
					_method(Source, OnCompleted, OnErrored);
				else
					OnErrored(Source, ErrorCode.Null, "No valid source to execute method");
			}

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
				// List results show only their Count, e.g. a three-item list prints "result= 3".
				return IsErrored ? string.Format("transaction.method[status= {0} | time= {1} | source= {2} | error= {3} · {4}]", State, Time, Source, ErrorCode, ErrorMessage) : (Result is IList ? string.Format("transaction.method[status= {0} | time= {1} | source= {2} | result= {3}]", State, Time, Source, (Result as IList).Count) : string.Format("transaction.method[status= {0} | time= {1} | source= {2} | result= {3}]", State, Time, Source, Result));
			}
		}

		/// <summary>
		/// Transaction form of a property update. Value starts as the requested value and ends as
		/// the new one on success, with Old holding the previous value.
		/// </summary>
		protected class PropertyTaskTransaction<TSource, TValue> : TaskTransactionBase<TSource>
		{
			public delegate void Property(TSource source, TValue value, TaskPropertyUpdated<TSource, TValue> onComplete, TaskErrored<TSource, TValue> onError);

			private readonly Property _property;

			public TValue Value { get; private set; }
			public TValue Old { get; private set; }

			static PropertyTaskTransaction<TSource, TValue> Execute(TSource source, TValue value, Property property) { return new PropertyTaskTransaction<TSource, TValue>(source, value, property); }
			public static PropertyTaskTransaction<TSource, TValue> Execute(TSource source, TValue value, Property property, TimeSpan timeout)
			{
				var transaction = Execute(source, value, property);
				if (!transaction.Signal.WaitOne(timeout)) transaction.State = Status.TimedOut;

				return transaction;
			}
			/// <summary>
			/// Sets the same value on every source and waits on all, with the same timeout rules as
			/// the method transaction.
			/// </summary>
			public static IEnumerable<PropertyTaskTransaction<TSource, TValue>> Execute(IEnumerable<TSource> sources, TValue value, Property property, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, value, property)).ToList();
				if (!WaitHandle.WaitAll(transactions.Select(x => x.Signal).ToArray(), timeout)) foreach (var transaction in transactions) transaction.State = Status.TimedOut;

				return transactions;
			}

			/// <summary>
			/// Same any-success wait as the method variant, applied to a property update on each
			/// source.
			/// </summary>
			public static IEnumerable<PropertyTaskTransaction<TSource, TValue>> AnySuccess(IEnumerable<TSource> sources, TValue value, Property property, TimeSpan timeout)
			{
				var transactions = sources.Select(source => Execute(source, value, property)).ToList();

				do
				{
					var unfinished = transactions.Where(x => !x.IsDone || x.IsComplete).Select(x => x.Signal).ToArray();
					if (!unfinished.Any()) break;

					if (WaitHandle.WaitAny(unfinished, timeout) == WaitHandle.WaitTimeout)
					{
						foreach (var transaction in transactions) transaction.State = Status.TimedOut;
						break;
					}
				} while (!transactions.Any(x => x.IsComplete));

				return transactions;
			}


			private PropertyTaskTransaction(TSource source, TValue value, Property property) : base(source)
			{
				Value = value;
				_property = property;

				Run();
			}


			private void Run()
			{
				// A null source ends Errored with ErrorCode.Null and keeps the requested value.
				if (Source != null)
					_property(Source, Value, OnCompleted, OnErrored);
				else
					OnErrored(Source, ErrorCode.Null, "No valid source to set property", Value);
			}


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
			/// Separate from the method transactions' OnErrored because the property error callback
			/// carries the value, which replaces Value before the state becomes Errored.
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
				// Successful and pending transactions print as "Old ==> Value". Before completion
				// Old is still default.
				return IsErrored ? string.Format("transaction.property[status= {0} | time= {1} | source= {2} | error= {3} · {4}]", State, Time, Source, ErrorCode, ErrorMessage) : string.Format("transaction.property[status= {0} | time= {1} | source= {2} | {3}  ==>  {4}]", State, Time, Source, Old, Value);
			}
		}
	}
}
