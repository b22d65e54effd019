/*
 * Async username contract: check availability, optionally excluding one user id, and update the
 * username together with the display name.
 */
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

public interface IUserNameChannelBase
{
    Task<Result> IsUserNameAvailableAsync(string userName, string excludeUserId = null);
    Task<Result> UpdateUserNameAsync(string userId, string userName, string displayName);
}
