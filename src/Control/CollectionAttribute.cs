/*
 * Marker attribute with no data, limited to properties by its base.
 */
namespace Pro.Serialization.Control
{
    public class CollectionAttribute : ControlAttributeBase
    { }
}
