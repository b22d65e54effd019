using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the basic interface for an engine node.
/// </summary>
public interface IWitEngineNodeBase
{
    /// <summary>
    /// Run a processing job.
    /// </summary>
    /// <param name="jobId">The Id of the job.</param>
    /// <param name="activity">The activity to run.</param>
    /// <param name="pool">The execution context.</param>
    /// <param name="returnVariables">The names of the variables to return (null for all variables).</param>
    /// <returns>The result of the execution and the return variables.</returns>
    Task<(IWitProcessingStatus status, IReadOnlyList<IWitVariable> variables)> Process(Guid jobId, IWitActivity activity, IWitVariablesCollection pool, IReadOnlyList<string> returnVariables);
    
    /// <summary>
    /// Gets the Id of the activity node.
    /// </summary>
    Guid Id { get; }
}
