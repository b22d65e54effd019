namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// One downloadable artifact declared in the update feed.
/// </summary>
/// <remarks>
/// Shape mirrors <see cref="UpdateAsset"/> so the check pass maps the feed one-to-one onto it.
/// </remarks>
public sealed class UpdateFeedRelease
{
    /// <summary>Feed form of the release version.</summary>
    public string? Version       { get; set; }

    /// <summary>
    /// Compared ordinally with the token from ResolveCurrentPlatform.
    /// </summary>
    public string? Platform      { get; set; }

    /// <summary>
    /// Ranked by FormatRank, ignoring case; an unknown or missing format ranks last.
    /// </summary>
    public string? Format        { get; set; }

    /// <summary>
    /// Defaults to false when the feed omits it, so such releases count as the thin build.
    /// </summary>
    public bool    SelfContained { get; set; }

    public string? FileName      { get; set; }

    /// <summary>
    /// Defaults to 0 when the feed omits it.
    /// </summary>
    public long    Size          { get; set; }

    public string? Sha256        { get; set; }

    public string? Url           { get; set; }

    /// <summary>
    /// Read from the feed but not used when picking a release.
    /// </summary>
    public DateTime PublishedAt  { get; set; }
}
