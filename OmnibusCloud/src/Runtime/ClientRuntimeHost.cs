using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Threading;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Communication;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Controllers;
using ObneFen.Cloud.Client.Controllers.Readiness;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Cloud.Client.ViewModels.Schedule;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Controllers;
using ObneFen.Cloud.Data.Processing;
using ObneFen.Communication.Client.Reconnection;
using ObneFen.Engine;
using ObneFen.Engine.Interfaces;
using Serilog;

namespace ObneFen.Cloud.Client.Runtime;

/// <summary>
/// Runs the client: restores or starts the session, connects to the gateway (register or
/// reconnect), keeps heartbeat and health going, syncs and loads controllers, benchmarks them and
/// runs the tasks the gateway pushes, and reports all of it. Moves through
/// <see cref="ClientRuntimeHostState"/>; state events reach the UI thread when a UI runs.
/// </summary>
public sealed class ClientRuntimeHost
{
    private static readonly TimeSpan ConnectRetryInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan TransientRestoreRetryDelay = TimeSpan.FromSeconds(5);
    private const int TransientRestoreAttempts = 3;

    private readonly CloudClientSettings settings;
    private readonly ClientRuntimeSessionCoordinator sessionCoordinator;
    private readonly ConnectionService connection;
    private readonly ControllerSyncManager controllerSync;
    private readonly IMachineIdProvider machineIdProvider;
    private readonly ISystemInfoCollector systemInfoCollector;
    private readonly IDesktopSessionService desktopSession;
    private readonly IShellIntegrationService shellIntegration;
    private readonly PeriodicReportingCoordinator periodicReporting;
    private readonly UpdateCheckCoordinator updateCheckCoordinator;
    private readonly ConnectFailureUpdateCoordinator connectFailureUpdateCoordinator;
    private readonly ReconnectControllerRefreshPolicy refreshPolicy = new();
    private readonly string clientIdFilePath;
    private readonly ILogger logger;

    private readonly SemaphoreSlim lifecycleLock = new(1, 1);
    private readonly SemaphoreSlim controllerLock = new(1, 1);
    private readonly ConcurrentDictionary<Guid, NodeTaskDelivery> runningTasks = new();
    private readonly ConcurrentDictionary<Guid, ClientBenchmarkResult[]> benchmarkResults = new();
    private readonly ConcurrentDictionary<Guid, byte> runningBenchmarks = new();
    private readonly ConcurrentDictionary<Guid, byte> exhaustedBenchmarks = new();

    private CancellationTokenSource? runtimeCancellation;
    private ScheduledTask? controllerCheckTask;
    private ScheduledTask? connectRetryTask;
    private bool isRuntimeStarted;
    private bool isProcessingPaused;
    private Guid clientId;

    internal ClientRuntimeHost(
        ApplicationViewModel applicationViewModel,
        CloudClientSettings settings,
        ClientRuntimeSessionCoordinator sessionCoordinator,
        ConnectionService connection,
        ControllerSyncManager controllerSync,
        IMachineIdProvider machineIdProvider,
        ISystemInfoCollector systemInfoCollector,
        IHealthReporter healthReporter,
        IDesktopSessionService desktopSession,
        IShellIntegrationService shellIntegration,
        UpdateCheckCoordinator updateCheckCoordinator,
        ConnectFailureUpdateCoordinator connectFailureUpdateCoordinator,
        string clientIdFilePath,
        ILogger logger)
    {
        ApplicationViewModel = applicationViewModel;
        this.settings = settings;
        this.sessionCoordinator = sessionCoordinator;
        this.connection = connection;
        this.controllerSync = controllerSync;
        this.machineIdProvider = machineIdProvider;
        this.systemInfoCollector = systemInfoCollector;
        this.desktopSession = desktopSession;
        this.shellIntegration = shellIntegration;
        this.updateCheckCoordinator = updateCheckCoordinator;
        this.connectFailureUpdateCoordinator = connectFailureUpdateCoordinator;
        this.clientIdFilePath = clientIdFilePath;
        this.logger = logger;

        periodicReporting = new PeriodicReportingCoordinator(connection, healthReporter, settings, logger, () => clientId);

        connection.ConnectionStateChanged += OnConnectionStateChanged;
        connection.NodeTaskReceived += OnNodeTaskReceived;
        connection.NodeTaskBatchReceived += OnNodeTaskBatchReceived;
        connection.NodeCancelReceived += OnNodeCancelReceived;
        connectFailureUpdateCoordinator.UpdateInstallLaunched += update => UpdateInstallLaunched?.Invoke(update);

        if (WitEngineNode.Instance is WitEngineNode engineNode)
            engineNode.ActivityProgress += OnActivityProgress;
    }

