/*
 * Backs the username screen. On activation it loads the saved name from Settings, remembers it,
 * validates it and tells the view to refresh. The OK button is enabled only when the name is
 * non-blank, at most 25 characters long and different from the loaded value. Validation runs again
 * whenever the binding asks IDataErrorInfo about UserName. The OK button saves, publishes a toast
 * and navigates back, Return saves without leaving, and Escape leaves without saving.
 */
using zalbera.Events;
using Caliburn.Micro;
using Crestron.Zalbera.Common.Impl.Logger;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace zalbera.ViewModels
{
    [Export]
    class UserViewModel : ConductedViewModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        private const int MAX_USERNAME_LENGTH = 25;
        private const int MIN_USERNAME_LENGTH = 1;

        public UserViewModel()
        {
            IsOkEnabled = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsOkEnabled { get; private set; }

        public string ErrorString { get; private set; }

        public string UserName { get; set; }

        private string UserNameAtLoad;  // stores the value of the username when this View is loaded --- Used to determine if the Save button should be enabled.

        ShellViewModel shellVM;

        /// <summary>
        /// Saves whatever UserName holds, marks the click handled so no other handler processes it,
        /// announces the save with a toast, then leaves the screen.
        /// </summary>
        public void OnOkButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SaveUserName();

            e.Handled = true;

            EventAggregator.Publish(new ToastEvent(Properties.Resources.username, Properties.Resources.username_saved));
            GoBack();
        }

        /// <summary>
        /// Persists the name through the Settings service and makes it the new baseline, so OK
        /// stays disabled until the text changes again.
        /// </summary>
        public void SaveUserName()
        {
            IoC.Get<zalbera.app.Settings.Settings>().SaveUserName(UserName);
            UserNameAtLoad = UserName;
            IsOkEnabled = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOkEnabled"));
        }

        public void OnUsernameKeyPressed(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return saves only a name that passes the length check and stays on this screen.
                case Key.Return:
                    if (ValidateUserName())
                    {
                        SaveUserName();
                    }
                    break;

                case Key.Escape:
                    GoBack();
                    break;

                default:
                    break;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            UserName = IoC.Get<app.Settings.Settings>().UserName;
            UserNameAtLoad = UserName;

            ValidateUserName();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UserName"));

            EventAggregator.Publish(new SenderEvent(SenderActionType.InMenuAction));
        }

        /// <summary>
        /// Returns only the length result, while separately setting IsOkEnabled to also require a
        /// change from the loaded name. For example "   " fails, 26 characters fail, and "Ann" when
        /// "Ann" was loaded passes but leaves OK disabled; the comparison is case-sensitive, so
        /// "ann" would enable it.
        /// </summary>
        private bool ValidateUserName()
        {
            bool lengthCheck = !string.IsNullOrWhiteSpace(UserName);
            if (lengthCheck)
            {
                lengthCheck = (UserName.Length <= MAX_USERNAME_LENGTH) && (UserName.Length >= MIN_USERNAME_LENGTH);
            }

            IsOkEnabled = (lengthCheck && (string.Compare(UserNameAtLoad, UserName) != 0));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOkEnabled"));

            return lengthCheck;
        }

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// WPF queries this when UserName changes, so validation and the IsOkEnabled update run as
        /// the user types. An invalid name yields the localized validation message; other columns
        /// never report an error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "UserName")
                {
                    if (!ValidateUserName())
                    {
                        return Properties.Resources.UserName_Validation;
                    }
                }
                return null;
            }
        }
    }
}
