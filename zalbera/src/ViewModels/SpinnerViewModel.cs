/*
 * Backs a busy overlay exported through MEF: it shows a spinner with a message, an optional back
 * button and a variable overlay opacity. IsVisible and EnableDisable share one backing field, so
 * setting IsVisible also updates IsSpinnerVisible and raises change notifications for all three.
 * IsSpinnerTransparent and IsBackButtonVisible each map a flag onto the derived properties the
 * view binds to. Going back hides the spinner before the base navigation runs.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    [Export]
    public class SpinnerViewModel : ConductedViewModelBase, INotifyPropertyChanged
    {
        public SpinnerViewModel()
        {
            // IsVisible goes through its setter, so IsSpinnerVisible starts as Visible. The two
            // flag fields below are assigned directly, without notifications, and SpinnerOpacity
            // is set to match a true transparent flag.
            IsTransient = true;
            EnableDisable = true;
            IsVisible = true;
            isBackButtonVisible = true;
            isSpinnerTransparent = true;
            SpinnerOpacity = 0.95;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ScreenEx PreviouslyActive { get; set; }
        public Visibility IsSpinnerVisible { get; private set; }

        public bool IsVisible
        {
            // Reads the same field as EnableDisable, so the two properties cannot disagree.
            get => EnableDisable;
            set
            {
                Logger.Log.Info(Tag, $"IsVisible={value}");

                EnableDisable = value;
                // Collapsed is used here, so a hidden spinner takes no layout space.
                IsSpinnerVisible = value ? Visibility.Visible : Visibility.Collapsed;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSpinnerVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableDisable"));
            }
        }

        public Visibility BackButtonVisible { get; private set; }

        public double SpinnerOpacity { get; private set; }

        public bool IsSpinnerTransparent
        {
            get => isSpinnerTransparent;
            set
            {
                isSpinnerTransparent = value;
                // True maps to 0.95 opacity and false to 0.0.
                if (value)
                {
                    SpinnerOpacity = 0.95;
                }
                else
                {
                    SpinnerOpacity = 0.0;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SpinnerOpacity"));
            }
        }

        public bool IsBackButtonVisible
        {
            get => isBackButtonVisible;
            set
            {
                isBackButtonVisible = value;
                // Hidden is used instead of Collapsed, so the back button keeps its layout space
                // when it is not shown.
                BackButtonVisible = value ? Visibility.Visible : Visibility.Hidden;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BackButtonVisible"));
            }
        }

        public bool EnableDisable
        {
            get => enableDisable;
            private set
            {
                enableDisable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EnableDisable"));
            }
        }

        public string Message
        {
            get => message;
            set
            {
                message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        protected override void GoBack()
        {
            // The spinner is hidden before base navigation, so it is no longer visible when the
            // previous screen is reactivated.
            IsVisible = false;
            base.GoBack();
        }

        private static readonly string Tag = "zalbera.ViewModels.SpinnerViewModel";

        private string message;
        private bool enableDisable;
        private bool isBackButtonVisible;
        private bool isSpinnerTransparent;
    }
}
