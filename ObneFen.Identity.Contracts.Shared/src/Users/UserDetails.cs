using System.Text.Json.Serialization;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.Users;

/// <summary>
/// Detailed projection of a user with audit/activity fields
/// (<see cref="CreatedAtUtc"/> and <see cref="LastSignInUtc"/>).
/// </summary>
[MemoryPackable]
public sealed partial class UserDetails : ModelBase
{
    /// <summary>
    /// MemoryPackOrder values fix the binary layout, so existing orders must never be renumbered or
    /// reused; new fields take the next free number.
    /// </summary>
    [ToString]
    [MemoryPackOrder(0)]
    public Guid? ExternalId { get; init; }

    /// <summary>
    /// When the user account was created. Defaults to <see cref="DateTime.MinValue"/>
    /// when no creation timestamp is known.
    /// </summary>
    [ToString]
    [MemoryPackOrder(1)]
    public DateTime CreatedAtUtc { get; init; } = DateTime.MinValue;

    /// <summary>
    /// Most recent successful sign-in. Null when no sign-in was recorded.
    /// </summary>
    [ToString]
    [MemoryPackOrder(2)]
    public DateTime? LastSignInUtc { get; init; }

    /// <summary>
    /// Value comparison across all three fields; tolerance is unused because nothing here is
    /// floating point.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not UserDetails details)
            return false;

        return ExternalId.Is(details.ExternalId)
               && CreatedAtUtc.Is(details.CreatedAtUtc)
               && LastSignInUtc.Is(details.LastSignInUtc);
    }

    /// <summary>
    /// Every field is a value type or nullable value type, so a member-wise copy yields an
    /// independent instance.
    /// </summary>
    public override UserDetails Clone()
    {
        return new()
        {
            ExternalId = ExternalId,
            CreatedAtUtc = CreatedAtUtc,
            LastSignInUtc = LastSignInUtc,
        };
    }
}
