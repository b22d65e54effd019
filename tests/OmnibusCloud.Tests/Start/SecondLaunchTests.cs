using System.Diagnostics;
using Xunit;
using ObneFen.Cloud.Client;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Shell.SecondLaunch;

namespace OmnibusCloud.Tests.Start;

/// <summary>A second launch: the single-instance lock, and its intent forwarded over the pipe.</summary>
[Collection(nameof(SecondLaunchTests))]
public sealed class SecondLaunchTests
{
    [Fact]
    public async Task A_second_launch_delivers_its_intent_over_the_pipe()
    {
        var received = new TaskCompletionSource<ClientSecondLaunchIntent>();
        using var server = new ClientSecondLaunchIpcServer(intent => { received.TrySetResult(intent); return Task.CompletedTask; });

        bool delivered = await ClientSecondLaunchIpcClient.TrySendAsync(ClientSecondLaunchIntent.OpenControllers, CancellationToken.None);

        Assert.True(delivered);
        Assert.Equal(ClientSecondLaunchIntent.OpenControllers, await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task With_the_lock_held_and_no_listener_the_launch_is_a_duplicate()
    {
        string name = "test-" + Guid.NewGuid().ToString("N");
        using IDisposable? first = ClientInstanceMutex.Create(name, out bool firstIsNew);
        IDisposable? second = ClientInstanceMutex.Create(name, out bool secondIsNew);

        Assert.True(firstIsNew);
        Assert.False(secondIsNew);
        Assert.Null(second);
        Assert.False(await ClientSecondLaunchIpcClient.TrySendAsync(ClientSecondLaunchIntent.RevealShell, CancellationToken.None));

        first!.Dispose();
        using IDisposable? afterRelease = ClientInstanceMutex.Create(name, out bool isNewAfterRelease);
        Assert.True(isNewAfterRelease);
    }

    [Fact]
    public async Task A_second_background_launch_exits_1_through_the_supervisor()
    {
        using IDisposable? running = ClientInstanceMutex.Create(Program.MUTEX_NAME, out _);
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "OmnibusCloud"), "--launch-mode background")
        {
            RedirectStandardError = true
        };

        using Process launch = Process.Start(start)!;
        string error = await launch.StandardError.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(60));
        await launch.WaitForExitAsync();

        Assert.Equal(1, launch.ExitCode);
        Assert.Contains($"Another instance of {Program.MUTEX_NAME} is already running.", error);
    }
}
