using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

public interface ITwoFactorChannel
{
    /// <summary>
    /// Issuing new recovery codes replaces the set shown once at enable time.
    /// </summary>
    Task<ResultTwoFactorEnable> RegenerateRecoveryCodesAsync(string userId);

    /// <summary>Generates a fresh TOTP shared key (resetting the authenticator key) and returns it with the <c>otpauth://</c> URI for a QR code, without enabling 2FA yet. The caller (a Profile only reaches here when 2FA is off) displays the URI, then calls <see cref="EnableTwoFactorAsync"/> with the code from that authenticator app.</summary>
    Task<ResultTwoFactorSetup> BeginTwoFactorSetupAsync(string userId);

    /// <summary>Verifies a TOTP code against the key from the last <see cref="BeginTwoFactorSetupAsync"/>, enables 2FA, and returns newly generated recovery codes (each returned once, as plain text). A wrong code is reported as a <c>Forbidden</c> failure (bad request).</summary>
    Task<ResultTwoFactorEnable> EnableTwoFactorAsync(string userId, string totpCode);

    /// <summary>
    /// Distinct from BeginTwoFactorSetupAsync, which only resets the key without enabling anything.
    /// </summary>
    Task<Result> DisableTwoFactorAsync(string userId);
}
