/*
 * Marker attribute with no data, usable once on a property.
 */
namespace Pro.Serialization.Control
{
    public class OptionalAttribute : ControlAttributeBase
    { }
}
