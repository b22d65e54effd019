using ObneFen.Identity.Contracts.Shared.Passkey;
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

/// <summary>
/// Passkey (WebAuthn) registration management for the signed-in profile user. The authenticator ceremony runs
/// in the caller's context (e.g. <c>await JS.InvokeAsync&lt;PasskeyCredentialInfo?&gt;("createPasskey", options)</c>);
/// the channel only persists/lists/renames/removes the resulting credentials.
/// </summary>
public interface IPasskeyChannel
{
    /// <summary>
    /// Passkey listings use a dedicated result type rather than Result&lt;T&gt;.
    /// </summary>
    Task<ResultPasskeyInfo> GetPasskeysAsync(string userId);

    /// <summary>Mints server WebAuthn options (challenge + rp + user + exclude list) for the browser's <c>createPasskey</c>.</summary>
    Task<Result<PasskeyCredentialOptions>> BeginRegisterAsync(string userId, string friendlyName, bool preferPlatform);

    /// <summary>Verifies and persists the attestation produced by <c>createPasskey</c>. Verification failures are <c>Failure</c>s the caller may retry after a fresh <see cref="BeginRegisterAsync"/> round.</summary>
    Task<Result> FinishRegisterAsync(string userId, PasskeyCredentialInfo attestation, string friendlyName);

    /// <summary>
    /// credentialId matches the identifier returned by GetPasskeysAsync.
    /// </summary>
    Task<Result> RenameAsync(string userId, string credentialId, string newName);
    /// <summary>
    /// Removing a passkey reduces PasskeyCount reported in the profile and external-login state.
    /// </summary>
    Task<Result> RemoveAsync(string userId, string credentialId);
}
