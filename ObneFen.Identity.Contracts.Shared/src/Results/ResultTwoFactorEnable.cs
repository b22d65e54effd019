using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Collections;

namespace ObneFen.Identity.Contracts.Shared.Results;

/// <summary>
/// Contract result for confirming 2FA setup. Returns recovery codes on success.
/// Extends <see cref="ResultBase{TSelf}"/> so the standard Status / ErrorMessage /
/// ReauthRequired vocabulary crosses the wire without re-defining the failure-shaping
/// helpers.
/// </summary>
[MemoryPackable]
public partial class ResultTwoFactorEnable : ResultBase<ResultTwoFactorEnable>
{
    /// <summary>
    /// Generated recovery codes. Empty on failure.
    /// </summary>
    [MemoryPackOrder(3)]
    public string[] RecoveryCodes { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Creates a successful result with recovery codes.
    /// </summary>
    /// <param name="recoveryCodes">Generated recovery code values displayed once to the user.</param>
    /// <param name="message">Optional informational message.</param>
    /// <param name="reauthRequired">True if the caller must re-authenticate.</param>
    public static ResultTwoFactorEnable Success(string[] recoveryCodes, string? message = null,
        bool reauthRequired = false) =>
        new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = reauthRequired,
            RecoveryCodes = recoveryCodes,
        };

    /// <inheritdoc />
    public override bool Is(ObneFen.Common.Abstract.ModelBase? modelBase, double tolerance = ObneFen.Common.Values.ValueUtils.DefaultDoubleDeltaTolerance) =>
        modelBase is ResultTwoFactorEnable that &&
            base.Is(that, tolerance) &&
            CollectionUtils.Is(RecoveryCodes, that.RecoveryCodes);

    /// <inheritdoc />
    public override ResultTwoFactorEnable Clone() => new()
    {
        Status = Status,
        ErrorMessage = ErrorMessage,
        ReauthRequired = ReauthRequired,
        RecoveryCodes = RecoveryCodes.ToArray(),
    };
}
