/*
 * Abstract base, exported for composition, for pages shown as diagnostics dialog tabs.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro.Toolkit.ComponentModel;

namespace zalbera.dialogs.diagnostics.pages
{
    [Export]
    public abstract class DiagnosticPage : ScreenEx
    {
        
    }
}
