namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// How a detected hardware identifier was matched against the catalog.
/// </summary>
public enum MatchConfidence
{
    /// <summary>
    /// Values rise in declaration order from None at 0 to Exact at 3, so reordering changes that
    /// ranking.
    /// </summary>
    None,
    Fuzzy,
    Strong,
    Exact
}
