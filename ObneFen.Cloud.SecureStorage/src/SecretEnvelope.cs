namespace ObneFen.Cloud.SecureStorage;

/// <summary>The persisted form of a protected secret.</summary>
public sealed class SecretEnvelope
{
    /// <summary>True when <see cref="Payload"/> is protected at rest.</summary>
    public bool Protected { get; set; }

    /// <summary>The stored payload, protected (prefixed) or plaintext.</summary>
    public string Payload { get; set; }
}
