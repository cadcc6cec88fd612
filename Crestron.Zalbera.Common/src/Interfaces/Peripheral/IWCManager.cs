/*
 * Defines the contract for a manager of conferencing peripherals. Requests go in through
 * ConnectToAMDevice, the PeripheralOperation overloads that name a PeripheralOp, and the driver
 * plug and unplug calls. Outcomes come back through events: one reports which operation finished
 * with its msgID, devices and errors, and others carry device lists, HID lists, conferencing state
 * and toast notices. PeripheralOp and ToastEventType each give one set of values several names, so
 * names used by different callers compare equal.
 */
using System.Collections.Generic;

using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Peripheral;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;

using Crestron.Zalbera.Common.Interfaces.Canvas;

using NLog;

namespace Crestron.Zalbera.Common.Interfaces.Peripheral
{
    public delegate void PeripheralsHandler(PeripheralOp POp, int msgID, List<PeripheralConferenceDevice> peripherals, List<string> optionalErrors);
    public delegate void PeripheralDeviceHandler(List<PeripheralConferenceDevice> peripherals);
    public delegate void ConferencingStateHandler(LastConferenceState state);

    /// <summary>
    /// Invalid is the first member, so an unset WCManagerState field defaults to Invalid (0).
    /// </summary>
    public enum WCManagerState
    {
        Invalid
        , UnRegistered
        , Registered
        , Acquired
        , Active
    }

    /// <summary>
    /// The alias sections reuse earlier values, so Start == Acquire and Stop2 == Release. A switch
    /// cannot list two names of one value as separate cases, and ToString on such a value may
    /// return either name.
    /// </summary>
    public enum PeripheralOp
    {
        /// <summary>
        /// UnexpectedError is 0 and Invalid is 1, so IDLE also equals 1 and a default-initialized
        /// PeripheralOp is UnexpectedError, not IDLE.
        /// </summary>
        UnexpectedError
        , Invalid
        , Register
        , Unregister
        , Acquire
        , Release
        , StartDev
        , StopDev
        , StartHID
        , StopHID
        , StartGStreamer
        , StopGStreamer
        , RestartingPeripheralHostOnError
        , RestartedPeripheralHostOnError
        , ForcePeripheralRestart
        , PlugAvDrivers
        , UnplugAvDrivers
        , PlugSpeakerDriver
        , UnplugSpeakerDriver
        // Only the application sends or handles these.
        , Closing
        , ConfirmDeviceMismatchYes
        , Initialize
        , Deinitialize
        , Shutdown
        , Shutdown2
        , Nothing
        , PeripheralOp_ConnectToService
        , PeripheralOp_PlugAvDrivers
        , PeripheralOp_CallStart
        , PeripheralOp_CallStop
        , PeripheralOp_RunCEC

        // Names used by the peripheral manager.
        , IDLE = Invalid
        , REGISTER = Register
        , UNREGISTER = Unregister
        , ACQUIRE = Acquire
        , RELEASE = Release
        , STARTDEVICE = StartDev
        , STOPDEVICE = StopDev
        , STARTHID = StartHID
        , STOPHID = StopHID
        , STARTGSTREAMER = StartGStreamer
        , STOPGSTREAMER = StopGStreamer
        , PERIPHERALHOST_RESTARTING = RestartingPeripheralHostOnError
        , PERIPHERALHOST_RESTARTED = RestartedPeripheralHostOnError
        , NOSWITCH_REBOOT_PERIPHERALHOST = ForcePeripheralRestart
        , PLUGAVDRIVERS = PlugAvDrivers
        , UNPLUGAVDRIVERS = UnplugAvDrivers
        , PLUGSPEAKER = PlugSpeakerDriver
        , UNPLUGSPEAKER = UnplugSpeakerDriver

        // Names used by the application.
        , Start = Acquire
        , Start2 = StartDev
        , Stop = StopDev
        , Stop2 = Release
        , PeripheralOp_Start = StartGStreamer
        , PeripheralOp_Stop = StopGStreamer
        , RestartingPeripheralHost = RestartingPeripheralHostOnError
        , RestartPeripheralHost = RestartedPeripheralHostOnError
        , Reset = ForcePeripheralRestart
        // Sent when the lock screen stops a session still being set up: the host is restarted.
        , ConfirmDeviceMismatchNo = ForcePeripheralRestart
        , PeripheralOp_PlugAvDriversFinished = PlugAvDrivers
        , PeripheralOp_UnplugAVDrivers = UnplugAvDrivers
        , PeripheralOp_PlugSpeaker = PlugSpeakerDriver
        , PeripheralOp_UnplugSpeaker = UnplugSpeakerDriver
        , Noop = Nothing
    }

    public interface IWCManager
    {
        /// <summary>
        /// Event_Peripherals is the only event that carries the operation and msgID; the device,
        /// HID and conferencing events pass just their payload.
        /// </summary>
        event PeripheralsHandler Event_Peripherals;
        event PeripheralDeviceHandler Event_PeripheralDevices;
        event PeripheralDeviceHandler Event_PeripheralHID;
        event ConferencingStateHandler Event_ConferencingStatus;

        event ToastEventHandler ToastEvent;


        /// <summary>
        /// The service is typed as ICanvasServicePeripheralExt, so an implementation reaches only
        /// the Peripheral_* calls and PeripheralStatusChanged through it.
        /// </summary>
        int ConnectToAMDevice(ICanvasServicePeripheralExt canvasService, string userName);

        int PeripheralOperation(List<PeripheralConferenceDevice> peripherals, PeripheralOp POp);

        int PeripheralOperation(PeripheralOp POp);

        /// <summary>
        /// This is the fullest overload; the other two leave out the runtime settings, or both the
        /// settings and the device list.
        /// </summary>
        int PeripheralOperation(List<PeripheralConferenceDevice> peripherals, PeripheralOp peripheralOp, WCRuntimeSettings runtimeSettings);

        bool SetVirtualDeviceAsDefaultDevice(string id);

        void UpdateCommState(bool isConnected);

        void PlugAvDrivers(PeripheralAudioFormat audioFormat, PeripheralVideoFormat videoFormat, bool isForceCrestronAudioDriverEnabled);

        void PlugAvDrivers();

        void UnplugAvDrivers();

        void PlugSpeakerDriver();

        void UnplugSpeakerDriver();
    }

    /// <summary>
    /// Only four distinct values exist (0 to 3); for example ToastAndReconnect and
    /// WirelessConferencingStopFailed both equal ReportAndRestartWC (2).
    /// </summary>
    public enum ToastEventType
    {
        ReportOnly
        , ReportAndStopWC
        , ReportAndRestartWC
        , StopProcessError

        // Names used by the AV adapter.
        , ToastOnly = ReportOnly
        , ToastAndReconnect = ReportAndRestartWC
        , ToastAndRestart = StopProcessError

        // Names used by the application.
        , WirelessConferencingError = ReportOnly
        , WirelessConferencingAbortDueToHDMISyncBlocked = ReportAndStopWC
        , WirelessConferencingStopFailed = ReportAndRestartWC
        , WirelessConferencingStopProcessing = StopProcessError
    }

    /// <summary>
    /// Handlers receive only the toast type, with no message text.
    /// </summary>
    public delegate void ToastEventHandler(ToastEventType type);
}
