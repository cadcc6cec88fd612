namespace Crestron.Zalbera.Presentation.Core
{
    /// <summary>
    /// Where the extended display sits beside the primary one (from the app's older app/Settings.cs, which
    /// stays out of the build).
    /// </summary>
    public enum ExtendedDisplayPosition
    {
        LeftMost,
        RightMost,

        Right = RightMost,
    }
}