    #region Events

    /// <summary>Raised on every state change (on the UI thread when a UI runs).</summary>
    public event Action<ClientRuntimeHostState>? StateChanged;

    /// <summary>Raised when the gateway connection state changes.</summary>
    public event Action<ReconnectionState>? ConnectionStateChanged;

    /// <summary>Raised when the client status (offline, online, processing, ...) changes.</summary>
    public event Action<ClientStatus>? ClientStatusChanged;

    /// <summary>Raised once a downloaded client update's installer has been launched.</summary>
    public event Action<DownloadedUpdate>? UpdateInstallLaunched;

    /// <summary>Raised when an updated controller should be loaded into a fresh process.</summary>
    public event Action? RestartRequested;

    /// <summary>Raised with fresh readiness rows whenever controllers or benchmarks change.</summary>
    public event Action<IReadOnlyList<ClientControllerReadinessSnapshot>>? ControllerReadinessChanged;

    #endregion

    #region Properties

    /// <summary>The application's view-model root (settings, logger, windows' view models).</summary>
    public ApplicationViewModel ApplicationViewModel { get; }

    public ClientRuntimeHostState State { get; private set; } = ClientRuntimeHostState.Created;

    public string StateText => State switch
    {
        ClientRuntimeHostState.Created => "Not started",
        ClientRuntimeHostState.RestoringSession => "Restoring session",
        ClientRuntimeHostState.AuthenticationRequired => "Sign-in required",
        ClientRuntimeHostState.InteractiveLoginInProgress => "Signing in",
        ClientRuntimeHostState.AuthenticatedReady => "Signed in",
        ClientRuntimeHostState.StartingRuntime => "Starting",
        ClientRuntimeHostState.Active => "Active",
        ClientRuntimeHostState.Stopping => "Stopping",
        ClientRuntimeHostState.Stopped => "Stopped",
        ClientRuntimeHostState.Faulted => "Faulted",
        _ => State.ToString()
    };

    public ReconnectionState ConnectionState { get; private set; } = ReconnectionState.Disconnected;

    public string ConnectionStateText => ConnectionState switch
    {
        ReconnectionState.Disconnected => "Disconnected",
        ReconnectionState.Connecting => "Connecting",
        ReconnectionState.Connected => "Connected",
        ReconnectionState.Reconnecting => "Reconnecting",
        ReconnectionState.AwaitingRetry => "Waiting to reconnect",
        ReconnectionState.Failed => "Connection failed",
        _ => ConnectionState.ToString()
    };

    public ClientStatus ClientStatus { get; private set; } = ClientStatus.Offline;

    public string ClientStatusText => ClientStatus switch
    {
        ClientStatus.Offline => "Offline",
        ClientStatus.Online => "Online",
        ClientStatus.Inactive => "Outside the schedule",
        ClientStatus.Paused => "Paused",
        ClientStatus.Processing => "Processing",
        _ => ClientStatus.ToString()
    };

    /// <summary>The last failure worth showing; empty when there is none.</summary>
    public string LastFailureText { get; private set; } = string.Empty;

    /// <summary>True once a client update's installer runs; the process should then exit.</summary>
    public bool IsUpdateInstallPending => connectFailureUpdateCoordinator.IsUpdateInstallPending;

    public bool CanShowDesktopShell => desktopSession.CanShowDesktopShell;

    public bool CanUseTrayIcon => shellIntegration.CanUseTrayIcon;

    /// <summary>True while the user has paused processing from the tray.</summary>
    public bool IsProcessingPaused => isProcessingPaused;

    #endregion

    #region Session

