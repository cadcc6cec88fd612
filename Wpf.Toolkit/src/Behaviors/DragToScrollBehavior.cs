/*
 * Lets the user pan a ScrollViewer by pressing a mouse button and dragging. Mouse down records the
 * pointer position and the current scroll offsets, captures the mouse and subscribes to move
 * events. Each move scrolls relative to those recorded values, and mouse up unsubscribes and
 * releases capture. The move handler is attached only between down and up, so ordinary mouse
 * motion is never handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
    public sealed class DragToScrollBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// Pointer position in viewer coordinates at mouse down; every later move is measured from
        /// it.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// Scroll offsets at mouse down, used as the base so each move scrolls relative to the drag
        /// start rather than adding to the last move.
        /// </summary>
        private Point _scrollStartOffset;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
            AssociatedObject.PreviewMouseUp += OnPreviewMouseUp;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
            AssociatedObject.PreviewMouseUp -= OnPreviewMouseUp;
            AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;
            base.OnDetaching();
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var scroll = AssociatedObject;

            // Ignores moves once capture has been lost, so a stray event cannot scroll.
            if (!scroll.IsMouseCaptured)
                return;

            // get the position of the mouse relative to the scrollpanel
            var pos = e.GetPosition(scroll);

            // calculate the offset from where the drag was started
            var offsetX = (pos.X > _dragStartPoint.X) ? -(pos.X - _dragStartPoint.X) : (_dragStartPoint.X - pos.X);
            // Both branches equal start minus current: a start X of 100 and a pointer X of 130
            // give -30, so the offset drops by 60 after the doubling below and the content follows
            // the pointer at twice its speed.
            var offsetY = (pos.Y > _dragStartPoint.Y) ? -(pos.Y - _dragStartPoint.Y) : (_dragStartPoint.Y - pos.Y);

            // scroll relative offsets
            scroll.ScrollToHorizontalOffset(_scrollStartOffset.X + (offsetX * 2));
            scroll.ScrollToVerticalOffset(_scrollStartOffset.Y + (offsetY * 2));
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var scroll = AssociatedObject;

            var scrollable = (scroll.ExtentWidth > scroll.ViewportWidth) || 
                (scroll.ExtentHeight > scroll.ViewportHeight);

            // Content that fits inside the viewport has nothing to pan, so the press passes
            // through untouched.
            if (!scrollable)
                return;

            _dragStartPoint = e.GetPosition(scroll);
            _scrollStartOffset.X = scroll.HorizontalOffset;
            _scrollStartOffset.Y = scroll.VerticalOffset;
            scroll.Cursor = Cursors.Hand;

            // Subscribes only when not already captured, so a second mouse down during a drag does
            // not attach the move handler twice.
            if (!scroll.IsMouseCaptured)
                scroll.PreviewMouseMove += OnPreviewMouseMove;
            scroll.CaptureMouse();
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var scroll = AssociatedObject;
            if (scroll.IsMouseCaptured)
            {
                scroll.PreviewMouseMove -= OnPreviewMouseMove;
                scroll.Cursor = Cursors.Arrow;
                scroll.ReleaseMouseCapture();
            }
        }
    }
}
