namespace ObneFen.Identity.Contracts.Shared.Results;

public enum ResultStatus
{
    /// <summary>
    /// Member order fixes the underlying integers, so insert new members only at the end.
    /// </summary>
    Success,
    Failure,
    NotFound,
    /// <summary>The operation conflicts with the resource's current state (e.g. a username or email is already taken).</summary>
    Conflict,
    /// <summary>No or invalid credentials were provided (e.g. wrong current password, wrong API key). Services must map this to a 401, not 403 — a 403 renders as a misleading "access denied".</summary>
    Unauthorized,
    /// <summary>The caller is authenticated but not permitted to perform the operation.</summary>
    Forbidden,
    ValidationError
}
