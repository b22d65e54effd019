using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers;

/// <summary>
/// Metadata recorded when a controller DLL (or archive) is uploaded.
/// </summary>
[MemoryPackable]
public partial class ControllerUploadArchiveDefinition : ModelBase
{
    /// <summary>
    /// Gets or sets original uploaded file name.
    /// </summary>
    [MemoryPackOrder(0)]
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets uploaded payload size in bytes.
    /// </summary>
    [MemoryPackOrder(1)]
    public long TotalSizeBytes { get; set; }

    /// <summary>
    /// Returns whether this definition is equal to another model.
    /// </summary>
    /// <param name="modelBase">Model to compare against.</param>
    /// <param name="tolerance">Floating-point comparison tolerance.</param>
    /// <returns><see langword="true" /> when equal; otherwise <see langword="false" />.</returns>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Only another upload definition can match; any other model type yields false.
        if (modelBase is not ControllerUploadArchiveDefinition other)
        {
            return false;
        }

        // There are no floating-point fields here, so the tolerance argument has no effect and
        // both the name and the byte size must match exactly.
        return
            FileName.Is(other.FileName) &&
            TotalSizeBytes.Is(other.TotalSizeBytes);
    }

    /// <summary>
    /// Creates a clone of this definition.
    /// </summary>
    /// <returns>Cloned definition.</returns>
    public override ModelBase Clone() =>
        new ControllerUploadArchiveDefinition
        {
            FileName = FileName,
            TotalSizeBytes = TotalSizeBytes
        };
}
