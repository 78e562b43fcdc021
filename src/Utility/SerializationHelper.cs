using System;
using System.Collections.Generic;
using System.Linq;
using Pro.Common.Collections;

namespace Pro.Serialization.Utility
{
    /// <summary>
    /// Keeps an existing object collection in step with loaded data without replacing objects that
    /// match.
    /// </summary>
    public static class SerializationHelper
    {
        /// <summary>
        /// Synchronizes a collection of items into another collection of items.
        /// Uses an comparator and deserialization
        /// </summary>
        /// <typeparam name="T">Source reference type</typeparam>
        /// <typeparam name="K">Target reference type</typeparam>
        /// <param name="source">Source collection</param>
        /// <param name="data">Target collection</param>
        /// <param name="comparer">Comparer function that compares a source item to a target element.</param>
        /// <param name="constructor">Constructor function that constructs a source element from a target element</param>
        /// <param name="addAction">Add action to add a new Source item to the collection</param>
        /// <param name="removeAction">Remove action to remove a source item from the collection</param>
        /// <param name="deserializeAction">Deserialization action to deserialize a specific target item and update a source item.</param>
        public static void DeserializeCollection<T, K>(this IEnumerable<T> source, IEnumerable<K> data, Func<T, K, bool> comparer, Func<K, T> constructor, Action<T> addAction, Action<T> removeAction, Action<T, K> deserializeAction) where T : class
        {
            // Kept items are gathered first so new items built later are not searched again.
            var syncedItems = new List<T>();
            var items = source.ToArray();

            // Iterates a copy, so removeAction may change the source collection safely.
            for (int index = 0; index < items.Length; index++)
            {
                var item = items[index];
                // Items with no match in data are removed; data is enumerated once for each source
                // item.
                if (data.None(i => comparer(item, i)))
                {
                    removeAction(item);
                }
                else
                {
                    syncedItems.Add(item);
                }
            }

            foreach (var itemNode in data)
            {
                // The first matching kept item is updated; with duplicates in data the same item
                // may be updated twice.
                var item = syncedItems.FirstOrDefault(i => comparer(i, itemNode));
                if (item == null)
                {
                    // New items are filled before being added, so the collection never holds a
                    // half-built item.
                    item = constructor(itemNode);
                    deserializeAction(item, itemNode);
                    addAction(item);
                }
                else
                {
                    deserializeAction(item, itemNode);
                }
            }
        }
    }
}
