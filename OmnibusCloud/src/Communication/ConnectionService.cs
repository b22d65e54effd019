using Serilog;

using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Contracts;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Cloud.Data.Processing;

using ObneFen.Identity.Contracts.Shared.Results;

using ObneFen.Communication.Client.Reconnection;

using ObneFen.Engine.Data.Capabilities;

using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Services;

namespace ObneFen.Cloud.Client.Communication;

/// <summary>
/// Wraps the gateway connection and the blob-transfer channel behind a single
/// client-application-facing API. Two independent connection lifecycles coexist
/// here — the cloud control channel (heartbeat / task / node coordination), which
/// reports <see cref="ConnectionStateChanged"/>, and the blob-transfer channel,
/// which is fully opaque to the application.
/// </summary>
/// <remarks>
/// The two lifecycles are split internally into a
/// <see cref="CloudConnectionCoordinator"/> and a <see cref="BlobConnectionCoordinator"/>.
/// This type is the minimal, public-API-preserving façade over both.
/// </remarks>
internal class ConnectionService
{
    private readonly ILogger _logger;
    private readonly CloudConnectionCoordinator _cloudCoordinator;
    private readonly BlobConnectionCoordinator _blobCoordinator;
    // Consecutive segment reports that failed to deliver. Resets on any
    // successful send.
    private int _consecutiveReportFailures;
    // Set once segment reports have failed too many times in a row; further
    // segment reports are skipped from then on.
    private int _segmentReportingDisabled;
    private BlobTransferActivityTracker? _transferActivityTracker;

    public ConnectionService(TokenService tokenService, ILogger logger)
    {
        _logger = logger;
        _cloudCoordinator = new CloudConnectionCoordinator(tokenService, logger);
        // The blob channel reuses the gateway URL the gateway coordinator reports.
        _blobCoordinator = new BlobConnectionCoordinator(tokenService, logger, () => _cloudCoordinator.GatewayUrl);
    }

    #region Events

    /// <summary>Fires after each successful gateway connection or transparent reconnect.</summary>
    public event Action? Connected
    {
        add => _cloudCoordinator.Connected += value;
        remove => _cloudCoordinator.Connected -= value;
    }

    /// <summary>Fires after the gateway connection drops.</summary>
    public event Action? Disconnected
    {
        add => _cloudCoordinator.Disconnected += value;
        remove => _cloudCoordinator.Disconnected -= value;
    }

    /// <summary>Fires whenever the gateway reconnection state changes.</summary>
    public event Action<ReconnectionState>? ConnectionStateChanged
    {
        add => _cloudCoordinator.ConnectionStateChanged += value;
        remove => _cloudCoordinator.ConnectionStateChanged -= value;
    }

    /// <summary>Fires when the gateway delivers a task for this client to execute.</summary>
    public event Action<NodeTaskDelivery>? NodeTaskReceived
    {
        add => _cloudCoordinator.NodeTaskReceived += value;
        remove => _cloudCoordinator.NodeTaskReceived -= value;
    }

    /// <summary>Fires when the gateway delivers a coordinated batch of tasks for this client.</summary>
    public event Action<NodeTaskBatchDelivery>? NodeTaskBatchReceived
    {
        add => _cloudCoordinator.NodeTaskBatchReceived += value;
        remove => _cloudCoordinator.NodeTaskBatchReceived -= value;
    }

    /// <summary>Fires when the gateway tells this client to cancel a task it is executing.</summary>
    public event Action<Guid>? NodeCancelReceived
    {
        add => _cloudCoordinator.NodeCancelReceived += value;
        remove => _cloudCoordinator.NodeCancelReceived -= value;
    }

    #endregion

    /// <summary>
    /// Gets or sets the tracker driving the activity progress segments.
    /// </summary>
    internal BlobTransferActivityTracker? TransferActivityTracker
    {
        get => _transferActivityTracker;
        set => _transferActivityTracker = value;
    }

    /// <summary>Gets whether the gateway channel is currently connected.</summary>
    public virtual bool IsConnected => _cloudCoordinator.IsConnected;

    /// <summary>Gets the current gateway reconnection state.</summary>
    public ReconnectionState ConnectionState => _cloudCoordinator.ConnectionState;

    #region Connection

    /// <summary>
    /// Connects and registers a fresh client identity, persisting the resulting
    /// token. Used on first launch or after the identity was wiped.
    /// </summary>
    /// <param name="gatewayUrl">Gateway WebSocket URL.</param>
    /// <param name="machineId">Stable machine fingerprint.</param>
    /// <param name="name">Display name for this client.</param>
    /// <param name="capabilities">Hardware profile.</param>
    /// <param name="schedule">Schedule to install on first registration (or <c>null</c> for default).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The issued identity, or <c>null</c> when the gateway rejected the request.</returns>
    public Task<RegistrationResponse?> RegisterAsync(
        string gatewayUrl,
        string machineId,
        string name,
        WitCapabilities capabilities,
        ClientSchedule schedule,
        CancellationToken cancellationToken)
    {
        return _cloudCoordinator.RegisterAsync(gatewayUrl, machineId, name, capabilities, schedule, cancellationToken);
    }

