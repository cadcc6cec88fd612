/*
 * Code-behind for the circular select button view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace zalbera.utilities.controls.buttons
{
    /// <summary>
    ///     Interaction logic for CircleSelectButtonView.xaml
    /// </summary>
    public partial class CircleSelectButtonView : UserControl
    {
        public CircleSelectButtonView()
        {
            InitializeComponent();
        }
    }
}
