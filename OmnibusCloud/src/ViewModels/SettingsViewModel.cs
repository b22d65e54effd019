using ObneFen.Cloud.Client.Platform.Startup;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Update;
using ObneFen.Cloud.Client.ViewModels.Schedule;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// ViewModel of the settings window: one section per settings group the user edits, the
/// schedule editor, and the client update check. Values are copied from the settings on
/// <see cref="LoadFromSettings"/> and written back only on save.
/// </summary>
public class SettingsViewModel : ViewModelBase<ApplicationViewModel>
{
    #region Constants

    public const string GeneralSection = "General";

    #endregion

    #region Constructor

    public SettingsViewModel(ApplicationViewModel applicationVm) : base(applicationVm)
    {
        // One section edits the client's processing hours (ClientSchedule).
        Schedule = new ScheduleSectionViewModel(applicationVm, "Processing hours",
            "Tasks run only inside these windows; with none, at any time.",
            new ScheduleSectionPalette("#1F2937", "#E5E7EB", "#2563EB", "#FFFFFF", "#16A34A", "#FFFFFF", string.Empty));

        SaveCommand = new RelayCommand(_ => Save());
        CheckForUpdatesCommand = new RelayCommand(_ => CheckForUpdates(), _ => !IsCheckingForUpdates);
        SelectSectionCommand = new RelayCommand(p => SelectedSection = p as string ?? GeneralSection);
        CopyTextCommand = new RelayCommand(p =>
        {
            if (p is string text && text.Length > 0)
                CopyTextRequested?.Invoke(text);
        });
        ExitCommand = new RelayCommand(_ => RequestExit?.Invoke());
    }

    #endregion

    #region Methods - load and save

    /// <summary>
    /// Copies the current settings into the editable fields; unsaved edits are dropped.
    /// </summary>
    public void LoadFromSettings()
    {
        var settings = ApplicationVm.Settings;

        ClientName = settings.ClientName ?? string.Empty;
        StartWithUserSession = settings.StartWithUserSession;
        ServerUrl = settings.ServerUrl ?? string.Empty;
        IdentityUrl = settings.IdentityUrl ?? string.Empty;
        ControllerCheckIntervalMinutes = settings.ControllerCheckIntervalMinutes;
        ControllerStoragePath = settings.ControllerStoragePath;
        ActivityTempDirectory = settings.ActivityTempDirectory;
        HeartbeatIntervalSeconds = settings.HeartbeatIntervalSeconds;
        HealthReportIntervalSeconds = settings.HealthReportIntervalSeconds;
        BlobChunkedTransferThresholdBytes = settings.BlobChunkedTransferThresholdBytes;
        BlobDownloadChunkBytes = settings.BlobDownloadChunkBytes;
        AutoCheckForUpdates = settings.AutoCheckForUpdates;
        UpdateCheckIntervalHours = settings.UpdateCheckIntervalHours;
        AutoUpdateOnConnectFailure = settings.AutoUpdateOnConnectFailure;
        AllowLocalFilesystemAccess = settings.AllowLocalFilesystemAccess;
        Schedule.Load(ClientScheduleData.Read(settings.ScheduleData).Windows);

        CurrentVersion = ClientVersionInfo.Full();
        SaveErrorText = string.Empty;
        SelectedSection = GeneralSection;
    }

    /// <summary>
    /// Writes the fields back, persists them, applies the startup registration when it changed,
    /// and sends the schedule to the gateway when the runtime is connected; otherwise the saved
    /// schedule goes with the next register or reconnect.
    /// </summary>
    private void Save()
    {
        var settings = ApplicationVm.Settings;
        bool startupChanged = settings.StartWithUserSession != StartWithUserSession;
        var schedule = new ClientSchedule { Windows = Schedule.ToModel() };

        try
        {
            settings.ClientName = ClientName;
            settings.StartWithUserSession = StartWithUserSession;
            settings.ServerUrl = ServerUrl;
            settings.IdentityUrl = IdentityUrl;
            settings.ControllerCheckIntervalMinutes = ControllerCheckIntervalMinutes;
            settings.ControllerStoragePath = ControllerStoragePath;
            settings.ActivityTempDirectory = ActivityTempDirectory;
            settings.HeartbeatIntervalSeconds = HeartbeatIntervalSeconds;
            settings.HealthReportIntervalSeconds = HealthReportIntervalSeconds;
            settings.BlobChunkedTransferThresholdBytes = BlobChunkedTransferThresholdBytes;
            settings.BlobDownloadChunkBytes = BlobDownloadChunkBytes;
            settings.AutoCheckForUpdates = AutoCheckForUpdates;
            settings.UpdateCheckIntervalHours = UpdateCheckIntervalHours;
            settings.AutoUpdateOnConnectFailure = AutoUpdateOnConnectFailure;
            settings.AllowLocalFilesystemAccess = AllowLocalFilesystemAccess;
            settings.ScheduleData = ClientScheduleData.Write(schedule);
            ApplicationVm.SettingsManager.Save();
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Error(exception, "[Settings] Failed to save settings");
            SaveErrorText = exception.Message;
            return;
        }

        SaveErrorText = string.Empty;

        if (startupChanged)
        {
            // A non-null answer explains why the registration could not be applied.
            SaveErrorText = StartupRegistration.TrySet(ApplicationVm.StartupRegistrationService, StartWithUserSession)
                ?? string.Empty;
        }

        SaveCompleted?.Invoke();

        if (ApplicationVm.RuntimeHost.State == ClientRuntimeHostState.Active)
            SendSchedule(schedule);
    }

