using System.Windows;
using System.Windows.Input;

namespace Wpf.Toolkit.Behaviors
{
   using Wpf.Toolkit.Extensions;


   #region FadeIn on mouse hover effect

   /// <summary>
   /// Fades the element to FadeInOpacity while the mouse is over it and back to FadeOutOpacity when
   /// it leaves; the defaults are 1 and 0.4.
   /// </summary>
   public sealed class FadeInOnHoverBehavior : FadeInBehavior
   {
      #region Construction

      /// <summary>
      /// Static CTor for setting the default behavior values
      /// </summary>
      static FadeInOnHoverBehavior()
      {
         // IsEnabled is registered in the static constructor rather than in a field initializer,
         // so it is assigned before the metadata overrides below run.
         IsEnabledProperty = DependencyProperty
           .Register(
           "IsEnabled",
           typeof(bool),
           typeof(FadeInOnHoverBehavior),
           new FrameworkPropertyMetadata(true, OnIsEnabledChanged));

         // These overrides apply only to this type; the base defaults still hold for other
         // subclasses.
         FadeInOpacityProperty.OverrideMetadata(
          typeof(FadeInOnHoverBehavior),
          new FrameworkPropertyMetadata(1d));

         FadeOutOpacityProperty.OverrideMetadata(
          typeof(FadeInOnHoverBehavior),
          new FrameworkPropertyMetadata(0.4));
      }
      #endregion

      #region Properties

      /// <summary>
      /// Defines the is enabled property
      /// </summary>
      public static readonly DependencyProperty IsEnabledProperty;
      /// <summary>
      /// Retrieves the is enabled property
      /// </summary>
      /// <param name="e">DependencyObject containing is enabled value</param>
      /// <returns>Is enabled</returns>
      public static bool GetIsEnabled(DependencyObject e)
      {
         return (bool)e.GetValue(IsEnabledProperty);
      }
      /// <summary>
      /// Saves the is enabled property
      /// </summary>
      /// <param name="e">DependencyObject containing is enabled value</param>
      /// <param name="v">bool</param>
      public static void SetIsEnabled(DependencyObject e, bool v)
      {
         e.SetValue(IsEnabledProperty, v);
      }
      /// <summary>
      /// Is enabled
      /// </summary>
      public bool IsEnabled
      {
         get { return GetIsEnabled(this); }
         set { SetIsEnabled(this, value); }
      }
      /// <summary>
      /// Handles the is enabled changed event
      /// </summary>
      /// <param name="o">DependencyObject containing is enabled</param>
      /// <param name="e">Event arguments</param>
      private static void OnIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         var behavior = o as FadeInOnHoverBehavior;
         if (behavior == null) return;
         var value = e.NewValue;
         if (value == null) return;
         var isVisible = (bool)value;
         // The hook below is empty; IsEnabled takes effect only through the check in OnMouseEnter,
         // which reads it on each enter.
         behavior.OnIsEnabledChanged(isVisible);
      }
      /// <summary>
      /// Handles the is enabled changed event
      /// </summary>
      /// <param name="isVisible">Is enabled for mouse hover</param>
      private void OnIsEnabledChanged(bool isVisible)
      { }

      #endregion

      #region Attach/Detatch

      /// <summary>
      /// Attaches to the UI element and subscribes to the necessary events.
      /// </summary>
      protected override void OnAttached()
      {
         base.OnAttached();
         AssociatedObject.MouseEnter += OnMouseEnter;
         AssociatedObject.MouseLeave += OnMouseLeave;
         // MouseUp fades the element in even when entry was skipped because a button was held, so
         // a drag that ends over the element still shows it.
         AssociatedObject.MouseUp += OnMouseUp;
      }
      /// <summary>
      /// Detatches from the UI element and unsubscribes from the events it attached to in OnAttached.
      /// </summary>
      protected override void OnDetaching()
      {
         AssociatedObject.MouseEnter -= OnMouseEnter;
         AssociatedObject.MouseLeave -= OnMouseLeave;
         AssociatedObject.MouseUp -= OnMouseUp;
         base.OnDetaching();
      }
      #endregion

      #region Attach/Detatch

      /// <summary>
      /// Handles the mouse up event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e">Event arguments</param>
      private void OnMouseUp(object sender, MouseButtonEventArgs e)
      {
         // Like OnMouseEnter, this path checks IsEnabled.
         if (e == null || e.MouseDevice == null || !IsEnabled) return;
         _isEntered = true;
         AssociatedObject.AnimateOpacity(FadeInOpacity, FadeInDuration);
      }
      /// <summary>
      /// Handles the mouse enter event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e">Event arguments</param>
      private void OnMouseEnter(object sender, MouseEventArgs e)
      {
         // Entering with the left or right button pressed does not fade in; _isEntered stays
         // false, so the next leave does not fade out either.
         if (e == null
             || e.MouseDevice == null
             || !IsEnabled
             || e.MouseDevice.LeftButton == MouseButtonState.Pressed
             || e.MouseDevice.RightButton == MouseButtonState.Pressed) return;
         // Store that we have entered an element
         _isEntered = true;
         // Animate the element
         AssociatedObject.AnimateOpacity(FadeInOpacity, FadeInDuration);
      }
      /// <summary>
      /// Handles the mouse leave event
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e">Event arguments</param>
      private void OnMouseLeave(object sender, MouseEventArgs e)
      {
         // Fades out only after a counted enter or mouse up; a leave with no matching fade in is
         // ignored.
         if (e == null || e.MouseDevice == null || !_isEntered) return;
         _isEntered = false;
         AssociatedObject.AnimateOpacity(FadeOutOpacity, FadeOutDuration);
      }

      #endregion

      #region Fields

      /// <summary>
      /// True between a fade in and the next fade out; it pairs each leave with an earlier fade in.
      /// </summary>
      private bool _isEntered;
      #endregion
   }
   #endregion
}
