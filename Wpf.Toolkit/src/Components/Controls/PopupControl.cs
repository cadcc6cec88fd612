/*
 * Positions a content control next to a target element by computing a RenderTransform rather than
 * opening a separate window. Changes to the target, its size or any placement setting raise the
 * read-only IsDirty flag. While the control is visible, that flag drives UpdateTransform, which
 * first forces a measure pass. Once MeasureOverride has run, it computes the offset from the
 * target's own transform and from its transform to a shared ancestor. If the result spills outside
 * the ancestor's content bounds, the side is flipped unless locked, and the popup is shifted back
 * inside. Placement also feeds back into sizing: the side the popup attaches to decides whether it
 * copies the target's width or its height during measure.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Wpf.Toolkit.Extensions;
using Wpf.Toolkit.Triggers;

namespace Wpf.Toolkit.Components.Controls
{
    /// <summary>
    /// Overlay content that tracks Target: it measures its first visual child and sizes itself from
    /// its own Width/Height, MaxWidth/MaxHeight or the target. A MatrixTransform set as
    /// RenderTransform then moves it into place.
    /// </summary>
    [System.Windows.TemplatePart(Name = "PART_Host", Type = typeof(System.Windows.Controls.Border))]
    public class PopupControl : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Grace period after a Target change. Within it, hiding the control is left alone even
        /// when KeepUp is set; after it, OnIsVisibleChanged makes the control visible again.
        /// </summary>
        private static readonly TimeSpan KeepUpTargetThreshold = TimeSpan.FromSeconds(5);

        /// <summary>
        /// When true, a hide that happens more than KeepUpTargetThreshold after the last Target
        /// change is undone by scheduling Visibility back to Visible.
        /// </summary>
        public static readonly System.Windows.DependencyProperty KeepUpProperty =
            System.Windows.DependencyProperty.Register("KeepUp", typeof(bool), typeof (PopupControl),
                new System.Windows.FrameworkPropertyMetadata(false, OnKeepUpChanged));

        /// <summary>
        /// When true, the target's own visual transform is replaced by identity, so placement uses
        /// the target's untransformed origin and size.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IgnoreTargetTransformProperty =
            System.Windows.DependencyProperty.Register("IgnoreTargetTransform", typeof(bool), typeof(PopupControl),
                new System.Windows.FrameworkPropertyMetadata(false, OnIgnoreTargetTransformChanged));

        /// <summary>
        /// When true, an overflowing placement keeps its side instead of flipping to the opposite
        /// one; it is still shifted back inside the ancestor.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LockPlacementProperty =
            System.Windows.DependencyProperty.Register("LockPlacement", typeof(bool), typeof(PopupControl),
                new System.Windows.FrameworkPropertyMetadata(false, OnLockPlacementChanged));

        /// <summary>
        /// Which side of Target the popup attaches to. Fixed skips automatic transform updates
        /// entirely, and Center applies no Offset and copies both target dimensions.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PlacementProperty =
            System.Windows.DependencyProperty.Register("Placement", typeof(PopupPlacement), typeof(PopupControl),
                new System.Windows.FrameworkPropertyMetadata(PopupPlacement.Center, OnPlacementChanged));

        public static readonly System.Windows.DependencyProperty PlacementVerticalAlignmentProperty =
            System.Windows.DependencyProperty.Register("PlacementVerticalAlignment", typeof (System.Windows.VerticalAlignment), typeof(PopupControl),
                new System.Windows.FrameworkPropertyMetadata(System.Windows.VerticalAlignment.Center, OnPlacementVerticalAlignmentChanged));

        public static readonly System.Windows.DependencyProperty PlacementHorizontalAlignmentProperty =
            System.Windows.DependencyProperty.Register("PlacementHorizontalAlignment", typeof(System.Windows.HorizontalAlignment), typeof(PopupControl),
                new System.Windows.FrameworkPropertyMetadata(System.Windows.HorizontalAlignment.Center, OnPlacementHorizontalAlignmentChanged));

        /// <summary>
        /// Extra distance applied after placement. Its sign is mirrored for Top (Y) and Left (X),
        /// so positive values push away from the target on every side.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OffsetProperty =
            System.Windows.DependencyProperty.Register("Offset", typeof (System.Windows.Point), typeof (PopupControl),
                new System.Windows.FrameworkPropertyMetadata(new System.Windows.Point(0, 0), OnOffsetChanged));

        /// <summary>
        /// Element the popup is positioned against; changing it rewires size tracking in
        /// OnTargetChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TargetProperty =
            System.Windows.DependencyProperty.Register("Target", typeof (System.Windows.FrameworkElement), typeof (PopupControl),
                new System.Windows.FrameworkPropertyMetadata(null, OnTargetChanged));

        /// <summary>
        /// Watch the current Target's ActualWidth and ActualHeight; both are disposed and cleared
        /// when Target changes.
        /// </summary>
        private PropertyChangeNotifier _targetWidthChanged;
        private PropertyChangeNotifier _targetHeightChanged;

        static PopupControl()
        {
            var type = typeof (PopupControl);
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type,
                new System.Windows.FrameworkPropertyMetadata(type));

            // Left/Top defaults pin the layout slot to the parent's top-left corner, so the
            // translation from UpdateTransform does the positioning. The coercion callbacks pass
            // the value through unchanged.
            FrameworkElement.HorizontalAlignmentProperty.OverrideMetadata(type,
                new FrameworkPropertyMetadata(System.Windows.HorizontalAlignment.Left, null, CoerceHorizontalAlignment));
            FrameworkElement.VerticalAlignmentProperty.OverrideMetadata(type,
                new FrameworkPropertyMetadata(System.Windows.VerticalAlignment.Top, null, CoerceVerticalAlignment));
        }

        private static object CoerceVerticalAlignment(System.Windows.DependencyObject d, object v)
        {
            return v;
        }

        private static object CoerceHorizontalAlignment(System.Windows.DependencyObject d, object v)
        {
            return v;
        }

        /// <summary>
        /// Static getter/setter pairs have the attached-property accessor shape but wrap properties
        /// registered with Register; each instance property goes through them.
        /// </summary>
        public static bool GetKeepUpProperty(System.Windows.UIElement e) => (bool)e.GetValue(KeepUpProperty);
        public static void SetKeepUpProperty(System.Windows.UIElement e, bool v) => e.SetValue(KeepUpProperty, v);

        public bool KeepUp
        {
            get { return GetKeepUpProperty(this); }
            set { SetKeepUpProperty(this, value); }
        }

        private static void OnKeepUpChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnKeepUpChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Turning KeepUp on moves the last target-change time back by the threshold, shortening
        /// the grace period checked in OnIsVisibleChanged, then schedules the control to become
        /// visible. Example: target changed at t=0 s and KeepUp set at t=1 s give a stored time of
        /// t=-4 s, so a hide at t=2 s is 6 s past it and is reversed.
        /// </summary>
        private void OnKeepUpChanged(bool value)
        {
            if (value)
            {
                // Subtracting from DateTime.MinValue would throw ArgumentOutOfRangeException, so
                // the shift only happens after a Target has been set at least once.
                if (_lastTartgetChanged > DateTime.MinValue)
                    _lastTartgetChanged -= KeepUpTargetThreshold;

                // Deferred through the dispatcher so the visibility change runs after the current
                // property change completes rather than inside its callback.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Visibility = Visibility.Visible;
                }));
            }
        }


        public static bool GetIgnoreTargetTransformProperty(System.Windows.UIElement e) => (bool)e.GetValue(IgnoreTargetTransformProperty);
        public static void SetIgnoreTargetTransformProperty(System.Windows.UIElement e, bool v) => e.SetValue(IgnoreTargetTransformProperty, v);

        public bool IgnoreTargetTransform
        {
            get { return GetIgnoreTargetTransformProperty(this); }
            set { SetIgnoreTargetTransformProperty(this, value); }
        }

        private static void OnIgnoreTargetTransformChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnIgnoreTargetTransformChanged((bool)e.NewValue);
        }

        /// <summary>
        /// A change of this flag only invalidates the current transform; the inner UpdateTransform
        /// reads the new value.
        /// </summary>
        private void OnIgnoreTargetTransformChanged(bool value)
        {
            IsDirty = true;
        }


        public static bool GetLockPlacementProperty(System.Windows.UIElement e) => (bool)e.GetValue(LockPlacementProperty);
        public static void SetLockPlacementProperty(System.Windows.UIElement e, bool v) => e.SetValue(LockPlacementProperty, v);

        public bool LockPlacement
        {
            get { return GetLockPlacementProperty(this); }
            set { SetLockPlacementProperty(this, value); }
        }

        private static void OnLockPlacementChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnLockPlacementChanged((bool)e.NewValue);
        }

        private void OnLockPlacementChanged(bool value)
        {
            IsDirty = true;
        }


        public static PopupPlacement GetPlacementProperty(System.Windows.UIElement e) => (PopupPlacement)e.GetValue(PlacementProperty);
        public static void SetPlacementProperty(System.Windows.UIElement e, PopupPlacement v) => e.SetValue(PlacementProperty, v);

        public PopupPlacement Placement
        {
            get { return GetPlacementProperty(this); }
            set { SetPlacementProperty(this, value); }
        }

        private static void OnPlacementChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnPlacementChanged((PopupPlacement)e.OldValue, (PopupPlacement)e.NewValue);
        }

        private void OnPlacementChanged(PopupPlacement oldValue, PopupPlacement value)
        {
            IsDirty = true;
        }

        public static System.Windows.VerticalAlignment GetPlacementVerticalAlignmentProperty(System.Windows.UIElement e) => (System.Windows.VerticalAlignment)e.GetValue(PlacementVerticalAlignmentProperty);
        public static void SetPlacementVerticalAlignmentProperty(System.Windows.UIElement e, System.Windows.VerticalAlignment v) => e.SetValue(PlacementVerticalAlignmentProperty, v);

        public System.Windows.VerticalAlignment PlacementVerticalAlignment
        {
            get { return GetPlacementVerticalAlignmentProperty(this); }
            set { SetPlacementVerticalAlignmentProperty(this, value); }
        }

        private static void OnPlacementVerticalAlignmentChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnPlacementVerticalAlignmentChanged((System.Windows.VerticalAlignment)e.OldValue, (System.Windows.VerticalAlignment)e.NewValue);
        }

        /// <summary>
        /// Like the other placement settings, a change only marks the popup dirty so the transform
        /// is recomputed.
        /// </summary>
        private void OnPlacementVerticalAlignmentChanged(System.Windows.VerticalAlignment oldValue, System.Windows.VerticalAlignment value)
        {
            IsDirty = true;
        }

        public static System.Windows.HorizontalAlignment GetPlacementHorizontalAlignmentProperty(System.Windows.UIElement e) => (System.Windows.HorizontalAlignment)e.GetValue(PlacementHorizontalAlignmentProperty);
        public static void SetPlacementHorizontalAlignmentProperty(System.Windows.UIElement e, System.Windows.HorizontalAlignment v) => e.SetValue(PlacementHorizontalAlignmentProperty, v);

        public System.Windows.HorizontalAlignment PlacementHorizontalAlignment
        {
            get { return GetPlacementHorizontalAlignmentProperty(this); }
            set { SetPlacementHorizontalAlignmentProperty(this, value); }
        }

        private static void OnPlacementHorizontalAlignmentChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnPlacementHorizontalAlignmentChanged((System.Windows.HorizontalAlignment)e.OldValue, (System.Windows.HorizontalAlignment)e.NewValue);
        }

        private void OnPlacementHorizontalAlignmentChanged(System.Windows.HorizontalAlignment oldValue, System.Windows.HorizontalAlignment value)
        {
            IsDirty = true;
        }

        public static System.Windows.Point GetOffsetProperty(System.Windows.UIElement e) => (System.Windows.Point)e.GetValue(OffsetProperty);
        public static void SetOffsetProperty(System.Windows.UIElement e, System.Windows.Point v) => e.SetValue(OffsetProperty, v);

        public System.Windows.Point Offset
        {
            get { return GetOffsetProperty(this); }
            set { SetOffsetProperty(this, value); }
        }

        private static void OnOffsetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnOffsetChanged((System.Windows.Point)e.OldValue, (System.Windows.Point)e.NewValue);
        }

        /// <summary>
        /// A new Offset needs only a new transform, not a new target subscription.
        /// </summary>
        private void OnOffsetChanged(System.Windows.Point oldValue, System.Windows.Point value)
        {
            IsDirty = true;
        }

        public static System.Windows.FrameworkElement GetTargetProperty(System.Windows.UIElement e) => (System.Windows.FrameworkElement)e.GetValue(TargetProperty);
        public static void SetTargetProperty(System.Windows.UIElement e, System.Windows.FrameworkElement v) => e.SetValue(TargetProperty, v);

        public System.Windows.FrameworkElement Target
        {
            get { return GetTargetProperty(this); }
            set { SetTargetProperty(this, value); }
        }

        private static void OnTargetChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnTargetChanged(e.OldValue as System.Windows.FrameworkElement, e.NewValue as System.Windows.FrameworkElement);
        }

        /// <summary>
        /// Detaches every handler and notifier from the old target before attaching to the new one,
        /// so a replaced target no longer marks this popup dirty. A null on either side just skips
        /// that half.
        /// </summary>
        private void OnTargetChanged(System.Windows.FrameworkElement old, System.Windows.FrameworkElement @new)
        {
            if (old != null)
            {
                old.SizeChanged -= OnTargeSizeChanged;

                if (_targetWidthChanged != null)
                {
                    // The using block disposes the notifier once its handler is removed. The field
                    // is then nulled so a later target change cannot dispose it again.
                    using (_targetWidthChanged)
                        _targetWidthChanged.ValueChanged -= OnTargetWidthChanged;

                    _targetWidthChanged = null;
                }

                if (_targetHeightChanged != null)
                {
                    using (_targetHeightChanged)
                        _targetHeightChanged.ValueChanged -= OnTargetHeightChanged;

                    _targetHeightChanged = null;
                }
            };

            if (@new != null)
            {
                // Both SizeChanged and the separate ActualWidth/ActualHeight notifiers mark the
                // popup dirty when the target's size changes.
                @new.SizeChanged += OnTargeSizeChanged;

                _targetWidthChanged = new PropertyChangeNotifier(@new, FrameworkElement.ActualWidthProperty);
                _targetWidthChanged.ValueChanged += OnTargetWidthChanged;


                _targetHeightChanged = new PropertyChangeNotifier(@new, FrameworkElement.ActualHeightProperty);
                _targetHeightChanged.ValueChanged += OnTargetHeightChanged;
            }

            // A real target change restarts the KeepUp grace period and makes the next
            // UpdateTransform wait for a fresh measure pass.
            if (!Equals(old, @new))
            {
                _lastTartgetChanged = DateTime.UtcNow;
                _hasMeasured = false;
            }

            // Set even when the new target is null. WPF raises the changed callback only when the
            // value differs, so this reruns OnIsDirtyChanged only if no update was already
            // pending.
            IsDirty = true;
        }

        private void OnTargetWidthChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void OnTargetHeightChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void OnTargeSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            IsDirty = true;
        }

        /// <summary>
        /// Read-only dependency property, so writes must go through this key; it is the single
        /// trigger that drives transform recalculation.
        /// </summary>
        public static readonly System.Windows.DependencyPropertyKey IsDirtyPropertyKey =
            System.Windows.DependencyProperty.RegisterReadOnly("IsDirty", typeof (bool), typeof (PopupControl),
                new System.Windows.FrameworkPropertyMetadata(false, OnIsDirtyChanged));

        static System.Windows.DependencyProperty IsDirtyProperty => IsDirtyPropertyKey.DependencyProperty;
        public static bool GetIsDirtyProperty(System.Windows.UIElement e) => (bool)e.GetValue(IsDirtyProperty);
        static void SetIsDirtyProperty(System.Windows.UIElement e, bool v) => e.SetValue(IsDirtyPropertyKey, v);

        public bool IsDirty
        {
            get { return GetIsDirtyProperty(this); }
            set { SetIsDirtyProperty(this, value); }
        }

        private static void OnIsDirtyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var self = (PopupControl)d;
            self.OnIsDirtyChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Acts only when the flag rises while the control is visible. A hidden popup keeps IsDirty
        /// true, and OnIsVisibleChanged picks up the pending update when it is shown.
        /// </summary>
        private void OnIsDirtyChanged(bool value)
        {
            if (value && IsVisible)
            {
                // Need to Auto measure for target & allow layout engine
                _hasMeasured = false;
                // Clearing the stored size keeps a size measured for a previous target or
                // placement from being reused before MeasureOverride stores a new one.
                _measuredSize = Size.Empty;

                // For a non-fixed placement this call only invalidates measure, because
                // _hasMeasured was just cleared; the real transform follows once MeasureOverride
                // schedules it. Fixed placement has nothing to compute, so the flag is cleared at
                // once.
                if (Placement != PopupPlacement.Fixed)
                    UpdateTransform();

                else
                    IsDirty = false;
            }
        }

        /// <summary>
        /// UTC time of the last Target change. MinValue means no target has been set yet, which
        /// makes the KeepUp elapsed-time check always exceed the threshold.
        /// </summary>
        DateTime _lastTartgetChanged = DateTime.MinValue;
        /// <summary>
        /// Event hookups happen here, before base initialization completes; the visibility handler
        /// forwards the new IsVisible value.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            IsVisibleChanged += (s, a) => { OnIsVisibleChanged((bool)a.NewValue); };
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            base.OnInitialized(e);
        }

        /// <summary>
        /// Each of these handlers detaches itself on its first call, so it runs at most once per
        /// instance.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
        }

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;
        }

        /// <summary>
        /// Becoming visible runs any pending transform update. Becoming hidden is reversed only
        /// under KeepUp, and only once the grace period since the last target change has passed.
        /// </summary>
        private void OnIsVisibleChanged(bool value)
        {
            if (value)
            {
                // UpdateTransform returns at once when IsDirty is false, so showing an already
                // positioned popup recomputes nothing.
                if (Placement != PopupPlacement.Fixed)
                    UpdateTransform();
            }

            else if (KeepUp && (DateTime.UtcNow - _lastTartgetChanged) > KeepUpTargetThreshold)
            {
                // Scheduled rather than set directly, so the reversal happens after the visibility
                // change that raised this handler has finished.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Visibility = Visibility.Visible;
                }));
            }
        }

        /// <summary>
        /// Measure/transform handshake state. _hasMeasured gates UpdateTransform and _measuredSize
        /// feeds its width/height choice. _targetWidth/_targetHeight are set by the last placement
        /// so the popup matches the target along the attached side.
        /// </summary>
        private bool _hasMeasured = false;
        private Size _measuredSize = default(Size);
        private double _targetWidth = double.NaN;
        private double _targetHeight = double.NaN;
        /// <summary>
        /// Sizes the popup from, in priority order, its explicit Width/Height, its
        /// MaxWidth/MaxHeight, or the target dimension chosen by the last placement. On the first
        /// measure after a reset it also schedules the transform update.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(Size constraint)
        {
            var size = Size.Empty;

            var maxWidth = MaxWidth;
            var width = Width;
            // The child's constraint uses the first valid value of Width, MaxWidth and
            // _targetWidth; otherwise the incoming constraint stands. Example: auto Width,
            // infinite MaxWidth and Bottom placement under a 200-wide target give the child a
            // constraint 200 wide.
            if (IsDimensionValid(width))
                constraint.Width = width;

            else if (IsDimensionValid(maxWidth))
                constraint.Width = maxWidth;

            else if (IsDimensionValid(_targetWidth))
                constraint.Width = _targetWidth;

            var maxHeight = MaxHeight;
            var height = Height;
            if (IsDimensionValid(height))
                constraint.Height = height;

            else if (IsDimensionValid(maxHeight))
                constraint.Height = maxHeight;

            else if (IsDimensionValid(_targetHeight))
                constraint.Height = _targetHeight;

            // Only the first visual child, the template root, is measured, and its desired size
            // becomes the starting result.
            if (this.VisualChildrenCount > 0)
            {
                var child = this.GetVisualChild(0) as UIElement;
                if (child != null)
                {
                    child.Measure(constraint);
                    size = child.DesiredSize;
                }
            }

            // Explicit Width wins, MaxWidth only caps the child's desired width, and a
            // placement-driven target width replaces it outright. Example: a child wanting 150
            // with MaxWidth 120 gives 120; with no MaxWidth but _targetWidth 200, the result is
            // 200.
            if (IsDimensionValid(width))
            {
                size.Width = width;
            }
                
            else if (IsDimensionValid(maxWidth))
            {
                if (size.Width > maxWidth)
                    size.Width = maxWidth;
            }
                
            else if (IsDimensionValid(_targetWidth))
            {
                size.Width = _targetWidth;
            }

            if (IsDimensionValid(height))
            {
                size.Height = height;
            }
                
            else if (IsDimensionValid(maxHeight))
            {
                if (size.Height > maxHeight)
                    size.Height = maxHeight;
            }
                
            else if (IsDimensionValid(_targetHeight))
            {
                size.Height = _targetHeight;
            }


            
            // Stored for the inner UpdateTransform, which chooses the popup's placed width and
            // height from it.
            _measuredSize = size;

            // _hasMeasured is cleared by OnIsDirtyChanged and OnTargetChanged, so one deferred
            // update is scheduled per reset rather than one per measure.
            if (!_hasMeasured)
            {
                _hasMeasured = true;
                //
                // Need to give the layout engine a chance to resize us to our target first
                // before we update the transform.
                //

                // Note: because we're setting RenderTransform it will invoke
                // Measure on us very shortly after this, but this time they will think
                // because we"ve already measured once that we can return our previous
                // measure size which might be different..

                // We could call InvalidateMeasure() but if target size actually changes
                // arrange wont get called so it doesn't happen
                if (Placement != PopupPlacement.Fixed)
                    Dispatcher.BeginInvoke((Action)UpdateTransform);
            }

            return size;
        }

        /// <summary>
        /// Rejects NaN (auto Width/Height) and infinities (default MaxWidth/MaxHeight, Size.Empty),
        /// so only concrete sizes take part in the sizing rules.
        /// </summary>
        private static bool IsDimensionValid(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Gives the single child the whole arranged area at the origin; positioning comes from
        /// RenderTransform, not from arrange.
        /// </summary>
        protected override Size ArrangeOverride(System.Windows.Size arrangeBounds)
        {
            if (this.VisualChildrenCount > 0)
            {
                var child = this.GetVisualChild(0) as UIElement;
                if (child != null)
                {
                    var rect = new Rect(arrangeBounds);
                    child.Arrange(rect);
                }
            }
            return arrangeBounds;
        } 

        /// <summary>
        /// Runs only when IsDirty is set, and waits for a measure when one is needed. It then
        /// places the popup, checks overflow against the common ancestor and retries on the
        /// opposite side if needed.
        /// </summary>
        private void UpdateTransform()
        {
            if (!IsDirty)
                return;

            // Without a measured size the placement math would use stale dimensions, so a measure
            // is requested. MeasureOverride then calls back here through the dispatcher while
            // IsDirty is still true.
            if (!_hasMeasured)
            {
                InvalidateMeasure();
                return;
            }

            var target = Target;
            // The shared ancestor puts the popup's offset in the same coordinate space as the
            // target. A null result from FindCommonAncestor skips the overflow check below.
            var ancestor = target.FindCommonAncestor(this);
            var placement = Placement;

            var rect = UpdateTransform(placement, ancestor, false);

            if (ancestor != null)
            {
                var contentBounds = VisualTreeHelper.GetContentBounds(ancestor);
                // Overflow on any edge triggers a second pass; the first pass does not clamp, so
                // its rect is the raw placement.
                if (rect.Left < contentBounds.Left || rect.Top < contentBounds.Top || rect.Right > contentBounds.Right || rect.Bottom > contentBounds.Bottom)
                {
                    if (!LockPlacement)
                    {
                        // Only the four sides flip; Center and Fixed keep their placement and are
                        // simply rerun with clamping.
                        switch (placement)
                        {
                            case PopupPlacement.Bottom:
                                placement = PopupPlacement.Top;
                                break;
                            case PopupPlacement.Right:
                                placement = PopupPlacement.Left;
                                break;
                            case PopupPlacement.Left:
                                placement = PopupPlacement.Right;
                                break;
                            case PopupPlacement.Top:
                                placement = PopupPlacement.Bottom;
                                break;
                        }
                    }

                    // The retry always clamps to the ancestor, whether or not the side flipped, so
                    // a locked placement is still shifted inside along its edge.
                    rect = UpdateTransform(placement, ancestor, true);
                }
            }
            // Placement may have changed _targetWidth/_targetHeight, so a new measure applies the
            // target-matched size. With _hasMeasured still true, that measure does not schedule
            // another UpdateTransform.
            InvalidateMeasure();

            // Wont define another transform
            IsDirty = false;
        }

        /// <summary>
        /// Builds the popup's RenderTransform for one placement and returns the rect that transform
        /// places it in. offsetToAncestor enables clamping into the ancestor's content bounds.
        /// </summary>
        private Rect UpdateTransform(PopupPlacement placement, System.Windows.Media.Visual ancestor, bool offsetToAncestor)
        {
            var targetRect = default(Rect);
            var ancestorRect = default(Rect);

            // Default sizing comes from Target's size
            _targetWidth = double.NaN;
            // Cleared first so that only the placement chosen below decides which target dimension
            // MeasureOverride enforces.
            _targetHeight = double.NaN;

            // Lets work out where we're being placed to...
            var target = Target;
            var transform = Matrix.Identity;
            if (target != null)
            {
                var targetWidth = target.ActualWidth;
                var targetHeight = target.ActualHeight;

                var width = Width;
                // Popup width is the explicit Width, else the measured width capped by MaxWidth,
                // else the target's width. Math.Min with an infinite MaxWidth leaves the measured
                // width unchanged.
                if (!IsDimensionValid(width))
                {
                    var maxWidth = MaxWidth;
                    if (IsDimensionValid(_measuredSize.Width))
                    {
                        width = Math.Min(_measuredSize.Width, maxWidth);
                    }
                    else
                    {
                        width = targetWidth;
                    }
                }

                var height = Height;
                if (!IsDimensionValid(height))
                {
                    var maxHeight = MaxHeight;
                    if (IsDimensionValid(_measuredSize.Height))
                    {
                        height = Math.Min(_measuredSize.Height, maxHeight);
                    }
                    else
                    {
                        height = targetHeight;
                    }
                }

                var pt = new Point(0, 0);
                Point placed;
                // The target's own visual transform, or identity when it is ignored or absent,
                // maps the placement point so the popup follows a moved or scaled target.
                var xform = !IgnoreTargetTransform ? VisualTreeHelper.GetTransform(target) : new MatrixTransform(Matrix.Identity);
                if (xform == null)
                    xform = new MatrixTransform(Matrix.Identity);

                var translateMatrix = xform.Value;
                transform = Matrix.Multiply(transform, translateMatrix);

                // pt starts at the negated translation of that transform; each case below adds the
                // mapped placement point minus the same translation.
                pt = new Point(-transform.OffsetX, -transform.OffsetY);
                // Placement points are in target-local coordinates. Top is centred horizontally
                // one popup-height above, and Bottom sits at the target's bottom edge. Right sits
                // at its right edge and Left one popup-width to its left, both centred vertically.
                // Example: Bottom, a 200×30 target, a 100-wide popup and an identity transform
                // give (50, 30).
                switch (placement)
                {
                    case PopupPlacement.Top:
                        _targetWidth = targetWidth;
                        placed = xform.Transform(new Point((targetWidth - width) / 2, -height));
                        pt.Y += placed.Y - transform.OffsetY;
                        pt.X += placed.X - transform.OffsetX;

                        break;
                    case PopupPlacement.Bottom:
                        _targetWidth = targetWidth;
                        placed = xform.Transform(new Point((targetWidth - width) / 2, targetHeight));
                        pt.Y += placed.Y - transform.OffsetY;
                        pt.X += placed.X - transform.OffsetX;
                        break;
                    case PopupPlacement.Right:
                        _targetHeight = targetHeight;
                        placed = xform.Transform(new Point(targetWidth, (targetHeight - height) / 2));
                        pt.X += placed.X - transform.OffsetX;
                        pt.Y += placed.Y - transform.OffsetY;
                        break;
                    case PopupPlacement.Left:
                        _targetHeight = targetHeight;
                        placed = xform.Transform(new Point(-width, (targetHeight - height) / 2));
                        pt.X += placed.X - transform.OffsetX;
                        pt.Y += placed.Y - transform.OffsetY;
                        break;
                    default:
                        _targetHeight = targetHeight;
                        _targetWidth = targetWidth;
                        break;
                }

                // With an ancestor, the target's offset in ancestor space is added and the total
                // becomes the translation. Continuing the example with the target at (300, 100) in
                // the ancestor, pt becomes (350, 130).
                if (ancestor != null)
                {
                    ancestorRect = VisualTreeHelper.GetContentBounds(ancestor);

                    xform = (Transform)target.TransformToAncestor(ancestor);
                    var offset = xform.Value;

                    pt = new Point(offset.OffsetX + pt.X, offset.OffsetY + pt.Y);
                    transform.Translate(pt.X, pt.Y);
                }

                // Offset is applied along the placement, mirrored for Top and Left. With Offset
                // (0, 8), the Bottom example moves to (350, 138).
                pt = Offset;
                switch (placement)
                {
                    case PopupPlacement.Top:
                        transform.Translate(pt.X, -pt.Y);
                        break;
                    case PopupPlacement.Bottom:
                        transform.Translate(pt.X, pt.Y);
                        break;
                    case PopupPlacement.Right:
                        transform.Translate(pt.X, pt.Y);
                        break;
                    case PopupPlacement.Left:
                        transform.Translate(-pt.X, pt.Y);
                        break;
                    case PopupPlacement.Center:
                        break;
                }

                // Rect at the final translation with the popup's chosen size; the caller tests it
                // against the ancestor's content bounds.
                targetRect = new Rect(transform.OffsetX, transform.OffsetY, width, height);
                // Clamping moves along the attached edge only: Top/Bottom shift horizontally and
                // Left/Right vertically. Example: the ancestor spans x 0–800 and a Bottom rect
                // starts at x −20, so it is shifted right by 20.
                if (ancestorRect.IsValid() && targetRect.IsValid() && offsetToAncestor)
                {
                    if (targetRect.Left < ancestorRect.Left && (placement == PopupPlacement.Bottom || placement == PopupPlacement.Top))
                    {
                        transform.Translate(ancestorRect.Left - targetRect.Left, 0);
                    }
                    else if (targetRect.Right > ancestorRect.Right && (placement == PopupPlacement.Bottom || placement == PopupPlacement.Top))
                    {
                        transform.Translate(ancestorRect.Right - targetRect.Right, 0);
                    }

                    if (targetRect.Top < ancestorRect.Top && (placement == PopupPlacement.Left || placement == PopupPlacement.Right))
                    {
                        transform.Translate(0, ancestorRect.Top - targetRect.Top);
                    }
                    else if (targetRect.Bottom > ancestorRect.Bottom && (placement == PopupPlacement.Left || placement == PopupPlacement.Right))
                    {
                        transform.Translate(0, ancestorRect.Bottom - targetRect.Bottom);
                    }
                }
            }

            // Applied even when Target is null; the identity transform then resets the popup to
            // its layout position, and a zero rect is returned.
            RenderTransform = new MatrixTransform(transform);
            return targetRect;
        }
    }
}
