using System;

namespace Pro.Common.Reflection
{
    public static class TypeExtensions
    {
        /// <summary>
        /// A new instance through the parameterless constructor.
        /// </summary>
        public static object Construct(this Type type)
        {
            return Activator.CreateInstance(type);
        }
    }
}