    /// <summary>
    /// Restores the stored session and starts the runtime; without a usable session the host stops
    /// at <see cref="ClientRuntimeHostState.AuthenticationRequired"/>. A transient restore failure
    /// is retried a few times first.
    /// </summary>
    public async Task<ClientRuntimeStartupResult> StartInitialSessionAsync(CancellationToken cancellationToken)
    {
        SetState(ClientRuntimeHostState.RestoringSession);

        SessionRestoreResult restore = SessionRestoreResult.NoSession;
        for (int attempt = 1; attempt <= TransientRestoreAttempts; attempt++)
        {
            restore = await sessionCoordinator.TryRestoreSessionDetailedAsync();
            if (restore != SessionRestoreResult.TransientFailure || attempt == TransientRestoreAttempts)
                break;

            logger.Warning("Session restore failed transiently (attempt {Attempt}); retrying", attempt);
            await Task.Delay(TransientRestoreRetryDelay, cancellationToken);
        }

        if (restore != SessionRestoreResult.Restored)
        {
            LastFailureText = restore switch
            {
                SessionRestoreResult.Invalid => "The stored session is no longer valid. Please sign in again.",
                SessionRestoreResult.TransientFailure => "The sign-in service could not be reached.",
                _ => string.Empty
            };
            SetState(ClientRuntimeHostState.AuthenticationRequired);
            return ClientRuntimeStartupResult.AuthenticationRequired;
        }

        SetState(ClientRuntimeHostState.AuthenticatedReady);
        await StartRuntimeAsync(cancellationToken);
        return ClientRuntimeStartupResult.Started;
    }

    /// <summary>
    /// Signs in through the browser with the given addresses, then starts the runtime.
    /// </summary>
    public async Task<ClientInteractiveSessionResult> StartInteractiveSessionAsync(string serverUrl, string identityUrl)
    {
        sessionCoordinator.ApplyInteractiveConnectionSettings(serverUrl, identityUrl);
        SetState(ClientRuntimeHostState.InteractiveLoginInProgress);

        bool loggedIn;
        try
        {
            loggedIn = await sessionCoordinator.LoginAsync();
        }
        catch (Exception exception)
        {
            logger.Error(exception, "Interactive sign-in failed");
            loggedIn = false;
        }

        if (!loggedIn)
        {
            LastFailureText = sessionCoordinator.LastAuthenticationFailureText ?? "Sign-in was not completed.";
            SetState(ClientRuntimeHostState.AuthenticationRequired);
            return ClientInteractiveSessionResult.AuthenticationNotCompleted;
        }

        LastFailureText = string.Empty;
        SetState(ClientRuntimeHostState.AuthenticatedReady);
        await StartRuntimeAsync(CancellationToken.None);
        return ClientInteractiveSessionResult.Started;
    }

    /// <summary>
    /// Stops the runtime, clears the stored session and asks for a new sign-in.
    /// </summary>
    public async Task LogoutAsync()
    {
        await StopRuntimeIfStartedAsync();
        sessionCoordinator.ClearSession();
        SetState(ClientRuntimeHostState.AuthenticationRequired);
    }

    #endregion

    #region Runtime

    private async Task StartRuntimeAsync(CancellationToken cancellationToken)
    {
        await lifecycleLock.WaitAsync(cancellationToken);
        try
        {
            if (isRuntimeStarted)
                return;

            SetState(ClientRuntimeHostState.StartingRuntime);
            runtimeCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            isRuntimeStarted = true;
        }
        finally
        {
            lifecycleLock.Release();
        }

        if (await TryConnectAsync(runtimeCancellation.Token))
            return;

        // A client update launched because of the failure ends the run instead of retrying.
        if (IsUpdateInstallPending)
            throw new InvalidOperationException("The gateway could not be reached; a client update is being installed.");

        // The retry connects with the runtime's token, not the retry task's own, which stopping
        // the retry cancels.
        CancellationToken runtimeToken = runtimeCancellation.Token;
        connectRetryTask = new ScheduledTask("ConnectRetry", async _ =>
        {
            if (await TryConnectAsync(runtimeToken))
                connectRetryTask?.Stop();
        }, ConnectRetryInterval, logger);
        connectRetryTask.Start(runtimeCancellation.Token);
    }

