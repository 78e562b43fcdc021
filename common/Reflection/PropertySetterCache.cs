using Pro.Common.Cache;
using System;

namespace Pro.Common.Reflection
{
    public static class PropertySetterCache
    {
        private static readonly SetterCache _cache = new SetterCache();

        public static PropertySetter GetSetter(Type type, string name)
        {
            return _cache.Get(Tuple.Create(type, name));
        }

        private class SetterCache : Cache<Tuple<Type, string>, PropertySetter>
        {
            protected override PropertySetter GenerateValue(Tuple<Type, string> key)
            {
                return new PropertySetter(key.Item1.FindProperty(key.Item2));
            }
        }
    }
}
