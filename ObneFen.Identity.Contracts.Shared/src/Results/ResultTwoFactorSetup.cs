using MemoryPack;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.Results;

/// <summary>
/// Contract result for 2FA setup. Contains the data needed to display
/// as QR code or manual entry. Extends <see cref="ResultBase{TSelf}"/> so the
/// standard Status / ErrorMessage / ReauthRequired vocabulary crosses the wire
/// without re-defining the failure-shaping helpers.
/// </summary>
[MemoryPackable]
public partial class ResultTwoFactorSetup : ResultBase<ResultTwoFactorSetup>
{
    /// <summary>
    /// Raw TOTP shared key (base32-encoded) for manual authenticator entry.
    /// </summary>
    [MemoryPackOrder(3)]
    public string SharedKey { get; init; } = "";

    /// <summary>
    /// TOTP URI following the otpauth:// protocol specification.
    /// </summary>
    [MemoryPackOrder(4)]
    public string AuthenticatorUri { get; init; } = "";

    /// <summary>
    /// Data URL containing QR code image (PNG) for scanning.
    /// Can be used directly as an img src attribute.
    /// </summary>
    [MemoryPackOrder(5)]
    public string QrDataUrl { get; init; }

    /// <summary>
    /// Creates a successful result with 2FA setup data.
    /// </summary>
    /// <param name="sharedKey">Base32 TOTP secret for manual entry.</param>
    /// <param name="authenticatorUri">otpauth:// URI following the TOTP spec.</param>
    /// <param name="qrDataUrl">PNG data URL ready to drop into an img src.</param>
    /// <param name="message">Optional informational message.</param>
    /// <param name="reauthRequired">True if the caller had to re-authenticate before the setup flow could proceed.</param>
    public static ResultTwoFactorSetup Success(string sharedKey, string authenticatorUri,
        string qrDataUrl, string? message = null, bool reauthRequired = false) =>
        new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = reauthRequired,
            SharedKey = sharedKey,
            AuthenticatorUri = authenticatorUri,
            QrDataUrl = qrDataUrl,
        };

    /// <inheritdoc />
    public override bool Is(ObneFen.Common.Abstract.ModelBase? modelBase, double tolerance = ValueUtils.DefaultDoubleDeltaTolerance) =>
        modelBase is ResultTwoFactorSetup that &&
            base.Is(that, tolerance) &&
            ValueUtils.Is(SharedKey, that.SharedKey) &&
            ValueUtils.Is(AuthenticatorUri, that.AuthenticatorUri) &&
            ValueUtils.Is(QrDataUrl, that.QrDataUrl);

    /// <inheritdoc />
    public override ResultTwoFactorSetup Clone() => new()
    {
        Status = Status,
        ErrorMessage = ErrorMessage,
        ReauthRequired = ReauthRequired,
        SharedKey = SharedKey,
        AuthenticatorUri = AuthenticatorUri,
        QrDataUrl = QrDataUrl,
    };
}
