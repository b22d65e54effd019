namespace ObneFen.Communication.Client
{
    using ObneFen.Common.Proxy.Interfaces;
    using ObneFen.Common.Proxy.Utils;
    using ObneFen.Communication.Client.Reconnection;
    using ObneFen.Communication.Interfaces;
    using ObneFen.Communication.Messages;
    using MemoryPack;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.WebSockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Communication client over one WebSocket: sends calls, receives their results and the events
    /// the server pushes, and reconnects by itself after the connection drops.
    /// </summary>
    public sealed class WitClient : IClient, IAsyncDisposable
    {
        #region FIELDS

        /// <summary>Delays between reconnection attempts; the last one repeats.</summary>
        private static readonly TimeSpan[] RECONNECT_DELAYS =
        {
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(30),
        };

        /// <summary>Time allowed for each reconnection attempt.</summary>
        private static readonly TimeSpan RECONNECT_TIMEOUT = TimeSpan.FromSeconds(30);

        private readonly WitClientOptions _options;
        private readonly ConcurrentDictionary<long, PendingCall> _pending = new();
        private readonly Dictionary<string, List<Delegate>> _handlers = new();
        private readonly SemaphoreSlim _sendLock = new(1, 1);
        private readonly CancellationTokenSource _lifetime = new();
        private readonly object _gate = new();
        private readonly CancellationTokenSource _reconnection = new();
        private ClientWebSocket? _socket;
        private long _nextId;
        private bool _disposed;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of WitClient; see <see cref="WitClientBuilder"/>.
        /// </summary>
        internal WitClient(WitClientOptions options)
        {
            _options = options;
        }

        #endregion

        #region PROPERTIES

        /// <summary>Gets the name of the server the client talks to.</summary>
        public string Name => _options.ServerName;

        /// <summary>Gets the state of the connection.</summary>
        public ReconnectionState ConnectionState { get; private set; } = ReconnectionState.Disconnected;

        #endregion

        #region EVENTS

        /// <summary>Raised whenever <see cref="ConnectionState"/> changes.</summary>
        public event Action<ReconnectionState>? ConnectionStateChanged;

        #endregion

        #region METHODS

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <param name="timeout">
        /// Time allowed for the connection to open.
        /// </param>
        /// <param name="cancellationToken">
        /// Cancels the attempt.
        /// </param>
        /// <returns>
        /// True when connected; false when the server could not be reached or refused the client.
        /// </returns>
        public async Task<bool> ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            SetState(ReconnectionState.Connecting);

            (bool connected, _) = await TryOpenAsync(timeout, cancellationToken);
            SetState(connected ? ReconnectionState.Connected : ReconnectionState.Disconnected);
            return connected;
        }

        /// <summary>
        /// Stops reconnecting, now and after later drops; a dropped client then stays disconnected.
        /// </summary>
        public Task StopReconnectionAsync()
        {
            lock (_gate)
            {
                _reconnection.Cancel();
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<object> InvokeAsync(Type contract, bool strongAssemblyMatch, IProxyInvocation invocation)
        {
            Type[] parameterTypes = invocation.ParametersTypes
                .Select((typeString, i) => typeString.ToType() ?? invocation.Parameters[i]?.GetType() ?? typeof(object))
                .ToArray();

            string? resultTypeString = invocation.ReturnsTaskWithResult ? invocation.TaskResultType
                : invocation.HasReturnValue ? invocation.ReturnType
                : null;

            Type? resultType = resultTypeString?.ToType();

            WitMessage request = new WitMessage
            {
                Kind = WitMessageKind.Request,
                Id = Interlocked.Increment(ref _nextId),
                Contract = contract?.TypeString(),
                ContractAssembly = strongAssemblyMatch ? contract?.Assembly.FullName : null,
                Member = invocation.MethodName,
                ParametersTypes = invocation.ParametersTypes,
                GenericArguments = invocation.GenericArguments,
                Parameters = WitMessageUtils.PackValues(invocation.Parameters, parameterTypes),
            };

            return SendRequestAsync(request, resultType);
        }

        /// <inheritdoc />
        public void AddEventHandler(Type contract, string eventName, Delegate handler)
        {
            lock (_handlers)
            {
                string key = EventKey(contract.TypeString(), eventName);

                if (!_handlers.TryGetValue(key, out List<Delegate>? list))
                {
                    _handlers[key] = list = new List<Delegate>();
                }

                list.Add(handler);
            }
        }

        /// <inheritdoc />
        public void RemoveEventHandler(Type contract, string eventName, Delegate handler)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(EventKey(contract.TypeString(), eventName), out List<Delegate>? list))
                {
                    list.Remove(handler);
                }
            }
        }

        /// <summary>
        /// Closes the connection, stops reconnecting and fails the calls still waiting.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            ClientWebSocket? socket;

            lock (_gate)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                socket = _socket;
                _socket = null;
                _reconnection.Cancel();
                _lifetime.Cancel();
            }

            if (socket != null)
            {
                try
                {
                    using CancellationTokenSource closeTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, closeTimeout.Token);
                }
                catch
                {
                    // The socket may already be gone; it is disposed below either way.
                }

                socket.Dispose();
            }

            FailPending(new ObjectDisposedException(nameof(WitClient)));
            SetState(ReconnectionState.Disconnected);
        }

        /// <summary>
        /// Opens a socket with a fresh bearer token and starts reading from it.
        /// </summary>
        /// <returns>
        /// Whether it opened, and whether the server refused the credentials.
        /// </returns>
        private async Task<(bool Connected, bool Refused)> TryOpenAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            ClientWebSocket socket = new ClientWebSocket();
            socket.Options.CollectHttpResponseDetails = true;

            using CancellationTokenSource attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);
            attempt.CancelAfter(timeout);

            try
            {
                string? token = _options.Server.TokenFactory == null ? null : await _options.Server.TokenFactory();

                if (!string.IsNullOrEmpty(token))
                {
                    socket.Options.SetRequestHeader("Authorization", "Bearer " + token);
                }

                await socket.ConnectAsync(new Uri(_options.Server.Address), attempt.Token);
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                bool refused = socket.HttpStatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden;
                socket.Dispose();
                return (false, refused);
            }

            lock (_gate)
            {
                if (_disposed)
                {
                    socket.Dispose();
                    return (false, false);
                }

                _socket = socket;
            }

            _ = Task.Run(() => ReceiveLoopAsync(socket));
            return (true, false);
        }

        /// <summary>
        /// Sends a request and waits for its response.
        /// </summary>
        private async Task<object> SendRequestAsync(WitMessage request, Type? resultType)
        {
            ClientWebSocket? socket = _socket;

            if (socket == null || ConnectionState != ReconnectionState.Connected)
            {
                throw new WebSocketException(WebSocketError.InvalidState, $"Not connected to {Name}");
            }

            PendingCall call = new PendingCall(resultType);
            _pending[request.Id] = call;

            try
            {
                await SendAsync(socket, request);
            }
            catch
            {
                _pending.TryRemove(request.Id, out _);
                throw;
            }

            return await call.Completion.Task;
        }

        /// <summary>
        /// Writes one frame; frames are written one at a time.
        /// </summary>
        private async Task SendAsync(ClientWebSocket socket, WitMessage message)
        {
            byte[] data = message.ToBytes();
            await _sendLock.WaitAsync(_lifetime.Token);

            try
            {
                await socket.SendAsync(data, WebSocketMessageType.Binary, true, _lifetime.Token);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Reads frames until the socket closes, then starts reconnecting unless the client is disposed.
        /// </summary>
        private async Task ReceiveLoopAsync(ClientWebSocket socket)
        {
            byte[] buffer = new byte[64 * 1024];

            try
            {
                while (socket.State == WebSocketState.Open
                    && await socket.ReceiveMessageAsync(buffer, _lifetime.Token) is { } message)
                {
                    Dispatch(message);
                }
            }
            catch
            {
                // A read error counts as a drop, handled below.
            }
            finally
            {
                OnDropped(socket);
            }
        }

        /// <summary>
        /// Completes the call a response answers, or raises the event a push carries.
        /// </summary>
        private void Dispatch(WitMessage message)
        {
            switch (message.Kind)
            {
                case WitMessageKind.Response when _pending.TryRemove(message.Id, out PendingCall? call):
                    try
                    {
                        object? result = call.ResultType == null || message.Result == null
                            ? null
                            : MemoryPackSerializer.Deserialize(call.ResultType, message.Result);
                        call.Completion.TrySetResult(result!);
                    }
                    catch (Exception e)
                    {
                        call.Completion.TrySetException(e);
                    }
                    break;

                case WitMessageKind.Fault when _pending.TryRemove(message.Id, out PendingCall? call):
                    call.Completion.TrySetException(new InvalidOperationException($"{Name}: {message.Member} failed on the server: {message.Error}"));
                    break;

                case WitMessageKind.Event:
                    RaiseEvent(message);
                    break;
            }
        }

        /// <summary>
        /// Invokes the handlers kept for a pushed event with its deserialized arguments.
        /// </summary>
        private void RaiseEvent(WitMessage message)
        {
            Delegate[] handlers;

            lock (_handlers)
            {
                if (!_handlers.TryGetValue(EventKey(message.Contract, message.Member), out List<Delegate>? list) || list.Count == 0)
                {
                    return;
                }

                handlers = list.ToArray();
            }

            object?[] arguments;

            try
            {
                // The handler's delegate type gives the declared argument types.
                Type[] types = handlers[0].GetType().GetMethod("Invoke")!.GetParameters().Select(p => p.ParameterType).ToArray();
                arguments = WitMessageUtils.UnpackValues(message.Parameters, types);
            }
            catch
            {
                // A push that cannot be read (for example its types are not loaded here) is dropped.
                return;
            }

            foreach (Delegate handler in handlers)
            {
                try
                {
                    handler.DynamicInvoke(arguments);
                }
                catch
                {
                    // One failing handler does not keep the others from the event.
                }
            }
        }

        /// <summary>
        /// Fails the waiting calls of a dropped socket and starts reconnecting.
        /// </summary>
        private void OnDropped(ClientWebSocket socket)
        {
            lock (_gate)
            {
                if (_disposed || !ReferenceEquals(_socket, socket))
                {
                    return;
                }

                _socket = null;
            }

            socket.Dispose();
            FailPending(new WebSocketException(WebSocketError.ConnectionClosedPrematurely, $"Connection to {Name} lost"));
            _ = Task.Run(ReconnectLoopAsync);
        }

        /// <summary>
        /// Tries to reconnect with growing delays until it succeeds, the server refuses the
        /// credentials, reconnection is stopped or the client is disposed.
        /// </summary>
        private async Task ReconnectLoopAsync()
        {
            CancellationToken stop = _reconnection.Token;

            for (int attempt = 0; !stop.IsCancellationRequested; attempt++)
            {
                SetState(ReconnectionState.Reconnecting);
                (bool connected, bool refused) = await TryOpenAsync(RECONNECT_TIMEOUT, CancellationToken.None);

                if (connected)
                {
                    SetState(ReconnectionState.Connected);
                    return;
                }

                if (refused)
                {
                    SetState(ReconnectionState.Failed);
                    return;
                }

                SetState(ReconnectionState.AwaitingRetry);

                try
                {
                    await Task.Delay(RECONNECT_DELAYS[Math.Min(attempt, RECONNECT_DELAYS.Length - 1)], stop);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }

            if (!_disposed)
            {
                SetState(ReconnectionState.Disconnected);
            }
        }

        /// <summary>
        /// Fails every call still waiting for a response.
        /// </summary>
        private void FailPending(Exception error)
        {
            foreach (long id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out PendingCall? call))
                {
                    call.Completion.TrySetException(error);
                }
            }
        }

        /// <summary>
        /// Sets the state and reports a change.
        /// </summary>
        private void SetState(ReconnectionState state)
        {
            if (ConnectionState == state)
            {
                return;
            }

            ConnectionState = state;
            ConnectionStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Key of an event's handler list.
        /// </summary>
        private static string EventKey(string? contract, string? eventName) => contract + "|" + eventName;

        #endregion

        #region NESTED TYPES

        /// <summary>
        /// A call waiting for its response.
        /// </summary>
        private sealed class PendingCall
        {
            public PendingCall(Type? resultType)
            {
                ResultType = resultType;
            }

            public Type? ResultType { get; }

            public TaskCompletionSource<object> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        #endregion
    }
}
