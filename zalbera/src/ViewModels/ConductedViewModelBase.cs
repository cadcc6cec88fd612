/*
 * Common base for the app's navigable screens. It lazily resolves the shared event aggregator and
 * subscribes the screen to it. It answers back requests only while the screen is active, and turns
 * them into a Back navigation event. It also opens external links, reporting a failure with a
 * toast. Derived screens override GoBack to add steps before the Back event is published.
 */
using System;
using System.Diagnostics;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using zalbera.Events;
using zalbera.Navigation;
using zalbera.Properties;
using Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.ViewModels
{
    public abstract class ConductedViewModelBase : ScreenEx, IHandle<INavigationEvent>
    {
        static string _tag = "zalbera.ViewModels.ConductedViewModelBase";

        private IEventAggregator _eventAggregator;
        protected IEventAggregator EventAggregator
        {
            get
            {
                // Resolved and subscribed on first access only. A screen that never touches
                // EventAggregator is therefore never subscribed and never receives navigation
                // events.
                if (_eventAggregator == null)
                {
                    _eventAggregator = IoC.Get<IEventAggregator>();
                    _eventAggregator.Subscribe(this);
                }
                return _eventAggregator;
            }
        }

        /// <summary>
        /// <c>IsTransient</c> Determines if the view model is to be removed
        /// when the view is navigated away from, to save memory.
        /// </summary>
        public bool IsTransient { get; set; }

        protected void PublishBackButtonVisibleEvent(bool isVisible)
        {
            // Inactive screens stay silent, so only the active screen controls the back button.
            if (IsActive)
            {
                EventAggregator.Publish(new NavigationEvent(isVisible ? NavigationType.BackVisible : NavigationType.BackInvisible));
            }
        }

        public virtual void Handle(INavigationEvent message)
        {
            // All subscribed screens get every navigation event, so inactive ones must ignore it.
            // Otherwise one back request would trigger several Back events.
            if (!IsActive)
            {
                return;
            }

            NavigationType action = message.NavigationType;
            switch (action)
            {
                case NavigationType.BackRequested:
                    GoBack();
                    break;
            }
        }

        protected virtual void GoBack()
        {
            EventAggregator.Publish(new NavigationEvent(NavigationType.Back));
        }

        /// <summary>
        /// Clear all data from viewmodel
        /// Implement when necessary
        /// </summary>
        protected internal virtual void Clear()
        {

        }

        protected virtual void NavigateUri(Uri uri)
        {
            // Outside the try block, so a null or relative uri throws to the caller instead of
            // producing a toast.
            var url = uri.AbsoluteUri;

            try
            {
                Log.Info(_tag, "NavigateUri -- Navigating to " + url);
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception ex)
            {
                Log.Error(_tag, $"NavigateUri -- Navigating to {url} threw Exception: {ex}");
                EventAggregator.Publish(new ToastEvent("toast.wcinfo", Resources.AM22_Msg_CantOpenWCHelp));
            }
        }
    }
}