    /// <summary>
    /// Registers (first run) or reconnects (known identity) and starts the periodic work.
    /// Returns false after a failure, which leaves the host <see cref="ClientRuntimeHostState.Faulted"/>.
    /// </summary>
    private async Task<bool> TryConnectAsync(CancellationToken cancellationToken)
    {
        try
        {
            string gatewayUrl = settings.ServerUrl ?? string.Empty;
            if (string.IsNullOrWhiteSpace(gatewayUrl))
                throw new InvalidOperationException("No server URL is configured.");

            string machineId = await machineIdProvider.GetMachineIdAsync();
            var capabilities = await systemInfoCollector.CollectAsync();

            ClientRuntimeStartMode startMode = ReadStoredClientId() is null ? ClientRuntimeStartMode.Register : ClientRuntimeStartMode.Reconnect;
            RegistrationResponse? response = null;

            if (startMode == ClientRuntimeStartMode.Reconnect)
                response = await connection.ReconnectAsync(gatewayUrl, machineId, capabilities, cancellationToken);

            // An identity the gateway no longer knows is registered anew.
            if (response is null)
            {
                startMode = ClientRuntimeStartMode.Register;
                string name = string.IsNullOrWhiteSpace(settings.ClientName) ? Environment.MachineName : settings.ClientName;
                response = await connection.RegisterAsync(gatewayUrl, machineId, name, capabilities, LoadSchedule(), cancellationToken);
            }

            if (response is null)
                throw new InvalidOperationException("The gateway rejected the client registration.");

            clientId = response.ClientId;
            WriteStoredClientId(clientId);
            logger.Information("Connected to the gateway ({Mode}) as client {ClientId}", startMode, clientId);

            LastFailureText = string.Empty;
            UpdateConnectionState(connection.ConnectionState == ReconnectionState.Disconnected ? ReconnectionState.Connected : connection.ConnectionState);
            periodicReporting.Start(cancellationToken);
            updateCheckCoordinator.Start(cancellationToken);

            controllerCheckTask = new ScheduledTask("ControllerCheck", _ => SyncControllersAsync(),
                TimeSpan.FromMinutes(Math.Max(1, settings.ControllerCheckIntervalMinutes)), logger, () => connection.IsConnected);
            controllerCheckTask.Start(cancellationToken);

            SetState(ClientRuntimeHostState.Active);
            UpdateClientStatus();

            // The first sync runs in the background so the host is Active at once.
            _ = Task.Run(() => SyncControllersAsync(), CancellationToken.None);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.Error(exception, "Connecting to the gateway failed");
            LastFailureText = $"Connecting to the gateway failed: {exception.Message}";
            SetState(ClientRuntimeHostState.Faulted);
            await connectFailureUpdateCoordinator.TryUpdateAsync("connect-failed", CancellationToken.None);
            return false;
        }
    }

    /// <summary>
    /// Stops everything the runtime started and disconnects; does nothing when it never started.
    /// </summary>
    public async Task StopRuntimeIfStartedAsync()
    {
        await lifecycleLock.WaitAsync();
        try
        {
            if (!isRuntimeStarted)
                return;

            // A runtime that never got connected stays Faulted after the stop, so the run ends as failed.
            bool wasFaulted = State == ClientRuntimeHostState.Faulted;
            SetState(ClientRuntimeHostState.Stopping);
            isRuntimeStarted = false;

            runtimeCancellation?.Cancel();
            connectRetryTask?.Stop();
            controllerCheckTask?.Stop();
            periodicReporting.Stop();
            updateCheckCoordinator.Stop();

            foreach (Guid taskId in runningTasks.Keys)
                WitEngineNode.Instance.Cancel(taskId);

            try
            {
                await connection.DisconnectAsync();
            }
            catch (Exception exception)
            {
                logger.Warning(exception, "Disconnecting from the gateway failed");
            }

            controllerSync.UnloadAll();
            runtimeCancellation?.Dispose();
            runtimeCancellation = null;

            UpdateConnectionState(ReconnectionState.Disconnected);
            SetState(wasFaulted ? ClientRuntimeHostState.Faulted : ClientRuntimeHostState.Stopped);
            UpdateClientStatus();
        }
        finally
        {
            lifecycleLock.Release();
        }
    }

