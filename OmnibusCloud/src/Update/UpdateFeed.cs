namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// The update feed document: a headline version and the downloadable releases.
/// </summary>
public sealed class UpdateFeed
{
    /// <summary>
    /// Slug and Name are read from the feed but not used by the update check.
    /// </summary>
    public string?              Slug     { get; set; }

    public string?              Name     { get; set; }

    /// <summary>Feed form of the feed's own headline version.</summary>
    public string?              Version  { get; set; }

    /// <summary>
    /// Null when the feed has no "releases" property; SelectAsset treats that as "nothing offered".
    /// </summary>
    public UpdateFeedRelease[]? Releases { get; set; }
}
