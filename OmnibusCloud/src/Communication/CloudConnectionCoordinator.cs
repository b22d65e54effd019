using Serilog;

using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Contracts;
using ObneFen.Cloud.Data.Client;
using ObneFen.Cloud.Data.Processing;

using ObneFen.Identity.Contracts.Shared.Results;

using ObneFen.Communication.Client;
using ObneFen.Communication.Client.Reconnection;

using ObneFen.Engine.Data.Capabilities;
using ObneFen.Engine.Data.Serialization;

using ObneFen.Cloud.Client.Configuration;

namespace ObneFen.Cloud.Client.Communication;

/// <summary>
/// Owns the cloud control connection: the gateway <see cref="WitClient"/> (bearer token from
/// <see cref="TokenService"/>) and the <see cref="IGatewayChannel"/> proxy over it. Registers or
/// reconnects the client identity, re-raises the tasks the gateway pushes, and maps the client's
/// own reconnection to <see cref="ConnectionStateChanged"/>, <see cref="Connected"/> and
/// <see cref="Disconnected"/>. After a transparent reconnect the connection is bound to the
/// identity again before <see cref="Connected"/> fires.
/// </summary>
internal sealed class CloudConnectionCoordinator
{
    private static readonly TimeSpan CONNECT_TIMEOUT = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan DEFAULT_HEARTBEAT_TIMEOUT = TimeSpan.FromSeconds(30);

    private readonly TokenService _tokenService;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _connectLock = new(1, 1);

    private WitClient? _client;
    private IGatewayChannel? _channel;
    private string _gatewayUrl = string.Empty;
    // Identity used to bind the connection again after a transparent reconnect.
    private string? _machineId;
    private WitCapabilities? _capabilities;
    private bool _bound;

    public CloudConnectionCoordinator(TokenService tokenService, ILogger logger)
    {
        _tokenService = tokenService;
        _logger = logger;
        // Delivered pools, activities and returned variables are interface-typed.
        SerializationCore.EnsureRegistered();
    }

    /// <summary>Fires after each successful registration, reconnect or transparent reconnect.</summary>
    public event Action? Connected;

    /// <summary>Fires after the connection drops or is closed.</summary>
    public event Action? Disconnected;

    /// <summary>Fires whenever the gateway client's reconnection state changes.</summary>
    public event Action<ReconnectionState>? ConnectionStateChanged;

    /// <summary>Fires when the gateway pushes a task.</summary>
    public event Action<NodeTaskDelivery>? NodeTaskReceived;

    /// <summary>Fires when the gateway pushes a batch of tasks.</summary>
    public event Action<NodeTaskBatchDelivery>? NodeTaskBatchReceived;

    /// <summary>Fires when the gateway cancels a task (argument: its job id).</summary>
    public event Action<Guid>? NodeCancelReceived;

    /// <summary>
    /// The endpoint the gateway associated with this client (used for the storage channel too),
    /// or the URL last connected to when the gateway named none.
    /// </summary>
    public string GatewayUrl => _gatewayUrl;

    /// <summary>Gets whether the gateway channel is connected and bound to an identity.</summary>
    public bool IsConnected => _bound && _channel is not null && _client?.ConnectionState == ReconnectionState.Connected;

    /// <summary>Gets the gateway client's reconnection state.</summary>
    public ReconnectionState ConnectionState => _client?.ConnectionState ?? ReconnectionState.Disconnected;

    /// <summary>Connects and registers a fresh identity; null when unreachable or rejected.</summary>
    public Task<RegistrationResponse?> RegisterAsync(
        string gatewayUrl,
        string machineId,
        string name,
        WitCapabilities capabilities,
        ClientSchedule schedule,
        CancellationToken cancellationToken)
    {
        return ConnectAndBindAsync(gatewayUrl, machineId, capabilities, cancellationToken,
            channel => channel.RegisterAsync(machineId, name, capabilities, schedule?.WithLocalUtcOffset()!), "Registration");
    }

    /// <summary>Connects and binds to the identity registered for the machine; null when that fails.</summary>
    public Task<RegistrationResponse?> ReconnectAsync(
        string gatewayUrl,
        string machineId,
        WitCapabilities capabilities,
        CancellationToken cancellationToken)
    {
        return ConnectAndBindAsync(gatewayUrl, machineId, capabilities, cancellationToken,
            channel => channel.ReconnectAsync(machineId, capabilities), "Reconnect");
    }

    /// <summary>Stops the client's reconnection loop; the connection stays as it is.</summary>
    public Task StopReconnectionAsync() => _client?.StopReconnectionAsync() ?? Task.CompletedTask;

    /// <summary>Closes the gateway connection.</summary>
    public async Task DisconnectAsync()
    {
        await _connectLock.WaitAsync();

        try
        {
            await CloseClientAsync();
        }
        finally
        {
            _connectLock.Release();
        }
    }

