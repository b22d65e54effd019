// CloudStandIn gateway part: one client WebSocket connection. Reads the calls the client's proxies send
// (ObneFen.Communication WitMessage frames), runs them on the stand-in's channel implementations and
// writes the results back; pushes contract events to the client. Not the real gateway.
using System.Net.WebSockets;
using System.Reflection;
using MemoryPack;
using ObneFen.Cloud.Contracts;
using ObneFen.Common.Proxy.Utils;
using ObneFen.Communication.Messages;

namespace CloudStandIn;

/// <summary>Serves the gateway channel and the blob channel on one WebSocket.</summary>
public sealed class GatewaySession
{
    private readonly WebSocket _socket;
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly Dictionary<Type, object> _services;

    public GatewaySession(WebSocket socket, GatewayState state, GatewayCatalog catalog, GatewayBlobStore blobs, string endpointUrl)
    {
        _socket = socket;
        Gateway = new GatewayChannelService(this, state, catalog, endpointUrl);
        _services = new Dictionary<Type, object>
        {
            [typeof(IGatewayChannel)] = Gateway,
            [typeof(IBlobChannel)] = new GatewayBlobChannelService(blobs),
        };
    }

    public GatewayChannelService Gateway { get; }

    public bool IsOpen => _socket.State == WebSocketState.Open;

    /// <summary>Answers calls one after another until the client closes the socket.</summary>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        var buffer = new byte[64 * 1024];

        try
        {
            while (_socket.State == WebSocketState.Open)
            {
                if (await _socket.ReceiveMessageAsync(buffer, cancellationToken) is not { } request)
                {
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return;
                }

                if (request.Kind == WitMessageKind.Request)
                {
                    await SendAsync(await AnswerAsync(request));
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or IOException)
        {
            // The client went away.
        }
        finally
        {
            Gateway.OnClosed();
        }
    }

    /// <summary>Pushes a contract event to the client.</summary>
    public Task PushAsync<T>(string eventName, T argument) => SendAsync(new WitMessage
    {
        Kind = WitMessageKind.Event,
        Contract = typeof(IGatewayChannel).TypeString(),
        Member = eventName,
        ParametersTypes = [typeof(T).TypeString()],
        Parameters = [MemoryPackSerializer.Serialize(argument)],
    });

    /// <summary>Closes the socket without the closing handshake, as a dropped network would.</summary>
    public void Abort() => _socket.Abort();

    /// <summary>Runs one call: contract and method found by the type strings the client sent.</summary>
    private async Task<WitMessage> AnswerAsync(WitMessage request)
    {
        try
        {
            var contract = _services.Keys.FirstOrDefault(c => c.TypeString() == request.Contract)
                ?? throw new InvalidOperationException($"Contract {request.Contract} is not served here");

            if (request.ContractAssembly != null && request.ContractAssembly != contract.Assembly.FullName)
            {
                throw new InvalidOperationException($"Contract assembly {request.ContractAssembly} does not match {contract.Assembly.FullName}");
            }

            var parameterTypes = request.ParametersTypes ?? [];
            var method = contract.GetMethods().FirstOrDefault(m => m.Name == request.Member
                    && m.GetParameters().Select(p => p.ParameterType.TypeString()).SequenceEqual(parameterTypes))
                ?? throw new MissingMethodException(contract.Name, request.Member);

            var arguments = WitMessageUtils.UnpackValues(request.Parameters, method.GetParameters().Select(p => p.ParameterType).ToArray());
            var returned = method.Invoke(_services[contract], arguments);
            var resultType = method.ReturnType;

            if (returned is Task task)
            {
                await task;
                returned = resultType.IsGenericType ? resultType.GetProperty(nameof(Task<object>.Result))!.GetValue(task) : null;
                resultType = resultType.IsGenericType ? resultType.GetGenericArguments()[0] : typeof(void);
            }

            return new WitMessage
            {
                Kind = WitMessageKind.Response,
                Id = request.Id,
                Member = request.Member,
                Result = resultType == typeof(void) ? null : MemoryPackSerializer.Serialize(resultType, returned),
            };
        }
        catch (Exception e)
        {
            var error = e is TargetInvocationException { InnerException: not null } ? e.InnerException! : e;
            return new WitMessage { Kind = WitMessageKind.Fault, Id = request.Id, Member = request.Member, Error = error.Message };
        }
    }

    private async Task SendAsync(WitMessage message)
    {
        var data = message.ToBytes();
        await _sendLock.WaitAsync();

        try
        {
            await _socket.SendAsync(data, WebSocketMessageType.Binary, true, CancellationToken.None);
        }
        finally
        {
            _sendLock.Release();
        }
    }
}
