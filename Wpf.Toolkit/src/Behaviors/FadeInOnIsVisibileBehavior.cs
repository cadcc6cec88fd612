/*
 * Fades the attached element's opacity in or out whenever the bindable IsVisible property changes,
 * using the fade opacities and durations inherited from FadeInBehavior. For this type the
 * inherited defaults are overridden to 0.4 for fading in and 0.0 for fading out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Behaviors
{
    public sealed class FadeInOnIsVisibileBehavior : FadeInBehavior
    {
        // Using a DependencyProperty as the backing store for IsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsVisibleProperty;

        static FadeInOnIsVisibileBehavior()
        {
            IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool),
                    typeof(FadeInOnIsVisibileBehavior), new FrameworkPropertyMetadata(true, OnIsVisibleChanged));

            // OverrideMetadata applies only to instances of this type, so other FadeInBehavior
            // subclasses keep their own defaults.
            FadeInBehavior.FadeInOpacityProperty.OverrideMetadata(typeof(FadeInOnIsVisibileBehavior), new FrameworkPropertyMetadata(0.4d));
            FadeInBehavior.FadeOutOpacityProperty.OverrideMetadata(typeof(FadeInOnIsVisibileBehavior), new FrameworkPropertyMetadata(0.0d));
        }

        public static bool GetIsVisible(DependencyObject e) { return (bool)e.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject e, bool v) { e.SetValue(IsVisibleProperty, v); }

        public bool IsVisible
        {
            get { return GetIsVisible(this); }
            set { SetIsVisible(this, value); }
        }

        private static void OnIsVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var behavior = o as FadeInOnIsVisibileBehavior;
            if (behavior == null)
                return;

            var value = e.NewValue;
            if (value == null)
                return;

            var isVisible = (bool)value;
            behavior.OnIsVisibleChanged(isVisible);
        }

        private void OnIsVisibleChanged(bool isVisible)
        {
            // Changes made before attachment have no element to animate and are dropped.
            if (AssociatedObject == null)
                return;
            // True animates toward FadeInOpacity (0.4 by default here) over FadeInDuration; false
            // animates toward FadeOutOpacity (0.0) over FadeOutDuration.
            if (isVisible)
                AssociatedObject.AnimateOpacity(FadeInOpacity, FadeInDuration);
            else
                AssociatedObject.AnimateOpacity(FadeOutOpacity, FadeOutDuration);
        }
    }
}
