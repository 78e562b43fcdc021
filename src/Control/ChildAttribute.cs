/*
 * Marker attribute with no members; its usage rules come from ControlAttributeBase.
 */
namespace Pro.Serialization.Control
{
    public class ChildAttribute : ControlAttributeBase
    { }
}
