namespace ObneFen.Cloud.Client;

/// <summary>
/// Names fixed by how the client is built and shipped.
/// </summary>
public static class ClientConstants
{
    /// <summary>Process name of the client executable (its assembly name, without extension).</summary>
    public const string ClientProcessName = "OmnibusCloud";
}
