using Pro.Common.Cache;
using System;
using System.Linq;
using System.Reflection;

namespace Pro.Common.Reflection
{
    /// <summary>
    /// Builds each property's accessor once through the supplied factory and reuses it afterwards.
    /// </summary>
    internal class PropertyAccessorCache<TAccessor> : Cache<Tuple<Type, string>, TAccessor>
    {
        private readonly Func<PropertyInfo, TAccessor> _factory;

        public PropertyAccessorCache(Func<PropertyInfo, TAccessor> factory)
        {
            _factory = factory;
        }

        public TAccessor Get(Type type, string name)
        {
            return Get(Tuple.Create(type, name));
        }

        /// <summary>
        /// Takes the public instance property of that name; a property hidden by a derived one
        /// gives way to it.
        /// </summary>
        protected override TAccessor GenerateValue(Tuple<Type, string> key)
        {
            return _factory(key.Item1.GetProperties(BindingFlags.Instance | BindingFlags.Public).First(p => p.Name == key.Item2));
        }
    }
}
