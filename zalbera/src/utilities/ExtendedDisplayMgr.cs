/*
 * Tracks a display attached through a Windows display-configuration path whose target is forcible
 * and uses HD15 output, and attaches, moves and detaches that display. A lazily created singleton
 * keeps cached snapshots from QueryDisplayConfig: all paths, mode entries, active paths, active
 * displays and the topology id. Most public members re-query before they use these snapshots,
 * because the snapshots are the state that every method shares. CreateExtendedDisplay picks an
 * unused forcible path, marks its target persistent, and records a mode and a left or right
 * desktop position for it. AttachExtendedDisplay and ChangeExtendedDisplayPostion then apply a
 * mode through ChangeDisplaySettingsEx. DetachExtendedDisplay clears persistence on forcible
 * targets that report no monitor device path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalbera.utilities.CCDApi;
using zalbera.utilities.CCDApi.Enums;
using zalbera.utilities.CCDApi.Structures;
using zalbera.utilities.DeviceContext;
using zalbera.utilities.DeviceContext.Enums;
using zalbera.utilities.DeviceContext.Structures;
using CSharp.Toolkit.Logging;
using ExtendedDisplayPosition = zalbera.app.Settings.ExtendedDisplayPosition;

using Caliburn.Micro;
using zalbera.ViewModels;

namespace zalbera.utilities
{
    public class ExtendedDisplayMgr
    {
        /// <summary>
        /// Log tag passed to every Log call in this class, so all of its entries can be filtered
        /// together.
        /// </summary>
        private const string Tag = "extended.display.mgr";

        /// <summary>
        /// Guards creation of the singleton; it is taken only when the instance is still null.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Volatile so that the unlocked null check in GetExtendedDisplayMgr sees a fully published
        /// instance from another thread.
        /// </summary>
        private static volatile ExtendedDisplayMgr _extendedDisplayMgr;

        /// <summary>
        /// Every path from the last successful QueryAllPaths, including inactive ones. It is
        /// cleared and refilled only after the OS query succeeds, so a failed query leaves the
        /// previous snapshot in place.
        /// </summary>
        private IList<DisplayConfigPathInfo> AllPathInfoList { get; set; }
        /// <summary>
        /// Paths from the same snapshot that are flagged Active and have an available target. The
        /// constructor does not set it, so it stays null until QueryAllPaths first reaches its
        /// assignment.
        /// </summary>
        private IList<DisplayConfigPathInfo> ActivePathInfoList { get; set; }
        /// <summary>
        /// Mode entries from the same query as AllPathInfoList. A path's sourceInfo.modeInfoIdx
        /// indexes into this list, so the two lists must always be refreshed together.
        /// </summary>
        private IList<DisplayConfigModeInfo> ModeInfoList { get; set; }
        /// <summary>
        /// One entry per active path, rebuilt on each query. GetActiveDisplays returns this same
        /// list instance, so a caller holding it sees it change on later queries.
        /// </summary>
        private IList<ActiveDisplay> ActiveDisplayList { get; set; }

        /// <summary>
        /// Pairs the source device name of the chosen path with the mode that should be applied to
        /// it.
        /// </summary>
        public struct ExtendedDisplay
        {
            public string DisplayName { get; private set; }
            public DisplaySetting PreferredSetting { get; private set; }

            public ExtendedDisplay(string displayName, DisplaySetting preferredSetting)
            :this()
            {
                DisplayName = displayName;
                PreferredSetting = preferredSetting;
            }
        }     
        
        /// <summary>
        /// Describes one active path: its source device name plus the target's monitor path, name
        /// and EDID ids.
        /// </summary>
        public struct ActiveDisplay
        {
            public string SourceDisplayName { get; private set; }
            public string MonitorPath { get; private set; }
            public string MonitorName { get; private set; }
            public uint ProductId { get; private set; }
            public uint ManufactureId { get; private set; }
            public bool IsExtendedDisplay { get; private set; }

            public ActiveDisplay(string displayName, string monitorPath, string monitorName, uint productId, uint manufactureId)
            : this()
            {
                SourceDisplayName = displayName;
                MonitorPath = monitorPath;
                MonitorName = monitorName;                
                ProductId = productId;
                ManufactureId = manufactureId;

                // True only when the target reported no device path, no monitor name and no EDID
                // ids. For example, a forced target without EDID gives ("", "", 0, 0) and is
                // flagged. An internal panel gets the name "internal monitor" and is never
                // flagged.
                IsExtendedDisplay = String.IsNullOrEmpty(monitorPath) && String.IsNullOrEmpty(monitorName) && productId == 0 && manufactureId == 0;             
            }
        }


        /// <summary>
        /// A display mode in GDI terms. Position is the top-left corner of the display in desktop
        /// coordinates, where the primary display sits at (0,0).
        /// </summary>
        public struct DisplaySetting
        {
            public uint PixelsWidth;
            public uint PixelsHeight;
            public uint BitsPerPixel;
            public PointL Position;
            public uint DisplayFrequency;
        }

        /// <summary>
        /// Set only by CreateExtendedDisplay. Until then it is the default struct, with a null name
        /// and a zeroed setting.
        /// </summary>
        public ExtendedDisplay ExtendedDisplayDevice { get; private set; }

        /// <summary>
        /// Stays None until GetDisplayTopology succeeds, and keeps its last value when a later
        /// query fails.
        /// </summary>
        public DisplayConfigTopologyId DisplayTopology { get; private set; }

        /// <summary>
        /// Set from the result of AttachExtendedDisplay and cleared by DetachExtendedDisplay. It is
        /// not read back from the OS, so it reflects this class's own calls.
        /// </summary>
        public bool IsExtendedDeviceAttached { get; private set; }

        /// <summary>
        /// Chooses the side for the display. CreateExtendedDisplay and ChangeExtendedDisplayPostion
        /// read it; UpdateExtendedDisplayPosition writes it from the current OS layout.
        /// </summary>
        public ExtendedDisplayPosition ExtendedDisplayPosition { get; set; }
      
        /// <summary>
        /// Double-checked locking: the fast path returns without locking, and the second null check
        /// inside the lock stops two threads from each building an instance.
        /// </summary>
        public static ExtendedDisplayMgr GetExtendedDisplayMgr
        {
            get
            {
                if (_extendedDisplayMgr != null)
                {
                    return _extendedDisplayMgr;
                }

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
        /// The lists are created before the query because QueryAllPaths clears and refills them
        /// instead of replacing them. The query must also run before DetachForcibleDisplays, which
        /// returns early when AllPathInfoList is empty.
        /// </summary>
        private ExtendedDisplayMgr()
        {
            DisplayTopology = DisplayConfigTopologyId.None;
            AllPathInfoList = new List<DisplayConfigPathInfo>();
            ModeInfoList = new List<DisplayConfigModeInfo>();
            ActiveDisplayList = new List<ActiveDisplay>();

            QueryDisplayConfiguration();

            DetachForcibleDisplays();         
        }
   
        /// <summary>
        /// Re-queries, then compares the active display count with MaxMonitorsSupported, read from
        /// the SettingsViewModel that Caliburn's IoC resolves. For example, with a maximum of 2,
        /// three active displays and the extended device attached, the device is detached and the
        /// list is read again. Without IsExtendedDeviceAttached nothing is detached, even if the
        /// count is over the limit.
        /// </summary>
        public IList<ActiveDisplay> GetActiveDisplays()
        {             
            QueryDisplayConfiguration();

            var maxMonitorSupported = IoC.Get<SettingsViewModel>().MaxMonitorsSupported;
            var activeDisplays = ActiveDisplayList.Count;
            Log.Info(Tag, "GetActiveDisplays: active displays: {0}, max monitors: {1}", activeDisplays, maxMonitorSupported);
            if (activeDisplays > maxMonitorSupported && IsExtendedDeviceAttached)
            {              
                DetachExtendedDisplay();

                // query after detaching extended display
                QueryDisplayConfiguration();
            }

            Log.Info(Tag, "GetActiveDisplays: active displays: {0}", ActiveDisplayList.Count);

            return ActiveDisplayList;
        }
        
        /// <summary>
        /// Reads the cached AllPathInfoList without re-querying. It is true when any path has a
        /// forcible HD15 target, and false before the first successful query.
        /// </summary>
        public bool IsExtendedDeviceSupported
        {
            get
            {
                var forciblePaths = AllPathInfoList
                    .Where(pathInfo => (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible &&
                                       (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15))
                    .ToList();
                
                return forciblePaths.Count > 0;
            }
        }

        /// <summary>
        /// Finds a path for the display and records its name and mode in ExtendedDisplayDevice, but
        /// does not apply the mode. The first path that passes every check below wins. Any failed
        /// step moves on to the next candidate, and an exception ends the search with false.
        /// </summary>
        public bool CreateExtendedDisplay()
        {
            Log.Info(Tag, "CreateExtendedDisplay");
            try
            {
                // query for active paths
                QueryDisplayConfiguration();

                // find first forcible path to attach extended  display

                var hd15Paths = AllPathInfoList
                    .Where(pathInfo => (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15))
                    .ToList();

                // Only HD15 paths are candidates, in the order the OS returned them.
                foreach(var pathInfo in hd15Paths)
                {                                      
                    // A usable path is inactive, has neither its source nor its target in use,
                    // reports its target as not available, and is forcible.
                    if (pathInfo.flags != DisplayConfigPathInfoFlags.Active &&
                        (pathInfo.sourceInfo.statusFlags & DisplayConfigPathSourceInfoFlags.InUse) != DisplayConfigPathSourceInfoFlags.InUse &&
                        (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.InUse) != DisplayConfigPathTargetInfoFlags.InUse &&
                        !pathInfo.targetInfo.targetAvailable && 
                        (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible)
                    {
                        // get display name
                        var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);
                        // The name can be null when the source-name lookup fails; the steps below
                        // still run with it.
                        Log.Info(Tag, "CreateExtendedDisplay, Display Name = {0}", displayName);

                        // make sure the display is not already attached
                        if (ActiveDisplayList.Any(d => d.SourceDisplayName == displayName))
                            continue;

                        // force this device to be persistant
                        var targetId = pathInfo.targetInfo.id;
                        // The adapter id and target id together identify the target for the
                        // device-info calls.
                        var adapterId = pathInfo.targetInfo.adapterId;
                        // Persistence set to true marks the forcible target as persistent. If the
                        // OS rejects this, the path is skipped.
                        var persistence = new DisplayConfigSetTargetPersistence(adapterId, targetId, true);

                        if (DisplayConfigApi.DisplayConfigSetDeviceInfo(ref persistence) != Win32Status.Success)
                            continue;

                        // get preferred height and width - only width and height will be used to match setting
                        var preferredTarget = new DisplayConfigTargetPreferredMode(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);
                        // Asks the OS for the target's preferred mode. Only its width and height
                        // are used below, to match against the enumerated settings.
                        if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref preferredTarget) != Win32Status.Success)
                            continue;

                        var preferredWidth = preferredTarget.Width;
                        var preferredHeight = preferredTarget.Height;

                        Log.Info(Tag, "CreateExtendedDisplay. preferred width: {0}, preferred height = {1}", preferredWidth, preferredHeight);

                        // query all settings
                        var settings = GetDisplaySettings(displayName);
                        // An empty or null list means the source reported no modes, so this path
                        // cannot be configured.
                        if (settings == null || settings.Count == 0)
                        {
                            Log.Info(Tag, "CreateExtendedDisplay: display settings not available for path and  display name:{0}", displayName);
                            continue;
                        }

                        Log.Info(Tag, "CreateExtendedDisplay: setting available, create extended display");

                        // The settings are ordered by bits per pixel, then area, then frequency,
                        // all descending. So among the entries of the preferred size, the first
                        // match has the highest depth and then the highest rate. For example,
                        // 32bpp@75 comes before 32bpp@60, which comes before 16bpp@75. With no
                        // match, FirstOrDefault yields an all-zero setting, and only its position
                        // is filled in below.
                        var preferredSetting = settings.FirstOrDefault(s => s.PixelsHeight == preferredHeight && s.PixelsWidth == preferredWidth);
                       
                        // RightMost puts the new display at the summed width of the displays at or
                        // right of x=0. For example, 1920 at x=0 plus 1280 at x=1920 gives x=3200.
                        if(ExtendedDisplayPosition == ExtendedDisplayPosition.RightMost)
                        {
                            var x = GetRightMostDisplayPosition();

                            preferredSetting.Position.x = x;
                            preferredSetting.Position.y = 0;
                        }
                        else
                        {
                            // The left-side width is summed from displays at or left of x=0.
                            var x = GetLeftMostDisplayPosition();

                            // Negated so that the display starts left of the origin. For example,
                            // a single 1920-wide primary at x=0 gives x=-1920.
                            preferredSetting.Position.x = -x;
                            preferredSetting.Position.y = 0;
                        }

                        Log.Info(Tag, "CreateExtendedDisplay. preferred setting:  width: {0}, preferred height: {1}, position_x: {2}, position_y: {3}, bps: {4}, frequency: {5} ",
                            preferredSetting.PixelsWidth, preferredSetting.PixelsHeight, preferredSetting.Position.x, preferredSetting.Position.y, preferredSetting.BitsPerPixel, preferredSetting.DisplayFrequency);
                        // Stored for a later AttachExtendedDisplay or ChangeExtendedDisplayPostion
                        // call; nothing has been changed on screen yet.
                        ExtendedDisplayDevice = new ExtendedDisplay(displayName, preferredSetting);
                        Log.Info(Tag, "CreateExtendedDisplay: success");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the search ends it, and the method falls through to the
                // failure return.
                Log.Error(Tag, "CreateExtendedDisplay: Exception = {0}", ex);
            }

            Log.Info(Tag, "CreateExtendedDisplay: Failed");
            return false;
        }

        /// <summary>
        /// Uses the cached ModeInfoList as it is, without re-querying. It sums the widths of source
        /// modes whose x is 0 or more, which gives the right edge only when those displays sit in
        /// one row without gaps or overlap.
        /// </summary>
        private int GetRightMostDisplayPosition()
        {
           return ModeInfoList.Where(modeInfo =>  modeInfo.infoType == DisplayConfigModeInfoType.Source && modeInfo.sourceMode.position.x >= 0)
                        .Sum(modeInfo => modeInfo.sourceMode.width);            
        }

        /// <summary>
        /// Mirrors GetRightMostDisplayPosition for x of 0 or less. The primary at x=0 is counted on
        /// both sides.
        /// </summary>
        private int GetLeftMostDisplayPosition()
        {
            return ModeInfoList.Where(modeInfo => modeInfo.infoType == DisplayConfigModeInfoType.Source && modeInfo.sourceMode.position.x <= 0)
                          .Sum(modeInfo => modeInfo.sourceMode.width);
        }
       
        /// <summary>
        /// Reads the side from the OS: the first active path that is forcible, HD15 and has its
        /// source in use decides the side by the sign of its source x. It calls only QueryAllPaths,
        /// so the topology is not refreshed, and it does nothing unless the device is flagged as
        /// attached.
        /// </summary>
        public void UpdateExtendedDisplayPosition()
        {
            Log.Info(Tag, "UpdateExtendedDisplayPosition");
            if (!IsExtendedDeviceAttached)
                return;

            QueryAllPaths();
                      
            try
            {
                var forciblePaths = ActivePathInfoList
                    .Where(pathInfo => (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible &&
                                        (pathInfo.sourceInfo.statusFlags & DisplayConfigPathSourceInfoFlags.InUse) == DisplayConfigPathSourceInfoFlags.InUse &&
                                        pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15)
                    .ToList();

                // With no matching active path, ExtendedDisplayPosition keeps its current value.
                if (forciblePaths.Count <= 0)
                    return;

                // The index comes from the same query that just filled ModeInfoList, so it refers
                // to that snapshot. An x of 0 counts as RightMost.
                var modeInfoIndex = (int)forciblePaths[0].sourceInfo.modeInfoIdx;
                if (ModeInfoList[modeInfoIndex].sourceMode.position.x < 0)
                {
                    ExtendedDisplayPosition = ExtendedDisplayPosition.LeftMost;
                    Log.Info(Tag, "UpdateExtendedDisplayPosition: position X = {0}", ExtendedDisplayPosition.LeftMost);
                }
                else
                {
                    ExtendedDisplayPosition = ExtendedDisplayPosition.RightMost;
                    Log.Info(Tag, "UpdateExtendedDisplayPosition: position X = {0}", ExtendedDisplayPosition.RightMost);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "UpdateExtendedDisplayPosition: Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Moves the attached display to the side given by ExtendedDisplayPosition. The offset is
        /// computed from the cached ModeInfoList, which this method does not refresh. Both
        /// ChangeDisplaySettingsEx calls must succeed for it to return true.
        /// </summary>
        public bool ChangeExtendedDisplayPostion()
        {
            Log.Info(Tag, "ChangeExtendedDisplayPostion");

            if (!IsExtendedDeviceAttached)
                return false;

            // Reading the struct properties gives copies, so editing the position here leaves
            // ExtendedDisplayDevice.PreferredSetting unchanged.
            var displayName = ExtendedDisplayDevice.DisplayName;
            var setting = ExtendedDisplayDevice.PreferredSetting;

            if (ExtendedDisplayPosition == ExtendedDisplayPosition.RightMost)
            {
                var x = GetRightMostDisplayPosition();

                setting.Position.x = x;
                setting.Position.y = 0;
            }
            else
            {
                var x = GetLeftMostDisplayPosition();

                setting.Position.x = -x;
                setting.Position.y = 0;
            }

            try
            {
                // Builds the device mode from the copied setting, which carries the recomputed
                // position.
                var deviceMode = new DeviceMode(displayName, setting.Position, setting.BitsPerPixel, setting.PixelsWidth, setting.PixelsHeight, setting.DisplayFrequency);
                // The first call writes the new mode to the registry for this device. With NoReset
                // it is staged but not applied.
                var result = DeviceContextApi.ChangeDisplaySettingsEx(displayName, ref deviceMode,
                                                                        IntPtr.Zero,
                                                                        ChangeDisplaySettingsFlags.UpdateRegistry |
                                                                        ChangeDisplaySettingsFlags.Global |
                                                                        ChangeDisplaySettingsFlags.NoReset,
                                                                        IntPtr.Zero);
                if (result == ChangeDisplaySettingsExResults.Successful)
                {
                    // A call with a null device and a null mode applies all staged registry
                    // settings at once. It runs only if staging succeeded.
                    result = DeviceContextApi.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, (ChangeDisplaySettingsFlags)0, IntPtr.Zero);
                }

                // Here the result is either the staging failure or the result of the apply call.
                if (result == ChangeDisplaySettingsExResults.Successful)
                {
                    Log.Info(Tag, "ChangeExtendedDisplayPostion: Success - Display name = {0}", displayName);
                    return true;
                }

                Log.Info(Tag, "ChangeExtendedDisplayPostion: Failed to change position, Display name = {0}", displayName);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(Tag, "ChangeExtendedDisplayPostion: Display name = {0}, Exception = {1}", displayName, ex);
            }

            return false;
        }

        /// <summary>
        /// Applies the given mode to the named source with the same stage-then-apply pair used by
        /// ChangeExtendedDisplayPostion. On success the device is flagged as attached.
        /// </summary>
        public bool AttachExtendedDisplay(string displayName, DisplaySetting setting)
        {
            Log.Info(Tag, "AttachExtendedDisplay: Display name = {0}", displayName );

            // make sure the display is not already attached
            if (ActiveDisplayList.Any(d => d.SourceDisplayName == displayName))
            {
                Log.Info(Tag, "AttachExtendedDisplay: Display name = {0} already attached", displayName);
                return true;
            }

            try
            {
                var deviceMode = new DeviceMode(displayName, setting.Position, setting.BitsPerPixel, setting.PixelsWidth, setting.PixelsHeight, setting.DisplayFrequency);
                var result =DeviceContextApi.ChangeDisplaySettingsEx(displayName, ref deviceMode,
                                                                           IntPtr.Zero,
                                                                           ChangeDisplaySettingsFlags. UpdateRegistry |
                                                                           ChangeDisplaySettingsFlags.Global |                                                                           
                                                                           ChangeDisplaySettingsFlags.NoReset,
                                                                           IntPtr.Zero);
                if (result == ChangeDisplaySettingsExResults.Successful)
                {
                    result = DeviceContextApi.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, (ChangeDisplaySettingsFlags)0, IntPtr.Zero);
                }

                // Re-queries whether or not the change worked, so the cached lists and topology
                // match the new layout before the result is reported.
                QueryDisplayConfiguration();

                if (result == ChangeDisplaySettingsExResults.Successful)
                {
                    IsExtendedDeviceAttached = true;
                    Log.Info(Tag, "AttachExtendedDisplay: Success - Display name = {0}", displayName);
                }
                else
                {
                    IsExtendedDeviceAttached = false;
                    Log.Info(Tag, "AttachExtendedDisplay: Failed to attach, Display name = {0}", displayName);
                }

                // On a failed result the flag is cleared, so any earlier attached state is lost.
                return IsExtendedDeviceAttached;
            }
            catch (Exception ex)
            {
                // An exception returns false and leaves IsExtendedDeviceAttached as it was.
                Log.Error(Tag, "AttachExtendedDisplay: Display name = {0}, Exception = {1}", displayName, ex);
            }

            return false;       
            
        }  

        /// <summary>
        /// Works from the cached AllPathInfoList. The attached flag is cleared even if the OS
        /// rejects the persistence change.
        /// </summary>
        public void DetachExtendedDisplay()
        {
            Log.Info(Tag, "DetachExtendedDisplay");
            DetachForcibleDisplays();

            IsExtendedDeviceAttached = false;
        }

        /// <summary>
        /// For each forcible HD15 path whose target is reported available and that has no monitor
        /// device path, it turns target persistence off. Paths that do have a device path are
        /// skipped.
        /// </summary>
        private void DetachForcibleDisplays()
        {
            Log.Info(Tag, "DetachForcibleDisplays");

            // With no cached paths there is nothing to inspect; this holds before the first
            // successful query.
            if (AllPathInfoList.Count == 0)
                return;

            try
            {
                // if forcible display remove it
                var forcibleDisplays = AllPathInfoList
                       .Where(pathInfo => (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible &&
                                           pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15).ToList().Where(info => info.targetInfo.targetAvailable);
                foreach (var displayPath in forcibleDisplays)
                {
                    // The device path read from this target-name struct decides whether the target
                    // is skipped.
                    var targetName = new DisplayConfigTargetDeviceName(displayPath.targetInfo.adapterId, displayPath.targetInfo.id);
                    var devicepath = targetName.MonitorDevicePath;
                    if (!String.IsNullOrEmpty(devicepath))
                        continue;

                    // update  device info
                    var targetId = displayPath.targetInfo.id;
                    var adapterId = displayPath.targetInfo.adapterId;
                    // Persistence set to false is the reverse of the call in
                    // CreateExtendedDisplay.
                    var persistence = new DisplayConfigSetTargetPersistence(adapterId, targetId, false);

                    // The status is only logged; a failure does not stop the loop.
                    var status = DisplayConfigApi.DisplayConfigSetDeviceInfo(ref persistence);
                    Log.Info(Tag, "DetachForcibleDisplays, status ={0}", status);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(Tag, "DetachForcibleDisplays: Exception = {0}", ex);

            }
        }
    
        /// <summary>
        /// Refreshes the path and mode snapshots first, then the topology. Each step catches and
        /// logs its own failure, so one can succeed while the other fails.
        /// </summary>
        private void QueryDisplayConfiguration()
        {
            QueryAllPaths();
            GetDisplayTopology();
        }

        /// <summary>
        /// Fills the path, mode, active-path and active-display snapshots from a single AllPaths
        /// query. Failures return early and leave the earlier snapshot in place.
        /// </summary>
        private void QueryAllPaths()
        {
            Log.Info(Tag, "QueryAllPaths");
                        
            try
            {
                // get all paths
                uint allPathsCount, allModeInfoCount;
                // The buffer sizes are requested first so that the arrays can be sized for the
                // query.
                var status = DisplayConfigApi.GetDisplayConfigBufferSizes(QueryDisplayConfigFlags.AllPaths, out allPathsCount, out allModeInfoCount);
                if (status != Win32Status.Success)
                    return;

                var allPathInfoArray = new DisplayConfigPathInfo[allPathsCount];
                var allModeInfoArray = new DisplayConfigModeInfo[allModeInfoCount];

                // The counts are passed by ref, and the OS lowers them to the number of entries it
                // actually wrote. The copy loops below use those lowered counts.
                status = DisplayConfigApi.QueryDisplayConfig(QueryDisplayConfigFlags.AllPaths, ref  allPathsCount,
                                                               allPathInfoArray, ref allModeInfoCount, allModeInfoArray, IntPtr.Zero);
                if (status != Win32Status.Success)
                    return;

                // Cleared only after the query succeeded, so the previous snapshot survives a
                // failure.
                AllPathInfoList.Clear();
                for (var index = 0; index < allPathsCount; index++)
                    AllPathInfoList.Add(allPathInfoArray[index]);

                ModeInfoList.Clear();
                for (var index = 0; index < allModeInfoCount; index++)
                    ModeInfoList.Add(allModeInfoArray[index]);

                // get all forcible paths

                var forciblePathsCount = AllPathInfoList
                    .Where(pathInfo => (pathInfo.targetInfo.statusFlags & DisplayConfigPathTargetInfoFlags.Forcible) == DisplayConfigPathTargetInfoFlags.Forcible &&
                                       pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.HD15)
                    .ToList().Count;

                // The active paths are built from the same snapshot, with the same Active and
                // target-available test used when ActiveDisplayList is filled below.
                ActivePathInfoList = AllPathInfoList
                    .Where(pathInfo => (pathInfo.flags == DisplayConfigPathInfoFlags.Active && pathInfo.targetInfo.targetAvailable))
                    .ToList();                

                Log.Info(Tag, "QueryAllPaths: all path count: {0}, mode count: {1}, forcible path count: {2}, active path count: {3}", allPathsCount, allModeInfoCount, forciblePathsCount, ActivePathInfoList.Count);

                // Rebuilt in place so that callers already holding the list see the update.
                ActiveDisplayList.Clear();

                for (var index = 0; index < ActivePathInfoList.Count; index++) 
                {
                    var pathInfo = ActivePathInfoList[index];

                    // path status
                    var pathStatus = pathInfo.flags.ToString();

                    // adapter id
                    var adapterId = String.Format("( high part: {0} : low part: {1} )", pathInfo.sourceInfo.adapterId.HighPart,
                                                                                        pathInfo.sourceInfo.adapterId.LowPart);
                    // source id
                    var sourceId = pathInfo.sourceInfo.id;

                    // target id
                    var targetId = pathInfo.targetInfo.id;
                    
                    // target availability
                    var targetAvailability = pathInfo.targetInfo.targetAvailable.ToString();

                    // traget status
                    var targetStatus = pathInfo.targetInfo.statusFlags.ToString();

                    // output technology
                    var outputTechnology = pathInfo.targetInfo.outputTechnology;

                    // device name
                    var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);
                 
                    // monitor name
                    var monitorName = String.Empty;
                    // The EDID ids stay zero unless the OS marks them valid. Together with an
                    // empty path and name, this makes ActiveDisplay.IsExtendedDisplay true.
                    uint productId = 0;
                    uint mfgId = 0;
                    
                    // monitor device path
                    var monitorDevicePath = String.Empty;
                    
                    // The connector instance is logged only.
                    uint connectorInstance = 0;


                    // Asks for the target's name, EDID ids and device path. If the call fails, the
                    // empty defaults above are used.
                    var targetDeviceName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);
                    var status1 = DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetDeviceName);
                    if (status1 == Win32Status.Success)
                    {
                        // An internal panel gets a fixed name instead of its friendly name.
                        if(targetDeviceName.OutputTechnology == DisplayConfigVideoOutputTechnology.Internal) { monitorName = "internal monitor";}
                        else if (targetDeviceName.MonitorFriendlyDeviceName != null) { monitorName = targetDeviceName.MonitorFriendlyDeviceName; }
                        
                        connectorInstance = targetDeviceName.ConnectorInstance;
                        
                        // only Product ID in some cases             
                        if ((targetDeviceName.Flags & DisplayConfigTargetDeviceNameFlags.EDIDIdsValid) != 0)
                        {
                            mfgId = targetDeviceName.EDIDManufactureId;
                            productId = targetDeviceName.EDIDProductCodeId;
                        }

                        monitorDevicePath = targetDeviceName.MonitorDevicePath;
                    }

                    // The source's mode index is used to log this path's desktop position and size
                    // from ModeInfoList.
                    var modeInfoIndex = (int)pathInfo.sourceInfo.modeInfoIdx;
                    var modeInfo = ModeInfoList[modeInfoIndex];

                    Log.Info(Tag, "QueryAllPaths: Index: {0}, pathStatus: {1},  display name: {2}, monitor name: {3}, adapterId: {4}, sourceId: {5}, target id: {6}, target available: {7}, target status: {8}, output technology {9}, monitor path: {10}, monitor manufacture id: {11}, monitor product id: {12}, monitor connector instance: {13},  position_X: {14}, position_Y: {15}, display width: {16}, display height: {17}, pixel format: {18} ",
                                                    index, pathStatus, displayName, monitorName, adapterId, sourceId, targetId, targetAvailability, targetStatus, outputTechnology, monitorDevicePath, mfgId, productId, connectorInstance, modeInfo.sourceMode.position.x, modeInfo.sourceMode.position.y,
                                                    modeInfo.sourceMode.width, modeInfo.sourceMode.height, modeInfo.sourceMode.pixelFormat.ToString());

                    // Each member of ActivePathInfoList already meets this test, so every active
                    // path adds one ActiveDisplay.
                    if (pathInfo.flags == DisplayConfigPathInfoFlags.Active &&  pathInfo.targetInfo.targetAvailable)
                    {
                        var activeDisplay = new ActiveDisplay(displayName, monitorDevicePath, monitorName, productId, mfgId);
                        ActiveDisplayList.Add(activeDisplay);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(Tag, "QueryAllPaths: Exception = {0}", ex);
            } 
        }

        /// <summary>
        /// Sizes the buffers for active paths, then queries the current database, which also
        /// returns the topology id (internal, clone, extend or external). On failure
        /// DisplayTopology keeps its earlier value.
        /// </summary>
        private void GetDisplayTopology()
        {
            Log.Info(Tag, "GetDisplayTopology");

            try
            {
                // get all paths
                uint allPathsCount, allModeInfoCount;
                var status = DisplayConfigApi.GetDisplayConfigBufferSizes(QueryDisplayConfigFlags.OnlyActivePaths, out allPathsCount, out allModeInfoCount);
                if (status != Win32Status.Success)
                {
                    Log.Info(Tag, "GetDisplayTopology, failed to get buffer sizes");
                    return;
                }
                    

                var allPathInfoArray = new DisplayConfigPathInfo[allPathsCount];
                var allModeInfoArray = new DisplayConfigModeInfo[allModeInfoCount];

                DisplayConfigTopologyId topologyId;
                status = DisplayConfigApi.QueryDisplayConfig(QueryDisplayConfigFlags.DatabaseCurrent, ref  allPathsCount,
                                                               allPathInfoArray, ref allModeInfoCount, allModeInfoArray, out topologyId);
                if (status != Win32Status.Success)
                {
                    Log.Info(Tag, "GetDisplayTopology, failed to query display configuration");
                    return;
                }

                // Only a successful query updates the topology.
                DisplayTopology = topologyId;

                Log.Info(Tag, "GetDisplayTopology: Display Topology: {0}", topologyId);
            }
            catch (System.Exception ex)
            {
                Log.Error(Tag, "GetDisplayTopology: Exception = {0}", ex);

            }
        }

        /// <summary>
        /// Looks up the GDI source device name for the path's source. It returns null when the
        /// device-info call fails.
        /// </summary>
        private string GetDisplayDeviceNameFromPathInfo(DisplayConfigPathInfo pathInfo)
        {
            var adapterId = pathInfo.sourceInfo.adapterId;
            var name = new DisplayConfigSourceDeviceName(adapterId, pathInfo.sourceInfo.id);
            
            if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref name) == Win32Status.Success)
                return name.DeviceName;
            
            return null;
        }

        /// <summary>
        /// Returns the source's modes ordered for CreateExtendedDisplay's first-match pick, and
        /// logs each one.
        /// </summary>
        private IList<DisplaySetting> GetDisplaySettings(string displayName)
        {
            // Width and height are widened to ulong before they are multiplied, so the area is
            // computed in 64 bits.
            var settings = GetSettings(displayName).OrderByDescending(setting=> (int)setting.BitsPerPixel)
                                            .ThenByDescending(setting=> (ulong) setting.PixelsWidth * (ulong) setting.PixelsHeight)
                                            .ThenByDescending(setting=> setting.DisplayFrequency).ToList();

            foreach (var setting in settings)
            {
                Log.Info(Tag, "GetDisplaySettings: Display Name: {0}, BitsPerPixel: {1}, Width: {2}, Height: {3}, Frequency: {4} ", 
                            displayName, setting.BitsPerPixel, setting.PixelsWidth, setting.PixelsHeight, setting.DisplayFrequency);
            }

            return settings;
        }

        /// <summary>
        /// Lazy iterator: EnumDisplaySettingsEx runs only as the caller enumerates, here when
        /// GetDisplaySettings calls ToList. Mode indexes go up from 0 until the call returns false.
        /// </summary>
        private IEnumerable<DisplaySetting> GetSettings(string displayName)
        {
            var deviceMode = new DeviceMode(DeviceModeFields.None);

            for (var num = 0; DeviceContextApi.EnumDisplaySettingsEx(displayName, num, ref deviceMode, 0); num++)
            {
                yield return new DisplaySetting
                {
                    PixelsWidth =  deviceMode.PixelsWidth,
                    PixelsHeight = deviceMode.PixelsHeight,
                    BitsPerPixel =  deviceMode.BitsPerPixel,
                    DisplayFrequency = deviceMode.DisplayFrequency,
                    Position = deviceMode.Position
                };

                // A fresh DeviceMode is used for each index, so no field from the previous mode
                // carries over.
                deviceMode = new DeviceMode(DeviceModeFields.None);
            }
        }

        /// <summary>
        /// Internal targets short-circuit to a fixed name. A failed lookup, or a blank friendly
        /// name, returns the fallback text.
        /// </summary>
        private string GetMonitorFriendlyNameFromTarget(DisplayConfigPathInfo pathInfo)
        {
            if (pathInfo.targetInfo.outputTechnology == DisplayConfigVideoOutputTechnology.Internal)
                return "internal monitor";

            var targetDeviceName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);
            var name = "monitor name not available";

            if (DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetDeviceName) != Win32Status.Success)
                return name;

            if (!String.IsNullOrWhiteSpace(targetDeviceName.MonitorFriendlyDeviceName)) name = targetDeviceName.MonitorFriendlyDeviceName;
           
            return name;
        }

        /// <summary>
        /// Logs one line per path with its source, target, monitor name, EDID ids and device path.
        /// Unlike QueryAllPaths, it includes no mode position or size.
        /// </summary>
        private void ShowPathInfo(IList<DisplayConfigPathInfo> pathInofList)
        {
            for (var index = 0; index < pathInofList.Count; index++)
            {
                var pathInfo = pathInofList[index];

                // path status
                var pathStatus = pathInfo.flags.ToString();

                // adapter id
                var adapterId = String.Format("( high part: {0} : low part: {1} )", pathInfo.sourceInfo.adapterId.HighPart,
                                                                                    pathInfo.sourceInfo.adapterId.LowPart);
                // source id
                var sourceId = pathInfo.sourceInfo.id;

                // target id
                var targetId = pathInfo.targetInfo.id;

                // target availability
                var targetAvailability = pathInfo.targetInfo.targetAvailable.ToString();

                // traget status
                var targetStatus = pathInfo.targetInfo.statusFlags.ToString();

                // output technology
                var outputTechnology = pathInfo.targetInfo.outputTechnology;

                // device name
                var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);

                // monitor name
                var monitorName = "monitor name not available";
                uint productId = 0;
                uint mfgId = 0;

                // monitor device path
                var monitorDevicePath = "monitor device path not available";
                           
                uint connectorInstance = 0;

                var targetDeviceName = new DisplayConfigTargetDeviceName(pathInfo.targetInfo.adapterId, pathInfo.targetInfo.id);
                var status = DisplayConfigApi.DisplayConfigGetDeviceInfo(ref targetDeviceName);
                if (status == Win32Status.Success)
                {
                    if (targetDeviceName.OutputTechnology == DisplayConfigVideoOutputTechnology.Internal) { monitorName = "internal monitor"; }
                    else if (targetDeviceName.MonitorFriendlyDeviceName != null) { monitorName = targetDeviceName.MonitorFriendlyDeviceName; }
                   
                    connectorInstance = targetDeviceName.ConnectorInstance;

                    // A friendly name forced by the OS on an external target is logged as "monitor
                    // name forced" instead of the name itself.
                    if ((targetDeviceName.Flags & DisplayConfigTargetDeviceNameFlags.FriendlyNameForced) != 0 &&
                        targetDeviceName.OutputTechnology != DisplayConfigVideoOutputTechnology.Internal)
                    {
                        monitorName = "monitor name forced";
                    }

                    if ((targetDeviceName.Flags & DisplayConfigTargetDeviceNameFlags.EDIDIdsValid) != 0)
                    {
                        mfgId = targetDeviceName.EDIDManufactureId;
                        productId = targetDeviceName.EDIDProductCodeId;
                    }

                    monitorDevicePath = targetDeviceName.MonitorDevicePath;
                }                

                Log.Info(Tag, "ShowPathInfo: Index: {0}, pathStatus: {1},  display name: {2}, monitor name: {3}, adapterId: {4}, sourceId: {5}, target id: {6}, target available: {7}, target status: {8}, output technology {9}, monitor path: {10}, monitor manufacture id: {11}, monitor product id: {12}, monitor connector instance: {13}  ",
                                                index, pathStatus, displayName, monitorName, adapterId, sourceId, targetId, targetAvailability, targetStatus, outputTechnology, monitorDevicePath, mfgId, productId, connectorInstance);     
            }         
        }

        /// <summary>
        /// Treats the source mode at (0,0) as the primary display and builds a DisplaySetting from
        /// it. It returns false, with a zeroed setting, when no source mode sits at the origin.
        /// </summary>
        private bool GetPrimaryDisplaySetting(out DisplaySetting primaryDisplaySetting)
        {
            primaryDisplaySetting = new DisplaySetting();

            for (var index = 0; index < ModeInfoList.Count; index++)
            {
                var modeInfo = ModeInfoList[index];

                if (modeInfo.infoType == DisplayConfigModeInfoType.Source &&  modeInfo.sourceMode.position.x == 0 && modeInfo.sourceMode.position.y == 0)
                {
                    // get width, height, pixel depth
                    var width = modeInfo.sourceMode.width;
                    var height = modeInfo.sourceMode.height;
                    // The pixel-format value counts bytes per pixel, so multiplying by 8 gives
                    // bits per pixel; for example, 4 gives 32.
                    var pixelDepth = (uint)modeInfo.sourceMode.pixelFormat * 8;

                    // find display frequency
                    var primaryDisplaySourceInfo = modeInfo.sourceMode;

                    // 60 is kept when no active path refers to this mode entry.
                    var displayFrequency = 60; // default
                    foreach (var pathInfo in ActivePathInfoList)
                    {
                        // Every active path whose source uses this mode index sets the rate, so
                        // the last match wins. The rate is numerator/denominator rounded; for
                        // example, 59940/1000 gives 59.94, which rounds to 60.
                        if (pathInfo.sourceInfo.modeInfoIdx == (uint)index)
                        {
                            //determine the device name
                            var displayName = GetDisplayDeviceNameFromPathInfo(pathInfo);
                            
                            // determine the numerator and denominator values and return a compund integer value
                            displayFrequency = (int)Math.Round((double)pathInfo.targetInfo.refreshRate.numerator/(double)pathInfo.targetInfo.refreshRate.denominator);                          
                        }
                    }
                    
                    primaryDisplaySetting.PixelsWidth = (uint)width;
                    primaryDisplaySetting.PixelsHeight = (uint)height;
                    primaryDisplaySetting.BitsPerPixel = pixelDepth;
                    primaryDisplaySetting.DisplayFrequency = (uint)displayFrequency;
                    primaryDisplaySetting.Position = primaryDisplaySourceInfo.position;
                    
                    // Only the first source mode at the origin is used.
                    return true;                    
                }
            }

            return false;
        }      
    }   
}
