/*
 * Code-behind for a sort option's view; the constructor only builds its XAML-defined content.
 */
using System.Windows.Controls;


namespace zalbera.dialogs.discover
{
    /// <summary>
    /// Interaction logic for DiscoverSortOptionsView.xaml
    /// </summary>
    public partial class DiscoverSortOptionsView : UserControl
    {
        public DiscoverSortOptionsView()
        {
            InitializeComponent();
        }
    }
}
