namespace ObneFen.Cloud.Auth;

/// <summary>
/// Whether the session outlives the process.
/// </summary>
public enum SessionPolicy
{
	/// <summary>
	/// The refresh token is kept in the session store and the next launch restores the session.
	/// </summary>
	Persistent,

	/// <summary>
	/// Nothing is kept on disk: saving clears the store and a restore finds no session.
	/// </summary>
	SessionOnly
}
