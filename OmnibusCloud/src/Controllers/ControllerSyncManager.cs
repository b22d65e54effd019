using System.Text.Json;
using ObneFen.Cloud.Client.Communication;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using Serilog;

namespace ObneFen.Cloud.Client.Controllers;

/// <summary>
/// Reconciles locally installed controllers against the server's controller registry.
///
/// High-level responsibilities:
///   1. Download and install any controller the server has that we do not own.
///   2. Update any installed controller whose version or runtime target differs from the server's.
///   3. Delete any controller we own that the server no longer advertises.
///
/// The installed set is persisted as a JSON manifest in the controller storage root.
/// </summary>
internal class ControllerSyncManager : IDisposable
{
    private const int MaxConsecutiveEmptyAvailableSyncs = 2;

    private const string ManifestFileName = "installed.json";

    private readonly CloudClientSettings settings;
    private readonly ILogger logger;
    private readonly ControllerInstallPipeline installPipeline;
    private readonly ControllerEngineLoader controllerLoader;

    private List<InstalledControllerRecord> installedControllers = new();

    /// <summary>
    /// Controllers the server advertises but this client has not installed and is not
    /// being allowed to download. The list is recomputed on each sync; it does not
    /// accumulate.
    /// </summary>
    private List<ControllerInfo> waitingForDownloadControllers = new();

    /// <summary>
    /// Number of consecutive syncs in which the server returned an empty available list
    /// while this client still had controllers installed. Reset whenever the server
    /// returns a non-empty list.
    /// </summary>
    private int consecutiveEmptyAvailableSyncs;

    private bool disposed;

    /// <summary>
    /// True when the last SyncAsync saw at least one controller whose install pipeline
    /// reported a missing / incomplete archive blob. Surfaced to the client for diagnostics.
    /// </summary>
    private bool lastSyncSawMissingBlob;

    public bool LastSyncSawMissingBlob => lastSyncSawMissingBlob;

    private void SetLastSyncSawMissingBlob(bool value)
    {
        lastSyncSawMissingBlob = value;
    }
    private bool isLoaded;

    /// <summary>
    /// True after the last <see cref="LoadAll"/> reported the controllers as loaded;
    /// false until then and after <see cref="UnloadAll"/>.
    /// </summary>
    public bool IsLoaded => isLoaded;

    private void SetIsLoaded(bool value) => isLoaded = value;

    public ControllerSyncManager(ConnectionService connection,
        BlobCacheService blobCacheService,
        CloudClientSettings settings,
        ILogger logger)
    {
        this.settings = settings;
        this.logger = logger;

        installPipeline = new ControllerInstallPipeline(blobCacheService, logger);
        controllerLoader = new ControllerEngineLoader(settings, blobCacheService, logger);
    }

