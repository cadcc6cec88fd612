/*
 * Static extension helpers for WPF visual trees, bitmap snapshots, transforms, animations, colors
 * and screens. DpiScaleFactor reads the screen DPI once through the nested Native GDI wrappers and
 * caches it. AlignPopupConverter uses this factor to scale popup sizes. The tree walkers share the
 * private EnumerateVisualChild, which lists direct children. BehaviorOfType builds on the
 * breadth-first walker. The color helpers convert to HSB and back through a private RGB/HSB pair,
 * and GetPastelShade draws values from one shared Random.
 */
namespace Wpf.Toolkit.Extensions {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using global::CSharp.Toolkit.Extensions;
    using global::CSharp.Toolkit.Logging;
    public static class WpfExtension {
        #region Fields (1)

        /// <summary>
        /// Stays null until DpiScaleFactor is first read. After that it keeps its value for the
        /// life of the process.
        /// </summary>
        private static float? _dpiScaleFactor;

        #endregion Fields
        #region Properties (1)

        /// <summary>
        /// Opens a device context for the whole screen, takes its horizontal logical DPI divided by
        /// 96, and logs the result. For example, 120 DPI gives 1.25. The context is released before
        /// the value is returned.
        /// </summary>
        public static float DpiScaleFactor {
            get {
                if (!_dpiScaleFactor.HasValue) {
                    using (var dc = new Native.DeviceContext()) {
                        _dpiScaleFactor = dc.Scale;
                    }

                    Log.Info("Wpf.Toolkit", "WpfExtension.DpiScaleFactor= {0:0.00}", _dpiScaleFactor.Value);
                }

                return _dpiScaleFactor.Value;
            }
        }

        #endregion Properties
        #region Methods

        #region Utilities

        #region Visual

        /// <summary>
        /// Returns an empty string for null and for visuals that are not FrameworkElements, so
        /// callers never receive null.
        /// </summary>
        public static string GetName(this Visual visual) {
            if (visual == null)
                return string.Empty;

            var element = visual as FrameworkElement;
            return element != null ? element.Name : string.Empty;
        }

        /// <summary>
        /// Gives "name [ToString]" for a named visual and plain ToString for an unnamed one. Any
        /// object that is not a Visual gives an empty string, because the interpolated null renders
        /// as nothing.
        /// </summary>
        public static string GetDebugName(this object o) {
            var v = o as Visual;
            var targetName = v != null ? v.GetName() : string.Empty;
            return !string.IsNullOrEmpty(targetName) ? $"{targetName} [{v}]" : $"{v}";
        }

        /// <summary>
        /// Only a FrameworkElement can be "not ready". Any other visual, and also null, counts as
        /// ready.
        /// </summary>
        public static bool IsReady(this Visual target) {
            var element = target as FrameworkElement;
            return element == null || element.IsLoaded;
        }

        /// <summary>
        /// Finds the first behavior of type T on the element, or else on its descendant UIElements
        /// in breadth-first order. The element must not be null, because its Dispatcher is read
        /// first.
        /// </summary>
        public static T BehaviorOfType<T>(this Visual element) where T : Behavior {
            var dispatcher = element.Dispatcher;

            // Off the UI thread, the same method is re-entered synchronously on the element's
            // dispatcher, so the behavior collections are read only on their owning thread.
            if (!dispatcher.CheckAccess())
                return dispatcher.Invoke(new Func<Visual, T>(BehaviorOfType<T>), element) as T;

            var behavior = element.Behaviors().OfType<T>().FirstOrDefault();

            if (behavior != null)
                return behavior;

            behavior = element.EnumerateChildVisualsBreadthFirst<UIElement>()
                .SelectMany(x => x.Behaviors().OfType<T>())
                .FirstOrDefault();

            return behavior;
        }

        public static BehaviorCollection Behaviors(this DependencyObject o) {
            return Interaction.GetBehaviors(o);
        }

