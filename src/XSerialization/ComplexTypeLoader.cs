/*
 * Builds the serialization layout of a type from attributes on its public instance properties.
 * GetComplexType reads through a static ComplexTypeCache whose generator is LoadComplexType, so
 * reflection on a type goes through that cache. Each property is assigned at most one role,
 * checked in the order trait, child, collection, text. Properties with none of these attributes
 * are left out.
 */
using Pro.Common.Collections;
using Pro.Common.Reflection;
using Pro.Serialization.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pro.Serialization.XSerialization
{
    internal static class ComplexTypeLoader
    {
        private static ComplexTypeCache _typeCache = new ComplexTypeCache(LoadComplexType);

        public static ComplexType GetComplexType<T>()
        {
            return GetComplexType(typeof(T));
        }

        public static ComplexType GetComplexType(this Type type)
        {
            return _typeCache.Get(type);
        }

        private static ComplexType LoadComplexType(Type type)
        {
            var traits = new List<PropertyMetadata>();
            var children = new List<ChildPropertyMetadata>();
            var collections = new List<CollectionPropertyMetadata>();
            PropertyMetadata text = null;
            // Only public instance properties count. Only ControlAttributeBase-derived attributes
            // are read from each one.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (PropertyInfo propertyInfo in properties)
            {
                var attributes = propertyInfo.GetCustomAttributes<ControlAttributeBase>().ToArray();
                var aliasAttribute = attributes.FirstOrDefaultOf<AliasAttribute>();
                var isOptional = attributes.AnyOf<OptionalAttribute>();
                var isEscaped = attributes.AnyOf<EscapedAttribute>();
                var isMixedCollection = attributes.AnyOf<MixedCollectionAttribute>();
                Type[] knownTypes = attributes.FirstOrDefaultOf<KnownTypesAttribute>()?.KnownTypes;
                var staticHeaders = attributes
                    .OfType<StaticHeaderAttribute>()
                    .Select(s => new KeyValuePair<string, string>(s.Header, s.Content))
                    .ToArray();

                // Accessors are looked up by property name. The display-name flag is false when
                // there is no alias attribute.
                var metadata = new PropertyMetadata(aliasAttribute?.NameAlias, aliasAttribute?.TypeAlias, isOptional, isEscaped, aliasAttribute?.DisplayName ?? false, staticHeaders,
                    PropertyGetterCache.GetGetter(type, propertyInfo.Name),
                    PropertySetterCache.GetSetter(type, propertyInfo.Name));

                // The order of these checks decides the role, so a property marked both Trait and
                // Child becomes a trait.
                if (attributes.AnyOf<TraitAttribute>())
                {
                    traits.Add(metadata);
                    continue;
                } else if (attributes.AnyOf<ChildAttribute>())
                {
                    var child = new ChildPropertyMetadata(metadata, propertyInfo.PropertyType, knownTypes);
                    children.Add(child);
                    continue;
                } else if ((attributes.AnyOf<CollectionAttribute>() || isMixedCollection) && typeof(System.Collections.IList).IsAssignableFrom(propertyInfo.PropertyType))
                {
                    // The first generic argument is the item type; for example, List<Shape> gives
                    // Shape. A non-generic IList type has no arguments, and this index throws.
                    var collection = new CollectionPropertyMetadata(metadata, isMixedCollection, propertyInfo.PropertyType.GenericTypeArguments[0], knownTypes);
                    collections.Add(collection);
                    continue;
                } else if (text == null && attributes.AnyOf<TextAttribute>()) text = metadata;
            }
            return new ComplexType(traits, children, collections, text);
        }
    }
}
