/*
 * Exported through MEF, this screen holds a single bindable flag, Show, whose setter passes each
 * write through the ScreenEx base's UpdateProperty.
 */
namespace zalbera.utilities.controls.progress
{
    using System.ComponentModel.Composition;

    using Caliburn.Micro.Toolkit.ComponentModel;

    [Export]
    public class ProgressBarViewModel : ScreenEx
    {
        #region Fields

        bool _show;

        #endregion

        #region Properties

        public bool Show
        {
            get { return _show; }
            set { UpdateProperty(ref _show, value); }
        }

        #endregion
    }
}
