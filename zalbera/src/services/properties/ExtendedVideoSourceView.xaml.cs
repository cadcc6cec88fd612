/*
 * Code-behind for a WPF user control, plus an exported view model that only adds constructors
 * calling VideoSourceViewModel, passing a screen and true to its base.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace zalbera.services.properties
{
    public partial class ExtendedVideoSourceView : UserControl
    {
        public ExtendedVideoSourceView()
        {
            InitializeComponent();
        }
    }

    [Export]
    public class ExtendedVideoSourceViewModel : VideoSourceViewModel
    {
        public ExtendedVideoSourceViewModel() : base() { }
        public ExtendedVideoSourceViewModel(System.Windows.Forms.Screen screen) : base(screen, true) { }
    }
}
