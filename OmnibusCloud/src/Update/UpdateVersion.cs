namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Compares feed-form versions (<c>YYYY.JJJ.N[-prerelease][+build]</c>). <c>+</c> build metadata is ignored for
/// ordering, per semver convention.
/// </summary>
public static class UpdateVersion
{
    /// <summary>
    /// Returns <c>true</c> when <paramref name="candidate"/> is a newer release than <paramref name="current"/>.
    /// An empty running version compares as 0.0.0.
    /// </summary>
    public static bool IsNewer(string? candidate, string? current) => Compare(candidate, current) > 0;

    /// <summary>
    /// Compares two feed-form versions: negative when <paramref name="a"/> orders before <paramref name="b"/>,
    /// zero when equal, positive when after. Prerelease tags are compared component by component.
    /// </summary>
    public static int Compare(string? a, string? b)
    {
        // Both sides parse leniently, so malformed input compares instead of throwing.
        var (numbersA, componentsA) = Parse(a);
        var (numbersB, componentsB) = Parse(b);

        // Any difference in the numeric parts decides, e.g. 2024.100.2 is after 2024.100.1
        // whatever the tags.
        for (var index = 0; index < 3; index++)
        {
            var difference = numbersA[index].CompareTo(numbersB[index]);

            if (difference != 0)
                return Math.Sign(difference);
        }

        // Equal numbers and no tags on either side count as equal, so "1.2.3+a" equals "1.2.3+b".
        if (componentsA.Length == 0 && componentsB.Length == 0)
            return 0;

        // A version with no prerelease tag outranks one with a prerelease tag.
        if (componentsA.Length == 0)
            return 1;

        // Example: 2024.5.1-beta is before 2024.5.1.
        if (componentsB.Length == 0)
            return -1;

        var count = Math.Min(componentsA.Length, componentsB.Length);

        for (var index = 0; index < count; index++)
        {
            // The first differing tag part decides: "beta.2" is before "beta.10" because both
            // trailing parts are numeric.
            var difference = CompareComponent(componentsA[index], componentsB[index]);

            if (difference != 0)
                return difference;
        }

        // With a shared prefix the longer tag wins: "rc" is before "rc.1".
        return componentsA.Length.CompareTo(componentsB.Length);
    }

    /// <summary>Numeric component ordering when both sides are numeric, otherwise ordinal.</summary>
    static int CompareComponent(string a, string b)
    {
        // A part is numeric only if it parses fully as a long; "10a" compares as text.
        var aIsNumber = long.TryParse(a, out var numberA);
        var bIsNumber = long.TryParse(b, out var numberB);

        if (aIsNumber && bIsNumber)
            return numberA.CompareTo(numberB);

        // Numeric identifiers order before alphabetic ones, as in semver.
        if (aIsNumber)
            return -1;

        if (bIsNumber)
            return 1;

        // Ordinal text comparison, so "Beta" is before "alpha".
        return string.CompareOrdinal(a, b);
    }

    /// <summary>
    /// Splits a feed-form version into its three numeric components and its prerelease tag components.
    /// </summary>
    static (long[] Numbers, string[] Components) Parse(string? value)
    {
        // A null version is treated as empty and parses to 0.0.0 with no tag.
        var text = (value ?? string.Empty).Trim();

        // A leading "v" or "V" is dropped, so "v2024.1.0" equals "2024.1.0".
        if (text.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            text = text[1..];

        // Build metadata carries no ordering (semver).
        var buildMarker = text.IndexOf('+');

        if (buildMarker >= 0)
            text = text[..buildMarker];

        var prerelease = Array.Empty<string>();
        // Only the first dash separates the tag, so "1.0.0-rc-2" has the single tag part "rc-2".
        var dash       = text.IndexOf('-');

        if (dash >= 0)
        {
            var tail = text[(dash + 1)..];

            text = text[..dash];

            // A trailing dash with no tag ("1.0.0-") counts as untagged.
            if (tail.Length > 0)
                prerelease = tail.Split('.');
        }

        var numbers = new long[3];
        var parts   = text.Split('.');

        for (var index = 0; index < 3 && index < parts.Length; index++)
        {
            // Missing or non-numeric parts count as 0: "2024.5" is 2024.5.0 and "2024.x.1" is
            // 2024.0.1.
            numbers[index] = long.TryParse(parts[index], out var number) ? number : 0;
        }

        return (numbers, prerelease);
    }
}
