using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the manager of the engine nodes.
/// </summary>
public interface IWitNodesManager
{
    /// <summary>
    /// Gets the nodes compatible with the given activity type.
    /// </summary>
    /// <param name="options">The options used to limit the number of nodes.</param>
    /// <typeparam name="TActivity">The activity type.</typeparam>
    /// <returns>The compatible nodes.</returns>
    Task<IReadOnlyList<IWitEngineActivityNode>> GetCompatibleNodes<TActivity>(IWitProcessingOptions options) where TActivity : IWitActivity;
    
    /// <summary>
    /// Gets the nodes compatible with the given activity type.
    /// </summary>
    /// <param name="activityType">The activity type.</param>
    /// <param name="options">The options used to limit the number of nodes.</param>
    /// <returns>The compatible nodes.</returns>
    Task<IReadOnlyList<IWitEngineActivityNode>> GetCompatibleNodes(Type activityType, IWitProcessingOptions options);

    /// <summary>
    /// Runs a processing job on the target engine node.
    /// </summary>
    /// <param name="nodeId">The Id of the target engine node.</param>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="activity">The activity to run.</param>
    /// <param name="pool">The execution context.</param>
    /// <param name="returnVariables">The names of the variables to return (null for all variables).</param>
    /// <returns>The result of the execution and the return variables.</returns>
    Task<(IWitProcessingStatus status, IReadOnlyList<IWitVariable> variables)> Process(Guid nodeId, Guid jobId, IWitActivity activity, IWitVariablesCollection pool, IReadOnlyList<string> returnVariables);

    /// <summary>
    /// Runs several processing requests on the target engine node in a single
    /// round trip, each with its own variable pool and return selection.
    /// </summary>
    /// <param name="nodeId">The Id of the target engine node.</param>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="requests">The requests to process.</param>
    /// <param name="canRunInParallelOnClient">Whether the node may run the requests in parallel instead of sequentially.</param>
    /// <returns>The result of the execution and the return variables.</returns>
    Task<(IWitProcessingStatus status, IReadOnlyList<IWitVariable> variables)> ProcessBatch(Guid nodeId, Guid jobId, IReadOnlyList<WitNodeTaskRequest> requests, bool canRunInParallelOnClient);
}
