using System.Windows;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
   #region Base

   /// <summary>
   /// Base class holding the four fade settings shared by the hover and visibility fades; it
   /// animates nothing itself. Opacities default to 1 and 0, and durations to 0.5 s in and 0.35 s
   /// out.
   /// </summary>
   public class FadeInBehavior : Behavior<FrameworkElement>
   {
      #region Properties

      /// <summary>
      /// Defines the fade in opacity
      /// </summary>
      public static readonly DependencyProperty FadeInOpacityProperty = DependencyProperty
        .Register(
        "FadeInOpacity",
        typeof(double),
        typeof(FadeInBehavior),
        new FrameworkPropertyMetadata(1d, OnFadeInOpacityChanged));
      /// <summary>
      /// Retrieves the fade in opacity
      /// </summary>
      /// <param name="e">DependencyObject containing opacity</param>
      /// <returns>Opacity</returns>
      public static double GetFadeInOpacity(DependencyObject e)
      {
         return (double) e.GetValue(FadeInOpacityProperty);
      }
      /// <summary>
      /// Saves the fade in opacity
      /// </summary>
      /// <param name="e">DependencyObject containing opacity</param>
      /// <param name="v">Opacity</param>
      public static void SetFadeInOpacity(DependencyObject e, double v)
      {
         e.SetValue(FadeInOpacityProperty, v);
      }
      /// <summary>
      /// Fade in opacity
      /// </summary>
      public double FadeInOpacity
      {
         get { return GetFadeInOpacity(this); }
         set { SetFadeInOpacity(this, value); }
      }
      /// <summary>
      /// Handles the fade in opacity changed event
      /// </summary>
      /// <param name="o">DependencyObject containing the fade in opacity property</param>
      /// <param name="e">Event arguments</param>
      private static void OnFadeInOpacityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         // The property is registered on FadeInBehavior, so the callback also runs for derived
         // behaviours; any other owner is ignored.
         FadeInBehavior fadeInBehavior = o as FadeInBehavior;
         if (fadeInBehavior == null) return;
         var value = e.NewValue;
         // A double-typed property never hands a null value here, so this is only a guard before
         // the unboxing cast.
         if (value == null) return;
         var opacity = (double) value;
         // Forwards to the virtual hook so a derived behaviour can react to a new opacity while it
         // is attached; the base hook does nothing.
         fadeInBehavior.OnFadeInOpacityChanged(opacity);
      }
      /// <summary>
      /// Handles the fade in opacity changed event
      /// </summary>
      /// <param name="opacity">Opacity</param>
      protected virtual void OnFadeInOpacityChanged(double opacity) { }

      /// <summary>
      /// Defines the fade out opacity
      /// </summary>
      public static readonly DependencyProperty FadeOutOpacityProperty = DependencyProperty
        .Register(
        "FadeOutOpacity",
        typeof(double),
        typeof(FadeInBehavior),
        new FrameworkPropertyMetadata(0d, OnFadeOutOpacityChanged));
      /// <summary>
      /// Retrieves the fade out opacity
      /// </summary>
      /// <param name="e">DependencyObject containing opacity</param>
      /// <returns>Opacity</returns>
      public static double GetFadeOutOpacity(DependencyObject e)
      {
         return (double) e.GetValue(FadeOutOpacityProperty);
      }

      /// <summary>
      /// Saves the fade out opacity
      /// </summary>
      /// <param name="e">DependencyObject containing opacity</param>
      /// <param name="v">Opacity</param>
      public static void SetFadeOutOpacity(DependencyObject e, double v)
      {
         e.SetValue(FadeOutOpacityProperty, v);
      }
      /// <summary>
      /// Fade out opacity
      /// </summary>
      public double FadeOutOpacity
      {
         get { return GetFadeOutOpacity(this); }
         set { SetFadeOutOpacity(this, value); }
      }
      /// <summary>
      /// Handles the fade out opacity changed event
      /// </summary>
      /// <param name="o">DependencyObject containing the fade out opacity property</param>
      /// <param name="e">Event arguments</param>
      private static void OnFadeOutOpacityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         // Same dispatch as the fade in opacity, routed to the fade out hook.
         FadeInBehavior fadeInBehavior = o as FadeInBehavior;
         if (fadeInBehavior == null) return;
         var value = e.NewValue;
         if (value == null) return;
         var opacity = (double)value;
         fadeInBehavior.OnFadeOutOpacityChanged(opacity);
      }
      /// <summary>
      /// Handles the fade out opacity changed event
      /// </summary>
      /// <param name="opacity">Opacity</param>
      protected virtual void OnFadeOutOpacityChanged(double opacity) { }

      /// <summary>
      /// Defines the fade in duration
      /// </summary>
      public static readonly DependencyProperty FadeInDurationProperty = DependencyProperty
        .Register(
        "FadeInDuration",
        typeof(System.TimeSpan),
        typeof(FadeInBehavior),
        new FrameworkPropertyMetadata(System.TimeSpan.FromSeconds(0.5), OnFadeInDurationChanged));
      /// <summary>
      /// Retrieves the fade in duration
      /// </summary>
      /// <param name="e">DependencyObject containing fade in duration</param>
      /// <returns>TimeSpan value</returns>
      public static System.TimeSpan GetFadeInDuration(DependencyObject e)
      {
         return (System.TimeSpan) e.GetValue(FadeInDurationProperty);
      }
      /// <summary>
      /// Saves the fade in duration
      /// </summary>
      /// <param name="e">DependencyObject containing the fade in duration</param>
      /// <param name="v">TimeSpan</param>
      public static void SetFadeInDuration(DependencyObject e, System.TimeSpan v)
      {
         e.SetValue(FadeInDurationProperty, v);
      }
      /// <summary>
      /// Fade in duration property
      /// </summary>
      public System.TimeSpan FadeInDuration
      {
         get { return GetFadeInDuration(this); }
         set { SetFadeInDuration(this, value); }
      }
      /// <summary>
      /// Handles the fade in duration changed event
      /// </summary>
      /// <param name="o">DependencyObject containing the value</param>
      /// <param name="e">Event arguments</param>
      private static void OnFadeInDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         // Durations go through the same cast and forward as the opacities; a negative or zero
         // TimeSpan is passed on unchecked.
         FadeInBehavior fadeInBehavior = o as FadeInBehavior;
         if (fadeInBehavior == null) return;
         var value = e.NewValue;
         if (value == null) return;
         var duration = (System.TimeSpan) value;
         fadeInBehavior.OnFadeInDurationChanged(duration);
      }
      /// <summary>
      /// Optional handle change
      /// </summary>
      /// <param name="duration">New duration</param>
      protected virtual void OnFadeInDurationChanged(System.TimeSpan duration) { }

      /// <summary>
      /// Defines the fade out duration
      /// </summary>
      public static readonly DependencyProperty FadeOutDurationProperty = DependencyProperty
        .Register(
        "FadeOutDuration",
        typeof(System.TimeSpan),
        typeof(FadeInBehavior),
        new FrameworkPropertyMetadata(System.TimeSpan.FromSeconds(0.35), OnFadeOutDurationChanged));
      /// <summary>
      /// Retrieves the fade out duration
      /// </summary>
      /// <param name="e">DependencyObject containing fade out duration</param>
      /// <returns>TimeSpan value</returns>
      public static System.TimeSpan GetFadeOutDuration(DependencyObject e)
      {
         return (System.TimeSpan) e.GetValue(FadeOutDurationProperty);
      }
      /// <summary>
      /// Saves the fade out duration
      /// </summary>
      /// <param name="e">DependencyObject containing the fade out duration</param>
      /// <param name="v">TimeSpan</param>
      public static void SetFadeOutDuration(DependencyObject e, System.TimeSpan v)
      {
         e.SetValue(FadeOutDurationProperty, v);
      }
      /// <summary>
      /// Fade out duration property
      /// </summary>
      public System.TimeSpan FadeOutDuration
      {
         get { return GetFadeOutDuration(this); }
         set { SetFadeOutDuration(this, value); }
      }
      /// <summary>
      /// Handles the fade out duration changed event
      /// </summary>
      /// <param name="o">DependencyObject containing the value</param>
      /// <param name="e">Event arguments</param>
      private static void OnFadeOutDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         // Same dispatch as the fade in duration, routed to the fade out hook.
         FadeInBehavior fadeInBehavior = o as FadeInBehavior;
         if (fadeInBehavior == null) return;
         var value = e.NewValue;
         if (value == null) return;
         var duration = (System.TimeSpan)value;
         fadeInBehavior.OnFadeOutDurationChanged(duration);
      }
      /// <summary>
      /// Optional handle change
      /// </summary>
      /// <param name="duration">New duration</param>
      protected virtual void OnFadeOutDurationChanged(System.TimeSpan duration) { }

      #endregion
   }
   #endregion
}
