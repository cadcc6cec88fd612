/*
 * Exposes a native receiver endpoint record as read-only properties by reading raw bytes at fixed
 * offsets from endpoint_. Strings are read as zero-terminated byte runs, flags as single bytes,
 * and the vendor and product ids as 32-bit ints. Disposal passes the record to
 * NativeModule.@delete and clears the pointer, and the base class still gets its Dispose call
 * afterwards.
 */
namespace MirrorOp.Managed {
    using System;
    using Marshal=System.Runtime.InteropServices;
    
    
    public class ReceiverEndpointInternal : ReceiverEndpoint {
        
        unsafe private MirrorOpSender.ReceiverEndpoint* endpoint_;

        /// <summary>
        /// Takes over the record: it is freed when this wrapper is disposed.
        /// </summary>
        unsafe internal ReceiverEndpointInternal(MirrorOpSender.ReceiverEndpoint* endpoint) {
            this.endpoint_ = endpoint;
        }

		private void _Dispose() {
			System.GC.SuppressFinalize(this);
			_DisposeUnmanaged();
		}
		
		unsafe private void _DisposeUnmanaged() {
			// The pointer is copied to a local and nulled after the delete, so a second dispose
			// sees null and deletes nothing.
			MirrorOpSender.ReceiverEndpoint* p =  this.endpoint_;
			if (!(p == null)) {
				NativeModule.@delete(p);
				this.endpoint_ = null;
			}
		}
        
        public override unsafe string Hostname {
            get {
                return new System.String(((sbyte*)(this.endpoint_)));
            }
        }
        
        public override unsafe string Address {
            get {
                // new String(sbyte*) reads bytes up to the first zero byte. So Address is the text
                // that starts 40 bytes in, while Hostname reads from byte 0 and Version from byte
                // 72.
                return new System.String(((sbyte*)(this.endpoint_))+40);
            }
        }
        
        public override unsafe string Version {
            get {
                return new System.String(((sbyte*)(this.endpoint_))+72);
            }
        }
        
        public override string Code {
            get {
                return string.Empty;
            }
        }
        
        public override unsafe bool IsLoginRequired {
            [return: Marshal.MarshalAs(Marshal.UnmanagedType.U1)]
            get {
                // Any nonzero byte counts as true; for example, 0x02 at offset 104 gives true.
                return (* (((byte*)(this.endpoint_))+104)) != 0;
            }
        }
        
        public override unsafe bool IsQuadViewSupported {
            [return: Marshal.MarshalAs(Marshal.UnmanagedType.U1)]
            get {
                return (* (((byte*)(this.endpoint_))+105)) != 0;
            }
        }
        
        public override bool IsDiscovered {
            [return: Marshal.MarshalAs(Marshal.UnmanagedType.U1)]
            get {
                return true;
            }
        }
        
        public override unsafe VendorIdCode VendorId {
            get {
                // The four bytes at offset 108 are read as an int and cast; a value with no
                // matching VendorIdCode member still casts without error.
                return ((VendorIdCode)((* ((int*)(((byte*)(this.endpoint_))+108)))));
            }
        }
        
        public override unsafe ProductIdCode ProductId {
            get {
                return ((ProductIdCode)((* ((int*)(((byte*)(this.endpoint_))+112)))));
            }
        }
		
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose([Marshal.MarshalAs(Marshal.UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				// The finally block runs base.Dispose(true) even if the native delete throws.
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
