using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zalbera.utilities.TreeHelpers
{
    /// <summary>
    /// Provides methods for managing the logical tree.
    /// </summary>
    public class LogicalTreeHelperHelper
    {
        /// <summary>
        /// Shared by all calls. FindAllChildren sets it before each search, and the recursion reads
        /// it. Two searches running at the same time would see each other's depth.
        /// </summary>
        private static int _childDepth;

        /// <summary>
        /// Gets the first parent of the specified type for this object element.
        /// </summary>
        /// <typeparam name="ParentType">Type to query.</typeparam>
        /// <param name="elementAsObject">Child object element.</param>
        /// <returns>Returns the first parent of type <see cref="DependencyObject"/>.</returns>
        /// <remarks>
        /// This method determines first parent using method call GetParent().
        /// </remarks>
        public static ParentType FindParent<ParentType>(object elementAsObject) where ParentType : DependencyObject
        {
            // Throws InvalidCastException for a non-DependencyObject. The search starts at the
            // parent, so the element itself is never returned.
            DependencyObject dependencyObject = (DependencyObject)elementAsObject;
            do
            {
                // The loop stops at the root, where the parent is null, or when an object reports
                // itself as its own parent.
                dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
                if (dependencyObject is ParentType)
                    return (ParentType)dependencyObject;
            }
            while (dependencyObject != null && dependencyObject != LogicalTreeHelper.GetParent(dependencyObject));

            // Null when no logical ancestor has the requested type.
            return default(ParentType);
        }

        /// <summary>
        /// Gets all parents for this object element.
        /// </summary>
        /// <typeparam name="ParentType">Type to query.</typeparam>
        /// <param name="elementAsObject">Child object element.</param>
        /// <returns>Returns all parents of type <see cref="DependencyObject"/>.</returns>
        /// <remarks>
        /// This method determines all parents using method call GetParent().
        /// </remarks>
        public static List<ParentType> FindAllParents<ParentType>(object elementAsObject) where ParentType : DependencyObject
        {
            List<ParentType> parentList = new List<ParentType>();

            // Ancestors are collected nearest first.
            DependencyObject dependencyObject = (DependencyObject)elementAsObject;
            do
            {
                dependencyObject = LogicalTreeHelper.GetParent(dependencyObject);
                if (dependencyObject is ParentType)
                    parentList.Add((ParentType)dependencyObject);
            }
            while (dependencyObject != null && dependencyObject != LogicalTreeHelper.GetParent(dependencyObject));

            return parentList;
        }

        public static void DumpParents(object dependencyObject)
        {
            foreach (var parent in FindAllParents<DependencyObject>(dependencyObject))
            {
                var fe = parent as FrameworkElement;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="Window"/> for this <see cref="DependencyObject"/> element.
        /// </summary>
        /// <param name="element">Child dependency object element.</param>
        /// <returns>Returns the first instance of a <see cref="Window"/> for the element.</returns>
        public static Window FindOwnerWindow(DependencyObject element)
        {
            // The nearest Window is followed up its Owner chain, so the outermost owner is
            // returned, not the nearest window. Null when no Window is a logical ancestor.
            Window parentWindow = FindParent<Window>(element);

            while (parentWindow?.Owner != null)
            {
                parentWindow = parentWindow.Owner;
            }

            return parentWindow;
        }

        /// <summary>
        /// Gets a list of all children of a specified type from this <see cref="DependencyObject"/>.
        /// </summary>
        /// <typeparam name="ChildType">Type to query.</typeparam>
        /// <param name="logicalObject">Parent element to search for type queried for.</param>
        /// <returns>Returns a list of all children of a speicifed type from this <see cref="DependencyObject"/>.</returns>
        public static List<ChildType> FindAllChildren<ChildType>(DependencyObject logicalObject) where ChildType : DependencyObject
        {
            // A depth of 1 returns direct children only.
            return FindAllChildren<ChildType>(logicalObject, 1);
        }

        /// <summary>
        /// Gets a list of all children of a specified type from this <see cref="DependencyObject"/>.
        /// </summary>
        /// <typeparam name="ChildType">Type to query.</typeparam>
        /// <param name="logicalObject">Parent element to search for type queried for.</param>
        /// <param name="depth">Child node depth to search for in the logical tree.</param>
        /// <returns>Returns a list of all children of a speicifed type from this <see cref="DependencyObject"/>.</returns>
        public static List<ChildType> FindAllChildren<ChildType>(DependencyObject logicalObject, int depth) where ChildType : DependencyObject
        {
            // Create the result list
            List<ChildType> list = new List<ChildType>();

            // Remember the maximum depth
            _childDepth = depth;

            // Get the child controls recursively
            RecursivelyFindAllChildren<ChildType>(logicalObject, list, 0);

            return list;
        }

        /// <summary>
        /// Descends only through children of ChildType. The subtree of a non-matching child is
        /// never searched. A depth of 0 means no limit. With a depth of 2, the top level runs at 1
        /// and recurses once, so matching grandchildren are added but nothing deeper.
        /// </summary>
        private static void RecursivelyFindAllChildren<ChildType>(DependencyObject logicalObject, ICollection<ChildType> list, int currentChildDepth) where ChildType : DependencyObject
        {
            DependencyObject parentLogicalObject = logicalObject;
            currentChildDepth += 1;

            foreach (object dependencyObject in LogicalTreeHelper.GetChildren(parentLogicalObject))
            {
                //Check if this is right type
                ChildType childType = dependencyObject as ChildType;
                if (childType != null)
                {
                    //Add
                    list.Add(childType);

                    //Recursively children
                    if (_childDepth == 0 || currentChildDepth < _childDepth)
                    {
                        RecursivelyFindAllChildren<ChildType>(childType, list, currentChildDepth);
                    }
                }
            }
        }
    }
}
