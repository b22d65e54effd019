namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// A single downloadable update artifact as advertised by the feed for one install track and format.
/// </summary>
public sealed class UpdateAsset
{
    /// <summary>
    /// Version this artifact carries.
    /// </summary>
    public string Version { get; init; } = string.Empty;

    /// <summary>
    /// Platform identifier.
    /// </summary>
    public string Platform { get; init; } = string.Empty;

    /// <summary>
    /// Asset format.
    /// </summary>
    public string Format { get; init; } = string.Empty;

    /// <summary>
    /// True when the artifact is the self-contained build.
    /// </summary>
    public bool SelfContained { get; init; }

    /// <summary>
    /// File name of the artifact.
    /// </summary>
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Size of the artifact in bytes.
    /// </summary>
    public long SizeBytes { get; init; }

    /// <summary>
    /// Expected SHA-256 checksum.
    /// </summary>
    public string Sha256 { get; init; } = string.Empty;

    /// <summary>
    /// Absolute download URL.
    /// </summary>
    public string Url { get; init; } = string.Empty;
}
