namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a job factory.
/// </summary>
public interface IWitJobFactory
{
    /// <summary>
    /// Creates a job.
    /// </summary>
    /// <param name="name">The name of the job.</param>
    /// <param name="parameters">The parameters to bind into the created job.</param>
    /// <returns>An instance of the created job.</returns>
    IWitJob CreateJob(string name, params IWitVariable[] parameters);
}
