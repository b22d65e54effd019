using Xunit;
using System.Net;
using System.Net.Sockets;
using CloudStandIn;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Update;
using Serilog;

namespace OmnibusCloud.Tests.Start;

/// <summary>Updates against the stand-in's update feed, and the updater mode that installs them.</summary>
public sealed class UpdateTests : IAsyncLifetime
{
    private readonly string releases = Directory.CreateTempSubdirectory("releases-").FullName;
    private Microsoft.AspNetCore.Builder.WebApplication? standIn;
    private string feedUrl = string.Empty;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(releases, "cloud"));
        File.WriteAllText(Path.Combine(releases, "cloud", "releases.json"), """
            { "version": "99.0.0", "releases": [
              { "version": "99.0.0", "platform": "linux", "format": "sh", "selfContained": true, "fileName": "setup.sh", "url": "setup.sh" },
              { "version": "99.0.0", "platform": "win", "format": "exe", "selfContained": true, "fileName": "setup.exe", "url": "setup.exe" },
              { "version": "99.0.0", "platform": "osx", "format": "pkg", "selfContained": true, "fileName": "setup.pkg", "url": "setup.pkg" } ] }
            """);
        File.WriteAllText(Path.Combine(releases, "setup.sh"), "exit 0\n");
        // Signed by no key at all: 64 random bytes where the Ed25519 signature belongs.
        string signature = Convert.ToBase64String(Random.Shared.GetItems<byte>(Enumerable.Range(0, 256).Select(b => (byte)b).ToArray(), 64));
        File.WriteAllText(Path.Combine(releases, "win-self"),
            $"<rss><channel><item><version>99.0.0</version><enclosure url=\"setup.sh\" length=\"7\" signature=\"{signature}\" /></item></channel></rss>");

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        standIn = StandInServer.Build(["--port", port.ToString(), "--releases", releases]);
        await standIn.StartAsync();
        feedUrl = $"http://127.0.0.1:{port}{UpdateFeedEndpoints.PATH}";
    }

    public async Task DisposeAsync()
    {
        if (standIn is not null)
            await standIn.DisposeAsync();
        Directory.Delete(releases, true);
    }

    [Fact]
    public async Task The_update_check_finds_the_newer_release()
    {
        UpdateCheckResult result = await new UpdateChecker().CheckAsync(feedUrl, "2.0.1366-beta+b317f35", preferSelfContained: true);

        Assert.True(result.Success, result.Error);
        Assert.True(result.UpdateAvailable);
        Assert.Equal("99.0.0", result.LatestVersion);
    }

    [Fact]
    public async Task A_feed_that_stops_answering_fails_the_check_when_the_request_times_out()
    {
        // Takes the connection and never answers it.
        var silentFeed = new TcpListener(IPAddress.Loopback, 0);
        silentFeed.Start();

        UpdateCheckResult result = await new UpdateChecker().CheckAsync(
            $"http://127.0.0.1:{((IPEndPoint)silentFeed.LocalEndpoint).Port}", "1.0.0", preferSelfContained: true);
        silentFeed.Stop();

        Assert.False(result.Success);
    }

    [Fact]
    public async Task The_applier_refuses_a_download_whose_signature_does_not_verify()
    {
        var applier = new UpdateApplier(new LoggerConfiguration().CreateLogger());
        int progress = -1;
        applier.ProgressChanged += percent => progress = percent;

        var error = await Assert.ThrowsAsync<InvalidDataException>(() => applier.DownloadVerifiedAsync(feedUrl, selfContained: true));

        Assert.Equal(100, progress);
        Assert.Contains("99.0.0", error.Message);
    }

    [Fact]
    public async Task Updater_mode_runs_the_installer_it_is_given_and_relaunches_the_target()
    {
        string installed = Path.Combine(releases, "installed");
        string relaunched = Path.Combine(releases, "relaunched");
        // An installer without extension is given the platform's one before it runs.
        string installer = Path.Combine(releases, "installer");
        File.WriteAllText(installer, $"echo ok > '{installed}'\n");
        string target = Path.Combine(releases, "client");
        File.WriteAllText(target, $"#!/bin/sh\necho ok > '{relaunched}'\n");
        File.SetUnixFileMode(target, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        var runner = new ClientUpdaterModeRunner(new Dictionary<string, string>
        {
            [ClientUpdaterMode.InstallerPathArgument] = installer,
            [ClientUpdaterMode.CallerPathArgument] = target,
        });

        Assert.Equal(0, await runner.RunAsync());
        Assert.True(File.Exists(installed));
        for (int i = 0; i < 100 && !File.Exists(relaunched); i++)
            await Task.Delay(100);
        Assert.True(File.Exists(relaunched));
    }
}
