/*
 * Abstract base that limits derived attributes to properties, one of each type per property.
 */
using System;

namespace Pro.Serialization.Control
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public abstract class ControlAttributeBase : Attribute
    { }
}
