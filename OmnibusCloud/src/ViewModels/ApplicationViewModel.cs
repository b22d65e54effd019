using ObneFen.Cloud.Client.Communication;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Cloud.Client.Platform;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Settings.Interfaces;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// Root of the client's view models: holds the runtime host, the settings, the logger and the
/// platform services the windows use, and the view model of each window.
/// </summary>
public class ApplicationViewModel
{
    private readonly DateTime startedAtUtc = DateTime.UtcNow;

    internal ApplicationViewModel(
        Serilog.ILogger logger,
        CloudClientSettings settings,
        ISettingsManager settingsManager,
        IStartupRegistrationService startupRegistrationService,
        PlatformSupportProfile platformSupportProfile,
        ConnectionService connectionService,
        UpdateCheckCoordinator updateCheckCoordinator)
    {
        ConnectionService = connectionService;
        UpdateCheckCoordinator = updateCheckCoordinator;
        Logger = logger;
        Settings = settings;
        SettingsManager = settingsManager;
        StartupRegistrationService = startupRegistrationService;
        PlatformSupportProfile = platformSupportProfile;
    }

    /// <summary>The runtime host; set by the bootstrap right after the host is built.</summary>
    public ClientRuntimeHost RuntimeHost { get; internal set; } = null!;

    public Serilog.ILogger Logger { get; }

    public CloudClientSettings Settings { get; }

    public ISettingsManager SettingsManager { get; }

    public IStartupRegistrationService StartupRegistrationService { get; }

    /// <summary>The gateway connection (the settings window sends the schedule through it).</summary>
    internal ConnectionService ConnectionService { get; }

    /// <summary>The periodic client update check (the settings window runs one on demand).</summary>
    public UpdateCheckCoordinator UpdateCheckCoordinator { get; }

    /// <summary>What the running platform supports.</summary>
    public PlatformSupportProfile PlatformSupportProfile { get; }

    public TrayViewModel TrayVm { get; private set; } = null!;

    public LoginViewModel LoginVm { get; private set; } = null!;

    public SettingsViewModel SettingsVm { get; private set; } = null!;

    public ControllersViewModel ControllersVm { get; private set; } = null!;

    /// <summary>The client's current status.</summary>
    public ClientStatus Status => RuntimeHost?.ClientStatus ?? ClientStatus.Offline;

    /// <summary>The name the client registers under.</summary>
    public string ClientName => string.IsNullOrWhiteSpace(Settings.ClientName) ? Environment.MachineName : Settings.ClientName;

    /// <summary>The gateway address the client connects to.</summary>
    public string ServerAddress => Settings.ServerUrl ?? string.Empty;

    /// <summary>Time since the client started.</summary>
    public TimeSpan Uptime => DateTime.UtcNow - startedAtUtc;

    /// <summary>
    /// Creates the windows' view models once the runtime host exists and attaches them to it.
    /// </summary>
    internal void CreateViewModels()
    {
        TrayVm = new TrayViewModel(this);
        LoginVm = new LoginViewModel(this);
        SettingsVm = new SettingsViewModel(this);
        ControllersVm = new ControllersViewModel(this);

        TrayVm.AttachRuntimeHost();
        LoginVm.AttachRuntimeHost();
        ControllersVm.AttachRuntimeHost();
    }
}
