/*
 * Holds the status, message and reauthentication flag shared by the result types, and provides
 * static factories that build the concrete derived type for each status. The self-referencing type
 * parameter with new() lets, for example, Result.Failure("x") return a Result rather than the base
 * type. Derived types call base.Is and then compare their own payload.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Identity.Contracts.Shared.Interfaces;

namespace ObneFen.Identity.Contracts.Shared.Results;

public abstract class ResultBase<T> : ModelBase, IResult, IProfileResult
    where T : ResultBase<T>, new()
{
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // The cast targets ResultBase<T>, so a model of an unrelated type yields false instead of
        // a comparison.
        var typed = modelBase as ResultBase<T>;

        if (typed is null)
            return false;

        return Status.Is(typed.Status)
            && ErrorMessage.Is(typed.ErrorMessage)
            && ReauthRequired.Is(typed.ReauthRequired);
    }
    
    /// <summary>
    /// Orders 0 to 2 are the base layout and derived payloads start at 3, so these numbers must
    /// stay fixed for serialized data to read back.
    /// </summary>
    [MemoryPackOrder(0)]
    [ToString]
    public ResultStatus Status { get; init; }
    
    [MemoryPackOrder(1)]
    public string? ErrorMessage { get; init; }
    
    [MemoryPackOrder(2)]
    public bool ReauthRequired { get; init; }

    /// <summary>
    /// Computed from Status and excluded from serialization, so it cannot disagree with the stored
    /// status.
    /// </summary>
    [MemoryPackIgnore]
    public bool IsSuccess => Status == ResultStatus.Success;
    
    public static T Success(string? message = null, bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = reauthRequired
        };

    /// <summary>
    /// The message is required here, unlike in the other factories; From supplies a fallback text
    /// when none is given.
    /// </summary>
    public static T Failure(string message, bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.Failure,
            ErrorMessage = message,
            ReauthRequired = reauthRequired
        };
    
    public static T NotFound(string? message = null, bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.NotFound,
            ErrorMessage = message,
            ReauthRequired = reauthRequired
        };

    public static T Unauthorized(string? message = null, bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.Unauthorized,
            ErrorMessage = message,
            ReauthRequired = reauthRequired
        };

    public static T Forbidden(string? message = null, bool reauthRequired = false)
        => new()
        {
            Status = ResultStatus.Forbidden,
            ErrorMessage = message,
            ReauthRequired = reauthRequired
        };

    /// <summary>
    /// Returns Success if ok, otherwise Failure with errorIfAny (or a generic message).
    /// </summary>
    public static T From(bool ok, string? errorIfAny = null, bool reauthRequired = false)
        => ok
            ? Success(null, reauthRequired)
            : Failure(errorIfAny ?? "Operation failed.", reauthRequired);

}
