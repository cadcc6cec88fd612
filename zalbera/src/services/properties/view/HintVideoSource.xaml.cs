using System.Windows.Controls;

namespace zalbera.services.properties.view
{
    /// <summary>
    /// Interaction logic for HintVideoSource.xaml
    /// </summary>
    public partial class HintVideoSource : UserControl
    {
        public HintVideoSource()
        {
            InitializeComponent();
        }
    }
}
