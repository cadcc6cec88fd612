/*
 * Wraps a native vector of receiver endpoints. Count asks NativeModule.sizefunc for the size, and
 * Endpoints copies every entry into a new managed list. Disposal frees the native side first and
 * then always calls the base Dispose.
 */
namespace MirrorOp.Managed {
    using System;
    using Marshal=System.Runtime.InteropServices;
    
    
    public partial class ReceiverEndpointListInternal : ReceiverEndpointList {
        
        unsafe private MirrorOpSender.ReceiverEndpointVector* list_;

		private void _Dispose() {
			System.GC.SuppressFinalize(this);
			this._DisposeUnmanaged();
		}
        
        public override unsafe int Count {
            get {
                return NativeModule.sizefunc(this.list_);
            }
        }
        
        public override System.Collections.Generic.List<ReceiverEndpoint> Endpoints {
            get {
                int i;
                int count;
                System.Collections.Generic.List<ReceiverEndpoint> endpoints = new System.Collections.Generic.List<ReceiverEndpoint>();
                // Count is read once before the loop, and each call builds a new list by calling
                // Endpoint(i) for i from 0 to Count-1. A count of zero returns an empty list.
                count = this.Count;
                i = 0;
                for (
                ; (i < count); 
                i = (i + 1)) {
                    ReceiverEndpoint endpoint = this.Endpoint(i);
                    endpoints.Add(endpoint);
                }
                return endpoints;
            }
        }
		
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([Marshal.MarshalAs(Marshal.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				try {
					this._Dispose();
				}
				finally {
					base.Dispose(true);
				}
				return;
			}
			// Free any unmanaged objects here.
			try {
				this._DisposeUnmanaged();
			}
			finally {
				base.Dispose(false);
			}
		}
    }
}
