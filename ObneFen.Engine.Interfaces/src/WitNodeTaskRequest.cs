using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a unit of work sent from the controller to a node, bundling
/// the activity to run, the variable pool it operates on, and which of the
/// resulting variables should be returned, so that the per-item return
/// selection of the original <c>Process</c> call can be preserved while
/// still allowing several requests to travel in a single batched transport
/// round trip.
/// </summary>
public sealed class WitNodeTaskRequest
{
    /// <summary>
    /// Gets the activity to process on the node.
    /// </summary>
    public IWitActivity Activity { get; init; }

    /// <summary>
    /// Gets the variable pool the activity operates on.
    /// </summary>
    public IWitVariablesCollection Pool { get; init; }

    /// <summary>
    /// Gets the names of the variables the controller wants back once this
    /// request has been processed. Defaults to an empty list.
    /// </summary>
    public IReadOnlyList<string> ReturnVariables { get; init; } = System.Array.Empty<string>();
}
