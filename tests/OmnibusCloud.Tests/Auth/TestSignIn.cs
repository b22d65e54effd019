using System.Net;
using System.Net.Sockets;
using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Auth.Callbacks;
using Serilog;

namespace OmnibusCloud.Tests.Auth;

/// <summary>
/// Shared sign-in helpers: the stand-in on a free loopback port, a browser launcher that follows the
/// authorize redirect to the loopback callback, and a signed-in <see cref="TokenService"/>.
/// </summary>
public static class TestSignIn
{
    public const string ClientId = "omnibus-tests";

    /// <summary>Starts the stand-in in-process on a free loopback port; dispose the app to stop it.</summary>
    public static async Task<(WebApplication App, string Url)> StartStandInAsync()
    {
        var port = FreePort();
        var app = StandInServer.Build(new[] { "--port", port.ToString() });
        await app.StartAsync();
        return (app, $"http://127.0.0.1:{port}");
    }

    /// <summary>Stands in for the browser: opens the authorize URL and follows its redirect.</summary>
    public static async Task FollowRedirectAsync(string url)
    {
        using var http = new HttpClient();
        using var _ = await http.GetAsync(url);
    }

    /// <summary>A token service with the test client id and <see cref="FollowRedirectAsync"/> as its browser.</summary>
    public static TokenService NewTokenService()
        => new(ClientId, new AuthorizationCallbackListenerFactoryLoopback(Log.Logger), Log.Logger) { BrowserLauncher = FollowRedirectAsync };

    /// <summary>Signs in interactively against the identity service at <paramref name="identityUrl"/>; throws on failure.</summary>
    public static async Task<TokenService> LoginAsync(string identityUrl)
    {
        var tokenService = NewTokenService();
        if (!await tokenService.LoginInteractiveAsync(identityUrl))
            throw new InvalidOperationException(tokenService.LastInteractiveFailureText);
        return tokenService;
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