        /// <summary>
        /// Lazily lists the dependency properties behind an object's property descriptors.
        /// PropertyFilterOptions.All includes properties that are unset or at their default values.
        /// Plain CLR properties have no DependencyPropertyDescriptor and are skipped.
        /// </summary>
        public static IEnumerable<DependencyProperty> GetDependencyProperties(this DependencyObject obj) {
            if (obj == null)
                yield break;

            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(obj, new Attribute[] { new PropertyFilterAttribute(PropertyFilterOptions.All) })) {
                var dpd = DependencyPropertyDescriptor.FromProperty(pd);
                if (dpd != null) {
                    yield return dpd.DependencyProperty;
                }
            }
        }

        /// <summary>
        /// Routed handlers can be attached only to UIElements or ContentElements. For any other
        /// DependencyObject the call does nothing and raises no error.
        /// </summary>
        public static void AddHandler(this DependencyObject element, RoutedEvent routedEvent, Delegate handler) {
            var e = element as UIElement;
            if (e != null) {
                e.AddHandler(routedEvent, handler);
            } else {
                var c = element as ContentElement;
                if (c != null)
                    c.AddHandler(routedEvent, handler);
            }
        }

        /// <summary>
        /// Mirrors AddHandler: only UIElements and ContentElements are handled, and any other
        /// object is ignored.
        /// </summary>
        public static void RemoveHandler(this DependencyObject element, RoutedEvent routedEvent, Delegate handler) {
            var e = element as UIElement;
            if (e != null) {
                e.RemoveHandler(routedEvent, handler);
            } else {
                var c = element as ContentElement;
                if (c != null)
                    c.RemoveHandler(routedEvent, handler);
            }
        }

        #endregion Visual

        #region Snapshot

        /// <summary>
        /// Source is null when the visual's bounds are not valid, so the Image then shows nothing.
        /// </summary>
        public static Image ToImageSnapshot(this Visual target) {
            return new Image {
                Source = target.ToBitmapSnapshot()
            };
        }

        /// <summary>
        /// The brush draws the live visual, so it follows later changes. Stretch.Fill scales the
        /// visual to fill whatever area is painted.
        /// </summary>
        public static VisualBrush ToVisualBrush(this Visual target) {
            return new VisualBrush {
                Visual = target,
                Stretch = Stretch.Fill
            };
        }

        /// <summary>
        /// Unlike ToVisualBrush, the brush shows a frozen pixel copy taken now, wrapped in an
        /// Image, so later changes to the target do not appear.
        /// </summary>
        public static VisualBrush ToVisualBrushSnapshot(this Visual target) {
            return target.ToImageSnapshot().ToVisualBrush();
        }

        /// <summary>
        /// Copy Visual as ImageSource
        /// </summary>
        public static BitmapSource ToBitmapSnapshot(this Visual target) {
            // A visual with NaN, infinite, or near-zero bounds (0.35 or less on either side)
            // returns null instead of an empty bitmap.
            var bounds = target.GetBounds();
            if (!bounds.IsValid())
                return null;

            // The size is truncated to whole pixels, so 100.7 x 50.2 becomes 100 x 50. At 96 DPI
            // one pixel equals one device-independent unit.
            var snapshot = new RenderTargetBitmap((int)bounds.Width,
                                                  (int)bounds.Height,
                                                  96d,
                                                  96d,
                                                  PixelFormats.Pbgra32);

            // render contents of presentation to a drawing visual
            var drawingVisual = new DrawingVisual();

            using (var context = drawingVisual.RenderOpen()) {
                // A VisualBrush maps the target's bounding box onto the rectangle below, which has
                // the size of those bounds.
                var v = new VisualBrush(target);
                // Drawing at the bitmap's origin places the content's bounds inside the bitmap.
                context.DrawRectangle(v, null, new Rect(new Point(), bounds.Size));
            }

            // render contents of drawing visual to a render target bitmap
            snapshot.Render(drawingVisual);
            return snapshot;
        }

