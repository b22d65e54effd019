/*
 * Carries a list of values with the shared status fields. Success is built here, while the failure
 * factories come from ResultBase and leave Values at its empty default.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;

namespace ObneFen.Identity.Contracts.Shared.Results;
/// <summary>
/// Result with a sequence payload.
/// </summary>
[MemoryPackable]
public partial class ResultArray<T> : ResultBase<ResultArray<T>>
{
    /// <summary>
    /// Results from the base factories start with an empty list rather than null.
    /// </summary>
    [MemoryPackOrder(3)]
    public IReadOnlyList<T> Values { get; set; } = [];

    /// <summary>
    /// Unlike Result&lt;T&gt;.Success, this has no reauth parameter, so a result built here has the
    /// flag false.
    /// </summary>
    public static ResultArray<T> Success(
        IReadOnlyList<T> values,
        string? message = null)
        => new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = false,
            Values = values
        };
    
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        var typed = modelBase as ResultArray<T>;

        if (typed is null)
            return false;

        return base.Is(typed, tolerance)
            && Values.Is(typed.Values);
    }
    
    /// <summary>
    /// ToArray copies the list itself, so later changes to the source list don't show up in the
    /// clone, but the elements are not cloned.
    /// </summary>
    public override ResultArray<T> Clone()
        => new()
        {
            Status = Status,
            ErrorMessage = ErrorMessage,
            ReauthRequired = ReauthRequired,
            Values = Values.ToArray() // snapshot
        };
}
