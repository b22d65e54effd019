/*
 * Extends the profile result with a ResultStatus giving the outcome category.
 */
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Interfaces;

public interface IResult : IProfileResult
{
    ResultStatus Status { get; }
}
