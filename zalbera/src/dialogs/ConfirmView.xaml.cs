using System.Windows;
using System.Windows.Controls;


namespace zalbera.dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmView.xaml
    /// </summary>
    public partial class ConfirmView : UserControl
    {
        public ConfirmView()
        {
            InitializeComponent();
        }
    }
}