    /// <summary>
    /// Pauses or resumes processing: the client stays connected, pushed tasks are refused while paused.
    /// </summary>
    public void SetProcessingPaused(bool paused)
    {
        isProcessingPaused = paused;
        UpdateClientStatus();
        RaiseControllerReadinessChanged();
    }

    #endregion

    #region Controllers

    /// <summary>
    /// The controllers' readiness rows as they stand now.
    /// </summary>
    public IReadOnlyList<ClientControllerReadinessSnapshot> GetControllerReadinessSnapshot()
    {
        IReadOnlyList<InstalledControllerRecord> installed = controllerSync.InstalledControllers;
        var activities = GetActivitiesByController(installed);
        bool processingAllowed = IsProcessingAllowedNow();

        return ClientControllerReadinessModelBuilder.Build(
            installed,
            controllerSync.WaitingForDownloadControllers,
            activities,
            new Dictionary<Guid, ClientBenchmarkResult[]>(benchmarkResults),
            benchmarkResults.Keys.ToDictionary(id => id, _ => ClientControllerBenchmarkSource.Fresh),
            runningBenchmarks.Keys.ToHashSet(),
            processingAllowed,
            processingAllowed,
            DateTime.UtcNow,
            controllerSync.ControllerLoadErrors,
            exhaustedBenchmarks.Keys.ToHashSet());
    }

    /// <summary>
    /// Syncs the controllers with the gateway's catalogue now.
    /// </summary>
    public Task CheckControllersNowAsync() => SyncControllersAsync(waitForRunningSync: true);

    /// <summary>
    /// Benchmarks every activity of one loaded controller and reports the results.
    /// </summary>
    public async Task RunBenchmarkForControllerAsync(Guid controllerId)
    {
        InstalledControllerRecord? record = controllerSync.InstalledControllers.FirstOrDefault(c => c.ControllerId == controllerId);
        if (record is null)
            return;

        ClientBenchmarkResult[] results = await RunBenchmarksAsync(record);
        if (results.Length > 0)
            await ReportBenchmarksAsync(results);
    }

    /// <summary>
    /// Benchmarks every loaded controller and reports the results.
    /// </summary>
    public async Task RunBenchmarkNowAsync()
    {
        var all = new List<ClientBenchmarkResult>();
        foreach (InstalledControllerRecord record in controllerSync.InstalledControllers)
            all.AddRange(await RunBenchmarksAsync(record));

        if (all.Count > 0)
            await ReportBenchmarksAsync(all.ToArray());
    }

    /// <summary>
    /// Gets the catalogue, installs/updates/removes controllers, reloads the engine when anything
    /// changed, reports the loaded set and benchmarks controllers that have no results yet.
    /// Automatic syncs are skipped while one runs; a requested one waits for it and then runs.
    /// </summary>
    private async Task SyncControllersAsync(bool waitForRunningSync = false)
    {
        if (!await controllerLock.WaitAsync(waitForRunningSync ? Timeout.Infinite : 0))
            return;

        try
        {
            if (!connection.IsConnected)
                return;

            ControllerInfo[] available = await connection.GetAvailableControllersAsync();
            Dictionary<Guid, string> versionsBefore = controllerSync.InstalledControllers.ToDictionary(c => c.ControllerId, c => c.Version);

            bool changed = await controllerSync.SyncAsync(available, isDownloadAllowed: true);
            if (changed || !controllerSync.IsLoaded)
            {
                controllerSync.LoadAll();

                // Drop results of controllers that are gone or changed version.
                foreach (Guid id in benchmarkResults.Keys)
                {
                    InstalledControllerRecord? record = controllerSync.InstalledControllers.FirstOrDefault(c => c.ControllerId == id);
                    if (record is null || benchmarkResults[id].Any(r => r.ControllerVersion != record.Version))
                        benchmarkResults.TryRemove(id, out _);
                }

                bool updatedLoaded = controllerSync.InstalledControllers.Any(c =>
                    versionsBefore.TryGetValue(c.ControllerId, out string? before) && before != c.Version);
                if (updatedLoaded)
                    RestartRequested?.Invoke();
            }

            IReadOnlyList<InstalledControllerRecord> installed = controllerSync.InstalledControllers;
            var loadedInfo = controllerSync.GetLoadedControllerInfo(WitEngineNode.Instance.ActivitiesByPlugin);
            await connection.ReportLoadedControllersAsync(loadedInfo);
            RaiseControllerReadinessChanged();

            if (!IsProcessingAllowedNow())
                return;

            var fresh = new List<ClientBenchmarkResult>();
            foreach (InstalledControllerRecord record in installed)
            {
                if (loadedInfo.Any(i => i.ControllerId == record.ControllerId && i.HasBenchmarkableActivities)
                    && !benchmarkResults.ContainsKey(record.ControllerId)
                    && !exhaustedBenchmarks.ContainsKey(record.ControllerId))
                {
                    fresh.AddRange(await RunBenchmarksAsync(record));
                }
            }

            if (fresh.Count > 0)
                await ReportBenchmarksAsync(fresh.ToArray());
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Controller sync failed");
            LastFailureText = $"Controller sync failed: {exception.Message}";
        }
        finally
        {
            controllerLock.Release();
        }
    }

