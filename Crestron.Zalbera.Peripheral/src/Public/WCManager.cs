/*
 * Coordinates conferencing peripherals between an application, a canvas peripheral service and a
 * local AV adapter, turning each request into a numbered asynchronous operation. Public calls take
 * a message ID from GenerateMsgID, hand the work to Task.Run and return at once. The outcome
 * arrives later through Event_Peripherals tagged with that ID, or with -1 for host-restart
 * notices. Canvas status pushes rebuild the _lastStatus snapshot, which an acquire turns into a
 * device bitmap in _startInfo; later connect, start, stop and disconnect calls reuse that bitmap.
 * STARTGSTREAMER must succeed before driver, stream and release work, and REGISTER before acquire,
 * release, HID and unregister, because those paths rely on _avAdapter and _canvasService being
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Impl.Peripheral;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Peripheral.AVAdapter;
using Crestron.Zalbera.Peripheral.Helpers;
using Crestron.Zalbera.Common.Interfaces.Peripheral;

namespace Crestron.Zalbera.Peripheral.Public
{
    public class WCManager : IWCManager
    {
        /// <summary>
        /// Set to ACQUIRE only while a failed stream connect is being rolled back by a release.
        /// While it is set, the release callbacks report an ACQUIRE error instead of a RELEASE
        /// result, and they set it back to IDLE.
        /// </summary>
        private PeripheralOp _recoveryState = PeripheralOp.IDLE;
        /// <summary>
        /// Holds the latest formats, devices and conferencing state built by
        /// OnPeripheralStatusChanged. PlugAvDrivers, AcquireAsync and OnAcquireCompleted read their
        /// formats and audio/video flags from it.
        /// </summary>
        private LastStatusTracker _lastStatus = new LastStatusTracker();
        /// <summary>
        /// Holds the next message ID to hand out; it stays within 1..MaxID because GenerateMsgID
        /// wraps it.
        /// </summary>
        private int _msgID = 1;
        /// <summary>
        /// Upper bound of the message ID cycle. IDs are reused after 30000 operations, so an ID
        /// identifies only a recent operation.
        /// </summary>
        private static int MaxID = 30000;
        private static string Tag = "WCM";
        private readonly object _stateLock = new object();
        /// <summary>
        /// Created by StartGStreamerAsync and cleared by StopGStreamerAsync or by a failed
        /// initialize. While it is null, driver, stream and release requests fail or are skipped.
        /// </summary>
        private AVAdapter.AVAdapter _avAdapter = null;
        /// <summary>
        /// Set by RegisterAsync. The register error, unregister completion and unregister error
        /// handlers clear it, and each of them also detaches the status handler first.
        /// </summary>
        private ICanvasServicePeripheralExt _canvasService = null;
        /// <summary>
        /// Link state pushed in by UpdateCommState. While it is false, unregister and normal
        /// release requests are refused with an error event instead of contacting the service.
        /// </summary>
        private bool _isConnected = false;

        #region WCM INTERNAL CALLS

        /// <summary>
        /// Only records the flag; it does not itself cancel or retry any operation in progress.
        /// </summary>
        public void UpdateCommState(bool isConnected)
        {
            _isConnected = isConnected;
            Logger2.Conferencing.Info(Tag, "UpdateCommState", "_isConnected", _isConnected);
        }

        /// <summary>
        /// Guards _startInfo and the _lastStatus snapshot, so status rebuilds, acquire bitmap
        /// computation and PlugAvDrivers format reads do not interleave.
        /// </summary>
        private readonly object _startInfoLock = new object();
        /// <summary>
        /// True from a successful stream connect in OnAcquireCompleted until the next acquire
        /// attempt or a host-restart release callback clears it. The host-restart release path
        /// contacts the service only while it is true.
        /// </summary>
        private bool _isAcquired = false;
        
        /// <summary>
        /// Records which peripherals the current acquire covers. Because this is a struct held in a
        /// non-readonly field, calls like this._startInfo.Reset() change the field in place rather
        /// than a copy.
        /// </summary>
        struct StartSessionInfo
        {
            /// <summary>
            /// Bitmap where 1 is always set by AcquireAsync, 2 adds audio and 4 adds video, so
            /// audio plus video gives 7 and video alone gives 5. It is 0 before any acquire and -1
            /// after Reset, and it is passed as-is to the adapter's connect, start, stop and
            /// disconnect calls.
            /// </summary>
            public int PeripheralsOnDevice;
            public bool HasAudio;
            public bool HasVideo;

            public void Reset()
            {
                Logger2.Conferencing.Info(WCManager.Tag + "::StartSessionInfo", "Reset");
                // -1 marks that no set is acquired. The PeripheralsChanged check at the end of
                // OnPeripheralStatusChanged needs a positive value before it compares the audio
                // flags.
                PeripheralsOnDevice = -1;
                HasAudio = false;
                HasVideo = false;
            }
        }
        /// <summary>
        /// Zero-initialized by default, so PeripheralsOnDevice is 0 until AcquireAsync or
        /// ReleaseAsync resets it.
        /// </summary>
        private StartSessionInfo _startInfo;

        

        #endregion

        #region IWCManager Members

        /// <summary>
        /// Re-plugs using formats from the last status snapshot rather than caller-supplied ones.
        /// The force flag is false here, so a snapshot with neither audio nor video produces a
        /// PLUGAVDRIVERS error.
        /// </summary>
        public void PlugAvDrivers()
        {
            PlugAvDrivers(null, null, false, false);
        }

        /// <summary>
        /// Plugs with the formats the caller supplies, and either one may be null. When both are
        /// null, the force flag decides between a silent return and an error event.
        /// </summary>
        public void PlugAvDrivers(PeripheralAudioFormat audioFormat, PeripheralVideoFormat videoFormat, bool isForceCrestronAudioDriverEnabled)
        {
            PlugAvDrivers(audioFormat, videoFormat, true, isForceCrestronAudioDriverEnabled);
        }

        /// <summary>
        /// isConnecting selects where the formats come from: true uses the arguments, and false
        /// rebuilds them from the first audio and video entries of _lastStatus. The adapter's
        /// result is reported asynchronously under PLUGAVDRIVERS with the ID taken here.
        /// </summary>
        private void PlugAvDrivers(PeripheralAudioFormat audioFormat, PeripheralVideoFormat videoFormat, bool isConnecting, bool isForceCrestronAudioDriverEnabled)
        {
            // The ID is taken before validation so that the early error event can carry it too.
            int messageId = GenerateMsgID();
            // Held so that OnPeripheralStatusChanged cannot clear and refill the snapshot while
            // formats are read from it.
            lock (this._startInfoLock)
            {
                // Nothing to plug when both supplied formats are null, or, when reusing the
                // snapshot, when it reports neither audio nor video.
                if ((isConnecting && audioFormat == null && videoFormat == null) || (!isConnecting && !this._lastStatus.LastState.HasAudio && !this._lastStatus.LastState.HasVideo))
                {
                    // With the force flag set, the method returns without raising any
                    // PLUGAVDRIVERS event at all for this call.
                    if (isForceCrestronAudioDriverEnabled)
                    {
                        Logger2.Conferencing.Warn(Tag, "PlugAvDrivers. Audio and video formats weren't provided, but this may be ok because we're forcing the virtual speaker.");
                        return;
                    }
                    else
                    {
                        // Without the force flag, the empty request is reported as a PLUGAVDRIVERS
                        // error carrying this call's ID.
                        this.SendErrorEvt(PeripheralOp.PLUGAVDRIVERS, messageId, "No audio and no video formats were supplied. Cannot plug either audio or video drivers.");
                        return;
                    }
                }
                else if (!isConnecting)
                {
                    // First() finds an entry here because OnPeripheralStatusChanged clears
                    // HasAudio whenever the audio format list is empty, and it does so under this
                    // same lock.
                    if (this._lastStatus.LastState.HasAudio)
                    {
                        audioFormat = new PeripheralAudioFormat
                        {
                            Channels = this._lastStatus.LastAudioList.First().ChannelCount,
                            Format = this._lastStatus.LastAudioList.First().SampleFormat,
                            SampleRate = this._lastStatus.LastAudioList.First().SampleRate
                        };
                    }
                    // Video uses the same pairing: HasVideo is true only when LastVideoList has at
                    // least one entry. For example, a first video entry of 1280x720 at 30 fps
                    // becomes Width 1280, Height 720 and Fps 30.
                    if (this._lastStatus.LastState.HasVideo)
                    {
                        videoFormat = new PeripheralVideoFormat
                        {
                            Fps = this._lastStatus.LastVideoList.First().FramesPerSecond,
                            Height = this._lastStatus.LastVideoList.First().VHeight,
                            Width = this._lastStatus.LastVideoList.First().VWidth
                        };
                    }
                }
            }

            // The adapter call runs on a pool thread outside the lock. The formats were fixed
            // before this point, so a later status update does not change what is plugged.
            Task.Run(async () =>
            {
                // Success means the awaited adapter plug returned true; false maps to a
                // PLUGAVDRIVERS error with the same message ID.
                if (await this._avAdapter.PlugAvDrivers(audioFormat, videoFormat))
                {
                    this.SendSuccessEvt(PeripheralOp.PLUGAVDRIVERS, messageId);
                }
                else
                {
                    this.SendErrorEvt(PeripheralOp.PLUGAVDRIVERS, messageId, "Failure to plug audio and video drivers.");
                }
            });
            return;
        }

        /// <summary>
        /// Does nothing, not even an error event, when no adapter exists. Otherwise it reports
        /// UNPLUGAVDRIVERS success or failure based on the adapter's boolean result.
        /// </summary>
        public void UnplugAvDrivers()
        {
            if (this._avAdapter == null) { return; }
            int messageId = GenerateMsgID();
            Task.Run(() =>
            {
                if (this._avAdapter.UnplugAvDrivers())
                {
                    this.SendSuccessEvt(PeripheralOp.UNPLUGAVDRIVERS, messageId);
                }
                else
                {
                    this.SendErrorEvt(PeripheralOp.UNPLUGAVDRIVERS, messageId, "Failure to unplug audio and video drivers.");
                }
            });
        }

        /// <summary>
        /// Passes null for both formats to the same adapter plug call that PlugAvDrivers uses, and
        /// reports the result under PLUGSPEAKER instead.
        /// </summary>
        public void PlugSpeakerDriver()
        {
            int messageId = GenerateMsgID();
            Task.Run(async () =>
            {
                if (await this._avAdapter.PlugAvDrivers(null, null))
                {
                    this.SendSuccessEvt(PeripheralOp.PLUGSPEAKER, messageId);
                }
                else
                {
                    this.SendErrorEvt(PeripheralOp.PLUGSPEAKER, messageId, "Failure to plug speaker driver");
                }
            });
        }

        /// <summary>
        /// Uses the same adapter unplug as UnplugAvDrivers and differs only in reporting under
        /// UNPLUGSPEAKER. It also stays silent when no adapter exists.
        /// </summary>
        public void UnplugSpeakerDriver()
        {
            if (this._avAdapter == null) { return; }
            int messageId = GenerateMsgID();
            Task.Run(() =>
            {
                if (this._avAdapter.UnplugAvDrivers())
                {
                    this.SendSuccessEvt(PeripheralOp.UNPLUGSPEAKER, messageId);
                }
                else
                {
                    this.SendErrorEvt(PeripheralOp.UNPLUGSPEAKER, messageId, "Failure to unplug speaker driver");
                }
            });
        }

        /// <summary>
        /// Carries operation outcomes: the op, the message ID, an optional device list, and either
        /// a one-item error list on failure or null on success.
        /// </summary>
        public event PeripheralsHandler Event_Peripherals;
        /// <summary>
        /// Raised after each accepted status update with the audio, video and audiovideo devices
        /// from the snapshot.
        /// </summary>
        public event PeripheralDeviceHandler Event_PeripheralDevices;
        /// <summary>
        /// Raised after each accepted status update with the HID devices from the snapshot.
        /// </summary>
        public event PeripheralDeviceHandler Event_PeripheralHID;
        /// <summary>
        /// Raised last in each accepted status update with the rebuilt state, including
        /// availability, UUID and PeripheralsChanged.
        /// </summary>
        public event ConferencingStateHandler Event_ConferencingStatus;
        /// <summary>
        /// Relays adapter toast notices while the adapter's handlers are attached.
        /// </summary>
        public event ToastEventHandler ToastEvent;


        /// <summary>
        /// Returns the message ID at once. The REGISTER success or error event with that ID follows
        /// later from RegisterAsync on a pool thread.
        /// </summary>
        public int ConnectToAMDevice(ICanvasServicePeripheralExt canvasService, string userName)
        {
            int returnValue = GenerateMsgID();
            Logger2.Conferencing.Info(Tag, "ConnectToAMDevice()", "username", userName);
            Task.Run(() => this.RegisterAsync(canvasService, userName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// These overloads pass null for the missing devices and runtime settings; only ACQUIRE
        /// makes use of the settings.
        /// </summary>
        public int PeripheralOperation(PeripheralOp peripheralOp)
        {
            return this.PeripheralOperation(null, peripheralOp, null);
        }

        public int PeripheralOperation(List<PeripheralConferenceDevice> peripherals, PeripheralOp POp)
        {
            return this.PeripheralOperation(peripherals, POp, null);
        }

        /// <summary>
        /// Takes an ID even for unsupported ops, which are only logged and get no event. Supported
        /// ops run on a pool thread and, when they report, do so under the returned ID.
        /// </summary>
        public int PeripheralOperation(List<PeripheralConferenceDevice> peripherals, PeripheralOp peripheralOp, WCRuntimeSettings runtimeSettings)
        {
            int msgId = GenerateMsgID();
            Logger2.Conferencing.Info(WCManager.Tag + "::PeripheralOperation", null, "op", peripheralOp);
            switch (peripheralOp)
            {
                case PeripheralOp.ACQUIRE:
                    // The runtime settings travel through AcquireAsync to OnAcquireCompleted,
                    // where the adapter connect receives them.
                    Task.Run(() => this.AcquireAsync(peripherals, msgId, runtimeSettings));
                    break;
                case PeripheralOp.UNREGISTER:
                    Task.Run(() => this.UnRegisterAsync(msgId));
                    break;
                case PeripheralOp.RELEASE:
                    Task.Run(() => this.ReleaseAsync(peripherals, msgId));
                    break;
                case PeripheralOp.STARTDEVICE:
                    Task.Run(() => this.StartDeviceAsync(peripherals, msgId));
                    break;
                case PeripheralOp.STOPDEVICE:
                    Task.Run(() => this.StopDeviceAsync(peripherals, msgId));
                    break;
                case PeripheralOp.STARTHID:
                    Task.Run(() => this.StartHIDAsync(msgId));
                    break;
                case PeripheralOp.STOPHID:
                    Task.Run(() => this.StopHIDAsync(msgId));
                    break;
                case PeripheralOp.STARTGSTREAMER:
                    Task.Run(() => this.StartGStreamerAsync(msgId));
                    break;
                case PeripheralOp.STOPGSTREAMER:
                    Task.Run(() => this.StopGStreamerAsync(msgId));
                    break;
                // Apart from the missing-adapter error, this op reports nothing under the returned
                // ID. Restart progress arrives through the adapter's restart events, which send ID
                // -1.
                case PeripheralOp.NOSWITCH_REBOOT_PERIPHERALHOST:
                    Task.Run(() => this.ForcePeripheralRestartAsync(msgId));
                    break;
                // Any other op, REGISTER included, is only logged and gets no event.
                default:
                    Logger2.Conferencing.Info(WCManager.Tag + "::PeripheralOperation", "Invalid operation request");
                    break;
            }
            return msgId;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and returns the adapter's result directly,
        /// with no message ID or event. It dereferences _avAdapter, so STARTGSTREAMER must have
        /// succeeded first.
        /// </summary>
        public bool SetVirtualDeviceAsDefaultDevice(String id)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::SetAsDefaultDevice: " + id + " ", "Entry");
            bool retVal = _avAdapter.SetAsDefaultDevice(id);
            Logger2.Conferencing.Info(WCManager.Tag + "::SetAsDefaultDevice: " + id, string.Format("Exit RetVal: {0}", retVal));
            return retVal;
        }

        #endregion

        #region INTERNAL ORCHESTRATION

        /// <summary>
        /// Returns the current counter and then advances it, wrapping past MaxID back to 1. For
        /// example, when the counter is 30000 it returns 30000 and the next call returns 1. IDs
        /// therefore stay within 1..30000 and never equal the -1 used by host-restart events.
        /// </summary>
        private int GenerateMsgID()
        {
            int returnVal = this._msgID;
            Logger2.Conferencing.Info(WCManager.Tag + "::GenerateMsgID", null, "msgID", this._msgID);
            this._msgID++;
            if (this._msgID > WCManager.MaxID)
                this._msgID = 1;
            return returnVal;
        }

        /// <summary>
        /// Copies the event delegate to a local before the null check, so an unsubscribe between
        /// the check and the call cannot cause a null invoke. With no subscriber the error is only
        /// logged. The message becomes a one-item error list.
        /// </summary>
        private void SendErrorEvt(PeripheralOp op, int msgID, string err, List<PeripheralConferenceDevice> peripherals = null)
        {
            Logger2.Conferencing.Error(WCManager.Tag + "::SendErrorEvt", "Sending error", "msgID", msgID, "op", op, "error", err);
            PeripheralsHandler eventPeripherals = Event_Peripherals;
            if (eventPeripherals == null)
            {
                return;
            }

            eventPeripherals(op, msgID, peripherals, new List<string>() { err });
        }

        /// <summary>
        /// Uses the same delegate-copy pattern as SendErrorEvt; success is signalled by a null
        /// error list.
        /// </summary>
        private void SendSuccessEvt(PeripheralOp op, int msgID, List<PeripheralConferenceDevice> peripherals = null)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::SendSuccessEvt", "Sending success", "op", op.ToString());
            PeripheralsHandler eventPeripherals = this.Event_Peripherals;
            if (eventPeripherals == null)
            {
                return;
            }

            eventPeripherals(op, msgID, peripherals, null);
        }

        /// <summary>
        /// Declared async void and started through Task.Run, so its completion is not observed by
        /// the caller. The initialize outcome is reported only through the STARTGSTREAMER event.
        /// </summary>
        private async void StartGStreamerAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StartGStreamerAsync", null, "msgID", msgID);
            // The field is assigned before Initialize completes. It is reset to null if
            // initialization fails, which leaves no adapter at all.
            this._avAdapter = new AVAdapter.AVAdapter();
            if (!(await this._avAdapter.Initialize(false)))
            {
                this._avAdapter = null;
                this.SendErrorEvt(PeripheralOp.STARTGSTREAMER, msgID, "Unable to set up WCF service");
                return;
            }
            // The host-restart and toast handlers are attached only after a successful initialize.
            // StopGStreamerAsync detaches the same four before dropping the adapter.
            this._avAdapter.Event_ForcedPeripheralHostRestart_Start += _avAdapter_Event_ForcedPeripheralHostRestart_Start;
            this._avAdapter.Event_ForcedPeripheralHostRestart_Stop += _avAdapter_Event_ForcedPeripheralHostRestart_Stop;
            this._avAdapter.Event_ForcedPeripheralHostRestart_AttemptRelease += _avAdapter_Event_ForcedPeripheralHostRestart_AttemptRelease;
            this._avAdapter.ToastEvent += _avAdapter_Toast_Event;
            this.SendSuccessEvt(PeripheralOp.STARTGSTREAMER, msgID);
        }

        /// <summary>
        /// Despite its name, this runs synchronously. With no adapter it only logs and sends no
        /// STOPGSTREAMER event.
        /// </summary>
        private void StopGStreamerAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StopGStreamerAsync", null, "msgID", msgID);
            if (this._avAdapter == null)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::StopGStreamerAsync", "attempting to stop gstreamer in invalid state", "msgID", msgID);
            }
            else
            {
                // Handlers are detached before StopGStream, so restart or toast events raised
                // during shutdown no longer reach the application.
                this._avAdapter.Event_ForcedPeripheralHostRestart_Start -= _avAdapter_Event_ForcedPeripheralHostRestart_Start;
                this._avAdapter.Event_ForcedPeripheralHostRestart_Stop -= _avAdapter_Event_ForcedPeripheralHostRestart_Stop;
                this._avAdapter.Event_ForcedPeripheralHostRestart_AttemptRelease -= _avAdapter_Event_ForcedPeripheralHostRestart_AttemptRelease;
                this._avAdapter.ToastEvent -= _avAdapter_Toast_Event;
                this._avAdapter.StopGStream();
                this._avAdapter = null;
                this.SendSuccessEvt(PeripheralOp.STOPGSTREAMER, msgID);
            }
        }

        /// <summary>
        /// A null service produces a REGISTER error. Otherwise the service is stored and the status
        /// handler attached before registration is requested, so status pushes during registration
        /// are already handled. The callback lambdas ignore the sender and carry this call's msgID.
        /// </summary>
        private void RegisterAsync(ICanvasServicePeripheralExt canvasService, string userName, int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::RegisterAsync", null, "msgID", msgID, "userName", userName);
            if (canvasService == null)
            {
                this.SendErrorEvt(PeripheralOp.REGISTER, msgID, "Invalid canvas service");
                return;
            }
            this._canvasService = canvasService;
            this._canvasService.PeripheralStatusChanged += OnPeripheralStatusChanged;
            this._canvasService.Peripheral_Register(msgID, userName, 
                (s, r) => this.OnRegisterCompleted(msgID, r), 
                (s, c, m) => this.OnRegisterErrored(msgID, c, m));
        }
        
        /// <summary>
        /// Needs both a stored service and a live connection; if either is missing, an UNREGISTER
        /// error is sent without contacting the service. Whatever the service answers, the
        /// completion or error handler drops the service.
        /// </summary>
        private void UnRegisterAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::UnRegisterAsync", null, "msgID", msgID);
            if (this._canvasService == null)
            {
                this.SendErrorEvt(PeripheralOp.UNREGISTER, msgID, "Invalid canvas service");
            }
            else if (this._isConnected)
            {
                this._canvasService.Peripheral_UnRegister(msgID,
                    (s, r) => this.OnUnRegisterCompleted(msgID, r),
                    (s, c, m) => this.OnUnRegisterErrored(msgID, c, m));
            }
            else this.SendErrorEvt(PeripheralOp.UNREGISTER, msgID, "canvas disconnected, ignoring unregister");
        }
        
        /// <summary>
        /// Rejects the request unless a service is stored and the snapshot reports audio or video.
        /// Because &amp;&amp; binds tighter than ||, the second test reads as: null snapshot, or
        /// neither audio nor video.
        /// </summary>
        private void AcquireAsync(List<PeripheralConferenceDevice> peripherals, int msgId, WCRuntimeSettings settings)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::AcquireAsync", null, "msgID", msgId);
            if (this._canvasService == null)
            {
                this.SendErrorEvt(PeripheralOp.ACQUIRE, msgId, "Invalid canvas service");
            }
            else if (this._lastStatus == null || !this._lastStatus.LastState.HasAudio && !this._lastStatus.LastState.HasVideo)
            {
                this.SendErrorEvt(PeripheralOp.ACQUIRE, msgId, "No audio or video devices reported");
            }
            else
            {
                // The bitmap and flags are rebuilt under the lock shared with status updates, so
                // they match a single snapshot. For example, audio only gives 1|2 = 3 with
                // HasAudio true, and audio plus video gives 7.
                lock (this._startInfoLock)
                {
                    this._startInfo.Reset();
                    this._startInfo.PeripheralsOnDevice = 1;
                    if (this._lastStatus.LastState.HasAudio)
                    {
                        this._startInfo.PeripheralsOnDevice |= 2;
                        this._startInfo.HasAudio = true;
                    }
                    if (this._lastStatus.LastState.HasVideo)
                    {
                        this._startInfo.PeripheralsOnDevice |= 4;
                        this._startInfo.HasVideo = true;
                    }
                }
                Logger2.Conferencing.Info(WCManager.Tag + "::AcquireAsync", "computed acquire bitmap", "PeripheralsOnDevice", this._startInfo.PeripheralsOnDevice, "HasAudio", this._startInfo.HasAudio, "HasVideo", this._startInfo.HasVideo);
                // The settings ride along in the completion lambda to OnAcquireCompleted, which
                // performs the adapter connect after the service grants the devices.
                this._canvasService.Peripheral_AcquireDevices(msgId,
                    (s, r) => this.OnAcquireCompleted(msgId, r, settings),
                    (s, c, m) => this.OnAcquireErrored(msgId, c, m));
            }
        }

        /// <summary>
        /// Only the missing-adapter case is reported under msgID. Once a restart has started, it is
        /// reported through the adapter's restart events with ID -1.
        /// </summary>
        private void ForcePeripheralRestartAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::ForcePeripheralRestartAsync", null, "msgID", msgID);
            if (this._avAdapter == null)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::ForcePeripheralRestartAsync", "avAdapter is null", "msgID", msgID);
                this.SendErrorEvt(PeripheralOp.NOSWITCH_REBOOT_PERIPHERALHOST, msgID, "attempting to restart peripheralhost in invalid state");
                return;
            }
            this._avAdapter.RestartPeripheralHost(true);
        }

        /// <summary>
        /// calledFromPeripheralHostRestart separates an application RELEASE from the release the
        /// adapter requests during a host restart. The restart variant suppresses error events,
        /// skips the stream disconnect and the start-info reset, and releases only when devices are
        /// acquired.
        /// </summary>
        private void ReleaseAsync(List<PeripheralConferenceDevice> peripherals, int msgID, bool calledFromPeripheralHostRestart = false)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::ReleaseAsync", null, "msgID", msgID);
            if (this._avAdapter == null)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::ReleaseAsync", "attempting to release in invalid state", "msgID", msgID);
                if (!calledFromPeripheralHostRestart)
                    this.SendErrorEvt(PeripheralOp.RELEASE, msgID, "attempting to release in invalid state");
            }
            else if (this._canvasService == null)
            {
                if (!calledFromPeripheralHostRestart)
                    this.SendErrorEvt(PeripheralOp.RELEASE, msgID, "Invalid canvas service");
            }
            else if (!calledFromPeripheralHostRestart)
            {
                // Disconnects the streams named by the acquired bitmap. A failure is logged but
                // does not stop the release from going ahead.
                if (!this._avAdapter.Disconnect(this._startInfo.PeripheralsOnDevice))
                    Logger2.Conferencing.Error(WCManager.Tag + "::ReleaseAsync", "Disconnect failed", "msgID", msgID);

                // Reset runs before the service release and regardless of its outcome.
                // PeripheralsOnDevice becomes -1, so later stream start or stop calls pass -1 to
                // the adapter.
                this._startInfo.Reset();

                // When disconnected, the local disconnect and reset still happen, but the service
                // is not contacted and a RELEASE error is sent.
                if (this._isConnected)
                {
                    this._canvasService.Peripheral_ReleaseDevices(msgID,
                        (s, r) => this.OnReleaseCompleted(msgID, r),
                        (s, c, m) => this.OnReleaseErrored(msgID, c, m));
                }
                else this.SendErrorEvt(PeripheralOp.RELEASE, msgID, "in disconnected state, ignoring release");
            }
            else
            {
                // Only logs when nothing is acquired. The _PHRestart callbacks clear _isAcquired
                // and log, sending no event to the application.
                if (this._isAcquired)
                {
                    this._canvasService.Peripheral_ReleaseDevices(msgID,
                        (s, r) => this.OnReleaseCompleted_PHRestart(msgID, r),
                        (s, c, m) => this.OnReleaseErrored_PHRestart(msgID, c, m));
                }
                else Logger2.Conferencing.Warn(WCManager.Tag + "::ReleaseAsync", "ignoring release, devices not acquired");
            }
        }

        /// <summary>
        /// Starts the adapter streams named by the acquired bitmap. A missing adapter and a false
        /// result both produce the same STARTDEVICE error.
        /// </summary>
        private void StartDeviceAsync(List<PeripheralConferenceDevice> peripherals, int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StartDeviceAsync", null, "msgID", msgID);
            if (this._avAdapter == null || !this._avAdapter.StartStream(this._startInfo.PeripheralsOnDevice))
                this.SendErrorEvt(PeripheralOp.STARTDEVICE, msgID, "failed to start stream");
            else this.SendSuccessEvt(PeripheralOp.STARTDEVICE, msgID);
        }
        
        /// <summary>
        /// Stops the adapter streams named by the acquired bitmap. A missing adapter and a false
        /// result both produce the same STOPDEVICE error.
        /// </summary>
        private void StopDeviceAsync(List<PeripheralConferenceDevice> peripherals, int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StopDeviceAsync", null, "msgID", msgID);
            if (this._avAdapter == null || !this._avAdapter.StopStream(this._startInfo.PeripheralsOnDevice))
                this.SendErrorEvt(PeripheralOp.STOPDEVICE, msgID, "failed to stop stream");
            else this.SendSuccessEvt(PeripheralOp.STOPDEVICE, msgID);
        }

        /// <summary>
        /// Asks the service to connect HID devices. The outcome arrives through
        /// OnHIDConnectCompleted or OnHIDConnectErrored with this msgID.
        /// </summary>
        private void StartHIDAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StartHIDAsync", null, "msgID", msgID);
            if (this._canvasService == null)
            {
                this.SendErrorEvt(PeripheralOp.STARTHID, msgID, "Invalid canvas service");
            }
            else
            {
                this._canvasService.Peripheral_HIDConnect(msgID,
                    (s, r) => this.OnHIDConnectCompleted(msgID, r),
                    (s, c, m) => this.OnHIDConnectErrored(msgID, c, m));
            }
        }
        
        /// <summary>
        /// Asks the service to disconnect HID devices. The outcome arrives through
        /// OnHIDDisconnectCompleted or OnHIDDisconnectErrored with this msgID.
        /// </summary>
        private void StopHIDAsync(int msgID)
        {
            Logger2.Conferencing.Info(WCManager.Tag + "::StopHIDAsync", null, "msgID", msgID);
            if (this._canvasService == null)
            {
                this.SendErrorEvt(PeripheralOp.STOPHID, msgID, "Invalid canvas service");
            }
            else
            {
                this._canvasService.Peripheral_HIDDisconnect(msgID,
                    (s, r) => this.OnHIDDisconnectCompleted(msgID, r),
                    (s, c, m) => this.OnHIDDisconnectErrored(msgID, c, m));
            }
        }
        #endregion

        #region NOTIFICATIONS TO THE APPLICATION (ERROR, SUCCESS, EVENT, ETC.)

        /// <summary>
        /// A reply with a non-OK code is treated as a failure, using PeripheralBusy as the code and
        /// the reply's message. Through OnRegisterErrored, this also detaches and drops the
        /// service.
        /// </summary>
        private void OnRegisterCompleted(int msgID, CanvasPeripheralRegisterInfo info)
        {
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnRegisterCompleted", null, "msgID", msgID, "errCode", info.Code);
                this.OnRegisterErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else this.SendSuccessEvt(PeripheralOp.REGISTER, msgID);
        }

        /// <summary>
        /// Undoes RegisterAsync by detaching the status handler and dropping the service before
        /// reporting. Later operations then find no service and fail with Invalid canvas service.
        /// </summary>
        private void OnRegisterErrored(int msgID, ErrorCode code, string message)
        {
            Logger2.Conferencing.Error(WCManager.Tag + "::OnRegisterErrored", null, "msgID", msgID, "errCode", code, "message", message);
            this._canvasService.PeripheralStatusChanged -= OnPeripheralStatusChanged;
            this._canvasService = null;
            this.SendErrorEvt(PeripheralOp.REGISTER, msgID, message);
        }
        /// <summary>
        /// On success the service is detached and dropped just as on the error path. A non-OK code
        /// goes through OnUnRegisterErrored, so the service is dropped in both cases.
        /// </summary>
        private void OnUnRegisterCompleted(int msgID, PeripheralTransactionResult info)
        {
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnUnRegisterCompleted", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
                this.OnUnRegisterErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else
            {
                this._canvasService.PeripheralStatusChanged -= OnPeripheralStatusChanged;
                this._canvasService = null;
                this.SendSuccessEvt(PeripheralOp.UNREGISTER, msgID);
            }
        }

        private void OnUnRegisterErrored(int msgID, ErrorCode code, string message)
        {
            Logger2.Conferencing.Error(WCManager.Tag + "::OnUnRegisterErrored", null, "msgID", msgID, "errCode", code, "message", message);
            this._canvasService.PeripheralStatusChanged -= OnPeripheralStatusChanged;
            this._canvasService = null;
            this.SendErrorEvt(PeripheralOp.UNREGISTER, msgID, message);
        }

        /// <summary>
        /// HID results change no local state. A non-OK code maps to PeripheralBusy and a STARTHID
        /// error carrying the reply message.
        /// </summary>
        private void OnHIDConnectCompleted(int msgID, PeripheralTransactionResult info)
        {
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnHIDConnectCompleted", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
                this.OnHIDConnectErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else this.SendSuccessEvt(PeripheralOp.STARTHID, msgID);
        }

        private void OnHIDConnectErrored(int msgID, ErrorCode code, string message)
        {
            Logger2.Conferencing.Error(WCManager.Tag + "::OnHIDConnectErrored", null, "msgID", msgID, "errCode", code, "message", message);
            this.SendErrorEvt(PeripheralOp.STARTHID, msgID, message);
        }

        /// <summary>
        /// Same mapping as HID connect, but reported under STOPHID.
        /// </summary>
        private void OnHIDDisconnectCompleted(int msgID, PeripheralTransactionResult info)
        {
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnHIDDisconnectCompleted", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
                this.OnHIDDisconnectErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else  this.SendSuccessEvt(PeripheralOp.STOPHID, msgID);
        }

        private void OnHIDDisconnectErrored(int msgID, ErrorCode code, string message)
        {
            Logger2.Conferencing.Error(WCManager.Tag + "::OnHIDDisconnectErrored", null, "msgID", msgID, "errCode", code, "message", message);
            this.SendErrorEvt(PeripheralOp.STOPHID, msgID, message);
        }
        
        /// <summary>
        /// Clears _isAcquired first so that it stays false on every failure path; only a successful
        /// adapter connect sets it. The adapter receives the service URL and certificate, the
        /// acquired bitmap, the snapshot formats and the runtime settings.
        /// </summary>
        private void OnAcquireCompleted(int msgID, CanvasPeripheralConnectResult info, WCRuntimeSettings settings)
        {
            _isAcquired = false;
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnAcquireCompleted", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
                this.OnAcquireErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else
            {
                // Empty format lists are passed to Connect as null arrays rather than as empty
                // ones.
                AVAdapter.CrestronStreamer.AudioInfo[] audio = 
                    this._lastStatus.LastAudioList.Count == 0 ? null : this._lastStatus.LastAudioList.ToArray();
                AVAdapter.CrestronStreamer.VideoInfo[] video = 
                    this._lastStatus.LastVideoList.Count == 0 ? null : this._lastStatus.LastVideoList.ToArray();
                // If the local connect fails, the service already holds the devices. They are
                // released again, and the acquire is reported as failed once that release
                // finishes.
                if (!this._avAdapter.Connect(info.URL, info.Certificate, this._startInfo.PeripheralsOnDevice, video, audio, settings))
                {
                    Logger2.Conferencing.Error(WCManager.Tag + "::OnAcquireCompleted", "stream connect() failed");
                    // Marks a rollback so that OnReleaseCompleted and OnReleaseErrored turn the
                    // release outcome into an ACQUIRE error. Without it, the application would
                    // receive a RELEASE event it never requested.
                    this._recoveryState = PeripheralOp.ACQUIRE;
                    // The release uses a new service ID, but the callbacks capture the acquire
                    // msgID, so the final ACQUIRE error carries the ID the application was given.
                    // For example, acquire 12 fails to connect, the release goes out as 13, and
                    // the application gets an ACQUIRE error for 12.
                    int releaseMsgID = GenerateMsgID();
                    this._canvasService.Peripheral_ReleaseDevices(releaseMsgID,
                        (s, r) => this.OnReleaseCompleted(msgID, r),
                        (s, c, m) => this.OnReleaseErrored(msgID, c, m));
                    return;
                }
                this._isAcquired = true;
                this.SendSuccessEvt(PeripheralOp.ACQUIRE, msgID);
            }
        }
        
        /// <summary>
        /// Every acquire failure ends here, including rollbacks after a failed stream connect.
        /// </summary>
        private void OnAcquireErrored(int msgID, ErrorCode code, string message)
        {
            this._isAcquired = false;
            Logger2.Conferencing.Error(WCManager.Tag + "::OnAcquireErrored", null, "msgID", msgID, "errCode", code, "message", message);
            this.SendErrorEvt(PeripheralOp.ACQUIRE, msgID, message);
        }

        /// <summary>
        /// Checks the rollback flag before the reply code. During a rollback, the release result is
        /// ignored and the flag returns to IDLE before the ACQUIRE error is sent, so a later real
        /// release reports normally.
        /// </summary>
        private void OnReleaseCompleted(int msgID, PeripheralTransactionResult info)
        {
            if (this._recoveryState == PeripheralOp.ACQUIRE)
            {
                this._recoveryState = PeripheralOp.IDLE;
                this.OnAcquireErrored(msgID, ErrorCode.PeripheralBusy, "stream connect failed");
            }
            else if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnReleaseCompleted", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
                this.OnReleaseErrored(msgID, ErrorCode.PeripheralBusy, info.Message);
            }
            else this.SendSuccessEvt(PeripheralOp.RELEASE, msgID);
        }

        /// <summary>
        /// Mirrors the rollback handling in OnReleaseCompleted, so a failed rollback release still
        /// yields a single ACQUIRE error rather than a RELEASE error.
        /// </summary>
        private void OnReleaseErrored(int msgID, ErrorCode code, string message)
        {
            if (this._recoveryState == PeripheralOp.ACQUIRE)
            {
                this._recoveryState = PeripheralOp.IDLE;
                this.OnAcquireErrored(msgID, ErrorCode.PeripheralBusy, "stream connect failed");
            }
            else
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnReleaseErrored", null, "msgID", msgID, "errCode", code, "message", message);
                this.SendErrorEvt(PeripheralOp.RELEASE, msgID, message);
            }
        }

        /// <summary>
        /// Handles the result of the release made during a host restart. It only clears _isAcquired
        /// and logs, leaving start info and application events untouched.
        /// </summary>
        private void OnReleaseCompleted_PHRestart(int msgID, PeripheralTransactionResult info)
        {
            this._isAcquired = false;
            if (info.Code != WCTransactionResult.OK)
            {
                Logger2.Conferencing.Error(WCManager.Tag + "::OnReleaseCompleted_PHRestart", null,
                    "msgID", msgID, "errCode", info.Code, "message", info.Message);
            }
            else Logger2.Conferencing.Info(WCManager.Tag + "::OnReleaseCompleted_PHRestart", "completed");
        }

        private void OnReleaseErrored_PHRestart(int msgID, ErrorCode code, string message)
        {
            this._isAcquired = false;
            Logger2.Conferencing.Error(WCManager.Tag + "::OnReleaseErrored_PHRestart", null, "msgID", msgID, "errCode", code, "message", message);
        }

        /// <summary>
        /// Carries -1 as the message ID, which GenerateMsgID never issues, so it cannot collide
        /// with a request's ID.
        /// </summary>
        private void _avAdapter_Event_ForcedPeripheralHostRestart_Start()
        {
            this.SendSuccessEvt(PeripheralOp.PERIPHERALHOST_RESTARTING, -1);
        }

        /// <summary>
        /// Runs ReleaseAsync synchronously on the thread that raised the event and in restart mode,
        /// so no RELEASE event reaches the application.
        /// </summary>
        private void _avAdapter_Event_ForcedPeripheralHostRestart_AttemptRelease()
        {
            Logger2.Conferencing.Info(Tag, "_avAdapter_Event_ForcedPeripheralHostRestart_AttemptRelease()");
            this.ReleaseAsync(null, -1, true);
        }

        /// <summary>
        /// Maps the restart outcome to a PERIPHERALHOST_RESTARTED success or error event with ID
        /// -1.
        /// </summary>
        private void _avAdapter_Event_ForcedPeripheralHostRestart_Stop(bool sucessful)
        {
            if(sucessful)
                this.SendSuccessEvt(PeripheralOp.PERIPHERALHOST_RESTARTED, -1);
            else this.SendErrorEvt(PeripheralOp.PERIPHERALHOST_RESTARTED, -1, "unable to restart peripheralhost");
        }

        /// <summary>
        /// Ignores null updates and updates whose state is invalid, keeping the previous snapshot.
        /// Otherwise it rebuilds the snapshot, recomputes PeripheralsChanged, and then raises the
        /// device, HID and state events outside the lock.
        /// </summary>
        private void OnPeripheralStatusChanged(PeripheralStatusChangedEventArgs status)
        {
            Logger2.Conferencing.Info(WCManager.Tag, "OnPeripheralStatusChanged()");
            if (status == null || status.conferencingStatus.StateEnum == PeripheralConferenceStatus.PeripheralDeviceState.invalid)
                return;

            // Rebuilt under the start-info lock, so PlugAvDrivers never reads a half-filled snapshot.
            lock (this._startInfoLock)
            {
                _lastStatus.ClearAll();

                // The ?. operator turns a null list into a null count, and null > 0 is false, so a
                // missing list is skipped just like an empty one.
                if (status.audioFormats?.Count > 0)
                {
                    foreach (var audioFormat in status.audioFormats)
                    {
                        // Formats rejected by AudioInfoIsOK are dropped. Each accepted format is
                        // copied field by field into the adapter's audio info type, which Connect
                        // and PlugAvDrivers consume.
                        if (this._lastStatus.AudioInfoIsOK(audioFormat))
                        {
                            AVAdapter.CrestronStreamer.AudioInfo ai = new AVAdapter.CrestronStreamer.AudioInfo();
                            ai.ChannelCount = audioFormat.Channels;
                            ai.SampleFormat = audioFormat.Format;
                            ai.SampleRate = audioFormat.SampleRate;
                            _lastStatus.LastAudioList.Add(ai);
                        }
                    }
                }

                if (status.videoFormats?.Count > 0)
                {
                    foreach (var videoFormat in status.videoFormats)
                    {
                        // Formats rejected by VideoInfoIsOK are dropped. Each accepted format is
                        // copied into the adapter's video info type.
                        if (this._lastStatus.VideoInfoIsOK(videoFormat))
                        {
                            AVAdapter.CrestronStreamer.VideoInfo vi = new AVAdapter.CrestronStreamer.VideoInfo();
                            vi.FramesPerSecond = videoFormat.Fps;
                            vi.VHeight = videoFormat.Height;
                            vi.VWidth = videoFormat.Width;
                            _lastStatus.LastVideoList.Add(vi);
                        }
                    }
                }

                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "counts", "Audio", _lastStatus.LastAudioList.Count, "Video", _lastStatus.LastVideoList.Count, "Devices", status.devices.Count);


                // Devices are sorted by type. Audio, video and audiovideo devices go to
                // LastAVDevices and set the matching Has flags, while HID devices go to
                // LastHIDDevices. InDeviceList, called with true for the AV types and false for
                // HID, rejects duplicates, which are only logged.
                foreach (var dev in status.devices)
                {
                    switch (dev.DTypeEnum)
                    {
                        case PeripheralConferenceDevice.PeripheralDeviceType.audio:
                            if (!_lastStatus.InDeviceList(true, dev))
                            {
                                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "added audio device", "device", dev.ToString());
                                _lastStatus.LastAVDevices.Add(dev);
                                _lastStatus.LastState.HasAudio = true;
                            }
                            else Logger2.Conferencing.Warn(WCManager.Tag + "::OnPeripheralStatusChanged", "duplicate audio device", "device", dev.ToString());
                            break;
                        case PeripheralConferenceDevice.PeripheralDeviceType.video:
                            if (!_lastStatus.InDeviceList(true, dev))
                            {
                                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "added video device", "device", dev.ToString());
                                _lastStatus.LastAVDevices.Add(dev);
                                _lastStatus.LastState.HasVideo = true;
                            }
                            else 
                                Logger2.Conferencing.Warn(WCManager.Tag + "::OnPeripheralStatusChanged", "duplicate video device", "device", dev.ToString());
                            break;
                        case PeripheralConferenceDevice.PeripheralDeviceType.audiovideo:
                            if (!_lastStatus.InDeviceList(true, dev))
                            {
                                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "added audiovideo device", "device", dev.ToString());
                                _lastStatus.LastAVDevices.Add(dev);
                                _lastStatus.LastState.HasAudio = true;
                                _lastStatus.LastState.HasVideo = true;
                            }
                            else Logger2.Conferencing.Warn(WCManager.Tag + "::OnPeripheralStatusChanged", "duplicate audiovideo device", "device", dev.ToString());
                            break;
                        case PeripheralConferenceDevice.PeripheralDeviceType.hid:
                            if (!_lastStatus.InDeviceList(false, dev))
                            {
                                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "added hid device", "device", dev.ToString());
                                _lastStatus.LastHIDDevices.Add(dev);
                                _lastStatus.LastState.HasHID = true;
                            }
                            else Logger2.Conferencing.Warn(WCManager.Tag + "::OnPeripheralStatusChanged", "duplicate HID device", "device", dev.ToString());
                            break;
                        default:
                            Logger2.Conferencing.Warn(WCManager.Tag + "::OnPeripheralStatusChanged", "ignoring unknown device", "device", dev.ToString());
                            break;
                    }
                }

                // A listed device alone does not make audio usable: with no accepted audio format,
                // HasAudio is forced false. This keeps HasAudio implying at least one
                // LastAudioList entry, which PlugAvDrivers relies on.
                if (_lastStatus.LastAudioList.Count == 0)
                {
                    Logger2.Conferencing.Error(WCManager.Tag + "::OnPeripheralStatusChanged", "No audio formats detected, setting HasAudio false");
                    _lastStatus.LastState.HasAudio = false;
                }
                if (_lastStatus.LastVideoList.Count == 0)
                {
                    Logger2.Conferencing.Error(WCManager.Tag + "::OnPeripheralStatusChanged", "No video formats detected, setting HasVideo false");
                    _lastStatus.LastState.HasVideo = false;
                }
                // Availability follows a precedence. A block wins and records its own reason;
                // otherwise a disconnected client records RESTART; otherwise an available state
                // sets the flag true. Any other state leaves WCIsAvailable unwritten here.
                if (status.conferencingStatus.PeripheralBlocked)
                {
                    Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "setting peripheral blocked",
                        "WCUnavailableReason", status.conferencingStatus.BlockEnum);
                    this._lastStatus.LastState.WCIsAvailable = false;
                    this._lastStatus.LastState.WCUnavailableReason = status.conferencingStatus.BlockEnum;
                }
                else if (!status.conferencingStatus.ClientConnected)
                {
                    Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "WC streaming needs restart if already running",
                        "WCUnavailableReason", PeripheralConferenceStatus.PeripheralBlockEnum.RESTART);
                    this._lastStatus.LastState.WCIsAvailable = false;
                    this._lastStatus.LastState.WCUnavailableReason = PeripheralConferenceStatus.PeripheralBlockEnum.RESTART;
                }
                else if (status.conferencingStatus.StateEnum == PeripheralConferenceStatus.PeripheralDeviceState.available)
                {
                    _lastStatus.LastState.WCIsAvailable = true;
                }

                this._lastStatus.LastState.UUID = status.conferencingStatus.User.UUID;
            }
            
            // A second, separate lock section compares the new snapshot with what the current
            // acquire started with.
            lock (this._startInfoLock)
            {
                this._lastStatus.LastState.PeripheralsChanged = false;
                // Because && binds tighter than ||, the positive-bitmap test guards only the audio
                // half. The flag is set when started audio is now missing with a bitmap above 0,
                // or when started video is now missing. For example, acquiring both (7) and then
                // receiving an update without video formats sets it. After a release, Reset clears
                // both started flags, so nothing is flagged.
                if ((this._startInfo.PeripheralsOnDevice > 0 && 
                    !this._lastStatus.LastState.HasAudio && this._startInfo.HasAudio) ||
                    !this._lastStatus.LastState.HasVideo && this._startInfo.HasVideo)
                {
                    this._lastStatus.LastState.PeripheralsChanged = true;
                }
                Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", null, "PeripheralsChanged", this._lastStatus.LastState.PeripheralsChanged);
            }

            Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "updating AV devices", "count", this._lastStatus.LastAVDevices.Count);
            // Raised after the lock is released, so handler work does not hold up other threads
            // waiting on _startInfoLock.
            this.Event_PeripheralDevices?.Invoke(this._lastStatus.LastAVDevices);

            Logger2.Conferencing.Info(WCManager.Tag + "::OnPeripheralStatusChanged", "updating HID devices", "count", this._lastStatus.LastHIDDevices.Count);
            this.Event_PeripheralHID?.Invoke(_lastStatus.LastHIDDevices);
            this.Event_ConferencingStatus?.Invoke(this._lastStatus.LastState);
        }

        /// <summary>
        /// Forwards adapter toasts unchanged; it is attached only while an adapter started by
        /// StartGStreamerAsync is running.
        /// </summary>
        private void _avAdapter_Toast_Event(ToastEventType type)
        {
            Logger2.Conferencing.Info(Tag + "::_avAdapter_Toast_Event", null, "Type", type.ToString());
            this.ToastEvent?.Invoke(type);
        }
        #endregion
    }
}
