/*
 * Drives a WPF visual state on the element it is attached to from a connection quality value.
 * Setting Quality fires OnQualityChanged, which maps the value to a prefixed state name and passes
 * it to the SetVisualState extension on AssociatedObject. Changes made before the behavior is
 * attached are skipped because AssociatedObject is still null, so OnAttached applies the current
 * value once attachment happens.
 */
using System.Windows;
using System.Windows.Interactivity;
using Wpf.Toolkit.Extensions;

namespace zalbera.utilities.controls
{
    public class ConnectionQualityBehavior :
        Behavior<FrameworkElement>
    {
        /// <summary>
        /// Every state name starts with this prefix, so the host element's visual states must be
        /// named with it, for example Good becomes "ConnectionQualityBehavior_Good".
        /// </summary>
        const string StatePrefix = nameof(ConnectionQualityBehavior)+ "_";

        static string GetVisualStateName(string state)
        {
            return StatePrefix + state;
        }

        public enum QualityType
        {
            Disconnected,
            Connecting,
            Good,
            Poor,
            Bad
        }

        public static QualityType GetQuality(DependencyObject e)
        {
            return (QualityType)e.GetValue(QualityProperty);
        }

        public static void SetQuality(DependencyObject e, QualityType v)
        {
            e.SetValue(QualityProperty, v);
        }

        /// <summary>
        /// Defaults to Disconnected, so a freshly attached behavior shows the Disconnected state
        /// even if Quality was never set.
        /// </summary>
        public static readonly DependencyProperty QualityProperty =
            DependencyProperty.Register(
                nameof(Quality),
                typeof(QualityType),
                typeof(ConnectionQualityBehavior),
                new FrameworkPropertyMetadata(QualityType.Disconnected, OnQualityChanged));

        public QualityType Quality
        {
            get { return GetQuality(this); }
            set { SetQuality(this, value); }
        }

        /// <summary>
        /// The callback ignores objects that are not this behavior, so setting the value through
        /// SetQuality on another element changes no visual state.
        /// </summary>
        static void OnQualityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
          
            var behavior = o as ConnectionQualityBehavior;
            if (behavior == null)
                return;

            var newvalue = e.NewValue;
            if (newvalue == null)
                return;

            behavior.OnQualityChanged((QualityType)newvalue);
        }

        /// <summary>
        /// While AssociatedObject is null this does nothing.
        /// </summary>
        private void OnQualityChanged(QualityType value)
        {
            if (AssociatedObject != null)
            {
                switch (value)
                {
                    case QualityType.Disconnected:
                        AssociatedObject.SetVisualState(GetVisualStateName(nameof(QualityType.Disconnected)));
                        break;
                    case QualityType.Connecting:
                        AssociatedObject.SetVisualState(GetVisualStateName(nameof(QualityType.Connecting)));
                        break;
                    case QualityType.Good:
                        AssociatedObject.SetVisualState(GetVisualStateName(nameof(QualityType.Good)));
                        break;
                    
                    case QualityType.Poor:
                        AssociatedObject.SetVisualState(GetVisualStateName(nameof(QualityType.Poor)));
                        break;
                        
                    case QualityType.Bad:
                        AssociatedObject.SetVisualState(GetVisualStateName(nameof(QualityType.Bad)));
                        break;
                        
                    // Integers cast to QualityType that match none of the five members leave the
                    // current visual state unchanged.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Runs after AssociatedObject is set, catching up on any Quality assigned before
        /// attachment.
        /// </summary>
        protected override void OnAttached()
        {
            OnQualityChanged(Quality);
            base.OnAttached();
        }
    }
}
