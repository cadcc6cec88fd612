using System.Windows.Controls;

namespace zalbera.services.properties
{
    /// <summary>
    /// Interaction logic for VideoSourceView.xaml
    /// </summary>
    public partial class VideoSourceView : UserControl
    {
        public VideoSourceView()
        {
            InitializeComponent();
        }
    }
}
