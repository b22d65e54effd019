using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a job.
/// </summary>
public interface IWitJob : IWitJobBase, IWitOperator, ICloneable
{
    /// <summary>
    /// Updates the parameters in the job.
    /// </summary>
    /// <param name="parameters">The parameters to update.</param>
    void UpdateParameters(params object[] parameters);
}