    /// <summary>
    /// Reconnects using the cached token via the gateway's reconnect endpoint.
    /// Use after a process restart when a credential already exists locally.
    /// </summary>
    /// <param name="gatewayUrl">Gateway WebSocket URL.</param>
    /// <param name="machineId">Stable machine fingerprint (bound into the JWT).</param>
    /// <param name="capabilities">Hardware profile.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The reissued identity, or <c>null</c> when reconnection failed.</returns>
    public async Task<RegistrationResponse?> ReconnectAsync(
        string gatewayUrl,
        string machineId,
        WitCapabilities capabilities,
        CancellationToken cancellationToken)
    {
        // The gateway URL may change on reconnect, so the blob channel is dropped
        // and rebuilt lazily against the URL the gateway coordinator now reports.
        RegistrationResponse? response = await _cloudCoordinator.ReconnectAsync(gatewayUrl, machineId, capabilities, cancellationToken);
        await _blobCoordinator.DisposeClientAsync();

        return response;
    }

    /// <summary>Stops the gateway reconnection loop without closing the session.</summary>
    public virtual Task StopReconnectionAsync() => _cloudCoordinator.StopReconnectionAsync();

    /// <summary>Closes both the gateway channel and the blob-transfer channel.</summary>
    public virtual async Task DisconnectAsync()
    {
        await _cloudCoordinator.DisconnectAsync();
        await _blobCoordinator.DisposeClientAsync();
    }

    #endregion

    #region Gateway operations

    /// <summary>
    /// Issues a single gateway heartbeat and returns the processing date the
    /// gateway resolved for that response. See
    /// <see cref="CloudConnectionCoordinator.SendHeartbeatAsync"/>.
    /// </summary>
    public async Task<DateTime> SendHeartbeatAsync(TimeSpan? responseTimeout = null)
    {
        return await _cloudCoordinator.SendHeartbeatAsync(responseTimeout);
    }

    #endregion

    #region Blob channel

    /// <summary>
    /// Returns the active blob-transfer channel client, lazily building one when
    /// needed — see <see cref="BlobConnectionCoordinator.GetOrConnectAsync"/>.
    /// </summary>
    public Task<IBlobChannel> GetBlobChannelAsync() => _blobCoordinator.GetOrConnectAsync();

    #endregion

    #region Gateway commands

