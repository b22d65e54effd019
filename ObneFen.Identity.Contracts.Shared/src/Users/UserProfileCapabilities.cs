/*
 * Holds eleven per-action boolean permission flags that travel with a user profile. MemoryPack
 * serializes them in the order given by each MemoryPackOrder index. The Is method and the Clone
 * method each cover every flag, so all three places must stay in step when a flag is added or
 * removed.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Identity.Contracts.Shared.Interfaces;

namespace ObneFen.Identity.Contracts.Shared.Users;

/// <summary>
/// Per-action permission flags for a user-profile page. Each field corresponds to
/// exactly one operation.
/// </summary>
[MemoryPackable]
public sealed partial class UserProfileCapabilities : ModelBase, IProfileCapabilities
{
    /// <summary>
    /// The order indices 0 through 10 fix the serialized layout, so renumbering or reusing an index
    /// breaks reading of data written with the old order.
    /// </summary>
    [MemoryPackOrder(0)]
    public bool CanEditGeneral { get; init; }
    [MemoryPackOrder(1)]
    public bool CanChangePassword { get; init; }
    [MemoryPackOrder(2)]
    public bool CanVerifyEmail { get; init; }
    [MemoryPackOrder(3)]
    public bool CanManageTwoFactor { get; init; }
    [MemoryPackOrder(4)]
    public bool CanManagePasskeys { get; init; }
    [MemoryPackOrder(5)]
    public bool CanManageRoles { get; init; }
    [MemoryPackOrder(6)]
    public bool CanResetPassword { get; init; }
    [MemoryPackOrder(7)]
    public bool CanForcePasswordChange { get; init; }
    [MemoryPackOrder(8)]
    public bool CanLockUnlock { get; init; }
    [MemoryPackOrder(9)]
    public bool CanDelete { get; init; }
    /// <summary>
    /// A new flag would take index 11 and must also be compared in Is and copied in Clone.
    /// </summary>
    [MemoryPackOrder(10)]
    public bool CanImpersonate { get; init; }

    /// <summary>
    /// Any argument that is not a UserProfileCapabilities returns false. Otherwise the flags are
    /// compared one by one, and the chain stops at the first one that differs.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not UserProfileCapabilities capabilities)
            return false;

        return CanEditGeneral.Is(capabilities.CanEditGeneral)
               && CanChangePassword.Is(capabilities.CanChangePassword)
               && CanVerifyEmail.Is(capabilities.CanVerifyEmail)
               && CanManageTwoFactor.Is(capabilities.CanManageTwoFactor)
               && CanManagePasskeys.Is(capabilities.CanManagePasskeys)
               && CanManageRoles.Is(capabilities.CanManageRoles)
               && CanResetPassword.Is(capabilities.CanResetPassword)
               && CanForcePasswordChange.Is(capabilities.CanForcePasswordChange)
               && CanLockUnlock.Is(capabilities.CanLockUnlock)
               && CanDelete.Is(capabilities.CanDelete)
               && CanImpersonate.Is(capabilities.CanImpersonate);
    }

    /// <summary>
    /// Every field is a bool, so this field-by-field copy shares no state with the original, which
    /// lets UserProfile.Clone hand out independent capabilities.
    /// </summary>
    public override UserProfileCapabilities Clone()
    {
        return new()
        {
            CanEditGeneral = CanEditGeneral,
            CanChangePassword = CanChangePassword,
            CanVerifyEmail = CanVerifyEmail,
            CanManageTwoFactor = CanManageTwoFactor,
            CanManagePasskeys = CanManagePasskeys,
            CanManageRoles = CanManageRoles,
            CanResetPassword = CanResetPassword,
            CanForcePasswordChange = CanForcePasswordChange,
            CanLockUnlock = CanLockUnlock,
            CanDelete = CanDelete,
            CanImpersonate = CanImpersonate,
        };
    }
}
