/*
 * Rename prompt that edits a username against the value it started with. Each Username change runs
 * OnValidateUsername: a blank name sets a validation error on Username and disables OK, while a
 * non-blank name clears the error and enables OK only when it differs from the original.
 * OnInitialize first disables OK and then validates the starting name, so an unchanged name leaves
 * OK off. Ok passes the original and new names to the callback only when the name changed.
 */
namespace zalbera.dialogs.confirm
{
    using Caliburn.Micro;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using Properties;
    using System.Windows.Threading;

    [Export]
    public class UsernameViewModel : ConfirmContentViewModel
    {
        private readonly Action<UsernameViewModel, String, String>  _action;
        private readonly String                                     _prompt;
        /// <summary>
        /// Fixed at construction so IsUsernameChanged and IsDirty can compare edits with the
        /// starting value.
        /// </summary>
        private readonly String                                     _originalUsername;

        private String _username;
        private Boolean _isUsernameValid;


        public UsernameViewModel( String username, String prompt, Action<UsernameViewModel, String, String> action )
        {
            _prompt = prompt;
            _action = action;

            _originalUsername = username;
            _username = username;
        }

        public override Boolean IsOkEnabled => IsUsernameValid;

        public String Prompt => _prompt;

        public String OriginalUsername => _originalUsername;

        public String Username
        {
            get { return _username; }
            set { UpdateProperty(ref( _username ), value, OnUsernameChanged, OnValidateUsername); }
        }

        /// <summary>
        /// Uses current-culture comparison; IsDirty below uses the ordinal default of
        /// string.Equals.
        /// </summary>
        public Boolean IsUsernameChanged => string.Equals(_username, _originalUsername, StringComparison.CurrentCulture) == false;

        public Boolean IsUsernameValid
        {
            get { return _isUsernameValid; }
            set { UpdateProperty(ref( _isUsernameValid ), value, OnIsUsernameValidChanged); }
        }

        public string OldNameLabel => Resources.old_name_label;

        private void OnIsUsernameValidChanged( Boolean old, Boolean @new )
        {
            NotifyOfPropertyChange("IsUsernameValid");
        }

        private Boolean IsDirty => string.Equals(OriginalUsername, Username) == false;

        private void OnValidateUsername( String old, String @new )
        {
            Boolean validate = !String.IsNullOrWhiteSpace(@new);

            IsUsernameValid = validate;

            // Blank name: the error is set, OK is disabled and nothing else runs.
            if (validate == false)
            {
                NotifyOfPropertyError(Resources.dialog_username_required, "Username");
                RaiseOkEnabled(false);
                return;
            }

            ClearPropertyError("Username");

            // A valid but unchanged name raises nothing, so the last raised enablement stays;
            // starting from "alice", typing "bob" enables OK, and going back to "alice" leaves it
            // enabled.
            if (IsDirty)
                RaiseOkEnabled(true);
        }

        private void OnUsernameChanged( String old, String @new )
        {
            NotifyOfPropertyChange("Username");
            NotifyOfPropertyChange("IsUsernameChanged");
        }

        protected override void OnInitialize()
        {
            RaiseOkEnabled(false);
            // The constructor value never went through the setter, so validation runs directly
            // here, after OK was first disabled.
            OnValidateUsername(String.Empty, Username);
            base.OnInitialize();
        }

        public void OnUsernameKeyPressed( KeyEventArgs e )
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if (IsUsernameValid)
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

            // An unchanged name returns false without calling the callback, even when it is valid.
            Boolean result = IsUsernameChanged;

            if (result)
                _action(this, OriginalUsername, Username);

            return result;
        }

        public override Boolean Cancel()
        {
            return false;
        }
    }
}
