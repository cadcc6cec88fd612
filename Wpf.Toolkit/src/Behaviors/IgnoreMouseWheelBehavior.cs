/*
 * Keeps mouse-wheel input from the element's descendants: the tunnelling preview is marked handled
 * here, and a new MouseWheel event with the same device, timestamp and delta is raised from this
 * element, bubbling up to its ancestors.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
   public sealed class IgnoreMouseWheelBehavior : Behavior<UIElement>
   {
      protected override void OnAttached()
      {
         base.OnAttached();
         AssociatedObject.PreviewMouseWheel += OnPreviewMouseWheel;
      }

      protected override void OnDetaching()
      {
         AssociatedObject.PreviewMouseWheel -= OnPreviewMouseWheel;
         base.OnDetaching();
      }

      void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
      {
         e.Handled = true;
         var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
         {
            RoutedEvent = UIElement.MouseWheelEvent
         };
         AssociatedObject.RaiseEvent(eventArg);
      }
   }
}
