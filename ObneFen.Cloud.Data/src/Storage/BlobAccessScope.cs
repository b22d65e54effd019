/*
 * Access scopes for a blob: Private, Shared or System, with Private as the default.
 */
namespace ObneFen.Cloud.Data.Storage
{
    public enum BlobAccessScope
    {
        Private,
        Shared,
        System
    }
}
