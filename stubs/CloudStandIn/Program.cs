// CloudStandIn: a plain stand-in for the cloud this client talks to (sign-in service, gateway, blob storage,
// update feed), for running and testing the client on one machine. It is not the real cloud.
// Usage: CloudStandIn --port <port> [--controllers <folder>] [--blobs <folder>] [--releases <folder>]
namespace CloudStandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var app = StandInServer.Build(args);
        await app.RunAsync();
    }
}