        #endregion Snapshot

        #region Rectangle

        /// <summary>
        /// Rect.Empty fails this test, because its width and height are negative infinity. Any side
        /// of 0.35 or less fails too, so a 0.3 x 100 rectangle is invalid.
        /// </summary>
        public static bool IsValid(this Rect rect) {
            var width = rect.Width;
            var height = rect.Height;

            var notNaN = !double.IsNaN(width) && !double.IsNaN(height);
            var notInfinity = !double.IsInfinity(width) && !double.IsInfinity(height);
            var notZero = Math.Abs(width - 0.0) > 0.35 && Math.Abs(height - 0.0) > 0.35;

            return notNaN && notInfinity && notZero;
        }

        /// <summary>
        /// Content bounds cover only what the visual itself draws. A panel with no background has
        /// none, so the bounds of its descendants are used instead. The result can still be
        /// invalid.
        /// </summary>
        public static Rect GetBounds(this Visual target) {
            var bounds = VisualTreeHelper.GetContentBounds(target);
            if (!bounds.IsValid()) {
                // fall back to the descendant bounds when the content bounds are not valid
                bounds = VisualTreeHelper.GetDescendantBounds(target);
            }

            return bounds;
        }

        #endregion Rectangle

        #region Visuals

        /// <summary>
        /// Climbs VisualTreeHelper parents until one has no parent. The topmost node is returned
        /// only if it is a T, otherwise null.
        /// </summary>
        public static T GetVisualRoot<T>(this Visual visual) where T : Visual {
            var root = (DependencyObject)visual;

            for (var parent = VisualTreeHelper.GetParent(root);
                parent != null;
                parent = VisualTreeHelper.GetParent(root)) {
                root = parent;
            }

            return root as T;
        }

        /// <summary>
        /// Yields parents nearest first and excludes the visual itself. It stops at the first
        /// parent that is null or not a Visual.
        /// </summary>
        public static IEnumerable<Visual> EnumerateAncestors(this Visual visual) {
            var ancestor = visual;
            while (ancestor != null) {
                ancestor = VisualTreeHelper.GetParent(ancestor) as Visual;
                if (ancestor != null)
                    yield return ancestor;
            }
        }

        /// <summary>
        /// Finds the nearest ancestor of lhs that is also an ancestor of rhs. Neither visual itself
        /// counts: if rhs is the parent of lhs, the result is the parent of rhs. It returns null
        /// when rhs has no ancestors or nothing is shared.
        /// </summary>
        public static Visual FindCommonAncestor(this Visual lhs, Visual rhs) {
            var b = rhs.EnumerateAncestors().ToList();

            if (b.Count > 0) {
                foreach (var ancestor in lhs.EnumerateAncestors()) {
                    var match = b.FirstOrDefault(x => x.Equals(ancestor));
                    if (match != null)
                        return match;
                }
            }

            return null;
        }

        #endregion Visuals

        #region Depth First

        /// <summary>
        /// INCLUDE ITSELF
        ///
        /// Depth-first search (DFS) is an algorithm for traversing or searching tree or graph.
        /// The algorithm starts at a root and explores as far as possible along each branch
        /// before backtracking.
        /// </summary>
        public static IEnumerable<T> EnumerateVisualsDepthFirst<T>(this DependencyObject parent) where T : DependencyObject {
            // Pre-order walk: each node comes before its subtree. Nodes that are not T are still
            // descended into, so a T nested under other types is found.
            if (parent == null)
                yield break;

            if (parent is T)
                yield return parent as T;

            foreach (var child in parent.EnumerateVisualChild<DependencyObject>()) {
                foreach (var visual in child.EnumerateVisualsDepthFirst<T>()) {
                    yield return visual;
                }
            }
        }

