using System.IO.Compression;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Data.Controllers;
using Serilog;

namespace ObneFen.Cloud.Client.Controllers;

/// <summary>
/// Installs, updates and removes controller folders under the storage root. Archives come
/// through the blob cache and are validated with <see cref="ControllerArchiveValidationUtils"/>
/// before anything on disk changes. Replaced or removed folders go to a trash folder beside the
/// storage root (so the engine, which loads every folder under the root, never sees them) and are
/// purged on the next sync.
/// </summary>
internal sealed class ControllerInstallPipeline
{
    private const string TrashSuffix = ".trash";
    private const string StagingSuffix = ".staging";
    private const string ManifestFileName = "controller.json";

    private readonly BlobCacheService blobCache;
    private readonly ILogger logger;

    public ControllerInstallPipeline(BlobCacheService blobCacheService, ILogger logger)
    {
        blobCache = blobCacheService;
        this.logger = logger;
    }

    /// <summary>
    /// True when the last failed install or update could not get the archive blob at all.
    /// </summary>
    public bool LastFailureLooksLikeMissingBlob { get; private set; }

    /// <summary>
    /// Deletes what earlier updates and removals left in the trash folder.
    /// </summary>
    public void CleanupTrash(string storagePath)
    {
        string trash = GetTrashPath(storagePath);
        if (!Directory.Exists(trash))
            return;

        foreach (string entry in Directory.EnumerateDirectories(trash))
        {
            try
            {
                Directory.Delete(entry, recursive: true);
            }
            catch (Exception exception)
            {
                // Still in use (a loaded assembly on some platforms): retried on the next sync.
                logger.Debug(exception, "Could not purge {Folder} from the controller trash", entry);
            }
        }
    }

    /// <summary>
    /// Downloads, validates and extracts a controller the client does not have yet.
    /// </summary>
    public async Task<InstalledControllerRecord?> TryInstallAsync(ControllerInfo controller, string storagePath)
    {
        string? staging = await TryStageAsync(controller, storagePath);
        if (staging is null)
            return null;

        string target = Path.Combine(storagePath, GetFolderName(controller));
        try
        {
            // A folder left behind by an interrupted earlier install is replaced.
            if (Directory.Exists(target))
                MoveToTrash(target, storagePath);

            Directory.Move(staging, target);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller {Name} could not be moved into place", controller.Name);
            TryDelete(staging);
            return null;
        }

        logger.Information("Controller {Name} v{Version} installed in {Folder}", controller.Name, controller.Version, target);
        return CreateRecord(controller, target);
    }

    /// <summary>
    /// Replaces an installed controller with the server's version; the old folder goes to the trash.
    /// On failure the installed folder is left as it was.
    /// </summary>
    public async Task<InstalledControllerRecord?> TryUpdateAsync(InstalledControllerRecord installed, ControllerInfo controller, string storagePath)
    {
        string? staging = await TryStageAsync(controller, storagePath);
        if (staging is null)
            return null;

        string current = ResolveDirectory(installed, storagePath);
        string target = Path.Combine(storagePath, GetFolderName(controller));
        try
        {
            if (Directory.Exists(current))
                MoveToTrash(current, storagePath);
            if (Directory.Exists(target))
                MoveToTrash(target, storagePath);

            Directory.Move(staging, target);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller {Name} could not be swapped to v{Version}", controller.Name, controller.Version);
            TryDelete(staging);
            return null;
        }

        logger.Information("Controller {Name} updated {Old} -> {New}", controller.Name, installed.Version, controller.Version);
        return CreateRecord(controller, target);
    }

    /// <summary>
    /// Deletes the local install of a controller (through the trash).
    /// </summary>
    public void RemoveLocal(InstalledControllerRecord record, string storagePath)
    {
        string directory = ResolveDirectory(record, storagePath);
        if (!Directory.Exists(directory))
            return;

        try
        {
            MoveToTrash(directory, storagePath);
            CleanupTrash(storagePath);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller {Name} could not be removed from {Folder}", record.Name, directory);
        }
    }

