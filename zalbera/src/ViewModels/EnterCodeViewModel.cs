/*
 * Prompts the user for a code needed to connect to a host and hands the result to callbacks
 * supplied by the caller. Configure must run before Ok or Cancel, since both invoke the stored
 * callbacks. Each activation clears the entry and focuses it. A non-blank code shows the spinner
 * and calls the success action with this view model. A blank code calls the failure action.
 * Cancelling calls the failure action, publishes disconnect and connection-lost events, then
 * navigates back.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Caliburn.Micro;
using zalbera.Events;
using zalbera.Properties;

namespace zalbera.ViewModels
{
    [Export]
    public class EnterCodeViewModel : ConductedViewModelBase
    {
        private string _host;
        private bool _enableInputPrompt = true;
        /// <summary>
        /// Called with this view model, the endpoint and the entered code. Passing the view model
        /// lets the callback reach public members such as Reset.
        /// </summary>
        private Action<EnterCodeViewModel, string, string> _successAction;
        /// <summary>
        /// Called with the configured name and endpoint.
        /// </summary>
        private Action<string, string> _failedAction;
        private string _endpoint;
        private string _name;
        private string _input;
        private bool _canConnect;
        private bool _selectAll;
        private bool _entryBoxHasFocus;
        public void Configure(string host, string endpoint, string name, Action<EnterCodeViewModel, string, string> successAction, Action<string, string> failedAction)
        {
            PromptTitle = Resources.AM22_Enter_Code;
            _host = host;
            _endpoint = endpoint;
            _name = name;
            _successAction = successAction;
            _failedAction = failedAction;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Runs the validator once on the current value, so CanConnect starts false while Input
            // is still null.
            OnValidateInput(string.Empty, Input);
            Spinner = IoC.Get<SpinnerViewModel>();
            // Marks this screen to be dropped when navigated away from.
            IsTransient = true;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction, null, 0,0, string.Empty));

            if (Spinner != null)
            {
                Spinner.Message = Resources.AM22_Enter_Code_Busy + " " + _host;
            }
            // Clears a code left from an earlier visit. The setter passes OnValidateInput to
            // UpdateProperty, which ties CanConnect to the new value.
            Input = null;
            EntryBoxHasFocus = true;
        }

        public string PromptTitle { get; set; }

        public bool EntryBoxHasFocus
        {
            get => _entryBoxHasFocus;
            set
            {
                _entryBoxHasFocus = value;
                NotifyOfPropertyChange(nameof(EntryBoxHasFocus));
            }
        }

        public SpinnerViewModel Spinner { get; set; }

        public string Input
        {
            get => _input;
            set => UpdateProperty(ref _input, value, OnInputChanged, OnValidateInput);
        }

        private void OnInputChanged(string old, string @new)
        {
            NotifyOfPropertyChange(nameof(Input));
        }

        private void OnValidateInput(string old, string @new)
        {
            // Whitespace-only input counts as blank, so "   " leaves CanConnect false.
            var canConnect = !string.IsNullOrWhiteSpace(@new);
            CanConnect = canConnect;
        }

        public bool EnableInputPrompt
        {
            get => _enableInputPrompt;
            set => UpdateProperty(ref _enableInputPrompt, value);
        }

        public bool CanConnect
        {
            get => _canConnect;
            set => UpdateProperty(ref _canConnect, value, OnCanConnectChanged);
        }

        private void OnCanConnectChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(CanConnect));
        }

        /// <summary>
        /// Returns the prompt to an editable state after a connection attempt by hiding the
        /// spinner, reselecting the text and refocusing the entry box.
        /// </summary>
        public void Reset()
        {
            if (Spinner != null)
            {
                Spinner.IsVisible = false;
            }
            // Setting false first makes the next assignment to true a real change. The view then
            // sees SelectAll become true even when it already was.
            SelectAll = false;
            SelectAll = true;

            // Set focus again to enter code field
            EntryBoxHasFocus = true;
        }

        public bool SelectAll
        {
            get => _selectAll;
            set => UpdateProperty(ref _selectAll, value, SelectAllOnChanged);
        }

        private void SelectAllOnChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(SelectAll));
        }

        public void OnInputKeyPressed(KeyEventArgs e)
        {
            // Only Return and Escape are handled, and every other key is ignored.
            switch (e.Key)
            {
                case Key.Return:
                    Ok();
                    break;
                case Key.Escape:
                    Cancel();
                    break;
            }
        }

        public void OnOkButton_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnOkClicked();
            // Marks the mouse-down as handled so WPF routes it no further once the click has been
            // processed.
            e.Handled = true;
        }

        public void OnOkClicked()
        {
            Ok();
        }

        public bool Ok()
        {
            if (CanConnect)
            {
                // Focus is released while the connection attempt runs and is restored by Reset.
                EntryBoxHasFocus = false;

                if (Spinner != null)
                {
                    Spinner.IsVisible = true;
                }

                _successAction.Invoke(this, _endpoint, Input);

                return true;
            }

            // A blank code reports failure but stays on this screen, unlike Cancel, which also
            // navigates back.
            _failedAction.Invoke(_name, _endpoint);
            return false;
        }

        public bool Cancel()
        {
            _failedAction.Invoke(_name, _endpoint);
            GoBack();

            return true;
        }

        protected override void GoBack()
        {
            // The disconnect and connection-status events go out before the Back event, so
            // listeners see the cancelled connection before navigation happens.
            PublishCancelConnectionStatusEvent();
            base.GoBack();
        }

        private void PublishCancelConnectionStatusEvent()
        {
            EventAggregator.Publish(new SenderEvent(SenderActionType.DisconnectNoDiscovery, null, 0, 0, string.Empty));
            EventAggregator.Publish(new ConnectionStatusEvent(false));
        }
    }
}
