/*
 * Lists cache states of an asset bundle; UNKNOWN is zero, the enum's default value.
 */
namespace QCARExt
{
    public enum AssetBundleCacheStatus
    {
        UNKNOWN = 0,
        NOT_IN_CACHE,
        IN_LOADING,
        LOADED,
        UNLOADED,
    }
}
