namespace ObneFen.Cloud.Auth.Interfaces;

/// <summary>
/// Creates the callback listener of one authorization attempt.
/// </summary>
public interface IAuthorizationCallbackListenerFactory
{
	/// <summary>
	/// Creates a new listener for one authorization attempt.
	/// </summary>
	/// <returns>A listener that has not started yet.</returns>
	IAuthorizationCallbackListener Create();
}