    /// <summary>
    /// Reconciles the local installed set against <paramref name="available"/>.
    /// Steps performed in order:
    /// 1. If isDownloadAllowed is true, install controllers that are missing locally and
    ///    update those whose version or runtime target differs.
    /// 2. If isDownloadAllowed is false, record missing or mismatched controllers in
    ///    waitingForDownloadControllers without touching locally installed ones.
    /// 3. Remove local controllers whose IDs are not in available.
    /// 4. Persist the manifest.
    /// Refuses to remove anything when the server list is empty
    /// while we still hold controllers — see <see cref="ShouldRefuseEmptyAvailableList"/>.
    /// Returns true if anything actually changed on disk.
    /// </summary>
    public async Task<bool> SyncAsync(ControllerInfo[] available, bool isDownloadAllowed)
    {
        SetLastSyncSawMissingBlob(false);

        string storagePath = GetStoragePath();
        Directory.CreateDirectory(storagePath);
        installPipeline.CleanupTrash(storagePath);

        LoadManifest(storagePath);

        // Reset waiting list; it is always recomputed from scratch each sync.
        waitingForDownloadControllers = [];

        // The refusal check runs after LoadManifest, so installedControllers reflects disk;
        // returning here skips SaveManifest, leaving the manifest untouched and the waiting list
        // empty.
        if (ShouldRefuseEmptyAvailableList(available))
        {
            return false;
        }

        // Build a set of available controller IDs for O(1) lookup.
        Dictionary<Guid, ControllerInfo> availableById = available.ToDictionary(controller => controller.Id);

        // Build a map of locally installed controllers.
        Dictionary<Guid, InstalledControllerRecord> installedById = installedControllers.ToDictionary(controller => controller.ControllerId);

        bool changed = false;

        // 1. Install or update available controllers.
        foreach (ControllerInfo controller in available)
        {
            if (installedById.TryGetValue(controller.Id, out InstalledControllerRecord? installed))
            {
                // Already installed — check whether the version or runtime target changed.
                bool versionChanged = !string.Equals(installed.Version, controller.Version, StringComparison.Ordinal);
                // Ordinal comparison with no trimming: "1.0" and "1.0.0", or null and "", count as
                // different, so either triggers an update.
                bool runtimeChanged = !string.Equals(installed.RuntimeTarget, controller.RuntimeTarget, StringComparison.Ordinal);

                if (!versionChanged && !runtimeChanged)
                {
                    continue;
                }

                // Suppressed updates are recorded before the blob check, so a waiting entry says
                // nothing about whether the archive is actually served.
                if (!isDownloadAllowed)
                {
                    // Different version or runtime but updates are suppressed:
                    // mark this controller as waiting for a future download.
                    logger.Information("Controller {Name} has a pending update ({Installed} -> server). Download suppressed.",
                        controller.Name, installed.Version);
                    waitingForDownloadControllers.Add(controller);
                    continue;
                }

                logger.Information(
                    "Controller {Name} mismatch: install {InstalledVersion} ({InstalledSize} bytes, blob={InstalledBlob}, runtime={InstalledRuntime}) -> server {ServerVersion} ({ServerSize} bytes, blob={ServerBlob}, runtime={ServerRuntime})",
                    controller.Name, installed.Version, installed.ArchiveSizeBytes, installed.ArchiveBlobId, installed.RuntimeTarget, controller.Version, controller.ArchiveSizeBytes, controller.ArchiveBlobId, controller.RuntimeTarget);

                // On failure the old record stays in installedControllers and in the manifest, so
                // the same mismatch is retried on the next sync.
                InstalledControllerRecord? updated = await installPipeline.TryUpdateAsync(installed, controller, storagePath);
                if (updated is not null)
                {
                    // Replace in place rather than remove and add, so the manifest order stays
                    // stable across updates.
                    ReplaceInstalledRecord(installed, updated);
                    changed = true;
                }
                else if (installPipeline.LastFailureLooksLikeMissingBlob)
                {
                    // Server has metadata for an archive blob it does not actually serve.
                    SetLastSyncSawMissingBlob(true);
                }
            }
            else
            {
                if (!isDownloadAllowed)
                {
                    // Controller absent locally and downloads are suppressed:
                    // mark it as waiting for a future download.
                    logger.Information("Controller {Name} is not installed locally. Download suppressed.", controller.Name);
                    waitingForDownloadControllers.Add(controller);
                    continue;
                }

                logger.Information("Controller {Name} v{Version} appeared on the server, installing", controller.Name, controller.Version);

                InstalledControllerRecord? installResult = await installPipeline.TryInstallAsync(controller, storagePath);
                if (installResult is not null)
                {
                    // Added after installedById was built, so the removal pass below sees it via
                    // installedControllers, and since its Id is in availableById it is kept.
                    installedControllers.Add(installResult);
                    changed = true;
                }
                else if (installPipeline.LastFailureLooksLikeMissingBlob)
                {
                    SetLastSyncSawMissingBlob(true);
                }
            }
        }

        // 2. Remove local controllers that the server no longer advertises.
        List<InstalledControllerRecord> noLongerAvailable = installedControllers
            .Where(controller => !availableById.ContainsKey(controller.ControllerId))
            .ToList();

        // Removal runs regardless of isDownloadAllowed: a controller the server withdraws is
        // deleted even when downloads are suppressed.
        foreach (InstalledControllerRecord control in noLongerAvailable)
        {
            logger.Information("Controller {Name} no longer advertised by the server, removing", control.Name);
            installPipeline.RemoveLocal(control, storagePath);
            installedControllers.Remove(control);
            changed = true;
        }

        // Saved even when changed is false, so every non-refused sync rewrites the manifest file.
        SaveManifest(storagePath);

        return changed;
    }

