namespace MirrorOp.Managed {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeHandleHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeHandleHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeBufferHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeBufferHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeStringHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeStringHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeArrayHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeArrayHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeMemoryHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeMemoryHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeObjectHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeObjectHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }

    /// <summary>
    /// Keeps one callback delegate alive (handle_) while the native sender holds its function
    /// pointer (pointer_).
    /// </summary>
    public partial class NativeResourceHolder {

        unsafe internal void* pointer_;

        unsafe internal NativeResourceHolder(Delegate callback) {
            handle_  = GCHandle.Alloc(callback);
            pointer_ = (void*)Marshal.GetFunctionPointerForDelegate(callback);
        }
    }
}
