/*
 * Shows the running build's version, configuration and build date next to the updater's live
 * status, and turns the dialog's OK button into an update or restart action. On initialization it
 * subscribes to four state-change events of the shared UpdaterViewModel, refreshes once and then
 * asks the updater to check for updates. Every event goes through UpdateStatus, which copies the
 * status text, switches the OK label to restart once an update is installed, and re-raises OK
 * enablement from CanUpdate.
 */
namespace zalbera.dialogs.confirm
{
    using app;
    using System;
    using Properties;
    using System.ComponentModel.Composition;
    using utilities;

    [Export]
    public class CheckUpdateViewModel : ConfirmContentViewModel
    {
        private readonly UpdaterViewModel   _updater;
        private String                      _status;
        private String                      _lastUpdateCheck;
        /// <summary>
        /// OkLabel reads this field, so replacing it only reaches listeners together with
        /// RaiseLabelsChanged.
        /// </summary>
        private String                      _okLabel = Resources.update_ucase;

        public CheckUpdateViewModel( UpdaterViewModel updater )
        {
            _updater = updater;
        }

        public override String OkLabel => _okLabel;
        public String Version => BuildSystem.Version;
        public String VersionLabel => Resources.version_label;
        public String Configuration => BuildSystem.Type;
        public String ConfigurationLabel => Resources.configuration_label;
        public String BuildDate => BuildSystem.TimestampView;
        public String BuildDateLabel => Resources.build_date_label;
        /// <summary>
        /// Starting value only; later enablement reaches listeners through the OkEnabled event
        /// raised in UpdateStatus.
        /// </summary>
        public override Boolean IsOkEnabled => false;
        public String UpdateLabel => Resources.update_label;
        public String Status
        {
            get { return _status; }
            set { UpdateProperty(ref( _status), value); }
        }
        public String StatusLabel => Resources.status_label;
        public String LastUpdateCheck
        {
            get { return _lastUpdateCheck; }
            set { UpdateProperty(ref( _lastUpdateCheck), value); }
        }
        public String LastUpdateCheckLabel => Resources.last_update_check_lebel;
        public String InstalledLabel => Resources.installed_label;

        protected override void OnInitialize()
        {
            UpdaterViewModel updater = _updater;

            // The label is switched before subscribing, so a dialog opened after an update already
            // finished shows restart at once.
            if (updater.IsUpdated)
            {
                _okLabel = Resources.restart;
                RaiseLabelsChanged();
            }

            updater.IsCheckingForUpdatesChanged += ( m, b ) => UpdateStatus(m);
            updater.IsUpdateAvailableChanged += ( m, b ) => UpdateStatus(m);
            updater.IsUpdatingChanged += ( m, b ) => UpdateStatus(m);
            updater.IsUpdatedChanged += ( m, b ) => UpdateStatus(m);

            // The initial refresh fills the status before CheckForUpdate runs, so the text is
            // shown even if no event fires.
            UpdateStatus(updater);
            _updater.CheckForUpdate();

            base.OnInitialize();
        }

        private void UpdateStatus( UpdaterViewModel updater )
        {
            Status = updater.Status;
            LastUpdateCheck = updater.LastCheckForUpdateView;

            if (updater.IsUpdated)
            {
                _okLabel = Resources.restart;
                RaiseLabelsChanged();
            }

            RaiseOkEnabled(CanUpdate(updater));
        }

        /// <summary>
        /// Example: update available, not updating, not checking gives true; the same while a check
        /// runs gives false, so OK stays disabled during any running operation.
        /// </summary>
        private static Boolean CanUpdate( UpdaterViewModel updater )
        {
            return (updater.IsUpdateAvailable || updater.IsUpdated) && 
                   updater.IsUpdating == false && updater.IsCheckingForUpdates == false;
        }

        /// <summary>
        /// Only reports whether updating is possible now; the update itself is not started here.
        /// </summary>
        public override Boolean Ok()
        {
            return CanUpdate(_updater);
        }

        public override Boolean Cancel()
        {
            return false;
        }
    }
}
