/*
 * Defines an abstract receiver endpoint whose subclasses supply the host name, address, version,
 * code, three capability flags, and vendor and product codes. ToString joins these into one
 * bracketed line and turns the two codes into display names through the static toString overloads,
 * which callers can also use on their own. Disposal follows the standard pattern: the public
 * Dispose runs the virtual Dispose(true), whose base body does nothing, so subclasses override it
 * to release what they hold.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{

    public abstract class ReceiverEndpoint : IDisposable
    {
        #region Properties
        public abstract String Hostname { get; }
        public abstract String Address { get; }
        public abstract String Version { get; }
        public abstract String Code { get; }

        /// <summary>
        /// The U1 marshalling on this getter and the next two makes the bool return cross interop
        /// as a single byte.
        /// </summary>
        public abstract bool IsLoginRequired { [return: MarshalAs(UnmanagedType.U1)] get; }

        public abstract bool IsQuadViewSupported { [return: MarshalAs(UnmanagedType.U1)] get; }

        public abstract bool IsDiscovered { [return: MarshalAs(UnmanagedType.U1)] get; }

        public abstract VendorIdCode VendorId { get; }

        public abstract ProductIdCode ProductId { get; }
 
        void destructorSF() {
        }

        void destructorAF() { }
        #endregion

        #region Methods

        public override System.String ToString()
        {
            // For example, VendorId VIC_NONE with ProductId PIC_AM100_101 gives "vendor:Quasavia,
            // Inc.|product:AM-100"; the flags print as True or False.
            return System.String.Format("Endpoint[hostname:{0}|address:{1}" +
                                                 "|vendor:{2}|product:{3}" +
                                                 "|version:{4}|login:{5}|quad:{6}]",
                Hostname, Address,
                toString(VendorId), toString(ProductId),
                Version, IsLoginRequired, IsQuadViewSupported);
        }

        /// <summary>
        /// PIC_UNKNOWN maps to "User Entered" rather than "Unknown", and both AM-100 codes share
        /// one name.
        /// </summary>
        public static string toString(ProductIdCode id) 
        {
            switch (id) {
                case ProductIdCode.PIC_UNKNOWN: 
		            return "User Entered";

                case ProductIdCode.PIC_AM100: 
                case ProductIdCode.PIC_AM100_101: 
		            return "AM-100";

                case ProductIdCode.PIC_CRESTRON: 
		            return "Crestron";
                    
                case ProductIdCode.PIC_AM101: 
		            return "AM-101";

                    // The default label sits with PIC_UNDEFINED, so any value without its own
                    // case, such as an out-of-range cast, yields "Unknown".
                    default:
                    case ProductIdCode.PIC_UNDEFINED: 
                    return "Unknown";
            }
        }

        /// <summary>
        /// VIC_UNKNOWN and any value without its own case fall through to "Unknown".
        /// </summary>
        public static string toString(VendorIdCode id) 
        {
            // VIC_NONE gets the same vendor name as VIC_QUASAVIA.
            switch (id) {
                case VendorIdCode.VIC_INTERNAL: 
		            return "Internal";

                case VendorIdCode.VIC_QUASAVIA:
                case VendorIdCode.VIC_NONE: 
		            return "Quasavia, Inc.";

                case VendorIdCode.VIC_UNKNOWN: 
                default:
                    return "Unknown";
            }
        }

        #endregion

        public ReceiverEndpoint()
        {
        }

        /// <summary>
        /// Subclasses override this to release their resources; disposing is true when it is
        /// reached through the public Dispose.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose() 
		{
			// SuppressFinalize runs only after Dispose(true) returns, so if cleanup throws, the
			// object stays eligible for finalization.
			Dispose(true);
			GC.SuppressFinalize(this);      
		}


    } // end class

} // end namespace
