using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pro.Common.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The first item of type T, or default when there is none.
        /// </summary>
        public static T FirstOrDefaultOf<T>(this IEnumerable source)
        {
            return source.OfType<T>().FirstOrDefault();
        }

        public static bool AnyOf<T>(this IEnumerable source)
        {
            return source.OfType<T>().Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// True when no item matches the predicate.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }
    }
}
