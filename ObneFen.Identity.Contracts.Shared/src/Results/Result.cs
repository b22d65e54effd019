/*
 * A status-only result with no payload that adds nothing to ResultBase, so its equality check only
 * confirms the other model is also a Result and then compares status, message and reauth flag.
 */
using MemoryPack;
using ObneFen.Common.Abstract;

namespace ObneFen.Identity.Contracts.Shared.Results;

/// <summary>
/// Result without a payload.
/// </summary>
[MemoryPackable]
public partial class Result : ResultBase<Result>
{
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        var typed = modelBase as Result;

        if (typed is null)
            return false;

        return base.Is(typed, tolerance);
    }
    
    public override Result Clone()
        => new()
        {
            Status = Status,
            ErrorMessage = ErrorMessage,
            ReauthRequired = ReauthRequired
        };
}
