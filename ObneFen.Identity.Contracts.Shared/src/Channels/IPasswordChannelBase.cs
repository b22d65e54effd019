using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

public interface IPasswordChannelBase
{
    /// <summary>
    /// A wrong current password fits Unauthorized, which must map to 401, not 403.
    /// </summary>
    Task<Result> ChangePasswordAsync(string userId, string currentPassword, string newPassword);

    /// <summary>Sets an initial password for an account that has none (external-login-only accounts). This is a server-to-server channel, so there is intentionally no current-password check — UserService only ever wires it to a verified admin/self caller. Returns Failure if the user already has a password.</summary>
    Task<Result> SetPasswordAsync(string userId, string newPassword);
}
