using NetSparkleUpdater;
using NetSparkleUpdater.AppCastHandlers;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Downloads an update and verifies its Ed25519 signature before it is applied.
/// NetSparkle performs the download and checks the signature against the appcast.
/// </summary>
public sealed class UpdateApplier
{
    private readonly Serilog.ILogger mLog;

    /// <summary>
    /// Creates the applier.
    /// </summary>
    /// <param name="logger">Logger.</param>
    public UpdateApplier(Serilog.ILogger logger)
    {
        mLog = logger;
    }

    /// <summary>
    /// Raised with the download percentage (0-100) while an update downloads.
    /// </summary>
    public event System.Action<int>? ProgressChanged;

    /// <summary>
    /// Downloads the update matching this installation track and verifies it against the feed.
    /// </summary>
    /// <param name="feedBaseUrl">Base URL under which the track appcasts are published.</param>
    /// <param name="selfContained">True for a self-contained build, false for a shared-runtime build.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The verified download, or null when no update is available.</returns>
    public async System.Threading.Tasks.Task<DownloadedUpdate?> DownloadVerifiedAsync(string feedBaseUrl, bool selfContained, System.Threading.CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(feedBaseUrl))
            return null;

        string track = selfContained ? "win-self" : "win-shared";
        string appcastUrl = $"{feedBaseUrl.TrimEnd('/')}/{track}";

        var checker = new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads,
                                         UpdateSecurity.Ed25519PublicKey,
                                         string.Empty,
                                         false,
                                         26214400);
        // Disposed on every exit, so a download still running after a cancellation is stopped.
        using var updater = new SparkleUpdater(appcastUrl, checker);

        updater.AppCastHelper.AppCastFilter = new ChannelAppCastFilter(updater.LogWriter)
        {
            ChannelSearchNames = new System.Collections.Generic.List<string> { "client security", "channel", "update" },
            KeepItemsWithNoChannelInfo = true
        };

        UpdateInfo info = await updater.CheckForUpdatesQuietly(false).ConfigureAwait(false);
        if (info is null || info.Status != UpdateStatus.UpdateAvailable || info.Updates is null || info.Updates.Count == 0)
            return null;

        // Only the first listed update is downloaded; the others reported by the check are
        // ignored.
        AppCastItem item = info.Updates[0];

        // Continuations run asynchronously so that completing the task from an updater event does
        // not run the awaiting code inside that event handler.
        var tcs = new System.Threading.Tasks.TaskCompletionSource<string>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);

        void OnProgress(object sender, AppCastItem downloadItem, ItemDownloadProgressEventArgs args)
            => ProgressChanged?.Invoke(args.ProgressPercentage);

        void OnFinished(AppCastItem downloadItem, string path)
            => tcs.TrySetResult(path);

        void OnError(AppCastItem downloadItem, string path, System.Exception exception)
            => tcs.TrySetException(exception ?? new System.Exception("Update download failed"));

        void OnCancelled()
            => tcs.TrySetCanceled(ct);

        updater.DownloadMadeProgress += OnProgress;
        updater.DownloadFinished += OnFinished;
        updater.DownloadHadError += OnError;

        try
        {
            // The download is started before the cancellation registration exists, so a token
            // cancelled during this call only takes effect once the registration is made.
            await updater.InitAndBeginDownload(item).ConfigureAwait(false);

            using System.Threading.CancellationTokenRegistration registration = ct.Register(OnCancelled);
            string path = await tcs.Task.ConfigureAwait(false);

            mLog.Information("Downloaded and verified update {Version} at {Path}", item.Version, path);
            // A feed item with no version yields an empty version string rather than null.
            return new DownloadedUpdate(item.Version ?? string.Empty, path, selfContained);
        }
        finally
        {
            // Handlers are detached on every exit path, including errors and cancellation, so this
            // updater instance keeps no reference to them.
            updater.DownloadMadeProgress -= OnProgress;
            updater.DownloadFinished -= OnFinished;
            updater.DownloadHadError -= OnError;
        }
    }
}
