using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Defines the options used when processing.
/// </summary>
public interface IWitProcessingOptions: ICloneable
{
    /// <summary>
    /// Gets or sets the maximum number of client used for processing the job.
    /// </summary>
    /// <remarks>Null means that we should use as much compatible client as possible.</remarks>
    int? MaxClients { get; }

    /// <summary>
    /// Gets or sets the processing strategy.
    /// </summary>
    ProcessingStrategy Strategy { get; }
    
    
    /// <summary>
    /// Gets or sets a value indicating whether activities can be processed in parallel on client.
    /// </summary>
    bool CanRunInParallelOnClient { get; }

}
