/*
 * Defines the request layout for reading a display adapter's device path through the Windows
 * display configuration (CCD) API, plus the header that every such device-info request starts
 * with. The header's main constructor stores the adapter LUID and the marshalled size of the whole
 * request struct. It then picks the request kind by matching the struct's type against a fixed
 * list. Two further overloads add a source or target id and an explicit kind that replaces the
 * derived one.
 */
using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// Sequential layout puts the header first, ahead of the path buffer. The Unicode charset makes
    /// the 128-character path buffer hold wide characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DisplayConfigAdapterName
    {
        [MarshalAs(UnmanagedType.Struct)]
        private readonly DisplayConfigDeviceInfoHeader _Header;

        /// <summary>
        /// The path is marshalled as a fixed inline buffer of 128 characters, not as a pointer, so
        /// the struct has a constant size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public readonly string AdapterDevicePath;

        public DisplayConfigAdapterName(LUID adapter)
        {
            // A struct constructor must assign every field before it can use this. GetType on the
            // next line is such a use, so the struct is zeroed first.
            this = default(DisplayConfigAdapterName);
            // GetType yields DisplayConfigAdapterName here, so the header gets the GetAdapterName
            // kind and a Size covering this whole struct.
            _Header = new DisplayConfigDeviceInfoHeader(adapter, GetType());
        }
    }

    /// <summary>
    /// Structs without an explicit StructLayout are laid out sequentially by default, which keeps
    /// these four fields in declaration order for marshalling.
    /// </summary>
    public struct DisplayConfigDeviceInfoHeader
    {
        [MarshalAs(UnmanagedType.U4)]
        public readonly DisplayConfigDeviceInfoType Type;

        [MarshalAs(UnmanagedType.U4)]
        public readonly uint Size;

        [MarshalAs(UnmanagedType.Struct)]
        public readonly LUID AdapterId;

        [MarshalAs(UnmanagedType.U4)]
        public readonly uint Id;

        public DisplayConfigDeviceInfoHeader(LUID adapterId, System.Type requestType)
        {
            this = default(DisplayConfigDeviceInfoHeader);
            AdapterId = adapterId;
            // Size is the marshalled size of the entire request struct passed in, not of this
            // header alone.
            Size = (uint) Marshal.SizeOf(requestType);

            // A type not listed here leaves Type at default(DisplayConfigDeviceInfoType), from the
            // zeroing above.
            if (requestType == typeof(DisplayConfigSourceDeviceName))
                Type = DisplayConfigDeviceInfoType.GetSourceName;
            else if (requestType == typeof(DisplayConfigTargetDeviceName))
                Type = DisplayConfigDeviceInfoType.GetTargetName;
            else if (requestType == typeof (DisplayConfigTargetPreferredMode))
                Type = DisplayConfigDeviceInfoType.GetTargetPreferredMode;
            else if (requestType == typeof(DisplayConfigAdapterName))
                Type = DisplayConfigDeviceInfoType.GetAdapterName;
            else if (requestType == typeof(DisplayConfigSetTargetPersistence))
                Type = DisplayConfigDeviceInfoType.SetTargetPersistence;
            else if (requestType == typeof(DisplayConfigTargetBaseType))
                Type = DisplayConfigDeviceInfoType.GetTargetBaseType;
        }

        /// <summary>
        /// The chained constructor sets adapter, size and kind first; only Id is added here.
        /// </summary>
        public DisplayConfigDeviceInfoHeader(LUID adapterId, uint id, System.Type requestType) : this (adapterId, requestType)
        {
            Id = id;
        }

        /// <summary>
        /// The explicit request kind overwrites the one derived from requestType. This lets a
        /// struct be sent with a kind that the type list doesn't give it.
        /// </summary>
        public DisplayConfigDeviceInfoHeader(LUID adapterId, uint id, System.Type requestType, DisplayConfigDeviceInfoType request) : this(adapterId, id, requestType)
        {
            Type = request;
        }
    }
}
