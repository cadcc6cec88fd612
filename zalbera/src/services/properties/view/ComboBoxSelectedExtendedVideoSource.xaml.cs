/*
 * Code-behind that only loads the control's XAML in its constructor; all layout and bindings live
 * in the markup.
 */
using System.Windows.Controls;

namespace zalbera.services.properties.view
{
    /// <summary>
    /// Interaction logic for ComboBoxSelectedExtendedVideoSource.xaml
    /// </summary>
    public partial class ComboBoxSelectedExtendedVideoSource : UserControl
    {
        public ComboBoxSelectedExtendedVideoSource()
        {
            InitializeComponent();
        }
    }
}
