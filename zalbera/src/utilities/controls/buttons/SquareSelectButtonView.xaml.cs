/*
 * Code-behind for the square select button view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace zalbera.utilities.controls.buttons
{
    /// <summary>
    ///     Interaction logic for SquareSelectButtonView.xaml
    /// </summary>
    public partial class SquareSelectButtonView : UserControl
    {
        public SquareSelectButtonView()
        {
            InitializeComponent();
        }
    }
}
