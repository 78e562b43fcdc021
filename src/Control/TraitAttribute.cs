/*
 * Data-free marker attribute, usable once per property through its base.
 */
namespace Pro.Serialization.Control
{
    public class TraitAttribute : ControlAttributeBase
    { }
}
