/*
 * Declares an empty WPF UserControl whose constructor does no work.
 */
using System.Windows;
using System.Windows.Controls;

namespace zalbera.app.view
{
    public partial class DeveloperSettings : UserControl
    {
        public DeveloperSettings()
        {
        }
    }
}
