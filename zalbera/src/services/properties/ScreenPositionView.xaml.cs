/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace zalbera.services.properties
{
    public partial class ScreenPositionView : UserControl
    {
        public ScreenPositionView()
        {
            InitializeComponent();
        }
    }
}
