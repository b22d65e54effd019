using ObneFen.Identity.Contracts.Shared.ExternalLogins;
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

public interface IExternalLoginsChannel
{
    /// <summary>
    /// The state carries HasPassword and PasskeyCount so a caller can warn before an unlink.
    /// </summary>
    Task<Result<ExternalLoginsState>> GetExternalLoginsAsync(string userId);

    /// <summary>Unlinks the provider login identified by <paramref name="provider"/> + <paramref name="providerKey"/> (a <c>LinkedExternalLogin.Provider</c> scheme and <c>ProviderKey</c>). The service guards against unlinking the last remaining sign-in method; rejection is reported as a <c>Failure</c>.</summary>
    Task<Result> RemoveExternalLoginAsync(string userId, string provider, string providerKey);
}
