/*
 * Wraps a PropertyInfo so that a property's value, name and type can be read through one object.
 * Each Invoke reads by reflection on the instance it is given.
 */
using System;
using System.Reflection;

namespace Pro.Common.Reflection
{
    /// <summary>
    /// Reads one property of an instance.
    /// </summary>
    public class PropertyGetter
    {
        private readonly PropertyInfo _property;

        public string Name => _property.Name;
        public Type TargetType => _property.PropertyType;

        public PropertyGetter(PropertyInfo property)
        {
            _property = property;
        }

        public object Invoke(object instance)
        {
            return _property.GetValue(instance);
        }
    }
}
