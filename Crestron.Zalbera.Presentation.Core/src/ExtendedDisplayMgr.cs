/*
 * Manages a virtual extended display on Windows by reading the display paths and modes through the
 * display-configuration API and switching on an unused forcible HD15 target. A lazily created
 * single instance keeps cached path, mode and active-display lists that QueryAllPaths rebuilds,
 * and most public methods refresh that cache before acting on it. CreateExtendedDisplay picks a
 * candidate target, makes it persistent, and stores a mode at its preferred resolution placed to
 * the right or left of the desktop. AttachExtendedDisplay applies a name and setting through
 * ChangeDisplaySettingsEx and records the result in IsExtendedDeviceAttached. Detaching clears
 * persistence on available forcible HD15 targets that report no monitor device path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.DeviceContext;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Enums;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Structures;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures;

namespace Crestron.Zalbera.Presentation.Core
{
    /// <summary>
    /// The lock guards only creation of the single instance; the cached lists below are cleared and
    /// refilled in place by each query without any locking.
    /// </summary>
    public class ExtendedDisplayMgr
    {
        private const string Tag = "extended.display.mgr";
        /// <summary>
        /// Serialises first construction in the instance getter so two threads cannot both build
        /// the manager and both run the constructor's display queries.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Volatile so the unlocked first read in the getter sees a fully published reference
        /// written by another thread.
        /// </summary>
        private static volatile ExtendedDisplayMgr _extendedDisplayMgr;
        /// <summary>
        /// Compared with the EDID manufacturer id in IsCrestronVirtualDisplay; all three of these
        /// constants must match for a display to count.
        /// </summary>
        private const int CR_MANF_ID = 0x450E;
        private const int CR_PROD_ID =  0xCE00;
        /// <summary>
        /// Checked as a substring of the monitor device path, not as an exact match.
        /// </summary>
        private const string CR_DEVICE = "#CRECE00#";
        /// <summary>
        /// Public and writable, so other code can replace the name at run time.
        /// </summary>
        public static string CR_DISPLAY_NAME = "ZalbeRa Virtual Screen";
        /// <summary>
        /// Pairs the Windows source device name with the mode that CreateExtendedDisplay chose for
        /// it, including the computed desktop position.
        /// </summary>
        public struct ExtendedDisplay
        {
            public string DisplayName { get; private set; }
            public DisplaySetting PreferredSetting { get; private set; }
            public ExtendedDisplay(string displayName, DisplaySetting preferredSetting) : this()
            {
                DisplayName = displayName;
                PreferredSetting = preferredSetting;
            }
        }

        /// <summary>
        /// Snapshot of one active, available path taken by QueryAllPaths; the values do not follow
        /// later changes to the display layout.
        /// </summary>
        public struct ActiveDisplay
        {
            public string SourceDisplayName { get; private set; }
            public string MonitorPath { get; private set; }
            public string MonitorName { get; private set; }
            public UInt32 ProductId { get; private set; }
            public UInt32 ManufactureId { get; private set; }
            public bool IsExtendedDisplay { get; private set; }
            public ActiveDisplay(string displayName, string monitorPath, string monitorName, UInt32 productId, UInt32 manufactureId) : this()
            {
                SourceDisplayName = displayName;
                MonitorPath = monitorPath;
                MonitorName = monitorName;
                ProductId = productId;
                ManufactureId = manufactureId;
                // True only when all four identifying fields are empty or zero, which is what
                // QueryAllPaths leaves when the target name query fails. For example, a path whose
                // DisplayConfigGetDeviceInfo call fails keeps empty strings and zero ids and is
                // marked extended.
                IsExtendedDisplay = string.IsNullOrEmpty(monitorPath) && string.IsNullOrEmpty(monitorName) && productId == 0 && manufactureId == 0;
            }
        }

        /// <summary>
        /// A mutable struct, so each assignment copies it; changing Position on a local copy does
        /// not alter the value stored in ExtendedDisplayDevice.
        /// </summary>
        public struct DisplaySetting
        {
            public UInt32 PixelsWidth;
            public UInt32 PixelsHeight;
            public UInt32 BitsPerPixel;
            public PointL Position;
            public UInt32 DisplayFrequency;
        }

        /// <summary>
        /// Every path returned by the AllPaths query, active or not; replaced only after a query
        /// succeeds.
        /// </summary>
        private IList<DisplayConfigPathInfo> AllPathInfoList { get; set; }
        /// <summary>
        /// Paths that are active and whose target is available. It stays null until the first
        /// successful QueryAllPaths, because the constructor does not initialise it.
        /// </summary>
        private IList<DisplayConfigPathInfo> ActivePathInfoList { get; set; }
        /// <summary>
        /// Mode entries from the same query; paths refer into this list by their modeInfoIdx, so it
        /// must come from the same query as the path lists.
        /// </summary>
        private IList<DisplayConfigModeInfo> ModeInfoList { get; set; }
        /// <summary>
        /// Built alongside ActivePathInfoList with one entry per active, available path, in the
        /// same order.
        /// </summary>
        private IList<ActiveDisplay> ActiveDisplayList { get; set; }
        public ExtendedDisplay ExtendedDisplayDevice { get; private set; }
        public DisplayConfigTopologyId DisplayTopology { get; private set; }
        /// <summary>
        /// Set only by AttachExtendedDisplay and DetachExtendedDisplay; it is not re-derived from
        /// the live display layout.
        /// </summary>
        public bool IsExtendedDeviceAttached { get; private set; }
        /// <summary>
        /// Chooses the side used by CreateExtendedDisplay and ChangeExtendedDisplayPostion;
        /// UpdateExtendedDisplayPosition resets it from the current layout.
        /// </summary>
        public ExtendedDisplayPosition ExtendedDisplayPosition { get; set; }
        /// <summary>
        /// When true, every topology query forces the extend topology if more than one path is
        /// active and Windows reports another topology.
        /// </summary>
        public static bool ExtendDisplay { get; set; }

        /// <summary>
        /// Double-checked creation: the fast path returns without locking once the instance exists,
        /// and the second null check inside the lock stops a thread that waited from building a
        /// second instance.
        /// </summary>
        public static ExtendedDisplayMgr GetExtendedDisplayMgr
        {
            get
            {
                if (_extendedDisplayMgr != null)
                    return _extendedDisplayMgr;
                lock (_lock)
                {
                    if (_extendedDisplayMgr == null)
                    {
                        _extendedDisplayMgr = new ExtendedDisplayMgr();
                    }
                }
                return _extendedDisplayMgr;
            }
        }

        /// <summary>
        /// Runs inside the getter's lock, so the first access to the manager queries the display
        /// configuration and may change target persistence before returning.
        /// </summary>
        private ExtendedDisplayMgr()
        {
            DisplayTopology = DisplayConfigTopologyId.None;
            AllPathInfoList = new List<DisplayConfigPathInfo>();
            ModeInfoList = new List<DisplayConfigModeInfo>();
            ActiveDisplayList = new List<ActiveDisplay>();

            QueryDisplayConfiguration();
            // Uses the path list just built, so persistence left on forcible targets that have no
            // monitor path is cleared at start-up.
            DetachForcibleDisplays();
        }

        /// <summary>
        /// All three checks must pass: the device marker in the monitor path plus the EDID product
        /// and manufacturer ids that QueryAllPaths reads.
        /// </summary>
        public static bool IsCrestronVirtualDisplay(ActiveDisplay display)
        {
            return display.MonitorPath.Contains(CR_DEVICE) && display.ProductId == CR_PROD_ID && display.ManufactureId == CR_MANF_ID;
        }

        /// <summary>
        /// Refreshes the cache, then enforces the monitor limit by detaching the extended display
        /// and querying again. For example, with maxMonitors 2, three active displays and
        /// IsExtendedDeviceAttached true, the forcible targets are detached and the list is
        /// rebuilt. The returned list is the cached instance itself, so later queries clear and
        /// refill it under the caller.
        /// </summary>
        public IList<ActiveDisplay> GetActiveDisplays(int maxMonitors)
        {
            QueryDisplayConfiguration();
            var activeDisplays = ActiveDisplayList.Count;
            Logger.Log.Info(Tag, "GetActiveDisplays: active displays: {0}, max monitors: {1}", activeDisplays, maxMonitors);
            // Detaching happens only when this manager attached the display; if more displays than
            // the limit are active otherwise, the list is returned unchanged.
            if (activeDisplays > maxMonitors && IsExtendedDeviceAttached)
            {
                DetachExtendedDisplay();
                QueryDisplayConfiguration();
            }
            Logger.Log.Info(Tag, "GetActiveDisplays: active displays: {0}", ActiveDisplayList.Count);
            return ActiveDisplayList;
        }

        /// <summary>
        /// Reads the cached path list without refreshing it and reports true when at least one HD15
        /// path has the forcible flag; the loop only logs each path.
        /// </summary>
        public bool IsExtendedDeviceSupported
        {
            get
            {
                var forciblePathCount = AllPathInfoList.Where(pathInfo => ((pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible) && (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15)).ToList().Count;
                foreach (var pathInfo in AllPathInfoList)
                {
                    var path = pathInfo;
                    Logger.Log.Debug(Tag, string.Format("IsExtendedDeviceSupported: statusFlags & DisplayConfigPathTargetInfoFlags.Forcible : {0}", (path.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible));
                    Logger.Log.Debug(Tag, string.Format("IsExtendedDeviceSupported: OutputTechnology : {0}", path.targetInfo.outputTechnology));
                }
                Logger.Log.Debug(Tag, string.Format("IsExtendedDeviceSupported: forciblePathCount : {0}", forciblePathCount));
                return forciblePathCount > 0;
            }
        }

        /// <summary>
        /// Refreshes the cache and walks the HD15 paths, returning true at the first one that
        /// yields a usable mode and storing it in ExtendedDisplayDevice. A path is skipped when it
        /// fails the idle-forcible test, its source is already active, either device-info call
        /// fails, or no display modes are listed. It returns false when no path qualifies or an
        /// exception is thrown, and leaves ExtendedDisplayDevice unchanged in that case.
        /// </summary>
        public bool CreateExtendedDisplay()
        {
            Logger.Log.Info(Tag, "CreateExtendedDisplay");
            try
            {
                QueryDisplayConfiguration();
                foreach (var pathInfo in AllPathInfoList.Where(pathInfo => pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15).ToList())
                {
                    var path = pathInfo;
                    {
                        string displayName;
                        UInt32 preferredHeight;
                        UInt32 preferredWidth;

                        // A candidate must be unused: path not active, neither source nor target
                        // in use, no monitor present on the target, yet the target can be forced
                        // on. Note that the first test compares the whole flags value with Active
                        // rather than masking it.
                        if ((path.flags != DisplayConfigPathInfoFlags.Active) &&
                            ((path.sourceInfo.statusFlags & DisplayConfigPathSourceInfoFlags.InUse) != DisplayConfigPathSourceInfoFlags.InUse) &&
                            ((path.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.InUse) != DisplayConfigPathTargetInfoFlags.InUse) &&
                            (!path.targetInfo.targetAvailable) &&
                            ((path.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible))
                        {
                            displayName = GetDisplayDeviceNameFromPathInfo(path);
                            Logger.Log.Info(Tag, "CreateExtendedDisplay, Display Name = {0}", displayName);

                            // A source name already in the active list means that output is
                            // showing something, so it is not taken over.
                            if (ActiveDisplayList.Any(d => d.SourceDisplayName == displayName))
                                continue;

                            var targetId = path.targetInfo.id;
                            var targetAdapterId = path.targetInfo.adapterId;
                            // Turning on persistence for the target is what brings up the forced
                            // output; if Windows refuses, the next path is tried.
                            var displayConfigSetTargetPersistence = new DisplayConfigSetTargetPersistence(targetAdapterId, targetId, true);
                            if (DisplayConfigApi.DisplayConfigSetDeviceInfo(ref displayConfigSetTargetPersistence) != Win32Status.Success)
                                continue;

                            // The target's preferred mode provides the width and height that the
                            // mode search below must match.
                            var targetPreferredMode = new DisplayConfigTargetPreferredMode(path.targetInfo.adapterId, path.targetInfo.id);

                            if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetPreferredMode) != Win32Status.Success)
                                continue;

                            preferredWidth = targetPreferredMode.Width;
                            preferredHeight = targetPreferredMode.Height;
                            Logger.Log.Info(Tag, "CreateExtendedDisplay. preferred width: {0}, preferred height = {1}", preferredWidth, preferredHeight);
                        }
                        else
                            continue;

                        // Enumerates the modes the source device reports, sorted best first by
                        // GetDisplaySettings.
                        var displaySettings = GetDisplaySettings(displayName);
                        if (displaySettings == null || displaySettings.Count == 0)
                        {
                            Logger.Log.Info(Tag, "CreateExtendedDisplay: display settings not available for path and  display name:{0}", displayName);
                            continue;
                        }

                        Logger.Log.Info(Tag, "CreateExtendedDisplay: setting available, create extended display");
                        // The list is sorted by bits per pixel, then area, then frequency, so
                        // among modes at the preferred size the first match has the most bits per
                        // pixel and then the highest frequency. For example, of 1920x1080 modes at
                        // 32 bpp 60 Hz and 32 bpp 30 Hz, the 60 Hz one is taken. If none matches,
                        // the default struct with all zero fields is used.
                        var setting = displaySettings.FirstOrDefault(s => s.PixelsHeight == preferredHeight && s.PixelsWidth == preferredWidth);

                        // Both branches place the new display at y 0, top-aligned with the
                        // desktop, using the mode list from the query at the start of this method.
                        if (ExtendedDisplayPosition == ExtendedDisplayPosition.RightMost)
                        {
                            var xPosition = GetRightMostDisplayPosition();
                            setting.Position.x = xPosition;
                            setting.Position.y = 0;
                        }
                        else
                        {
                            var xPosition = GetLeftMostDisplayPosition();
                            // GetLeftMostDisplayPosition returns a positive width sum, so it is
                            // negated to place the new display to the left of the origin.
                            setting.Position.x = -xPosition;
                            setting.Position.y = 0;
                        }
                        Logger.Log.Info(Tag, "CreateExtendedDisplay. preferred setting:  width: {0}, preferred height: {1}, position_x: {2}, position_y: {3}, bps: {4}, frequency: {5} ", setting.PixelsWidth, setting.PixelsHeight, setting.Position.x, setting.Position.y, setting.BitsPerPixel, setting.DisplayFrequency);
                        // Stored so that AttachExtendedDisplay and ChangeExtendedDisplayPostion
                        // can reuse the chosen name and mode.
                        ExtendedDisplayDevice = new ExtendedDisplay(displayName, setting);
                        Logger.Log.Info(Tag, "CreateExtendedDisplay: success");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "CreateExtendedDisplay: Exception = {0}", ex);
            }
            Logger.Log.Info(Tag, "CreateExtendedDisplay: Failed");
            return false;
        }

        /// <summary>
        /// Sums the widths of all source modes at x of zero or more. For example, monitors 1920
        /// wide at x 0 and x 1920 give 3840, the first column past the right edge. This assumes
        /// those displays sit side by side in one row.
        /// </summary>
        private int GetRightMostDisplayPosition()
        {
            return ModeInfoList.Where(modeInfo => modeInfo.infoType == DisplayConfigModeInfoType.Source && modeInfo.sourceMode.position.x >= 0).Sum(modeInfo => modeInfo.sourceMode.width);
        }

        /// <summary>
        /// Sums the widths of source modes at x of zero or less, including the display at the
        /// origin. For example, 1920 wide at x 0 plus 1280 wide at x -1280 gives 3200, which
        /// callers negate to -3200.
        /// </summary>
        private int GetLeftMostDisplayPosition()
        {
            return ModeInfoList.Where(modeInfo => modeInfo.infoType == DisplayConfigModeInfoType.Source && modeInfo.sourceMode.position.x <= 0).Sum(modeInfo => modeInfo.sourceMode.width);
        }

        /// <summary>
        /// Refreshes only the path and mode cache, not the topology, and reads where the attached
        /// extended display currently sits. A negative x on its source mode means LeftMost,
        /// anything else RightMost. It does nothing when not attached or when no matching path is
        /// found, and exceptions are only logged.
        /// </summary>
        public void UpdateExtendedDisplayPosition()
        {
            Logger.Log.Info(Tag, "UpdateExtendedDisplayPosition");
            if (!IsExtendedDeviceAttached)
                return;

            QueryAllPaths();
            try
            {
                // Selects active, available paths with a forcible HD15 target whose source is in
                // use; only the first one is examined.
                var forciblePathInfoList = ActivePathInfoList.Where(pathInfo => ((pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible) && ((pathInfo.sourceInfo.statusFlags & DisplayConfigPathSourceInfoFlags.InUse) == DisplayConfigPathSourceInfoFlags.InUse) && (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15)).ToList();
                if (forciblePathInfoList.Count <= 0)
                    return;

                // The index refers into ModeInfoList from the same query, so the two lists must
                // not be refreshed separately between these lines.
                var modeInfoIndex = (int)forciblePathInfoList[0].sourceInfo.modeInfoIdx;
                if (ModeInfoList[modeInfoIndex].sourceMode.position.x < 0)
                {
                    ExtendedDisplayPosition = ExtendedDisplayPosition.LeftMost;
                    Logger.Log.Info(Tag, "UpdateExtendedDisplayPosition: position X = {0}", ExtendedDisplayPosition.LeftMost);
                }
                else
                    ExtendedDisplayPosition = ExtendedDisplayPosition.RightMost;

                Logger.Log.Info(Tag, "UpdateExtendedDisplayPosition: position X = {0}", ExtendedDisplayPosition.RightMost);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "UpdateExtendedDisplayPosition: Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Recomputes the x position from the cached mode list, which is not refreshed here, and
        /// applies the stored mode at that position. ExtendedDisplayDevice keeps its earlier
        /// position because only a copy is changed. It returns false when not attached, when either
        /// settings call fails, or on an exception.
        /// </summary>
        public bool ChangeExtendedDisplayPostion()
        {
            Logger.Log.Info(Tag, "ChangeExtendedDisplayPostion");
            if (!IsExtendedDeviceAttached)
                return false;

            var displayName = ExtendedDisplayDevice.DisplayName;
            var displaySetting = ExtendedDisplayDevice.PreferredSetting;

            if (ExtendedDisplayPosition == ExtendedDisplayPosition.RightMost)
            {
                var xPosition = GetRightMostDisplayPosition();
                displaySetting.Position.x = xPosition;
                displaySetting.Position.y = 0;
            }
            else
            {
                var xPosition = GetLeftMostDisplayPosition();
                displaySetting.Position.x = -xPosition;
                displaySetting.Position.y = 0;
            }
            try
            {
                var settings = new DeviceMode(displayName, displaySetting.Position, displaySetting.BitsPerPixel, displaySetting.PixelsWidth, displaySetting.PixelsHeight, displaySetting.DisplayFrequency);
                // UpdateRegistry with NoReset stores the new mode without applying it; the
                // follow-up call with a null device and no mode then applies all pending changes
                // at once. The second call runs only if the first succeeded.
                var lRet = DeviceContextApi.ChangeDisplaySettingsEx(displayName, ref settings, IntPtr.Zero, ChangeDisplaySettingsFlags.UpdateRegistry | ChangeDisplaySettingsFlags.Global | ChangeDisplaySettingsFlags.NoReset, IntPtr.Zero);
                if (lRet == ChangeDisplaySettingsExResults.Successful)
                    lRet = DeviceContextApi.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.None, IntPtr.Zero);

                if (lRet == ChangeDisplaySettingsExResults.Successful)
                {
                    Logger.Log.Info(Tag, "ChangeExtendedDisplayPostion: Success - Display name = {0}", displayName);
                    return true;
                }
                Logger.Log.Info(Tag, "ChangeExtendedDisplayPostion: Failed to change position, Display name = {0}", displayName);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "ChangeExtendedDisplayPostion: Display name = {0}, Exception = {1}", displayName, ex);
            }
            return false;
        }

        /// <summary>
        /// Applies the given mode to the named device and returns whether the display is now
        /// treated as attached. The already-attached check uses the cached active list from the
        /// last query, not a fresh one. On an exception it returns false and leaves
        /// IsExtendedDeviceAttached as it was.
        /// </summary>
        public bool AttachExtendedDisplay(string displayName, DisplaySetting setting)
        {
            Logger.Log.Info(Tag, "AttachExtendedDisplay: Display name = {0}", displayName);
            if (ActiveDisplayList.Any(d => d.SourceDisplayName == displayName))
            {
                Logger.Log.Info(Tag, "AttachExtendedDisplay: Display name = {0} already attached", displayName);
                return true;
            }
            try
            {
                var settings = new DeviceMode(displayName, setting.Position, setting.BitsPerPixel, setting.PixelsWidth, setting.PixelsHeight, setting.DisplayFrequency);
                var lRet = DeviceContextApi.ChangeDisplaySettingsEx(displayName, ref settings, IntPtr.Zero, ChangeDisplaySettingsFlags.UpdateRegistry | ChangeDisplaySettingsFlags.Global | ChangeDisplaySettingsFlags.NoReset, IntPtr.Zero);
                if (lRet == ChangeDisplaySettingsExResults.Successful)
                    lRet = DeviceContextApi.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.None, IntPtr.Zero);

                // The cache is refreshed whether or not the change succeeded, so it reflects
                // whatever Windows actually applied.
                QueryDisplayConfiguration();

                if (lRet == ChangeDisplaySettingsExResults.Successful)
                {
                    IsExtendedDeviceAttached = true;
                     Logger.Log.Info(Tag, "AttachExtendedDisplay: Success - Display name = {0}", displayName);
                }
                else
                {
                    IsExtendedDeviceAttached = false;
                     Logger.Log.Info(Tag, "AttachExtendedDisplay: Failed to attach, Display name = {0}", displayName);
                }
                return IsExtendedDeviceAttached;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "AttachExtendedDisplay: Display name = {0}, Exception = {1}", displayName, ex);
            }
            return false;
        }

        /// <summary>
        /// Clears the flag even if clearing persistence failed for some target, since
        /// DetachForcibleDisplays only logs statuses.
        /// </summary>
        public void DetachExtendedDisplay()
        {
            Logger.Log.Info(Tag, "DetachExtendedDisplay");
            DetachForcibleDisplays();
            IsExtendedDeviceAttached = false;
        }

        /// <summary>
        /// Works from the cached path list and returns early when it is empty, for example after a
        /// failed query. It clears persistence on each forcible HD15 path whose target is available
        /// and whose target reports an empty monitor device path. The status of each call is only
        /// logged.
        /// </summary>
        private void DetachForcibleDisplays()
        {
            Logger.Log.Info(Tag, "DetachForcibleDisplays");
            if (AllPathInfoList.Count == 0)
                return;
            try
            {
                // The second filter keeps only targets that currently report a monitor, since only
                // those can be carrying a forced display.
                foreach (var pathInfo in AllPathInfoList.Where(pathInfo => (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible &&
                pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15).ToList().Where(info => info.targetInfo.targetAvailable))
                {
                    var pathInfoPathInfo = pathInfo;

                    // The device name is queried so that MonitorDevicePath reflects the monitor
                    // actually on the target; a failed query leaves the target untouched.
                    var targetName = new DisplayConfigTargetDeviceName(pathInfoPathInfo.targetInfo.adapterId, pathInfoPathInfo.targetInfo.id);
                    if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetName) == Win32Status.Success &&
                        string.IsNullOrEmpty(targetName.MonitorDevicePath))
                    {
                        var targetId = pathInfoPathInfo.targetInfo.id;
                        var targetAdapterId = pathInfoPathInfo.targetInfo.adapterId;
                        var displayConfigSetTargetPersistence = new DisplayConfigSetTargetPersistence(targetAdapterId, targetId, false);
                        var status = DisplayConfigApi.DisplayConfigSetDeviceInfo(ref displayConfigSetTargetPersistence);
                        Logger.Log.Info(Tag, "DetachForcibleDisplays, status ={0}", status);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "DetachForcibleDisplays: Exception = {0}", ex);
            }
        }

        /// <summary>
        /// Paths are read before the topology. When GetDisplayTopology switches to the extend
        /// topology, the path cache still holds the layout from before that switch.
        /// </summary>
        private void QueryDisplayConfiguration()
        {
            QueryAllPaths();
            GetDisplayTopology();
        }

        /// <summary>
        /// Uses the two-step query: ask for buffer sizes, then fill arrays of that size. If either
        /// step fails, it returns before clearing anything, so the previous cache stays in place.
        /// Any exception is logged and may leave the lists partly rebuilt.
        /// </summary>
        private void QueryAllPaths()
        {
            Logger.Log.Info(Tag, "QueryAllPaths");
            try
            {
                if (DisplayConfigApi.GetDisplayConfigBufferSizes(QueryDisplayConfigFlags.AllPaths, out var pathInfoArrayLength, out var modeInfoArrayLength) != Win32Status.Success)
                    return;

                var pathInfoArray = new DisplayConfigPathInfo[pathInfoArrayLength];
                var modeInfoArray = new DisplayConfigModeInfo[modeInfoArrayLength];

                if (DisplayConfigApi.QueryDisplayConfig(QueryDisplayConfigFlags.AllPaths, ref pathInfoArrayLength, pathInfoArray, ref modeInfoArrayLength, modeInfoArray, IntPtr.Zero) != Win32Status.Success)
                    return;

                AllPathInfoList.Clear();
                // QueryDisplayConfig updates both lengths by reference, so only the entries it
                // actually filled are copied.
                for (int pathInfoIndex = 0; pathInfoIndex < pathInfoArrayLength; pathInfoIndex++)
                    AllPathInfoList.Add(pathInfoArray[pathInfoIndex]);

                ModeInfoList.Clear();
                for (int modeInfoIndex = 0; modeInfoIndex < modeInfoArrayLength; modeInfoIndex++)
                    ModeInfoList.Add(modeInfoArray[modeInfoIndex]);

                // Counted only for the log line below.
                var forciblePathCount = AllPathInfoList.Where(pathInfo => ((pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible) && (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15)).ToList().Count;
                ActivePathInfoList = AllPathInfoList.Where(pathInfo => ((pathInfo.flags == DisplayConfigPathInfoFlags.Active) && (pathInfo.targetInfo.targetAvailable))).ToList();

                Logger.Log.Info(Tag, "QueryAllPaths: all path count: {0}, mode count: {1}, forcible path count: {2}, active path count: {3}", pathInfoArrayLength, modeInfoArrayLength, forciblePathCount, ActivePathInfoList.Count);

                // Every path in ActivePathInfoList gets an entry, since the check before adding
                // repeats the filter used to build that list.
                ActiveDisplayList.Clear();
                
                for (var ix = 0; ix < ActivePathInfoList.Count; ix++)
                {
                    var pathInfo = ActivePathInfoList[ix];
                    var pathStatus = pathInfo.flags.ToString();

                    var adapterId = $@"( high part: {pathInfo.sourceInfo.adapterId.HighPart} : low part: {pathInfo.sourceInfo.adapterId.LowPart} )";
                    
                    var sourceId = pathInfo.sourceInfo.id;

                    var targetId = pathInfo.targetInfo.id;

                    // it is true if monitor attachted at the time being. false if the monitor detached.
                    var isTargetAvailable = pathInfo.targetInfo.targetAvailable.ToString();

                    var targetInfoStatus = pathInfo.targetInfo.statusFlags.ToString();

                    var outputTechnology = pathInfo.targetInfo.outputTechnology;

                    // windows device name of the source in the path
                    var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);

                    // monitor friendly name. If not available, this field stays an empty string
                    var monitorName = string.Empty;

                    // manufacture id obtained from edid
                    uint edidManufactureId = 0;

                    // product id obtained from edid
                    uint edidProductId = 0;

                    // monitor device path exposed by monitor. If not available, this field stays an empty string
                    // used as the main rule of identifying extended display    
                    var monitorPath = string.Empty;

                    // the video output port that the monitor attached. 
                    uint connectorInstace = 0;

                    // The target name query supplies the friendly name, EDID ids, connector and
                    // monitor path; on failure all of them keep the empty or zero defaults that
                    // mark an extended display.
                    var targetName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);

                    // on success we collect the information in the data structure and leave the it blank otherwise
                    if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetName) == Win32Status.Success)
                    {
                        if (targetName.OutputTechnology == DisplayConfigVideoOutputTechnology.Internal)
                            monitorName = "internal monitor";
                        else if (targetName.MonitorFriendlyDeviceName != null) 
                            monitorName = targetName.MonitorFriendlyDeviceName;
                        
                        connectorInstace = targetName.ConnectorInstance;

                        if ((targetName.Flags & DisplayConfigTargetDeviceNameFlags.EDIDIdsValid)!=0)
                        {
                            edidManufactureId = targetName.EDIDManufactureId;
                            edidProductId = targetName.EDIDProductCodeId;
                        }

                        monitorPath = targetName.MonitorDevicePath;
                        
                    }

                    // An index outside ModeInfoList throws; the catch logs it and
                    // ActiveDisplayList keeps only the entries added so far.
                    var modeInfoIndex = (int)pathInfo.sourceInfo.modeInfoIdx;
                    var modeInfoSource = ModeInfoList[modeInfoIndex];

                    Logger.Log.Info(Tag, "QueryAllPaths: Index: {0}, pathStatus: {1},  display name: {2}, monitor name: {3}, adapterId: {4}, sourceId: {5}, target id: {6}, target available: {7}, target status: {8}, output technology {9}, monitor path: {10}, monitor manufacture id: {11}, monitor product id: {12}, monitor connector instance: {13},  position_X: {14}, position_Y: {15}, display width: {16}, display height: {17}, pixel format: {18} ", ix, pathStatus, displayName, monitorName, adapterId, sourceId, targetId, isTargetAvailable, targetInfoStatus, outputTechnology, monitorPath, edidManufactureId, edidProductId, connectorInstace,   modeInfoSource.sourceMode.position.x, modeInfoSource.sourceMode.position.y,  modeInfoSource.sourceMode.width, modeInfoSource.sourceMode.height, modeInfoSource.sourceMode.pixelFormat.ToString());
                    if (pathInfo.flags == DisplayConfigPathInfoFlags.Active && pathInfo.targetInfo.targetAvailable)
                    {
                        var display = new ActiveDisplay(displayName, monitorPath, monitorName, edidProductId, edidManufactureId);
                        ActiveDisplayList.Add(display);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "QueryAllPaths: Exception = {0}", ex);
            }
        }

        /// <summary>
        /// Reads the current topology id into DisplayTopology. When ExtendDisplay is set, more than
        /// one active path exists and the topology is not Extend, it asks Windows to apply the
        /// extend topology. That result is only logged, and DisplayTopology keeps the id from
        /// before the change.
        /// </summary>
        private void GetDisplayTopology()
        {
            Logger.Log.Info(Tag, "GetDisplayTopology");
            try
            {
                if (DisplayConfigApi.GetDisplayConfigBufferSizes(QueryDisplayConfigFlags.OnlyActivePaths, out var pathInfoArrayLength, out var modeInfoArrayLength) != Win32Status.Success)
                {
                    Logger.Log.Info(Tag, "GetDisplayTopology, failed to get buffer sizes");
                    return;
                }
                var pathInfoArray = new DisplayConfigPathInfo[pathInfoArrayLength];
                var modeInfoArray = new DisplayConfigModeInfo[modeInfoArrayLength];

                // Buffer sizes come from the active-paths query while the topology comes from the
                // database-current query; a mismatch makes this call fail, which is logged and
                // leaves DisplayTopology unchanged.
                if (DisplayConfigApi.QueryDisplayConfig(QueryDisplayConfigFlags.DatabaseCurrent, ref pathInfoArrayLength, pathInfoArray, ref modeInfoArrayLength, modeInfoArray, out var topologyId) != Win32Status.Success)
                {
                    Logger.Log.Info(Tag, "GetDisplayTopology, failed to query display configuration");
                    return;
                }
                DisplayTopology = topologyId;
                if (ExtendDisplay)
                {
                    if (pathInfoArrayLength > 1 && DisplayTopology != DisplayConfigTopologyId.Extend)
                    {
                        var win32Status = DisplayConfigApi.SetDisplayConfig(0, null, 0, null, SetDisplayConfigFlags.TopologyExtend | SetDisplayConfigFlags.Apply);
                        Logger.Log.Info(Tag, string.Format("Result to Extend: {0}", win32Status));
                    }
               }
                Logger.Log.Info(Tag, "GetDisplayTopology: Display Topology: {0}", topologyId);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, "GetDisplayTopology: Exception = {0}", ex);
            }
        }

        /// <summary>
        /// Returns the Windows source device name used by the display-settings calls, or null when
        /// the device-info query fails.
        /// </summary>
        private string GetDisplayDeviceNameFromPathInfo(DisplayConfigPathInfo pathInfo)
        {
            var adapterId = pathInfo.sourceInfo.adapterId;
            var source = new DisplayConfigSourceDeviceName(adapterId, pathInfo.sourceInfo.id);
            var status = DisplayConfigApi.DisplayConfigGetDeviceInfo(ref source);
            return status == Win32Status.Success ? source.DeviceName : null;
        }

        /// <summary>
        /// Sorts the modes by bits per pixel, then pixel area, then frequency, all descending, and
        /// logs each one. The area uses ulong so the width times height product cannot overflow a
        /// 32-bit value; 1920 by 1080 gives 2073600.
        /// </summary>
        private IList<DisplaySetting> GetDisplaySettings(string displayName)
        {
            var prefferedSetting = GetSettings(displayName).OrderByDescending(setting => (int)setting.BitsPerPixel).
                                              ThenByDescending(setting => ((ulong)setting.PixelsWidth * (ulong)setting.PixelsHeight)).
                                              ThenByDescending(setting => setting.DisplayFrequency).ToList();

            foreach (var setting in prefferedSetting)
                Logger.Log.Info(Tag, "GetDisplaySettings: Display Name: {0}, BitsPerPixel: {1}, Width: {2}, Height: {3}, Frequency: {4} ", displayName, setting.BitsPerPixel, setting.PixelsWidth, setting.PixelsHeight, setting.DisplayFrequency);

            return prefferedSetting;
        }

        /// <summary>
        /// Lazy iterator: EnumDisplaySettingsEx is called with mode index 0, 1, 2 and so on until
        /// it returns false, and only as the caller enumerates. A fresh DeviceMode is created for
        /// each index so values from the previous mode do not carry over.
        /// </summary>
        private IEnumerable<DisplaySetting> GetSettings(string displayName)
        {
            var devMode = new DeviceMode(DeviceModeFields.None);

            for (var modeNum = 0; DeviceContextApi.EnumDisplaySettingsEx(displayName, modeNum, ref devMode, 0); modeNum++)
            {
                yield return new DisplaySetting
                {
                    PixelsWidth = devMode.PixelsWidth,
                    PixelsHeight = devMode.PixelsHeight,
                    BitsPerPixel = devMode.BitsPerPixel,
                    DisplayFrequency = devMode.DisplayFrequency,
                    Position = devMode.Position
                };

                devMode = new DeviceMode(DeviceModeFields.None);
            }
        }

        /// <summary>
        /// Returns a fixed label for internal panels, and a fallback label when the query fails or
        /// the friendly name is blank.
        /// </summary>
        private string GetMonitorFriendlyNameFromTarget(DisplayConfigPathInfo pathInfo)
        {
            if (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.Internal)
                return "internal monitor";

            var targetName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);
            var monitorName = "monitor name not available";
            if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetName) != Win32Status.Success)
                return monitorName;

            return !string.IsNullOrWhiteSpace(targetName.MonitorFriendlyDeviceName) ? targetName.MonitorFriendlyDeviceName : monitorName;
        }

        /// <summary>
        /// Logs the same per-path fields as QueryAllPaths for any list of paths, using placeholder
        /// text instead of empty strings, and changes no state.
        /// </summary>
        private void ShowPathInfo(IList<DisplayConfigPathInfo> pathInofList)
        {
            for (var ix = 0; ix < pathInofList.Count; ix++)
            {
                var pathInfo = pathInofList[ix];
                var pathStatus = pathInfo.flags.ToString();

                var adapterId = $@"( high part: {pathInfo.sourceInfo.adapterId.HighPart} : low part: {pathInfo.sourceInfo.adapterId.LowPart} )";
                
                var sourceId = pathInfo.sourceInfo.id;

                var targetId = pathInfo.targetInfo.id;

                // it is true if monitor attachted at the time being. false if the monitor detached.
                var isTargetAvailable = pathInfo.targetInfo.targetAvailable.ToString();

                var targetInfoStatus = pathInfo.targetInfo.statusFlags.ToString();

                var outputTechnology = pathInfo.targetInfo.outputTechnology;

                // windows device name of the source in the path
                var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);

                var monitorName = "monitor name not available";

                // manufacture id obtained from edid
                uint edidManufactureId = 0;

                // product id obtained from edid
                uint edidProductId = 0;

                var monitorPath = "monitor device path not available";

                // the video output port that the monitor attached. 
                uint connectorInstace = 0;

                var targetName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);

                // on success we collect the information in the data structure and leave the it blank otherwise
                if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetName) == Win32Status.Success)
                {
                    if (targetName.OutputTechnology == DisplayConfigVideoOutputTechnology.Internal)
                        monitorName = "internal monitor";
                    else if (targetName.MonitorFriendlyDeviceName != null) 
                        monitorName = targetName.MonitorFriendlyDeviceName;
                    
                    connectorInstace = targetName.ConnectorInstance;

                    // A forced friendly name on a non-internal target replaces whatever name was
                    // read above.
                    if ((targetName.Flags & DisplayConfigTargetDeviceNameFlags.FriendlyNameForced) != 0 &&
                        targetName.OutputTechnology != DisplayConfigVideoOutputTechnology.Internal)
                        monitorName = "monitor name forced";

                    if ((targetName.Flags & DisplayConfigTargetDeviceNameFlags.EDIDIdsValid)!=0)
                    {
                        edidManufactureId = targetName.EDIDManufactureId;
                        edidProductId = targetName.EDIDProductCodeId;
                    }

                    monitorPath = targetName.MonitorDevicePath;
                
                }

                Logger.Log.Info(Tag, "ShowPathInfo: Index: {0}, pathStatus: {1},  display name: {2}, monitor name: {3}, adapterId: {4}, sourceId: {5}, target id: {6}, target available: {7}, target status: {8}, output technology {9}, monitor path: {10}, monitor manufacture id: {11}, monitor product id: {12}, monitor connector instance: {13}  ", ix, pathStatus, displayName, monitorName, adapterId, sourceId, targetId, isTargetAvailable, targetInfoStatus, outputTechnology, monitorPath, edidManufactureId, edidProductId, connectorInstace);
            }

        }

        /// <summary>
        /// Describes the source mode at the desktop origin (0, 0) and returns false when no source
        /// mode is there. Bits per pixel are the pixel format value times 8, for example 4 gives
        /// 32. Frequency defaults to 60 and is replaced by the rounded refresh rate of an active
        /// path using that mode, with the last such path winning; for example 59940/1000 rounds to
        /// 60.
        /// </summary>
        private bool GetPrimaryDisplaySetting(out DisplaySetting primaryDisplaySetting)
        {
            primaryDisplaySetting = new DisplaySetting();

            for (int modeInfoIndex = 0; modeInfoIndex < ModeInfoList.Count; modeInfoIndex++)
            {
                DisplayConfigModeInfo modeInfo = ModeInfoList[modeInfoIndex];

                if (modeInfo.infoType == DisplayConfigModeInfoType.Source)
                {
                    if ((modeInfo.sourceMode.position.x == 0) &&
                        (modeInfo.sourceMode.position.y == 0))
                    {
                        var width = modeInfo.sourceMode.width;
                        var height = modeInfo.sourceMode.height;
                        var bitsPerPixel = ((uint)modeInfo.sourceMode.pixelFormat) * 8;

                        PointL position = modeInfo.sourceMode.position;
                        int displayFrequency = 60;

                        foreach (DisplayConfigPathInfo pathInfo in ActivePathInfoList)
                        {
                            if (((int)pathInfo.sourceInfo.modeInfoIdx) == modeInfoIndex)
                            {
                                string displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);
                                displayFrequency = (int)Math.Round((double)pathInfo.targetInfo.refreshRate.numerator / (double)pathInfo.targetInfo.refreshRate.denominator);
                            }
                        }
                        primaryDisplaySetting.PixelsWidth = (uint)width;
                        primaryDisplaySetting.PixelsHeight = (uint)height;
                        primaryDisplaySetting.BitsPerPixel = bitsPerPixel;
                        primaryDisplaySetting.DisplayFrequency = (uint)displayFrequency;
                        primaryDisplaySetting.Position = position;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
