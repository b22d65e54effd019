/*
 * Read-only flags naming which profile actions apply: general edits, password, email verification,
 * 2FA and passkeys.
 */
namespace ObneFen.Identity.Contracts.Shared.Interfaces;

public interface IProfileCapabilities
{
    bool CanEditGeneral { get; }
    bool CanChangePassword { get; }
    bool CanVerifyEmail { get; }
    bool CanManageTwoFactor { get; }
    bool CanManagePasskeys { get; }
}
