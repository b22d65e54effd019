namespace ObneFen.Cloud.Auth.Sessions;

/// <summary>
/// Outcome of restoring a stored session, telling an invalid session from a transient failure.
/// </summary>
public enum SessionRestoreResult
{
	/// <summary>
	/// The stored refresh token was accepted; a valid access token is held.
	/// </summary>
	Restored,

	/// <summary>
	/// No usable session is stored (or the policy keeps none); an interactive login is needed.
	/// </summary>
	NoSession,

	/// <summary>
	/// The identity service refused the stored refresh token (revoked, reused or expired);
	/// <see cref="TokenService.ReauthenticationRequired"/> was raised and an interactive login is needed.
	/// </summary>
	Invalid,

	/// <summary>
	/// The identity service could not be reached or failed; the stored session is kept and the
	/// restore can be retried.
	/// </summary>
	TransientFailure
}
