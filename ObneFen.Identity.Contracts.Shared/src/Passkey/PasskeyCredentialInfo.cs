/*
 * Carries the credential a browser returns after creating a passkey, as a MemoryPack model with
 * value equality and copying. Is compares the two string fields through ValueUtils and the three
 * byte arrays element by element. Clone builds a new instance from the same property values.
 */
using System;
using System.Linq;
using MemoryPack;

namespace ObneFen.Identity.Contracts.Shared.Passkey
{
    /// <summary>
    /// Sparse pub-key credential that flows from the browser back into the server during a
    /// registration ceremony.
    /// </summary>
    [MemoryPackable]
    public sealed partial class PasskeyCredentialInfo : ObneFen.Common.Abstract.ModelBase
    {
        private const string PUBLIC_KEY_TYPE = "public-key";

        #region Properties

        [MemoryPackOrder(0)]
        public string Id { get; init; } = "";

        /// <summary>
        /// Excluded from MemoryPack, so order slot 1 carries nothing. With no setter, every
        /// instance, deserialized or not, reports the constant from its initializer.
        /// </summary>
        [MemoryPackIgnore]
        public string Type { get; } = PUBLIC_KEY_TYPE;

        [MemoryPackOrder(2)]
        public byte[] RawId { get; init; } = Array.Empty<byte>();

        [MemoryPackOrder(3)]
        public byte[] ClientDataJSON { get; init; } = Array.Empty<byte>();

        [MemoryPackOrder(4)]
        public byte[] AttestationObject { get; init; } = Array.Empty<byte>();

        /// <summary>
        /// Unlike the other properties, this has no initializer, so it stays null unless a caller
        /// or the deserializer sets it.
        /// </summary>
        [MemoryPackOrder(5)]
        public string TransportsCsv { get; init; }

        #endregion

        #region ModelBase

        public override bool Is(ObneFen.Common.Abstract.ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not PasskeyCredentialInfo typed)
                return false;

            // AsSpan turns a null array into an empty span, so here a null byte array compares
            // equal to an empty one. Type is not compared because it never varies.
            return
                ObneFen.Common.Values.ValueUtils.Is(Id, typed.Id) &&
                RawId.AsSpan().SequenceEqual(typed.RawId) &&
                ClientDataJSON.AsSpan().SequenceEqual(typed.ClientDataJSON) &&
                AttestationObject.AsSpan().SequenceEqual(typed.AttestationObject) &&
                ObneFen.Common.Values.ValueUtils.Is(TransportsCsv, typed.TransportsCsv);
        }

        public override PasskeyCredentialInfo Clone()
        {
            return new PasskeyCredentialInfo
            {
                Id                = Id,
                RawId             = RawId,
                ClientDataJSON    = ClientDataJSON,
                AttestationObject = AttestationObject,
                TransportsCsv     = TransportsCsv,
            };
        }

        #endregion
    }
}
