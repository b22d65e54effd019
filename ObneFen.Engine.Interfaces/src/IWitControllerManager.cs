using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines a controller managers handling requests on the service side.
/// </summary>
public interface IWitControllerManager: IWitProcessingAdapter, IWitBenchmarkAdapterBase
{
    /// <summary>
    /// Gets the list of registered activity names. Note that it also includes external plugins.
    /// </summary>
    IReadOnlyList<string> RegisteredActivities { get; }

    /// <summary>
    /// Gets a processor for a specific activity.
    /// </summary>
    /// <typeparam name="TActivity">The activity</typeparam>
    /// <param name="activity">The activity.</param>
    /// <returns>An instance of the processor adapter.</returns>
    IWitProcessingAdapter Processor<TActivity>(TActivity activity) where TActivity : IWitActivity;

    /// <summary>
    /// Gets a processor for a specific activity.
    /// </summary>
    /// <param name="activityName">The name of the activity.</param>
    /// <returns>An instance of the processor adapter.</returns>
    IWitProcessingAdapter Processor(string activityName);

    /// <summary>
    /// Gets a benchmark adapter for a specific activity.
    /// </summary>
    /// <returns>An instance of the benchmark adapter.</returns>
    IWitBenchmarkAdapter Benchmark<TActivity>() where TActivity : IWitActivity;

    /// <summary>
    /// Gets a benchmark adapter for a specific activity.
    /// </summary>
    /// <param name="activityName">The name of the activity.</param>
    /// <returns>An instance of the benchmark adapter.</returns>
    IWitBenchmarkAdapter Benchmark(string activityName);

    /// <summary>
    /// Gets an activity parser for a specific operator.
    /// </summary>
    /// <param name="operatorName">The name of the operator.</param>
    /// <returns>An instance of the adapter parser.</returns>
    IWitActivityAdapter ActivityParser(string operatorName);

    /// <summary>
    /// Gets a variable parser for a specific operator.
    /// </summary>
    /// <param name="operatorName">The name of the operator.</param>
    /// <returns>An instance of the variable parser.</returns>
    IWitVariableAdapter VariableParser(string operatorName);
}
