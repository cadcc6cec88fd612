/*
 * Extension methods for CompositeCollection: one flattens its containers into a single sequence of
 * items, and one appends any IEnumerable.
 */
using System.Collections;
using System.Windows.Data;
using System.Collections.Generic;

namespace zalbera.utilities.Collections
{
    public static class CompositeCollectionExtensions
    {
        #region Public Methods

        // Expands all containers and returns the items from all collections.
        public static IEnumerable<object> Items(this CompositeCollection compositeCollection)
        {
            foreach (var item in compositeCollection)
            {
                if (item is CollectionContainer)
                {
                    // A container whose Collection is null adds nothing; only one level is
                    // expanded, so items inside a container are yielded as they are.
                    if ((item as CollectionContainer).Collection != null)
                    {
                        foreach (var subItem in (item as CollectionContainer).Collection)
                        {
                            yield return subItem;
                        }
                    }
                }
                else
                {
                    yield return item;
                }
            }
        }

        public static void AddRange(this CompositeCollection source, IEnumerable itemsToAdd)
        {
            // A null sequence is a no-op here, while the ICollection<T> AddRange in
            // CollectionExtensions would throw on null when it enumerates.
            if (itemsToAdd == null)
                return;

            foreach (var itemToAdd in itemsToAdd)
                source.Add(itemToAdd);
        }
        #endregion Public Methods
    }


}