    private async Task<ClientBenchmarkResult[]> RunBenchmarksAsync(InstalledControllerRecord record)
    {
        if (!WitEngineNode.Instance.ActivitiesByPlugin.TryGetValue(Path.GetFileName(record.DirectoryPath), out IReadOnlyList<string>? activities)
            || activities.Count == 0)
        {
            return [];
        }

        runningBenchmarks[record.ControllerId] = 0;
        RaiseControllerReadinessChanged();
        var results = new List<ClientBenchmarkResult>();
        try
        {
            foreach (string activity in activities)
            {
                IWitBenchmarkResult result = await WitEngineNode.Instance.RunBenchmark(activity);
                results.Add(new ClientBenchmarkResult
                {
                    ClientId = clientId,
                    ControllerId = record.ControllerId,
                    ControllerVersion = record.Version,
                    ControllerArchiveBlobId = record.ArchiveBlobId,
                    ActivityName = activity,
                    Rate = result.Rate,
                    Unit = result.Unit,
                    Elapsed = result.Elapsed,
                    Iterations = result.Iterations,
                    DatasetId = result.DatasetId,
                    RunAtUtc = DateTime.UtcNow
                });
                logger.Information("Benchmark {Activity}: {Rate} {Unit} over {Iterations} iterations", activity, result.Rate, result.Unit, result.Iterations);
            }

            benchmarkResults[record.ControllerId] = results.ToArray();
            exhaustedBenchmarks.TryRemove(record.ControllerId, out _);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Benchmark of controller {Name} failed", record.Name);
            exhaustedBenchmarks[record.ControllerId] = 0;
            results.Clear();
        }
        finally
        {
            runningBenchmarks.TryRemove(record.ControllerId, out _);
            RaiseControllerReadinessChanged();
        }

        return results.ToArray();
    }

    private async Task ReportBenchmarksAsync(ClientBenchmarkResult[] results)
    {
        try
        {
            await connection.ReportBenchmarkResultsAsync(results);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Reporting benchmark results failed");
        }
    }

    /// <summary>
    /// The engine's activity map keyed by controller id instead of folder name.
    /// </summary>
    private IReadOnlyDictionary<Guid, IReadOnlyList<string>> GetActivitiesByController(IReadOnlyList<InstalledControllerRecord> installed)
    {
        var result = new Dictionary<Guid, IReadOnlyList<string>>();
        if (!controllerSync.IsLoaded)
            return result;

        IReadOnlyDictionary<string, IReadOnlyList<string>> byFolder = WitEngineNode.Instance.ActivitiesByPlugin;
        foreach (InstalledControllerRecord record in installed)
        {
            if (byFolder.TryGetValue(Path.GetFileName(record.DirectoryPath), out IReadOnlyList<string>? activities))
                result[record.ControllerId] = activities;
        }

        return result;
    }

