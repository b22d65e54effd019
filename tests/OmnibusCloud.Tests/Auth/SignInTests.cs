using CloudStandIn;
using Microsoft.AspNetCore.Builder;
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.SecureStorage;
using ObneFen.Common.Settings.Interfaces;
using Serilog;
using Xunit;

namespace OmnibusCloud.Tests.Auth;

public sealed class SignInTests : IAsyncLifetime
{
    private WebApplication app = null!;
    private string identityUrl = null!;
    private readonly string folder = Directory.CreateTempSubdirectory("auth-tests").FullName;

    public async Task InitializeAsync() => (app, identityUrl) = await TestSignIn.StartStandInAsync();

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        Directory.Delete(folder, true);
    }

    private sealed class NoSave : ISettingsManager { public void Save() { } }

    private sealed class Desktop(bool browser) : IDesktopSessionService
    {
        public bool IsInteractiveSessionAvailable => browser;
        public bool CanShowDesktopShell => browser;
        public bool CanUseSystemBrowserAuthentication => browser;
    }

    private string SessionFile => Path.Combine(folder, "session.json");

    private SessionStore Store() => new(SessionFile, Log.Logger);

    private (ClientRuntimeSessionCoordinator Coordinator, TokenService Tokens) Client(bool browser = true)
    {
        var settings = new CloudClientSettings(new NoSave()) { IdentityUrl = identityUrl, ServerUrl = identityUrl, OidcClientId = TestSignIn.ClientId };
        var tokens = TestSignIn.NewTokenService();
        var engine = new ClientEngine(tokens, settings, new Desktop(browser), Log.Logger);
        return (new ClientRuntimeSessionCoordinator(new NoSave(), settings, Store(), tokens, engine), tokens);
    }

    [Fact]
    public async Task Login_SavesSessionAndYieldsAcceptedToken()
    {
        var (coordinator, tokens) = Client();

        Assert.True(await coordinator.LoginAsync());
        Assert.False(string.IsNullOrEmpty(Store().Load()?.RefreshToken));
        Assert.True(SignInEndpoints.IsValidAccessToken(await tokens.GetTokenAsync()));
    }

    [Fact]
    public async Task Restore_InNewTokenService_SavesRotatedRefreshToken()
    {
        Assert.True(await Client().Coordinator.LoginAsync());
        var first = Store().Load()!.RefreshToken;

        var (coordinator, tokens) = Client();
        var rotated = false;
        tokens.RefreshTokenRotated += () => rotated = true;

        Assert.Equal(SessionRestoreResult.Restored, await coordinator.TryRestoreSessionDetailedAsync());
        Assert.True(rotated);
        Assert.NotEqual(first, Store().Load()!.RefreshToken);
        Assert.True(SignInEndpoints.IsValidAccessToken(await tokens.GetTokenAsync()));
    }

    [Fact]
    public async Task Restore_WithRevokedToken_IsInvalidAndClearsSession()
    {
        Assert.True(await Client().Coordinator.LoginAsync());
        Assert.True(SignInEndpoints.RevokeRefreshToken(Store().Load()!.RefreshToken));

        var (coordinator, tokens) = Client();
        var reauthenticate = false;
        tokens.ReauthenticationRequired += () => reauthenticate = true;

        Assert.Equal(SessionRestoreResult.Invalid, await coordinator.TryRestoreSessionDetailedAsync());
        Assert.True(reauthenticate);
        Assert.False(File.Exists(SessionFile));
        Assert.Null(await tokens.GetTokenAsync());
    }

    [Fact]
    public async Task Restore_WithUnreachableService_IsTransientAndKeepsSession()
    {
        Store().Save(new StoredSession { RefreshToken = "kept", TokenEndpoint = $"http://127.0.0.1:{TestSignIn.FreePort()}/connect/token" });

        Assert.Equal(SessionRestoreResult.TransientFailure, await Client().Coordinator.TryRestoreSessionDetailedAsync());
        Assert.Equal("kept", Store().Load()!.RefreshToken);
    }

    [Fact]
    public async Task Login_WithoutDesktopBrowser_IsRefusedBeforeOpeningBrowser()
    {
        var (coordinator, tokens) = Client(browser: false);
        var opened = false;
        tokens.BrowserLauncher = _ => { opened = true; return Task.CompletedTask; };

        Assert.False(await coordinator.LoginAsync());
        Assert.False(opened);
        Assert.NotNull(coordinator.LastAuthenticationFailureText);
        Assert.False(File.Exists(SessionFile));
    }

    [Fact]
    public async Task Login_WithForeignState_IsRejected()
    {
        var tokens = TestSignIn.NewTokenService();
        tokens.BrowserLauncher = async url =>
        {
            // A callback carrying another attempt's state must not be redeemed.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var authorize = await http.GetAsync(url);
            var callback = System.Text.RegularExpressions.Regex.Replace(authorize.Headers.Location!.ToString(), "state=[^&]*", "state=forged");
            using var _ = await http.GetAsync(callback);
        };

        Assert.False(await tokens.LoginInteractiveAsync(identityUrl));
        Assert.NotNull(tokens.LastInteractiveFailureText);
    }

    [Fact]
    public void SessionOnlyPolicy_KeepsNothingOnDisk()
    {
        Store().Save(new StoredSession { RefreshToken = "old", TokenEndpoint = identityUrl });

        TestSignIn.NewTokenService().SaveSession(SessionPolicy.SessionOnly, Store());

        Assert.False(File.Exists(SessionFile));
    }

    [Fact]
    public void SessionStore_KeepsNoPlainTextWhereProtectorAvailable()
    {
        Store().Save(new StoredSession { RefreshToken = "refresh-secret-value", TokenEndpoint = identityUrl });

        if (new SecretStoreFile(SessionFile).DescribeBackend() != TokenProtector.BACKEND_PLAINTEXT)
            Assert.DoesNotContain("refresh-secret-value", File.ReadAllText(SessionFile));
        else if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(SessionFile));
        Assert.Equal("refresh-secret-value", Store().Load()!.RefreshToken);
        Store().Clear();
    }

    [Fact]
    public void LegacySettings_MigrateIntoSessionStore()
    {
        var legacy = Path.Combine(folder, "settings.json");
        File.WriteAllText(legacy, $$"""
            { "{{ClientPersistedValueNames.Settings}}": [
              { "Name": "{{ClientPersistedValueNames.RefreshToken}}", "Value": "legacy-token" },
              { "Name": "{{ClientPersistedValueNames.TokenEndpoint}}", "Value": "{{identityUrl}}/connect/token" } ] }
            """);

        Store().MigrateFromLegacySettings(legacy, Log.Logger);

        Assert.Equal("legacy-token", Store().Load()!.RefreshToken);
    }
}
