/*
 * About content listing build details, the operating system, the versions of the supplied
 * libraries and the updater's latest status. The library list is copied once in the constructor,
 * and Service formats it into one line per library on every read. On initialization it takes the
 * shared UpdaterViewModel from the IoC container, subscribes Update to its four state-change
 * events and fills the update fields once. ShowUpdateStatus turns true only once the updater has
 * recorded a check time. Dismissed returns true.
 */
namespace zalbera.dialogs.notifications
{
    using zalbera.app;
    using zalbera.services.definitions;
    using Caliburn.Micro;
    using Caliburn.Micro.Toolkit.ComponentModel;
    using zalbera.utilities;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;

    [Export]
    public class AboutViewModel : ScreenEx,
        INotificationContent
    {
        private bool                            _showUpdateStatus;
        private string                          _updateStatus;
        private string                          _lastUpdateCheck;
        private IEnumerable<LibraryInformation> _libraries;

        public AboutViewModel( IEnumerable<LibraryInformation> libraries )
        {
            // ToList copies the sequence once, so Service can enumerate it on every read without
            // re-running a lazy query; a null argument throws here.
            _libraries = libraries.ToList();
        }
        
        public string Copyright => BuildSystem.Copyright;
        /// <summary>
        /// Example: version "1.2" with configuration "Release" reads "1.2 [Release]".
        /// </summary>
        public string Version => $"{BuildSystem.Version} [{Configuration}]";
        public string VersionLabel => Resources.version_label;
        public string SdkVersion => "0000";
        public string Service
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                bool          input   = false;

                foreach (LibraryInformation info in _libraries)
                {
                    // The newline goes before every entry except the first, so there is no
                    // trailing separator; an empty list yields an empty string.
                    if (input)
                        builder.Append(Environment.NewLine);

                    input = true;
                    // Each line reads service, then version and timestamp in brackets, with the
                    // timestamp formatted as year-month-day with dashes.
                    builder.AppendFormat("{0} [{1} {2}]", info.Service, info.Version, info.Timestamp.ToString("yyyy-MM-dd"));
                }

                return builder.ToString();
            }
        }
        public string ServiceLabel => Resources.service_label;
        public string Configuration => BuildSystem.Type;
        public string ConfigurationLabel => Resources.configuration_label;
        public string BuildDate => BuildSystem.TimestampView;
        public string BuildDateLabel => Resources.build_date_label;
        public string SystemVersion
        {
            get
            {
                String name     = zalbera.utilities.SystemInfo.OS.ProductString;
                String arch     = zalbera.utilities.SystemInfo.OS.ArchitectureString;
                String version  = zalbera.utilities.SystemInfo.OS.VersionString;
                String winVer   = zalbera.utilities.SystemInfo.OS.WinVer;
                // WinVer is appended in brackets only when non-blank; otherwise the text ends at
                // the version with no empty brackets.
                String osver    = !String.IsNullOrWhiteSpace(winVer) ? $" [{winVer}]" : String.Empty;

                return $"{name} ({arch}) {version}{osver}";
            }
        }
        public string SystemVersionLabel => Resources.system_label;
        public bool ShowUpdateStatus
        {
            get { return _showUpdateStatus; }
            set { UpdateProperty(ref _showUpdateStatus, value); }
        }
        public string UpdateStatus
        {
            get { return _updateStatus; }
            set { UpdateProperty(ref( _updateStatus), value); }
        }
        public string UpdateStatusLabel => Resources.update_status_label;
        public string LastUpdateCheck
        {
            get { return _lastUpdateCheck; }
            set { UpdateProperty(ref( _lastUpdateCheck), value); }
        }
        public string LastUpdateCheckLabel => Resources.last_update_check_lebel;
        public string AllRightsReservedLabel => Resources.all_rights_reserved;

        public Boolean Dismissed()
        {
            return true;
        }

        protected override void OnInitialize()
        {
            // Resolved from the container rather than passed to the constructor, so it is the same
            // updater instance the container returns elsewhere.
            UpdaterViewModel updater = IoC.Get<UpdaterViewModel>();

            updater.IsCheckingForUpdatesChanged += ( m, b ) => Update(m);
            updater.IsUpdateAvailableChanged += ( m, b ) => Update(m);
            updater.IsUpdatingChanged += ( m, b ) => Update(m);
            updater.IsUpdatedChanged += ( m, b ) => Update(m);

            Update(updater);

            base.OnInitialize();
        }

        private void Update(UpdaterViewModel updater)
        {
            // Without a recorded check time, the status area stays hidden, even though the status
            // and check text are still copied.
            ShowUpdateStatus = updater.LastCheckForUpdate.HasValue;
            UpdateStatus = updater.Status;
            LastUpdateCheck = updater.LastCheckForUpdateView;
        }
    }
}
