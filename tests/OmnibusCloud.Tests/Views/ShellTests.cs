using Avalonia.Controls;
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
    public Task Settings_SavedValuesReadBack_StatusShown() => ViewsTestApp.Run(async () =>
    {
        string home;
        await using (var client = await StartAsync())
        {
            home = client.Home;
            client.App.TrayVm.OpenSettingsCommand.Execute(null);
            var window = Window<SettingsWindow>()!;
            var settings = client.App.SettingsVm;

            settings.ClientName = "render-box";
            settings.ControllerCheckIntervalMinutes = 7;
            settings.AllowLocalFilesystemAccess = true;
            settings.SaveCommand.Execute(null);

            Assert.Equal("Settings saved.", window.FindControl<TextBlock>("SaveStatusText")!.Text);
        }

        await using var next = await StartAsync(home);
        next.App.SettingsVm.LoadFromSettings();

        Assert.Equal("render-box", next.App.SettingsVm.ClientName);
        Assert.Equal(7, next.App.SettingsVm.ControllerCheckIntervalMinutes);
        Assert.True(next.App.SettingsVm.AllowLocalFilesystemAccess);
    });
}