        /// <summary>
        /// DO NOT INCLUDE ITSELF
        /// </summary>
        public static IEnumerable<T> EnumerateChildVisualsDepthFirst<T>(this DependencyObject parent) where T : DependencyObject {
            // Runs the same pre-order walk as EnumerateVisualsDepthFirst from each direct child,
            // so the parent itself is never yielded.
            if (parent == null)
                yield break;

            foreach (var child in parent.EnumerateVisualChild<DependencyObject>()) {
                foreach (var visual in child.EnumerateVisualsDepthFirst<T>()) {
                    yield return visual;
                }
            }
        }

        #endregion Depth First

        #region Breadth First

        /// <summary>
        /// INCLUDE ITSELF
        ///
        /// Breadth-first search consists of starting at the tree root (or some arbitrary node of
        /// a graph, sometimes referred to as a 'search key'), and explores all of the neighbor
        /// nodes at the present depth prior to moving on to the nodes at the next depth level.
        /// </summary>
        public static IEnumerable<T> EnumerateVisualsBreadthFirst<T>(this DependencyObject parent) where T : DependencyObject {
            return parent.EnumerateVisualsBreadthFirst<T>(null);
        }

        /// <summary>
        /// The parent is yielded first if it is a T. Its direct children are then expanded level by
        /// level through the BreadthFirst extension, with EnumerateVisualChild as the child
        /// selector and stopDepth passed on unchanged.
        /// </summary>
        public static IEnumerable<T> EnumerateVisualsBreadthFirst<T>(this DependencyObject parent, Func<DependencyObject, bool> stopDepth) where T : DependencyObject {
            if (parent == null)
                yield break;

            if (parent is T)
                yield return parent as T;

            foreach (var child in parent.EnumerateVisualChild<DependencyObject>()
                .BreadthFirst(EnumerateVisualChild<DependencyObject>, stopDepth)
                .OfType<T>()) {
                yield return child;
            }
        }

        /// <summary>
        /// DO NOT INCLUDE ITSELF
        /// </summary>
        public static IEnumerable<T> EnumerateChildVisualsBreadthFirst<T>(this DependencyObject parent) where T : DependencyObject {
            return parent.EnumerateChildVisualsBreadthFirst<T>(null);
        }

        /// <summary>
        /// DO NOT INCLUDE ITSELF
        /// </summary>
        public static IEnumerable<T> EnumerateChildVisualsBreadthFirst<T>(this DependencyObject parent, Func<DependencyObject, bool> stopDepth) where T : DependencyObject {
            // Same expansion as the overload that includes the parent, but without yielding the
            // parent itself.
            if (parent == null)
                yield break;

            foreach (var child in parent.EnumerateVisualChild<DependencyObject>()
                .BreadthFirst(EnumerateVisualChild<DependencyObject>, stopDepth)
                .OfType<T>()) {
                yield return child;
            }
        }

        #endregion Breadth First

