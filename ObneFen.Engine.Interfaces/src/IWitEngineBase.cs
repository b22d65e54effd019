using System;
using System.Threading.Tasks;

namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Represents the basic interface for an engine.
    /// </summary>
    public interface IWitEngineBase
    {
        /// <summary>
        /// Schedule the processing of a job.
        /// </summary>
        /// <param name="job">The job to process.</param>
        /// <returns>The processing task.</returns>
        IWitProcessingTask ScheduleProcessing(IWitJob job);

        /// <summary>
        /// Schedules a job and waits for its completion using an engine-managed start path.
        /// </summary>
        /// <param name="job">The job to process.</param>
        /// <param name="parameters">The parameters of the job.</param>
        /// <returns>The processing status.</returns>
        Task<IWitProcessingStatus> ScheduleAndWaitAsync(IWitJob job, params object[] parameters);

        /// <summary>
        /// Compiles a job.
        /// </summary>
        /// <param name="script">The job to compile.</param>
        /// <returns>The compiled job.</returns>
        IWitJob Compile(string script);

        /// <summary>
        /// Gets the Id of the engine.
        /// </summary>
        Guid Id { get; }
    }
}