    private void RaiseControllerReadinessChanged()
    {
        if (ControllerReadinessChanged is null)
            return;

        IReadOnlyList<ClientControllerReadinessSnapshot> snapshot;
        try
        {
            snapshot = GetControllerReadinessSnapshot();
        }
        catch (Exception exception)
        {
            logger.Debug(exception, "Readiness snapshot failed");
            return;
        }

        Raise(ControllerReadinessChanged, snapshot);
    }

    #endregion

    #region Tasks

    private void OnNodeTaskReceived(NodeTaskDelivery delivery)
    {
        _ = RunNodeTaskAsync(delivery);
    }

    /// <summary>
    /// Runs a batch (in parallel when the gateway allows it), reports the progress after each task
    /// and the batch result at the end.
    /// </summary>
    private async void OnNodeTaskBatchReceived(NodeTaskBatchDelivery batch)
    {
        int completed = 0;

        async Task<NodeTaskResult> RunAndReportProgressAsync(NodeTaskDelivery delivery)
        {
            NodeTaskResult result = await ProcessNodeTaskAsync(delivery);
            await connection.ReportNodeTaskProgressAsync(new NodeTaskProgress
            {
                BatchId = batch.BatchId,
                JobId = batch.JobId,
                CompletedTasks = Interlocked.Increment(ref completed),
                TotalTasks = batch.Tasks.Length
            });
            return result;
        }

        try
        {
            NodeTaskResult[] results;
            if (batch.CanRunInParallelOnClient)
            {
                results = await Task.WhenAll(batch.Tasks.Select(RunAndReportProgressAsync));
            }
            else
            {
                var sequential = new List<NodeTaskResult>(batch.Tasks.Length);
                foreach (NodeTaskDelivery delivery in batch.Tasks)
                    sequential.Add(await RunAndReportProgressAsync(delivery));
                results = sequential.ToArray();
            }

            await connection.ReportNodeTaskBatchCompletedAsync(new NodeTaskBatchResult
            {
                BatchId = batch.BatchId,
                JobId = batch.JobId,
                Results = results
            });
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Batch {BatchId} could not be reported", batch.BatchId);
        }
    }

    /// <summary>
    /// Cancels the running task with that id; an id naming a job cancels that job's running tasks.
    /// </summary>
    private void OnNodeCancelReceived(Guid id)
    {
        foreach (NodeTaskDelivery delivery in runningTasks.Values.Where(d => d.TaskId == id || d.JobId == id))
        {
            logger.Information("Cancelling task {TaskId} on the gateway's request", delivery.TaskId);
            WitEngineNode.Instance.Cancel(delivery.TaskId);
        }
    }

    private async Task RunNodeTaskAsync(NodeTaskDelivery delivery)
    {
        NodeTaskResult result = await ProcessNodeTaskAsync(delivery);

        try
        {
            await connection.ReportNodeTaskCompletedAsync(result);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Reporting task {TaskId} failed", delivery.TaskId);
        }
    }

    /// <summary>
    /// Runs one delivered task through the engine; the engine job id is the task id, so a cancel
    /// for the task reaches it. Never throws: every failure becomes an unsuccessful result.
    /// </summary>
    private async Task<NodeTaskResult> ProcessNodeTaskAsync(NodeTaskDelivery delivery)
    {
        DateTime started = DateTime.UtcNow;
        var result = new NodeTaskResult
        {
            TaskId = delivery.TaskId,
            JobId = delivery.JobId,
            ExecutionStartedAtUtc = started
        };

        if (!IsProcessingAllowedNow())
        {
            result.Success = false;
            result.ErrorMessage = isProcessingPaused ? "Processing is paused on this client." : "Processing is not allowed by the client's schedule now.";
            result.ExecutionCompletedAtUtc = DateTime.UtcNow;
            return result;
        }

        runningTasks[delivery.TaskId] = delivery;
        UpdateClientStatus();
        try
        {
            var (status, variables) = await WitEngineNode.Instance.Process(delivery.TaskId, delivery.Activity, delivery.Pool, delivery.ReturnVariables);
            result.Success = status.Result == WitProcessingResult.Completed;
            result.ErrorMessage = result.Success ? null : string.IsNullOrEmpty(status.Message) ? status.Result.ToString() : status.Message;
            result.ReturnedValues = variables.ToArray();
            logger.Information("Task {TaskId} of job {JobId} ended: {Result}", delivery.TaskId, delivery.JobId, status.Result);
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Task {TaskId} failed", delivery.TaskId);
            result.Success = false;
            result.ErrorMessage = exception.Message;
        }
        finally
        {
            runningTasks.TryRemove(delivery.TaskId, out _);
            UpdateClientStatus();
        }

        result.ExecutionCompletedAtUtc = DateTime.UtcNow;
        return result;
    }

