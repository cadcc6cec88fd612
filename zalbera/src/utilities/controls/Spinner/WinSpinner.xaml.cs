/*
 * Code-behind for a spinner user control whose circle colour is read through bindings.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace zalbera.utilities.controls.Spinner
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class WinSpinner : UserControl
    {
        public WinSpinner()
        {
            InitializeComponent();
            // Setting DataContext to itself lets the XAML bind to CircleColor; it is a plain
            // property, so a later change is not announced.
            this.DataContext = this;
        }

        public SolidColorBrush CircleColor { get; set; }
    }

}