        /// <summary>
        /// Lists only direct visual children, in index order. Children that are not T are skipped,
        /// although callers here pass DependencyObject, so none are skipped.
        /// </summary>
        private static IEnumerable<T> EnumerateVisualChild<T>(this DependencyObject parent) where T : DependencyObject {
            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < count; i++) {
                var child = VisualTreeHelper.GetChild(parent, i) as T;
                if (child != null)
                    yield return child;
            }
        }

        /// <summary>
        /// Depth-first search for the first T, matched by Name when childName is given, or the
        /// first T of any name when childName is null or empty. Children that are not T are
        /// searched recursively. A T with the wrong name is not descended into.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, string childName) where T : DependencyObject {
            if (parent == null)
                return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++) {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;

                // If the child is not of the request child type child
                if (childType == null) {
                    // recursively drill down the tree
                    foundChild = FindVisualChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null)
                        break;
                } else if (!string.IsNullOrEmpty(childName)) {
                    var frameworkElement = child as FrameworkElement;

                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName) {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                } else {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        #region Transform

        /// <summary>
        /// A plain Transform is returned as it is and a transform group is flattened into one
        /// matrix. Any other GeneralTransform gives null.
        /// </summary>
        public static Transform GetAffineTransform(GeneralTransform general) {
            var transform = general as Transform;
            if (transform != null)
                return transform;

            var group = general as GeneralTransformGroup;
            return group != null ? GetAffineTransform(group) : null;
        }

        /// <summary>
        /// Child matrices are multiplied in order, so the first child applies first. For example, a
        /// scale by 2 followed by a translate by 10 maps x = 1 to 12. Children that cannot be made
        /// affine are skipped, and an empty group gives null.
        /// </summary>
        private static Transform GetAffineTransform(GeneralTransformGroup group) {
            if (group.Children == null || group.Children.Count == 0)
                return null;

            var matrix = Matrix.Identity;
            foreach (var child in group.Children) {
                var transform = GetAffineTransform(child);
                if (transform != null) {
                    matrix *= transform.Value;
                }
            }

            return new MatrixTransform(matrix);
        }

        /// <summary>
        /// Applies the visual's own render transform first and then its offset inside its parent,
        /// because Matrix.Translate appends. A null visual gives the identity matrix.
        /// </summary>
        public static Matrix GetVisualTransform(Visual v) {
            if (v == null)
                return Matrix.Identity;

            var matrix = Matrix.Identity;
            var transform = VisualTreeHelper.GetTransform(v);
            if (transform != null) {
                matrix = Matrix.Multiply(matrix, transform.Value);
            }

            var offset = VisualTreeHelper.GetOffset(v);
            matrix.Translate(offset.X, offset.Y);
            return matrix;
        }

        /// <summary>
        /// Returns the reference itself when it is a Visual, otherwise the nearest Visual among its
        /// visual-tree parents, or null if there is none.
        /// </summary>
        public static Visual GetContainingVisual2D(DependencyObject reference) {
            Visual visual = null;
            while (reference != null) {
                visual = reference as Visual;
                if (visual != null)
                    break;

                reference = VisualTreeHelper.GetParent(reference);
            }

            return visual;
        }

        #endregion Transform

        #endregion Utilities

        #region Animation

        /// <summary>
        /// Without a from value, the animation starts at the property's current value. The
        /// completion handler is attached before the timeline is returned.
        /// </summary>
        public static AnimationTimeline CreateDoubleAnimation(double to, TimeSpan duration, EventHandler completion = null) {
            var animation = new DoubleAnimation(to, duration);
            if (completion != null) {
                animation.Completed += completion;
            }

            return animation;
        }

        public static AnimationTimeline CreateDoubleAnimation(double from, double to, TimeSpan duration, EventHandler completion = null) {
            var animation = new DoubleAnimation(from, to, duration);
            if (completion != null) {
                animation.Completed += completion;
            }

            return animation;
        }

        public static AnimationTimeline CreateInt32Animation(int to, TimeSpan duration, EventHandler completion = null) {
            var animation = new Int32Animation(to, duration);
            if (completion != null) {
                animation.Completed += completion;
            }

            return animation;
        }

        /// <summary>
        /// Compose adds this animation after any animations already running on Opacity instead of
        /// cutting them off.
        /// </summary>
        public static void AnimateOpacity(this UIElement element, double from, double to, TimeSpan duration, EventHandler completion = null) {
            element.BeginAnimation(
                UIElement.OpacityProperty,
                CreateDoubleAnimation(from, to, duration, completion),
                HandoffBehavior.Compose);
        }

        public static void AnimateOpacity(this UIElement element, double to, TimeSpan duration, EventHandler completion = null) {
            element.BeginAnimation(
                UIElement.OpacityProperty,
                CreateDoubleAnimation(to, duration, completion),
                HandoffBehavior.Compose);
        }

        /// <summary>
        /// SnapshotAndReplace stops any running ZIndex animation and starts the new one from the
        /// current animated value.
        /// </summary>
        public static void AnimateZIndex(this UIElement element, int to, TimeSpan duration) {
            element.BeginAnimation(Panel.ZIndexProperty, CreateInt32Animation(to, duration), HandoffBehavior.SnapshotAndReplace);
        }

        #endregion Animation

        #region Color

        /// <summary>
        /// Near-gray colors (every channel within 20 of the mean) are first replaced by cyan when
        /// dark or by yellow when light, then the hue is rotated by 180 degrees. For example, gray
        /// 100,100,100 becomes cyan 50,230,220 at hue 176.7, which rotates to 356.7 and yields
        /// 230,50,60.
        /// </summary>
        public static Color GetContrast(this Color source, bool preserveOpacity) {
            var result = source;
            var average = Convert.ToByte((source.R + source.G + source.B) / 3);

            var dR = Math.Abs(source.R - average);
            var dG = Math.Abs(source.G - average);
            var dB = Math.Abs(source.B - average);

            var isContrastReached = dR < 20 && dG < 20 && dB < 20;
            if (isContrastReached) {
                result = average < 0x7b
                    ? new Color { A = source.A, R = 0x32, G = 0xe6, B = 0xdc }	//	cyan
                    : new Color { A = source.A, R = 0xff, G = 0xff, B = 0x32 };	//	yellow
            }

            RGB rgb = new RGB { R = result.R, G = result.G, B = result.B };
            HSB hsb = ConvertToHsb(rgb);
            hsb.H = hsb.H < 180
                ? hsb.H + 180
                : hsb.H - 180;
            rgb = ConvertToRgb(hsb);

            // Without preserveOpacity, the alpha is raised to at least 0x7f, so a source alpha of
            // 0x20 becomes 0x7f.
            var afterOpacity = preserveOpacity ? source.A : Math.Max(source.A, (byte)0x7f);
            return new Color { A = afterOpacity, R = (byte)rgb.R, G = (byte)rgb.G, B = (byte)rgb.B };
        }

        /// <summary>
        /// Keeps the source hue and full brightness, and draws a random saturation from 0.20 to
        /// 0.49, because Random.Next excludes the upper bound. Alpha is kept.
        /// </summary>
        public static Color GetPastelShade(this Color source) {
            var shadeOfSource = true;
            var min = new HSB { H = 0, S = 0.20, B = 0xff };
            var max = new HSB { H = 360, S = 0.50, B = 0xff };

            return source.GenerateColor(shadeOfSource, min, max);
        }

        /// <summary>
        /// Channels are held on the 0 to 255 scale of Color and may carry fractions until they are
        /// cast back to byte.
        /// </summary>
        internal struct RGB {
            internal double R { get; set; }

            internal double G { get; set; }

            internal double B { get; set; }

            internal double Max { get { return Math.Max(Math.Max(R, G), B); } }

            internal double Min { get { return Math.Min(Math.Min(R, G), B); } }
        }

        /// <summary>
        /// H is in degrees from 0 to 360 and S is from 0 to 1. B uses the same 0 to 255 scale as
        /// the RGB channels.
        /// </summary>
        internal struct HSB {
            internal double H { get; set; }

            internal double S { get; set; }

            internal double B { get; set; }
        }

        /// <summary>
        /// One generator is shared by every GenerateColor call, so successive calls continue the
        /// same random sequence.
        /// </summary>
        private static Random _randomizer = new Random();

        /// <summary>
        /// Each component is a random integer in [min, max), with the random fractions added to H
        /// and B. When min equals max, Random.Next returns min, so a fixed hue or brightness passes
        /// through.
        /// </summary>
        private static Color GenerateColor(this Color source, bool shadeOfSource, HSB min, HSB max) {
            var rgb = new RGB { R = source.R, G = source.G, B = source.B };
            var hsb = ConvertToHsb(rgb);

            var shiftOfH = _randomizer.NextDouble();
            var shiftOfS = _randomizer.NextDouble();
            var shiftOfV = _randomizer.NextDouble();

            // if min/max is in the same color family (e.g. Black to Gray)
            // skip variation on B
            if (Math.Abs(max.B - min.B - 0.0) < 0.001)
                shiftOfV = 0;

            // if shadeOfSource, override the source param
            if (shadeOfSource) {
                // Convert.ToInt32 later rounds this hue to the nearest integer, so the shade's hue
                // can differ from the source by up to half a degree.
                min.H = hsb.H;
                max.H = hsb.H;
                shiftOfH = 0;
            }

            hsb = new HSB {
                H = Convert.ToDouble(_randomizer.Next(Convert.ToInt32(min.H), Convert.ToInt32(max.H))) + shiftOfH,
                S = Convert.ToDouble(_randomizer.Next(Convert.ToInt32(min.S * 100), Convert.ToInt32(max.S * 100)) / 100.0),
                B = Convert.ToDouble(_randomizer.Next(Convert.ToInt32(min.B), Convert.ToInt32(max.B))) + shiftOfV
            };

            rgb = ConvertToRgb(hsb);
            return new Color { A = source.A, R = (byte)rgb.R, G = (byte)rgb.G, B = (byte)rgb.B };
        }

        /// <summary>
        /// Standard HSV-to-RGB conversion. x selects a 60-degree sector, m is the second-largest
        /// component, and m1 lifts all three channels to the brightness. A hue of exactly 360 falls
        /// into the last sector.
        /// </summary>
        private static RGB ConvertToRgb(HSB hsb) {
            double chroma = hsb.S * hsb.B;
            double x = hsb.H / 60;
            double r = 0, g = 0, b = 0;
            double m = chroma * (1 - Math.Abs(x % 2 - 1));

            if (x >= 0 && x < 1) {
                r = chroma;
                g = m;
            } else if (x >= 1 && x < 2) {
                r = m;
                g = chroma;
            } else if (x >= 2 && x < 3) {
                g = chroma;
                b = m;
            } else if (x >= 3 && x < 4) {
                g = m;
                b = chroma;
            } else if (x >= 4 && x < 5) {
                r = m;
                b = chroma;
            } else if (x >= 5 && x <= 6) {
                r = chroma;
                b = m;
            }

            var m1 = hsb.B - chroma;
            return new RGB { R = r + m1, G = g + m1, B = b + m1 };
        }

        /// <summary>
        /// The hue comes from whichever channel is largest. With near-zero chroma (grays), hue and
        /// saturation both stay 0. A negative hue from the red sector is wrapped by adding 360.
        /// </summary>
        private static HSB ConvertToHsb(RGB rgb) {
            var r = rgb.R;
            var g = rgb.G;
            var b = rgb.B;
            var max = rgb.Max;
            var min = rgb.Min;
            var chroma = max - min;

            double prime = 0;
            if (Math.Abs(chroma - 0.0) > 0.001) {
                if (Math.Abs(max - r) < 0.001) {
                    prime = (g - b) / chroma;
                } else if (Math.Abs(max - g) < 0.001) {
                    prime = ((b - r) / chroma) + 2;
                } else {
                    prime = ((r - g) / chroma) + 4;
                }
            }

            var h = prime * 60;
            if (h < 0)
                h += 360;
            var v = max;

            var s = 0.0;
            if (Math.Abs(chroma - 0.0) > 0.001)
                s = chroma / v;

            var hsb = new HSB {
                H = h,
                S = s,
                B = v
            };
            return hsb;
        }

        #endregion

        #region Screen

        /// <summary>
        /// Find Screen via mouse pointer location
        /// </summary>
        public static System.Windows.Forms.Screen WhichScreen(this Point point) {
            foreach (var screen in System.Windows.Forms.Screen.AllScreens) {
                if (screen.Bounds.Contains((int)Math.Round(point.X), (int)Math.Round(point.Y)))
                    return screen;
            }

            return System.Windows.Forms.Screen.PrimaryScreen;
        }

        public static System.Windows.Forms.Screen WhichScreen(this Rect bounds) {
            return bounds.ConvertTo().WhichScreen();
        }

        /// <summary>
        /// Picks the screen with the largest overlap area. Ties keep the earlier screen, and with
        /// no overlap at all the primary screen is returned. For example, a window 300 pixels wide
        /// with 200 of those pixels on the second screen chooses the second screen.
        /// </summary>
        public static System.Windows.Forms.Screen WhichScreen(this System.Drawing.Rectangle bounds) {
            var maxAreaIntersected = 0.0;
            var whichScreen = System.Windows.Forms.Screen.PrimaryScreen;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens) {
                var area = screen.Bounds;
                var intersectingArea = ComputeIntersectingArea(bounds, area);
                if (intersectingArea <= maxAreaIntersected)
                    continue;

                whichScreen = screen;
                maxAreaIntersected = intersectingArea;
            }

            return whichScreen;
        }

        /// <summary>
        /// Width times height of the intersection, computed in integers and returned as a double.
        /// </summary>
        private static double ComputeIntersectingArea(System.Drawing.Rectangle a, System.Drawing.Rectangle b) {
            if (!a.IntersectsWith(b))
                return 0;

            var intersection = System.Drawing.Rectangle.Intersect(a, b);
            var area = (intersection.Width) * (intersection.Height);
            return area;
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 becomes 2. NaN or out-of-range coordinates make
        /// Convert.ToInt32 throw an OverflowException.
        /// </summary>
        private static System.Drawing.Rectangle ConvertTo(this Rect rect) {
            return new System.Drawing.Rectangle(Convert.ToInt32(Math.Round(rect.X)), Convert.ToInt32(Math.Round(rect.Y)),
                Convert.ToInt32(Math.Round(rect.Width)), Convert.ToInt32(Math.Round(rect.Height)));
        }

        #endregion
        #endregion Methods

        #region Nested Classes (1)

        /// <summary>
        /// P/Invoke wrappers that read the screen's logical DPI for DpiScaleFactor.
        /// </summary>
        private static class Native {
            #region Nested classes

            #region Fields

            private enum DeviceCaps : int {
                LOGPIXELSX = 88, // Logical pixels/inch in X
                LOGPIXELSY = 90 // Logical pixels/inch in Y
            }

            #endregion

            #region Automatic DeviceContext clean up class

            /// <summary>
            /// Holds a device context for the entire screen, obtained by GetDC with a null window
            /// handle, which must be given back with ReleaseDC.
            /// </summary>
            public class DeviceContext : IDisposable {
                #region Properties

                /// <summary>
                /// Only the horizontal DPI is read, and it is treated as the DPI for both axes.
                /// </summary>
                float Dpi {
                    get { return GetDeviceCaps(_hdc, DeviceCaps.LOGPIXELSX); }
                }

                public float Scale {
                    get { return Dpi / 96.0f; }
                }

                #endregion

                #region Constructor and destructor

                // Get device context for the screen
                public DeviceContext() {
                    _hdc = GetDC(IntPtr.Zero);
                }

                #endregion

                #region IDisposable Members

                // Make sure device context is freed
                public void Dispose() {
                    // The handle is cleared before it is released, so a second Dispose does
                    // nothing.
                    if (_hdc != IntPtr.Zero) {
                        IntPtr hdc = _hdc;
                        _hdc = IntPtr.Zero;
                        ReleaseDC(IntPtr.Zero, hdc);
                    }
                }

                #endregion

                #region Private data

                // Device context handle
                IntPtr _hdc;

                #endregion
            }

            #endregion

            #endregion

            #region Methods

            // Get device context for a window (C#)

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern IntPtr GetDC(IntPtr hwnd);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

            /// <summary>
            /// The DeviceCaps enum is passed as its underlying int index.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("gdi32.dll")]
            static extern int GetDeviceCaps(IntPtr hdc, DeviceCaps property);

            #endregion
        }

        #endregion Nested Classes
    }
}