    /// <summary>
    /// Never empty when the user has controllers.
    ///
    /// A non-empty list is applied normally. An empty list while controllers are installed
    /// locally is ignored until it has been returned <see cref="MaxConsecutiveEmptyAvailableSyncs"/>
    /// times in a row; only then is the empty list treated as authoritative.
    /// </summary>
    private bool ShouldRefuseEmptyAvailableList(IReadOnlyList<ControllerInfo> available)
    {
        // Any non-empty list clears the streak, so the count only measures empty responses in an
        // unbroken run.
        if (available.Count > 0)
        {
            if (consecutiveEmptyAvailableSyncs > 0)
            {
                logger.Information("Server returned non-empty available-controller list after {Empty} empty response(s); recovering",
                    consecutiveEmptyAvailableSyncs);
            }
            consecutiveEmptyAvailableSyncs = 0;
            return false;
        }

        // Server returned nothing. If we have no controllers locally either,
        // "nothing to do" is correct.
        if (installedControllers.Count == 0)
        {
            consecutiveEmptyAvailableSyncs = 0;
            return false;
        }

        consecutiveEmptyAvailableSyncs++;

        // With MaxConsecutiveEmptyAvailableSyncs = 2, the first empty sync is refused and the
        // second goes through and removes every installed controller; a value of 1 would never
        // refuse.
        if (consecutiveEmptyAvailableSyncs < MaxConsecutiveEmptyAvailableSyncs)
        {
            logger.Warning("Server returned empty available-controller list while {Local} controller(s) are installed locally (#{Count}/{Max}). Treating as server-cache lag and keeping existing controllers.",
                installedControllers.Count, consecutiveEmptyAvailableSyncs, MaxConsecutiveEmptyAvailableSyncs);
            return true;
        }

        logger.Warning("Server returned empty available-controller list for {Count} consecutive syncs; treating as authoritative.",
            consecutiveEmptyAvailableSyncs);
        // Reset after accepting, so a later empty run starts counting again from zero.
        consecutiveEmptyAvailableSyncs = 0;
        return false;
    }

    /// <summary>
    /// Replaces an existing installed record without disturbing its position in the list.
    /// Adds <paramref name="updated"/> when the original record is missing.
    /// </summary>
    private void ReplaceInstalledRecord(InstalledControllerRecord original, InstalledControllerRecord updated)
    {
        // IndexOf uses reference equality unless the record type overrides Equals; original comes
        // from installedById, which holds the same instances as the list.
        int index = installedControllers.IndexOf(original);
        if (index < 0)
        {
            // Fallback keeps the updated record from being lost if the original was removed from
            // the list in the meantime.
            installedControllers.Add(updated);
            return;
        }

        installedControllers[index] = updated;
    }

    /// <summary>
    /// Reads the manifest and loads every installed controller from the
    /// already-extracted folders on disk — no archive re-download.
    /// </summary>
    public void LoadAll()
    {
        string storagePath = GetStoragePath();
        // Re-reading the manifest discards any in-memory state, including anything staged by
        // SetStateForTesting.
        LoadManifest(storagePath);

        ControllerEngineLoader.LoadResult result = controllerLoader.LoadAll(installedControllers, storagePath);

        // IsLoaded follows the loader's overall result; per-controller failures are read
        // separately through ControllerLoadErrors.
        SetIsLoaded(result.IsLoaded);
    }

    /// <summary>
    /// Marks the controller bundles as unloaded. They are loaded again via <see cref="LoadAll"/>.
    /// </summary>
    public void UnloadAll()
    {
        SetIsLoaded(false);
        logger.Information("All controller bundles unloaded");
    }

    /// <summary>
    /// Bridges every locally installed controller into a
    /// <see cref="ClientControllerInfo"/>. Empty while the controllers are not loaded.
    /// </summary>
    public ClientControllerInfo[] GetLoadedControllerInfo(IReadOnlyDictionary<string, IReadOnlyList<string>>? activitiesByController = null)
    {
        // Returns an empty array instead of null, so callers can enumerate without checking.
        if (!IsLoaded)
        {
            return Array.Empty<ClientControllerInfo>();
        }

        return controllerLoader.GetLoadedControllerInfo(installedControllers, activitiesByController);
    }

