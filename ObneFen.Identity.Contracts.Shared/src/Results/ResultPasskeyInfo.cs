using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Collections;
using ObneFen.Identity.Contracts.Shared.Passkey;

namespace ObneFen.Identity.Contracts.Shared.Results;

/// <summary>
/// Contract result listing the passkeys registered for a user. Extends <see cref="ResultBase{TSelf}"/> so the standard
/// Status / ErrorMessage / ReauthRequired vocabulary crosses the wire.
/// </summary>
[MemoryPackable]
public partial class ResultPasskeyInfo : ResultBase<ResultPasskeyInfo>
{
    /// <summary>
    /// Registered passkeys. Empty on failure.
    /// </summary>
    [MemoryPackOrder(3)]
    public PasskeyInfo[] Passkeys { get; init; } = Array.Empty<PasskeyInfo>();

    /// <inheritdoc />
    public override bool Is(ObneFen.Common.Abstract.ModelBase? modelBase, double tolerance = ObneFen.Common.Values.ValueUtils.DefaultDoubleDeltaTolerance) =>
        modelBase is ResultPasskeyInfo that &&
            base.Is(that, tolerance) &&
            CollectionUtils.Is(Passkeys, that.Passkeys);

    /// <inheritdoc />
    public override ResultPasskeyInfo Clone() => new()
    {
        Status = Status,
        ErrorMessage = ErrorMessage,
        ReauthRequired = ReauthRequired,
        Passkeys = Passkeys.Select(p => p.Clone()).ToArray(),
    };
}
