/*
 * Drives the check-for-update screen: on activation it asks the shared updater to check for an
 * update, then mirrors the updater's state into status text, a busy spinner, the back button and a
 * single action button. Each of the updater's four state-change events feeds UpdateStatus.
 * UpdateStatus picks one state and raises change notifications for the computed properties the
 * view binds to. The same button either installs an available update or, once the updater reports
 * an update installed, restarts through the shell. Leaving through GoBack shuts the updater down.
 */
using System;
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Logger;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using zalbera.app;
using zalbera.Events;
using Crestron.Zalbera.Common.Interfaces.Canvas;
using Crestron.Zalbera.Presentation.Core;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System.Windows;

namespace zalbera.ViewModels
{
    [Export]
    internal class CheckForUpdateViewModel
        : ConductedViewModelBase, System.ComponentModel.INotifyPropertyChanged
    {
        private UpdaterViewModel _updater;
        private ShellViewModel _shellVM;
        /// <summary>
        /// True only after UpdateStatus has seen an installed update; the button click then
        /// restarts instead of updating, and the flag is cleared again after every click and at the
        /// start of every full UpdateStatus.
        /// </summary>
        private bool _restart;
        /// <summary>
        /// Gates UpdateStatus: while false, updater events only refresh the last-check date and
        /// leave the spinner, back button and labels alone. It is set in OnActivate and cleared in
        /// ShutDown.
        /// </summary>
        private bool _isInitComplete;
        private DateTime _lastUpdateCheck;
        private SpinnerViewModel _spinnerVM;
        private string _updateButtonTooltip;
        private string _updateButtonLabel;

        public string Version => BuildSystem.Version;

        public string VersionLabel => zalbera.Properties.Resources.version_label_mixedCase;

        public string UpdateVersion => _updater.UpdateVersion;

        public string Configuration => BuildSystem.Type;

        public string ConfigurationLabel => zalbera.Properties.Resources.configuration_label;

        /// <summary>
        /// Formatted as full weekday name, full month name, two-digit day and four-digit year.
        /// </summary>
        public string BuildDate => BuildSystem.TimestampLocal.ToString("dddd, MMMM dd, yyyy");

        public string BuildDateLabel => zalbera.Properties.Resources.build_date_label_mixedCase;

        public string UpdateLabel => zalbera.Properties.Resources.update_label;

        public string UpdateStatusStr { get; private set; }

        public string StatusLabel => zalbera.Properties.Resources.status_label;

        public string WarningInfo => _updater.UpdateWarning;

        public string LastUpdateCheck => _lastUpdateCheck.ToString("dddd, MMMM dd, yyyy");

        public string LastUpdateCheckLabel => zalbera.Properties.Resources.last_update_check_lebel;

        public string InstalledLabel => zalbera.Properties.Resources.installed_label;

        /// <summary>
        /// A non-empty updater warning replaces the generic new-update text.
        /// </summary>
        public string NewUpdate
        {
            get
            {
                if (!String.IsNullOrEmpty(WarningInfo))
                {
                    return WarningInfo;
                }
                return zalbera.Properties.Resources.New_Update;
            }
        }

        public string UpdateButtonLabel
        {
            get
            {
                return _updateButtonLabel;
            }

            private set
            {
                _updateButtonLabel = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UpdateButtonLabel)));
            }
        }

        public string UpdateButtonTooltip
        {
            get
            {
                return _updateButtonTooltip;
            }
            private set
            {
                _updateButtonTooltip = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UpdateButtonTooltip)));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public CheckForUpdateViewModel()
        {

        }

        /// <summary>
        /// True only when an update is available or already installed, and the updater is neither
        /// updating nor checking. For example, available with no check or update running gives
        /// !(false || false || false), which is true. With a check running the inner expression is
        /// true, so the result is false.
        /// </summary>
        public bool IsUpdateEnabled
        {
            get
            {
                if (!(!_updater.IsUpdateAvailable && !_updater.IsUpdated || _updater.IsUpdating || _updater.IsCheckingForUpdates))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public Visibility IsUpdateVisible
        {
            get
            {
                if (IsUpdateEnabled)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public object SpinnerView { get; private set; }

        /// <summary>
        /// Marking the event handled stops the mouse-button event from being routed further.
        /// </summary>
        public void OnUpdateButtonClick( object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_restart)
            {
                _shellVM.OnMenuRestartClicked();
            }
            else
            {
                _updater.Update();
            }
            _restart = false;
            e.Handled = true;
        }

        private void ShutDown()
        {
            _isInitComplete = false;
            _updater.Shutdown();
            NormalCursor();
        }

        /// <summary>
        /// All four updater events route to the same UpdateStatus, so the order in which they fire
        /// does not matter; each call re-reads the updater's flags.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _spinnerVM = IoC.Get<SpinnerViewModel>();
            SpinnerView = _spinnerVM;
            _updater = IoC.Get<UpdaterViewModel>();
            _restart = false;
            _shellVM = IoC.Get<ShellViewModel>();
            if(_updater == null)
            {
                _updater = IoC.Get<UpdaterViewModel>();
            }

            UpdateButtonLabel = zalbera.Properties.Resources.update_mixedcase;
            UpdateButtonTooltip = zalbera.Properties.Resources.AM22_Update_button;


            // On first initialization _isInitComplete is still false, so this call only refreshes
            // _lastUpdateCheck.
            UpdateStatus();

            _updater.IsCheckingForUpdatesChanged +=
                ( UpdaterViewModel m, bool b ) =>
                {
                    UpdateStatus();
                };

            _updater.IsUpdateAvailableChanged +=
                ( UpdaterViewModel m, bool b ) =>
                {
                    UpdateStatus();
                };

            _updater.IsUpdatingChanged +=
                ( UpdaterViewModel m, bool b ) =>
                {
                    UpdateStatus();
                };
            _updater.IsUpdatedChanged +=
                (UpdaterViewModel m, bool b) =>
                {
                    UpdateStatus();
                };
        }

        /// <summary>
        /// The spinner is shown before the check starts, using whatever status text is current.
        /// _isInitComplete must be set before UpdateStatus runs, otherwise that call would return
        /// early.
        /// </summary>
        protected override void OnActivate()
        {
            BusySpinner();
            base.OnActivate();
            _isInitComplete = true;
            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction));

            UpdateStatus();
            // The check runs after the flag is set, so the state-change events it raises drive the
            // full UpdateStatus path.
            _updater.CheckForUpdate("OnActivate");
            // UpdateStatusStr is an auto-property whose setter raises nothing, so changes to it
            // are announced by hand.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UpdateStatusStr)));
        }

        /// <summary>
        /// The back button stays visible while busy, so the user can leave during a check or
        /// install.
        /// </summary>
        private void BusySpinner()
        {
            _spinnerVM.Message = UpdateStatusStr;
            PublishBackButtonVisibleEvent(true);
            _spinnerVM.IsVisible = true;
        }

        /// <summary>
        /// The back button is hidden unless the caller asks for it, as in the available and
        /// not-available states.
        /// </summary>
        private void NormalCursor(bool isBackButtonVisible = false)
        {
            PublishBackButtonVisibleEvent(isBackButtonVisible);
            _spinnerVM.IsVisible = false;
        }

        private void UpdateStatus()
        {
            // When the updater has never recorded a check, the current time is shown instead.
            _lastUpdateCheck = _updater.LastCheckForUpdate.HasValue ? _updater.LastCheckForUpdate.GetValueOrDefault() : DateTime.Now;

            if (!_isInitComplete)
            {
                return;
            }
            UpdateStatusStrings();
            _restart = false;

            // States are tested in a fixed priority: checking, then updating, then installed, then
            // available, then none. Only the first match is applied.
            if (_updater.IsCheckingForUpdates)
            {
                UpdateStatusStr = zalbera.Properties.Resources.checking_for_update;
                BusySpinner();
            }
            else if (_updater.IsUpdating)
            {
                UpdateStatusStr = zalbera.Properties.Resources.updating;
                BusySpinner();
            }
            else if (_updater.IsUpdated)
            {
                _restart = true;
                UpdateStatusStr = zalbera.Properties.Resources.update_complete;
                UpdateButtonLabel = zalbera.Properties.Resources.restartMixedCase;
                UpdateButtonTooltip = zalbera.Properties.Resources.AM22_Restart_button;
                NormalCursor();
            }
            else if (_updater.IsUpdateAvailable)
            {
                UpdateStatusStr = zalbera.Properties.Resources.update_available;
                UpdateButtonLabel = zalbera.Properties.Resources.update_mixedcase;
                UpdateButtonTooltip = zalbera.Properties.Resources.AM22_Update_button;
                NormalCursor(true);
            }
            else
            {
                // This branch sets the tooltip but leaves the button label as it was.
                UpdateStatusStr = zalbera.Properties.Resources.update_not_available;
                UpdateButtonTooltip = zalbera.Properties.Resources.update_not_available;
                NormalCursor(true);
            }
            // Every property below is computed from updater state and raises nothing itself, so
            // each must be announced here for the view to refresh.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsUpdateVisible)));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsUpdateEnabled)));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UpdateStatusStr)));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UpdateVersion)));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(NewUpdate)));
        }

        private void UpdateStatusStrings()
        {
            if (_updater.IsUpdated)
            {
                UpdateButtonLabel = zalbera.Properties.Resources.restart;
                UpdateButtonTooltip = zalbera.Properties.Resources.AM22_Restart_button;
            }
        }

        /// <summary>
        /// The updater is shut down and the spinner hidden before the base navigation runs.
        /// </summary>
        protected override void GoBack()
        {
            ShutDown();
            base.GoBack();
        }
    }
}
