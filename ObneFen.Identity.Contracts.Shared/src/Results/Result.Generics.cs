/*
 * Carries one payload item alongside the status, message and reauth flag from ResultBase, whose
 * Failure, NotFound and other factories also build this type. Equality and cloning extend the base
 * versions with the payload.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.Results;


/// <summary>
/// Result with a single payload item.
/// </summary>
[MemoryPackable]
public partial class Result<T> : ResultBase<Result<T>>
{
    /// <summary>
    /// Order 3 follows the base members 0 to 2, so the payload is serialized last, and renumbering
    /// it changes the binary layout.
    /// </summary>
    [MemoryPackOrder(3)]
    public T? Data { get; init; }
    
    public static Result<T> Success(
        T? data,
        string? message = null,
        bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = reauthRequired,
            Data = data
        };
    
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        var typed = modelBase as Result<T>;

        if (typed is null)
            return false;

        return base.Is(typed, tolerance)
            && Data.Check(typed.Data);
    }
    
    /// <summary>
    /// A payload that implements ICloneable is cloned; otherwise the same value is assigned, so a
    /// reference-type payload is shared with the original.
    /// </summary>
    public override Result<T> Clone()
        => new()
        {
            Status = Status,
            ErrorMessage = ErrorMessage,
            ReauthRequired = ReauthRequired,
            Data = Data is ICloneable cloneable ? (T)cloneable.Clone() : Data
        };
}
