using System.Windows.Controls;


namespace zalbera.dialogs.notifications
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutViewDepr : UserControl
    {
        public AboutViewDepr()
        {
            InitializeComponent();
        }
    }
}
