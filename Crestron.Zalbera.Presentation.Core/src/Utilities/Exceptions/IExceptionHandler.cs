using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Exceptions
{
    /// <summary>
    /// The untyped base that the exception manager keeps its handlers as.
    /// </summary>
    public interface IExceptionHandler
    {
    }

    /// <summary>
    /// Implements the <see cref="IExceptionHandler"/> interface.
    /// </summary>
    /// <typeparam name="T">The type of exception this object will handle, must inherit <see cref="Exception"/>.</typeparam>
    public interface IExceptionHandler<T> : IExceptionHandler where T : Exception
    {
        /// <summary>
        /// Handles a strongly typed exception object representing the failure which occured during the execution of the intern-task.
        /// </summary>
        /// <param name="ex">The strongly typed exception.</param>
        void Handle(T ex);
    }
}
