/*
 * Handles the welcome screen's three buttons. Each one publishes a navigation event, either to
 * delegation after agreeing or to the terms of use or privacy pages. Each then marks the mouse
 * event handled so no other handler acts on the click.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace zalbera.ViewModels
{
    [Export]
    public class WelcomeViewModel : ConductedViewModelBase
    {
        public WelcomeViewModel()
        {
        }


        public void OnAgreeButtonClick(object sender, MouseButtonEventArgs e)
        {
            EventAggregator.Publish(new Events.NavigationEvent(Navigation.NavigationType.SplashDelegation));
            e.Handled = true;
        }

        public void OnTermsOfUseButtonClick(object sender, MouseButtonEventArgs e)
        {
            EventAggregator.Publish(new Events.NavigationEvent(Navigation.NavigationType.TermsOfUse));
            e.Handled = true;
        }

        public void OnPrivacyButtonClick(object sender, MouseButtonEventArgs e)
        {
            EventAggregator.Publish(new Events.NavigationEvent(Navigation.NavigationType.Privacy));
            e.Handled = true;
        }
    }
}
