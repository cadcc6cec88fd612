/*
 * Content control that cross-fades whenever its Content changes. The template supplies a
 * ContentPresenter named PART_Host and an Image named PART_Exiting: the host fades the new content
 * in while the image shows a bitmap snapshot of the old content fading out, and then hides itself.
 * If content changes before both parts are found, the request is remembered and replayed from
 * OnApplyTemplate through the dispatcher.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CSharp.Toolkit.Logging;

using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Components.Controls
{
    [TemplatePart(Name = "PART_Host", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_Exiting", Type = typeof(Image))]
    public class TransitionContentControl : ContentControl
    {
        public static readonly DependencyProperty InDurationProperty;
        public static readonly DependencyProperty OutDurationProperty;
        static TransitionContentControl()
        {
            // By default new content fades in over 0.5 s and old content fades out over 0.4 s.
            InDurationProperty = DependencyProperty.Register(
                "InDuration",
                typeof(TimeSpan),
                typeof(TransitionContentControl),
                new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.5)));

            OutDurationProperty = DependencyProperty.Register(
                "OutDuration",
                typeof(TimeSpan),
                typeof(TransitionContentControl),
                new FrameworkPropertyMetadata(TimeSpan.FromSeconds(0.4)));

            var type = typeof(TransitionContentControl);
            // Makes the control look up its default style by its own type rather than by
            // ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        public static TimeSpan GetInDurationProperty(UIElement e) { return (TimeSpan)e.GetValue(InDurationProperty); }
        public static void SetInDurationProperty(UIElement e, TimeSpan v) { e.SetValue(InDurationProperty, v); }

        public TimeSpan InDuration
        {
            get { return GetInDurationProperty(this); }
            set { SetInDurationProperty(this, value); }
        }

        public static TimeSpan GetOutDurationProperty(UIElement e) { return (TimeSpan)e.GetValue(OutDurationProperty); }
        public static void SetOutDurationProperty(UIElement e, TimeSpan v) { e.SetValue(OutDurationProperty, v); }

        public TimeSpan OutDuration
        {
            get { return GetOutDurationProperty(this); }
            set { SetOutDurationProperty(this, value); }
        }

        private ContentPresenter _host;
        private Image _image;
        /// <summary>
        /// Set when a content change arrived before both template parts were found.
        /// </summary>
        private bool _contentChangedRequest;

        public override void OnApplyTemplate()
        {
            // Parts are found by type and name among the visual children; either stays null if the
            // template lacks it.
            _host = this.EnumerateChildVisualsBreadthFirst<ContentPresenter>().FirstOrDefault(v => "PART_Host".Equals(v.Name));
            _image = this.EnumerateChildVisualsBreadthFirst<Image>().FirstOrDefault(v => "PART_Exiting".Equals(v.Name));

            // NOTE:  When MainWindow.Content = obj (while MainWindow.Content == null), OnApplyTemplate occurs after OnContentChanged callback
            base.OnApplyTemplate();

            if (_contentChangedRequest)
            {
                // Queued rather than run inline, and passes null as the old content, so no
                // outgoing snapshot is made.
                Dispatcher.BeginInvoke((Action<object, object>)TransitionContent, null, Content);
            }
        }

        protected override void OnContentChanged(object old, object @new)
        {
            TransitionContent(old, @new);
            base.OnContentChanged(old, @new);
        }

        private void TransitionContent(object old, object @new)
        {
            // Without both parts there is nothing to animate; the flag lets OnApplyTemplate replay
            // the change later.
            if ((_host == null) || (_image == null))
            {
                _contentChangedRequest = true;
                return;
            }
            _contentChangedRequest = false;

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // NOTE:  Content goes from null to non-null or vica versa
            if (@new != null)
            {
                // New content starts fully transparent and fades to opaque over InDuration.
                _host.AnimateOpacity(0, 1, InDuration);
                _host.Visibility = Visibility.Visible;
            }
            else
            {
                // Null content hides the host and drops its opacity to zero at once.
                _host.Visibility = Visibility.Hidden;
                _host.AnimateOpacity(0, 0, TimeSpan.FromSeconds(0));
            }

            // NOTE:  Snapshot DrawingVisual to BitmapSource
            var visual = old as Visual;
            // Only old content that is itself a Visual can be snapshotted; any other object skips
            // the outgoing fade.
            if (visual != null)
            {
                var snapshot = visual.ToBitmapSnapshot();
                if (snapshot != null)
                {
                    _image.Source = snapshot;
                    // Draws the snapshot at its own size instead of scaling it to the image's
                    // bounds.
                    _image.Stretch = Stretch.None;
                    // The completion callback hides the image once it has faded out, so the
                    // transparent image is no longer rendered or hit-tested.
                    _image.AnimateOpacity(1, 0, OutDuration, OnOutbounAnimationComplete);
                    _image.Visibility = Visibility.Visible;
                }
                else
                {
                    Hide(_image);
                }
            }
            else
            {
                _image.Source = null;
                Hide(_image);
            }

            stopwatch.Stop();
        }

        private void OnOutbounAnimationComplete(object sender, EventArgs e)
        {
            _image.Visibility = Visibility.Hidden;
        }

        private static void Hide(UIElement visual)
        {
            visual.Visibility = Visibility.Hidden;
            // A zero-length animation drops opacity to zero at once, the same state a fade-in
            // starts from.
            visual.AnimateOpacity(0, 0, TimeSpan.FromSeconds(0));
        }
    }
}
