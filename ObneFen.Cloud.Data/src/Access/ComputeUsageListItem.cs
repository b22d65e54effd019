using System;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// Calling-user-relative summary row for the usage list grid (<c>ListComputeUsages</c>).
/// The four dimension names are resolved server-side per caller vantage: from a Provider's
/// vantage the opposite party is a User (so <see cref="ClientGroupName"/> is the client's
/// label and the two ids are <c>null</c>); from a Consumer's
/// vantage a real <c>ClientGroup</c> exists (so <see cref="ClientGroupId"/> /
/// <see cref="ClientGroupName"/> are the group and <see cref="ProviderUserId"/> is the
/// executing node).
/// </summary>
[MemoryPackable]
public partial class ComputeUsageListItem : ModelBase
{
    /// <summary>The usage record's primary key.</summary>
    [MemoryPackOrder(0)]
    public Guid UsageId { get; set; }

    /// <summary>UTC creation timestamp.</summary>
    [MemoryPackOrder(1)]
    public DateTime CreatedAtUtc { get; set; }

    /// <summary>Which vantage this row was mirrored from.</summary>
    [MemoryPackOrder(2)]
    public ComputeUsagePerspective Perspective { get; set; }

    /// <summary>The provider core's user id.</summary>
    [MemoryPackOrder(3)]
    public string ProviderUserId { get; set; }

    /// <summary>The consumer core's user id.</summary>
    [MemoryPackOrder(4)]
    public string ConsumerUserId { get; set; }

    /// <summary>Project id, or <c>null</c> for pool-scoped work.</summary>
    [MemoryPackOrder(5)]
    public Guid? ProjectId { get; set; }

    /// <summary>Resolved project display name, or <c>null</c>.</summary>
    [MemoryPackOrder(6)]
    public string? ProjectName { get; set; }

    /// <summary>
    /// Client group id — populated server-side from the <i>Consumer's vantage only</i>;
    /// from a Provider's vantage the opposite party is a user and a client group never
    /// exists, so this is always <c>null</c> there.
    /// </summary>
    [MemoryPackOrder(7)]
    public Guid? ClientGroupId { get; set; }

    /// <summary>
    /// The grid's <b>second "Client" dimension column</b>, resolved relative to the
    /// <i>calling user's</i> vantage:
    /// Provider's vantage — the client's label (the
    /// calling Provider has no client group, so the grid shows the client and
    /// <see cref="ClientGroupId"/> stays <c>null</c>);
    /// Consumer's vantage — the client group name.
    /// </summary>
    [MemoryPackOrder(8)]
    public string? ClientGroupName { get; set; }

    /// <summary>Wall-clock duration in milliseconds.</summary>
    [MemoryPackOrder(9)]
    public long DurationMs { get; set; }

    /// <summary>Number of tasks that actually executed.</summary>
    [MemoryPackOrder(10)]
    public int ExecutedTaskCount { get; set; }

    /// <summary>Whether the session ended in the <c>Success</c> terminal state.</summary>
    [MemoryPackOrder(11)]
    public bool Success { get; set; }

    /// <inheritdoc />
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A different concrete type, including a subclass or base ModelBase, never matches; null
        // also fails this pattern and returns false rather than throwing. The tolerance parameter
        // is unused here because every compared field is an id, string, date, enum, integer or
        // bool.
        if (modelBase is not ComputeUsageListItem other)
            return false;

        // Every serialized field takes part in the comparison, so two rows are equal only when all
        // twelve values match. Adding a property means adding it here, to Clone and with the next
        // free MemoryPackOrder, or copies and round-tripped rows stop comparing equal. Existing
        // order numbers fix the packed layout shared by server and clients, so renumbering breaks
        // transfer between mismatched builds.
        return UsageId.Is(other.UsageId) &&
               CreatedAtUtc.Is(other.CreatedAtUtc) &&
               Perspective.Is(other.Perspective) &&
               ProviderUserId.Is(other.ProviderUserId) &&
               ConsumerUserId.Is(other.ConsumerUserId) &&
               ProjectId.Is(other.ProjectId) &&
               ProjectName.Is(other.ProjectName) &&
               ClientGroupId.Is(other.ClientGroupId) &&
               ClientGroupName.Is(other.ClientGroupName) &&
               DurationMs.Is(other.DurationMs) &&
               ExecutedTaskCount.Is(other.ExecutedTaskCount) &&
               Success.Is(other.Success);
    }

    /// <inheritdoc />
    public override ModelBase Clone() =>
        new ComputeUsageListItem
        {
            UsageId = UsageId,
            CreatedAtUtc = CreatedAtUtc,
            Perspective = Perspective,
            ProviderUserId = ProviderUserId,
            ConsumerUserId = ConsumerUserId,
            ProjectId = ProjectId,
            ProjectName = ProjectName,
            ClientGroupId = ClientGroupId,
            ClientGroupName = ClientGroupName,
            DurationMs = DurationMs,
            ExecutedTaskCount = ExecutedTaskCount,
            Success = Success
        };
}
