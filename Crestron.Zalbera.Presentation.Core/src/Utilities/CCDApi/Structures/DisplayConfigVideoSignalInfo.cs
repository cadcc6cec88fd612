using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// CCD video signal timing: pixel rate, horizontal and vertical sync as fractions, active and
    /// total sizes, signal standard and scan-line ordering.
    /// </summary>
    public struct DisplayConfigVideoSignalInfo
    {
        public long pixelRate;

        public DisplayConfigRational hSyncFreq;

        public DisplayConfigRational vSyncFreq;

        public DisplayConfig2DRegion activeSize;

        public DisplayConfig2DRegion totalSize;

        public D3DmdtVideoSignalStandard videoStandard;

        public DisplayConfigScanLineOrdering scanLineOrdering;
    }
}
