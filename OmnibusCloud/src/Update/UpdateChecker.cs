using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Polls an update feed and selects the release applicable to the current platform.
/// </summary>
public sealed class UpdateChecker
{
    /// <summary>
    /// A feed that stops answering makes the check fail after 15 seconds instead of stalling the
    /// caller.
    /// </summary>
    static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Feed property names match the C# properties whatever their casing, so "version" and
    /// "Version" both bind.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Checks the released feed at <c>{feedBaseUrl}/cloud/releases.json</c> and reports whether a newer build applies.
    /// </summary>
    /// <remarks>
    /// Transport and parse failures are reported through the result rather than thrown, so a polling caller never has
    /// to guard against network exceptions.
    /// </remarks>
    /// <param name="feedBaseUrl">Base address of the update feed, without a trailing path.</param>
    /// <param name="currentVersion">Feed-form running version.</param>
    /// <param name="preferSelfContained">Whether to prefer the bundled-runtime build over the thin one.</param>
    public async Task<UpdateCheckResult> CheckAsync(string feedBaseUrl, string currentVersion, bool preferSelfContained, CancellationToken ct = default)
    {
        // Every failure below ends up in the result, except the caller's cancellation, which is rethrown.
        try
        {
            if (string.IsNullOrWhiteSpace(feedBaseUrl))
                return UpdateCheckResult.Fail(currentVersion, "No update feed is configured for this build.");

            var endpoint = feedBaseUrl.TrimEnd('/') + "/cloud/releases.json";

            // A new client per check; the timeout applies to each request it makes.
            using var http = new HttpClient { Timeout = RequestTimeout };

            using var response = await http.GetAsync(endpoint, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return UpdateCheckResult.Fail(currentVersion, $"The update feed answered HTTP {(int)response.StatusCode}.");

            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var feed = await JsonSerializer.DeserializeAsync<UpdateFeed>(stream, JsonOptions, ct).ConfigureAwait(false);

            // A feed without a headline version cannot be compared, so it counts as unreadable,
            // not as "no update".
            if (feed == null || string.IsNullOrWhiteSpace(feed.Version))
                return UpdateCheckResult.Fail(currentVersion, "The update feed could not be read.");

            // An asset is looked up only when the version is newer; a newer feed with nothing for
            // this platform still reports no update.
            var available = UpdateVersion.IsNewer(feed.Version, currentVersion);
            var asset     = available ? SelectAsset(feed, ResolveCurrentPlatform(), preferSelfContained) : null;

            // LatestVersion is reported even when UpdateAvailable is false, so the caller can show
            // what the feed holds.
            return new UpdateCheckResult
            {
                Success        = true,
                CurrentVersion = currentVersion,
                LatestVersion  = feed.Version,
                UpdateAvailable = available && asset != null,
                Asset          = asset
            };
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation belongs to the caller and must not turn into a failed-check result; a
            // request timeout is not the caller's and falls through to the failed result below.
            throw;
        }
        catch (Exception ex)
        {
            // Only the exception message is kept, so the result carries no stack trace.
            return UpdateCheckResult.Fail(currentVersion, ex.Message);
        }
    }

    /// <summary>
    /// Picks the feed release matching <paramref name="platform"/>, preferring the requested variant when one
    /// exists and then the preferred distribution format. Returns <c>null</c> when the feed offers nothing for this platform.
    /// </summary>
    public static UpdateAsset? SelectAsset(UpdateFeed feed, string? platform, bool preferSelfContained)
    {
        // An unsupported OS or a feed without a releases list gives no asset. A null feed is not
        // handled here.
        if (platform == null || feed.Releases == null)
            return null;

        // Platform tokens match case-sensitively, so the feed must use "win", "osx" or "linux"
        // exactly.
        var candidates = feed.Releases
                             .Where(release => string.Equals(release.Platform, platform, StringComparison.Ordinal))
                             .ToList();

        if (candidates.Count == 0)
            return null;

        // The requested self-contained variant is preferred; if the platform has only the other
        // variant, that one is used.
        var matchingVariant = candidates.Where(release => release.SelfContained == preferSelfContained).ToList();
        var pool            = matchingVariant.Count > 0 ? matchingVariant : candidates;

        // OrderBy is stable, so among equal format ranks the first release in feed order wins,
        // e.g. msi before msix if listed first.
        var release = pool.OrderBy(r => FormatRank(r.Format)).First();

        // Missing text fields become empty strings so consumers need no null checks.
        return new UpdateAsset
        {
            Version       = release.Version ?? string.Empty,
            Platform      = release.Platform ?? string.Empty,
            Format        = release.Format ?? string.Empty,
            SelfContained = release.SelfContained,
            FileName      = release.FileName ?? string.Empty,
            SizeBytes     = release.Size,
            Sha256        = release.Sha256 ?? string.Empty,
            Url           = release.Url ?? string.Empty
        };
    }

    /// <summary>
    /// Resolves the running machine to an update-feed platform token, or <c>null</c> for a platform the feed does not target.
    /// </summary>
    public static string? ResolveCurrentPlatform()
    {
        // The order of checks matters only if several platforms match; the first match wins.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "win";

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "osx";

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "linux";

        // Null here makes SelectAsset return no asset, so other platforms never get an update
        // offer.
        return null;
    }

    /// <summary>
    /// Ranks distribution formats by preference (lower is preferred).
    /// </summary>
    static int FormatRank(string? format) => (format ?? string.Empty).ToLowerInvariant() switch
    {
        "msix" or "msi" or "pkg" => 0,
        "dmg"      => 1,
        "deb"      => 2,
        _          => 3
    };
}
