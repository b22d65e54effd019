using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.ExternalLogins;

[MemoryPackable]
public sealed partial class ExternalLoginsState : ModelBase
{
    /// <summary>
    /// Linked sign-ins only; AvailableProviders may list providers not present here. Clone copies
    /// each entry, so edits to a clone never reach this instance.
    /// </summary>
    [MemoryPackOrder(0)]
    public LinkedExternalLogin[] Linked { get; init; } = [];

    /// <summary>Provider scheme names with configured handlers (e.g. "Google", "Microsoft"), regardless of whether each is currently linked.</summary>
    [MemoryPackOrder(1)]
    public string[] AvailableProviders { get; init; } = [];

    /// <summary>True if the user has a local password (so external-only users can be warned before unlinking their last login method).</summary>
    [MemoryPackOrder(2)]
    public bool HasPassword { get; init; }

    /// <summary>
    /// Counted alongside Linked and HasPassword when deciding whether a login method would be the
    /// last one left.
    /// </summary>
    [MemoryPackOrder(3)]
    public int PasskeyCount { get; init; }

    /// <summary>
    /// Equality is order-sensitive over both arrays and ignores tolerance, since no member is
    /// floating point.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not ExternalLoginsState target)
        {
            return false;
        }

        return Linked.Is(target.Linked)
            && AvailableProviders.Is(target.AvailableProviders)
            && HasPassword.Is(target.HasPassword)
            && PasskeyCount.Is(target.PasskeyCount);
    }

    /// <summary>
    /// AvailableProviders is copied into a new array so the clone shares no mutable array with the
    /// original.
    /// </summary>
    public override ExternalLoginsState Clone()
    {
        return new ExternalLoginsState
        {
            Linked = Linked.Select(login => login.Clone()).ToArray(),
            AvailableProviders = AvailableProviders.ToArray(),
            HasPassword = HasPassword,
            PasskeyCount = PasskeyCount
        };
    }
}
