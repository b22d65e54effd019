using System;
using System.Text.RegularExpressions;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// Reduces a processor- or card-marketing name to a form two writers agree on when they mean
/// the same device — "Intel® Core™ i7-8700 CPU @ 3.20GHz" and "Intel Core i7-8700" collapse to
/// the same key.
/// Marketing SKU words in general are deliberately kept, so distinct models keep distinct keys.
/// </summary>
public static partial class ModelNameNormalizer
{
    #region Constants

    // Trademark glyphs, in both their ASCII and symbol forms.
    private static readonly string[] MARKS = [ "(r)", "(tm)", "(c)", "®", "™", "©" ];

    #endregion

    #region Methods

    /// <summary>
    /// Normalizes a device model string for matching.
    /// </summary>
    /// <param name="modelName">Name exactly as reported.</param>
    /// <returns>
    /// Lowercase, whitespace-collapsed, with trademark glyphs, the advertised frequency, the
    /// core-count descriptor and descriptive noise words removed; when the name holds a bracketed
    /// group, the last group's contents replace the name. Empty when nothing remains.
    /// </returns>
    public static string Normalize( string? modelName )
    {
        // Null, empty and whitespace-only names all map to the empty key, which callers treat as
        // "no match".
        if (string.IsNullOrWhiteSpace(modelName))
        {
            return string.Empty;
        }

        // Lower-casing comes first so that the "(R)" and "(TM)" forms match the lowercase marks
        // and the lowercase-only regexes.
        string result = modelName.ToLowerInvariant();

        // Where the name carries bracketed groups, the last one is taken as the most specific
        // reading of the model and replaces the whole name.
        MatchCollection brackets = BracketRegex().Matches(result);
        if (brackets.Count > 0)
        {
            // Example: "amd radeon [radeon rx 6800]" becomes "radeon rx 6800"; any text outside
            // the last brackets is discarded.
            result = brackets[brackets.Count - 1].Groups[1].Value;
        }

        foreach (string mark in MARKS)
        {
            result = result.Replace(mark, " ");
        }

        // The frequency regex needs the "@" sign, so a bare "3.20ghz" without it survives as
        // tokens.
        result = FrequencyRegex().Replace(result, " ");
        // Example: "8-core", "8 cores" and "8core" are all removed.
        result = CoreCountRegex().Replace(result, " ");

        // Descriptive words that do not identify the model: "processor", "cpu" and an appended
        // "with Radeon ... Graphics".
        result = NoiseWordRegex().Replace(result, " ");

        // Punctuation becomes spaces, so "i7-8700" becomes "i7 8700".
        result = NonAlphanumericRegex().Replace(result, " ");
        result = MultiSpaceRegex().Replace(result, " ").Trim();

        return result;
    }

    [GeneratedRegex(@"@\s*[\d.]+\s*[gm]hz")]
    private static partial Regex FrequencyRegex();

    [GeneratedRegex(@"\b\d+\s*-?\s*cores?\b")]
    private static partial Regex CoreCountRegex();

    [GeneratedRegex(@"\b(processor|cpu|with\s+radeon(\s+vega)?(\s+\w+)?\s+graphics)\b")]
    private static partial Regex NoiseWordRegex();

    [GeneratedRegex(@"\[([^\]]+)\]")]
    private static partial Regex BracketRegex();

    [GeneratedRegex(@"[^a-z0-9]+")]
    private static partial Regex NonAlphanumericRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex MultiSpaceRegex();

    #endregion
}
