using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Shared.Storage.Providers;

/// <summary>
/// Metadata of a stored blob: its real file name and its size.
/// </summary>
[MemoryPackable]
public partial class BlobInfo : ModelBase
{
    /// <summary>Gets or sets the original file name with extension.</summary>
    [MemoryPackOrder(0)]
    public string FileName { get; set; } = string.Empty;

    /// <summary>Gets or sets the size of the content in bytes.</summary>
    [MemoryPackOrder(1)]
    public long SizeBytes { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not BlobInfo other) return false;

        return FileName.Is(other.FileName) &&
               SizeBytes.Is(other.SizeBytes);
    }

    public override ModelBase Clone() =>
        new BlobInfo
        {
            FileName  = FileName,
            SizeBytes = SizeBytes
        };
}
