using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Identity.Contracts.Shared.Channels;

/// <summary>
/// Account deletion cannot be undone, so callers should confirm before invoking it.
/// </summary>
public interface IAccountChannel
{
    /// <summary>Deletes the user's own account. Irreversible — the user and all dependent data are removed.</summary>
    Task<Result> DeleteOwnAccountAsync(string userId);
}
