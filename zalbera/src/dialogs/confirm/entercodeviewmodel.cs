/*
 * Prompt content where the user types a code for an endpoint, with OK enabled only while the input
 * is non-blank. Setting Input runs OnValidateInput, which sets CanConnect; its change callback
 * raises OkEnabled, and valid input also hides any error shown. Enter and Escape in the input box
 * queue OK or cancel requests at application-idle priority. Ok hands the endpoint and input to the
 * supplied callback, or returns true at once when no callback was given.
 */
namespace zalbera.dialogs.confirm
{
    using Caliburn.Micro;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using System.Windows.Threading;

    [Export]
    public class EnterCodeViewModel : ConfirmContentViewModel
    {
        private readonly Action<EnterCodeViewModel, String, String> _action;
        private readonly String                                     _prompt;
        private readonly String                                     _endpoint;

        private Boolean _canConnect;
        private String  _input;
        private Boolean _showErrorMessage;
        private String  _errorMessage;
        private Boolean _enableInputPrompt = true;


        public EnterCodeViewModel( String input, String prompt, String endpoint, String error, Action<EnterCodeViewModel, String, String> action )
        {
            _prompt = prompt;
            _action = action;
            _input = input;
            _endpoint = endpoint;
            _errorMessage = error;
            // An error carried in from the caller is shown at once when non-blank; null or
            // whitespace keeps the error area hidden.
            _showErrorMessage = !String.IsNullOrWhiteSpace(error);
        }

        /// <summary>
        /// OK enablement follows CanConnect instead of the base constant.
        /// </summary>
        public override Boolean IsOkEnabled => CanConnect;

        public String Prompt => _prompt;

        public String Input
        {
            get { return _input; }
            set { UpdateProperty(ref( _input ), value, OnInputChanged, OnValidateInput); }
        }

        public Boolean EnableInputPrompt
        {
            get { return _enableInputPrompt; }
            set { UpdateProperty(ref( _enableInputPrompt ), value); }
        }

        public Boolean CanConnect
        {
            get { return _canConnect; }
            set { UpdateProperty(ref( _canConnect), value, OnCanConnectChanged); }
        }

        public Boolean ShowErrorMessage
        {
            get { return _showErrorMessage; }
            set { UpdateProperty(ref( _showErrorMessage ), value); }
        }

        public String ErrorMessage
        {
            get { return _errorMessage; }
            set { UpdateProperty(ref(_errorMessage ), value, OnInputChanged, OnErrorMessageChanged); }
        }

        /// <summary>
        /// Shows the error area only for non-blank text, so clearing the message also hides it.
        /// </summary>
        private void OnErrorMessageChanged( String old, String @new )
        {
            NotifyOfPropertyChange("ErrorMessage");
            ShowErrorMessage = !String.IsNullOrWhiteSpace(@new);
        }

        private void OnCanConnectChanged( Boolean old, Boolean @new )
        {
            NotifyOfPropertyChange("CanConnect");
            RaiseOkEnabled(@new);
        }

        private void OnValidateInput( String old, String @new )
        {
            // Example: "  " gives false, disabling OK and leaving any error visible; "123" gives
            // true and hides a previous error.
            Boolean validate = !String.IsNullOrWhiteSpace(@new);

            CanConnect = validate;

            if (validate)
                ShowErrorMessage = false;
        }

        private void OnInputChanged( String old, String @new )
        {
            NotifyOfPropertyChange("Input");
        }

        protected override void OnInitialize()
        {
            // The constructor sets the field directly, bypassing validation, so CanConnect is
            // derived here; without it a prefilled code would leave OK disabled.
            CanConnect = !String.IsNullOrWhiteSpace(Input);
            base.OnInitialize();
        }

        public void OnInputKeyPressed( KeyEventArgs e )
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // ApplicationIdle queues the request behind pending higher-priority dispatcher
                    // work, so the key event finishes before listeners react.
                    if (CanConnect)
                        Execute.Dispatch(DispatcherPriority.ApplicationIdle, new System.Action(RaiseOkRequested));

                    break;

                case Key.Escape:
                    Execute.Dispatch(DispatcherPriority.ApplicationIdle, new System.Action(RaiseCancelRequested));
                    break;
            }
        }

        public override Boolean Ok()
        {
            if (_action == null)
                return true;

            // The callback runs only when CanConnect is true; blank input returns false without
            // calling it.
            Boolean result = CanConnect;

            if (result)
                _action(this, _endpoint, Input);

            return result;
        }

        public override Boolean Cancel()
        {
            return false;
        }
    }
}
