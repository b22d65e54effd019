using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Auth.Callbacks;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Communication;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Controllers;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Platform;
using ObneFen.Cloud.Client.Platform.DesktopSession;
using ObneFen.Cloud.Client.Platform.Startup;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Client.Shell.SecondLaunch;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Common.Platform;
using ObneFen.Common.Platform.Interfaces;
using ObneFen.Common.Settings;
using Serilog;
using Serilog.Extensions.Logging;

namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Builds the client's object graph from the command-line overrides: settings (defaults file
/// shipped beside the program, per-user and machine-wide stores, <c>--&lt;SettingName&gt; value</c>
/// for the run), logger, session store, sign-in, gateway connection, platform services, blob
/// cache, controller sync, update coordinators, view models and the runtime host.
/// </summary>
internal sealed class ClientRuntimeBootstrap
{
    /// <summary>Path of a JSON file rewritten with the runtime's diagnostics on each change.</summary>
    public const string DIAGNOSTICS_FILE_OPTION = "--diagnostics-file";

    /// <summary><c>true</c> prints the desktop runtime's state transitions to the console.</summary>
    public const string DIAGNOSTICS_CONSOLE_OPTION = "--diagnostics-console";

    /// <summary>Path of a file whose appearance stops a background run.</summary>
    public const string SHUTDOWN_TRIGGER_OPTION = "--shutdown-trigger-file";

    /// <summary>Launch mode: <c>background</c> runs without UI, <c>desktop</c> (default) shows the shell.</summary>
    public const string LAUNCH_MODE_OPTION = "--launch-mode";

    /// <summary>What a second launch asks the running client: <c>reveal</c>, <c>settings</c> or <c>controllers</c>.</summary>
    public const string SECOND_LAUNCH_INTENT_OPTION = "--open";

    /// <summary>Defaults file shipped beside the program.</summary>
    public const string DEFAULTS_FILE_NAME = "OmnibusCloud.settings";

    private const string DATA_FOLDER_NAME = "ObneFen.Cloud.Client";

    private readonly IReadOnlyDictionary<string, string> cliOverrides;

    public ClientRuntimeBootstrap(IReadOnlyDictionary<string, string> cliOverrides)
    {
        this.cliOverrides = cliOverrides;
    }

