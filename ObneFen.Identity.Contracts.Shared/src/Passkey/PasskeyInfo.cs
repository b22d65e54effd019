/*
 * Describes a passkey already registered for a user, as a MemoryPack model that carries
 * identifying data and usage details but no key material. The identity fields are init-only, while
 * FriendlyName, LastUsedAtUtc and SignCount have setters and can be updated on an existing
 * instance. Is compares all seven properties through ValueUtils, and Clone copies each value into
 * a new instance.
 */
using System;
using MemoryPack;
using ObneFen.Common.Attributes;

namespace ObneFen.Identity.Contracts.Shared.Passkey
{
    /// <summary>
    /// Wire DTO describing a registered passkey for a user
    /// (no private key material — passkeys live on the device).
    /// </summary>
    [MemoryPackable]
    public sealed partial class PasskeyInfo : ObneFen.Common.Abstract.ModelBase
    {
        #region Properties

        [MemoryPackOrder(0)]
        public string CredentialId { get; init; } = "";

        /// <summary>
        /// Has no initializer, so it stays null until set. Being settable, it can be changed after
        /// the object is created.
        /// </summary>
        [MemoryPackOrder(1)]
        [ToString]
        public string FriendlyName { get; set; }

        [MemoryPackOrder(2)]
        public string AaGuid { get; init; } = "";

        [MemoryPackOrder(3)]
        public bool IsPlatformAuthenticator { get; init; }

        [MemoryPackOrder(4)]
        [ToString]
        public DateTime CreatedAtUtc { get; init; }

        /// <summary>
        /// Stays null unless set, whereas CreatedAtUtc falls back to DateTime's default value.
        /// </summary>
        [MemoryPackOrder(5)]
        [ToString]
        public DateTime? LastUsedAtUtc { get; set; }

        [MemoryPackOrder(6)]
        [ToString]
        public uint SignCount { get; set; }

        #endregion

        #region ModelBase

        public override bool Is(ObneFen.Common.Abstract.ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not PasskeyInfo typed)
                return false;

            return
                ObneFen.Common.Values.ValueUtils.Is(CredentialId, typed.CredentialId) &&
                ObneFen.Common.Values.ValueUtils.Is(FriendlyName, typed.FriendlyName) &&
                ObneFen.Common.Values.ValueUtils.Is(AaGuid, typed.AaGuid) &&
                ObneFen.Common.Values.ValueUtils.Is(IsPlatformAuthenticator, typed.IsPlatformAuthenticator) &&
                ObneFen.Common.Values.ValueUtils.Is(CreatedAtUtc, typed.CreatedAtUtc) &&
                ObneFen.Common.Values.ValueUtils.Is(LastUsedAtUtc, typed.LastUsedAtUtc) &&
                ObneFen.Common.Values.ValueUtils.Is(SignCount, typed.SignCount);
        }

        public override PasskeyInfo Clone()
        {
            // Every property is a string, bool, DateTime, nullable DateTime or uint. Copying them
            // therefore gives a clone that shares no mutable state with the original.
            return new PasskeyInfo
            {
                CredentialId            = CredentialId,
                FriendlyName            = FriendlyName,
                AaGuid                  = AaGuid,
                IsPlatformAuthenticator = IsPlatformAuthenticator,
                CreatedAtUtc            = CreatedAtUtc,
                LastUsedAtUtc           = LastUsedAtUtc,
                SignCount               = SignCount,
            };
        }

        #endregion
    }
}
