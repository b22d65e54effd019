namespace ObneFen.Cloud.Client.Controllers;

/// <summary>
/// Manifest entry describing a locally installed controller. Persisted so the client
/// can reload controllers across app restarts without re-fetching metadata.
/// </summary>
public class InstalledControllerRecord
{
    /// <summary>Identifier matching the server-side controller definition.</summary>
    public Guid ControllerId { get; set; }

    /// <summary>Display name as returned by the server.</summary>
    public string Name { get; set; }

    /// <summary>Version string as returned by the server.</summary>
    public string Version { get; set; }

    /// <summary>
    /// Byte size of the downloaded controller archive ZIP.
    /// </summary>
    public long ArchiveSizeBytes { get; set; }

    /// <summary>
    /// Blob id of the controller archive at the time this controller was installed.
    /// Manifests written before this field existed deserialise to <c>null</c>.
    /// </summary>
    public Guid? ArchiveBlobId { get; set; }

    /// <summary>
    /// Runtime archive identifier the server selected when this controller was installed.
    /// Compared against the server's value on each sync; a difference is treated as a
    /// pending update. Empty for manifest entries written before this field existed.
    /// </summary>
    public string? RuntimeTarget { get; set; }

    /// <summary>Extracted folder name on disk under the storage root.</summary>
    public string DirectoryPath { get; set; }

    /// <summary>When the controller was extracted on disk.</summary>
    public DateTime InstalledAtUtc { get; set; }
}
