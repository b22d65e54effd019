using System.Collections.Generic;
using System.Linq;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// Resolves a device name to a benchmark reference — a dictionary join with a conservative
/// fuzzy fallback that never invents a score that is not in the reference list.
/// </summary>
public static class BenchmarkMatcher
{
    #region Constants

    /// <summary>
    /// Token Jaccard at or above which a fuzzy match is reported as
    /// <see cref="MatchConfidence.Strong"/>.
    /// </summary>
    public const double STRONG_THRESHOLD = 0.6;

    /// <summary>
    /// Token Jaccard at or above which a fuzzy match is reported as <see cref="MatchConfidence.Fuzzy"/>;
    /// below this nothing is matched.
    /// </summary>
    public const double FUZZY_THRESHOLD = 0.4;

    #endregion

    #region Resolve

    /// <summary>
    /// Resolves a raw device name against one kind's reference list.
    /// </summary>
    /// <param name="kind">Which device kind <paramref name="modelName"/> belongs to.</param>
    /// <param name="modelName">Device name exactly as reported.</param>
    /// <param name="store">Reference snapshot to match against.</param>
    /// <returns>The match, or <c>null</c> when nothing in the list resembles the device.</returns>
    public static BenchmarkMatch? Resolve(
        BenchmarkDeviceKind kind,
        string?             modelName,
        IBenchmarkReferenceStore store )
    {
        // Both sides of the join must pass the same normaliser, or an exact hit becomes
        // impossible.
        string normalized = ModelNameNormalizer.Normalize(modelName);

        if (normalized.Length == 0)
        {
            return null;
        }

        BenchmarkReference? exact = store.Find(kind, normalized);

        if (exact != null)
        {
            return new BenchmarkMatch(exact, MatchConfidence.Exact);
        }

        // Tokens are the space-separated words of the normalised name, which by then holds only
        // lowercase letters, digits and single spaces.
        string[] inputTokens = normalized.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);

        // The longest token containing a digit is taken as the model number - "4080" in "rtx
        // 4080 super", "7700k" in "i7 7700k". A candidate is only considered when one of its
        // tokens contains it or is contained in it, so a fuzzy match stays on the same model.
        string? modelToken = LongestDigitToken(inputTokens);

        ( BenchmarkReference Reference, double Score )? best = null;

        foreach (BenchmarkReference candidate in store.Entries(kind))
        {
            string[] candidateTokens =
                candidate.NormalizedName.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);

            // A null model token, meaning the input has no digits, lets every candidate through to
            // scoring.
            if ((candidateTokens.Length == 0)
                || !ModelTokenCompatible(modelToken, candidateTokens))
            {
                continue;
            }

            double score = Jaccard(inputTokens, candidateTokens);

            // One name being a whole-word subset of the other is treated as a strong match even
            // when Jaccard is diluted by the extra words: "NVIDIA GeForce RTX 4080" vs the list's
            // "GeForce RTX 4080".
            if (IsSubset(inputTokens, candidateTokens) || IsSubset(candidateTokens, inputTokens))
            {
                // Example: "nvidia geforce rtx 4080" against "geforce rtx 4080" has Jaccard 3/4 =
                // 0.75, raised to 0.9 because one is a subset of the other.
                score = System.Math.Max(score, 0.9);
            }

            // A strict comparison keeps the earliest candidate in list order when scores tie.
            if ((best == null) || (score > best.Value.Score))
            {
                best = ( candidate, score );
            }
        }

        if ((best == null) || (best.Value.Score < FUZZY_THRESHOLD))
        {
            return null;
        }

        // Scores in [0.4, 0.6) are reported as Fuzzy and scores of 0.6 or above as Strong; an exact
        // dictionary hit has already returned as Exact.
        MatchConfidence confidence = best.Value.Score >= STRONG_THRESHOLD
            ? MatchConfidence.Strong
            : MatchConfidence.Fuzzy;

        return new BenchmarkMatch(best.Value.Reference, confidence);
    }

    #endregion

    #region Internals

    private static string? LongestDigitToken( string[] tokens )
    {
        string? longest = null;

        foreach (string token in tokens)
        {
            // On equal length the first token wins, since a later token must be strictly longer to
            // replace it.
            if (token.Any(char.IsDigit) && ((longest == null) || (token.Length > longest.Length)))
            {
                longest = token;
            }
        }

        return longest;
    }

    private static bool ModelTokenCompatible( string? inputModelToken, string[] candidateTokens )
    {
        if (inputModelToken == null)
        {
            return true;
        }

        foreach (string candidate in candidateTokens)
        {
            // Containment works in both directions, so "4080" accepts "4080s" and "7700k" accepts
            // "7700"; a candidate token of "7" would also pass.
            if (candidate.Contains(inputModelToken) || inputModelToken.Contains(candidate))
            {
                return true;
            }
        }

        return false;
    }

    private static double Jaccard( string[] a, string[] b )
    {
        // Sets are used so repeated words count once on each side.
        var setA = new HashSet<string>(a);
        var setB = new HashSet<string>(b);

        if ((setA.Count == 0) || (setB.Count == 0))
        {
            return 0;
        }

        int intersection = setA.Count(setB.Contains);
        int union        = setA.Count + setB.Count - intersection;

        return union == 0 ? 0 : (double)intersection / union;
    }

    private static bool IsSubset( string[] inner, string[] outer )
    {
        var outerSet = new HashSet<string>(outer);

        // An empty inner list is never treated as a subset, so an empty name cannot earn the 0.9
        // boost.
        return (inner.Length > 0) && inner.All(outerSet.Contains);
    }

    #endregion
}
