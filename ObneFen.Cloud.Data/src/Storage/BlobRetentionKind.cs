/*
 * Retention kinds for a blob, Ephemeral or Durable; default(BlobRetentionKind) is Ephemeral.
 */
namespace ObneFen.Cloud.Data.Storage
{
    public enum BlobRetentionKind
    {
        Ephemeral,
        Durable
    }
}
