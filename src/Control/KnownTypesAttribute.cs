/*
 * Attribute that gathers one required type and any number of further types into one array.
 */
using System;
using System.Linq;

namespace Pro.Serialization.Control
{
    public class KnownTypesAttribute : ControlAttributeBase
    {
        public Type[] KnownTypes { get; }

        public KnownTypesAttribute(Type type, params Type[] additionalTypes)
        {
            // The required type goes last, so (A, B, C) yields [B, C, A].
            KnownTypes = additionalTypes.Concat(new[] { type }).ToArray();
        }
    }
}
