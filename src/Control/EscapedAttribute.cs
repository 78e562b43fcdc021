/*
 * Data-free marker attribute for properties, using its base's usage rules.
 */
namespace Pro.Serialization.Control
{
    public class EscapedAttribute : ControlAttributeBase
    { }
}
