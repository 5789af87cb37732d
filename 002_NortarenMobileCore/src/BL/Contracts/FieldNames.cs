/*
 * Holds the field name "CacheIsActive" as one shared string constant.
 */
namespace Nortaren.Mobile.Core.BL.Contracts
{
    public static class FieldNames
    {
        public const string CacheIsActive = "CacheIsActive";
    }
}
