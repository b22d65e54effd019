using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Aggregated compute usage for a single user, showing their activity as a provider or consumer.
/// </summary>
[MemoryPackable]
public partial class ComputeUsageUserSummaryItem : ModelBase
{
    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier of the user.
    /// </summary>
    [MemoryPackOrder(0)]
    public string UserId { get; set; } = null!;

    /// <summary>
    /// Gets or sets the total number of usage entries associated with this user.
    /// </summary>
    [MemoryPackOrder(1)]
    public int EntryCount { get; set; }

    /// <summary>
    /// Gets or sets the total accumulated execution duration in milliseconds.
    /// </summary>
    [MemoryPackOrder(2)]
    public long DurationMs { get; set; }

    /// <summary>
    /// Gets or sets the number of completed tasks.
    /// </summary>
    [MemoryPackOrder(3)]
    public int TaskCount { get; set; }

    /// <summary>
    /// Gets or sets the number of successfully completed tasks.
    /// </summary>
    [MemoryPackOrder(4)]
    public int SuccessCount { get; set; }

    /// <summary>
    /// Gets or sets the number of failed or cancelled tasks.
    /// </summary>
    [MemoryPackOrder(5)]
    public int FailureCount { get; set; }

    #endregion

    #region ModelBase

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) =>
        modelBase is ComputeUsageUserSummaryItem other
        && ValueUtils.Is(UserId, other.UserId)
        && ValueUtils.Is(EntryCount, other.EntryCount)
        && ValueUtils.Is(DurationMs, other.DurationMs)
        && ValueUtils.Is(TaskCount, other.TaskCount)
        && ValueUtils.Is(SuccessCount, other.SuccessCount)
        && ValueUtils.Is(FailureCount, other.FailureCount);

    /// <inheritdoc />
    public override ModelBase Clone() => new ComputeUsageUserSummaryItem
    {
        UserId = UserId,
        EntryCount = EntryCount,
        DurationMs = DurationMs,
        TaskCount = TaskCount,
        SuccessCount = SuccessCount,
        FailureCount = FailureCount
    };

    #endregion
}
