/*
 * Hands out one shared blob channel over a WebSocket gateway connection, created on first demand.
 * GetOrConnectAsync returns the cached channel while its client reports Connected; otherwise it
 * starts or reuses one in-flight ConnectAsync task, so concurrent callers share a single attempt.
 * The three connection fields are read and written only under _gate. DisposeClientAsync clears
 * them and disposes the client outside the lock.
 */
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Contracts;
using ObneFen.Communication.Client;
using ObneFen.Communication.Client.Reconnection;

namespace ObneFen.Cloud.Client.Communication;

sealed class BlobConnectionCoordinator
{
    private readonly TokenService _tokenService;
    private readonly Serilog.ILogger _logger;
    private readonly Func<string> _gatewayUrlAccessor;

    /// <summary>
    /// The pending or finished connect task; reused until it faults, is cancelled, or its client
    /// leaves the Connected state.
    /// </summary>
    private Task<IBlobChannel>? _connecting;
    private WitClient? _connectedClient;
    private IBlobChannel? _connectedService;
    private readonly object _gate = new();

    public BlobConnectionCoordinator(
        TokenService tokenService,
        Serilog.ILogger logger,
        Func<string> gatewayUrlAccessor)
    {
        _tokenService = tokenService;
        _logger = logger;
        _gatewayUrlAccessor = gatewayUrlAccessor;
    }

    public Task<IBlobChannel> GetOrConnectAsync()
    {
        lock (_gate)
        {
            if (_connectedService is not null
                && _connectedClient?.ConnectionState == ReconnectionState.Connected)
            {
                return Task.FromResult(_connectedService);
            }

            // A dropped client or a failed attempt is forgotten here so the next line starts a
            // fresh ConnectAsync.
            if ((_connectedClient is not null && _connectedClient.ConnectionState != ReconnectionState.Connected)
                || _connecting is { IsFaulted: true } or { IsCanceled: true })
            {
                _connectedClient = null;
                _connectedService = null;
                _connecting = null;
            }

            // Because ConnectAsync is async, a blank gateway URL or failed connect comes back as a
            // faulted task rather than a throw here; the next call sees IsFaulted and retries.
            return _connecting ??= ConnectAsync();
        }
    }

    public async Task DisposeClientAsync()
    {
        WitClient? client;

        // The fields are swapped out under the lock and the disposal awaited afterwards, since an
        // await cannot sit inside a lock.
        lock (_gate)
        {
            client = _connectedClient;
            _connectedClient = null;
            _connectedService = null;
            _connecting = null;
        }

        if (client is not null)
        {
            try { await client.DisposeAsync(); }
            catch (Exception e) { _logger.Warning(e, "Blob gateway client disposal failed"); }
        }
    }

    private async Task<IBlobChannel> ConnectAsync()
    {
        string gatewayUrl = _gatewayUrlAccessor();

        if (string.IsNullOrWhiteSpace(gatewayUrl))
        {
            throw new InvalidOperationException("Platform did not return a cloud storage gateway URL.");
        }

        // gateway_url may be supplied as http/https; the transport wants ws/wss.
        string operationsUrl = ToWebSocketUrl(gatewayUrl);

        WitClient client = WitClientBuilder.Build(options => options.DefaultServer("cloud-storage", server =>
        {
            server.Url(operationsUrl);
            server.Bearer(() => _tokenService.GetTokenAsync());
        }));

        if (!await client.ConnectAsync(TimeSpan.FromSeconds(30), CancellationToken.None))
        {
            // Clearing _connecting lets the next caller start a new attempt even before this task
            // is observed as faulted.
            lock (_gate) { _connecting = null; }

            // The failed client is disposed so its transport does not outlive the attempt.
            await client.DisposeAsync();

            throw new InvalidOperationException("Could not connect to the cloud storage " + gatewayUrl);
        }

        IBlobChannel service = client.GetService<IBlobChannel>(true);

        lock (_gate)
        {
            // _connecting keeps this completed task; later calls are answered from these cached
            // fields while the client stays Connected.
            _connectedClient = client;
            _connectedService = service;
        }

        return service;
    }

    /// <summary>The transport connects over WebSocket, so an http/https gateway URL is mapped to ws/wss.</summary>
    internal static string ToWebSocketUrl(string url)
    {
        if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return "wss://" + url[8..];
        }

        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            return "ws://" + url[7..];
        }

        return url;
    }
}
