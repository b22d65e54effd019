/*
 * Holds the server's parameters for a passkey registration ceremony as a MemoryPack model: the
 * challenge, the relying party, the user identity, the accepted algorithms, the credentials to
 * exclude and the authenticator preferences. By default it asks for a required resident key, a
 * platform authenticator, user verification and a 60-second timeout. Is compares every property,
 * arrays by content. Clone copies each array, so a copy shares no mutable buffer with the
 * original.
 */
using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Attributes;
using ObneFen.Common.Collections;

namespace ObneFen.Identity.Contracts.Shared.Passkey
{
    /// <summary>
    /// Options for starting a passkey registration (attestation) ceremony.
    /// The byte arrays are raw — they cross the wire without Base64 encoding.
    /// </summary>
    [MemoryPackable]
    public sealed partial class PasskeyCredentialOptions : ObneFen.Common.Abstract.ModelBase
    {
        #region Properties

        [MemoryPackOrder(0)]
        public byte[] Challenge { get; init; } = Array.Empty<byte>();

        [MemoryPackOrder(1)]
        public string RpId { get; init; } = "";

        [MemoryPackOrder(2)]
        public string RpName { get; init; } = "";

        /// <summary>
        /// The user handle is raw bytes, like Challenge. Clone gives the copy its own array, so
        /// writing into the clone's buffer leaves this instance unchanged.
        /// </summary>
        [MemoryPackOrder(3)]
        public byte[] UserId { get; init; } = Array.Empty<byte>();

        [MemoryPackOrder(4)]
        [ToString]
        public string UserName { get; init; } = "";

        [MemoryPackOrder(5)]
        public string UserDisplayName { get; init; } = "";

        /// <summary>COSE algorithm identifiers (e.g. -7 ES256, -257 RS256, -8 EdDSA).</summary>
        [MemoryPackOrder(6)]
        public int[] PubKeyCredAlgs { get; init; } = new[] { -7, -257 };

        /// <summary>Base64url IDs of credentials already registered for this user.</summary>
        [MemoryPackOrder(7)]
        public string[] ExcludeCredentialsIds { get; init; } = Array.Empty<string>();

        /// <summary>
        /// PasskeyResidentKey.Required is the default, so callers must set this explicitly to ask
        /// for anything less.
        /// </summary>
        [MemoryPackOrder(8)]
        public PasskeyResidentKey ResidentKey { get; init; } = PasskeyResidentKey.Required;

        [MemoryPackOrder(9)]
        public bool PreferPlatformAuthenticator { get; init; } = true;

        [MemoryPackOrder(10)]
        public bool UserVerificationRequired { get; init; } = true;

        /// <summary>
        /// Milliseconds, so the default 60_000 is 60 seconds.
        /// </summary>
        [MemoryPackOrder(11)]
        public int TimeoutMs { get; init; } = 60_000;

        #endregion

        #region ModelBase

        public override bool Is(ObneFen.Common.Abstract.ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not PasskeyCredentialOptions typed)
                return false;

            // PubKeyCredAlgs is compared with SequenceEqual, so order matters: { -7, -257 } and {
            // -257, -7 } are not equal. The other arrays go through the Is extension, and the
            // scalar properties go through ValueUtils.
            return
                Challenge.Is(typed.Challenge) &&
                ObneFen.Common.Values.ValueUtils.Is(RpId, typed.RpId) &&
                ObneFen.Common.Values.ValueUtils.Is(RpName, typed.RpName) &&
                UserId.Is(typed.UserId) &&
                ObneFen.Common.Values.ValueUtils.Is(UserName, typed.UserName) &&
                ObneFen.Common.Values.ValueUtils.Is(UserDisplayName, typed.UserDisplayName) &&
                PubKeyCredAlgs.AsSpan().SequenceEqual(typed.PubKeyCredAlgs) &&
                ExcludeCredentialsIds.Is(typed.ExcludeCredentialsIds) &&
                ObneFen.Common.Values.ValueUtils.Is(ResidentKey, typed.ResidentKey) &&
                ObneFen.Common.Values.ValueUtils.Is(PreferPlatformAuthenticator, typed.PreferPlatformAuthenticator) &&
                ObneFen.Common.Values.ValueUtils.Is(UserVerificationRequired, typed.UserVerificationRequired) &&
                ObneFen.Common.Values.ValueUtils.Is(TimeoutMs, typed.TimeoutMs);
        }

        public override PasskeyCredentialOptions Clone()
        {
            // ToArray makes fresh arrays for the four array properties. It throws if any of them
            // is null, so Clone relies on them being non-null, as the initializers make them by
            // default. Strings and enum values are assigned as they are.
            return new PasskeyCredentialOptions
            {
                Challenge                 = Challenge.ToArray(),
                RpId                      = RpId,
                RpName                    = RpName,
                UserId                    = UserId.ToArray(),
                UserName                  = UserName,
                UserDisplayName           = UserDisplayName,
                PubKeyCredAlgs            = PubKeyCredAlgs.ToArray(),
                ExcludeCredentialsIds     = ExcludeCredentialsIds.ToArray(),
                ResidentKey               = ResidentKey,
                PreferPlatformAuthenticator = PreferPlatformAuthenticator,
                UserVerificationRequired  = UserVerificationRequired,
                TimeoutMs                 = TimeoutMs,
            };
        }

        #endregion
    }
}
