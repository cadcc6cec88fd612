/*
 * Selection button view model for the circular style, exported for MEF composition.
 */
using System.ComponentModel.Composition;

namespace zalbera.utilities.controls.buttons
{
    [Export]
    public class CircleSelectButtonViewModel : SelectButtonViewModel
    {
    }
}
