using System;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Storage;

/// <summary>
/// A blob-upload session backing chunked uploads. It tracks a client that
/// streams a large body as chunks: the declared size, the bytes received so
/// far and the index of the next expected chunk.
/// </summary>
public sealed class BlobUploadSessionEntry : ModelBase
{
    #region implementation of ModelBase

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Any other model type, including null, is never equal to a session entry.
        if (modelBase is not BlobUploadSessionEntry o)
            return false;

        // Every stored property takes part, so a property added to this class must also be added
        // here and in Clone.
        return UploadId.Is(o.UploadId)
            && CreatedByUserId.Is(o.CreatedByUserId)
            && AccessScope.Is(o.AccessScope)
            && FileName.Is(o.FileName)
            && TotalSize.Is(o.TotalSize)
            && BytesReceived.Is(o.BytesReceived)
            && NextChunkIndex.Is(o.NextChunkIndex)
            && CreatedAtUtc.Is(o.CreatedAtUtc);
    }

    public override ModelBase Clone()
    {
        // Copies each property one by one. This list must stay in step with Is so that a clone
        // compares equal to its source.
        return new BlobUploadSessionEntry
        {
            UploadId = UploadId,
            CreatedByUserId = CreatedByUserId,
            AccessScope = AccessScope,
            FileName = FileName,
            TotalSize = TotalSize,
            BytesReceived = BytesReceived,
            NextChunkIndex = NextChunkIndex,
            CreatedAtUtc = CreatedAtUtc,
        };
    }

    #endregion

    #region properties

    /// <summary>Session id of the upload.</summary>
    public Guid UploadId { get; set; }

    /// <summary>User id of the caller that opened the session; may be NULL.</summary>
    public string? CreatedByUserId { get; set; }

    /// <summary>
    /// A session created without an explicit scope gets System scope.
    /// </summary>
    public BlobAccessScope AccessScope { get; set; } = BlobAccessScope.System;

    /// <summary>Original file name; may be NULL for a body with no file name.</summary>
    public string? FileName { get; set; }

    /// <summary>Total declared size in bytes.</summary>
    public long TotalSize { get; set; }

    /// <summary>Bytes received so far.</summary>
    public long BytesReceived { get; set; }

    /// <summary>Index the next chunk must carry.</summary>
    public int NextChunkIndex { get; set; }

    /// <summary>When the session was opened (UTC).</summary>
    public DateTime CreatedAtUtc { get; set; }

    #endregion
}
