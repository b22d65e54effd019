/*
 * A lightweight serializable snapshot of a user's identity and contact details, with
 * member-by-member equality and copying. Each of the eight members has a fixed serialization order
 * from 0 to 7, is compared in Is and is copied in Clone, so adding a member means updating all
 * three places.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Identity.Contracts.Shared.Interfaces;

namespace ObneFen.Identity.Contracts.Shared.Users;

/// <summary>
/// Lightweight user projection.
/// </summary>
[MemoryPackable]
public sealed partial class UserSummary : ModelBase, IUserSummary
{
    /// <summary>
    /// The order numbers fix the binary layout, and reordering or reusing one breaks reading data
    /// written earlier.
    /// </summary>
    [MemoryPackOrder(0)]
    [ToString]
    public string? UserId { get; init; }

    [MemoryPackOrder(1)]
    [ToString]
    public string? UserName { get; init; }

    [MemoryPackOrder(2)]
    [ToString]
    public string? DisplayName { get; init; }

    [MemoryPackOrder(3)]
    [ToString]
    public string? Email { get; init; }

    [MemoryPackOrder(4)]
    public bool EmailConfirmed { get; init; }

    [MemoryPackOrder(5)]
    [ToString]
    public string? PhoneNumber { get; init; }

    [MemoryPackOrder(6)]
    public bool PhoneNumberConfirmed { get; init; }

    [MemoryPackOrder(7)]
    public string? AvatarUrl { get; init; }

    /// <summary>
    /// Returns false when the other model is not a UserSummary; otherwise every one of the eight
    /// members must match through the shared Is extensions.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        var typed = modelBase as UserSummary;

        if (typed is null)
            return false;

        return UserId.Is(typed.UserId)
            && UserName.Is(typed.UserName)
            && DisplayName.Is(typed.DisplayName)
            && Email.Is(typed.Email)
            && EmailConfirmed.Is(typed.EmailConfirmed)
            && PhoneNumber.Is(typed.PhoneNumber)
            && PhoneNumberConfirmed.Is(typed.PhoneNumberConfirmed)
            && AvatarUrl.Is(typed.AvatarUrl);
    }
    
    /// <summary>
    /// Every member is a string or a boolean, so this shallow copy is independent of the original.
    /// </summary>
    public override UserSummary Clone()
        => new()
        {
            UserId = UserId,
            UserName = UserName,
            DisplayName = DisplayName,
            Email = Email,
            EmailConfirmed = EmailConfirmed,
            PhoneNumber = PhoneNumber,
            PhoneNumberConfirmed = PhoneNumberConfirmed,
            AvatarUrl = AvatarUrl
        };
}
