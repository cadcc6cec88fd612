/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace zalbera.services.properties.view
{
    /// <summary>
    /// Interaction logic for HintExtendedVideoSource.xaml
    /// </summary>
    public partial class HintExtendedVideoSource : UserControl
    {
        public HintExtendedVideoSource()
        {
            InitializeComponent();
        }
    }
}