    /// <summary>
    /// Test-only entry point: replaces the in-memory manifest so a test can stage
    /// a known controller set without hitting the filesystem or the network. Both
    /// arguments are copied so later mutations on the caller side do not leak into the
    /// manager. The waiting-for-download list is optional and defaults to empty.
    /// </summary>
    internal void SetStateForTesting(
        IReadOnlyList<InstalledControllerRecord> installedControllers,
        IReadOnlyList<ControllerInfo>? waitingForDownloadControllers = null)
    {
        // Copying with ToList detaches the manager's lists from the caller's collections.
        this.installedControllers = installedControllers.ToList();
        this.waitingForDownloadControllers = waitingForDownloadControllers?.ToList() ?? [];
    }

    public void Dispose()
    {
        // Guards against a second Dispose repeating UnloadAll and its log entry.
        if (disposed)
        {
            return;
        }

        UnloadAll();
        disposed = true;
    }

    /// <summary>
    /// The locally installed controllers.
    /// </summary>
    public IReadOnlyList<InstalledControllerRecord> InstalledControllers => installedControllers.ToArray();

    /// <summary>
    /// Per-controller failures captured during the most recent <see cref="LoadAll"/>.
    /// </summary>
    public IReadOnlyDictionary<Guid, string> ControllerLoadErrors => controllerLoader.LoadErrorsSnapshot();

    /// <summary>
    /// Controllers the server advertises that this client has not installed and is not
    /// allowed to download. Populated by <see cref="SyncAsync"/> when
    /// <c>isDownloadAllowed</c> is false and the server reports available controllers
    /// that are absent or version-mismatched locally. Empty when downloads are allowed.
    /// </summary>
    public IReadOnlyList<ControllerInfo> WaitingForDownloadControllers =>
        waitingForDownloadControllers.ToArray();

    /// <summary>
    /// Exposes the storage path so the settings UI can show it and offer to open it.
    /// </summary>
    public string StoragePath => GetStoragePath();

    /// <summary>
    /// Resolves the controller storage root via
    /// <see cref="CloudClientPathResolver.ResolveControllerStoragePath"/>.
    /// </summary>
    private string GetStoragePath()
    {
        // Resolved on every call rather than cached, so a change in settings takes effect on the
        // next sync or load.
        return CloudClientPathResolver.ResolveControllerStoragePath(settings);
    }

    // ── Manifest persistence ────────────────────────────────────────────────

    /// <summary>
    /// Reads the manifest JSON snapshot from disk into the in-memory <see cref="installedControllers"/> list.
    /// </summary>
    /// <param name="storagePath">
    /// Storage root directory containing the manifest file.
    /// </param>
    private void LoadManifest(string storagePath)
    {
        string manifestPath = Path.Combine(storagePath, ManifestFileName);
        
        // A missing file means no controllers installed, which also makes the empty-list guard
        // accept an empty server list.
        if (!File.Exists(manifestPath))
        {
            installedControllers = [];
            return;
        }

        try
        {
            string json = File.ReadAllText(manifestPath);
            // A JSON literal null deserialises to null, hence the fallback to an empty list.
            installedControllers = JsonSerializer.Deserialize<List<InstalledControllerRecord>>(json) ?? [];
        }
        catch (Exception exception)
        {
            // A corrupt manifest is treated as empty; a following sync then sees every server
            // controller as new and reinstalls it, and overwrites the file.
            logger.Warning(exception, "Failed to read controller manifest, starting fresh");
            installedControllers = [];
        }
    }

    /// <summary>
    /// Serialises the in-memory installed-controller manifest to the on-disk manifest snapshot.
    /// </summary>
    /// <param name="storagePath">
    /// Storage root directory whose manifest file should be written.
    /// </param>
    private void SaveManifest(string storagePath)
    {
        string manifestPath = Path.Combine(storagePath, ManifestFileName);
        string json = JsonSerializer.Serialize(installedControllers, new JsonSerializerOptions { WriteIndented = true });
        // WriteAllText truncates and rewrites in place, so an interrupted write can leave a
        // partial file that LoadManifest will treat as empty.
        File.WriteAllText(manifestPath, json);
    }
}
