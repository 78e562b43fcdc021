/*
 * Marker attribute with no members, placed on properties like its base.
 */
namespace Pro.Serialization.Control
{
    public class MixedCollectionAttribute : ControlAttributeBase
    { }
}
