using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using ObneFen.Common.Interfaces;
using ObneFen.Common.Logging;
using ObneFen.Common.Plugins;
using ObneFen.Common.Utils;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Benchmark;
using ObneFen.Engine.Data.Serialization;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;
using ObneFen.Engine.Shared.Managers;
using ObneFen.Engine.Shared.Services;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace ObneFen.Engine;


public sealed class WitEngineNode : IWitEngineNode
{
    #region events

    public event Action<Guid, double, string>?              ActivityProgress;

    #endregion

    #region methods

    void OnActivityProgress(Guid serviceId, double progress, string message) => ActivityProgress?.Invoke(serviceId, progress, message);

    #endregion

    #region constructors

    private WitEngineNode()
    {
        Id = Guid.NewGuid();
    }

    #endregion

    #region public methods

    /// <summary>
    /// Reloads all plugins and rebuilds the service provider with the given infrastructure context.
    /// </summary>
    /// <param name="id">Instance identifier for multi-instance scenarios.</param>
    /// <param name="useIsolatedContext">Whether to use isolated assembly loading contexts.</param>
    /// <param name="logger">Optional logger instance. A default SimpleLogger is used if not specified.</param>
    /// <param name="configureServices">Optional callback to register client-provided infrastructure services.</param>
    public void Reload(Guid id, bool useIsolatedContext = true, ILogger? logger = null, string? moduleFolder = null, Action<IServiceCollection>? configureServices = null)
    {
        // Reload overwrites Id; the parameterless overload passes the current Id back, so an
        // identifier set here survives later default reloads.
        Id = id;
        UseIsolatedContext = useIsolatedContext;
        // A new service collection is created first, so client services from configureServices
        // land in the fresh collection and precede any plugin registrations.
        CreateServiceCollection(logger);
        configureServices?.Invoke(ServiceCollection);
        // Plugins see the collection after client infrastructure is registered, so controller
        // Initialize calls can rely on those services being present.
        LoadPlugins(moduleFolder);

        // The provider is built only after every plugin has registered, because registrations
        // added later would not reach a provider that already exists.
        BuildProvider();
        // Variables are registered before activities so activity registration can already see the
        // variable types.
        RegisterVariablesAndActivities();
        // This step reads ControllerManager.RegisteredActivities, so it must follow activity
        // registration or every plugin mapping would come out empty.
        BuildActivitiesByPlugin();

        SerializationCore.EnsureRegistered();
    }

    /// <summary>
    /// Reloads with the default engine identifier.
    /// </summary>
    public void Reload(bool useIsolatedContext = true, ILogger? logger = null, string? moduleFolder = null, Action<IServiceCollection>? configureServices = null)
    {
        Reload(Id, useIsolatedContext, logger, moduleFolder, configureServices);
    }

    /// <summary>
    /// Runs a throughput benchmark on an activity by generic type parameter.
    /// </summary>
    /// <typeparam name="TActivity">The activity type to benchmark.</typeparam>
    /// <param name="options">Optional benchmark options.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The benchmark result.</returns>
    public async Task<IWitBenchmarkResult> RunBenchmark<TActivity>(
        IWitBenchmarkOptions? options,
        CancellationToken cancellationToken = default)
        where TActivity : IWitActivity
    {
        return await ProcessingManager.RunBenchmark<TActivity>(
            options ?? WitBenchmarkOptions.Default, cancellationToken);
    }

    /// <summary>
    /// Runs a throughput benchmark on a named activity.
    /// </summary>
    /// <param name="activityName">The operator name (as registered with the activity handler).</param>
    /// <param name="options">Optional benchmark options.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The benchmark result.</returns>
    public async Task<IWitBenchmarkResult> RunBenchmark(
        string activityName,
        IWitBenchmarkOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return await ControllerManager.Benchmark(activityName)
            .RunBenchmark(options ?? WitBenchmarkOptions.Default, cancellationToken);
    }

    /// <summary>
    /// Checks whether a generic activity type is compatible with the given node capabilities.
    /// </summary>
    /// <typeparam name="TActivity">The activity type to check.</typeparam>
    /// <param name="capabilities">The capabilities to evaluate against.</param>
    /// <returns>True if all requirements are satisfied.</returns>
    public bool IsCompatibleWith<TActivity>(IWitCapabilities capabilities)
    {
        return IsCompatibleWith(typeof(TActivity), capabilities);
    }