    /// <summary>
    /// Per-user data folder of the client (settings, session, logs, client id).
    /// </summary>
    internal static string UserDataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DATA_FOLDER_NAME);

    /// <summary>
    /// Builds the host with everything it runs on. Nothing connects until the host is started.
    /// </summary>
    public ClientRuntimeHost CreateHost()
    {
        // The per-user roots must exist, or the folder lookups below come back empty.
        ClientUserFolders.EnsureExist();
        string userDirectory = UserDataDirectory;
        Directory.CreateDirectory(userDirectory);

        // Settings: defaults beside the program, then the stores, then this run's overrides.
        string userSettingsFile = Path.Combine(userDirectory, "settings.json");
        var settingsManager = new SettingsManager(
            Path.Combine(AppContext.BaseDirectory, DEFAULTS_FILE_NAME),
            userSettingsFile,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DATA_FOLDER_NAME, "settings.json"),
            Path.Combine(userDirectory, "system-settings.json"),
            cliOverrides);
        var settings = new CloudClientSettings(settingsManager);

        ILogger logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(userDirectory, "logs", "client-.log"),
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7,
                restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information)
            .CreateLogger();

        // The session used to live in the settings file; an older install's session moves over once.
        var sessionStore = new SessionStore(Path.Combine(userDirectory, "session.dat"), logger);
        sessionStore.MigrateFromLegacySettings(userSettingsFile, logger);

        // Platform services.
        PlatformKind platformKind = PlatformKindResolver.Current;
        IDesktopSessionService desktopSession = platformKind switch
        {
            PlatformKind.Windows => new DesktopSessionServiceWindows(),
            PlatformKind.Linux or PlatformKind.OsX => new DesktopSessionServicePosix(platformKind),
            _ => new DesktopSessionServiceUnsupported()
        };
        IShellIntegrationService shellIntegration = new ShellIntegrationService(desktopSession);
        IStartupRegistrationService startupRegistration = platformKind == PlatformKind.Linux
            ? new StartupRegistrationServiceLinux()
            : new StartupRegistrationServiceUnsupported();
        ISystemHealthProvider healthProvider = new SystemHealthProviderLinux();
        IMachineIdentityProvider machineIdentityProvider = new MachineIdentityProviderLinux();
        IHealthReporter healthReporter = new PlatformHealthReporterAdapter(healthProvider);
        IMachineIdProvider machineIdProvider = new MachineIdProviderPersistentCache(
            new PlatformMachineIdProviderAdapter(machineIdentityProvider),
            CloudClientPathResolver.ResolveMachineIdFile(),
            logger);
        ISystemInfoCollector systemInfoCollector = new SystemInfoCollector(settings);

        // Sign-in and gateway.
        var tokenService = new TokenService(settings.OidcClientId, new AuthorizationCallbackListenerFactoryLoopback(logger), logger);
        var clientEngine = new ClientEngine(tokenService, settings, desktopSession, logger);
        var sessionCoordinator = new ClientRuntimeSessionCoordinator(settingsManager, settings, sessionStore, tokenService, clientEngine);
        var connection = new ConnectionService(tokenService, logger);
        var transferActivityTracker = new BlobTransferActivityTracker();
        connection.TransferActivityTracker = transferActivityTracker;

        var loggerFactory = new SerilogLoggerFactory(logger);
        var blobCache = new BlobCacheService(
            connection.GetBlobChannelAsync,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DATA_FOLDER_NAME, "blob-cache"),
            Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<BlobCacheService>(loggerFactory),
            settings.BlobChunkedTransferThresholdBytes > 0 ? settings.BlobChunkedTransferThresholdBytes : 8 * 1024 * 1024,
            settings.BlobDownloadChunkBytes,
            transferActivityTracker);
        var controllerSync = new ControllerSyncManager(connection, blobCache, settings, logger);

        // Updates.
        var updateCheckCoordinator = new UpdateCheckCoordinator(settings, logger);
        var updateChecker = new UpdateChecker();
        var updateApplier = new UpdateApplier(logger);
        var updateLauncher = new UpdateLauncher(logger);
        var connectFailureUpdateCoordinator = new ConnectFailureUpdateCoordinator(
            () => settings.AutoUpdateOnConnectFailure,
            logger,
            ct => updateChecker.CheckAsync(settings.UpdateFeedUrl ?? string.Empty, ClientVersionInfo.Full(), InstallTrack.IsSelfContained(), ct),
            ct => updateApplier.DownloadVerifiedAsync(settings.UpdateFeedUrl ?? string.Empty, InstallTrack.IsSelfContained(), ct),
            updateLauncher.Launch,
            () => DateTime.UtcNow);

        var applicationViewModel = new ApplicationViewModel(logger, settings, settingsManager, startupRegistration, new PlatformSupportProfile(platformKind),
            connection, updateCheckCoordinator);
        var host = new ClientRuntimeHost(
            applicationViewModel,
            settings,
            sessionCoordinator,
            connection,
            controllerSync,
            machineIdProvider,
            systemInfoCollector,
            healthReporter,
            desktopSession,
            shellIntegration,
            updateCheckCoordinator,
            connectFailureUpdateCoordinator,
            Path.Combine(userDirectory, "client-id"),
            logger);
        applicationViewModel.RuntimeHost = host;
        applicationViewModel.CreateViewModels();

        logger.Information("Client {Version} built on {Platform}; settings from {UserSettings}",
            ClientVersionInfo.Full(), applicationViewModel.PlatformSupportProfile.PlatformName, userSettingsFile);
        return host;
    }

    /// <summary>
    /// Background when <see cref="LAUNCH_MODE_OPTION"/> says so, else the desktop shell.
    /// </summary>
    internal static ClientLaunchMode ResolveRequestedLaunchMode(IReadOnlyDictionary<string, string> cliOverrides)
    {
        return cliOverrides.TryGetValue(LAUNCH_MODE_OPTION, out string? mode)
            && string.Equals(mode?.Trim(), "background", StringComparison.OrdinalIgnoreCase)
                ? ClientLaunchMode.Background
                : ClientLaunchMode.DesktopShell;
    }

    /// <summary>
    /// The intent a (second) launch carries in <see cref="SECOND_LAUNCH_INTENT_OPTION"/>; None when absent or unknown.
    /// </summary>
    internal static ClientSecondLaunchIntent ResolveSecondLaunchIntent(IReadOnlyDictionary<string, string> cliOverrides)
    {
        if (!cliOverrides.TryGetValue(SECOND_LAUNCH_INTENT_OPTION, out string? value))
            return ClientSecondLaunchIntent.None;

        return value?.Trim().ToLowerInvariant() switch
        {
            "reveal" or "shell" => ClientSecondLaunchIntent.RevealShell,
            "settings" => ClientSecondLaunchIntent.OpenSettings,
            "controllers" => ClientSecondLaunchIntent.OpenControllers,
            _ => Enum.TryParse(value, ignoreCase: true, out ClientSecondLaunchIntent intent) ? intent : ClientSecondLaunchIntent.None
        };
    }
}
