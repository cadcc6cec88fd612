/*
 * Placement choices for a popup relative to its target, including a Fixed option.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Toolkit.Components.Controls {
	public enum PopupPlacement {
		Bottom, Center, Right, Left, Top, Fixed
	}
}
