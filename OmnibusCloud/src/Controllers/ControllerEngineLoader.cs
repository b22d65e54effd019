using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Data.Client;
using ObneFen.Engine;
using ObneFen.Engine.Interfaces;
using Serilog;
using Serilog.Extensions.Logging;

namespace ObneFen.Cloud.Client.Controllers;

/// <summary>
/// Loads the extracted controller folders into <see cref="WitEngineNode"/>, giving the engine the
/// client's temp storage and blob service, and keeps each controller's load error.
/// </summary>
internal sealed class ControllerEngineLoader
{
    private readonly CloudClientSettings settings;
    private readonly BlobCacheService blobCache;
    private readonly ILogger logger;
    private readonly SerilogLoggerFactory loggerFactory;
    private readonly ConcurrentDictionary<Guid, string> loadErrors = new();

    /// <summary>
    /// One temp storage per process: constructing it wipes its root.
    /// </summary>
    private WitTempStorage? tempStorage;

    public ControllerEngineLoader(CloudClientSettings settings, BlobCacheService blobCacheService, ILogger logger)
    {
        this.settings = settings;
        blobCache = blobCacheService;
        this.logger = logger;
        loggerFactory = new SerilogLoggerFactory(logger);
    }

    /// <summary>
    /// Outcome of one <see cref="LoadAll"/>.
    /// </summary>
    public sealed class LoadResult
    {
        /// <summary>True when the engine reloaded; single controllers may still have failed.</summary>
        public bool IsLoaded { get; init; }
    }

    /// <summary>
    /// Reloads the engine from the storage root and records an error for every installed
    /// controller that registered no activities.
    /// </summary>
    public LoadResult LoadAll(IReadOnlyList<InstalledControllerRecord> installed, string storagePath)
    {
        loadErrors.Clear();

        try
        {
            string tempRoot = CloudClientPathResolver.ResolveActivityTempDirectory(settings);
            tempStorage ??= new WitTempStorage(tempRoot);
            var blobService = new WitBlobServiceAdapter(blobCache);

            WitEngineNode.Instance.Reload(
                useIsolatedContext: true,
                logger: loggerFactory.CreateLogger("Engine"),
                moduleFolder: storagePath,
                configureServices: services =>
                {
                    services.AddSingleton<IWitTempStorage>(tempStorage);
                    services.AddSingleton<IWitBlobService>(blobService);
                });
        }
        catch (Exception exception)
        {
            logger.Error(exception, "Controller engine reload failed");
            foreach (InstalledControllerRecord record in installed)
                loadErrors[record.ControllerId] = exception.Message;

            return new LoadResult { IsLoaded = false };
        }

        IReadOnlyDictionary<string, IReadOnlyList<string>> activities = WitEngineNode.Instance.ActivitiesByPlugin;
        foreach (InstalledControllerRecord record in installed)
        {
            string folder = Path.GetFileName(record.DirectoryPath);
            if (!Directory.Exists(Path.Combine(storagePath, folder)))
                loadErrors[record.ControllerId] = $"controller folder '{folder}' is missing";
            else if (!activities.ContainsKey(folder))
                loadErrors[record.ControllerId] = "controller did not register with the engine";
        }

        logger.Information("Controllers loaded: {Count} of {Installed}, activities {Activities}",
            installed.Count - loadErrors.Count, installed.Count, WitEngineNode.Instance.RegisteredActivities);

        return new LoadResult { IsLoaded = true };
    }

    /// <summary>
    /// The installed controllers that loaded, as reported to the gateway. With no activity map
    /// every installed controller is listed.
    /// </summary>
    public ClientControllerInfo[] GetLoadedControllerInfo(
        IReadOnlyList<InstalledControllerRecord> installed,
        IReadOnlyDictionary<string, IReadOnlyList<string>>? activitiesByController)
    {
        var result = new List<ClientControllerInfo>(installed.Count);
        foreach (InstalledControllerRecord record in installed)
        {
            IReadOnlyList<string>? activities = null;
            if (activitiesByController is not null
                && !activitiesByController.TryGetValue(Path.GetFileName(record.DirectoryPath), out activities))
            {
                continue;
            }

            result.Add(new ClientControllerInfo
            {
                ControllerId = record.ControllerId,
                Name = record.Name,
                Version = record.Version,
                HasBenchmarkableActivities = activities is { Count: > 0 },
                ArchiveBlobId = record.ArchiveBlobId
            });
        }

        return result.ToArray();
    }

    /// <summary>
    /// Copy of the per-controller errors of the last load.
    /// </summary>
    public IReadOnlyDictionary<Guid, string> LoadErrorsSnapshot() => new Dictionary<Guid, string>(loadErrors);
}
