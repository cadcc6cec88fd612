/*
 * Shows a prompt asking the user to approve or deny a presentation request. The prompt holds a
 * requester name and two callbacks, which Configure must supply before Deny or Approve is used.
 * The view model is transient. IsReady counts calls and reports readiness from the second call on,
 * once configured. Every exit goes through GoBack, which resets that count and restores the
 * shell's back button.
 */
using System;
using Crestron.Zalbera.Common.Impl.Logger;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using zalbera.app;
using Crestron.Zalbera.Presentation.Core;
using System.Threading;

namespace zalbera.ViewModels
{
    [Export]
    public class PresentationRequestViewModel : ConductedViewModelBase
    {
        private string _requester;
        private Action _denyAction;
        private Action _approveAction;
        private int _readyCount = 0;
        private bool _isConfigured;
        private bool _isbackButtonVisible;

        public PresentationRequestViewModel() : base()
        {
            IsTransient = true;
        }

        /// <summary>
        /// Configure must come before Deny or Approve, because those invoke the stored callbacks
        /// directly and a null callback throws.
        /// </summary>
        public void Configure(string requester, Action denyAction, Action approveAction, bool isbackBtnVisible)
        {
            Requester = requester;
            _denyAction = denyAction;
            _approveAction = approveAction;
            _isConfigured = true;
            _isbackButtonVisible = isbackBtnVisible;
        }

        public String Requester
        {
            get
            {
                // With no name, the generic prompt is shown. Otherwise the name is followed by a
                // space and the per-user prompt text.
                if (string.IsNullOrEmpty(_requester))
                {
                    return Properties.Resources.AM22_Presentation_Request_Prompt_Generic;
                }
                return _requester + " " + Properties.Resources.AM22_Presentation_Request_Prompt_For_User;
            }
            set
            {
                UpdateProperty(ref this._requester, value, OnRequesterChanged, null);
            }
        }

        private void OnRequesterChanged(String arg1, String arg2)
        {
            NotifyOfPropertyChange(() => Requester);
        }

        /// <summary>
        /// Each call increments the counter first. The first call after a reset yields 1 and
        /// returns false. The second yields 2 and returns true if Configure has run. Every later
        /// call also returns true.
        /// </summary>
        public Boolean IsReady()
        {
            Interlocked.Increment(ref _readyCount);
            if (_readyCount >= 2 && _isConfigured)
            {
                return true;
            }
            return false;
        }

        public void Deny()
        {
            _denyAction();
            GoBack();
        }

        public void Approve()
        {
            _approveAction();
            GoBack();
        }

        public void Cancel()
        {
            GoBack();
        }

        /// <summary>
        /// Zeroing the counter makes the next request need two IsReady calls again. The shell's
        /// back button is set to the value given to Configure, and the stored value is then
        /// cleared, so a later exit without a new Configure hides it.
        /// </summary>
        protected override void GoBack()
        {
            Interlocked.Exchange(ref _readyCount, 0);
            base.GoBack();
            IoC.Get<ShellViewModel>().IsBackButtonVisible = _isbackButtonVisible;
            _isbackButtonVisible = false;
        }
    }
}
