/*
 * Five alignment values for a popup, centered or toward one edge.
 */
namespace Wpf.Toolkit.Converters {
	public enum PopupAlignment {
		Center, Left, Right, Top, Bottom
	}
}
