using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;

using CaliburnEx = Caliburn.Micro.Toolkit;

using CrestronZalberaPresentationCore = Crestron.Zalbera.Presentation.Core;
using CrestronZalberaPresentationCoreUtilities = Crestron.Zalbera.Presentation.Core.Utilities;

using zalbera.utilities.extensions;
using Caliburn.Micro;
using zalbera.app;

namespace zalbera.dialogs.notifications
{
    [Export(typeof(AboutViewModelDeprecated))]
    public class AboutViewModelDeprecated : CaliburnEx.ComponentModel.ScreenEx, INotificationContent
    {
        private bool _showUpdateStatus;
        private string _updateStatus;
        private string _lastUpdateCheck;

        private IEnumerable<CrestronZalberaPresentationCoreUtilities.LibraryInformation> _libraries;

        public AboutViewModelDeprecated(IEnumerable<CrestronZalberaPresentationCoreUtilities.LibraryInformation> libraries)
        {
            // Copies the sequence once so the Service getter enumerates a fixed list and never
            // re-runs a lazy query.
            _libraries = libraries.ToList();
        }

        /// <summary>
        /// These read-only getters raise no change notification; they show whatever the build
        /// system holds when the binding reads them.
        /// </summary>
        public string Copyright { get { return CrestronZalberaPresentationCore.BuildSystem.Copyright; } }

        public string Version { get { return string.Format("{0}", CrestronZalberaPresentationCore.BuildSystem.Version); } }

        public string VersionLabel { get { return zalbera.Properties.Resources.version_label; } }

        public string SdkVersion { get { return "0000"; } }

        public string Service
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var lib in _libraries)
                {
                    // Joins service names with single spaces: services a and b give "a b", and no
                    // libraries give an empty string.
                    if (sb.Length > 0) sb.Append(" ");
                    sb.AppendFormat("{0}", lib.Service);
                }

                return sb.ToString();
            }
        }

        public string ServiceLabel { get { return zalbera.Properties.Resources.service_label; } }

        public string Configuration { get { return CrestronZalberaPresentationCore.BuildSystem.Type; } }

        public string ConfigurationLabel { get { return zalbera.Properties.Resources.configuration_label; } }

        /// <summary>
        /// Long form with weekday and month names, a two-digit day and a four-digit year, formatted
        /// with the current culture.
        /// </summary>
        public string BuildDate { get { return CrestronZalberaPresentationCore.BuildSystem.TimestampLocal.ToString("dddd, MMMM dd, yyyy"); } }

        public string BuildDateLabel { get { return zalbera.Properties.Resources.build_date_label; } }

        public string SystemVersion {
            get {
                var ra = CrestronZalberaPresentationCoreUtilities.SystemInfo.OS.WinVer;
                // Produces "P (A) V" from the product, architecture and version strings, and
                // appends " [R]" only when the WinVer value R is not blank or whitespace.
                return string.Format("{0} ({1}) {2}{3}",
                    CrestronZalberaPresentationCoreUtilities.SystemInfo.OS.ProductString,
                    CrestronZalberaPresentationCoreUtilities.SystemInfo.OS.ArchitectureString,
                    CrestronZalberaPresentationCoreUtilities.SystemInfo.OS.VersionString,
                    !string.IsNullOrWhiteSpace(ra) ? string.Format(" [{0}]", ra) : string.Empty);
            }
        }

        public string SystemVersionLabel { get {
                return zalbera.Properties.Resources.system_label; } }

        public bool ShowUpdateStatus
        {
            get { return _showUpdateStatus; }
            set { UpdateProperty(ref _showUpdateStatus, value); }
        }

        public string UpdateStatus
        {
            get { return _updateStatus; }
            set { UpdateProperty(ref _updateStatus, value); }
        }

        public string UpdateStatusLabel { get { return zalbera.Properties.Resources.update_status_label; } }

        public string LastUpdateCheck
        {
            get { return _lastUpdateCheck; }
            set { UpdateProperty(ref _lastUpdateCheck, value); }
        }

        public string LastUpdateCheckLabel { get { return zalbera.Properties.Resources.last_update_check_lebel; } }

        public string AllRightsReservedLabel { get { return zalbera.Properties.Resources.all_rights_reserved; } }

        public bool Dismissed()
        {
            // No confirmation step: a dismiss click on this content always yields true.
            return true;
        }

        protected override void OnInitialize()
        {
            var UpdateManager = Caliburn.Micro.IoC.Get<UpdaterViewModel>();
            // Each handler ignores the event's boolean argument and re-reads all three values from
            // the updater it receives.
            UpdateManager.IsCheckingForUpdatesChanged += (m, b) => { Update(m); };
            UpdateManager.IsUpdateAvailableChanged += (m, b) => { Update(m); };
            UpdateManager.IsUpdatingChanged += (m, b) => { Update(m); };
            UpdateManager.IsUpdatedChanged += (m, b) => { Update(m); };
            // Initial read, so the fields are filled before any event fires.
            Update(UpdateManager);
            base.OnInitialize();
        }

        private void Update(UpdaterViewModel UpdateManager)
        {
            // The status row shows only once the updater has recorded a last check time.
            ShowUpdateStatus = UpdateManager.LastCheckForUpdate != null;
            UpdateStatus = UpdateManager.Status;
            LastUpdateCheck = UpdateManager.LastCheckForUpdateView;
        }
    }
}
