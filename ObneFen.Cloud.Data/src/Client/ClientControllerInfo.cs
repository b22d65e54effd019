using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Controller metadata captured from a benchmark package and attached to local benchmark results.
/// </summary>
[MemoryPackable]
public partial class ClientControllerInfo : ModelBase
{
    /// <summary>
    /// Gets or sets the local controller ID.
    /// </summary>
    [MemoryPackIgnore]
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the owning client ID.
    /// </summary>
    [MemoryPackIgnore]
    public Guid ClientId { get; set; }

    /// <summary>
    /// Gets or sets the controller ID reported by the engine package.
    /// </summary>
    [MemoryPackOrder(0)]
    public Guid ControllerId { get; set; }

    /// <summary>
    /// Gets or sets the controller name reported by the package.
    /// </summary>
    [MemoryPackOrder(1)]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the controller version reported by the package.
    /// </summary>
    [MemoryPackOrder(2)]
    public string? Version { get; set; }

    /// <summary>
    /// Gets or sets whether the controller exposes benchmarkable activities.
    /// </summary>
    [MemoryPackOrder(3)]
    public bool HasBenchmarkableActivities { get; set; }

    /// <summary>
    /// Gets or sets the archive blob ID of the controller recorded with benchmark results.
    /// </summary>
    [MemoryPackOrder(4)]
    public Guid? ArchiveBlobId { get; set; }

    /// <summary>
    /// Returns whether this controller info is equal to another model.
    /// </summary>
    /// <param name="modelBase">Model to compare with.</param>
    /// <param name="tolerance">Floating-point comparison tolerance.</param>
    /// <returns><see langword="true" /> when equal; otherwise <see langword="false" />.</returns>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Any model that is not a ClientControllerInfo compares unequal instead of throwing.
        if (modelBase is not ClientControllerInfo other)
        {
            return false;
        }

        // Id and ClientId are local-only fields excluded from serialization, yet they take part in
        // equality, so a deserialized copy matches its source only after those IDs are restored.
        // Name, Version and ArchiveBlobId may be null on both sides and still match.
        return
            Id.Is(other.Id) &&
            ClientId.Is(other.ClientId) &&
            ControllerId.Is(other.ControllerId) &&
            Name.Is(other.Name) &&
            Version.Is(other.Version) &&
            HasBenchmarkableActivities.Is(other.HasBenchmarkableActivities) &&
            ArchiveBlobId.Is(other.ArchiveBlobId);
    }

    /// <summary>
    /// Creates a clone of this controller info.
    /// </summary>
    /// <returns>Cloned controller info.</returns>
    public override ModelBase Clone() =>
        new ClientControllerInfo
        {
            Id = Id,
            ClientId = ClientId,
            ControllerId = ControllerId,
            Name = Name,
            Version = Version,
            HasBenchmarkableActivities = HasBenchmarkableActivities,
            ArchiveBlobId = ArchiveBlobId
        };
}
