/*
 * Cache keyed by Type whose missing ComplexType entries are produced by the generator passed to
 * the constructor, through the GenerateValue override.
 */
using Pro.Common.Cache;
using System;

namespace Pro.Serialization.XSerialization
{
    internal class ComplexTypeCache : Cache<Type, ComplexType>
    {
        private Func<Type, ComplexType> _generator;

        public ComplexTypeCache(Func<Type, ComplexType> generator)
        {
            _generator = generator;
        }

        protected override ComplexType GenerateValue(Type target)
        {
            return _generator.Invoke(target);
        }
    }
}
