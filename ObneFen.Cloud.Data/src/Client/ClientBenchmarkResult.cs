using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Client-side benchmark result captured from a controller execution package.
/// </summary>
[MemoryPackable]
public partial class ClientBenchmarkResult : ModelBase
{
    /// <summary>
    /// Gets or sets the local result ID.
    /// </summary>
    [MemoryPackIgnore]
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the owning client ID.
    /// </summary>
    [MemoryPackIgnore]
    public Guid ClientId { get; set; }

    /// <summary>
    /// Gets or sets the controller ID of the executing controller.
    /// </summary>
    [MemoryPackOrder(7)]
    public Guid ControllerId { get; set; }

    /// <summary>
    /// Gets or sets the benchmarked activity name.
    /// </summary>
    [MemoryPackOrder(0)]
    public string ActivityName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the resulting rate.
    /// </summary>
    [MemoryPackOrder(1)]
    public double Rate { get; set; }

    /// <summary>
    /// Gets or sets the measurement unit.
    /// </summary>
    [MemoryPackOrder(2)]
    public string Unit { get; set; } = null!;

    /// <summary>
    /// Gets or sets the elapsed time.
    /// </summary>
    [MemoryPackOrder(3)]
    public TimeSpan Elapsed { get; set; }

    /// <summary>
    /// Gets or sets the iteration count.
    /// </summary>
    [MemoryPackOrder(4)]
    public long Iterations { get; set; }

    /// <summary>
    /// Gets or sets the dataset identifier.
    /// </summary>
    [MemoryPackOrder(5)]
    public string DatasetId { get; set; } = null!;

    /// <summary>
    /// Gets or sets the UTC run timestamp.
    /// </summary>
    [MemoryPackOrder(6)]
    public DateTime RunAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the version of the controller that produced the result.
    /// </summary>
    [MemoryPackOrder(8)]
    public string ControllerVersion { get; set; } = null!;

    /// <summary>
    /// Gets or sets the archive blob ID of the controller that computed the result.
    /// </summary>
    [MemoryPackOrder(9)]
    public Guid? ControllerArchiveBlobId { get; set; }

    /// <summary>
    /// Returns whether this result is equal to another model.
    /// </summary>
    /// <param name="modelBase">Model to compare with.</param>
    /// <param name="tolerance">Floating-point comparison tolerance.</param>
    /// <returns><see langword="true" /> when equal; otherwise <see langword="false" />.</returns>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A model of any other type, including a base or sibling model, never compares equal, so
        // the result is false rather than an exception.
        if (modelBase is not ClientBenchmarkResult other)
        {
            return false;
        }

        // Id and ClientId are compared even though MemoryPackIgnore keeps them out of the
        // serialized form, so a result that went through serialization will not compare equal to
        // its source unless both IDs are set again. Only Rate uses the tolerance; every other
        // field must match exactly.
        return
            Id.Is(other.Id) &&
            ClientId.Is(other.ClientId) &&
            ControllerId.Is(other.ControllerId) &&
            ActivityName.Is(other.ActivityName) &&
            Rate.Is(other.Rate, tolerance) &&
            Unit.Is(other.Unit) &&
            Elapsed.Is(other.Elapsed) &&
            Iterations.Is(other.Iterations) &&
            DatasetId.Is(other.DatasetId) &&
            RunAtUtc.Is(other.RunAtUtc) &&
            ControllerVersion.Is(other.ControllerVersion) &&
            ControllerArchiveBlobId.Is(other.ControllerArchiveBlobId);
    }

    /// <summary>
    /// Creates a clone of this benchmark result.
    /// </summary>
    /// <returns>Cloned benchmark result.</returns>
    public override ModelBase Clone() =>
        new ClientBenchmarkResult
        {
            Id = Id,
            ClientId = ClientId,
            ControllerId = ControllerId,
            ActivityName = ActivityName,
            Rate = Rate,
            Unit = Unit,
            Elapsed = Elapsed,
            Iterations = Iterations,
            DatasetId = DatasetId,
            RunAtUtc = RunAtUtc,
            ControllerVersion = ControllerVersion,
            ControllerArchiveBlobId = ControllerArchiveBlobId
        };
}
