using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Identity.Contracts.Shared.Interfaces;

namespace ObneFen.Identity.Contracts.Shared.Users;

/// <summary>
/// Fully detailed projection of a user used by the admin detail page. Composes
/// <see cref="UserSummary"/> with <see cref="UserDetails"/>, the role list, and the
/// capabilities so the client receives them together.
/// </summary>
[MemoryPackable]
public sealed partial class UserProfile : ModelBase, IUserProfile
{
    /// <summary>
    /// Nested models are compared with Check below, so two null references count as equal while a
    /// null on one side only does not.
    /// </summary>
    [ToString]
    [MemoryPackOrder(0)]
    public UserSummary? Summary { get; init; }

    [ToString]
    [MemoryPackOrder(1)]
    public UserDetails? Common { get; init; }

    /// <summary>
    /// Flat list of role names currently assigned to the user.
    /// </summary>
    [MemoryPackOrder(2)]
    public string[] Roles { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Whether two-step verification (TOTP) is currently enabled on the account.
    /// </summary>
    [MemoryPackOrder(3)]
    public bool TwoFactorEnabled { get; init; }

    /// <summary>
    /// Number of WebAuthn passkeys currently registered.
    /// </summary>
    [MemoryPackOrder(4)]
    public int PasskeyCount { get; init; }

    /// <summary>
    /// Whether the account is currently locked out.
    /// </summary>
    [MemoryPackOrder(5)]
    public bool LockedOut { get; init; }

    /// <summary>
    /// Per-action permission flags for the profile.
    /// </summary>
    [ToString]
    [MemoryPackOrder(6)]
    public UserProfileCapabilities? Capabilities { get; init; }

    /// <summary>
    /// Roles are compared element by element, so the same names in a different order make two
    /// profiles unequal.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not UserProfile profile)
            return false;

        return Summary.Check(profile.Summary)
               && Common.Check(profile.Common)
               && Roles.Is(profile.Roles)
               && TwoFactorEnabled.Is(profile.TwoFactorEnabled)
               && LockedOut.Is(profile.LockedOut)
               && PasskeyCount.Is(profile.PasskeyCount)
               && Capabilities.Check(profile.Capabilities);
    }

    /// <summary>
    /// Roles is copied to a fresh array and nested models are cloned, so mutating the clone's array
    /// never reaches the source.
    /// </summary>
    public override UserProfile Clone()
    {
        return new()
        {
            Summary = Summary?.Clone(),
            Common = Common?.Clone(),
            Roles = Roles.ToArray(),
            TwoFactorEnabled = TwoFactorEnabled,
            PasskeyCount = PasskeyCount,
            LockedOut = LockedOut,
            Capabilities = Capabilities?.Clone(),
        };
    }

    /// <summary>
    /// Explicit interface members flatten the nested Common fields; with Common null, LastSignInUtc
    /// and ExternalId read as null rather than throwing.
    /// </summary>
    IUserSummary? IUserProfile.Summary => Summary;

    DateTime? IUserProfile.LastSignInUtc => Common?.LastSignInUtc;

    Guid? IUserProfile.ExternalId => Common?.ExternalId;

    IProfileCapabilities? IUserProfile.Capabilities => Capabilities;
}
