using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents an engine node.
/// </summary>
public interface IWitEngineNode : IWitEngineNodeBase
{
    /// <summary>
    /// Reloads the activity.
    /// </summary>
    /// <param name="id">The Id used to reload the activity.</param>
    /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
    /// <param name="logger">The logger used for logging messages.</param>
    /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
    /// <param name="configureServices">An action to configure the services.</param>
    void Reload(Guid id, bool useIsolatedContext = true, ILogger logger = null, string moduleFolder = null, Action<IServiceCollection> configureServices = null);

    /// <summary>
    /// Reloads the activity.
    /// </summary>
    /// <param name="useIsolatedContext">true to use an isolated context for the engine dependency injection; otherwise, false.</param>
    /// <param name="logger">The logger used for logging messages.</param>
    /// <param name="moduleFolder">The folder used to discover external modules directly with .NET assemblies.</param>
    /// <param name="configureServices">An action to configure the services.</param>
    void Reload(bool useIsolatedContext = true, ILogger logger = null, string moduleFolder = null, Action<IServiceCollection> configureServices = null);

    /// <summary>
    /// Run a benchmark on this node.
    /// </summary>
    /// <param name="options">The options of the benchmark.</param>
    /// <param name="cancellationToken">The token used to cancel the benchmark.</param>
    /// <returns>The result of the execution.</returns>
    Task<IWitBenchmarkResult> RunBenchmark<TActivity>(IWitBenchmarkOptions options, System.Threading.CancellationToken cancellationToken = default) where TActivity : IWitActivity;
    
    /// <summary>
    /// Gets the activities registered into this node.
    /// </summary>
    IReadOnlyList<string> RegisteredActivities { get; }
    
    /// <summary>
    /// Run a benchmark on this node for a given activity name.
    /// </summary>
    /// <param name="activityName">The name of activity.</param>
    /// <param name="options">The options of the benchmark.</param>
    /// <param name="cancellationToken">The token used to cancel the benchmark.</param>
    /// <returns>The result of the execution.</returns>
    Task<IWitBenchmarkResult> RunBenchmark(string activityName, IWitBenchmarkOptions options = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the registered activity names grouped by the plugin ID that provided each one.
    /// </summary>
    IReadOnlyDictionary<string, IReadOnlyList<string>> ActivitiesByPlugin { get; }
    
    /// <summary>
    /// Gets a value indicating whether this engine is compatible with the given capabilities.
    /// </summary>
    /// <param name="capabilities">The capabilities of the engine to compare.</param>
    /// <typeparam name="TActivity">The activity to compare.</typeparam>
    /// <returns>A value indicating whether this engine is compatible with the given capabilities.</returns>
    bool IsCompatibleWith<TActivity>(IWitCapabilities capabilities);
    
    /// <summary>
    /// Gets a value indicating whether this engine is compatible with the given capabilities.
    /// </summary>
    /// <param name="activityType">The type of the activity to compare.</param>
    /// <param name="capabilities">The capabilities of the engine to compare.</param>
    /// <returns>A value indicating whether this engine is compatible with the given capabilities.</returns>
    bool IsCompatibleWith(Type activityType, IWitCapabilities capabilities);
    
    /// <summary>
    /// Cancel a job.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    void Cancel(Guid jobId);
}
