using System.Diagnostics;
using System.Net.Http;

namespace ObneFen.Cloud.Client.Configuration;

/// <summary>
/// Pure probes for the connection diagnostics panel: is the saved server endpoint
/// reachable from this machine, and what does an embedded operation's storage under
/// its data root look like. No UI and no side effects beyond the bounded, read-only
/// HEAD request the probe issues.
/// </summary>
public static class ConnectionDiagnostics
{
    /// <summary>
    /// Shared client: each probe bounds itself with its own
    /// <see cref="CancellationTokenSource"/>, and a shared client avoids socket
    /// exhaustion from the one-shot probes.
    /// </summary>
    private static readonly HttpClient _httpClient = new();

    /// <summary>
    /// True when an HTTP response arrived at all. Any status counts: the endpoint
    /// is the router's apex, which has no route and answers 404, yet that 404 is
    /// the router itself responding. Only a transport failure (DNS, refused
    /// connection) or the timeout makes the endpoint unreachable.
    /// </summary>
    public readonly record struct EndpointProbeResult(bool Reachable, long LatencyMs, string? Error);

    /// <summary>
    /// Result of measuring one operation's storage under its data root. A
    /// <see cref="ControllerCount"/> of 0 with <see cref="Exists"/> true marks a root
    /// that exists but holds no controllers yet (never served) — surface it rather
    /// than treating it as a scan failure.
    /// </summary>
    public readonly record struct StorageUsage(bool Exists, long SizeBytes, int ControllerCount,
        long FreeBytes);

    /// <summary>
    /// Probes <paramref name="url"/> with a bounded HEAD request. The per-attempt
    /// timeout bounds a hung endpoint.
    /// </summary>
    public static async Task<EndpointProbeResult> ProbeEndpointAsync(string url, TimeSpan timeout)
    {
        if (string.IsNullOrWhiteSpace(url))
            return new EndpointProbeResult(false, 0, Ls.um(0x8018073c));

        // Malformed or relative addresses are rejected here with zero latency, before any request
        // is sent.
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            return new EndpointProbeResult(false, 0, Ls.um(0x8018066a));

        // The token bounds DNS, connect and header wait together, so latency on timeout is roughly
        // the timeout itself.
        using var cts = new CancellationTokenSource(timeout);
        var stopwatch = Stopwatch.StartNew();

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, uri);
            // ResponseHeadersRead lets the call complete once headers arrive, so the latency is
            // time to first response and no body is read.
            using var response = await _httpClient
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                .ConfigureAwait(false);

            stopwatch.Stop();
            return new EndpointProbeResult(true, stopwatch.ElapsedMilliseconds, null);
        }
        catch (OperationCanceledException)
        {
            stopwatch.Stop();
            return new EndpointProbeResult(false, stopwatch.ElapsedMilliseconds, Ls.um(0x80180764));
        }
        // Deliberate catch-all: the probe must end as a reported result, never an
        // unhandled exception the caller's background task has to guess about.
        catch (Exception ex)
        {
            stopwatch.Stop();
            return new EndpointProbeResult(false, stopwatch.ElapsedMilliseconds, DescribeProbeFailure(ex));
        }
    }

    /// <summary>
    /// Measures <paramref name="path"/>: whether it exists, total bytes and the count
    /// of top-level operation folders (controllers). The byte walk is O(files), so it
    /// is safe for the handful of operations a router holds, but callers should still
    /// run this off the UI thread.
    /// </summary>
    public static StorageUsage GetStorageUsage(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return new StorageUsage(false, 0, 0, 0);

        long sizeBytes = 0;
        int controllerCount = 0;

        try
        {
            var directory = new DirectoryInfo(path);
            // The count is assigned before the byte walk starts, so a walk that throws still
            // leaves the top-level folder count in the result. Only immediate subdirectories are
            // counted, not nested ones.
            controllerCount = directory.GetDirectories().Length;
            // Subfolders that cannot be read are skipped, so the rest still adds up.
            sizeBytes = directory.EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }).Sum(f => SafeLength(f));
        }
        catch
        {
            // Unreadable folder: report what was gathered so far.
        }

        long freeBytes = 0;

        try
        {
            // GetFullPath resolves a relative path first, so the drive root matches the folder
            // that was measured.
            var root = Path.GetPathRoot(Path.GetFullPath(path));

            if (!string.IsNullOrEmpty(root))
                freeBytes = new DriveInfo(root).AvailableFreeSpace;
        }
        catch
        {
            // Unresolvable or virtual drive: free space unavailable, leave 0.
        }

        return new StorageUsage(true, sizeBytes, controllerCount, freeBytes);
    }

    /// <summary>Human-readable byte count (1024-based) for the diagnostics panel.</summary>
    public static string FormatBytes(long bytes)
    {
        const double Kilo = 1024;
        string[] units = [Ls.um(0x8010b733), Ls.um(0x8010bdfd), Ls.um(0x8010bdde),
                          Ls.um(0x8010bf5f), Ls.um(0x8010bd22)];

        double value = bytes;
        int unit = 0;
        while (value >= Kilo && unit < units.Length - 1)
        {
            value /= Kilo;
            unit++;
        }

        // Counts under 1024 print as whole numbers. Larger ones keep at most one decimal: 1536
        // gives 1.5 of units[1], and 1048575 rounds to 1024 of units[1]. Negative counts skip the
        // loop and print raw, and values past the last unit stay in it.
        return unit == 0 ? $"{bytes} {units[unit]}" : $"{value:0.#} {units[unit]}";
    }

    // A file that vanishes mid-walk must not abort the whole measurement.
    private static long SafeLength(FileInfo file)
    {
        try { return file.Length; } catch { return 0; }
    }

    // HttpRequestException's own message is often generic ("An error occurred while
    // sending the request"); the inner exception carries the actionable cause such as
    // "Name or service not known".
    private static string DescribeProbeFailure(Exception failure)
        => failure is HttpRequestException { InnerException: { } inner } ? inner.Message : failure.Message;
}
