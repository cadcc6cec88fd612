using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// Wraps the target's video signal details in one field, matching the CCD target mode layout.
    /// </summary>
    public struct DisplayConfigTargetMode
    {
        public DisplayConfigVideoSignalInfo targetVideoSignalInfo;
    }
}
