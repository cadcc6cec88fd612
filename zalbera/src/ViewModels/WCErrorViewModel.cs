/*
 * Shows the error screen for problems found before a WC session can start. The presenting screen
 * calls Configure, then SetControlStates with an info state. That state sets the localized message
 * and whether the driver download link is visible. The two link handlers log and open fixed pages
 * through NavigateUri, and activation shows the back button.
 */
using Crestron.Zalbera.Common.Impl.Logger;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;

namespace zalbera.ViewModels
{
    [Export]
    public class WCErrorViewModel : ConductedViewModelBase
    {
        /// <summary>
        /// Tag used for this class's log entries.
        /// </summary>
        private static string _tag = "zalbera.ViewModels.WCErrorViewModel";
        /// <summary>
        /// Page opened by the driver download link.
        /// </summary>
        private static Uri _downloadDriverUri =
            new Uri("https://downloads.example/PeripheralInstaller");
        /// <summary>
        /// Page opened by the help link.
        /// </summary>
        private static Uri _helpUri =
            new System.Uri("https://support.example/app/answers/detail/a_id/1001138");

        public WCErrorViewModel()
        { }

        #region .net bindings
        public Dispatcher Dispatcher
        {
            get;
            private set;
        }

        public PresentingViewModel Presenter
        {
            get;
            private set;
        }

        private string _mainErrorText = string.Empty;
        public string MainErrorText
        {
            get { return _mainErrorText; }
            set { UpdateProperty(ref _mainErrorText, value); }
        }

        /// <summary>
        /// Visibility's default is Visible, so the download link shows until SetControlStates first
        /// runs.
        /// </summary>
        private Visibility _visibility_DownloadDriver;
        public Visibility Visibility_DownloadDriver
        {
            get => _visibility_DownloadDriver;
            set => UpdateProperty(ref _visibility_DownloadDriver, value);
        }

        #endregion

        /// <summary>
        /// Stores the dispatcher and presenting view model; nothing here checks that it was called.
        /// </summary>
        public void Configure(Dispatcher dispatcher, PresentingViewModel presenter)
        {
            Dispatcher = dispatcher;
            Presenter = presenter;
        }

        public void SetControlStates(PresentingViewModel.InfoStateEnum info)
        {
            // Only the NoWCInstall state offers the driver download; every other state collapses
            // the link.
            Visibility_DownloadDriver = info == PresentingViewModel.InfoStateEnum.NoWCInstall ? Visibility.Visible : Visibility.Collapsed;

            switch(info)
            {
                case PresentingViewModel.InfoStateEnum.NoWCInstall:
                    MainErrorText = Properties.Resources.AM22_WC_Error_NoDrivers;
                    break;
                case PresentingViewModel.InfoStateEnum.MinVerNotMet:
                    MainErrorText = Properties.Resources.AM22_WC_Error_MinVer;
                    break;
                case PresentingViewModel.InfoStateEnum.ContactSystemAdmin:
                    MainErrorText = Properties.Resources.AM22_WC_Error_ContactSystemAdmin;
                    break;
                case PresentingViewModel.InfoStateEnum.InConferenceNotOwner:
                    MainErrorText = Properties.Resources.AM22_WC_Error_PeripheralsInUse;
                    break;
                case PresentingViewModel.InfoStateEnum.NoHDMISyncOut:
                    MainErrorText = Properties.Resources.AM22_WC_Error_NoHDMISyncOut;
                    break;
                case PresentingViewModel.InfoStateEnum.NoPeripherals:
                    MainErrorText = Properties.Resources.AM22_WC_Error_NoPeripherals;
                    break;
                case PresentingViewModel.InfoStateEnum.Dock:
                    MainErrorText = Properties.Resources.AM22_WC_Error_Dock;
                    break;
                case PresentingViewModel.InfoStateEnum.NeedsReconnect:
                    MainErrorText = Properties.Resources.AM22_WC_Error_Reconnect;
                    break;

                // Any state not listed, including ones added later to the enum, clears the message
                // instead of keeping the previous text.
                default:
                    MainErrorText = string.Empty;
                    break;
            }
        }

        public void OnNavigateDownloadDriverUri()
        {
            Log.Info(_tag, "OnNavigateDownloadDriverUri -- Calling NavigateUri.");
            NavigateUri(_downloadDriverUri);
        }

        public void OnNavigateHelpUri()
        {
            Log.Info(_tag, "OnNavigateHelpUri -- Calling NavigateUri.");
            NavigateUri(_helpUri);
        }

        /// <summary>
        /// The error screen always shows the back button once activated.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            PublishBackButtonVisibleEvent(true);
        }
    }
}
