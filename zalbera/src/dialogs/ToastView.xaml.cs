using System.Windows.Controls;

namespace zalbera.dialogs
{
    /// <summary>
    /// Interaction logic for ToastView.xaml
    /// </summary>
    public partial class ToastView : UserControl
    {
        public ToastView()
        {
            InitializeComponent();
        }
    }
}
