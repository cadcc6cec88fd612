/*
 * Tracks the state that decides how a presenting view model's conferencing button and info message
 * are shown, and applies the result through _vm.WCButtonSet. Capability flags set by callers feed
 * UpdateWCButtonAndInfoNoInfoState, which derives the button and info state. UpdateWCButtonAndInfo
 * routes an incoming info state and holds it back while an exclusion is running.
 * SetWCExclusionPressStartStop starts or ends that exclusion from the stop and play/pause toggles.
 * Once a permanent-stop state is recorded, it blocks every update until Reset clears it.
 */
using zalbera.ViewModels;
using Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities
{
    class WCJoinBtnInfo
    {
        public bool HasPeripherals { get; set; } = false;
        public bool HasHDMISync { get; set; } = false;

        private static readonly string Tag = "zalbera.utilities.WCJoinBtnInfo";
        public PresentingViewModel _vm { get; private set; } = null;
        public bool IsPeripheralsInstalled { get; set; } = false;
        public bool IsConferencingSupported { get; set; } = false;
        public bool HasAdminPrivileges { get; set; } = false;
        /// <summary>
        /// Becomes non-Invalid when UpdateWCButtonAndInfo receives a permanent state. Both update
        /// methods then return early until any Reset, soft or hard, sets it back to Invalid.
        /// </summary>
        public PresentingViewModel.InfoStateEnum PermStop { get; private set; } = PresentingViewModel.InfoStateEnum.Invalid;
        /// <summary>
        /// The info state captured when an exclusion starts. While it is not Invalid,
        /// UpdateWCButtonAndInfo stores incoming states here instead of showing them. After the
        /// exclusion ends, a call with Invalid restores this state and clears it.
        /// </summary>
        public PresentingViewModel.InfoStateEnum WCExclude_Saved { get; private set; } = PresentingViewModel.InfoStateEnum.Invalid;
        /// <summary>
        /// Only SetWCExclusionPressStartStop and a hard Reset change this flag.
        /// </summary>
        public bool WCExclude_Started { get; private set; } = false;
        
        /// <summary>
        /// isPause chooses the toggle: false means the stop toggle, true means play/pause. The two
        /// read selection in opposite ways: the stop toggle starts an exclusion when it is not
        /// selected, and play/pause starts one when it is selected. Ending an exclusion clears only
        /// WCExclude_Started; the saved state stays for UpdateWCButtonAndInfo to restore.
        /// </summary>
        public void SetWCExclusionPressStartStop(bool isPause)
        {
            if (!isPause)
            {
                // the stop toggle button is being pressed
                if (!_vm.StopToggle.IsSelected)
                {
                    WCExclude_Saved = _vm.WCInfoState;
                    WCExclude_Started = true;
                    Log.Info(Tag, $"{nameof(SetWCExclusionPressStartStop)} (stoptoggle start) WCExclude_Saved={WCExclude_Saved}");
                }
                else
                {
                    WCExclude_Started = false;
                    Log.Info(Tag, $"{nameof(SetWCExclusionPressStartStop)} (stoptoggle stop) WCExclude_Started={WCExclude_Started}");
                }
            }
            else
            {
                // the play/pause button is being pressed
                if (isPause)
                {
                    // remote window is starting
                    if (_vm.PlayPauseToggle.IsSelected)
                    {
                        WCExclude_Saved = _vm.WCInfoState;
                        WCExclude_Started = true;
                        Log.Info(Tag, $"{nameof(SetWCExclusionPressStartStop)} (playpause start) WCExclude_Saved={WCExclude_Saved}");
                    }
                    else
                    {
                        WCExclude_Started = false;
                        Log.Info(Tag, $"{nameof(SetWCExclusionPressStartStop)} (playpause stop) WCExclude_Started={WCExclude_Started}");
                    }
                }
            }
        }

        /// <summary>
        /// presenterVM must not be null, because every update and toggle check dereferences _vm.
        /// </summary>
        public WCJoinBtnInfo(PresentingViewModel presenterVM)
        {
            _vm = presenterVM;
            Reset();
        }

        /// <summary>
        /// A soft reset clears only PermStop and keeps the capability flags and any exclusion in
        /// progress.
        /// </summary>
        public void Reset(bool softReset = false)
        {
            if (!softReset)
            {
                IsPeripheralsInstalled = false;
                IsConferencingSupported = false;
                HasAdminPrivileges = false;
                HasHDMISync = false;
                HasPeripherals = false;
                WCExclude_Saved = PresentingViewModel.InfoStateEnum.Invalid;
                WCExclude_Started = false;
            }
            PermStop = PresentingViewModel.InfoStateEnum.Invalid;
        }

        public void UpdateWCButtonAndInfo(PresentingViewModel.InfoStateEnum infoState = PresentingViewModel.InfoStateEnum.Invalid)
        {
            Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(start): infoState={infoState}, this=[{this}]");
            bool buttonInStop = false;
            bool buttonEnabled = false;
            // Without conferencing support, or after a permanent stop, nothing is shown or
            // changed.
            if (IsConferencingSupported == false || PermStop != PresentingViewModel.InfoStateEnum.Invalid)
            {
                Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(stop): permStop");
                return;
            }
            else if (WCExclude_Saved != PresentingViewModel.InfoStateEnum.Invalid)
            {
                // During an exclusion, a real incoming state replaces the saved one, so the latest
                // state is shown when the exclusion ends.
                if (infoState != PresentingViewModel.InfoStateEnum.Invalid)
                {
                    WCExclude_Saved = infoState;
                    Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(stop): WCExclude_Saved={WCExclude_Saved}");
                    return;
                }
                else
                {
                    // While the exclusion is still running, the button is shown out of stop and
                    // disabled, with the Dock message.
                    if (WCExclude_Started)
                    {
                        _vm.WCButtonSet(false, false, PresentingViewModel.InfoStateEnum.Dock);
                        Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(stop): moving to docked");
                        return;
                    }
                    else
                    {
                        // After the exclusion ends, the button is in stop only if the conference
                        // is live, and enabled only if the saved state was NormalOperations. For
                        // example, a saved NoPeripherals gives a disabled button with that
                        // message.
                        buttonInStop = _vm.WCFSMState == PresentingViewModel.PresentationWCState.InConference;
                        buttonEnabled = WCExclude_Saved == PresentingViewModel.InfoStateEnum.NormalOperations;
                        _vm.WCButtonSet(buttonInStop, buttonEnabled, WCExclude_Saved);
                        WCExclude_Saved = PresentingViewModel.InfoStateEnum.Invalid;
                        Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(stop): restoring from dock");
                        return;
                    }
                }
            }
            else
            {
                // Both locals are still false here, so the first two groups of cases show a
                // disabled, not-in-stop button with the given message.
                switch (infoState)
                {
                    case PresentingViewModel.InfoStateEnum.InConferenceNotOwner:
                    case PresentingViewModel.InfoStateEnum.NoPeripherals:
                    case PresentingViewModel.InfoStateEnum.Dock:
                    case PresentingViewModel.InfoStateEnum.NoHDMISyncOut:
                        _vm.WCButtonSet(buttonInStop, buttonEnabled, infoState);
                        break;
                    case PresentingViewModel.InfoStateEnum.NoWCInstall:
                    case PresentingViewModel.InfoStateEnum.ContactSystemAdmin:
                    case PresentingViewModel.InfoStateEnum.MinVerNotMet:
                    case PresentingViewModel.InfoStateEnum.NeedsReconnect:
                        PermStop = infoState;
                        _vm.WCButtonSet(buttonInStop, buttonEnabled, infoState);
                        break;
                    case PresentingViewModel.InfoStateEnum.NormalOperations:
                        UpdateWCButtonAndInfoNoInfoState(buttonInStop, buttonEnabled);
                        break;
                    case PresentingViewModel.InfoStateEnum.Invalid:
                        // A call with Invalid recomputes the state from the flags, unless the view
                        // model already shows no install, contact admin or no HDMI sync; those
                        // messages are left in place.
                        if ( (_vm.WCInfoState != PresentingViewModel.InfoStateEnum.NoWCInstall) &&
                            (_vm.WCInfoState != PresentingViewModel.InfoStateEnum.ContactSystemAdmin) &&
                            (_vm.WCInfoState != PresentingViewModel.InfoStateEnum.NoHDMISyncOut)) {
                            UpdateWCButtonAndInfoNoInfoState(buttonInStop, buttonEnabled);
                        } else {
                            Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(...) breaking cause of _vm.WCInfoState={_vm.WCInfoState}");
                        }
                        break;
                    default:
                        Log.Warn(Tag, $"{nameof(UpdateWCButtonAndInfo)}(...): ignoring unsupported infoState={infoState}");
                        break;
                }
            } 
            // The locals are passed to the helper by value, so this log shows false for both even
            // when the helper chose other values.
            Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfo)}(stop): buttonIsInStop={buttonInStop}, buttonIsEnabled={buttonEnabled}, infoState={infoState}");
        }

        public void UpdateWCButtonAndInfoNoInfoState(bool buttonIsInStop, bool buttonIsEnabled)
        {
            Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfoNoInfoState)}(start): buttonIsInStop={buttonIsInStop}, buttonIsEnabled={buttonIsEnabled}, this=[{this}]");
            if (IsConferencingSupported == false || PermStop != PresentingViewModel.InfoStateEnum.Invalid)
            {
                return;
            }
            // The checks run in order: no peripherals gives NoPeripherals, peripherals without
            // HDMI sync give NoHDMISyncOut, then the toggle check below picks Dock or
            // NormalOperations.
            PresentingViewModel.InfoStateEnum infoState = PresentingViewModel.InfoStateEnum.NormalOperations;
            if (HasPeripherals)
            {
                if (!HasHDMISync)
                {
                    buttonIsInStop = false;
                    buttonIsEnabled = false;
                    infoState = PresentingViewModel.InfoStateEnum.NoHDMISyncOut;
                }
                // DOCK on connect
                else if (!(_vm.PlayPauseToggle.IsSelected && !_vm.StopToggle.IsSelected))
                {
                    // Example: with peripherals and sync present and both play/pause and stop
                    // selected, the condition is true, so Dock is shown with the button disabled
                    // and its stop flag left as passed in.
                    Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfoNoInfoState)}(...): dock-on-connect case");
                    buttonIsEnabled = false;
                    infoState = PresentingViewModel.InfoStateEnum.Dock;
                }
                else
                {
                    // Only in this branch is the button enabled, and it shows stop while the
                    // conference state is InConference.
                    buttonIsInStop = _vm.WCFSMState == PresentingViewModel.PresentationWCState.InConference;
                    buttonIsEnabled = true;
                    infoState = PresentingViewModel.InfoStateEnum.NormalOperations;
                }
            }
            else
            {
                buttonIsInStop = false;
                buttonIsEnabled = false;
                infoState = PresentingViewModel.InfoStateEnum.NoPeripherals;
            }
            _vm.WCButtonSet(buttonIsInStop, buttonIsEnabled, infoState);
            Log.Info(Tag, $"{nameof(UpdateWCButtonAndInfoNoInfoState)}(stop): buttonIsInStop={buttonIsInStop}, buttonIsEnabled={buttonIsEnabled}, infoState={infoState}, this=[{this}]");
        }

        override public string ToString()
        {
            return $"Peripherals={IsPeripheralsInstalled}, ConfSupported={IsConferencingSupported}, Admin={HasAdminPrivileges}, PermStop={PermStop}, HasPeripherals={HasPeripherals} HasHDMISync={HasHDMISync}, WCExclude_Saved={WCExclude_Saved}, WCExclude_Started={WCExclude_Started}";
        }
    }
}
