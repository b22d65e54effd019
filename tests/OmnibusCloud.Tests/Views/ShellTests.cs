using Avalonia.Controls;
using Avalonia.Input.Platform;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Cloud.Client.Views;
using Serilog;
using Xunit;

using static OmnibusCloud.Tests.Views.ShellClient;

namespace OmnibusCloud.Tests.Views;

/// <summary>
/// The login window, the tray and the settings window through <see cref="ObneFen.Cloud.Client.Shell.ClientDesktopShell"/>
/// and the view models as the bootstrap joins them.
/// </summary>
[Collection(ShellCollection.Name)]
public sealed class ShellTests
{
    [Fact]
    public Task WithoutSession_ShowsLoginWindow() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();

        Assert.Equal(ClientRuntimeHostState.AuthenticationRequired, client.Host.State);
        Assert.Same(client.App.LoginVm, Window<LoginWindow>()?.DataContext);
    });

    [Fact]
    public Task Login_ReachesActive_HidesLoginWindow_TrayShowsStatus() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();

        await client.LoginAsync();

        await Until(() => Window<LoginWindow>() is null);
        // The tray follows the host's events (posted to the UI thread): give it time to catch up with a status change.
        await Until(() => client.App.TrayVm.Status == client.Host.ClientStatus
            && client.App.TrayVm.StatusText == client.Host.ClientStatusText
            && client.App.TrayVm.ConnectionStateText == client.Host.ConnectionStateText, seconds: 10);
        Assert.True(client.Shell.GetDiagnosticsState().HasTrayIcon);
        Assert.Equal(client.Host.ClientStatus, client.App.TrayVm.Status);
        Assert.Equal(client.Host.ClientStatusText, client.App.TrayVm.StatusText);
        Assert.Equal(client.Host.ConnectionStateText, client.App.TrayVm.ConnectionStateText);
    });

    [Fact]
    public Task LogOut_ReturnsToLoginWindow_SessionCleared() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        await client.LoginAsync();

        client.App.TrayVm.LogoutCommand.Execute(null);

        await Until(() => Window<LoginWindow>() is not null);
        Assert.Equal(ClientRuntimeHostState.AuthenticationRequired, client.Host.State);
        Assert.Null(new SessionStore(Path.Combine(ClientRuntimeBootstrap.UserDataDirectory, "session.dat"), Log.Logger).Load());
    });

    [Fact]
    public Task AdvancedDialog_ConfirmRefreshesLogin_CancelDoesNot() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        var login = client.App.LoginVm;
        string original = login.IdentityUrl;
        client.App.Settings.IdentityUrl = "http://127.0.0.1:1/other";

        await CloseAdvancedDialog(login, vm => vm.CancelCommand);
        Assert.Equal(original, login.IdentityUrl);

        await CloseAdvancedDialog(login, vm => vm.ConfirmCommand);
        Assert.Equal("http://127.0.0.1:1/other", login.IdentityUrl);
    });

    private static async Task CloseAdvancedDialog(LoginViewModel login, Func<AdvancedAuthDialogViewModel, System.Windows.Input.ICommand> command)
    {
        login.OpenAdvancedAuthCommand.Execute(null);
        await Until(() => Window<AdvancedAuthDialog>() is not null);
        var dialog = Window<AdvancedAuthDialog>()!;

        command((AdvancedAuthDialogViewModel)dialog.DataContext!).Execute(null);

        // The shell acts on the dialog's result once ShowDialog returns.
        await Until(() => !dialog.IsVisible);
        await Task.Delay(100);
    }

    [Fact]
    public Task StartWithUserSession_RegistersAutostartAndSaves() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        var login = client.App.LoginVm;
        string entry = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "autostart", "obnefen-cloud-client.desktop");

        login.StartWithUserSession = true;

        Assert.True(File.Exists(entry));
        Assert.Equal("Enabled", login.StartupRegistrationStatusText);
        Assert.True(client.Run.CreateHost().ApplicationViewModel.Settings.StartWithUserSession);

        login.StartWithUserSession = false;

        Assert.False(File.Exists(entry));
        Assert.Equal("Disabled", login.StartupRegistrationStatusText);
    });

    [Fact]
    public Task Settings_SavedValuesReadBack_StatusShown() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        client.App.TrayVm.OpenSettingsCommand.Execute(null);
        var window = Window<SettingsWindow>()!;
        var settings = client.App.SettingsVm;

        settings.ClientName = "render-box";
        settings.ControllerCheckIntervalMinutes = 7;
        settings.AllowLocalFilesystemAccess = true;
        settings.SaveCommand.Execute(null);

        Assert.Equal("Settings saved.", window.FindControl<TextBlock>("SaveStatusText")!.Text);
        settings.CopyTextCommand.Execute(settings.ControllerStoragePath);
        Assert.Equal(settings.ControllerStoragePath, await window.Clipboard!.TryGetTextAsync());
        var next = client.Run.CreateHost().ApplicationViewModel.SettingsVm;
        next.LoadFromSettings();
        Assert.Equal("render-box", next.ClientName);
        Assert.Equal(7, next.ControllerCheckIntervalMinutes);
        Assert.True(next.AllowLocalFilesystemAccess);
    });

    [Fact]
    public Task Settings_SaveFailure_ShowsErrorNotSavedStatus() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        client.App.TrayVm.OpenSettingsCommand.Execute(null);
        var window = Window<SettingsWindow>()!;
        // A folder where the user's settings file goes makes the save fail.
        string file = Path.Combine(ClientRuntimeBootstrap.UserDataDirectory, "settings.json");
        File.Delete(file);
        Directory.CreateDirectory(file);

        client.App.SettingsVm.ClientName = "render-box";
        client.App.SettingsVm.SaveCommand.Execute(null);

        Assert.NotEmpty(client.App.SettingsVm.SaveErrorText);
        Assert.True(string.IsNullOrEmpty(window.FindControl<TextBlock>("SaveStatusText")!.Text));
    });

    [Fact]
    public Task ScheduleWindowAddedInEditor_ReachesStandIn() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        await client.LoginAsync();
        client.App.TrayVm.OpenSettingsCommand.Execute(null);
        var settings = client.App.SettingsVm;

        // A new window is Monday to Friday, 09:00 to 17:00.
        settings.Schedule.AddWindowCommand.Execute(null);
        settings.SaveCommand.Execute(null);

        var schedule = (await client.Run.WaitForClientAsync(c =>
            c.GetProperty("schedule").GetProperty("windows").GetArrayLength() == 5)).GetProperty("schedule");
        Assert.All(schedule.GetProperty("windows").EnumerateArray(),
            w => Assert.StartsWith("09:00", w.GetProperty("startTime").GetString()));
        Assert.Equal((int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, schedule.GetProperty("utcOffsetMinutes").GetInt32());
        settings.LoadFromSettings();
        Assert.Equal(new[] { true, true, true, true, true, false, false }, settings.Schedule.Windows.Single().GetDays());
    });

    [Fact]
    public Task ControllersWindow_ListsSample_FiltersAndSearches_RunsBenchmark() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        await client.LoginAsync();
        var controllers = client.App.ControllersVm;
        await Until(() => controllers.Controllers.Any(c => c.Status == BenchmarkStatus.Completed));

        client.App.TrayVm.OpenControllersCommand.Execute(null);

        Assert.Same(controllers, Window<ControllersWindow>()?.DataContext);
        var sample = Assert.Single(controllers.VisibleControllers);
        var activity = Assert.Single(sample.Activities);
        Assert.Equal("SampleSum", activity.ActivityName);
        Assert.True(activity.HasMeaningfulBenchmark);

        controllers.SetFilterCommand!.Execute("Error");
        Assert.Empty(controllers.VisibleControllers);
        controllers.SetFilterCommand.Execute("All");
        controllers.SearchText = "samplesum";
        Assert.Single(controllers.VisibleControllers);
        controllers.SearchText = "no such controller";
        Assert.Empty(controllers.VisibleControllers);
        controllers.SearchText = string.Empty;

        string before = (await client.Run.ClientAsync())!.Value.GetProperty("benchmarkResults")[0].GetProperty("runAtUtc").GetString()!;
        controllers.VisibleControllers.Single().RunBenchmarkCommand!.Execute(null);

        await client.Run.WaitForClientAsync(c => c.GetProperty("benchmarkResults")[0].GetProperty("runAtUtc").GetString() != before);
        await Until(() => !controllers.IsBenchmarking);
        Assert.True(controllers.VisibleControllers.Single().Activities.Single().Rate > 0);
    });

    [Fact]
    public Task Pause_StopsNewTasks_Resume_LetsThemRun() => ViewsTestApp.Run(async () =>
    {
        await using var client = await StartAsync();
        await client.LoginAsync();
        await Until(() => client.App.ControllersVm.Controllers.Any(c => c.Status == BenchmarkStatus.Completed));
        var tray = client.App.TrayVm;

        tray.PauseResumeCommand.Execute(null);

        Assert.Equal("Resume", tray.PauseResumeLabel);
        var paused = (await client.Run.TaskAsync(await client.Run.PushSumAsync(1, 2))).GetProperty("outcome");
        Assert.False(paused.GetProperty("success").GetBoolean());

        tray.PauseResumeCommand.Execute(null);

        Assert.Equal("Pause", tray.PauseResumeLabel);
        var resumed = (await client.Run.TaskAsync(await client.Run.PushSumAsync(1, 2))).GetProperty("outcome");
        Assert.True(resumed.GetProperty("success").GetBoolean(), resumed.ToString());
        Assert.Equal(3, resumed.GetProperty("returnedValues")[0].GetProperty("value").GetDouble());
    });
}
