using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the basic interface for activity node.
/// </summary>
public interface IWitEngineActivityNode
{
    /// <summary>
    /// Gets the Id of the node.
    /// </summary>
    Guid NodeId { get; }

    /// <summary>
    /// Gets the benchmark result on this node.
    /// </summary>
    IWitBenchmarkResult BenchmarkResult { get; }
}
