/*
 * Routes exceptions to handlers registered by exception type for the whole process. Start creates
 * the single instance under SetupLock. AddHandler and RemoveHandler edit a map from exception type
 * to handler list. Handle finds the handlers for the exception's runtime type, walking up its base
 * types. It then calls each handler through a generic helper closed over that runtime type by
 * reflection, so the typed Handle overload runs. Handle and AddHandler throw before Start, while
 * RemoveHandler quietly returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.Zalbera.Common.Impl.Logger;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Exceptions
{
    public class ExceptionManager : IDisposable
    {
        private static readonly object SetupLock = new object();
        private const           string NotStartedYetErrorMessage = "ExceptionManager has not been started yet";

        /// <summary>
        /// Set once by Start; every static entry point goes through it.
        /// </summary>
        private static ExceptionManager _instance;
        private        bool             _disposed;
        private const  string           Tag = "exception.manager";

        /// <summary>
        /// Keys are exact exception types. The map object itself also serves as the lock for its
        /// contents.
        /// </summary>
        private Dictionary<Type, List<IExceptionHandler>> _exceptionHandlersByType = new Dictionary<Type, List<IExceptionHandler>>();
        
        private ExceptionManager() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes a second Dispose a no-op instead of touching the already-nulled
        /// map.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (SetupLock)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _exceptionHandlersByType.Clear();
                    _exceptionHandlersByType = null;
                }
            }
        }

        public static void Start()
        {
            lock (SetupLock)
            {
                // A second Start throws, so at most one instance is ever created.
                if (_instance != null) throw new InvalidOperationException("ExceptionManager is already started.");
                _instance = new ExceptionManager();
            }
        }

        public static void AddHandler(IExceptionHandler handler, params Type[] exceptionTypes)
        {
            // Checked outside the lock for a fast failure, then checked again under SetupLock.
            if (_instance == null) throw new InvalidOperationException(NotStartedYetErrorMessage);
            
            lock (SetupLock)
            {
                if (_instance == null) throw new InvalidOperationException(NotStartedYetErrorMessage);     // Just in case
                
                lock (_instance._exceptionHandlersByType)
                {
                    foreach (Type exceptionType in exceptionTypes)
                    {
                        // The handler is added once for each listed type. Registering the same
                        // handler twice for one type stores it twice, and it then runs twice per
                        // exception.
                        if (!_instance._exceptionHandlersByType.TryGetValue(exceptionType, out List<IExceptionHandler> handlers))
                        {
                            handlers = new List<IExceptionHandler>();
                            _instance._exceptionHandlersByType[exceptionType] = handlers;
                        }
                        handlers.Add(handler);
                    }
                }
            }
        }
        
        public static void RemoveHandler(IExceptionHandler handler, params Type[] exceptionTypes)
        {
            if (_instance == null) return;
            
            lock (SetupLock)
            {
                if (_instance == null) return;               // Just in case
                
                lock (_instance._exceptionHandlersByType)
                {
                    foreach (Type exceptionType in exceptionTypes)
                    {
                        if (_instance._exceptionHandlersByType.TryGetValue(exceptionType, out List<IExceptionHandler> handlers))
                        {
                            // List.Remove drops only the first matching entry. An emptied list is
                            // removed from the map because GetExceptionHandlers stops at the first
                            // key it finds. A leftover empty list would hide handlers registered
                            // for base types, and Handle would return false.
                            if (handlers.Remove(handler))
                                if (handlers.Count == 0)
                                    _instance._exceptionHandlersByType.Remove(exceptionType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when handlers were found and all ran. It returns false when none matched or
        /// when any handler threw, though the handlers before the failing one have already run.
        /// </summary>
        public static bool Handle(Exception exception)
        {
            if (_instance == null) throw new InvalidOperationException(NotStartedYetErrorMessage);
            return _instance.PrivateHandle(exception);
        }

        private bool PrivateHandle(Exception exception)
        {
            try
            {
                // Passing true means handlers registered for System.Exception itself are reached
                // only when the exception is exactly System.Exception.
                List<IExceptionHandler> handlers = GetExceptionHandlers(exception.GetType(), true);
                if (handlers.Count > 0)
                {
                    foreach (IExceptionHandler handler in handlers)
                    {
                        // The handlers may have been found under a base type, but the overload
                        // used is still the runtime type. A handler not assignable to
                        // IExceptionHandler of that runtime type makes Invoke throw, which the
                        // catch below turns into false.
                        Type overload = exception.GetType();
                        CallHandle(handler, overload, exception);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Reflection is needed because the handler's generic type argument is only known at run
        /// time. The private generic helper is closed over the given type and invoked statically.
        /// </summary>
        public static void CallHandle(IExceptionHandler handler, Type exceptionTypeOverloadToCall, Exception exception)
        {
            var methodInfo = typeof(ExceptionManager).GetMethod("PrivateCallHandle", BindingFlags.Static | BindingFlags.NonPublic);
            if (methodInfo != null)
            {
                Log.Info(Tag, "CallHandle: Calling exception handler");
                var genericMethod = methodInfo.MakeGenericMethod(exceptionTypeOverloadToCall);
                // Exceptions thrown by the handler come back wrapped in TargetInvocationException.
                genericMethod.Invoke(null, new object[] {handler, exception});
            }
        }

        private static void PrivateCallHandle<TException>(IExceptionHandler<TException> handler, TException exception)
                where TException : Exception
        {
            handler.Handle(exception);
        }

        /// <summary>
        /// Returns a copy of the list via ToList, so callers iterate it outside the lock while Add
        /// and Remove go on changing the stored list.
        /// </summary>
        private List<IExceptionHandler> GetExceptionHandlers(Type exceptionType, bool excludeBaseExceptionHandler)
        {
            lock (_exceptionHandlersByType)
            {
                while (exceptionType != null)
                {
                    if (_exceptionHandlersByType.TryGetValue(exceptionType, out List<IExceptionHandler> handlers))
                        return handlers.ToList();
                    
                    exceptionType = exceptionType.BaseType;
                    // For example, InvalidOperationException is looked up, then SystemException;
                    // the next base is Exception, so the walk stops with true passed in. With
                    // false it would check Exception and then stop at null.
                    if (excludeBaseExceptionHandler && (exceptionType == typeof (Exception)))
                        break;
                }
            }
            // An empty list is returned when nothing matched, which PrivateHandle reports as
            // false.
            return new List<IExceptionHandler>();
        }
    }
}
