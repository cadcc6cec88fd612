/*
 * Copies the attached element's rendered size into the Width and Height dependency properties, so
 * the size can be bound, and raises bubbling WidthChanged and HeightChanged routed events from the
 * element. SizeChanged writes both values; each property's change callback then raises its own
 * event. Change callbacks fire only when a value really differs, so a resize from 100x50 to 120x50
 * raises WidthChanged alone.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
   public sealed class SizeObserverBehavior : Behavior<FrameworkElement>
   {
      /// <summary>
      /// Only writes the two event names to the console; reading the static fields also forces this
      /// type's static initializers to run.
      /// </summary>
      public static void Initialize()
      {
         Console.WriteLine("SizeObserverBehavior.WidthChangedEvent.Name= {0}", WidthChangedEvent.Name);
         Console.WriteLine("SizeObserverBehavior.HeightChangedEvent.Name= {0}", HeightChangedEvent.Name);
      }

      #region WidthChanged event

      public static readonly RoutedEvent WidthChangedEvent = EventManager
        .RegisterRoutedEvent(
        "WidthChanged",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(SizeObserverBehavior));

      /// <summary>
      /// The accessors store handlers on the element rather than on the behavior, so subscribing
      /// needs the behavior to be attached first.
      /// </summary>
      public event RoutedEventHandler WidthChanged
      {
         add { AssociatedObject.AddHandler(WidthChangedEvent, value); }
         remove { AssociatedObject.RemoveHandler(WidthChangedEvent, value); }
      }
      private void RaiseWidthChanged()
      {
         if (AssociatedObject == null) return;
         // The element, not the behavior, is set as the source, so handlers further up the tree
         // see the element in e.Source.
         var args = new RoutedEventArgs(WidthChangedEvent, AssociatedObject);
         AssociatedObject.RaiseEvent(args);
      }

      #endregion

      #region HeightChanged event

      public static readonly RoutedEvent HeightChangedEvent = EventManager
        .RegisterRoutedEvent(
        "HeightChanged",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(SizeObserverBehavior));
      public event RoutedEventHandler HeightChanged
      {
         add { AssociatedObject.AddHandler(HeightChangedEvent, value); }
         remove { AssociatedObject.RemoveHandler(HeightChangedEvent, value); }
      }

      private void RaiseHeightChanged()
      {
         if (AssociatedObject == null) return;
         var args = new RoutedEventArgs(HeightChangedEvent, AssociatedObject);
         AssociatedObject.RaiseEvent(args);
      }

      #endregion

      #region Width

      /// <summary>
      /// Holds 0.0 until the first SizeChanged writes the element's laid-out width.
      /// </summary>
      public static readonly DependencyProperty WidthProperty =
        DependencyProperty.Register(
        "Width",
        typeof(double),
        typeof(SizeObserverBehavior), new FrameworkPropertyMetadata(0.0, OnWidthChanged));

      public static double GetWidth(DependencyObject e) { return (double) e.GetValue(WidthProperty); }
      public static void SetWidth(DependencyObject e, double v) { e.SetValue(WidthProperty, v); }
      public double Width
      {
         get { return GetWidth(this); }
         set { SetWidth(this, value); }
      }

      private static void OnWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         var sob = o as SizeObserverBehavior;
         if (sob == null) return;
         var value = e.NewValue;
         if (value == null) return;
         sob.OnWidthChanged((double) value);
      }

      /// <summary>
      /// The new width is not carried in the event arguments; handlers read it from this property
      /// or from the element's ActualWidth.
      /// </summary>
      private void OnWidthChanged(double value)
      {
         if (AssociatedObject != null)
         {
            RaiseWidthChanged();
         }
      }
      #endregion

      #region Height

      public static readonly DependencyProperty HeightProperty =
        DependencyProperty.Register(
        "Height",
        typeof(double),
        typeof(SizeObserverBehavior), new FrameworkPropertyMetadata(0.0, OnHeightChanged));

      public static double GetHeight(DependencyObject e) { return (double) e.GetValue(HeightProperty); }
      public static void SetHeight(DependencyObject e, double v) { e.SetValue(HeightProperty, v); }
      public double Height
      {
         get { return GetHeight(this); }
         set { SetHeight(this, value); }
      }

      private static void OnHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         var sob = o as SizeObserverBehavior;
         if (sob == null) return;
         var value = e.NewValue;
         if (value == null) return;
         sob.OnHeightChanged((double) value);
      }

      /// <summary>
      /// Like the width path, this only raises the event; the new height stays in the Height
      /// property.
      /// </summary>
      private void OnHeightChanged(double value)
      {
         if (AssociatedObject != null)
         {
            RaiseHeightChanged();
         }
      }
      #endregion

      protected override void OnAttached()
      {
         // SizeChanged fires after layout, so both properties first get real values when the
         // element is first measured and arranged.
         AssociatedObject.SizeChanged += OnSizeChanged;
         base.OnAttached();
      }

      protected override void OnDetaching()
      {
         AssociatedObject.SizeChanged -= OnSizeChanged;
         base.OnDetaching();
      }

      private void OnSizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Width is written before Height, so when both change WidthChanged is raised before
         // HeightChanged.
         Width = e.NewSize.Width;
         Height = e.NewSize.Height;
      }
   }
}
