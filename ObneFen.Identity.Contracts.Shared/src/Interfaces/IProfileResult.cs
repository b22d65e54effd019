namespace ObneFen.Identity.Contracts.Shared.Interfaces;

public interface IProfileResult
{
    bool IsSuccess { get; }
    string ErrorMessage { get; }

    /// <summary>True when the user must re-authenticate. Callers should prompt a fresh login rather than show this as an error.</summary>
    bool ReauthRequired { get; }
}