    private void OnActivityProgress(Guid jobId, double progress, string stage)
    {
        if (!runningTasks.TryGetValue(jobId, out NodeTaskDelivery? delivery))
            return;

        _ = connection.ReportNodeActivityProgressAsync(new NodeActivityProgress
        {
            BatchId = delivery.BatchId,
            JobId = delivery.JobId,
            Progress = progress,
            Stage = stage
        });
    }

    #endregion

    #region State

    /// <summary>
    /// Processing runs unless the user paused it or the schedule excludes the present moment.
    /// </summary>
    private bool IsProcessingAllowedNow() => !isProcessingPaused && LoadSchedule().AllowsProcessingAt(DateTime.Now);

    /// <summary>
    /// The schedule from the <c>ScheduleData</c> setting (the JSON array of its time windows, as the
    /// settings window writes it); blank or unreadable means no restriction.
    /// </summary>
    private ClientSchedule LoadSchedule() => ClientScheduleData.Read(settings.ScheduleData);

    private void OnConnectionStateChanged(ReconnectionState state)
    {
        UpdateConnectionState(state);

        if (refreshPolicy.ShouldRefreshOn(state))
            _ = Task.Run(() => SyncControllersAsync());

        if (state == ReconnectionState.Failed)
        {
            LastFailureText = "The gateway refused the connection.";
            _ = connectFailureUpdateCoordinator.TryUpdateAsync("reconnect-failed", CancellationToken.None);
        }
    }

    private void UpdateConnectionState(ReconnectionState state)
    {
        if (ConnectionState == state)
            return;

        ConnectionState = state;
        Raise(ConnectionStateChanged, state);
        UpdateClientStatus();
    }

    private void UpdateClientStatus()
    {
        ClientStatus status;
        if (State != ClientRuntimeHostState.Active || ConnectionState != ReconnectionState.Connected)
            status = ClientStatus.Offline;
        else if (!runningTasks.IsEmpty)
            status = ClientStatus.Processing;
        else if (isProcessingPaused)
            status = ClientStatus.Paused;
        else if (!IsProcessingAllowedNow())
            status = ClientStatus.Inactive;
        else
            status = ClientStatus.Online;

        if (status == ClientStatus)
            return;

        ClientStatus = status;
        Raise(ClientStatusChanged, status);
    }

    private void SetState(ClientRuntimeHostState state)
    {
        if (State == state)
            return;

        logger.Information("Runtime state {Old} -> {New}", State, state);
        State = state;
        UpdateClientStatus();
        Raise(StateChanged, state);
    }

    /// <summary>
    /// Invokes the handlers on the UI thread when a UI runs, else on the calling thread.
    /// </summary>
    private void Raise<T>(Action<T>? handler, T value)
    {
        if (handler is null)
            return;

        if (Application.Current is not null && !Dispatcher.UIThread.CheckAccess())
            Dispatcher.UIThread.Post(() => handler(value));
        else
            handler(value);
    }

    private Guid? ReadStoredClientId()
    {
        try
        {
            return File.Exists(clientIdFilePath) && Guid.TryParse(File.ReadAllText(clientIdFilePath).Trim(), out Guid id) ? id : null;
        }
        catch
        {
            return null;
        }
    }

    private void WriteStoredClientId(Guid id)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(clientIdFilePath)!);
            File.WriteAllText(clientIdFilePath, id.ToString("D"));
        }
        catch (Exception exception)
        {
            logger.Warning(exception, "Could not store the client id");
        }
    }

    #endregion
}
