using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

public interface IEmailChannelBase
{
    /// <summary>
    /// A taken address is expected to surface as Conflict, per ResultStatus.
    /// </summary>
    Task<Result> UpdateEmailAsync(string userId, string newEmail);

    /// <summary>Sends a fresh email-verification code to the user's current address. The service enforces a resend cooldown and daily cap; rejection is reported as a <c>Failure</c>.</summary>
    Task<Result> SendVerificationCodeAsync(string userId);

    /// <summary>Verifies a previously issued code. A wrong code is reported as a <c>Forbidden</c> failure (bad request); a correct but expired code as a <c>Failure</c>.</summary>
    Task<Result> VerifyEmailAsync(string userId, string code);
}
