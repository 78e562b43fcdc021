using System;
using System.Linq;
using System.Reflection;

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

        /// <summary>
        /// The public instance property of that name; a property hidden by a derived one gives way
        /// to it.
        /// </summary>
        internal static PropertyInfo FindProperty(this Type type, string name)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public).First(p => p.Name == name);
        }
    }
}
