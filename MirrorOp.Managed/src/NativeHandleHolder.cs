/*
 * Frees handle_ once pointer_ has been set. Dispose() runs the release and then suppresses
 * finalization, and the disposing=false path reaches the same _DisposeUnmanaged code.
 */
namespace MirrorOp.Managed {
    using System;
    using Marshal=System.Runtime.InteropServices;
    
    
    public partial class NativeHandleHolder : System.IDisposable {
        
        private System.Runtime.InteropServices.GCHandle handle_;

		private void _DisposeManaged() {
			this._DisposeUnmanaged();
		}

		unsafe private void _DisposeUnmanaged() {
			// A second call finds pointer_ already null and does nothing, so GCHandle.Free runs at
			// most once for each pointer that is set.
			if (!(this.pointer_ == null)) {
				this.pointer_ = null;
				handle_.Free();
			}
		}
        
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([Marshal.MarshalAs(Marshal.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				this._DisposeManaged();
				return;
			}
			// Free any unmanaged objects here.
			this._DisposeUnmanaged();
		}

		public void Dispose() {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
    }
}
