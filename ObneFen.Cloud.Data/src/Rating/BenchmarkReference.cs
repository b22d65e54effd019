namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// One row of a PassMark benchmark snapshot.
/// The normalized name is the join key; the display name is kept as the feed printed it.
/// </summary>
public sealed class BenchmarkReference
{
    #region Constructors

    /// <summary>
    /// Creates a reference row.
    /// </summary>
    /// <param name="kind">Which device the score benchmarks.</param>
    /// <param name="normalizedName">Join key produced by <see cref="ModelNameNormalizer"/>.</param>
    /// <param name="displayName">Name exactly as the feed printed it, HTML-decoded.</param>
    /// <param name="score">Absolute score: CPU mark, or G3D mark.</param>
    /// <param name="secondaryScore">
    /// Single-thread mark for a CPU, or the 2D mark for a GPU. Optional.
    /// </param>
    public BenchmarkReference(
        BenchmarkDeviceKind kind,
        string              normalizedName,
        string              displayName,
        double              score,
        double?             secondaryScore = null )
    {
        // Values are stored as given without checks; the parser guarantees a non-empty normalised
        // name and a present score.
        Kind           = kind;
        NormalizedName = normalizedName;
        DisplayName    = displayName;
        Score          = score;
        SecondaryScore = secondaryScore;
    }

    #endregion

    #region Properties

    /// <summary>Which device the score benchmarks.</summary>
    public BenchmarkDeviceKind Kind { get; }

    /// <summary>Join key produced by <see cref="ModelNameNormalizer"/>.</summary>
    public string NormalizedName { get; }

    /// <summary>Name exactly as the feed printed it, HTML-decoded.</summary>
    public string DisplayName { get; }

    /// <summary>Absolute score: CPU mark, or G3D mark.</summary>
    public double Score { get; }

    /// <summary>Single-thread mark for a CPU, or the 2D mark for a GPU.</summary>
    public double? SecondaryScore { get; }

    #endregion
}