    /// <summary>
    /// Checks whether an activity type is compatible with the given node capabilities.
    /// Returns true if the activity has no requirements or all requirements are satisfied.
    /// </summary>
    /// <param name="activityType">The activity type to check.</param>
    /// <param name="capabilities">The capabilities to evaluate against.</param>
    /// <returns>True if all requirements are satisfied.</returns>
    public bool IsCompatibleWith(Type activityType, IWitCapabilities capabilities)
    {
        // Only attributes declared through the type's attribute list count; an activity with no
        // RequirementAttribute yields an empty list and All returns true.
        List<RequirementAttribute> requirements = activityType
            .GetTypeInfo()
            .GetCustomAttributes()
            .OfType<RequirementAttribute>()
            .ToList();

        return requirements.All(r => r.IsSatisfiedBy(capabilities));
    }

    /// <summary>
    /// Processes a WIT activity on this engine node.
    /// </summary>
    /// <param name="jobId">The unique identifier for this processing job.</param>
    /// <param name="activity">The activity to process.</param>
    /// <param name="pool">The variable pool containing input variables.</param>
    /// <param name="returnVariables">Named-variable filter — only variables whose <c>Name</c> appears in this list are returned. Null = all visible name-bearing variables.</param>
    /// <returns>A tuple containing the processing status and the resulting variables (subject to the filter).</returns>
    public async Task<(IWitProcessingStatus status, IReadOnlyList<IWitVariable> variables)> Process(
        Guid jobId,
        IWitActivity activity,
        IWitVariablesCollection pool,
        IReadOnlyList<string>? returnVariables)
    {
        // The job is registered before processing so Cancel can reach it while it runs; the
        // finally block releases it even when processing throws.
        ProcessingManager.RegisterJob(jobId);
        try
        {
            IWitProcessingStatus status = await ControllerManager.Process(Id, jobId, activity, null, pool, true);

            IReadOnlyList<IWitVariable> variables;
            if (returnVariables is not null)
            {
                // Variables without a name are never returned; with an empty filter list nothing
                // is returned, which differs from a null filter.
                variables = pool.Where(v =>
                    v.Name is not null &&
                    returnVariables.Contains(v.Name)).ToList();
            }
            else
            {
                variables = pool.Where(v => v.Name is not null).ToList();
            }

            return (status, variables);
        }
        finally
        {
            ProcessingManager.ReleaseJob(jobId);
        }
    }

    /// <summary>
    /// Cancels an in-progress job by its unique identifier.
    /// </summary>
    /// <param name="jobId">The job ID to cancel.</param>
    public void Cancel(Guid jobId) => ProcessingManager.Cancel(jobId);


    #endregion

    #region private methods

    private void CreateServiceCollection(ILogger? logger)
    {
        ServiceCollection = new ServiceCollection();
        ServiceCollection.AddLogging();
        // When no logger is given, a debug-level SimpleLogger is registered as the singleton
        // instead.
        ServiceCollection.AddSingleton(logger ?? new SimpleLogger(nameof(WitEngineNode) + ".ServiceCollection", LogLevel.Debug));
        ServiceCollection.AddSingleton<IResourcesManager, EngineResourcesManager>();
        ServiceCollection.AddSingleton<IResources, ResourcesService>();
        ServiceCollection.AddSingleton<IWitControllerManager, ControllerManager>();
        ServiceCollection.AddSingleton<IWitProcessingManager, ProcessingManager>();
    }

    private void LoadPlugins(string? moduleFolder)
    {
        if (string.IsNullOrEmpty(moduleFolder))
        {
            moduleFolder = PathUtils.AppendPath(PathUtils.AssemblyDirectory(Assembly.GetExecutingAssembly()), "Modules");
        }

        PluginLoader = new WitPluginLoader<IWitControllerNode>(moduleFolder, UseIsolatedContext);
        PluginLoader.Load();

        // Cleared on every reload so folder mappings from an earlier load do not accumulate.
        _activityFoldersByPlugin.Clear();

        // Snapshot taken before any controller runs, so adapters registered by the client callback
        // are not attributed to a plugin.
        var previousActivities = new HashSet<Type>(ServicesUtils.GetAllTypes<IWitActivityAdapter>(ServiceCollection));

        foreach (IWitControllerNode controller in PluginLoader)
        {
            controller.Initialize(ServiceCollection);

            // Diffing against the previous snapshot attributes to each controller only the adapter
            // types it added; if two controllers register the same type, only the first gets it.
            var currentActivities = new HashSet<Type>(ServicesUtils.GetAllTypes<IWitActivityAdapter>(ServiceCollection));
            var newActivities = currentActivities.Except(previousActivities).ToList();

            if (newActivities.Count > 0)
            {
                string folderName = GetAssemblyDirectoryName(controller.GetType().Assembly);
                _activityFoldersByPlugin.Add((folderName, newActivities));
            }

            // The snapshot moves forward so the next controller is compared against everything
            // registered so far.
            previousActivities = currentActivities;
        }
    }

