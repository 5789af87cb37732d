/*
 * Two data kinds: Default has the value 0 and Binary has the value 1.
 */
namespace QuaroLin.Nortaren.DataManifest
{
    public enum DataType
    {
        Default,
        Binary
    }
}
