/*
 * Lets the user pick one of three session delegation options, held as a three-element boolean
 * array. The option is read from settings when the view loads, written back to settings and pushed
 * to the receiver when the array is replaced, and saved again on deactivation. It also shows a
 * splash panel whose OK button publishes a navigation event.
 */
using zalbera.app;
using zalbera.app.Settings;
using zalbera.Events;
using zalbera.Navigation;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Canvas;
using Crestron.Zalbera.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Canvas;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;

namespace zalbera.ViewModels
{
    [Export]
    internal class SessionRequestsViewModel : ConductedViewModelBase
    {
        private IEventAggregator _eventAggregator;
        private static string _tag = "zalbera.ViewModels.SessionRequestsViewModel";
        /// <summary>
        /// Holds one flag per option. The position of the first true flag plus one is the option
        /// number, 1 to 3.
        /// </summary>
        private bool[] _sessionDelegationOption;
        private Visibility _splashPanelVisibility = Visibility.Hidden;

        public SessionRequestsViewModel() : base()
        {
            _sessionDelegationOption = new bool[3];
        }

        #region Properties
        public Visibility SplashPanelVisibility
        {
            get { return _splashPanelVisibility; }
            set
            {
                UpdateProperty(ref _splashPanelVisibility, value, nameof(SplashPanelVisibility));
            }
        }

        /// <summary>
        /// The first true index plus one is cast to the enum. With no flag set, IndexOf returns -1,
        /// so the value is 0.
        /// </summary>
        public SessionDelegationOption SessionDelegationElection => (SessionDelegationOption)(Array.IndexOf(_sessionDelegationOption, true) + 1);

        /// <summary>
        /// Only replacing the whole array saves at once. Changing a single element does not run
        /// this setter, and such changes are saved when the screen deactivates.
        /// </summary>
        public bool[] SessionDelegationOption
        {
            get => _sessionDelegationOption;

            set
            {
                _sessionDelegationOption = value;
                SaveSessionDelegationDetail();
            }
        }

        /// <summary>
        /// For example, flags {false, true, false} give IndexOf 1, so the value is 2.
        /// </summary>
        public int SessionDelegation => Array.IndexOf(_sessionDelegationOption, true) + 1;

        public ScreenEx PreviouslyActive { get; set; }

        public static SessionRequestsViewModel ActiveVm { get; private set; }
        #endregion

        #region Methods
        public void SetupForSplash( bool enable )
        {
            SplashPanelVisibility = enable ? Visibility.Visible : Visibility.Hidden;
        }

        public void OnOKButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EventAggregator.Publish(new NavigationEvent(NavigationType.ConnectFromSplash));
            e.Handled = true;
        }

        /// <summary>
        /// The local setting is always written. The receiver is updated only when a receiver state
        /// id exists, each time under a new transaction id that both callbacks log.
        /// </summary>
        public void SaveSessionDelegationDetail()
        {
            IoC.Get<Settings>().SaveSessionDelegationOption(SessionDelegation);
            if (!String.IsNullOrEmpty(CanvasService.Instance.CanvasUserReceiverStateId))
            {
                var transactionId = CanvasService.Instance.GetNewTransactionId(CanvasService.Instance.CanvasUserSessionId);
                CanvasService.Instance.UpdateSessionDelegationOption(CanvasService.Instance.CanvasUserReceiverStateId,
                        transactionId,
                        (SessionDelegationOption)this.SessionDelegation,
                        (CanvasTaskResult result) => { Log.Info(_tag, $"SaveSessionDelegationDetail -- Success, from Receiver. Transaction Id: ['{transactionId}']"); },
                        (CanvasTaskResult result) => { Log.Info(_tag, $"SaveSessionDelegationDetail -- Fail, from Receiver. Transaction Id: ['{transactionId}'] | Fail Reason {result.ToString()}"); }
                    );
            }
        }
        #endregion

        #region Events
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction));

            // Falls back to the default when no option has been saved. The value must be 1 to 3,
            // otherwise indexing the three-element array throws.
            int option = IoC.Get<Settings>().SessionDelegationOption ?? Settings.Defaults.SessionDelegationOption;
            // Only the loaded option's flag is set; the other flags are left as they are.
            _sessionDelegationOption[option - 1] = true;
            // Element writes raise nothing, so the array property is announced by hand for the
            // bindings to read it.
            NotifyOfPropertyChange(nameof(SessionDelegationOption));
        }

        /// <summary>
        /// Saving here keeps any choice made by toggling elements in place, since those writes
        /// never reach the property setter.
        /// </summary>
        protected override void OnDeactivate( bool close )
        {
            SaveSessionDelegationDetail();
        }
        #endregion
    }
}