    /// <summary>
    /// Pushes a full health snapshot unconditionally.
    /// </summary>
    public async Task SendHealthAsync(ClientHealthSnapshot snapshot)
    {
        Result result = await _cloudCoordinator.EnsureChannel().ReportHealth(snapshot);

        if (!result.IsSuccess)
        {
            _logger.Warning("Health report rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Sends a fresh capability snapshot to the gateway for the current authenticated identity.
    /// </summary>
    public async Task UpdateCapabilitiesAsync(WitCapabilities capabilities)
    {
        Result result = await _cloudCoordinator.EnsureChannel().UpdateCapabilities(capabilities);

        if (!result.IsSuccess)
        {
            _logger.Warning("Capability update rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Replaces the client's per-day schedule on the gateway, stamping the local
    /// UTC offset so the gateway resolves weekdays and boundaries in local time.
    /// </summary>
    public virtual async Task UpdateScheduleAsync(ClientSchedule schedule)
    {
        Result result = await _cloudCoordinator.EnsureChannel().UpdateSchedule(schedule.WithLocalUtcOffset());

        if (!result.IsSuccess)
        {
            _logger.Warning("Schedule update rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Requests the gateway to drop this client's identity.
    /// </summary>
    public virtual async Task UnregisterAsync()
    {
        Result result = await _cloudCoordinator.EnsureChannel().Unregister();

        if (!result.IsSuccess)
        {
            _logger.Warning("Unregister rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Retrieves the gateway catalog of active controllers. Returns an empty
    /// array when the request fails.
    /// </summary>
    public async Task<ControllerInfo[]> GetAvailableControllersAsync()
    {
        Result<ControllerInfo[]> result = await _cloudCoordinator.EnsureChannel().GetAvailableControllersAsync();

        if (!result.IsSuccess)
        {
            _logger.Warning("GetAvailableControllers failed: {Error}", result.ErrorMessage);
            return [];
        }

        return result.Data ?? [];
    }

    /// <summary>
    /// Publishes the client's locally-loaded controller set. Failures are logged
    /// only, mirroring the other one-way client-to-gateway reports
    /// (<see cref="UpdateScheduleAsync"/>).
    /// </summary>
    public async Task ReportLoadedControllersAsync(ClientControllerInfo[] controllers)
    {
        Result result = await _cloudCoordinator.EnsureChannel().ReportLoadedControllers(controllers);

        if (!result.IsSuccess)
        {
            _logger.Warning("ReportLoadedControllers rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Pushes benchmark results to the gateway. A rejection is logged only,
    /// mirroring the other one-way client-to-gateway reports.
    /// </summary>
    public async Task ReportBenchmarkResultsAsync(ClientBenchmarkResult[] results)
    {
        Result result = await _cloudCoordinator.EnsureChannel().ReportBenchmarkResults(results);

        if (!result.IsSuccess)
        {
            _logger.Warning("ReportBenchmarkResults rejected: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Reports the outcome of a task delivered through <see cref="NodeTaskReceived"/>.
    /// </summary>
    /// <returns><c>true</c> when the gateway acknowledges; <c>false</c> otherwise.</returns>
    public async Task<bool> ReportNodeTaskCompletedAsync(NodeTaskResult result)
    {
        Result ack = await _cloudCoordinator.EnsureChannel().ReportNodeTaskCompleted(result);

        if (!ack.IsSuccess)
        {
            _logger.Warning("NodeTaskCompleted report rejected for task {TaskId}: {Error}", result.TaskId, ack.ErrorMessage);
        }

        return ack.IsSuccess;
    }

    /// <summary>
    /// Reports the outcome of a batch delivered through <see cref="NodeTaskBatchReceived"/>.
    /// </summary>
    /// <returns><c>true</c> when the gateway acknowledges; <c>false</c> otherwise.</returns>
    public async Task<bool> ReportNodeTaskBatchCompletedAsync(NodeTaskBatchResult result)
    {
        Result ack = await _cloudCoordinator.EnsureChannel().ReportNodeTaskBatchCompleted(result);

        if (!ack.IsSuccess)
        {
            _logger.Warning("NodeTaskBatchCompleted report rejected for batch {BatchId}: {Error}", result.BatchId, ack.ErrorMessage);
        }

        return ack.IsSuccess;
    }

    /// <summary>
    /// Fires a one-way progress update for a task delivered through
    /// <see cref="NodeTaskReceived"/>. Failures are swallowed because streamed
    /// progress is informational — the final result remains the source of
    /// truth.
    /// </summary>
    public async Task ReportNodeTaskProgressAsync(NodeTaskProgress progress)
    {
        try
        {
            await _cloudCoordinator.EnsureChannel().ReportNodeTaskProgress(progress);
        }
        catch (Exception ex)
        {
            _logger.Debug("ReportNodeTaskProgress threw for batch {BatchId}: {Error}", progress.BatchId, ex.Message);
        }
    }

    /// <summary>
    /// Fires a one-way activity progress segment. Delivery failures are counted;
    /// after three consecutive failures segment reporting is disabled and
    /// further calls return without sending.
    /// </summary>
    public async Task ReportNodeActivityProgressAsync(NodeActivityProgress progress)
    {
        if (Interlocked.CompareExchange(ref _segmentReportingDisabled, 0, 0) != 0)
        {
            return;
        }

        try
        {
            await _cloudCoordinator.EnsureChannel().ReportNodeActivityProgress(progress);
            Interlocked.Exchange(ref _consecutiveReportFailures, 0);
        }
        catch (Exception ex)
        {
            int consecutiveFailures = Interlocked.Increment(ref _consecutiveReportFailures);

            if (consecutiveFailures >= 3)
            {
                Interlocked.Exchange(ref _segmentReportingDisabled, 1);
                _logger.Information(
                    "Segment reporting disabled — gateway unreachable on a segment-only channel after {Failures} consecutive attempts ({Error})",
                    consecutiveFailures, ex.Message);
            }
            else
            {
                _logger.Debug("ReportNodeActivityProgress failed for batch {BatchId}: {Error}", progress.BatchId, ex.Message);
            }
        }
    }

    /// <summary>
    /// Pulls a controller's bytes through the control WebSocket.
    /// Used by the <see cref="Services.ControllerDownloader"/>'s primary path.
    /// </summary>
    /// <returns>The controller bytes, or <c>null</c> on failure.</returns>
    public async Task<byte[]?> DownloadControllerAsync(Guid controllerId)
    {
        Result<byte[]> result = await _cloudCoordinator.EnsureChannel().DownloadControllerAsync(controllerId);

        if (!result.IsSuccess)
        {
            _logger.Warning("DownloadController {ControllerId} failed: {Error}", controllerId, result.ErrorMessage);
            return null;
        }

        return result.Data;
    }

    #endregion
}
