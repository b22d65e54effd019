namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Names used by the legacy settings file: its array of persisted values and the session entries in it.
/// </summary>
public static class ClientPersistedValueNames
{
    /// <summary>Root property holding the array of <see cref="PersistedValue"/> entries.</summary>
    public const string Settings = "Settings";

    /// <summary>The protected refresh token.</summary>
    public const string RefreshToken = "RefreshToken";

    /// <summary>The token endpoint the refresh token belongs to.</summary>
    public const string TokenEndpoint = "TokenEndpoint";

    /// <summary>UTC time of the last interactive login.</summary>
    public const string LastLogin = "LastLogin";
}
