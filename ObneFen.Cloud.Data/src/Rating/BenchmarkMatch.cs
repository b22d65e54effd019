namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// A resolved reference together with how certain the resolution is.
/// </summary>
public sealed class BenchmarkMatch
{
    #region Constructors

    /// <summary>
    /// Creates a match.
    /// </summary>
    /// <param name="reference">The matched reference.</param>
    /// <param name="confidence">How the match was made.</param>
    public BenchmarkMatch( BenchmarkReference reference, MatchConfidence confidence )
    {
        // Neither argument is checked for null; the matcher only ever passes a reference taken
        // from the store.
        Reference  = reference;
        Confidence = confidence;
    }

    #endregion

    #region Properties

    /// <summary>The matched reference.</summary>
    public BenchmarkReference Reference { get; }

    /// <summary>How the match was made.</summary>
    public MatchConfidence Confidence { get; }

    #endregion
}
