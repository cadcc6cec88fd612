/*
 * Code-behind whose constructor loads the XAML-defined progress view through InitializeComponent.
 */
namespace zalbera.utilities.controls.progress
{
    using System.Windows.Controls;

    public partial class ProgressBarView : UserControl
    {
        public ProgressBarView()
        {
            this.InitializeComponent();
        }
    }
}
