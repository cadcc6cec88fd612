using System.Windows;

namespace Wpf.Toolkit.Behaviors
{
   using Wpf.Toolkit.Extensions;
   using Wpf.Toolkit.Triggers;

   #region FadeIn on visibility effect

   /// <summary>
   /// Animates the attached element towards FadeInOpacity when it becomes Visible, and towards
   /// FadeOutOpacity when it becomes Hidden or Collapsed.
   /// </summary>
   public sealed class FadeInOnVisibilityBehavior : FadeInBehavior
   {
      #region Cosntruction

      /// <summary>
      /// Static CTor for setting the default behavior values
      /// </summary>
      static FadeInOnVisibilityBehavior()
      {
         // OverrideMetadata here changes only the defaults for this type, to 0.4 shown and 0
         // hidden; the change callbacks registered on the base stay in effect.
         FadeInOpacityProperty.OverrideMetadata(
          typeof(FadeInOnVisibilityBehavior),
          new FrameworkPropertyMetadata(0.4));

         FadeOutOpacityProperty.OverrideMetadata(
          typeof(FadeInOnVisibilityBehavior),
          new FrameworkPropertyMetadata(0d));
      }
      #endregion

      #region Attach/Detatch

      /// <summary>
      /// Attaches to the UI element and subscribes to the necessary events.
      /// </summary>
      protected override void OnAttached()
      {
         base.OnAttached();
         // Drops any notifier left from an earlier attach so a second attach cannot subscribe
         // twice.
         DisposeNotifier();
         // Watches VisibilityProperty through a notifier object, since a plain element event for
         // changes to that property is not used here.
         _visibilityChanged = new PropertyChangeNotifier(AssociatedObject, UIElement.VisibilityProperty);
         _visibilityChanged.ValueChanged += OnVisibilityChanged;
      }
      /// <summary>
      /// Detatches from the UI element and unsubscribes from the events it attached to in OnAttached.
      /// </summary>
      protected override void OnDetaching()
      {
         // Unsubscribes before base.OnDetaching, while AssociatedObject is still set.
         DisposeNotifier();
         base.OnDetaching();
      }
      /// <summary>
      /// Disposes the notifier
      /// </summary>
      private void DisposeNotifier()
      {
         if (_visibilityChanged != null)
         {
            // The handler is removed before Dispose so no change can reach it during teardown.
            _visibilityChanged.ValueChanged -= OnVisibilityChanged;
            _visibilityChanged.Dispose();
            _visibilityChanged = null;
         }
      }
      #endregion

      #region Attach/Detatch

      /// <summary>
      /// Handles the visibility changed event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="property">Optional property</param>
      private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs property) { AnimateOpacity(); }
      /// <summary>
      /// Animates the opacity
      /// </summary>
      private void AnimateOpacity()
      {
         // Notifier events can arrive after detaching, when AssociatedObject is already null.
         if (AssociatedObject == null) return;
         if (AssociatedObject.Visibility == Visibility.Visible)
            AssociatedObject.AnimateOpacity(FadeInOpacity, FadeInDuration);
         else
            AssociatedObject.AnimateOpacity(FadeOutOpacity, FadeOutDuration);
      }
      #endregion

      #region Fields

      private PropertyChangeNotifier _visibilityChanged;
      #endregion
   }

   #endregion
}
