// Stand-in for Squirrel's shortcut locations and the machine-wide fork's shortcut option.
using System;

namespace Squirrel
{
    [Flags]
    public enum ShortcutLocation
    {
        None = 0,
        StartMenu = 1 << 0,
        Desktop = 1 << 1,
        Startup = 1 << 2,
        CommonDesktop = 1 << 3,
        CommonStartMenu = 1 << 4,
    }

    /// <summary>
    /// The shortcuts a machine-wide install was set up with; any other value (both, 3) means both
    /// common locations.
    /// </summary>
    public enum ShortcutOption
    {
        None = 0,
        CommonDesktopShortcut = 1,
        CommonStartMenuShortcut = 2,
    }
}
