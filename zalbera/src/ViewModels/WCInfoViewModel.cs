/*
 * Drives the info screen shown before a WC session is joined. Configure supplies the presenting
 * view model, and SetControlStates reflects whether WC already runs and flags a normal open on the
 * presenter. Join and ForceClose tell the presenter whether to start WC and then publish a Back
 * navigation. Configure must come first, since the presenter is used without a null check.
 */
using Crestron.Zalbera.Common.Impl.Logger;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;

namespace zalbera.ViewModels
{
    [Export]
    public class WCInfoViewModel : ConductedViewModelBase
    {
        private static string _tag = "zalbera.ViewModels.WCInfoViewModel";
        private static Uri _helpUri =
            new System.Uri("https://support.example/app/answers/detail/a_id/1001138");

        public WCInfoViewModel()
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

        private Visibility _visibility_Mic;
        public Visibility Visibility_Mic
        {
            get => _visibility_Mic;
            set => UpdateProperty(ref _visibility_Mic, value);
        }

        private Visibility _visibility_Speaker;
        public Visibility Visibility_Speaker
        {
            get => _visibility_Speaker;
            set => UpdateProperty(ref _visibility_Speaker, value);
        }

        private Visibility _visibility_Camera;
        public Visibility Visibility_Camera
        {
            get => _visibility_Camera;
            set => UpdateProperty(ref _visibility_Camera, value);
        }

        /// <summary>
        /// Starts collapsed; unlike the other visibilities, which default to Visible, this one
        /// shows only after SetControlStates reports WC running.
        /// </summary>
        private Visibility _visibility_IsAlreadyConnected = Visibility.Collapsed;
        public Visibility Visibility_IsAlreadyConnected
        {
            get => _visibility_IsAlreadyConnected;
            set => UpdateProperty(ref _visibility_IsAlreadyConnected, value);
        }

        private bool _wcButtonChecked;
        public bool WCButtonChecked
        {
            get => _wcButtonChecked;
            set => UpdateProperty(ref _wcButtonChecked, value);
        }

        #endregion

        public void Configure(Dispatcher dispatcher, PresentingViewModel presenter)
        {
            Dispatcher = dispatcher;
            Presenter = presenter;
        }

        /// <summary>
        /// Shows the already-connected notice and checks the button when WC is running. It also
        /// records on the presenter that the screen was opened normally, which ForceClose relies
        /// on.
        /// </summary>
        public void SetControlStates(bool wcIsRunning)
        {
            Visibility_IsAlreadyConnected = wcIsRunning ? Visibility.Visible : Visibility.Collapsed;
            WCButtonChecked = wcIsRunning;

            Presenter.IsNormalWCOpen = true;
        }

        /// <summary>
        /// Tells the presenter that the request came from this screen and WC should start, then
        /// navigates back so the presenter can act on it.
        /// </summary>
        public void OnJoinPressed()
        {
            Presenter.StartStopWCFromInfo = true;
            EventAggregator.Publish(new Events.NavigationEvent(Navigation.NavigationType.Back));
        }

        /// <summary>
        /// Acts only when the screen was opened normally. It then clears the start request and
        /// navigates back, so repeated or early calls do nothing.
        /// </summary>
        public void ForceClose()
        {
            if (Presenter.IsNormalWCOpen)
            {
                Presenter.StartStopWCFromInfo = false;
                EventAggregator.Publish(new Events.NavigationEvent(Navigation.NavigationType.Back));
            }
        }

        public void OnNavigateHelpUri()
        {
            Log.Info(_tag, "OnNavigateHelpUri -- Calling NavigateUri.");
            NavigateUri(_helpUri);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            PublishBackButtonVisibleEvent(true);
        }
    }
}
