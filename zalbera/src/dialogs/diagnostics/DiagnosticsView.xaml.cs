/*
 * Code-behind for the diagnostics user control; it adds no members or logic beyond an empty public
 * constructor.
 */
using System.ComponentModel.Composition;
using zalbera.dialogs.diagnostics.pages;
using System.Windows;
using System.Windows.Controls;

namespace zalbera.dialogs.diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsView.xaml
    /// </summary>
    public partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
        }
    }
}