    /// <summary>
    /// Gets the archive, validates it and extracts it into a staging folder beside its target.
    /// Returns the staging folder, or null (with the failure logged) when any step fails.
    /// </summary>
    private async Task<string?> TryStageAsync(ControllerInfo controller, string storagePath)
    {
        LastFailureLooksLikeMissingBlob = false;

        if (controller.ArchiveBlobId is not { } blobId || blobId == Guid.Empty)
        {
            logger.Warning("Controller {Name} v{Version} has no archive blob", controller.Name, controller.Version);
            LastFailureLooksLikeMissingBlob = true;
            return null;
        }

        string archivePath;
        try
        {
            long? expectedSize = controller.ArchiveSizeBytes > 0 ? controller.ArchiveSizeBytes : null;
            archivePath = await blobCache.GetLocalPathAsync(blobId, expectedSize);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller {Name} archive {BlobId} could not be downloaded", controller.Name, blobId);
            LastFailureLooksLikeMissingBlob = LooksLikeMissingBlob(exception);
            return null;
        }

        if (string.IsNullOrEmpty(archivePath) || !File.Exists(archivePath))
        {
            LastFailureLooksLikeMissingBlob = true;
            return null;
        }

        string staging = Path.Combine(storagePath, GetFolderName(controller) + StagingSuffix);
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                bool hasManifest = archive.Entries.Any(e => string.Equals(e.FullName, ManifestFileName, StringComparison.OrdinalIgnoreCase));
                ControllerArchiveValidationUtils.ValidateArchiveContents(archive, controller.Name, hasManifest, Path.GetFileName(archivePath));
            }

            TryDelete(staging);
            ZipFile.ExtractToDirectory(archivePath, staging);
            ControllerArchiveValidationUtils.ValidateExtractedContents(controller.Name, staging);
            return staging;
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller {Name} archive rejected", controller.Name);
            TryDelete(staging);
            // A corrupt cached copy would fail the same way next time; drop it so it is fetched again.
            blobCache.Evict(blobId);
            return null;
        }
    }

    private static InstalledControllerRecord CreateRecord(ControllerInfo controller, string directory) =>
        new()
        {
            ControllerId = controller.Id,
            Name = controller.Name,
            Version = controller.Version,
            ArchiveSizeBytes = controller.ArchiveSizeBytes,
            ArchiveBlobId = controller.ArchiveBlobId,
            RuntimeTarget = controller.RuntimeTarget,
            DirectoryPath = Path.GetFileName(directory),
            InstalledAtUtc = DateTime.UtcNow
        };

    /// <summary>
    /// One folder per controller version, so an update never extracts over files in use.
    /// </summary>
    private static string GetFolderName(ControllerInfo controller)
    {
        string version = string.Concat((controller.Version ?? string.Empty).Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' ? c : '_'));
        return $"{controller.Id:N}-{version}";
    }

    /// <summary>
    /// The record keeps the folder name; an absolute path (older manifests) is taken as is.
    /// </summary>
    private static string ResolveDirectory(InstalledControllerRecord record, string storagePath) =>
        Path.IsPathRooted(record.DirectoryPath) ? record.DirectoryPath : Path.Combine(storagePath, record.DirectoryPath);

    private static string GetTrashPath(string storagePath) =>
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(storagePath)) + TrashSuffix;

    private static void MoveToTrash(string directory, string storagePath)
    {
        string trash = GetTrashPath(storagePath);
        Directory.CreateDirectory(trash);
        Directory.Move(directory, Path.Combine(trash, Path.GetFileName(directory) + "-" + Guid.NewGuid().ToString("N")));
    }

    private static bool LooksLikeMissingBlob(Exception exception) =>
        exception is FileNotFoundException
        || exception.Message.Contains("not found", StringComparison.OrdinalIgnoreCase);

    private void TryDelete(string directory)
    {
        try
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, recursive: true);
        }
        catch (Exception exception)
        {
            logger.Debug(exception, "Could not delete {Folder}", directory);
        }
    }
}
