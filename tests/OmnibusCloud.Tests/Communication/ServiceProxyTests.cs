using ObneFen.Common.Proxy.Interfaces;
using ObneFen.Communication.Client;
using ObneFen.Communication.Interfaces;
using Xunit;

namespace OmnibusCloud.Tests.Communication;

/// <summary>Service proxies over a client that answers every call with one given task.</summary>
public class ServiceProxyTests
{
    public interface IEcho
    {
        Task<int> Get();
    }

    private sealed class FixedClient(Task<object> answer) : IClient
    {
        public Task<object> InvokeAsync(Type contract, bool strongAssemblyMatch, IProxyInvocation invocation) => answer;
        public void AddEventHandler(Type contract, string eventName, Delegate handler) { }
        public void RemoveEventHandler(Type contract, string eventName, Delegate handler) { }
    }

    [Fact]
    public async Task Typed_call_passes_on_the_server_error_and_cancellation()
    {
        var failed = new FixedClient(Task.FromException<object>(new InvalidOperationException("failed"))).GetService<IEcho>();
        var cancelled = new FixedClient(Task.FromCanceled<object>(new CancellationToken(true))).GetService<IEcho>().Get();

        await Assert.ThrowsAsync<InvalidOperationException>(() => failed.Get());
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
        Assert.True(cancelled.IsCanceled);
    }

    [Fact]
    public void Proxy_type_is_generated_once_per_service()
    {
        var client = new FixedClient(Task.FromResult<object>(1));

        Assert.Same(client.GetService<IEcho>().GetType(), client.GetService<IEcho>().GetType());
    }
}
