/*
 * An exception that carries an ErrorCode beside its message, with a generic subclass that adds a
 * supplemental value of any type; ToString puts the code, and in the subclass the supplemental
 * value too, ahead of the message.
 */
using System;
using Crestron.Zalbera.Common.Interfaces.Canvas;

namespace Crestron.Zalbera.Presentation.Core {
    public class TaskException : Exception {
        public ErrorCode Code { get; private set; }

        public TaskException(ErrorCode code, string message) : base(message) {
            Code = code;
        }

        public override string ToString() {
            return string.Format("{0} · {1}", Code, Message);
        }
    }

    public class TaskException<T> : TaskException {
        public T Supplemental { get; private set; }

        public TaskException(ErrorCode code, string message, T supplemental) : base(code, message) {
            Supplemental = supplemental;
        }

        public override string ToString() {
            // With supplemental S, code C and message M this gives "S · C · M".
            return string.Format("{0} · {1}", Supplemental, base.ToString());
        }
    }
}
