/*
 * Metadata for a property written as one nested element. It copies every base field and adds the
 * subtypes that may appear in the property's place. The constructor throws if any subtype is not
 * assignable to the property type.
 */
using System;
using System.Linq;

namespace Pro.Serialization.XSerialization
{
    internal class ChildPropertyMetadata : PropertyMetadata
    {
        public Type[] SubTypes { get; }

        public ChildPropertyMetadata(PropertyMetadata metadata, Type itemType, Type[] subTypes)
            : base(metadata.NameAlias, metadata.TypeAlias, metadata.IsOptional, metadata.IsEscaped,
                metadata.IsNameDisplayed, metadata.StaticHeaders, metadata.Getter, metadata.Setter)
        {
            SubTypes = subTypes ?? new Type[0];

            if (SubTypes.Any(t => !itemType.IsAssignableFrom(t)))
            {
                throw new Exception("One or more subtypes can not be assigned to the item type");
            }
        }
    }
}