    /// <summary>
    /// Sends one heartbeat and returns the processing date the gateway resolved. The timeout is
    /// both the interval announced to the gateway and the time allowed for its answer.
    /// </summary>
    /// <exception cref="TimeoutException">The gateway did not answer in time.</exception>
    public async Task<DateTime> SendHeartbeatAsync(TimeSpan? responseTimeout)
    {
        TimeSpan timeout = responseTimeout ?? DEFAULT_HEARTBEAT_TIMEOUT;
        Result<DateTime> result = await EnsureChannel().HeartbeatAsync(timeout).WaitAsync(timeout);

        if (!result.IsSuccess)
        {
            throw new InvalidOperationException("Heartbeat rejected: " + result.ErrorMessage);
        }

        return result.Data;
    }

    /// <summary>Returns the live gateway channel; throws when not connected.</summary>
    public IGatewayChannel EnsureChannel()
    {
        IGatewayChannel? channel = _channel;

        if (channel is null || !IsConnected)
        {
            throw new InvalidOperationException("The gateway channel is not connected.");
        }

        return channel;
    }

    private async Task<RegistrationResponse?> ConnectAndBindAsync(
        string gatewayUrl,
        string machineId,
        WitCapabilities capabilities,
        CancellationToken cancellationToken,
        Func<IGatewayChannel, Task<Result<RegistrationResponse>>> bind,
        string operation)
    {
        await _connectLock.WaitAsync(cancellationToken);

        try
        {
            await CloseClientAsync();

            WitClient client = WitClientBuilder.Build(options => options.DefaultServer("cloud-gateway", server =>
            {
                server.Url(BlobConnectionCoordinator.ToWebSocketUrl(gatewayUrl));
                server.Bearer(() => _tokenService.GetTokenAsync());
            }));

            if (!await client.ConnectAsync(CONNECT_TIMEOUT, cancellationToken))
            {
                await client.DisposeAsync();
                _logger.Warning("{Operation} failed: could not connect to the gateway {Url}", operation, gatewayUrl);
                return null;
            }

            IGatewayChannel channel = client.GetService<IGatewayChannel>(true);
            Result<RegistrationResponse> result = await bind(channel);

            if (!result.IsSuccess || result.Data is null)
            {
                await client.DisposeAsync();
                _logger.Warning("{Operation} rejected by the gateway: {Error}", operation, result.ErrorMessage);
                return null;
            }

            channel.NodeTaskReceived += delivery => NodeTaskReceived?.Invoke(delivery);
            channel.NodeTaskBatchReceived += delivery => NodeTaskBatchReceived?.Invoke(delivery);
            channel.NodeCancelReceived += jobId => NodeCancelReceived?.Invoke(jobId);
            client.ConnectionStateChanged += state => OnClientStateChanged(client, state);

            _client = client;
            _channel = channel;
            _machineId = machineId;
            _capabilities = capabilities;
            _gatewayUrl = string.IsNullOrWhiteSpace(result.Data.EndpointUrl) ? gatewayUrl : result.Data.EndpointUrl;
            _bound = true;

            _logger.Information("{Operation} succeeded: client {ClientId} at {Url}", operation, result.Data.ClientId, _gatewayUrl);
            ConnectionStateChanged?.Invoke(ReconnectionState.Connected);
            Connected?.Invoke();
            return result.Data;
        }
        finally
        {
            _connectLock.Release();
        }
    }

    private void OnClientStateChanged(WitClient client, ReconnectionState state)
    {
        if (!ReferenceEquals(client, _client))
        {
            return;
        }

        if (state == ReconnectionState.Connected)
        {
            // The new socket is not yet bound to the identity: bind it before reporting.
            _ = RebindAsync(client);
            return;
        }

        bool wasBound = _bound;
        _bound = false;
        ConnectionStateChanged?.Invoke(state);

        if (wasBound)
        {
            Disconnected?.Invoke();
        }
    }

    private async Task RebindAsync(WitClient client)
    {
        try
        {
            Result<RegistrationResponse> result = await _channel!.ReconnectAsync(_machineId!, _capabilities!);

            if (!result.IsSuccess)
            {
                _logger.Warning("Gateway refused to bind the reconnected channel: {Error}", result.ErrorMessage);
                return;
            }

            if (!ReferenceEquals(client, _client))
            {
                return;
            }

            _bound = true;
            _logger.Information("Gateway connection restored");
            ConnectionStateChanged?.Invoke(ReconnectionState.Connected);
            Connected?.Invoke();
        }
        catch (Exception e)
        {
            // The connection dropped again; the client's next reconnection retries.
            _logger.Debug(e, "Binding the reconnected gateway channel failed");
        }
    }

    private async Task CloseClientAsync()
    {
        WitClient? client = _client;
        bool wasBound = _bound;

        _client = null;
        _channel = null;
        _bound = false;

        if (client is null)
        {
            return;
        }

        try { await client.DisposeAsync(); }
        catch (Exception e) { _logger.Warning(e, "Gateway client disposal failed"); }

        ConnectionStateChanged?.Invoke(ReconnectionState.Disconnected);

        if (wasBound)
        {
            Disconnected?.Invoke();
        }
    }
}