    private void BuildProvider()
    {
        ServiceProvider = ServiceCollection.BuildServiceProvider();
        ResourcesManager = (EngineResourcesManager)ServiceProvider.GetRequiredService<IResourcesManager>();
        ControllerManager = (ControllerManager)ServiceProvider.GetRequiredService<IWitControllerManager>();
        ProcessingManager = (ProcessingManager)ServiceProvider.GetRequiredService<IWitProcessingManager>();

        // Each reload builds a new ProcessingManager, so the handler is attached to that new
        // instance.
        ProcessingManager.ActivityProgressReported += OnActivityProgress;
    }

    private void RegisterVariablesAndActivities()
    {
        ControllerManager.RegisterVariables(ServicesUtils.GetAllTypes<IWitVariableAdapter>(ServiceCollection));
        ControllerManager.RegisterActivities(ServicesUtils.GetAllTypes<IWitActivityAdapter>(ServiceCollection));

        ResourcesManager.Register(ServicesUtils.GetAllInstances<IResources>(ServiceCollection));
    }

    private void BuildActivitiesByPlugin()
    {
        Dictionary<string, IReadOnlyList<string>> mapping = [];

        foreach ((string folderName, List<Type> activityAdapterTypes) in _activityFoldersByPlugin)
        {
            List<string> operators = [];

            foreach (Type adapterType in activityAdapterTypes)
            {
                // Adapters with no IWitActivity generic argument are skipped and never appear in
                // the plugin mapping.
                Type? activityType = adapterType.GetFirstGenericTypeOf<IWitActivity>();

                if (activityType is null)
                {
                    continue;
                }

                string operatorType = activityType.GetOperatorType<OperatorAttribute>();

                // An operator is listed only if the controller manager actually registered it,
                // keeping the mapping consistent with RegisteredActivities.
                if (ControllerManager.RegisteredActivities.Contains(operatorType))
                {
                    operators.Add(operatorType);
                }
            }

            // Plugins that contributed no registered operators are left out of the mapping
            // entirely.
            if (operators.Count > 0)
            {
                // Plugins in folders with the same name overwrite each other here; the last one
                // processed wins.
                mapping[folderName] = operators;
            }
        }

        // The dictionary is swapped in whole, so readers never observe a half-built mapping.
        ActivitiesByPlugin = mapping;
    }

    private static string GetAssemblyDirectoryName(Assembly assembly)
    {
        string? location = assembly.Location;

        // Assemblies loaded without a file path report an empty Location; those fall back to
        // Unknown.
        if (string.IsNullOrEmpty(location))
        {
            return Unknown;
        }

        // Yields the name of the plugin's immediate containing folder, e.g. a module at
        // Modules/Imaging/Imaging.dll maps to Imaging.
        return Path.GetFileName(Path.GetDirectoryName(location)) ?? Unknown;
    }

    #endregion

    #region operators

    /// <summary>
    /// Platform-level singleton instance.
    /// </summary>
    /// <remarks>
    /// This lazy-loaded singleton ensures thread-safe initialization on first access.
    /// The engine node orchestrates controller nodes which implement domain-specific
    /// activity adapters and variable types.
    /// </remarks>
    private static readonly Lazy<WitEngineNode> sLazyInstance = new(() => new());

    #endregion

    #region fields

    private const string Unknown = "Unknown";
    
    private readonly List<(string folderName, List<Type> types)>            _activityFoldersByPlugin = [];

    #endregion

    #region properties

    /// <summary>
    /// All activity type names registered across all plugins and controllers.
    /// </summary>
    public IReadOnlyList<string>        RegisteredActivities    => ControllerManager.RegisteredActivities;

    /// <summary>
    /// Mapping from plugin folder name to the activity types contributed by that plugin.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> ActivitiesByPlugin { get; private set; } = new Dictionary<string, IReadOnlyList<string>>();

    /// <summary>
    /// Unique identifier for this engine node instance.
    /// </summary>
    public Guid                         Id                      { get; private set; }

    /// <summary>
    /// Indicates whether plugins are loaded in isolated assembly contexts.
    /// </summary>
    public bool                         UseIsolatedContext      { get; private set; }

    /// <summary>
    /// Gets the singleton instance of the engine node.
    /// </summary>
    public static IWitEngineNode Instance => sLazyInstance.Value;

    #endregion

    #region objects

    private IServiceCollection?         ServiceCollection;
    private IServiceProvider?           ServiceProvider;

    private WitPluginLoader<IWitControllerNode>?    PluginLoader        = null;

    private EngineResourcesManager?                 ResourcesManager    = null;
    private ControllerManager?                      ControllerManager   = null;
    private ProcessingManager?                      ProcessingManager   = null;

    #endregion
}
