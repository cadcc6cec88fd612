using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Windows.Media;
using System.Collections.Generic;

namespace zalbera.utilities.TreeHelpers
{
    public static class VisualTreeHelperEx 
    {
        public static object FindVisualParent(Type parentType, object startingObject, VisualFindOptions options = null)
        {
            if (!(startingObject is Visual))
            {
                //if it's not a logical tree just return null
                if (options?.LookInLogicalTree ?? false)
                {
                    // A non-visual start is replaced by its nearest Visual ancestor in the logical
                    // tree.
                    startingObject = LogicalTreeHelperHelper.FindParent<Visual>(startingObject);
                    if (startingObject == null)
                        return null;
                }
                else
                    return null;
            }

            var startingVisual = startingObject as Visual;
            var options_StopLookingAtObject = options?.StopLookingAtObject as Visual;
            // When the start lies outside the stop object, the stop point could never be reached,
            // so the search is refused.
            if (options_StopLookingAtObject != null && startingObject != options_StopLookingAtObject && !options_StopLookingAtObject.IsAncestorOf(startingVisual))
                return null;

            return FindVisual(parentType, startingObject, (visual) =>
            {
                var nextLevelObjects = new List<object>();

                // A Popup is not in its target's visual tree. Continuing from PlacementTarget lets
                // the upward search cross out of the popup.
                if (options != null && options.UsePopupPlacementTargetToContinue && visual is Popup)
                {
                    var popup = visual as Popup;
                    var placementTarget = popup.PlacementTarget;
                    // With IncludeSelf only the placement target itself is checked. Otherwise a
                    // full upward search runs from it with the same options.
                    if (options.IncludeSelf)
                    {
                        if (parentType.IsInstanceOfType(placementTarget))
                            nextLevelObjects.Add(placementTarget);
                    }
                    else
                    {
                        var parentFromPlacementTarget = FindVisualParent(parentType, placementTarget, options);
                        if (parentFromPlacementTarget != null)
                            nextLevelObjects.Add(parentFromPlacementTarget);
                    }
                    return nextLevelObjects;
                }

                //try to get the FrameworkElement parent since it could be a user control, which in turn probably
                //wants us to look up the parent/owner chain afterwards from the control itself...
                if (!(visual is FrameworkElement) || (visual as FrameworkElement).Parent == null)
                {
                    //if it's not a framework element or the parent is null, use the visualtree to get the other visual
                    //nodes...
                    var parentVisualElement = VisualTreeHelper.GetParent(visual);
                    // A visual reported as its own parent would otherwise recurse without end.
                    if (visual == parentVisualElement)
                    {
                        //bail out since it's likely it will loop endlessly...
                        Debugger.Break();
                        return null;
                    }

                    if (parentVisualElement != null)
                        nextLevelObjects.Add(parentVisualElement);
                }
                else
                {
                    // The logical Parent is preferred over the visual parent, so a search from
                    // inside a template or user control climbs the owner chain.
                    var frameworkElement = (visual as FrameworkElement);
                    if (frameworkElement.Parent != null)
                        nextLevelObjects.Add(frameworkElement.Parent);
                }

                return nextLevelObjects;
            }, options);
        }


        /// <summary>
        /// A null result converts to null for reference types.
        /// </summary>
        public static ParentType FindVisualParent<ParentType>(this object obj, VisualFindOptions options = null) => (ParentType)FindVisualParent(typeof(ParentType), obj, options);


        public static object FindVisualChild(Type childType, object startingObject, VisualFindOptions options = null)
        {
            if (!(startingObject is Visual))
            {
                //if it's not a logical tree just return null
                return null;
            }

            var startingVisual = startingObject as Visual;
            var childOptions = options as VisualChildFindOptions;
            // This requires the stop object to be a descendant of the start, mirroring the
            // ancestor check for the parent search.
            if (options != null && options.StopLookingAtObject != null && options.StopLookingAtObject is Visual && startingObject != options.StopLookingAtObject && !((options.StopLookingAtObject as Visual).IsDescendantOf(startingVisual)))
                return null;

            var foundObject = FindVisual(childType, startingObject, (visual) =>
            {
                var nextLevelObjects = new List<object>();

                // A skipped element can still be matched itself; only its children are not
                // searched.
                if (childOptions != null && childOptions.SkipChildrenPredicate != null && childOptions.SkipChildrenPredicate(visual))
                    return nextLevelObjects;

                var childrenCount = VisualTreeHelper.GetChildrenCount(visual);
                for (var i = 0; i < childrenCount; i++)
                {
                    var childVisualElement = VisualTreeHelper.GetChild(visual, i);
                    if (childVisualElement != null)
                        nextLevelObjects.Add(childVisualElement);
                }

                return nextLevelObjects;
            }, options);

            return foundObject;
        }


        public static ChildType FindVisualChild<ChildType>(object obj, VisualFindOptions options = null) => (ChildType)FindVisualChild(typeof(ChildType), obj, options);


        /// <summary>
        /// The selector only sees items that already passed the ChildType instance test, so the
        /// cast inside it matches the type.
        /// </summary>
        public static ChildType FindVisualChild<ChildType>(object obj, Func<ChildType, bool> selector) => (ChildType)FindVisualChild(typeof(ChildType), obj, new VisualFindOptions { Selector = item => selector((ChildType)item) });


        private static object FindVisual(Type findType, object startingObject, Func<Visual, List<object>> nextLevelObjectSelector, VisualFindOptions options)
        {
            var depth = -1;
            return FindVisual(findType, startingObject, nextLevelObjectSelector, options, ref depth);
        }

