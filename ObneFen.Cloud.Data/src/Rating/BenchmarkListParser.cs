using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace ObneFen.Cloud.Data.Rating;

/// <summary>
/// Parses a PassMark benchmark-list page.
/// Stateless and pure — it takes the page body as text and knows nothing about HTTP.
/// </summary>
public static class BenchmarkListParser
{
    #region Parse

    /// <summary>
    /// Parses one device kind's list into references.
    /// Returns an empty list for a body that is not a <c>{ "data": [...] }</c> envelope, and skips
    /// rows without a name or the ranking column — never throws on malformed JSON.
    /// </summary>
    /// <param name="kind">Which device's benchmark the body is for.</param>
    /// <param name="json">The page body.</param>
    /// <returns>The references, in feed order.</returns>
    public static IReadOnlyList<BenchmarkReference> Parse(
        BenchmarkDeviceKind kind,
        string              json )
    {
        // The ranking column decides whether a row is kept at all; a row lacking it is dropped
        // even if it has a name.
        string rankingColumn   = kind == BenchmarkDeviceKind.Cpu ? "cpumark" : "g3d";
        string secondaryColumn = kind == BenchmarkDeviceKind.Cpu ? "thread" : "g2d";

        JsonDocument document;
        try
        {
            // Malformed JSON is turned into an empty result here, so callers never see a parse
            // exception.
            document = JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            return System.Array.Empty<BenchmarkReference>();
        }

        using (document)
        {
            // A root that is not an object with a "data" array yields an empty list rather than an
            // error.
            if ((document.RootElement.ValueKind != JsonValueKind.Object)
                || !document.RootElement.TryGetProperty("data", out JsonElement rows)
                || (rows.ValueKind != JsonValueKind.Array))
            {
                return System.Array.Empty<BenchmarkReference>();
            }

            var references = new List<BenchmarkReference>();

            foreach (JsonElement row in rows.EnumerateArray())
            {
                string? name = ReadString(row, "name");
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                double? score = ReadNumber(row, rankingColumn);
                if (score == null)
                {
                    continue;
                }

                // The feed's names may carry HTML entities, so they are decoded before
                // normalisation; the decoded text is also what is kept for display.
                string displayName = WebUtility.HtmlDecode(name).Trim();
                string normalized  = ModelNameNormalizer.Normalize(displayName);

                // A name made only of trademark glyphs or noise words normalises to empty and
                // would make a useless join key, so it is skipped.
                if (normalized.Length == 0)
                {
                    continue;
                }

                // The secondary column is optional, so a row missing it still yields a reference
                // with a null secondary score.
                references.Add(new BenchmarkReference(
                    kind,
                    normalized,
                    displayName,
                    score.Value,
                    ReadNumber(row, secondaryColumn)));
            }

            return references;
        }
    }

    #endregion

    #region Internals

    private static string? ReadString(
        JsonElement row,
        string      property )
    {
        // A row that is not an object has no name, so it is skipped like a nameless one.
        return (row.ValueKind == JsonValueKind.Object)
            && row.TryGetProperty(property, out JsonElement value)
            && (value.ValueKind == JsonValueKind.String)
                ? value.GetString()
                : null;
    }

    private static double? ReadNumber(
        JsonElement row,
        string      property )
    {
        if (!row.TryGetProperty(property, out JsonElement value))
        {
            return null;
        }

        switch (value.ValueKind)
        {
            case JsonValueKind.Number:
                // GetDouble throws only for values outside the double range, which a benchmark
                // score does not reach.
                return value.GetDouble();

            case JsonValueKind.String:
                // Scores may arrive as strings with thousands separators, for example "12,345"
                // parses to 12345 under the invariant culture; anything unparseable counts as
                // absent.
                return double.TryParse(
                        value.GetString(),
                        NumberStyles.Float | NumberStyles.AllowThousands,
                        CultureInfo.InvariantCulture,
                        out double parsed
                    )
                    ? parsed
                    : null;

            default:
                return null;
        }
    }

    #endregion
}
