// Stand-in for CSharp.Toolkit's enumerable extensions (the library is not served by any registry).
namespace CSharp.Toolkit.Extensions
{
    using System;
    using System.Collections.Generic;

    public struct IndexedItem<T>
    {
        public IndexedItem(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }

        public T Value { get; }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Each item with its position, counting from 0.
        /// </summary>
        public static IEnumerable<IndexedItem<T>> Each<T>(this IEnumerable<T> items)
        {
            var index = 0;
            foreach (var item in items)
                yield return new IndexedItem<T>(index++, item);
        }

        /// <summary>
        /// The items, then their children level by level. An item for which stopDepth is true is
        /// yielded but its children are not visited; a null stopDepth visits the whole tree.
        /// </summary>
        public static IEnumerable<T> BreadthFirst<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children, Func<T, bool> stopDepth)
        {
            var queue = new Queue<T>(items);
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                yield return item;
                if (stopDepth != null && stopDepth(item))
                    continue;
                foreach (var child in children(item))
                    queue.Enqueue(child);
            }
        }
    }
}