    /// <summary>
    /// async void because it is started from the save command; a failure is only logged.
    /// </summary>
    private async void SendSchedule(ClientSchedule schedule)
    {
        try
        {
            await ApplicationVm.ConnectionService.UpdateScheduleAsync(schedule);
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Warning(exception, "[Settings] Failed to send the schedule to the gateway");
        }
    }

    #endregion

    #region Methods - folders and updates

    public void SelectControllerStoragePath(string path) => ControllerStoragePath = path;

    public void SelectActivityTempDirectory(string path) => ActivityTempDirectory = path;

    /// <summary>
    /// Runs one check now on the feed the settings name; the result is kept by the coordinator
    /// and shown here.
    /// </summary>
    private async void CheckForUpdates()
    {
        IsCheckingForUpdates = true;
        CheckForUpdatesCommand.RaiseCanExecuteChanged();
        UpdateStatusText = "Checking for updates...";

        try
        {
            var result = await ApplicationVm.UpdateCheckCoordinator.CheckNowAsync(CancellationToken.None);

            UpdateStatusText = !result.Success
                ? $"Update check failed: {result.Error}"
                : result.UpdateAvailable
                    ? $"Version {result.LatestVersion} is available (running {result.CurrentVersion})."
                    : $"Up to date ({result.CurrentVersion}).";
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Warning(exception, "[Settings] Update check failed");
            UpdateStatusText = $"Update check failed: {exception.Message}";
        }
        finally
        {
            IsCheckingForUpdates = false;
            CheckForUpdatesCommand.RaiseCanExecuteChanged();
        }
    }

    #endregion

    #region Events

    public event Action? RequestExit;

    public event Action? SaveCompleted;

    public event Action? BrowseControllerStoragePathRequested;

    public event Action? BrowseActivityTempDirectoryRequested;

    public event Action<string>? CopyTextRequested;

    #endregion

    #region Bindable Properties

    [Notify] public string SelectedSection { get; set; } = GeneralSection;

    public ScheduleSectionViewModel Schedule { get; }

    // General
    [Notify] public string ClientName { get; set; } = string.Empty;
    [Notify] public bool StartWithUserSession { get; set; }

    // Connection
    [Notify] public string ServerUrl { get; set; } = string.Empty;
    [Notify] public string IdentityUrl { get; set; } = string.Empty;

    // Controllers
    [Notify] public int ControllerCheckIntervalMinutes { get; set; }
    [Notify] public string? ControllerStoragePath { get; set; }
    [Notify] public string? ActivityTempDirectory { get; set; }

    // Advanced
    [Notify] public int HeartbeatIntervalSeconds { get; set; }
    [Notify] public int HealthReportIntervalSeconds { get; set; }
    [Notify] public long BlobChunkedTransferThresholdBytes { get; set; }
    [Notify] public long BlobDownloadChunkBytes { get; set; }

    // Client Update
    [Notify] public bool AutoCheckForUpdates { get; set; }
    [Notify] public int UpdateCheckIntervalHours { get; set; }
    [Notify] public bool AutoUpdateOnConnectFailure { get; set; }
    [Notify] public string CurrentVersion { get; private set; } = string.Empty;
    [Notify] public string UpdateStatusText { get; private set; } = string.Empty;
    [Notify] public bool IsCheckingForUpdates { get; private set; }

    // Permissions
    [Notify] public bool AllowLocalFilesystemAccess { get; set; }

    [Notify] public string SaveErrorText { get; private set; } = string.Empty;

    #endregion

    #region Commands

    public RelayCommand SaveCommand { get; }
    public RelayCommand CheckForUpdatesCommand { get; }
    public RelayCommand SelectSectionCommand { get; }
    public RelayCommand CopyTextCommand { get; }
    public RelayCommand ExitCommand { get; }

    #endregion
}
