using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;
using ObneFen.Communication.Client.Reconnection;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// ViewModel behind the tray icon and its menu. Mirrors the runtime host's status and
/// connection texts and turns the menu items into requests the shell handles.
/// </summary>
public class TrayViewModel : ViewModelBase<ApplicationViewModel>
{
    #region Constructor

    public TrayViewModel(ApplicationViewModel applicationVm) : base(applicationVm)
    {
        PauseResumeCommand = new RelayCommand(_ => TogglePause(), _ => CanPauseResume());
        OpenSettingsCommand = new RelayCommand(_ => RequestOpenSettings?.Invoke());
        OpenControllersCommand = new RelayCommand(_ => RequestOpenControllers?.Invoke());
        LogoutCommand = new RelayCommand(_ => Logout(), _ => !IsLoggingOut);
        ExitCommand = new RelayCommand(_ => RequestExit?.Invoke());
    }

    #endregion

    #region Methods - runtime

    /// <summary>
    /// Subscribes to the runtime host and takes its current state once.
    /// </summary>
    internal void AttachRuntimeHost()
    {
        ApplicationVm.RuntimeHost.StateChanged += OnRuntimeStateChanged;
        ApplicationVm.RuntimeHost.ClientStatusChanged += OnClientStatusChanged;
        ApplicationVm.RuntimeHost.ConnectionStateChanged += OnConnectionStateChanged;
        Refresh();
    }

    private void OnRuntimeStateChanged(ClientRuntimeHostState state) => Refresh();

    private void OnClientStatusChanged(ClientStatus status) => Refresh();

    private void OnConnectionStateChanged(ReconnectionState state) => Refresh();

    /// <summary>
    /// Copies the host's texts, then sets <see cref="Status"/> last: the shell redraws the tray
    /// only on the change of Status (and the other names it listens to), so the texts it reads
    /// are already current by then.
    /// </summary>
    private void Refresh()
    {
        var host = ApplicationVm.RuntimeHost;
        StatusText = host.ClientStatusText;
        ConnectionStateText = host.ConnectionStateText;
        PauseResumeLabel = host.IsProcessingPaused ? "Resume" : "Pause";
        PauseResumeCommand.RaiseCanExecuteChanged();
        Status = host.ClientStatus;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Pause and resume act only on processing: the client stays connected, new tasks are
    /// refused while paused.
    /// </summary>
    private void TogglePause()
    {
        ApplicationVm.RuntimeHost.SetProcessingPaused(!ApplicationVm.RuntimeHost.IsProcessingPaused);

        Refresh();
    }

    private bool CanPauseResume() => ApplicationVm.RuntimeHost.State == ClientRuntimeHostState.Active;

    /// <summary>
    /// async void because RelayCommand takes a synchronous action; failures are logged here.
    /// </summary>
    private async void Logout()
    {
        IsLoggingOut = true;
        LogoutCommand.RaiseCanExecuteChanged();

        try
        {
            await ApplicationVm.RuntimeHost.LogoutAsync();
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Error(exception, "[Tray] Log out failed");
        }
        finally
        {
            IsLoggingOut = false;
            LogoutCommand.RaiseCanExecuteChanged();
        }
    }

    public event Action? RequestExit;

    public event Action? RequestOpenSettings;

    public event Action? RequestOpenControllers;

    #endregion

    #region Bindable Properties

    [Notify] public ClientStatus Status { get; private set; }
    [Notify] public string StatusText { get; private set; } = string.Empty;
    [Notify] public string ConnectionStateText { get; private set; } = string.Empty;
    [Notify] public string PauseResumeLabel { get; private set; } = "Pause";
    public bool IsLoggingOut { get; private set; }

    #endregion

    #region Commands

    public RelayCommand PauseResumeCommand { get; }
    public RelayCommand OpenSettingsCommand { get; }
    public RelayCommand OpenControllersCommand { get; }
    public RelayCommand LogoutCommand { get; }
    public RelayCommand ExitCommand { get; }

    #endregion
}
