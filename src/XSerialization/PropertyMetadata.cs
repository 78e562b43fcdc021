/*
 * Immutable description of how one property is written and read. It holds an optional element name
 * and type override, and whether the property may be absent. It also records whether simple
 * content is wrapped in CDATA, and whether the property name attribute is written even when an
 * alias is set. It ends with fixed header attributes and the cached getter and setter.
 */
using Pro.Common.Reflection;
using System;
using System.Collections.Generic;

namespace Pro.Serialization.XSerialization
{
    internal class PropertyMetadata
    {
        public string NameAlias { get; }
        public Type TypeAlias { get; }
        public bool IsOptional { get; }
        public bool IsEscaped { get; }
        public bool IsNameDisplayed { get; }
        public KeyValuePair<string, string>[] StaticHeaders { get; }
        public PropertyGetter Getter { get; }
        public PropertySetter Setter { get; }

        public PropertyMetadata(string nameAlias, Type typeAlias, bool isOptional, bool isEscaped, bool isNameDisplayed, 
            KeyValuePair<string, string>[] staticHeaders, PropertyGetter getter, PropertySetter setter)
        {
            NameAlias = nameAlias;
            TypeAlias = typeAlias;
            IsOptional = isOptional;
            IsEscaped = isEscaped;
            IsNameDisplayed = isNameDisplayed;
            StaticHeaders = staticHeaders;
            Getter = getter;
            Setter = setter;
        }
     
    }
}
