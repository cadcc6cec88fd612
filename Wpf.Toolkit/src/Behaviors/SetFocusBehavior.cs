/*
 * Drives keyboard focus from a boolean, for example one bound to a view model. Each change of
 * HasFocus queues a request on the element's dispatcher at ApplicationIdle priority, so it runs
 * only after pending layout and input work. The Loaded hook lets a true value set before the
 * element existed still take effect.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

using System.Windows.Threading;

using Action = System.Action;

namespace Wpf.Toolkit.Behaviors
{
   public sealed class SetFocusBehavior : Behavior<FrameworkElement>
   {
      public static readonly DependencyProperty HasFocusProperty =
       DependencyProperty.Register(
       "HasFocus",
       typeof(bool),
       typeof(SetFocusBehavior),
       new PropertyMetadata(false, HasFocusUpdated));
      /// <summary>
      /// Runs only when the value actually changes, so a flag already true must go to false and
      /// back to true to focus again.
      /// </summary>
      private static void HasFocusUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
      { ((SetFocusBehavior) d).SetFocus(); }
      public bool HasFocus
      {
         get => (bool) GetValue(HasFocusProperty);
         set => SetValue(HasFocusProperty, value);
      }
      private void SetFocus()
      {
         if (HasFocus)
         {
            // The null-conditional skips queuing when no element is attached yet; the lambda reads
            // AssociatedObject again when the dispatcher runs it.
            AssociatedObject?.Dispatcher
               .BeginInvoke(
               DispatcherPriority.ApplicationIdle,
               new Action(() => { AssociatedObject.Focus(); }));
         }
         else
         {
            // Keyboard.ClearFocus removes focus from whichever element holds it, not only from
            // this one.
            AssociatedObject?.Dispatcher
               .BeginInvoke(
               DispatcherPriority.ApplicationIdle,
               new Action(Keyboard.ClearFocus));
         }
      }

      protected override void OnAttached()
      {
         /* Sets the focus when the element gets loaded */
         AssociatedObject.Loaded += OnLoaded;
         base.OnAttached();
      }

      /// <summary>
      /// Applies a true flag on load because a value set before the element existed found no
      /// AssociatedObject to focus.
      /// </summary>
      private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) { if (HasFocus) SetFocus(); }

      /// <summary>
      /// Unhooks Loaded so a detached behavior no longer refocuses the element when it is loaded
      /// again.
      /// </summary>
      protected override void OnDetaching()
      {
         AssociatedObject.Loaded -= OnLoaded;
         base.OnDetaching();
      }
   }
}
