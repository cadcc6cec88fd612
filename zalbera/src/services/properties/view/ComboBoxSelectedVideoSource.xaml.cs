/*
 * Code-behind whose constructor only loads the control's XAML; layout and bindings live in markup.
 */
using System.Windows.Controls;

namespace zalbera.services.properties.view
{
    /// <summary>
    /// Interaction logic for ComboBoxSelectedVideoSource.xaml
    /// </summary>
    public partial class ComboBoxSelectedVideoSource : UserControl
    {
        public ComboBoxSelectedVideoSource()
        {
            InitializeComponent();
        }
    }
}
