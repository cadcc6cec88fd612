/*
 * Base for content hosted in a confirm dialog: subclasses decide what Ok and Cancel return, and
 * they signal listeners through five events that pass the content itself as sender. Each protected
 * Raise helper copies the delegate to a local before the null check, so a handler removed between
 * the check and the call cannot lead to a null invocation; with no subscribers, nothing happens.
 */
namespace zalbera.dialogs.confirm
{
    using Caliburn.Micro.Toolkit.ComponentModel;
    using System;

    public abstract class ConfirmContentViewModel : ScreenEx,
        IConfirmContent
    {
        public abstract Boolean Ok();
        public abstract Boolean Cancel();

        public event Action<IConfirmContent, Boolean> OkEnabled;
        public event Action<IConfirmContent> OkRequested;
        public event Action<IConfirmContent> CancelRequested;
        public event Action<IConfirmContent> LabelsChanged;
        public event Action<IConfirmContent, Boolean, String> ConfirmMessageChanged;

        protected void RaiseOkEnabled( Boolean enabled )
        {
            Action<IConfirmContent, Boolean> handler = OkEnabled;

            if (handler != null)
                handler(this, enabled);
        }

        protected void RaiseOkRequested()
        {
            Action<IConfirmContent> handler = OkRequested;

            if (handler != null)
                handler(this);
        }

        protected void RaiseCancelRequested()
        {
            Action<IConfirmContent> handler = CancelRequested;

            if (handler != null)
                handler(this);
        }

        protected void RaiseLabelsChanged()
        {
            Action<IConfirmContent> handler = LabelsChanged;

            if (handler != null)
                handler(this);
        }

        protected void RaiseConfirmMessageChanged( Boolean showConfirmMessage, String message )
        {
            Action<IConfirmContent, Boolean, String> handler = ConfirmMessageChanged;

            if (handler != null)
                handler(this, showConfirmMessage, message);
        }

        /// <summary>
        /// Defaults are empty labels and an enabled OK button; subclasses override what they need.
        /// </summary>
        public virtual String OkLabel => String.Empty;
        public virtual String CancelLabel => String.Empty;
        public virtual Boolean IsOkEnabled => true;
    }
}
