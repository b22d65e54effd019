namespace ObneFen.Cloud.Auth.Interfaces;

/// <summary>
/// Receives the answer of one authorization attempt: the identity service redirects the browser
/// to the listener's redirect URI with the authorization code and the state.
/// </summary>
public interface IAuthorizationCallbackListener : IDisposable
{
	/// <summary>
	/// Starts listening.
	/// </summary>
	/// <returns>The redirect URI to hand to the authorize endpoint.</returns>
	string Start();

	/// <summary>
	/// Waits for the browser to reach the redirect URI.
	/// </summary>
	/// <param name="cancellationToken">Ends the wait (attempt abandoned or timed out).</param>
	/// <returns>The code, state and error carried by the callback.</returns>
	Task<AuthorizationCallback> WaitForCallbackAsync(CancellationToken cancellationToken);
}

/// <summary>
/// What the authorization callback carried: the code and state on success, the error otherwise.
/// </summary>
/// <param name="Code">Authorization code, or null.</param>
/// <param name="State">State echoed by the identity service, or null.</param>
/// <param name="Error">Error code sent by the identity service, or null.</param>
public sealed record AuthorizationCallback(string? Code, string? State, string? Error);
