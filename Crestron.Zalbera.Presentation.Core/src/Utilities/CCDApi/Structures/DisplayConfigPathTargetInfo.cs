/*
 * Describes the target end of a CCD display path. The fields are declared in the interop order the
 * native structure uses, so reordering them changes the marshalled layout; targetAvailable, as a
 * bool, marshals by default as a 4-byte Win32 BOOL.
 */
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    public struct DisplayConfigPathTargetInfo
    {
        public LUID adapterId;

        public uint id;

        public uint modeInfoIdx;

        public DisplayConfigVideoOutputTechnology outputTechnology;

        public DisplayConfigRotation rotation;

        public DisplayConfigScaling scaling;

        public DisplayConfigRational refreshRate;

        public DisplayConfigScanLineOrdering scanLineOrdering;

        public bool targetAvailable;

        public DisplayConfigPathTargetInfoFlags statusFlags;
    }
}
