/*
 * Starts and stops presentation audio, tracks whether the virtual speaker is ready, and forwards
 * conferencing-setup transitions to the presenter, as part of the shell view model.
 * CheckToStartPresentationAudio chooses start or stop from the app state and hands the choice to
 * _startAudioRequest. Starting or stopping then reaches OnStartAudioRequest, which drives the
 * presenter, logs speaker timing and re-checks the playback device through
 * CheckVirtualSpeakerIsReady. It also holds helper types for opening the sender and closing the
 * shell, and a screen-layout helper that picks a tile grid from the occupied positions.
 */
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using static Crestron.Zalbera.Presentation.Core.ExtendedDisplayMgr;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Interfaces;
using static Crestron.Zalbera.Presentation.Core.Utilities.SystemInfo;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using zalbera.app;
using zalbera.app.Settings;
using zalbera.services;
using zalbera.dialogs;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.services.properties;
using zalbera.utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using Size = System.Windows.Size;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public partial class ShellViewModel : ConductorEx<ScreenEx>, IMMNotificationClient,
        IHandle<INavigationEvent>, IHandle<ToastEvent>, IHandle<AudioDeviceEvent>, IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>, IHandle<CanvasStatusEvent>, IHandle<SessionEvent>

    {
        private void CheckToStartPresentationAudio(AppState state, MMDevice device)
        {
            // A null device returns before logging, so the pending flag and the audio request stay
            // as they were.
            if (device == null)
                return;

            // Both conditions must hold, so being connected while not presenting counts as a stop.
            bool startConferencing = state.Connection == AppConnectionState.Connected &&
                                     state.Presentation == AppPresentationState.Presenting;
            Logger.Log.Highlight("view", "app.presentation.audio." +
                                       (startConferencing ? "start" : "stop") + ".request" +
                                       "  { " +
                                       $"connection: {state.Connection} , " +
                                       $"presentation: {state.Presentation} , " +
                                       $"conferencing: {state.Conferencing} , " +
                                       $"conferencing-setup: {state.ConferencingSetupState} , " +
                                       $"is-virtual: {device.IsVirtualAudioDevice()}" +
                                       " }");

            if (startConferencing)
            {
                // Only a start clears the pending-presentation flag; a stop goes through Apply
                // instead of Update and leaves the flag alone.
                _startPresentationPending = false;
                _startAudioRequest.Update(true);
            }
            else
                _startAudioRequest.Apply(false);
        }

        private void OnStartAudioRequest(bool start)
        {
            Logger.Log.Highlight("view", $"app.presentation.audio.{(start ? "start" : "stop")}");

            if (start)
                Presenter.StartSenderAudio();
            else
                Presenter.StopSenderAudio();

            // Speaker timing is logged only on a start, and only after a default-playback
            // timestamp has been recorded.
            if (start && _speakerDefaultTimestamp != TimeSpan.Zero)
            {
                var now = TimeSpan.FromTicks(DateTime.Now.Ticks);
                // All four spans come from tick-based timestamps. For example, plug-in at 10 s,
                // activated at 12 s, default at 13 s and now 15 s give activation 2 s,
                // default-playback 1 s, start 2 s and total 5 s.
                var activation = _speakerActivatedTimestamp - _speakerPluginTimestamp;
                var deflt = _speakerDefaultTimestamp - _speakerActivatedTimestamp;
                var started = now - _speakerDefaultTimestamp;
                var finished = now - _speakerPluginTimestamp;

                // The timestamps are cleared before logging, so each plug-in sequence is reported
                // at most once.
                _speakerPluginTimestamp = TimeSpan.Zero;
                _speakerActivatedTimestamp = TimeSpan.Zero;
                _speakerDefaultTimestamp = TimeSpan.Zero;

                Logger.Log.Highlight("view",
                    $"conferencing.speaker.timestamp  {{ " +
                    $"activation: {activation} , " +
                    $"default-playback: {deflt} , " +
                    $"start: {started} , " +
                    $"total: {finished}" +
                    $" }}");
            }

            // Readiness is rechecked on both start and stop, against the current playback device
            // rather than the device passed to CheckToStartPresentationAudio.
            CheckVirtualSpeakerIsReady(_playbackAudioDevice);
        }

        private void CheckVirtualSpeakerIsReady(MMDevice device)
        {
            // The old value is kept so that only a change from not ready to ready counts as an
            // edge.
            bool oldState = _virtualSpeakerReady;
            // The flag is ready only when a device exists and reports itself as a virtual audio
            // device, so a null device resets it to not ready.
            bool newState = _virtualSpeakerReady = (device != null && device.IsVirtualAudioDevice());

            if (newState && !oldState)
            {
                Logger.Log.Info("view", "CheckVirtualSpeakerIsReady: Conferencing app setup is complete");
                // Completion is queued on the dispatcher, so OnConferencingAppSetupComplete runs
                // after this call returns and not inline.
                Dispatcher.BeginInvoke((Action)OnConferencingAppSetupComplete);
            }
            else
                Logger.Log.Info("view", "CheckVirtualSpeakerIsReady: Status not changed.");
        }

        private void CheckConferencingAppSetup(AppState from, AppState to)
        {
            // Only three transitions reach the presenter: NotStarted to Starting, Starting to
            // Complete and Starting to TimedOut; all others are ignored.
            switch (from.ConferencingSetupState)
            {
                case AppConferencingSetupState.NotStarted:
                    if (to.ConferencingSetupState == AppConferencingSetupState.Starting)
                        Presenter.ConferencingAppSetupStarting();
                    break;

                case AppConferencingSetupState.Starting:
                    switch (to.ConferencingSetupState)
                    {
                        case AppConferencingSetupState.Complete:
                            Presenter.ConferencingAppSetupComplete();
                            break;

                        case AppConferencingSetupState.TimedOut:
                            Presenter.ConferencingAppSetupTimedOut();
                            break;
                    }

                    break;
            }
        }

        public void ResetSender()
        {
            // The toast is shown before the reset work begins.
            Toast.Add("toast.sender", "RESET");

            // Cleanup runs before reinitialization, so the new sender is set up only after the old
            // one has been torn down.
            CleanupSenderForReinitialize();
            ReInitializeSender();
        }

        /// <summary>
        /// Holds the string inputs and mode used when first connecting the sender, keyed by
        /// StringValEnums.
        /// </summary>
        private class InitialConnectVals
        {
            public enum StringValEnums
            {
                Input,
                RoomlistPath,
                UriPath,
                ParamCode,
                Address
            }

            public InitialConnectVals()
            {
                _stringVals = new Dictionary<StringValEnums, string>();
            }

            public string GetVal(StringValEnums val)
            {
                // A key that was never set reads as string.Empty instead of throwing.
                return _stringVals.ContainsKey(val) ? _stringVals[val] : string.Empty;
            }

            public void SetVal(StringValEnums eVal, string val)
            {
                // The first value stored for a key wins, and later SetVal calls for that key are
                // ignored.
                if (!_stringVals.ContainsKey(eVal))
                    _stringVals.Add(eVal, val);
            }

            public SenderOpeningMode Mode { get; set; }
            public ConnectViewModel.Option Option { get; set; }

            private Dictionary<StringValEnums, string> _stringVals;
        }

        /// <summary>
        /// Stages of the shell's close sequence, from idle through cleanup to closing.
        /// </summary>
        public enum WaitForClosingState
        {
            Idle,
            WaitForCleanup,
            WaitForClose,
            Closing
        }

        // Moved in from AppViewModel; Idle is the state a fresh shell starts in, the same as None.
        private enum CleanupState
        {
            None,
            Idle = None,
            CleanupRequested,
            CleanupCompleted
        }

        /// <summary>
        /// Ways the sender can be opened at startup: from an input file, a URI path, a setup IP
        /// address or the connect dialog.
        /// </summary>
        public enum SenderOpeningMode
        {
            None,
            Inputfile,
            UriPath,
            SetupIpAddress,
            ShowConnectDialog
        }

        /// <summary>
        /// Category names for log calls, matching literals such as "view" used directly elsewhere
        /// in this class.
        /// </summary>
        private static class LogCategory
        {
            public const string View = "view";
            public const string System = "system";
            public const string Audio = "audio";
            public const string Sender = "sender";
            public const string Update = "update";
        }

        /// <summary>
        /// Treats occupied as a set of position flags and returns the slots of the grid that
        /// contains them.
        /// </summary>
        IEnumerable<ScreenPosition> DeriveScreenLayout(ScreenPosition occupied)
        {
            // When nothing is occupied the whole screen is available, so a single fullscreen slot
            // is returned.
            if(occupied == ScreenPosition.None)
            return new[] { ScreenPosition.Fullscreen };
            else
            {
                IEnumerable<ScreenPosition[]> layouts = new[]
                {
                    new[] { ScreenPosition.Fullscreen },
                    new[] { ScreenPosition.FourUpperLeft, ScreenPosition.FourUpperRight, ScreenPosition.FourLowerLeft, ScreenPosition.FourLowerRight },
                    new[] { ScreenPosition.SixUpperLeft, ScreenPosition.SixUpperRight, ScreenPosition.SixCenterRight, ScreenPosition.SixLowerLeft, ScreenPosition.SixLowerCenter, ScreenPosition.SixLowerRight },
                    new[] { ScreenPosition.NineUpperLeft, ScreenPosition.NineUpperCenter, ScreenPosition.NineUpperRight,
                            ScreenPosition.NineCenterLeft, ScreenPosition.NineCenter, ScreenPosition.NineCenterRight,
                                ScreenPosition.NineLowerLeft, ScreenPosition.NineLowerCenter, ScreenPosition.NineLowerRight }
                };

                // Layouts are tried from fewest to most slots, and the first one owning any
                // occupied position wins.
                foreach(var layout in layouts.Where(_ => _.Any(entry => (occupied & entry) == entry)))
                    return layout;

                    // No layout matched any occupied bit, so the caller receives an empty sequence.
                    return new ScreenPosition[0];
                }
            }

        /// <summary>
        /// Clears the flag that marks a restart sequence as running, so a later restart can begin.
        /// </summary>
        internal void ResetRestartSequence()
        {
            _inRestartSequence = false;
        }
    }
}
