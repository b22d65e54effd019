namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents the processing strategy.
/// </summary>
public enum ProcessingStrategy
{
    /// <summary>
    /// Use a custom balancing algorithm to balance the load among the clients.
    /// </summary>
    Balanced,

    /// <summary>
    /// Use a queue to stock and organize pending processing.
    /// </summary>
    Queued
}
