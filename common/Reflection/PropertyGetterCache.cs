using Pro.Common.Cache;
using System;

namespace Pro.Common.Reflection
{
    public static class PropertyGetterCache
    {
        private static readonly GetterCache _cache = new GetterCache();

        public static PropertyGetter GetGetter(Type type, string name)
        {
            return _cache.Get(Tuple.Create(type, name));
        }

        private class GetterCache : Cache<Tuple<Type, string>, PropertyGetter>
        {
            protected override PropertyGetter GenerateValue(Tuple<Type, string> key)
            {
                return new PropertyGetter(key.Item1.FindProperty(key.Item2));
            }
        }
    }
}
