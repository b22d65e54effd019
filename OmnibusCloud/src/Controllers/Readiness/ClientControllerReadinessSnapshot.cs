using ObneFen.Cloud.Data.Client;

namespace ObneFen.Cloud.Client.Controllers.Readiness;

/// <summary>
/// One row's worth of merged controller state — combines what's on disk,
/// what the coordinator said, and whether the agent's benchmark for the
/// controller has completed. The UI reads this directly to populate the
/// readiness grid; splitting these three sources out keeps each one's
/// authoritativeness clear and makes the row available for every branch
/// of the load/eligibility state machine.
/// </summary>
public sealed class ClientControllerReadinessSnapshot
{
    /// <summary>Controller identifier; matches the catalog/coordinator/benchmark primary key.</summary>
    public Guid ControllerId { get; set; }

    /// <summary>Human-readable controller name; from the catalog or the pull-state response.</summary>
    public string Name { get; set; } = null!;

    /// <summary>Currently-installed version (catalog row) or the version on offer (waiting-for-download entry).</summary>
    public string Version { get; set; } = null!;

    /// <summary>Where this controller is in the load lifecycle.</summary>
    public ClientControllerLoadState LoadState { get; set; }

    /// <summary>Where this controller's once-per-client benchmark stands.</summary>
    public ClientControllerBenchmarkState BenchmarkState { get; set; }

    /// <summary>Where the benchmark results for this controller came from.</summary>
    public ClientControllerBenchmarkSource BenchmarkSource { get; set; }

    /// <summary>The controller's full activity-name list as last reported.</summary>
    public IReadOnlyList<string> ActivityNames { get; set; } = Array.Empty<string>();

    /// <summary>Benchmark results keyed by activity name. Empty until the agent has produced at least one pass.</summary>
    public IReadOnlyDictionary<string, ClientBenchmarkResult> BenchmarkResultsByActivity { get; set; }
        = new Dictionary<string, ClientBenchmarkResult>(StringComparer.Ordinal);

    /// <summary>Diagnostic text from the load step, when LoadState is Failed.</summary>
    public string? ErrorText { get; set; }

    /// <summary>
    /// Client-side readiness check. Read-only — driven entirely from
    /// <see cref="LoadState"/> and <see cref="BenchmarkState"/> so the
    /// two upstream gate concepts (load + benchmark) collapse into one
    /// predicate the UI and the install machinery can both depend on.
    /// </summary>
    public bool IsServerEligible
    {
        get
        {
            // Unloaded and not-yet-downloaded rows are never eligible, whatever their benchmark
            // state says.
            if (LoadState == ClientControllerLoadState.WaitingForDownloadWindow
                || LoadState == ClientControllerLoadState.Failed)
            {
                return false;
            }

            // Running, Pending, WaitingForWindow and Failed all leave the controller ineligible.
            // Only a finished benchmark, or one that does not apply, lets it take work.
            return BenchmarkState is ClientControllerBenchmarkState.NotApplicable
                                  or ClientControllerBenchmarkState.Completed;
        }
    }

    /// <summary>
    /// Whether the controller's activities can be processed right now.
    /// ANDs the client-side <see cref="IsServerEligible"/> with the
    /// server's last <see cref="IsProcessingAllowedNow"/>.
    /// </summary>
    public bool IsReadyForProcessingNow => IsServerEligible && IsProcessingAllowedNow;

    /// <summary>
    /// Whether the controller reports at least one activity that can be benchmarked.
    /// </summary>
    public bool HasBenchmarkableActivities => ActivityNames.Count > 0;

    /// <summary>Whether the server has flagged this controller for install.</summary>
    public bool HasUpdatePending => !string.IsNullOrWhiteSpace(UpdatePendingVersion);

    /// <summary>Whether the server's last contact response permitted processing.</summary>
    public bool IsProcessingAllowedNow { get; set; }

    /// <summary>
    /// Version the server's last contact response signalled as installable for this controller, or
    /// <c>null</c> when no update is pending for it.
    /// </summary>
    public string? UpdatePendingVersion { get; set; }
}
