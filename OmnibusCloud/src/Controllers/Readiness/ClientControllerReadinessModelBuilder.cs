using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;

namespace ObneFen.Cloud.Client.Controllers.Readiness;

/// <summary>
/// Merges the client-side sources of truth about controller readiness:
/// the on-disk catalog, the coordinator's pending-state response, the
/// agent's local benchmark store, and the loader's running flags.
/// </summary>
/// <remarks>
/// <para>
/// Pure function: no DI, no IO. Tests can drive every classification
/// branch from plain in-memory inputs.
/// </para>
/// </remarks>
internal static class ClientControllerReadinessModelBuilder
{
    /// <summary>
    /// Build the snapshot list: coordinator-pending-but-not-installed
    /// entries first, then the installed controllers in catalog order.
    /// </summary>
    /// <param name="installedControllers">From the on-disk catalog enumeration.</param>
    /// <param name="waitingForDownloadControllers">From the coordinator response.</param>
    /// <param name="controllerActivities">From <c>LocalControllerActivityCatalog</c>.</param>
    /// <param name="benchmarkResultsByController">From <c>LocalClientBenchmarkStore</c>.</param>
    /// <param name="benchmarkSourcesByController">Provenance per controller (cloud vs local).</param>
    /// <param name="runningControllerIds">From the loader's snapshot.</param>
    /// <param name="isBenchmarkAllowed">Server flag plus config opt-out, ANDed.</param>
    /// <param name="isProcessingAllowed">Server flag from the last contact response.</param>
    /// <param name="utcNow">Injected clock so unit tests are deterministic.</param>
    /// <param name="loadErrorsByController">
    /// Per-controller load-error string keyed by controller id, surfaced
    /// by the UI as a tooltip on the failed row. Optional for the
    /// preliminary baseline snapshot which has no errors yet.
    /// </param>
    /// <param name="benchmarkExhaustedControllerIds">
    /// Controllers for which the loader has already used up its
    /// benchmark attempts without producing any result. Surfaces as
    /// <c>ClientControllerBenchmarkState.Failed</c>.
    /// </param>
    public static IReadOnlyList<ClientControllerReadinessSnapshot> Build(
        IReadOnlyList<InstalledControllerRecord> installedControllers,
        IReadOnlyList<ControllerInfo> waitingForDownloadControllers,
        IReadOnlyDictionary<Guid, IReadOnlyList<string>> controllerActivities,
        IReadOnlyDictionary<Guid, ClientBenchmarkResult[]> benchmarkResultsByController,
        IReadOnlyDictionary<Guid, ClientControllerBenchmarkSource> benchmarkSourcesByController,
        IReadOnlySet<Guid> runningControllerIds,
        bool isBenchmarkAllowed,
        bool isProcessingAllowed,
        DateTime utcNow,
        IReadOnlyDictionary<Guid, string>? loadErrorsByController = null,
        IReadOnlySet<Guid>? benchmarkExhaustedControllerIds = null)
    {
        // Capacity covers the worst case, where every waiting entry is a controller that is not on
        // disk and so gets its own row.
        var snapshots = new List<ClientControllerReadinessSnapshot>(installedControllers.Count + waitingForDownloadControllers.Count);

        // Track which controller ids are already represented by an installed
        // catalog row — used to decide whether the coordinator's waiting entry
        // is "the same controller, an update is pending" vs. "a controller
        // we don't have on disk at all".
        var installedIds = new HashSet<Guid>(installedControllers.Select(c => c.ControllerId));

        // Pull out a per-id version lookup from the coordinator response so
        // we can stamp UpdatePendingVersion onto the matching installed row;
        // controllers not on disk get their own waiting snapshot here.
        var pendingVersionByControllerId = new Dictionary<Guid, string>();
        foreach (var pending in waitingForDownloadControllers)
        {
            // A waiting entry whose id is already installed adds no row of its own. It only marks
            // the installed row with the version on offer, so each id appears once in the output.
            if (installedIds.Contains(pending.Id))
            {
                // Indexer assignment rather than Add, so a duplicate id in the coordinator list
                // keeps its last version instead of throwing.
                pendingVersionByControllerId[pending.Id] = pending.Version;
            }
            else
            {
                // Not-installed entries are added before the installed loop runs, which is what
                // puts them ahead of the catalog rows in the result.
                snapshots.Add(new ClientControllerReadinessSnapshot
                {
                    ControllerId = pending.Id,
                    Name = pending.Name,
                    Version = pending.Version,
                    LoadState = ClientControllerLoadState.WaitingForDownloadWindow,
                    BenchmarkState = ClientControllerBenchmarkState.Pending,
                    BenchmarkSource = ClientControllerBenchmarkSource.None,
                    ActivityNames = Array.Empty<string>(),
                    BenchmarkResultsByActivity = new Dictionary<string, ClientBenchmarkResult>(StringComparer.Ordinal),
                    IsProcessingAllowedNow = isProcessingAllowed,
                    ErrorText = null
                });
            }
        }

        foreach (var record in installedControllers)
        {
            // A missing activity entry is how a failed load is recognised. hasActivities drives
            // LoadState, the benchmark state and the error text below.
            var hasActivities = controllerActivities.TryGetValue(record.ControllerId, out var activityList);
            benchmarkResultsByController.TryGetValue(record.ControllerId, out var benchmarkResults);
            benchmarkSourcesByController.TryGetValue(record.ControllerId, out var benchmarkSource);
            string? loadError = null;
            // With no error map (the baseline snapshot), loadError stays null and BuildErrorText
            // falls back to its generic message.
            loadErrorsByController?.TryGetValue(record.ControllerId, out loadError);

            activityList ??= Array.Empty<string>();
            // Stored results are dropped when the controller did not load, so a failed row never
            // shows stale benchmark numbers.
            benchmarkResults = hasActivities
                ? benchmarkResults ?? Array.Empty<ClientBenchmarkResult>()
                : Array.Empty<ClientBenchmarkResult>();

            // Only the newest result per activity is kept, compared ordinally. For example, two
            // "encode" results from 09:00 and 10:00 collapse to the 10:00 one.
            var resultsByActivity = benchmarkResults
                .GroupBy(r => r.ActivityName, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.RunAtUtc).First(), StringComparer.Ordinal);

            // An empty activity list never counts as complete. That case is reported as
            // NotApplicable instead, and its BenchmarkSource stays None.
            var allActivitiesHaveResult = activityList.Count > 0 && activityList.All(resultsByActivity.ContainsKey);

            snapshots.Add(new ClientControllerReadinessSnapshot
            {
                ControllerId = record.ControllerId,
                Name = record.Name,
                Version = record.Version,
                LoadState = BuildLoadState(hasActivities),
                BenchmarkState = BuildBenchmarkState(hasActivities, record.ControllerId, activityList, allActivitiesHaveResult, runningControllerIds, isBenchmarkAllowed, benchmarkExhaustedControllerIds?.Contains(record.ControllerId) == true),
                BenchmarkSource = allActivitiesHaveResult ? benchmarkSource : ClientControllerBenchmarkSource.None,
                ActivityNames = activityList,
                BenchmarkResultsByActivity = resultsByActivity,
                IsProcessingAllowedNow = isProcessingAllowed,
                UpdatePendingVersion = pendingVersionByControllerId.GetValueOrDefault(record.ControllerId),
                ErrorText = BuildErrorText(hasActivities, loadError)
            });
        }

