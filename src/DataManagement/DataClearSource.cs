/*
 * Two named causes for clearing data, with explicit values 0 and 1.
 */
namespace Pro.Serialization.DataManagement
{
    public enum DataClearSource
    {
        FileRemoved = 0,
        TargetChanging = 1,
    }
}
