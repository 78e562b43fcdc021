/*
 * Marker attribute with no members, limited to properties by its base.
 */
namespace Pro.Serialization.Control
{
    public class TextAttribute : ControlAttributeBase
    { }
}
