using System;
using System.Threading.Tasks;
using ObneFen.Cloud.Data.Access;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Common.Proxy.Attributes;
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Cloud.Contracts
{
    /// <summary>
    /// Defines the API channel for client-initiated WitScript processing job submission and retrieval.
    /// This channel is available to API Keepers that want to submit processing jobs via the proxy.
    /// </summary>
    [ProxyTarget("ApiChannelProxy")]
    public interface IApiChannel
    {
        /// <summary>
        /// Submits a processing job for distribution to available Clients.
        /// Free mode runs eligible Clients in the service account scope; PredefinedGroups accepts empty input for defaults or a bounded immutable group selection.
        /// </summary>
        /// <param name="submission">The submission containing the script, variables, and optional tags.</param>
        /// <returns>Job information including the assigned job ID.</returns>
        Task<Result<ProcessingJobInfo>> SubmitAsync(WitJobSubmission submission);

        /// <summary>
        /// Gets the current status of a previously submitted job.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job.</param>
        /// <returns>The current job information including status.</returns>
        Task<Result<ProcessingJobInfo>> GetJobStatusAsync(Guid jobId);

        /// <summary>Returns execution scope choices visible to the current service or user, including default group ids.</summary>
        Task<Result<ExecutionScopeOptions>> GetExecutionScopeOptionsAsync();

        /// <summary>
        /// Returns public diagnostics explaining how a stored WitScript's required
        /// Controllers narrow the current execution scope. The request contains only
        /// the WitScript name; scope remains bound to the caller token or API call.
        /// </summary>
        Task<Result<ScriptExecutionCapacityDiagnostics>> GetScriptExecutionCapacityDiagnosticsAsync(string scriptName);

        /// <summary>
        /// Cancels a pending, scheduled, waiting, or processing job.
        /// </summary>
        /// <param name="jobId">The unique identifier of the job to cancel.</param>
        /// <returns>A result indicating success or an error message.</returns>
        Task<Result> CancelJobAsync(Guid jobId);

        /// <summary>
        /// Downloads and deserializes the 'result' variable from a completed job.
        /// </summary>
        /// <typeparam name="TResult">The expected type of the result variable.</typeparam>
        /// <param name="jobId">The unique identifier of the completed job.</param>
        /// <param name="resultVariable">The name of the result variable (default: "result").</param>
        /// <returns>The deserialized result value.</returns>
        Task<Result<TResult>> GetJobResultAsync<TResult>(Guid jobId, string resultVariable = "result");

        /// <summary>
        /// Gets jobs visible to the caller with optional filtering.
        /// </summary>
        /// <param name="page">Page number (1-based).</param>
        /// <param name="pageSize">Maximum jobs per page.</param>
        /// <param name="statusFilter">Optional status filter.</param>
        /// <param name="scriptNameFilter">Optional script name filter (partial match).</param>
        /// <returns>A page of visible job information.</returns>
        Task<Result<ProcessingJobInfoPage>> GetJobsAsync(int page, int pageSize,
            ProcessingJobStatus? statusFilter = null, string? scriptNameFilter = null);

        /// <summary>
        /// Downloads and deserializes any variable from a completed job.
        /// </summary>
        /// <typeparam name="TResult">The expected type of the variable.</typeparam>
        /// <param name="jobId">The unique identifier of the completed job.</param>
        /// <param name="variable">The variable name to retrieve.</param>
        Task<Result<TResult>> GetJobVariableAsync<TResult>(Guid jobId, string variable);

        /// <summary>
        /// Submits a job using a JSON document envelope for Job Documents.
        /// Use <see cref="ObneFen.Cloud.Documents.JobDocumentSerializer.CreateRequestDocument"/>
        /// to create the envelope from a <see cref="WitJobSubmission"/>.
        /// </summary>
        /// <param name="requestJson">The JSON document string.</param>
        /// <returns>Job information including the assigned job ID.</returns>
        Task<Result<ProcessingJobInfo>> SubmitJobDocumentAsync(string requestJson);

        /// <summary>
        /// Downloads and serializes a specific variable from a completed job as a
        /// JSON document. Local and inline document values are returned as
        /// document envelopes. Distributed blob values are returned as typed blob
        /// references.
        /// </summary>
        /// <param name="jobId">The unique identifier of the completed job.</param>
        /// <param name="variable">The variable name to retrieve.</param>
        /// <returns>The serialized JSON document string.</returns>
        Task<Result<string>> GetJobVariableDocumentAsync(Guid jobId, string variable);
    }
}
