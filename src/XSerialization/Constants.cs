/*
 * Fixed name strings shared only inside the assembly's XSerialization code.
 */
namespace Pro.Serialization.XSerialization
{
    internal static class Constants
    {
        public const string ElementNameAttribute = "rvXMLIvarName";

        public const string CollectionElement = "array";

        public const string SimpleTypeChildElement = "NSString";
    }
}
