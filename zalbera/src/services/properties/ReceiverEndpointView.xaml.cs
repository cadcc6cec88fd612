/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace zalbera.services.properties
{
    public partial class ReceiverEndpointView : UserControl
    {
        public ReceiverEndpointView()
        {
            InitializeComponent();
        }
    }
}
