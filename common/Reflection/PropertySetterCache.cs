/*
 * Serves setters by type and property name from one shared PropertyAccessorCache, whose factory
 * wraps each PropertyInfo in a PropertySetter.
 */
using System;

namespace Pro.Common.Reflection
{
    public static class PropertySetterCache
    {
        private static readonly PropertyAccessorCache<PropertySetter> _cache = new PropertyAccessorCache<PropertySetter>(p => new PropertySetter(p));

        public static PropertySetter GetSetter(Type type, string name)
        {
            return _cache.Get(type, name);
        }
    }
}