        /// <summary>
        /// Depth is passed by ref and never decremented, so every expanded node advances it,
        /// siblings included. MaxDepth therefore caps the number of expansions in the whole search,
        /// not the length of one path. With MaxDepth 2, the first call gets depth 1, the first
        /// child's call gets 2, and the second child's call gets 3 and returns null.
        /// </summary>
        private static object FindVisual(Type findType, object startingObject, Func<Visual, List<object>> nextLevelObjectSelector, VisualFindOptions options, ref int depth)
        {
            if (!(startingObject is Visual))
                return null;

            var visual = (Visual)startingObject;
            List<object> nextLevelObjects = null;
            // With IncludeSelf the start object is tested as the only candidate at depth 0. Its
            // recursive call then raises depth to 1 before expanding real neighbours.
            if (options != null && options.IncludeSelf && depth == -1) //only include the object as with the initial call (if depth == -1)
            {
                depth = 0;
                nextLevelObjects = new List<object> { visual };
            }

            if (nextLevelObjects == null)
            {
                if (depth == -1)
                    depth = 1;
                else
                    depth++;

                // A negative MaxDepth, the default -1, means no limit.
                if (options != null && options.MaxDepth >= 0 && depth > options.MaxDepth)
                    return null;

                nextLevelObjects = nextLevelObjectSelector(visual);
            }

            if (nextLevelObjects == null || nextLevelObjects.Count == 0)
                return null;

            foreach (var nextVisual in nextLevelObjects)
            {
                if (nextVisual == null)
                    continue;

                // The filters are alternatives tried in order: DirectSelector, Selector, then
                // name. A failing filter only blocks the plain match, so a later filter can still
                // return the element. When no filter is set, any instance of the type matches.
                if (findType.IsInstanceOfType(nextVisual))
                {
                    var returnVisual = true;
                    if (options != null)
                    {
                        if (options.DirectSelector != null)
                        {
                            // DirectSelector may return a different object than the candidate, and
                            // that object is returned as the result.
                            var directSelectedVisual = options.DirectSelector(nextVisual);
                            if (directSelectedVisual != null)
                                return directSelectedVisual;
                            returnVisual = false;
                        }

                        if (options.Selector != null)
                        {
                            if (options.Selector(nextVisual))
                                return nextVisual;
                            returnVisual = false;
                        }

                        if (!string.IsNullOrWhiteSpace(options.FindElementWithName))
                        {
                            var elemWithName = nextVisual as FrameworkElement;
                            if (elemWithName != null && elemWithName.Name == options.FindElementWithName)
                                return nextVisual;
                            returnVisual = false;
                        }
                    }

                    if (returnVisual)
                        return nextVisual;
                }

                // The stop checks run after the match test, so a stop element can itself be
                // returned. Returning null here also abandons the remaining siblings, not just
                // this branch.
                if (options != null)
                {
                    if (options.StopLookingAtType != null && nextVisual.GetType() == options.StopLookingAtType) // if it's the same type
                        return null; //we're told to stop looking here...
                    if (options.StopLookingAtObject != null && nextVisual == options.StopLookingAtObject) // or if the same object
                        return null; //we're told to stop looking at the object
                }

                var foundObject = FindVisual(findType, nextVisual, nextLevelObjectSelector, options, ref depth);
                if (foundObject != null)
                    return foundObject;
            }

            return null;
        }


        public static HitTestResult HitTestIgnoreInvisible(this Visual reference, Point pt)
        {
            HitTestResult hit = null;

            // The callback stops at the first result, which is the topmost hit element that passes
            // the filter.
            VisualTreeHelper.HitTest(reference, HitTestFilterInvisible, hitTestResult => { hit = hitTestResult; return HitTestResultBehavior.Stop; }, new PointHitTestParameters(pt));

            return hit;
        }

        /// <summary>
        /// Anything that is neither UIElement nor UIElement3D keeps isVisible false, so it is
        /// skipped together with its children.
        /// </summary>
        private static HitTestFilterBehavior HitTestFilterInvisible(DependencyObject potentialHitTestTarget)
        {
            //if the visible property is of this element is false, stop digging down!
            bool isVisible = false;
            bool isHitTestVisible = false;
            if (potentialHitTestTarget is UIElement)
            {
                isVisible = (potentialHitTestTarget as UIElement).IsVisible;
                if (isVisible)
                    isHitTestVisible = (potentialHitTestTarget as UIElement).IsHitTestVisible;
            }
            else if (potentialHitTestTarget is UIElement3D)
            {
                isVisible = (potentialHitTestTarget as UIElement3D).IsVisible;
                if (isVisible)
                    isHitTestVisible = (potentialHitTestTarget as UIElement3D).IsHitTestVisible;
            }

            if (isVisible)
            {
                // An element that is visible but not hit-test visible is skipped itself, while its
                // children can still be hit.
                if (!isHitTestVisible)
                    return HitTestFilterBehavior.ContinueSkipSelf;
                else
                    return HitTestFilterBehavior.Continue;
            }
            else
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
        }
    }

    public class VisualFindOptions
    {
        public VisualFindOptions()
        {
            // -1 makes depth unlimited by default.
            this.MaxDepth = -1;
        }

        public bool IncludeSelf { get; set; }

        public Type StopLookingAtType { get; set; }

        public object StopLookingAtObject { get; set; }

        public bool LookInLogicalTree { get; set; }

        public string FindElementWithName { get; set; }

        public int MaxDepth { get; set; }

        public Func<object, object> DirectSelector { get; set; }

        public Func<object, bool> Selector { get; set; }

        public bool UsePopupPlacementTargetToContinue { get; set; }

    }

    public class VisualChildFindOptions : VisualFindOptions
    {
        public Func<object, bool> SkipChildrenPredicate { get; set; }
    }

    public class VisualParentFindOptions : VisualFindOptions
    {
    }



}
