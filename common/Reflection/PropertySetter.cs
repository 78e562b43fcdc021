using System;
using System.Reflection;

namespace Pro.Common.Reflection
{
    /// <summary>
    /// Writes one property of an instance; a get-only property throws only when it is written.
    /// </summary>
    public class PropertySetter
    {
        private readonly PropertyInfo _property;

        public string Name => _property.Name;
        public Type TargetType => _property.PropertyType;

        public PropertySetter(PropertyInfo property)
        {
            _property = property;
        }

        public void Invoke(object instance, object value)
        {
            _property.SetValue(instance, value);
        }
    }
}
