/*
 * Serializable MemoryPack record of one external provider login linked to a user; Is compares all
 * three fields and Clone copies them into a new instance.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.ExternalLogins;

[MemoryPackable]
public sealed partial class LinkedExternalLogin : ModelBase
{
    /// <summary>Provider scheme name (e.g. "Google", "Microsoft").</summary>
    [MemoryPackOrder(0)]
    [ToString]
    public string Provider { get; init; } = "";

    /// <summary>
    /// Unlike Provider and ProviderKey, it has no empty-string initializer, so it stays null unless
    /// set.
    /// </summary>
    [MemoryPackOrder(1)]
    public string ProviderDisplayName { get; init; }

    /// <summary>
    /// Paired with Provider to identify the login that RemoveExternalLoginAsync unlinks.
    /// </summary>
    [MemoryPackOrder(2)]
    public string ProviderKey { get; init; } = "";

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not LinkedExternalLogin target)
        {
            return false;
        }

        return Provider.Is(target.Provider)
            && ProviderDisplayName.Is(target.ProviderDisplayName)
            && ProviderKey.Is(target.ProviderKey);
    }

    public override LinkedExternalLogin Clone()
    {
        return new LinkedExternalLogin
        {
            Provider = Provider,
            ProviderDisplayName = ProviderDisplayName,
            ProviderKey = ProviderKey
        };
    }
}
