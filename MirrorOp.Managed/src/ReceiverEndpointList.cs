/*
 * Abstract collection of ReceiverEndpoint objects, where subclasses supply Count, the Endpoints
 * list and indexed access through Endpoint(index). Disposal mirrors ReceiverEndpoint: the public
 * Dispose runs an empty virtual Dispose(true) and then suppresses finalization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace MirrorOp.Managed
{
    public abstract class ReceiverEndpointList : IDisposable
    {
        #region Properties
        public  abstract int                                Count       { get; }
        public  abstract List<ReceiverEndpoint>             Endpoints   { get; } 
        #endregion

        #region Methods
        public abstract ReceiverEndpoint Endpoint(int index);

        void destructorSF() { }
        void destructorAF() { }
        #endregion

        public ReceiverEndpointList()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            // Overrides of Dispose(bool) must do the real cleanup, since this base version is
            // empty.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    } // end class
} // end namespace
