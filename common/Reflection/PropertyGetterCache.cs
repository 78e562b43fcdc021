/*
 * Serves getters by type and property name from one shared PropertyAccessorCache, whose factory
 * wraps each PropertyInfo in a PropertyGetter.
 */
using System;

namespace Pro.Common.Reflection
{
    public static class PropertyGetterCache
    {
        private static readonly PropertyAccessorCache<PropertyGetter> _cache = new PropertyAccessorCache<PropertyGetter>(p => new PropertyGetter(p));

        public static PropertyGetter GetGetter(Type type, string name)
        {
            return _cache.Get(type, name);
        }
    }
}