        return snapshots;
    }

    /// <summary>
    /// A controller counts as loaded exactly when it reported an activity list, even an empty one.
    /// </summary>
    private static ClientControllerLoadState BuildLoadState(bool hasActivities)
    {
        return hasActivities ? ClientControllerLoadState.Loaded : ClientControllerLoadState.Failed;
    }

    /// <summary>
    /// The checks run in order and the first match wins. A finished result outranks a running
    /// benchmark, and a running one outranks the exhausted flag, so a retry still in flight shows
    /// as Running.
    /// </summary>
    private static ClientControllerBenchmarkState BuildBenchmarkState(
        bool hasActivities,
        Guid controllerId,
        IReadOnlyList<string> activityNames,
        bool allHaveResult,
        IReadOnlySet<Guid> runningControllerIds,
        bool isBenchmarkAllowed,
        bool isExhausted)
    {
        if (!hasActivities)
        {
            return ClientControllerBenchmarkState.Failed;
        }

        if (activityNames.Count == 0)
        {
            // Some controllers are pure processing — no activities means no
            // benchmark required and no row to "complete".
            return ClientControllerBenchmarkState.NotApplicable;
        }

        if (allHaveResult)
        {
            return ClientControllerBenchmarkState.Completed;
        }

        // The exhausted check comes after this one. A controller can sit in both sets, and while
        // it runs it must not show as Failed.
        if (runningControllerIds.Contains(controllerId))
        {
            return ClientControllerBenchmarkState.Running;
        }

        if (isExhausted)
        {
            return ClientControllerBenchmarkState.Failed;
        }

        // Only reached when the benchmark is unfinished, not running and not exhausted. The server
        // and config gate decides between queued and waiting.
        return isBenchmarkAllowed
            ? ClientControllerBenchmarkState.Pending
            : ClientControllerBenchmarkState.WaitingForWindow;
    }

    private static string? BuildErrorText(bool hasActivities, string? loadError)
    {
        if (hasActivities)
        {
            return null;
        }

        // This generic text is used when the controller failed to load but the loader supplied no
        // specific error.
        return loadError ?? "controller did not produce activity cards";
    }
}
