/*
 * Presents the stored application settings to a settings screen as bindable properties, and writes
 * the user's edits back into the one shared Settings object taken from the container. Activation
 * calls Reload, which copies each stored value into a local field while _isReloading is set, so
 * the change handlers only raise notifications and do not write the same values back. Outside
 * reload, a setter goes through UpdateProperty into a handler that writes the new value into
 * Settings and notifies the bound property. Changes that Settings raises come back through
 * OnCurrentSettingsChanged, which relays the name and refreshes derived text such as QualityView
 * or the on/off labels. The language list is built on the UI dispatcher from the cultures that
 * have their own resources, and GoBack saves Settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.Properties;
using Settings = zalbera.app.Settings.Settings;
using zalbera.utilities;
using zalbera.utilities.controls;

namespace zalbera.ViewModels
{
    /// <summary>
    /// Exported so the composition container can supply this view model.
    /// </summary>
    [Export]
    public class SettingsViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Passed as the first argument to every Log call in this class, so all of its log lines
        /// carry the same tag whichever method wrote them.
        /// </summary>
        private const string Tag = "SettingsViewModel";
        /// <summary>
        /// The TXT record key whose value carries the Windows update location.
        /// </summary>
        public const string DnsTxtAttributeUpdatePath = "update_path_win";
        /// <summary>
        /// Ends with a dot so that the machine's DNS domain can be appended directly.
        /// </summary>
        private const string ZalbeRaUpdateService = "_crestron_zalbera.";
        /// <summary>
        /// Being a public field rather than a property, it is read from the resources once, when
        /// the instance is created. It has no setter logic, so no change notification is ever
        /// raised for it.
        /// </summary>
        public string EnableVirtualSpeakerView = Resources.AM22_settings_enable_virtual_speaker;
        /// <summary>
        /// Assigned once in the constructor and never replaced. The change handlers write into it,
        /// Reload reads from it, and most on/off View properties read their flag straight from it
        /// rather than from the local fields.
        /// </summary>
        private readonly Settings _current;
        private Settings _saved;
        /// <summary>
        /// Built by InitializeCultures on the dispatcher and null until then. GetSettingsCulture
        /// returns null while it is null, so any culture selection made before the list exists has
        /// nothing to match.
        /// </summary>
        private BindableUiCollectionEx<CultureViewModel> _supportedCultures;
        /// <summary>
        /// Sorted view over the culture list, assigned at the end of InitializeCultures right after
        /// the list itself.
        /// </summary>
        private ListCollectionView _supportedCulturesView;
        /// <summary>
        /// True only from the start of Reload until its finally block.
        /// </summary>
        private bool _isReloading;
        private int _maxMonitorsSupported;
        private ExtendedDisplayPosition _extendedDisplayPos;
        private string _roomListPath;
        private Settings.ModeType _mode;
        private string _inputPath;
        private string _updatePath;
        private bool _restoreLocalSpeaker;
        private bool _autoUpdate;
        private bool _forceFullUpdate;
        private bool _enableVirtualSpeaker;
        private bool _enableVirtualDisplay;
        private bool _enableForceCrestronAudioDrivert;
        private bool _enableKeyboardShortcut;
        private bool _isRealTime;
        private Settings.UserLockedOptions _userLockedOption;
        private double _quality;
        private double _qualityMaxLevel;
        private double _qualityMinLevel;
        private double _qualityStep;
        private double _bitrateMaxLevel;
        private double _bitrateMinLevel;
        private double _fps;
        private double _fpsMaxLevel;
        private double _fpsMinLevel;
        private double _fpsStep;
        private bool _isAutoDiscoveryEnabled;
        private bool _isShowConnectDialogOnStartupEnabled;
        /// <summary>
        /// Can hold null as well as a number. The handler passes it unchanged into
        /// SessionDelegationOption, and Reload copies that stored value back in.
        /// </summary>
        private int? _persistentSessionDelegation;
        private string _initialInstallSetupVal;
        private bool _isShowAgreementDialog;
        private bool _showPreferredCodec;
        private VideoCodec _preferredCodec;
        private bool _showResponseTime;
        private bool _enableUpdate;
        private bool _isWcSupported;
        private bool _isGlobalizationSupported;
        private CultureViewModel _selectedCulture;
        private Log.MessageType _logging;
        private bool _enableCrashMonitor;
        private string _crashMonitorArgs;
        /// <summary>
        /// SecurityProtocolType is a flags enumeration from System.Net, so one value can combine
        /// several protocol bits. It is copied to and from Settings as a whole, without being split
        /// or checked here.
        /// </summary>
        private SecurityProtocolType _securityProtocols;
        private bool _enableSecurityPolicies;
        private bool _encryptProbeRequest;
        private bool _encryptMessageChannel;
        private bool _validateTrustedCertificate;
        private bool _showOutlineBorder;
        private TimeSpan _discoverScanTime;
        private int _discoverRetry;
        private bool _gstTracing;
        private bool _gstTraceLogging;
        private bool _gstPipelineDiagram;
        private bool _gstFramerateTracer;
        private double _gstFramerateTracerRate;
        private double _gstFramerateTracerRateMaxLevel;
        private double _gstFramerateTracerRateMinLevel;
        private double _gstFramerateTracerRateStep;
        private bool _gstBitrateTracer;
        private double _gstBitrateTracerRate;
        private double _gstBitrateTracerRateMaxLevel;
        private double _gstBitrateTracerRateMinLevel;
        private double _gstBitrateTracerRateStep;
        private bool _gstInterlatencyTracer;
        private bool _gstProctimeTracer;
        private bool _gstScheduleTimeTracer;
        private bool _gstQueueLevelTracer;
        private bool _gstBufferTracer;

        /// <summary>
        /// The view model works on the single shared Settings instance from the container and
        /// listens to its changes for as long as it lives.
        /// </summary>
        public SettingsViewModel()
        {
            _current = IoC.Get<Settings>();
            // Subscribed once here. Any PropertyChanged that Settings raises, including one caused
            // by this view model's own handlers, passes through OnCurrentSettingsChanged.
            _current.PropertyChanged += OnCurrentSettingsChanged;
        }

        /// <summary>
        /// Defers building the culture list to the UI dispatcher at Render priority. Dispatcher
        /// must be assigned before this is called, because the queued call uses it from a pool
        /// thread.
        /// </summary>
        internal void LoadCultures()
        {
            // BeginInvoke only queues the work and returns, so the pool task ends at once.
            // InitializeCultures later runs on the thread that owns Dispatcher, not on the pool
            // thread.
            Task.Run(() => Dispatcher.BeginInvoke(new Action(InitializeCultures), DispatcherPriority.Render));
        }

        /// <summary>
        /// Settings are reloaded before base activation so that bindings see the stored values. The
        /// publish then tells the shell a menu action is in progress.
        /// </summary>
        protected override void OnActivate()
        {
            Log.Info(Tag, "Settings.OnActivate");
            // Reload runs on every activation, so values that changed in Settings while the screen
            // was away are copied into the local fields again before the view shows them.
            Reload();
            base.OnActivate();
            // The second argument is null, so the event carries only the action type.
            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction, null));
        }

        /// <summary>
        /// Only logs and defers to the base class. Saving is not done here; in this class, GoBack
        /// is the path that calls Save.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            Log.Info(Tag, "Settings.OnDeactivate  close= {0}", close);
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Not assigned anywhere in this class. It is read inside the task queued by LoadCultures,
        /// not when LoadCultures is called.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// The label properties below read a resource string on each access and have no setter, so
        /// nothing in this class raises a change notification for them.
        /// </summary>
        public string AutoDiscoveryLabel
        {
            get { return Resources.settings_auto_discovery; }
        }

        public string UserLockScreenLabel
        {
            get { return Resources.settings_when_user_locks_the_screen; }
        }

        public string ShowConnectionDialogLabel
        {
            get { return Resources.settings_show_connection_dialog_on_startup; }
        }

        public string VideoCodecLabel
        {
            get { return Resources.settings_video_codec; }
        }

        public string LatencyModeLabel
        {
            get { return Resources.settings_latency_mode; }
        }

        public string QualityLabel
        {
            get { return Resources.settings_quality; }
        }

        public string BitrateLabel
        {
            get { return Resources.settings_bitrate; }
        }

        public string MaxFpsLabel
        {
            get { return Resources.settings_max_fps; }
        }

        public string LanguageSelectLabel
        {
            get { return Resources.settings_language_select_label; }
        }

        public string EncryptProbeRequestLabel
        {
            get { return Resources.settings_encrypt_probe_request_label; }
        }

        public string EncryptMessageChannelLabel
        {
            get { return Resources.settings_encrypt_message_channel_label; }
        }

        public string ValidateTrustedCertificateLabel
        {
            get { return Resources.settings_validate_certificate; }
        }

        public string OutlineBorderLabel
        {
            get { return Resources.settings_outline_border; }
        }

        public string GstTracingLabel
        {
            get { return Resources.settings_tracing_label; }
        }

        public string GstTraceLoggingLabel
        {
            get { return Resources.settings_trace_logging_label; }
        }

        public string GstTracePipelineLabel
        {
            get { return Resources.settings_trace_pipeline_diagram_label; }
        }

        public string GstFramerateTracerLabel
        {
            get { return Resources.settings_framerate_tracer_label; }
        }

        public string GstFramerateTracerRateLabel
        {
            get { return Resources.settings_framerate_tracer_rate_label; }
        }

        public string GstBitrateTracerLabel
        {
            get { return Resources.settings_bitrate_tracer_label; }
        }

        public string GstBitrateTracerRateLabel
        {
            get { return Resources.settings_bitrate_tracer_rate_label; }
        }

        public string GstInterlatencyTracerLabel
        {
            get { return Resources.settings_interlatency_tracer_label; }
        }

        public string GstProctimeTracerLabel
        {
            get { return Resources.settings_proctime_tracer_label; }
        }

        public string GstScheduleTimeTracerLabel
        {
            get { return Resources.settings_schedule_time_tracer_label; }
        }

        public string GstQueueLevelTracerLabel
        {
            get { return Resources.settings_queue_level_tracer_label; }
        }

        public string GstBufferLevelTracerLabel
        {
            get { return Resources.settings_buffer_tracer_label; }
        }

        public bool IsDeveloperMode
        {
            // Compares against the stored mode, not the local copy, so it follows Settings
            // directly.
            get { return _current.Mode == Settings.ModeType.Developer; }
        }

        #region Properties

        /// <summary>
        /// Like the other editable properties here, the setter goes through UpdateProperty with a
        /// handler that takes two values of the property type. The handlers use only the second,
        /// the new value, when writing to Settings.
        /// </summary>
        public int MaxMonitorsSupported
        {
            get
            {
                return _maxMonitorsSupported;
            }
            set
            {
                UpdateProperty(ref _maxMonitorsSupported, value, OnMaxMonitorsSupportedChanged);
            }
        }

        /// <summary>
        /// Every change handler follows the same pattern. It writes to Settings only outside
        /// Reload, and it always raises the change notification for the bound property.
        /// </summary>
        private void OnMaxMonitorsSupportedChanged(int arg1, int arg2)
        {
            if (!_isReloading)
            {
                // If Settings raises PropertyChanged for this write, OnCurrentSettingsChanged
                // relays it again under the same name.
                _current.MaxMonitorsSupported = arg2;
            }

            // Raised even during reload, so bindings pick up the values that Reload copies in and
            // not only the user's own edits.
            NotifyOfPropertyChange(() => MaxMonitorsSupported);
        }

        public ExtendedDisplayPosition ExtendedDisplayPos
        {
            get
            {
                return _extendedDisplayPos;
            }
            set
            {
                UpdateProperty(ref _extendedDisplayPos, value, OnExtendedDisplayPosChanged);
            }
        }

        /// <summary>
        /// The handler updates Settings only. In this class, DisplayManager receives the position
        /// only in Reload, not when the user changes it here.
        /// </summary>
        private void OnExtendedDisplayPosChanged(ExtendedDisplayPosition arg1, ExtendedDisplayPosition arg2)
        {
            if (!_isReloading)
            {
                _current.ExtendedDisplayPos = arg2;
            }

            NotifyOfPropertyChange(() => ExtendedDisplayPos);
        }

        public string RoomListPath
        {
            get
            {
                return _roomListPath;
            }
            set
            {
                UpdateProperty(ref _roomListPath, value, OnRoomListPathChanged);
            }
        }

        /// <summary>
        /// Reload fills this property from _current.GetRoomListPath(), while this handler writes to
        /// the RoomListPath property of Settings. The two are different members of Settings.
        /// </summary>
        private void OnRoomListPathChanged(string arg1, string arg2)
        {
            if (!_isReloading)
            {
                _current.RoomListPath = arg2;
            }

            NotifyOfPropertyChange(() => RoomListPath);
        }


        /// <summary>
        /// Mode also feeds IsReleaseMode, IsNonReleaseMode and IsDeveloperMode, which read the
        /// stored mode, and EnableSecuritySettings, which reads this local value.
        /// </summary>
        public Settings.ModeType Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                UpdateProperty(ref _mode, value, OnModeChanged);
            }
        }

        private void OnModeChanged(Settings.ModeType arg1, Settings.ModeType arg2)
        {
            if (!_isReloading)
            {
                _current.Mode = arg2;
            }

            NotifyOfPropertyChange(() => Mode);
        }

        /// <summary>
        /// Also reads the stored mode, which is why changes to Mode refresh it through
        /// OnCurrentSettingsChanged.
        /// </summary>
        public bool IsReleaseMode
        {
            get { return _current.Mode == Settings.ModeType.Released; }
        }

        /// <summary>
        /// Refreshed together with IsReleaseMode in OnCurrentSettingsChanged whenever Settings
        /// reports Mode, Quality or a bitrate bound.
        /// </summary>
        public bool IsNonReleaseMode
        {
            get { return !IsReleaseMode; }
        }

        public string InputPath
        {
            get
            {
                return _inputPath;
            }
            set
            {
                UpdateProperty(ref _inputPath, value, OnInputPathChanged);
            }
        }

        private void OnInputPathChanged(string arg1, string arg2)
        {
            if (!_isReloading)
            {
                _current.InputPath = arg2;
            }

            NotifyOfPropertyChange(() => InputPath);
        }

        public string UpdatePath
        {
            get
            {
                return _updatePath;
            }
            set
            {
                UpdateProperty(ref _updatePath, value, OnUpdatePathChanged);
            }
        }

        private void OnUpdatePathChanged(string arg1, string arg2)
        {
            if (!_isReloading)
            {
                _current.UpdatePath = arg2;
            }

            NotifyOfPropertyChange(() => UpdatePath);
        }

        public bool RestoreLocalSpeaker
        {
            get
            {
                return _restoreLocalSpeaker;
            }
            set
            {
                UpdateProperty(ref _restoreLocalSpeaker, value, OnRestoreLocalSpeakerChanged);
            }
        }

        private void OnRestoreLocalSpeakerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.RestoreLocalSpeaker = arg2;
            }

            NotifyOfPropertyChange(() => RestoreLocalSpeaker);
        }

        public bool AutoUpdate
        {
            get
            {
                return _autoUpdate;
            }
            set
            {
                UpdateProperty(ref _autoUpdate, value, OnAutoUpdatedChanged);
            }
        }

        private void OnAutoUpdatedChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.AutoUpdate = arg2;
            }

            NotifyOfPropertyChange(() => AutoUpdate);
        }

        /// <summary>
        /// Like the other on/off View properties, this reads the stored flag, not the local field.
        /// It is refreshed when OnCurrentSettingsChanged sees AutoUpdate, not by the local handler.
        /// </summary>
        public string AutoUpdateView
        {
            get { return _current.AutoUpdate ? Resources.settings_on : Resources.settings_off; }
        }

        public bool ForceFullUpdate
        {
            get
            {
                return _forceFullUpdate;
            }
            set
            {
                UpdateProperty(ref _forceFullUpdate, value, OnForceFullUpdateChanged);
            }
        }

        public bool EnableVirtualSpeaker
        {
            get
            {
                return _enableVirtualSpeaker;
            }
            set
            {
                UpdateProperty(ref _enableVirtualSpeaker, value, OnEnableVirtualSpeakerChanged);
            }
        }

        /// <summary>
        /// Reads false whenever the shell reports no virtual display support in this version,
        /// regardless of the stored choice.
        /// </summary>
        public bool EnableVirtualDisplay
        {
            get
            {
                // The shell is resolved through IoC on every read, so the support check always
                // uses the shell's current answer.
                return _enableVirtualDisplay && IoC.Get<ShellViewModel>().IsVirtualDisplaySupportedInVersion;
            }
            set
            {
                UpdateProperty(ref _enableVirtualDisplay, value, OnEnableVirtualDisplayChanged);
            }
        }

        public bool EnableForceCrestronAudioDriver
        {
            // Each read refreshes the field from the stored setting, so the bound value follows
            // Settings even after the field has been set. The cast expects the stored value to be
            // non-null.
            get { return _enableForceCrestronAudioDrivert = (bool)_current.IsForceCrestronAudioDriverEnabled; }
            set
            {
                UpdateProperty(ref _enableForceCrestronAudioDrivert, value, OnEnableForceCrestronAudioDriver);
            }
        }

        /// <summary>
        /// Outside reload, this writes both the field and the stored flag. Reload never assigns
        /// this property, so the value shown on opening comes from the getter reading Settings.
        /// </summary>
        private void OnEnableForceCrestronAudioDriver(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _enableForceCrestronAudioDrivert = arg2;
                _current.IsForceCrestronAudioDriverEnabled = arg2;
            }

            NotifyOfPropertyChange(() => EnableForceCrestronAudioDriver);
        }

        public bool EnableKeyboardShortcut
        {
            // Reads true only when both the local field and the stored setting are true. The cast
            // expects the stored value to be non-null.
            get { return _enableKeyboardShortcut ? (bool)_current.IsKeyboardShortcutsEnabled : false; }
            set
            {
                UpdateProperty(ref _enableKeyboardShortcut, value, OnEnableKeyboardShortcutChanged);
            }
        }

        private void OnEnableKeyboardShortcutChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                // Both the field and the stored flag are set, because the getter returns true only
                // when both are true. For example, enabling sets both to true and the getter reads
                // true at once.
                _enableKeyboardShortcut = arg2;
                _current.IsKeyboardShortcutsEnabled = arg2;
            }

            NotifyOfPropertyChange(() => EnableKeyboardShortcut);
        }

        private void OnForceFullUpdateChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.ForceFullUpdate = arg2;
            }

            NotifyOfPropertyChange(() => ForceFullUpdate);
        }

        private void OnEnableVirtualSpeakerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EnableVirtualSpeaker = arg2;
            }

            NotifyOfPropertyChange(() => EnableVirtualSpeaker);
        }

        /// <summary>
        /// Outside reload, toggling the setting also activates or deactivates the virtual display
        /// on the shell immediately.
        /// </summary>
        private void OnEnableVirtualDisplayChanged(bool arg1, bool arg2)
        {
            // During reload, neither Settings nor the shell is touched, so opening the screen
            // never activates or deactivates the virtual display by itself.
            if (!_isReloading)
            {
                _current.EnableVirtualDisplay = arg2;
                _enableVirtualDisplay = arg2;
                if (_enableVirtualDisplay)
                {
                    IoC.Get<ShellViewModel>().ActivateVDisplay();
                }
                else
                {
                    IoC.Get<ShellViewModel>().DeActivateVDisplay();
                }
            }

            NotifyOfPropertyChange(() => EnableVirtualDisplay);
        }

        public bool IsRealtime
        {
            get
            {
                return _isRealTime;
            }
            set
            {
                UpdateProperty(ref _isRealTime, value, OnIsRealTimeChanged);
            }
        }

        private void OnIsRealTimeChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsRealtime = arg2;
            }

            NotifyOfPropertyChange(() => IsRealtime);
        }

        public string IsRealtimeView
        {
            get
            {
                // Picks one of two resource strings by the stored IsRealtime flag. It is refreshed
                // from OnCurrentSettingsChanged under IsRealtime.
                return _current.IsRealtime ? Resources.settings_latency_shortest : Resources.settings_latency_pre_buffer;
            }
        }

        public Settings.UserLockedOptions UserLockedOption
        {
            get
            {
                return _userLockedOption;
            }
            set
            {
                UpdateProperty(ref _userLockedOption, value, OnUserLockedOptionChanged);
            }
        }

        private void OnUserLockedOptionChanged(Settings.UserLockedOptions arg1, Settings.UserLockedOptions arg2)
        {
            if (!_isReloading)
            {
                _current.UserLockedOption = arg2;
            }

            NotifyOfPropertyChange(() => UserLockedOption);
        }

        /// <summary>
        /// Any option other than Pause or Stop is shown as "nothing".
        /// </summary>
        public string UserLockedView
        {
            get
            {
                // Reads the local option, but the only notification for this text is raised from
                // OnCurrentSettingsChanged under UserLockedOption, after the write has reached
                // Settings.
                switch (UserLockedOption)
                {
                    case Settings.UserLockedOptions.Pause: return Resources.settings_user_locked_view_pause;
                    case Settings.UserLockedOptions.Stop: return Resources.settings_user_locked_view_stop;
                }

                return Resources.settings_user_locked_view_nothing;
            }
        }

        /// <summary>
        /// A three-state mapping for a checkbox. Nothing maps to false, Stop maps to true, and
        /// Pause or any other value maps to null. The setter applies the reverse, so an
        /// indeterminate check state selects Pause.
        /// </summary>
        public bool? UserLockedToggle
        {
            get
            {
                bool? value = null;
                switch (UserLockedOption)
                {
                    case Settings.UserLockedOptions.Nothing:
                        value = false;
                        break;

                    case Settings.UserLockedOptions.Stop:
                        value = true;
                        break;
                }

                return value;
            }
            set
            {
                // A null check state is the indeterminate third state. It is handled first because
                // GetValueOrDefault would turn null into false and so store Nothing instead of
                // Pause.
                if (value == null)
                {
                    UserLockedOption = Settings.UserLockedOptions.Pause;
                    return;
                }

                // For example, a checked box (true) stores Stop and an unchecked box (false)
                // stores Nothing. The assignment goes through the UserLockedOption setter, so its
                // handler writes Settings as usual.
                UserLockedOption = value.GetValueOrDefault()
                    ? Settings.UserLockedOptions.Stop
                    : Settings.UserLockedOptions.Nothing;
            }
        }

        public double Quality
        {
            get
            {
                return _quality;
            }
            set
            {
                UpdateProperty(ref _quality, value, OnQualityChanged);
            }
        }

        private void OnQualityChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                // QualityView and BitrateView are not refreshed here. They are refreshed in
                // OnCurrentSettingsChanged when Settings reports Quality.
                _current.Quality = arg2;
            }

            NotifyOfPropertyChange(() => Quality);
        }

        /// <summary>
        /// Outside Released mode, the bitrate string is appended to the quality label. For example,
        /// Quality 75 shows as "&lt;label&gt; — 75, &lt;bitrate&gt;". The {1:0} format rounds the
        /// quality to a whole number.
        /// </summary>
        public string QualityView
        {
            get
            {
                string view = string.Format("{0} — {1:0}", Resources.settings_quality, Quality);
                if (!IsReleaseMode)
                {
                    view = view + ", " + BitrateView;
                }
                return view;
            }
        }

        public string BitrateView
        {
            get
            {
                // Maps the quality value to a bitrate using the ranges last passed to
                // UpdateBitrateConverter. The result is multiplied by 1000 before unit formatting,
                // so the text is only as current as those ranges.
                return BitrateConverter.ToStringUnits(Settings.BitrateConverter.ToBitrate(Quality) * 1000);
            }
        }

        public double QualityMaxLevel
        {
            get
            {
                return _qualityMaxLevel;
            }
            set
            {
                UpdateProperty(ref _qualityMaxLevel, value, OnQualityMaxLevelChanged);
            }
        }

        /// <summary>
        /// The converter call below sits outside the reload check, so it also runs while Reload
        /// assigns the bounds one at a time, with the other bounds still holding their earlier
        /// values.
        /// </summary>
        private void OnQualityMaxLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.QualityMaxLevel = arg2;
            }

            NotifyOfPropertyChange(() => QualityMaxLevel);
            // Changing a quality bound updates the converter straight away, so the bitrate text
            // uses the new range.
            UpdateBitrateConverter();
        }

        public double QualityMinLevel
        {
            get
            {
                return _qualityMinLevel;
            }
            set
            {
                UpdateProperty(ref _qualityMinLevel, value, OnQualityMinLevelChanged);
            }
        }

        private void OnQualityMinLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.QualityMinLevel = arg2;
            }

            NotifyOfPropertyChange(() => QualityMinLevel);
            UpdateBitrateConverter();
        }

        public double QualityStep
        {
            get
            {
                return _qualityStep;
            }
            set
            {
                UpdateProperty(ref _qualityStep, value, OnQualityStepChanged);
            }
        }

        /// <summary>
        /// The step is not one of the converter's four bounds, so no converter update follows this
        /// change.
        /// </summary>
        private void OnQualityStepChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.QualityStep = arg2;
            }

            NotifyOfPropertyChange(() => QualityStep);
        }

        public double BitrateMaxLevel
        {
            get
            {
                return _bitrateMaxLevel;
            }
            set
            {
                UpdateProperty(ref _bitrateMaxLevel, value, OnBitrateMaxLevelChanged);
            }
        }

        private void OnBitrateMaxLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.BitrateMaxLevel = arg2;
            }

            NotifyOfPropertyChange(() => BitrateMaxLevel);
            UpdateBitrateConverter();
        }

        public double BitrateMinLevel
        {
            get
            {
                return _bitrateMinLevel;
            }
            set
            {
                UpdateProperty(ref _bitrateMinLevel, value, OnBitrateMinLevelChanged);
            }
        }

        private void OnBitrateMinLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.BitrateMinLevel = arg2;
            }

            NotifyOfPropertyChange(() => BitrateMinLevel);
            UpdateBitrateConverter();
        }

        public double Fps
        {
            get
            {
                return _fps;
            }
            set
            {
                UpdateProperty(ref _fps, value, OnFpsChanged);
            }
        }

        private void OnFpsChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.Fps = arg2;
            }

            // FpsView is not refreshed here. It is refreshed in OnCurrentSettingsChanged when
            // Settings reports Fps.
            NotifyOfPropertyChange(() => Fps);
        }

        public string FpsView
        {
            get
            {
                // Same shape as QualityView: the whole-number fps, plus the frame interval when
                // not in Released mode.
                string view = string.Format("{0} — {1:0}", Resources.AM22_settings_max_fps, Fps);
                if (!IsReleaseMode)
                {
                    view = view + ", " + FpsIntervalView;
                }
                return view;
            }
        }

        public string FpsIntervalView
        {
            // The frame interval in milliseconds is 1000 / Fps, rounded to two places. For
            // example, 30 fps gives "33.33 msec" and 60 fps gives "16.67 msec". When |Fps| is 0.1
            // or less, it shows 0.00 instead of dividing by a value near zero.
            get { return string.Format("{0:0.00} msec", Math.Abs(Fps) > 0.1 ? Math.Round(1000.0 / Fps, 2) : 0); }
        }

        public double FpsMaxLevel
        {
            get
            {
                return _fpsMaxLevel;
            }
            set
            {
                UpdateProperty(ref _fpsMaxLevel, value, OnFpsMaxLevelChanged);
            }
        }

        /// <summary>
        /// The fps bounds and step only go to Settings. Unlike the quality and bitrate bounds, they
        /// do not touch the bitrate converter.
        /// </summary>
        private void OnFpsMaxLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.FpsMaxLevel = arg2;
            }

            NotifyOfPropertyChange(() => FpsMaxLevel);
        }

        public double FpsMinLevel
        {
            get
            {
                return _fpsMinLevel;
            }
            set
            {
                UpdateProperty(ref _fpsMinLevel, value, OnFpsMinLevelChanged);
            }
        }

        private void OnFpsMinLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.FpsMinLevel = arg2;
            }

            NotifyOfPropertyChange(() => FpsMinLevel);
        }

        public double FpsStep
        {
            get
            {
                return _fpsStep;
            }
            set
            {
                UpdateProperty(ref _fpsStep, value, OnFpsStepChanged);
            }
        }

        private void OnFpsStepChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.FpsStep = arg2;
            }

            NotifyOfPropertyChange(() => FpsStep);
        }

        public bool IsAutoDiscoveryEnabled
        {
            get
            {
                return _isAutoDiscoveryEnabled;
            }
            set
            {
                UpdateProperty(ref _isAutoDiscoveryEnabled, value, OnIsAutoDiscoveryEnabledChanged);
            }
        }

        private void OnIsAutoDiscoveryEnabledChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsAutoDiscoveryEnabled = arg2;
            }

            NotifyOfPropertyChange(() => IsAutoDiscoveryEnabled);
        }

        public string IsAutoDiscoveryEnabledView
        {
            get { return _current.IsAutoDiscoveryEnabled ? Resources.auto_discovery_on : Resources.auto_discovery_off; }
        }

        public bool IsShowConnectDialogOnStartupEnabled
        {
            get
            {
                return _isShowConnectDialogOnStartupEnabled;
            }
            set
            {
                UpdateProperty(ref _isShowConnectDialogOnStartupEnabled, value, OnIsShowConnectDialogOnStartupEnabledChanged);
            }
        }

        private void OnIsShowConnectDialogOnStartupEnabledChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsShowConnectDialogOnStartupEnabled = arg2;
            }

            NotifyOfPropertyChange(() => IsShowConnectDialogOnStartupEnabled);
        }

        public int? PersistentSessionDelegation
        {
            get
            {
                return _persistentSessionDelegation;
            }
            set
            {
                UpdateProperty(ref _persistentSessionDelegation, value, OnPersistentSessionDelegationChanged);
            }
        }

        /// <summary>
        /// The stored member has a different name. This handler writes SessionDelegationOption, so
        /// if Settings reports the change, OnCurrentSettingsChanged relays it under
        /// SessionDelegationOption and not under PersistentSessionDelegation.
        /// </summary>
        private void OnPersistentSessionDelegationChanged(int? arg1, int? arg2)
        {
            if (!_isReloading)
            {
                _current.SessionDelegationOption = arg2;
            }

            NotifyOfPropertyChange(() => PersistentSessionDelegation);
        }

        public string InitialInstallSetupVal
        {
            get
            {
                return _initialInstallSetupVal;
            }
            set
            {
                UpdateProperty(ref _initialInstallSetupVal, value, OnInitialInstallSetupValChanged);
            }
        }
        private void OnInitialInstallSetupValChanged(string arg1, string arg2)
        {
            if (!_isReloading)
            {
                _current.InitialInstallSetupVal = arg2;
            }

            NotifyOfPropertyChange(() => InitialInstallSetupVal);
        }

        public bool IsShowAgreementDialog
        {
            get { return false; }

            set
            {
                UpdateProperty(ref _isShowAgreementDialog, value, OnIsShowAgreementDialogChanged);

            }
        }

        private void OnIsShowAgreementDialogChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsShowAgreementDialog = arg2;
            }

            NotifyOfPropertyChange(() => IsShowAgreementDialog);
        }

        public string IsShowConnectDialogOnStartupEnabledView
        {
            get { return _current.IsShowConnectDialogOnStartupEnabled ? Resources.show_connection_dialog_on : Resources.show_connection_dialog_off; }
        }

        public bool ShowPreferredCodec
        {
            get { return _showPreferredCodec; }
            set { UpdateProperty(ref _showPreferredCodec, value, OnShowPreferredCodeChanged); }
        }

        /// <summary>
        /// When Settings reports ShowPreferredCodec, OnCurrentSettingsChanged also refreshes
        /// PreferredCodecToggle and PreferredCodecView.
        /// </summary>
        private void OnShowPreferredCodeChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.ShowPreferredCodec = arg2;
            }

            NotifyOfPropertyChange(() => ShowPreferredCodec);
        }

        public VideoCodec PreferredCodec
        {
            get { return _preferredCodec; }
            set { UpdateProperty(ref _preferredCodec, value, OnPreferredCodecChanged); }
        }

        private void OnPreferredCodecChanged(VideoCodec arg1, VideoCodec arg2)
        {
            if (!_isReloading)
            {
                // The codec text and toggle are refreshed from OnCurrentSettingsChanged under
                // PreferredCodec, not by this handler.
                _current.PreferredCodec = arg2;
            }

            NotifyOfPropertyChange(() => PreferredCodec);
        }

        /// <summary>
        /// MpegH264 shows "H.264", MJpeg shows "JPEG", and None or any other codec shows "Auto".
        /// These strings are fixed literals, not resource strings, so they do not follow the
        /// selected language.
        /// </summary>
        public string PreferredCodecView
        {
            get
            {
                // The text is chosen from the codec value.
                if (PreferredCodec == VideoCodec.MpegH264)
                    return "H.264";
                else if (PreferredCodec == VideoCodec.MJpeg)
                    return "JPEG";
                else return "Auto";
            }
        }

        /// <summary>
        /// A three-state mapping for the codec checkbox. MJpeg maps to false, MpegH264 maps to
        /// true, and every other codec maps to null. Setting null stores VideoCodec.None.
        /// </summary>
        public bool? PreferredCodecToggle
        {
            get
            {
                bool? value = null;
                switch (PreferredCodec)
                {
                    case VideoCodec.MJpeg:
                        value = false;
                        break;

                    case VideoCodec.MpegH264:
                        value = true;
                        break;
                }

                return value;
            }
            set
            {
                // For example, null stores VideoCodec.None, which PreferredCodecView then shows as
                // "Auto" and the toggle reads back as null. The assignment goes through the
                // PreferredCodec setter, so Settings is updated by its handler.
                PreferredCodec = value == null
                    ? VideoCodec.None
                    : value.GetValueOrDefault() ? VideoCodec.MpegH264 : VideoCodec.MJpeg;
            }
        }

        public bool ShowResponseTime
        {
            get { return _showResponseTime; }
            set { UpdateProperty(ref _showResponseTime, value, OnShowResponseTimeChanged); }
        }

        private void OnShowResponseTimeChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.ShowResponseTime = arg2;
            }

            NotifyOfPropertyChange(() => ShowResponseTime);
        }

        public bool EnableUpdate
        {
            get { return _enableUpdate; }
            set { UpdateProperty(ref _enableUpdate, value, OnEnableUpdateChanged); }
        }

        private void OnEnableUpdateChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EnableUpdate = arg2;
            }

            NotifyOfPropertyChange(() => EnableUpdate);
        }

        public bool IsWcSupported
        {
            get
            {
                return _isWcSupported;
            }
            set
            {
                UpdateProperty(ref _isWcSupported, value, OnIsWCSupportedChanged);
            }
        }

        private void OnIsWCSupportedChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsWcSupported = arg2;
            }

            NotifyOfPropertyChange(() => IsWcSupported);
        }

        /// <summary>
        /// An auto-property with a private setter, assigned only in Reload from the shell. It
        /// raises no change notification of its own.
        /// </summary>
        public bool IsVirtualDisplaySupported { get; private set; }

        /// <summary>
        /// Also assigned only in Reload. EnableVirtualDisplayView chooses its label from this value
        /// as it stood at the last reload.
        /// </summary>
        public bool IsVirtualDisplaySupportedInVersion { get; private set; }

        public bool IsGlobalizationSupported
        {
            get
            {
                return _isGlobalizationSupported;
            }
            set
            {
                UpdateProperty(ref _isGlobalizationSupported, value, OnIsGlobalizationSupportedChanged);
            }
        }

        private void OnIsGlobalizationSupportedChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.IsGlobalizationSupported = arg2;
            }

            NotifyOfPropertyChange(() => IsGlobalizationSupported);
        }

        public CultureViewModel SelectedCulture
        {
            get
            {
                return _selectedCulture;
            }
            set
            {
                UpdateReference(ref _selectedCulture, value, OnSelectedCultureChanged);
            }
        }

        /// <summary>
        /// A null selection is ignored, so clearing the list selection never erases the stored
        /// culture. Selecting a culture during reload is also not written back.
        /// </summary>
        private void OnSelectedCultureChanged(CultureViewModel arg1, CultureViewModel arg2)
        {
            if (!_isReloading && (arg2 != null))
            {
                // Stores only the culture name, for example "fr-FR". If Settings then reports
                // LocalCulture, OnCurrentSettingsChanged reselects the matching entry and may
                // publish the restart toast.
                _current.LocalCulture = arg2.CultureInfo.Name;
            }

            NotifyOfPropertyChange(() => SelectedCulture);
        }

        public BindableUiCollectionEx<CultureViewModel> SupportedCultures
        {
            get
            {
                return _supportedCultures;
            }
            // Once a new collection is assigned, the stored culture is reselected from it. The
            // previous selection came from the old collection or from none, because
            // GetSettingsCulture returns null while SupportedCultures is null.
            set
            {
                // This overload takes a property name instead of a change handler, so the
                // collection is stored and announced, but nothing is written to Settings.
                UpdateProperty(ref _supportedCultures, value, "SupportedCultures");

                // A null collection leaves the current selection unchanged.
                if (value != null)
                {
                    // check to see if we have a saved state...
                    SelectedCulture = GetSettingsCulture();
                }
            }
        }

        public ListCollectionView SupportedCulturesView
        {
            get
            {
                return _supportedCulturesView;
            }
            set
            {
                // Assigned in InitializeCultures from the default view of SupportedCultures,
                // straight after the list is set.
                UpdateReference(ref _supportedCulturesView, value, "SupportedCulturesView");
            }
        }

        public Log.MessageType Logging
        {
            get
            {
                return _logging;
            }
            set
            {
                UpdateProperty(ref _logging, value, OnLoggingChanged);
            }
        }

        private void OnLoggingChanged(Log.MessageType arg1, Log.MessageType arg2)
        {
            if (!_isReloading)
            {
                _current.Logging = arg2;
            }

            NotifyOfPropertyChange(() => Logging);
        }

        public bool EnableCrashMonitor
        {
            get
            {
                return _enableCrashMonitor;
            }
            set
            {
                UpdateProperty(ref _enableCrashMonitor, value, OnEnableCrashMonitorChanged);
            }
        }

        private void OnEnableCrashMonitorChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EnableCrashMonitor = arg2;
            }

            NotifyOfPropertyChange(() => EnableCrashMonitor);
        }

        public string CrashMonitorArgs
        {
            get { return _crashMonitorArgs; }
            set { UpdateProperty(ref _crashMonitorArgs, value, OnCrashMonitorArgsChanged); }
        }

        private void OnCrashMonitorArgsChanged(string arg1, string arg2)
        {
            if (!_isReloading)
            {
                _current.CrashMonitorArgs = arg2;
            }

            NotifyOfPropertyChange(() => CrashMonitorArgs);
        }

        public SecurityProtocolType SecurityProtocols
        {
            get { return _securityProtocols; }
            set { UpdateProperty(ref _securityProtocols, value, OnSecurityProtocolsChanged); }
        }

        private void OnSecurityProtocolsChanged(SecurityProtocolType arg1, SecurityProtocolType arg2)
        {
            if (!_isReloading)
            {
                _current.SecurityProtocols = arg2;
            }

            NotifyOfPropertyChange(() => SecurityProtocols);
        }

        public bool EnableSecurityPolicies
        {
            get { return _enableSecurityPolicies; }
            set { UpdateProperty(ref _enableSecurityPolicies, value, OnEnableSecurityPoliciesChanged); }
        }

        private void OnEnableSecurityPoliciesChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EnableSecurityPolicies = arg2;
            }

            NotifyOfPropertyChange(() => EnableSecurityPolicies);
        }

        /// <summary>
        /// These three enable flags are fixed values. They depend neither on Mode nor on anything
        /// in Settings.
        /// </summary>
        public bool EnableSecureProbeSetting
        {
            get { return false; }
        }

        public bool EnableSecureMessageSetting
        {
            get { return false; }
        }

        public bool EnableValidCertificateSetting
        {
            get { return true; }
        }

        /// <summary>
        /// The security options are editable only outside Released mode.
        /// </summary>
        public bool EnableSecuritySettings
        {
            get { return !(Mode == Settings.ModeType.Released); }
        }

        public bool EncryptProbeRequest
        {
            get { return _encryptProbeRequest; }
            set { UpdateProperty(ref _encryptProbeRequest, value, OnEncryptProbeRequestChanged); }
        }

        private void OnEncryptProbeRequestChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EncryptProbeRequest = arg2;
            }

            NotifyOfPropertyChange(() => EncryptProbeRequest);
        }

        public string EncryptProbeRequestView
        {
            get { return _current.EncryptProbeRequest ? Resources.settings_on : Resources.settings_off; }
        }

        public bool EncryptMessageChannel
        {
            get { return _encryptMessageChannel; }
            set { UpdateProperty(ref _encryptMessageChannel, value, OnEncryptMessageChannelChanged); }
        }

        private void OnEncryptMessageChannelChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.EncryptMessageChannel = arg2;
            }

            NotifyOfPropertyChange(() => EncryptMessageChannel);
        }

        public string EncryptMessageChannelView
        {
            get { return _current.EncryptMessageChannel ? Resources.settings_on : Resources.settings_off; }
        }

        public bool ValidateTrustedCertificate
        {
            get { return _validateTrustedCertificate; }
            set { UpdateProperty(ref _validateTrustedCertificate, value, OnValidateTrustedCertificateChanged); }
        }

        private void OnValidateTrustedCertificateChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.ValidateTrustedCertificate = arg2;
            }

            NotifyOfPropertyChange(() => ValidateTrustedCertificate);
        }

        public string ValidateTrustedCertificateView
        {
            get { return _current.ValidateTrustedCertificate ? Resources.settings_on : Resources.settings_off; }
        }

        public bool ShowOutlineBorder
        {
            get { return _showOutlineBorder; }
            set { UpdateProperty(ref _showOutlineBorder, value, OnShowOutlineBorderChanged); }
        }

        private void OnShowOutlineBorderChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.ShowOutlineBorder = arg2;
            }

            NotifyOfPropertyChange(() => ShowOutlineBorder);
        }

        public string ShowOutlineBorderView
        {
            get { return _current.ShowOutlineBorder ? Resources.settings_on : Resources.settings_off; }
        }

        public TimeSpan DiscoverScanTime
        {
            get { return _discoverScanTime; }
            set { UpdateProperty(ref _discoverScanTime, value, OnDiscoverScanTimeChanged); }
        }

        private void OnDiscoverScanTimeChanged(TimeSpan arg1, TimeSpan arg2)
        {
            if (!_isReloading)
            {
                _current.DiscoverScanTime = arg2;
            }

            NotifyOfPropertyChange(() => DiscoverScanTime);
        }

        public int DiscoverRetry
        {
            get { return _discoverRetry; }
            set { UpdateProperty(ref _discoverRetry, value, OnDiscoverRetryChanged); }
        }

        private void OnDiscoverRetryChanged(int arg1, int arg2)
        {
            if (!_isReloading)
            {
                _current.DiscoverRetry = arg2;
            }

            NotifyOfPropertyChange(() => DiscoverRetry);
        }

        /// <summary>
        /// The tracer settings below share one shape: a field, a handler that writes Settings
        /// outside reload, and a View property. The on/off Views read the stored flag and are
        /// refreshed in OnCurrentSettingsChanged.
        /// </summary>
        public bool GstTracing
        {
            get { return _gstTracing; }
            set { UpdateProperty(ref _gstTracing, value, OnGstTracingChanged); }
        }

        private void OnGstTracingChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstTracing = arg2;
            }

            NotifyOfPropertyChange(() => GstTracing);
        }

        public string GstTracingView
        {
            get { return _current.GstTracing ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstTraceLogging
        {
            get { return _gstTraceLogging; }
            set { UpdateProperty(ref _gstTraceLogging, value, OnGstTraceLoggingChanged); }
        }

        private void OnGstTraceLoggingChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstTraceLogging = arg2;
            }

            NotifyOfPropertyChange(() => GstTraceLogging);
        }

        public string GstTraceLoggingView
        {
            get { return _current.GstTraceLogging ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstPipelineDiagram
        {
            get { return _gstPipelineDiagram; }
            set { UpdateProperty(ref _gstPipelineDiagram, value, OnGstPipelineDiagramChanged); }
        }

        private void OnGstPipelineDiagramChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstPipelineDiagram = arg2;
            }

            NotifyOfPropertyChange(() => GstPipelineDiagram);
        }

        public string GstPipelineDiagramView
        {
            get { return _current.GstPipelineDiagram ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstFramerateTracer
        {
            get { return _gstFramerateTracer; }
            set { UpdateProperty(ref _gstFramerateTracer, value, OnGstFramerateTracerChanged); }
        }

        private void OnGstFramerateTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstFramerateTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstFramerateTracer);
        }

        public string GstFramerateTracerView
        {
            get { return _current.GstFramerateTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public double GstFramerateTracerRate
        {
            get { return _gstFramerateTracerRate; }
            set { UpdateProperty(ref _gstFramerateTracerRate, value, OnGstFramerateTracerRateChanged); }
        }

        private void OnGstFramerateTracerRateChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstFramerateTracerRate = arg2;
            }

            NotifyOfPropertyChange(() => GstFramerateTracerRate);
        }

        public string GstFramerateTracerRateView
        {
            // Formats like QualityView, but without a second part. For example, a rate of 2.6
            // shows as the label followed by " — 3", since {1:0} rounds to a whole number.
            get { return string.Format("{0} — {1:0}", Resources.settings_framerate_tracer_rate_label, GstFramerateTracerRate); }
        }

        public double GstFramerateTracerRateMaxLevel
        {
            get { return _gstFramerateTracerRateMaxLevel; }
            set { UpdateProperty(ref _gstFramerateTracerRateMaxLevel, value, OnGstFramerateTracerRateMaxLevelChanged); }
        }

        private void OnGstFramerateTracerRateMaxLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstFramerateTracerRateMaxLevel = arg2;
            }

            NotifyOfPropertyChange(() => GstFramerateTracerRateMaxLevel);
        }

        public double GstFramerateTracerRateMinLevel
        {
            get { return _gstFramerateTracerRateMinLevel; }
            set { UpdateProperty(ref _gstFramerateTracerRateMinLevel, value, OnGstFramerateTracerRateMinLevelChanged); }
        }

        private void OnGstFramerateTracerRateMinLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstFramerateTracerRateMinLevel = arg2;
            }

            NotifyOfPropertyChange(() => GstFramerateTracerRateMinLevel);
        }

        public double GstFramerateTracerRateStep
        {
            get { return _gstFramerateTracerRateStep; }
            set { UpdateProperty(ref _gstFramerateTracerRateStep, value, OnGstFramerateTracerRateStepChanged); }
        }

        private void OnGstFramerateTracerRateStepChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstFramerateTracerRateStep = arg2;
            }

            NotifyOfPropertyChange(() => GstFramerateTracerRateStep);
        }

        public bool GstBitrateTracer
        {
            get { return _gstBitrateTracer; }
            set { UpdateProperty(ref _gstBitrateTracer, value, OnGstBitrateTracerChanged); }
        }

        private void OnGstBitrateTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstBitrateTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstBitrateTracer);
        }

        public string GstBitrateTracerView
        {
            get { return _current.GstBitrateTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public double GstBitrateTracerRate
        {
            get { return _gstBitrateTracerRate; }
            set { UpdateProperty(ref _gstBitrateTracerRate, value, OnGstBitrateTracerRateChanged); }
        }

        private void OnGstBitrateTracerRateChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstBitrateTracerRate = arg2;
            }

            NotifyOfPropertyChange(() => GstBitrateTracerRate);
        }

        public string GstBitrateTracerRateView
        {
            // Same whole-number rounding as the frame-rate tracer rate text. It reads the local
            // rate and is refreshed under GstBitrateTracerRate.
            get { return string.Format("{0} — {1:0}", Resources.settings_bitrate_tracer_rate_label, GstBitrateTracerRate); }
        }

        public double GstBitrateTracerRateMaxLevel
        {
            get { return _gstBitrateTracerRateMaxLevel; }
            set { UpdateProperty(ref _gstBitrateTracerRateMaxLevel, value, OnGstBitrateTracerRateMaxLevelChanged); }
        }

        private void OnGstBitrateTracerRateMaxLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstBitrateTracerRateMaxLevel = arg2;
            }

            NotifyOfPropertyChange(() => GstBitrateTracerRateMaxLevel);
        }

        public double GstBitrateTracerRateMinLevel
        {
            get { return _gstBitrateTracerRateMinLevel; }
            set { UpdateProperty(ref _gstBitrateTracerRateMinLevel, value, OnGstBitrateTracerRateMinLevelChanged); }
        }

        private void OnGstBitrateTracerRateMinLevelChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstBitrateTracerRateMinLevel = arg2;
            }

            NotifyOfPropertyChange(() => GstBitrateTracerRateMinLevel);
        }

        public double GstBitrateTracerRateStep
        {
            get { return _gstBitrateTracerRateStep; }
            set { UpdateProperty(ref _gstBitrateTracerRateStep, value, OnGstBitrateTracerRateStepChanged); }
        }

        private void OnGstBitrateTracerRateStepChanged(double arg1, double arg2)
        {
            if (!_isReloading)
            {
                _current.GstBitrateTracerRateStep = arg2;
            }

            NotifyOfPropertyChange(() => GstBitrateTracerRateStep);
        }

        public bool GstInterlatencyTracer
        {
            get { return _gstInterlatencyTracer; }
            set { UpdateProperty(ref _gstInterlatencyTracer, value, OnGstInterlatencyTracerChanged); }
        }

        private void OnGstInterlatencyTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstInterlatencyTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstInterlatencyTracer);
        }

        public string GstInterlatencyTracerView
        {
            get { return _current.GstInterlatencyTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstProctimeTracer
        {
            get { return _gstProctimeTracer; }
            set { UpdateProperty(ref _gstProctimeTracer, value, OnGstProctimeTracerChanged); }
        }

        private void OnGstProctimeTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstProctimeTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstProctimeTracer);
        }

        public string GstProctimeTracerView
        {
            get { return _current.GstProctimeTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstScheduleTimeTracer
        {
            get { return _gstScheduleTimeTracer; }
            set { UpdateProperty(ref _gstScheduleTimeTracer, value, OnGstScheduleTimeTracerChanged); }
        }

        private void OnGstScheduleTimeTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstScheduleTimeTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstScheduleTimeTracer);
        }

        public string GstScheduleTimeTracerView
        {
            get { return _current.GstScheduleTimeTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstQueueLevelTracer
        {
            get { return _gstQueueLevelTracer; }
            set { UpdateProperty(ref _gstQueueLevelTracer, value, OnGstQueueLevelTracerChanged); }
        }

        private void OnGstQueueLevelTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstQueueLevelTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstQueueLevelTracer);
        }

        public string GstQueueLevelTracerView
        {
            get { return _current.GstQueueLevelTracer ? Resources.settings_on : Resources.settings_off; }
        }

        public bool GstBufferTracer
        {
            get { return _gstBufferTracer; }
            set { UpdateProperty(ref _gstBufferTracer, value, OnGstBufferTracerChanged); }
        }

        private void OnGstBufferTracerChanged(bool arg1, bool arg2)
        {
            if (!_isReloading)
            {
                _current.GstBufferTracer = arg2;
            }

            NotifyOfPropertyChange(() => GstBufferTracer);
        }

        public string GstBufferTracerView
        {
            get { return _current.GstBufferTracer ? Resources.settings_on : Resources.settings_off; }
        }

        /// <summary>
        /// The label changes with version support rather than with the setting's value.
        /// </summary>
        public string EnableVirtualDisplayView
        {
            get
            {
                return IsVirtualDisplaySupportedInVersion
                    ? Resources.AM22_settings_enable_virtual_display
                    : Resources.AM22_settings_virtual_display_disabled;
            }
        }

        public string IsVirtualDisplayViewEnabled
        {
            // Uses the combined EnableVirtualDisplay getter, so it reads off whenever the shell
            // reports no support in this version, even if the stored setting is on.
            get { return EnableVirtualDisplay ? Resources.settings_on : Resources.settings_off; }
        }

        #endregion

        #region IO

        /// <summary>
        /// Every change on the shared Settings object is relayed under the same property name. The
        /// derived display properties that depend on it are then refreshed as well, because the
        /// view binds to those and would otherwise show stale text.
        /// </summary>
        private void OnCurrentSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relaying the raw name refreshes any property here with the same name, such as
            // Quality or Fps. Only the notification is raised: the local field is not reloaded, so
            // the getter still returns the value copied at the last Reload or edit.
            NotifyOfPropertyChange(e.PropertyName);

            switch (e.PropertyName)
            {
                // Mode, quality and the bitrate bounds all feed the release flags and the quality
                // and bitrate text, so they share one set of refreshes.
                case "Mode":
                case "Quality":
                case "BitrateMaxLevel":
                case "BitrateMinLevel":
                    NotifyOfPropertyChange(() => IsReleaseMode);
                    NotifyOfPropertyChange(() => IsNonReleaseMode);
                    NotifyOfPropertyChange(() => BitrateView);
                    NotifyOfPropertyChange(() => QualityView);
                    break;

                // Only FpsView is refreshed. FpsIntervalView appears inside FpsView's text, but no
                // notification is raised for FpsIntervalView itself.
                case "Fps":
                    NotifyOfPropertyChange(() => FpsView);
                    break;

                case "ShowPreferredCodec":
                case "PreferredCodec":
                    NotifyOfPropertyChange(() => PreferredCodecToggle);
                    NotifyOfPropertyChange(() => PreferredCodecView);
                    break;

                case "AutoUpdate":
                    NotifyOfPropertyChange(() => AutoUpdateView);
                    break;

                case "IsAutoDiscoveryEnabled":
                    NotifyOfPropertyChange(() => IsAutoDiscoveryEnabledView);
                    break;

                case "IsShowConnectDialogOnStartupEnabled":
                    NotifyOfPropertyChange(() => IsShowConnectDialogOnStartupEnabledView);
                    break;

                case "UserLockedOption":
                    NotifyOfPropertyChange(() => UserLockedOption);
                    NotifyOfPropertyChange(() => UserLockedView);
                    NotifyOfPropertyChange(() => UserLockedToggle);
                    break;

                case "IsRealtime":
                    NotifyOfPropertyChange(() => IsRealtimeView);
                    break;

                case "ShowResponseTime":
                    NotifyOfPropertyChange(() => ShowResponseTime);
                    break;

                // A stored culture change selects the matching entry in the list and offers the
                // restart notice if it differs from the running culture.
                case "LocalCulture":
                    SelectedCulture = GetSettingsCulture();
                    ShowConfirmMessageIfNecessary();
                    break;

                case "EncryptProbeRequest":
                    NotifyOfPropertyChange(() => EncryptProbeRequestView);
                    break;

                case "EncryptMessageChannel":
                    NotifyOfPropertyChange(() => EncryptMessageChannelView);
                    break;

                case "ValidateTrustedCertificate":
                    NotifyOfPropertyChange(() => ValidateTrustedCertificateView);
                    break;

                case "ShowOutlineBorder":
                    NotifyOfPropertyChange(() => ShowOutlineBorderView);
                    break;

                case "GstTracing":
                    NotifyOfPropertyChange(() => GstTracingView);
                    break;

                case "GstTraceLogging":
                    NotifyOfPropertyChange(() => GstTraceLoggingView);
                    break;

                case "GstPipelineDiagram":
                    NotifyOfPropertyChange(() => GstPipelineDiagramView);
                    break;

                case "GstFramerateTracer":
                    NotifyOfPropertyChange(() => GstFramerateTracerView);
                    break;

                case "GstFramerateTracerRate":
                    NotifyOfPropertyChange(() => GstFramerateTracerRateView);
                    break;

                case "GstFramerateTracerRateMaxLevel":
                    NotifyOfPropertyChange(() => GstFramerateTracerRateMaxLevel);
                    break;

                case "GstFramerateTracerRateMinLevel":
                    NotifyOfPropertyChange(() => GstFramerateTracerRateMinLevel);
                    break;

                case "GstFramerateTracerRateStep":
                    NotifyOfPropertyChange(() => GstFramerateTracerRateStep);
                    break;

                case "GstBitrateTracer":
                    NotifyOfPropertyChange(() => GstBitrateTracerView);
                    break;

                case "GstBitrateTracerRate":
                    NotifyOfPropertyChange(() => GstBitrateTracerRateView);
                    break;

                case "GstBitrateTracerRateMaxLevel":
                    NotifyOfPropertyChange(() => GstBitrateTracerRateMaxLevel);
                    break;

                case "GstBitrateTracerRateMinLevel":
                    NotifyOfPropertyChange(() => GstBitrateTracerRateMinLevel);
                    break;

                case "GstBitrateTracerRateStep":
                    NotifyOfPropertyChange(() => GstBitrateTracerRateStep);
                    break;

                case "GstInterlatencyTracer":
                    NotifyOfPropertyChange(() => GstInterlatencyTracerView);
                    break;

                case "GstProctimeTracer":
                    NotifyOfPropertyChange(() => GstProctimeTracerView);
                    break;

                case "GstScheduleTimeTracer":
                    NotifyOfPropertyChange(() => GstScheduleTimeTracerView);
                    break;

                case "GstQueueLevelTracer":
                    NotifyOfPropertyChange(() => GstQueueLevelTracerView);
                    break;

                case "GstBufferTracer":
                    NotifyOfPropertyChange(() => GstBufferTracerView);
                    break;
            }
        }

        /// <summary>
        /// Runs the blocking DNS lookup on the thread pool so the caller can await it without
        /// holding the UI thread.
        /// </summary>
        private static async Task<string> DnsTxtRecordAsync(string path)
        {
            // Task.Run with a function that returns a string yields a Task<string>. Awaiting it
            // without ConfigureAwait resumes on the caller's captured context.
            return await Task.Run(() => DnsTxtRecord(path));
        }

        /// <summary>
        /// Returns the update URL taken from a DNS TXT record, or an empty string when there is no
        /// domain, no matching record, or any failure. It never throws to the caller.
        /// </summary>
        private static string DnsTxtRecord(string path)
        {
            try
            {
                // The query name is the service prefix followed by the machine's primary DNS
                // domain. For example, a domain of "corp.example" gives
                // "_crestron_zalbera.corp.example".
                string zalbeRaUpdateService = String.Format("{0}{1}", ZalbeRaUpdateService, IPGlobalProperties.GetIPGlobalProperties().DomainName);
                // With no DNS domain, the name equals the bare prefix. The query is skipped
                // because there is nothing to resolve under.
                if (ZalbeRaUpdateService.Equals(zalbeRaUpdateService))
                {
                    return string.Empty;
                }

                // Returns key/value pairs, read below through pair.Key and pair.Value. The info
                // log comes after this call, so a query that throws skips that log line and goes
                // straight to the catch.
                var txtRecords = utilities.DnsQuery.GetTxtRecordsKeyValues(zalbeRaUpdateService);
                Log.Info(Tag, "Settings.GetUpdatePath  DNS TXT RECORD  query for {0}", zalbeRaUpdateService);
                // Picks the first pair whose key matches the update-path attribute, ignoring case,
                // and whose value starts with "http", which also admits "https". Blank keys and
                // values are skipped. With no match, uri is null and the method falls through to
                // an empty string.
                string uri =
                    txtRecords.Where(
                        pair =>
                            !string.IsNullOrWhiteSpace(pair.Key) &&
                            string.Equals(pair.Key, DnsTxtAttributeUpdatePath, StringComparison.InvariantCultureIgnoreCase))
                        .Where(pair => !string.IsNullOrWhiteSpace(pair.Value) &&
                                       pair.Value.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                        .Select(pair => pair.Value)
                        .FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(uri))
                {
                    return uri;
                }
            }
            catch (Exception ex)
            {
                // Any lookup or parsing failure is logged and treated as "no record".
                Log.Error(Tag, "Settings.DnsTxtRecord  TXT RECORD  EXCEPTION  {0}", ex);
            }

            // Reached when no pair matched or when the lookup threw. A missing domain has already
            // returned the same empty string earlier.
            return string.Empty;
        }

        /// <summary>
        /// Argument order is quality min, quality max, bitrate min, bitrate max. For example,
        /// quality 0 to 100 and bitrate 500 to 8000 give the two ranges that BitrateView then maps
        /// Quality between.
        /// </summary>
        private void UpdateBitrateConverter()
        {
            Settings.BitrateConverter.UpdateRanges(QualityMinLevel, QualityMaxLevel, BitrateMinLevel, BitrateMaxLevel);
        }

        /// <summary>
        /// Copies every stored value into the local properties for display. Because edits are
        /// written through to Settings as they happen, reloading discards nothing unsaved. If an
        /// assignment throws, the properties after it keep their earlier values, and the finally
        /// block still clears the flag.
        /// </summary>
        private void Reload()
        {
            try
            {
                // While this flag is set, every On...Changed handler skips writing into the shared
                // Settings object. Loading values into the view model therefore does not push them
                // straight back into the stored settings or raise their change events again. The
                // finally block clears the flag even if a read throws. If it stayed set, no later
                // edit on this screen would be saved.
                _isReloading = true;

                RoomListPath = _current.GetRoomListPath();
                MaxMonitorsSupported = _current.MaxMonitorsSupported;
                Mode = _current.Mode;
                InputPath = _current.InputPath;
                EnableUpdate = _current.EnableUpdate;
                UpdatePath = _current.UpdatePath;
                AutoUpdate = _current.AutoUpdate;
                ForceFullUpdate = _current.ForceFullUpdate;
                EnableVirtualSpeaker = _current.EnableVirtualSpeaker;
                // Both flags are read from the same shell property.
                IsVirtualDisplaySupported = IoC.Get<ShellViewModel>().IsVirtualDisplaySupportedInVersion;
                IsVirtualDisplaySupportedInVersion = IoC.Get<ShellViewModel>().IsVirtualDisplaySupportedInVersion;
                // A stored null falls back to whether the shell supports a virtual display in this
                // version.
                EnableVirtualDisplay = _current.EnableVirtualDisplay ?? IsVirtualDisplaySupported;
                // The stored value is nullable and cast directly. Reload expects it to hold a
                // value, because casting a null bool? throws InvalidOperationException.
                EnableKeyboardShortcut = (bool)_current.IsKeyboardShortcutsEnabled;
                RestoreLocalSpeaker = _current.RestoreLocalSpeaker;
                IsRealtime = _current.IsRealtime;
                UserLockedOption = _current.UserLockedOption;
                // The min, max and step levels are assigned before Quality. A control bound to
                // both then gets its range before the value it must fit in. The same order is used
                // for Fps below.
                QualityMaxLevel = _current.QualityMaxLevel;
                QualityMinLevel = _current.QualityMinLevel;
                QualityStep = _current.QualityStep;
                Quality = _current.Quality;
                PreferredCodec = _current.PreferredCodec;
                BitrateMaxLevel = _current.BitrateMaxLevel;
                BitrateMinLevel = _current.BitrateMinLevel;
                // Called here as well as from the level change handlers. The converter then ends
                // up holding all four loaded quality and bitrate bounds, whether or not those
                // handlers ran during this reload.
                UpdateBitrateConverter();
                FpsMaxLevel = _current.FpsMaxLevel;
                FpsMinLevel = _current.FpsMinLevel;
                FpsStep = _current.FpsStep;
                Fps = _current.Fps;
                IsAutoDiscoveryEnabled = _current.IsAutoDiscoveryEnabled;
                IsShowConnectDialogOnStartupEnabled = _current.IsShowConnectDialogOnStartupEnabled;
                IsShowAgreementDialog = _current.IsShowAgreementOnStartupEnabled;
                ShowResponseTime = _current.ShowResponseTime;
                // SupportedCultures may still be null here if InitializeCultures has not yet run.
                // GetSettingsCulture then returns null, and the selection is filled in later by
                // the SupportedCultures setter.
                SelectedCulture = GetSettingsCulture();
                // Set to true here instead of being loaded from Settings. Because reload is in
                // progress, the handler does not write it back.
                IsGlobalizationSupported = true;
                ExtendedDisplayPos = _current.ExtendedDisplayPos;
                // Pushes the loaded position into DisplayManager directly. The change handler only
                // writes to Settings, and it is suppressed during reload anyway.
                DisplayManager.ExtendedDisplayPosition = ExtendedDisplayPos;
                Logging = _current.Logging;
                EnableCrashMonitor = _current.EnableCrashMonitor;
                CrashMonitorArgs = _current.CrashMonitorArgs;
                SecurityProtocols = _current.SecurityProtocols;
                EnableSecurityPolicies = _current.EnableSecurityPolicies;
                DiscoverScanTime = _current.DiscoverScanTime;
                DiscoverRetry = _current.DiscoverRetry;
                EncryptProbeRequest = _current.EncryptProbeRequest;
                EncryptMessageChannel = _current.EncryptMessageChannel;
                ValidateTrustedCertificate = _current.ValidateTrustedCertificate;
                ShowOutlineBorder = _current.ShowOutlineBorder;
                IsShowAgreementDialog = _current.IsShowAgreementOnStartupEnabled;
                PersistentSessionDelegation = _current.SessionDelegationOption;
                InitialInstallSetupVal = _current.InitialInstallSetupVal;

                GstTracing = _current.GstTracing;
                GstTraceLogging = _current.GstTraceLogging;
                GstPipelineDiagram = _current.GstPipelineDiagram;
                GstFramerateTracer = _current.GstFramerateTracer;
                GstFramerateTracerRate = _current.GstFramerateTracerRate;
                GstFramerateTracerRateMaxLevel = _current.GstFramerateTracerRateMaxLevel;
                GstFramerateTracerRateMinLevel = _current.GstFramerateTracerRateMinLevel;
                GstFramerateTracerRateStep = _current.GstFramerateTracerRateStep;
                GstBitrateTracer = _current.GstBitrateTracer;
                GstBitrateTracerRate = _current.GstBitrateTracerRate;
                GstBitrateTracerRateMaxLevel = _current.GstBitrateTracerRateMaxLevel;
                GstBitrateTracerRateMinLevel = _current.GstBitrateTracerRateMinLevel;
                GstBitrateTracerRateStep = _current.GstBitrateTracerRateStep;
                GstInterlatencyTracer = _current.GstInterlatencyTracer;
                GstProctimeTracer = _current.GstProctimeTracer;
                GstScheduleTimeTracer = _current.GstScheduleTimeTracer;
                GstQueueLevelTracer = _current.GstQueueLevelTracer;
                GstBufferTracer = _current.GstBufferTracer;

                // Runs after SelectedCulture is set so that the comparison with the running
                // culture sees the stored choice.
                ShowConfirmMessageIfNecessary();
            }
            finally
            {
                _isReloading = false;
            }
        }

        /// <summary>
        /// Resolves the stored culture name to an entry in SupportedCultures. A blank or unknown
        /// name falls back to the installed UI culture, and an unknown name is logged. The method
        /// returns null when the list is not built yet or has no entry with that exact culture
        /// name.
        /// </summary>
        private CultureViewModel GetSettingsCulture()
        {
            // Starts from the installed UI culture, so a blank stored name or one that fails to
            // parse still yields a culture to look up.
            CultureInfo culture = CultureInfo.InstalledUICulture;
            string cultureName = _current.LocalCulture;
            Log.Info(Tag, "GetSettingsCulture: Culture Name: " + cultureName);
            if (!string.IsNullOrWhiteSpace(cultureName))
            {
                try
                {
                    // new CultureInfo throws CultureNotFoundException for a name the platform does
                    // not recognise. The catch leaves the installed UI culture in place.
                    culture = new CultureInfo(cultureName);
                }
                catch (CultureNotFoundException ex)
                {
                    Log.Error(Tag, "Settings.GetSettingsCulture culture Name {0}  EXCEPTION  {1}", cultureName, ex);
                }
            }

            // == on strings is an ordinal, case-sensitive comparison of culture names. The
            // null-conditional yields null when the list has not been built.
            CultureViewModel result = SupportedCultures?.FirstOrDefault(vm => vm.CultureInfo.Name == culture.Name);
            if (result != null)
            {
                Log.Info(Tag, "GetSettingsCulture: Matched a Supported CultureViewModel based on the culture name.");
            }
            else
            {
                Log.Info(Tag, SupportedCultures == null
                    ? "GetSettingsCulture: Supported Cultures collection is null."
                    : "GetSettingsCulture: Did not match a CultureViewModel based on the culture name.");
            }
            return result;
        }

        /// <summary>
        /// Saves before leaving, so every edit made on this screen is persisted when navigating
        /// back.
        /// </summary>
        protected override void GoBack()
        {
            Save();

            base.GoBack();
        }

        /// <summary>
        /// Persists the shared Settings object. The change handlers have already copied each edit
        /// into it.
        /// </summary>
        public void Save()
        {
            _current.Save();
        }

        #endregion

        #region Language Support

        /// <summary>
        /// Lists every culture, except the invariant one, that has its own resource set. The call
        /// passes tryParents = false, so a culture only qualifies through its own satellite
        /// resources and not through a parent's. Each entry pushes itself into SelectedCulture when
        /// it becomes selected.
        /// </summary>
        public void InitializeCultures()
        {
            // The new list is filled while only the field holds it. Bindings keep seeing the
            // previous value until the SupportedCultures setter runs at the end.
            _supportedCultures = new BindableUiCollectionEx<CultureViewModel>();
            // A ResourceManager over the generated Resources class, used only to test which
            // cultures have a resource set of their own.
            var manager = new ResourceManager(typeof(Resources));
            // AllCultures includes neutral cultures such as "fr" as well as specific ones such as
            // "fr-FR". Each is tested separately, so both can appear in the list.
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                // With createIfNotExists true, asking for the invariant culture loads the main
                // assembly's own resources, so it would always qualify. It is excluded here.
                if (!culture.Equals(CultureInfo.InvariantCulture))
                {
                    // createIfNotExists true lets the manager load the set on demand. A culture
                    // with no satellite resources returns null and is left out.
                    if (manager.GetResourceSet(culture, true, false) != null)
                    {
                        var kidn = new CultureViewModel(culture);
                        // Only a true selection is pushed. A deselection (false) is ignored, so
                        // SelectedCulture keeps the last chosen entry until another one becomes
                        // selected.
                        kidn.IsSelectedChanged += (m, v) =>
                        {
                            if (v)
                            {
                                SelectedCulture = m as CultureViewModel;
                            }
                        };

                        _supportedCultures.Add(kidn);
                    }
                }
            }
            
            // The installed UI culture is always added, even if it was already found above.
            // UpdateUniqueCultures then counts both entries.
            _supportedCultures.Add(new CultureViewModel(CultureInfo.InstalledUICulture)); // System one;

            UpdateUniqueCultures(_supportedCultures);

            // Assigned through the property setter, not the field, so the change notification
            // fires and the stored culture is reselected from the finished list.
            SupportedCultures = _supportedCultures;
            // The cast requires the default view to be a ListCollectionView, which WPF creates for
            // collections that implement IList. Any other view type makes the cast throw
            // InvalidCastException.
            SupportedCulturesView = (ListCollectionView)CollectionViewSource.GetDefaultView(SupportedCultures);
            // The sort is applied on the default view, so the collection itself keeps insertion
            // order.
            SupportedCulturesView.CustomSort = new ComparerMethod<CultureViewModel> { Comparer = SortCultures };
        }

        /// <summary>
        /// An entry is unique when no other entry shares its two-letter language code, compared
        /// without regard to case. For example, "en-US" and "en-GB" are both marked not unique,
        /// while a lone "fr-FR" is marked unique.
        /// </summary>
        private void UpdateUniqueCultures(BindableUiCollectionEx<CultureViewModel> supportedCultures)
        {
            // For every entry, the whole list is counted again, so the work grows with the square
            // of the number of cultures.
            foreach (CultureViewModel vm in _supportedCultures)
            {
                // A neutral culture has the same two-letter code as its specific cultures, so "fr"
                // next to "fr-FR" makes both not unique.
                string iso = vm.CultureInfo.TwoLetterISOLanguageName;
                int count =
                    _supportedCultures.Count(
                        x =>
                            String.Equals(x.CultureInfo.TwoLetterISOLanguageName, iso,
                                StringComparison.InvariantCultureIgnoreCase));

                vm.IsUnique = count == 1;
            }
        }

        /// <summary>
        /// Orders entries by the ordinal value of their display names, so the order does not depend
        /// on the current culture's collation rules.
        /// </summary>
        private int SortCultures(CultureViewModel x, CultureViewModel y)
        {
            if (x == null || y == null)
            {
                return -1;
            }

            // Compares display names, not culture codes, so entries appear in the order of their
            // displayed names.
            return String.CompareOrdinal(x.CultureInfo.DisplayName, y.CultureInfo.DisplayName);
        }

        /// <summary>
        /// Changing the language only takes effect after a restart. A toast is published when the
        /// chosen culture differs from the one the settings report as current. If either side is
        /// null, nothing is shown.
        /// </summary>
        private void ShowConfirmMessageIfNecessary()
        {
            // Reload calls this on every activation, so the toast can appear each time the screen
            // opens while the stored culture differs from the reported current one.
            if (_current.CurrentCultureInfo != null && SelectedCulture != null)
            {
                // Compares culture names, for example "de-DE" against "en-US". Equal names publish
                // nothing.
                if (_current.CurrentCultureInfo.Name != SelectedCulture.CultureInfo.Name)
                {
                    // The null-conditional skips the toast when no event aggregator is set.
                    // Otherwise the toast carries the "toast.settings" key and the restart text
                    // from the resources.
                    EventAggregator?.Publish(new ToastEvent("toast.settings",
                        zalbera.Properties.Resources.restart_to_change_language));
                }
            }
        }

        #endregion
    }
}
