/*
 * Extension methods that add or remove a sequence of items on any ICollection<T>.
 */
using System.Collections.Generic;

namespace zalbera.utilities.Collections
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> source, IEnumerable<T> itemsToAdd)
        {
            foreach (var itemToAdd in itemsToAdd)
                source.Add(itemToAdd);
        }

        public static int RemoveRange<T>(this ICollection<T> source, IEnumerable<T> itemsToRemove)
        {
            int numberRemoved = 0;

            foreach (var itemToAdd in itemsToRemove)
            {
                // Repeats until Remove returns false, so every occurrence goes: removing [a] from
                // [a, a, b] returns 2, and a repeated a in itemsToRemove adds 0.
                while (source.Remove(itemToAdd))
                    numberRemoved++;
            }
            return numberRemoved;
        }
    }
}
