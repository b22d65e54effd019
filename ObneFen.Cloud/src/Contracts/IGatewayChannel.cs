using System;
using System.Threading.Tasks;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Common.Proxy.Attributes;
using ObneFen.Engine.Data.Capabilities;
using ObneFen.Identity.Contracts.Shared.Results;

namespace ObneFen.Cloud.Contracts
{
    /// <summary>
    /// Defines the gateway channel of a compute client: registration, heartbeat and status reports
    /// from the client, and the node tasks the gateway pushes to it.
    /// </summary>
    [ProxyTarget("GatewayChannelProxy")]
    public interface IGatewayChannel
    {
        /// <summary>
        /// Raised by the gateway to hand a task to this client.
        /// </summary>
        event Action<NodeTaskDelivery> NodeTaskReceived;

        /// <summary>
        /// Raised by the gateway to hand a coordinated batch of tasks to this client.
        /// </summary>
        event Action<NodeTaskBatchDelivery> NodeTaskBatchReceived;

        /// <summary>
        /// Raised by the gateway to cancel a task this client is running; the argument is the task's
        /// <see cref="NodeTaskDelivery.JobId"/>, the key the engine runs and cancels it by.
        /// </summary>
        event Action<Guid> NodeCancelReceived;

        /// <summary>
        /// Registers a new client identity for this machine and binds this connection to it.
        /// </summary>
        /// <param name="machineId">Stable machine fingerprint.</param>
        /// <param name="name">Display name for the client.</param>
        /// <param name="capabilities">Hardware profile.</param>
        /// <param name="schedule">Schedule to install.</param>
        /// <returns>The issued client id and endpoint URL.</returns>
        Task<Result<RegistrationResponse>> RegisterAsync(string machineId, string name, WitCapabilities capabilities, ClientSchedule schedule);

        /// <summary>
        /// Binds this connection to the identity already registered for the machine.
        /// </summary>
        /// <param name="machineId">Stable machine fingerprint.</param>
        /// <param name="capabilities">Hardware profile.</param>
        /// <returns>The client id and endpoint URL; NotFound when the machine is unknown.</returns>
        Task<Result<RegistrationResponse>> ReconnectAsync(string machineId, WitCapabilities capabilities);

        /// <summary>
        /// Tells the gateway the client is alive.
        /// </summary>
        /// <param name="interval">Time until the next heartbeat.</param>
        /// <returns>The processing date the gateway resolved (UTC).</returns>
        Task<Result<DateTime>> HeartbeatAsync(TimeSpan interval);

        /// <summary>Reports a health snapshot.</summary>
        Task<Result> ReportHealth(ClientHealthSnapshot snapshot);

        /// <summary>Replaces the client's capabilities.</summary>
        Task<Result> UpdateCapabilities(WitCapabilities capabilities);

        /// <summary>Replaces the client's schedule.</summary>
        Task<Result> UpdateSchedule(ClientSchedule schedule);

        /// <summary>Drops the client's identity.</summary>
        Task<Result> Unregister();

        /// <summary>Lists the controllers available to the client.</summary>
        Task<Result<ControllerInfo[]>> GetAvailableControllersAsync();

        /// <summary>Reports the controllers the client has loaded.</summary>
        Task<Result> ReportLoadedControllers(ClientControllerInfo[] controllers);

        /// <summary>Reports benchmark results.</summary>
        Task<Result> ReportBenchmarkResults(ClientBenchmarkResult[] results);

        /// <summary>Reports the outcome of a delivered task.</summary>
        Task<Result> ReportNodeTaskCompleted(NodeTaskResult result);

        /// <summary>Reports the outcome of a delivered batch.</summary>
        Task<Result> ReportNodeTaskBatchCompleted(NodeTaskBatchResult result);

        /// <summary>Reports the progress of a delivered batch.</summary>
        Task<Result> ReportNodeTaskProgress(NodeTaskProgress progress);

        /// <summary>Reports the progress of one activity of a batch.</summary>
        Task<Result> ReportNodeActivityProgress(NodeActivityProgress progress);

        /// <summary>Downloads a controller archive.</summary>
        Task<Result<byte[]>> DownloadControllerAsync(Guid controllerId);
    }
}
