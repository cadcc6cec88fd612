/*
 * Exception type with the standard message and inner-exception constructors and no further data.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.Exceptions
{
    public class AmWebSocketException : Exception
    {
        public AmWebSocketException() { }
        public AmWebSocketException(string message) : base(message) { }
        public AmWebSocketException(string message, Exception inner) : base(message, inner) { }
    }
}
