/*
 * Read-only profile view: summary fields plus roles, security state, last sign-in, optional
 * external id and capabilities.
 */
namespace ObneFen.Identity.Contracts.Shared.Interfaces;

public interface IUserProfile
{
    IUserSummary Summary { get; }
    string[] Roles { get; }
    bool TwoFactorEnabled { get; }
    int PasskeyCount { get; }
    bool LockedOut { get; }
    DateTime? LastSignInUtc { get; }
    Guid? ExternalId { get; }
    IProfileCapabilities Capabilities { get; }
}
