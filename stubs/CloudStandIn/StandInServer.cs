// CloudStandIn: a plain stand-in for the cloud this client talks to. This file: building the web application
// (sign-in, gateway, update feed parts) and reading its command line. Not the real cloud.
using Microsoft.AspNetCore.Builder;

namespace CloudStandIn;

/// <summary>Builds the stand-in web application; tests start it in-process on a free loopback port.</summary>
public static class StandInServer
{
    public static WebApplication Build(string[] args)
    {
        var options = StandInOptions.Parse(args);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{options.Port}");
        var app = builder.Build();
        app.UseWebSockets();
        SignInEndpoints.Map(app, options);
        GatewayEndpoints.Map(app, options);
        UpdateFeedEndpoints.Map(app, options);
        return app;
    }
}

public sealed class StandInOptions
{
    public int Port { get; init; } = 5080;
    public string? ControllersFolder { get; init; }
    public string BlobsFolder { get; init; } = Path.Combine(Path.GetTempPath(), "cloud-standin-blobs");
    public string? ReleasesFolder { get; init; }

    public static StandInOptions Parse(string[] args)
    {
        string? Get(string name)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }
        return new StandInOptions
        {
            Port = int.TryParse(Get("--port"), out var p) ? p : 5080,
            ControllersFolder = Get("--controllers"),
            BlobsFolder = Get("--blobs") ?? Path.Combine(Path.GetTempPath(), "cloud-standin-blobs"),
            ReleasesFolder = Get("--releases"),
        };
    }
}
