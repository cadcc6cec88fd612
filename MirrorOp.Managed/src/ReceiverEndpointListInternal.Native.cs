namespace MirrorOp.Managed {
    using System;
    using MirrorOp.Native;

    public partial class ReceiverEndpointListInternal {

        /// <summary>
        /// Takes over the native list: it is freed when this wrapper is disposed.
        /// </summary>
        unsafe internal ReceiverEndpointListInternal(MirrorOpSender.ReceiverEndpointVector* list) {
            this.list_ = list;
        }

        /// <summary>
        /// Each call hands out a wrapper over its own copy of the record, so endpoints stay valid
        /// after the list is disposed.
        /// </summary>
        public override unsafe ReceiverEndpoint Endpoint(int index) {
            MirrorOpSender.ReceiverEndpoint* p = NativeMethods.mirror_op_sender_endpoint_vector_at(this.list_, index);
            if (p == null) {
                throw new ArgumentOutOfRangeException("index");
            }
            return new ReceiverEndpointInternal(p);
        }

		unsafe private void _DisposeUnmanaged() {
			MirrorOpSender.ReceiverEndpointVector* p = this.list_;
			if (!(p == null)) {
				NativeMethods.mirror_op_sender_endpoint_vector_free(p);
				this.list_ = null;
			}
		}
    }
}
