/*
 * Drives the desktop client's windows and tray icon from the runtime host's state and the view
 * models' requests. The constructor subscribes to host and view-model events, then applies the
 * current host state at once; later state changes and second-launch intents go through router
 * types that return flags, and the shell acts on each flag in a fixed order. Login, settings and
 * controllers windows are created on demand, held in fields while open and cleared by their Closed
 * handlers. Every shutdown path funnels through RequestShutdownCore, which records the exit
 * intent, starts a kill watchdog, disposes the tray icon and then asks Avalonia to shut down.
 * Dispose detaches all event handlers before releasing windows and the tray icon.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DialogHostAvalonia;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell.SecondLaunch;
using ObneFen.Cloud.Client.Services;
using ObneFen.Cloud.Client.ViewModels;
using ObneFen.Cloud.Client.Views;
using ObneFen.Cloud.Data.Client;
using ObneFen.Communication.Client.Reconnection;
using Avalonia.Platform;
using Diagnostics = System.Diagnostics;
using Threading = Avalonia.Threading;

namespace ObneFen.Cloud.Client.Shell;

internal sealed class ClientDesktopShell : IDisposable
{
    private readonly ApplicationViewModel _applicationVm;
    private readonly IClassicDesktopStyleApplicationLifetime _desktop;
    private readonly ClientRuntimeHost _runtimeHost;
    /// <summary>
    /// Cache of loaded tray icon images keyed by asset file name, so switching between status icons
    /// does not reopen the asset each time.
    /// </summary>
    private readonly Dictionary<string, WindowIcon> _trayIconsByName = [];

    private ControllersWindow? _controllersWindow;
    private bool _isDisposed;
    /// <summary>
    /// Set by the first shutdown request and never reset; every later request returns early, so
    /// exit intent, watchdog and Shutdown run at most once.
    /// </summary>
    private bool _isShutdownRequested;
    private LoginWindow? _loginWindow;
    private SettingsWindow? _settingsWindow;
    private TrayIcon? _trayIcon;
    /// <summary>
    /// Kept so the menu built in EnsureTrayIcon can have its status text and pause/resume label
    /// rewritten when the tray view model changes.
    /// </summary>
    private NativeMenuItem? _trayStatusItem;
    private NativeMenuItem? _trayPauseResumeItem;

    public ClientDesktopShell(
        IClassicDesktopStyleApplicationLifetime desktop,
        ClientRuntimeHost runtimeHost)
    {
        _desktop = desktop;
        _runtimeHost = runtimeHost;
        _applicationVm = runtimeHost.ApplicationViewModel;

        // Handlers are attached before the current state is applied, and the initial call makes
        // the shell reflect the state the host already has at construction time.
        InitializeShellObservers();
        HandleRuntimeHostStateChanged(_runtimeHost.State);
    }

    /// <summary>
    /// Raised when the shell diagnostics state changes.
    /// </summary>
    internal event Action? DiagnosticsStateChanged;

    private void InitializeShellObservers()
    {
        _runtimeHost.StateChanged += HandleRuntimeHostStateChanged;
        _applicationVm.TrayVm.RequestExit += HandleShellExitRequested;
        _applicationVm.LoginVm.RequestExit += HandleShellExitRequested;
        _applicationVm.SettingsVm.RequestExit += HandleShellExitRequested;
        _applicationVm.LoginVm.RequestOpenSettings += HandleOpenSettingsRequested;
        _applicationVm.LoginVm.RequestOpenAdvancedAuth += OnRequestOpenAdvancedAuth;
        _applicationVm.TrayVm.RequestOpenSettings += HandleOpenSettingsRequested;
        _applicationVm.TrayVm.RequestOpenControllers += HandleOpenControllersRequested;
        _applicationVm.TrayVm.PropertyChanged += HandleTrayPropertyChanged;
    }

    private void ReleaseShellObservers()
    {
        _runtimeHost.StateChanged -= HandleRuntimeHostStateChanged;
        _applicationVm.TrayVm.RequestExit -= HandleShellExitRequested;
        _applicationVm.LoginVm.RequestExit -= HandleShellExitRequested;
        _applicationVm.SettingsVm.RequestExit -= HandleShellExitRequested;
        _applicationVm.LoginVm.RequestOpenSettings -= HandleOpenSettingsRequested;
        _applicationVm.LoginVm.RequestOpenAdvancedAuth -= OnRequestOpenAdvancedAuth;
        _applicationVm.TrayVm.RequestOpenSettings -= HandleOpenSettingsRequested;
        _applicationVm.TrayVm.RequestOpenControllers -= HandleOpenControllersRequested;
        _applicationVm.TrayVm.PropertyChanged -= HandleTrayPropertyChanged;
    }

    public void HandleRuntimeHostStateChanged(ClientRuntimeHostState state)
    {
        // The router gets the current window and tray facts plus the host's capabilities and
        // returns which actions to take; this method only carries them out, hiding after showing
        // and creating the tray last, then reports diagnostics.
        ClientDesktopShellTransition transition = ClientDesktopShellStateRouter.Resolve(
            state,
            IsLoginWindowVisible(),
            _trayIcon is not null,
            _runtimeHost.CanShowDesktopShell,
            _runtimeHost.CanUseTrayIcon);

        if (transition.ShowLoginWindow)
        {
            ShowLoginWindow();
        }

        if (transition.HideLoginWindow)
        {
            HideLoginWindow();
        }

        if (transition.EnsureTrayIcon)
        {
            EnsureTrayIcon();
        }

        RaiseDiagnosticsStateChanged();
    }

    /// <summary>
    /// Routes a <see cref="ClientSecondLaunchIntent"/> forwarded by a duplicate launch to the
    /// already-running shell.
    /// </summary>
    internal void HandleSecondLaunchIntent(ClientSecondLaunchIntent intent)
    {
        // Passing which windows already exist lets the router choose between activating an open
        // window and opening a new one through the normal open handlers.
        ClientDesktopShellIntentTransition transition = ClientDesktopShellIntentRouter.Resolve(
            intent,
            IsLoginWindowVisible(),
            _settingsWindow is not null,
            _controllersWindow is not null);

        if (transition.ActivateLoginWindow)
        {
            ActivateWindow(_loginWindow);
        }

        if (transition.ShowSettingsWindow)
        {
            HandleOpenSettingsRequested();
        }

        if (transition.ActivateSettingsWindow)
        {
            ActivateWindow(_settingsWindow);
        }

        if (transition.ShowControllersWindow)
        {
            HandleOpenControllersRequested();
        }

        if (transition.ActivateControllersWindow)
        {
            ActivateWindow(_controllersWindow);
        }

        RaiseDiagnosticsStateChanged();
    }

    /// <summary>
    /// Shows the "another instance is already running" message in a small window; closing it
    /// ends the application.
    /// </summary>
    internal static void ShowDuplicateInstanceDialog(
        IClassicDesktopStyleApplicationLifetime desktop,
        ClientSecondLaunchIntent intent = ClientSecondLaunchIntent.None)
    {
        // With this mode the duplicate-instance window is the only window, so closing it through
        // the OK button ends the application.
        desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;

        ClientSecondLaunchPolicyDecision decision = ClientSecondLaunchPolicyRouter.Resolve(
            isDuplicateInstance: true,
            intent: intent);

        StackPanel panel = new()
        {
            Width = 300,
            Margin = new Avalonia.Thickness(24)
        };

        panel.Children.Add(new TextBlock
        {
            Text = decision.Message,
            FontSize = 14,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Avalonia.Thickness(0, 0, 0, 24)
        });

        Button okButton = new()
        {
            Content = "OK",
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
            MinWidth = 80
        };
        panel.Children.Add(okButton);

        // The identifier must match the one passed to DialogHost.Show below, otherwise the panel
        // would not be hosted in this window; click-away closing is off so the message stays until
        // OK is pressed.
        DialogHost host = new()
        {
            Identifier = "DuplicateInstanceDialog",
            CloseOnClickAway = false
        };

        Window window = new()
        {
            Title = "OmnibusCloud",
            Content = host,
            Width = 400,
            Height = 250,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };

        okButton.Click += (_, _) => window.Close();
        // The dialog content is shown only after the window has opened, because the DialogHost has
        // to be part of a live window first.
        window.Opened += async (_, _) => await DialogHost.Show(panel, "DuplicateInstanceDialog");

        desktop.MainWindow = window;
        window.Show();
    }

    /// <summary>
    /// Requests shutdown because the supervisor process that launched this client has exited.
    /// </summary>
    internal void RequestExitAfterSupervisorLoss(int supervisorPid)
    {
        _applicationVm.Logger.Information(
            "Supervisor process {SupervisorPid} has exited; shutting this client down so the supervisor's next restart can take the single-instance slot.", supervisorPid);
        // Each exit request below logs its own reason and then shares RequestShutdownCore; only
        // the controller-update restart passes a different exit code.
        RequestShutdownCore(ClientExitCodes.CleanQuit);
    }

    /// <summary>Requests shutdown after this client received a graceful-stop signal.</summary>
    internal void RequestExitOnSignal(string signal)
    {
        _applicationVm.Logger.Information("Client received a {Signal} signal; shutting down to honour the supervisor's stop request.", signal);
        RequestShutdownCore(ClientExitCodes.CleanQuit);
    }

    /// <summary>Requests shutdown so the supervisor relaunches the client to pick up a controller-only update. Exit
    /// code 10 asks the supervisor for an immediate restart.</summary>
    internal void RequestRestartToApplyControllerUpdate()
    {
        _applicationVm.Logger.Information("Client application update installed; restarting to apply it.");
        RequestShutdownCore(ClientExitCodes.RestartToApplyUpdate);
    }

    /// <summary>Requests shutdown so the supervisor relaunches the newly installed client.</summary>
    internal void RequestExitToApplyClientUpdate(string version)
    {
        _applicationVm.Logger.Information("Client application update {Version} installed; handing over to the supervisor to relaunch.", version);
        RequestShutdownCore(ClientExitCodes.CleanQuit);
    }

    private void RequestShutdownCore(int exitCode)
    {
        if (_isShutdownRequested)
        {
            return;
        }

        // The flag is set before any work so that handlers which call back in while shutdown
        // proceeds, such as the login window's Closing and Closed events, return at the top
        // instead of repeating it.
        _isShutdownRequested = true;

        // Record the deliberate exit for the supervisor before shutting down.
        Program.RequestedExitCode = exitCode;
        // The reason follows from the exit code: RestartToApplyUpdate records ControllerUpdate,
        // and every other code, currently CleanQuit from all other callers, records Requested.
        ClientExitIntent.Write(
            ClientExitIntent.ParseSupervisorPid(Program.CliOverrides),
            exitCode == ClientExitCodes.RestartToApplyUpdate
                ? ClientExitIntentReasons.ControllerUpdate
                : ClientExitIntentReasons.Requested);

        _applicationVm.Logger.Information("Shutting client down with exit code {ExitCode}.", exitCode);

        // Hard cap on the graceful Avalonia shutdown: if it hangs, the watchdog takes the process down.
        RunShutdownWatchdog(TimeSpan.FromSeconds(3));
        // The watchdog is started before tray disposal and Shutdown, so a hang in either of them
        // is still bounded by the timeout.
        DisposeTrayInfrastructure();

        try
        {
            // A throwing Shutdown is logged rather than rethrown; the watchdog started above still
            // ends the process after its timeout.
            _desktop.Shutdown(exitCode);
        }
        catch (Exception exception)
        {
            _applicationVm.Logger.Warning(exception, "IClassicDesktopStyleApplicationLifetime.Shutdown threw during exit request.");
        }
    }

    /// <summary>
    /// Spawns a background thread that force-exits the process after the timeout if Shutdown
    /// has not completed in time.
    /// </summary>
    private static void RunShutdownWatchdog(TimeSpan timeout)
    {
        // Thread.Sleep blocks only this dedicated thread, and IsBackground means the thread itself
        // never keeps the process alive if it exits normally first.
        Thread watchdog = new(() =>
        {
            Thread.Sleep(timeout);
            Diagnostics.Process.GetCurrentProcess().Kill();
        })
        {
            IsBackground = true,
            Name = "ClientShutdownWatchdog"
        };
        watchdog.Start();
    }

    /// <summary>
    /// Returns <c>true</c> only if a close request should escalate into a full
    /// shell shutdown; everything else must keep the runtime alive.
    /// </summary>
    internal static bool ShouldShutdownOnLoginWindowClose(bool isShellDisposed, ClientRuntimeHostState runtimeState)
    {
        // A disposed shell is already being torn down, so closing the login window must not start
        // a second shutdown.
        if (isShellDisposed)
        {
            return false;
        }

        // Running, starting and stopping runtimes survive the window closing and the client stays
        // reachable elsewhere; any other state, for example Faulted, returns true and the client
        // quits.
        return runtimeState != ClientRuntimeHostState.Active
            && runtimeState != ClientRuntimeHostState.StartingRuntime
            && runtimeState != ClientRuntimeHostState.Stopping;
    }

    private void ShowLoginWindow()
    {
        EnsureLoginWindow();
        // The view model is refreshed before the window is made the main window and brought
        // forward, so it shows current startup registration state when it appears.
        _applicationVm.LoginVm.RefreshStartupRegistrationState();
        _desktop.MainWindow = _loginWindow;
        ActivateWindow(_loginWindow);
        RaiseDiagnosticsStateChanged();
    }

    private void HideLoginWindow()
    {
        if (_loginWindow?.IsVisible == true)
        {
            _loginWindow.Hide();
        }

        RaiseDiagnosticsStateChanged();
    }

    private void HandleShowSettingsAndCheckForUpdatesRequested()
    {
        HandleOpenSettingsRequested();
        // The settings window is opened or reused first, then switched to the update section
        // before the check command runs, so the check result appears in the visible section.
        _applicationVm.SettingsVm.SelectedSection = "Client Update";
        _applicationVm.SettingsVm.CheckForUpdatesCommand.Execute(null);
    }

    private void HandleOpenSettingsRequested()
    {
        // Only one settings window exists at a time; a second request just brings the existing one
        // to the front.
        if (_settingsWindow is not null)
        {
            ActivateWindow(_settingsWindow);
            return;
        }

        // Settings are reloaded before the window is created so the new window binds to current
        // values rather than edits left over from a previous session.
        _applicationVm.SettingsVm.LoadFromSettings();
        _settingsWindow = new SettingsWindow { DataContext = _applicationVm.SettingsVm };
        // The same delegate instance is detached again when the window closes.
        Action saveCompletedHandler = OnSettingsSaveCompleted;
        _applicationVm.SettingsVm.SaveCompleted += saveCompletedHandler;
        // The lambda captures this window's handler instance so the close handler can remove
        // exactly that subscription.
        _settingsWindow.Closed += (_, _) => OnSettingsWindowClosed(saveCompletedHandler);
        _settingsWindow.Show();
        ActivateWindow(_settingsWindow);
        RaiseDiagnosticsStateChanged();
    }

    private void OnSettingsSaveCompleted()
    {
        // The null check covers a save completing after the window has already closed and the
        // field was cleared.
        _settingsWindow?.SetSaveStatus("Settings saved.");
    }

    private void OnSettingsWindowClosed(Action saveCompletedHandler)
    {
        // Detach so the view model does not keep the closed window alive.
        _applicationVm.SettingsVm.SaveCompleted -= saveCompletedHandler;

        // Clearing the field lets the next open request create a fresh window instead of
        // activating a closed one.
        _settingsWindow = null;
        RaiseDiagnosticsStateChanged();
    }

    private void HandleOpenControllersRequested()
    {
        if (_controllersWindow is not null)
        {
            ActivateWindow(_controllersWindow);
            return;
        }

        // Controllers data is loaded from the runtime host on each new window, while an already
        // open window is reused as it is.
        _applicationVm.ControllersVm.LoadFromRuntimeHost();
        _controllersWindow = new ControllersWindow { DataContext = _applicationVm.ControllersVm };
        _controllersWindow.Closed += OnControllersWindowClosed;
        _controllersWindow.Show();
        ActivateWindow(_controllersWindow);
        RaiseDiagnosticsStateChanged();
    }

    /// <summary>
    /// The advanced-auth dialog parents under the currently-open Login window when there
    /// is one, and falls back to the desktop's main window otherwise.
    /// </summary>
    private async void OnRequestOpenAdvancedAuth()
    {
        AdvancedAuthDialogViewModel dialogViewModel = new(_applicationVm);

        AdvancedAuthDialog dialog = new()
        {
            DataContext = dialogViewModel
        };

        Window? parent = _loginWindow is { IsVisible: true }
            ? _loginWindow
            : _desktop.MainWindow;

        bool? result = parent is null
            ? await dialog.ShowDialog<bool?>(_desktop.MainWindow!)
            : await dialog.ShowDialog<bool?>(parent);

        // Only a confirmed dialog, where ShowDialog returned true, tells the login view model that
        // its URLs were overridden; cancelled or closed dialogs leave it unchanged.
        if (result == true)
        {
            _applicationVm.LoginVm.OnUrlsOverriddenByAdvancedDialog();
        }
    }

    private static void ActivateWindow(Window? window)
    {
        if (window is null)
        {
            return;
        }

        if (!window.IsVisible)
        {
            window.Show();
        }

        // Setting Normal restores a minimised window before Activate brings it to the front;
        // hidden windows are shown first because Activate alone would not display them.
        window.WindowState = WindowState.Normal;
        window.Activate();
    }

    private void EnsureLoginWindow()
    {
        // The login window is created once and reused while it exists; OnLoginWindowClosed clears
        // the field so a later show builds a new one.
        if (_loginWindow is not null)
        {
            return;
        }

        _loginWindow = new LoginWindow { DataContext = _applicationVm.LoginVm };
        _loginWindow.Closing += OnLoginWindowClosing;
        _loginWindow.Closed += OnLoginWindowClosed;
    }

    private void OnLoginWindowClosing(object? sender, WindowClosingEventArgs e)
    {
        _applicationVm.Logger.Information("Client login window closing ({CloseReason}) with runtime {RuntimeState}.", e.CloseReason, _runtimeHost.State);

        // Both Closing and Closed check the shutdown rule; if Closing already requested shutdown,
        // the call from Closed returns at once through the shutdown flag.
        if (ShouldShutdownOnLoginWindowClose(_isDisposed, _runtimeHost.State))
        {
            RequestShutdownCore(ClientExitCodes.CleanQuit);
        }
    }

    private void OnLoginWindowClosed(object? sender, EventArgs e)
    {
        // The field is cleared first so IsLoginWindowVisible reports false in the diagnostics
        // raised next.
        _loginWindow = null;
        RaiseDiagnosticsStateChanged();
        _applicationVm.Logger.Information("Client login window closed with runtime {RuntimeState} and shutdown requested {ShutdownRequested}.", _runtimeHost.State, _isShutdownRequested);

        if (ShouldShutdownOnLoginWindowClose(_isDisposed, _runtimeHost.State))
        {
            RequestShutdownCore(ClientExitCodes.CleanQuit);
        }
    }

    private void EnsureTrayIcon()
    {
        if (_trayIcon is not null)
        {
            return;
        }

        NativeMenu menu = new();

        // The disabled first item acts as a read-only status line; UpdateTrayIconPresentationCore
        // fills in its header.
        _trayStatusItem = new NativeMenuItem { IsEnabled = false };
        menu.Items.Add(_trayStatusItem);
        menu.Items.Add(new NativeMenuItemSeparator());

        _trayPauseResumeItem = new NativeMenuItem("Pause");
        _trayPauseResumeItem.Click += OnTrayPauseResumeClicked;
        menu.Items.Add(_trayPauseResumeItem);
        menu.Items.Add(new NativeMenuItemSeparator());

        NativeMenuItem showSettingsItem = new("Settings…");
        showSettingsItem.Click += OnTraySettingsClicked;
        menu.Items.Add(showSettingsItem);
        NativeMenuItem showControllersItem = new("Controllers…");
        showControllersItem.Click += OnTrayControllersClicked;
        menu.Items.Add(showControllersItem);
        NativeMenuItem checkForUpdatesItem = new("Check for Updates…");
        checkForUpdatesItem.Click += OnTrayCheckForUpdatesClicked;
        menu.Items.Add(checkForUpdatesItem);

        menu.Items.Add(new NativeMenuItemSeparator());

        NativeMenuItem logoutItem = new("Log Out");
        logoutItem.Click += OnShowLoginLogoutClicked;
        menu.Items.Add(logoutItem);
        NativeMenuItem exitItem = new("Exit");
        exitItem.Click += OnExitClicked;
        menu.Items.Add(exitItem);

        _trayIcon = new TrayIcon
        {
            ToolTipText = "Omnibus",
            Menu = menu,
            Icon = GetTrayIcon("idle.ico")
        };

        // Headers, tooltip and icon are brought up to date before the icon is made visible, so the
        // first display is not the placeholder idle state.
        UpdateTrayIconPresentation();
        _trayIcon.IsVisible = true;
        // Avalonia realises a tray icon only once it is among the application's tray icons.
        TrayIcon.SetIcons(Avalonia.Application.Current!, new TrayIcons { _trayIcon });
        // The click handler is attached only after the icon is registered with the application.
        _trayIcon.Clicked += OnTrayClicked;
        RaiseDiagnosticsStateChanged();
    }

    private void UpdateTrayIconPresentation()
    {
        // PropertyChanged can arrive off the UI thread; on the UI thread the update runs at once,
        // otherwise it is posted and runs later.
        if (Threading.Dispatcher.UIThread.CheckAccess())
        {
            UpdateTrayIconPresentationCore();
            return;
        }

        Threading.Dispatcher.UIThread.Post(OnTrayPresentationUpdateDispatched);
    }

    private void UpdateTrayIconPresentationCore()
    {
        TrayViewModel trayViewModel = _applicationVm.TrayVm;

        if (_trayStatusItem is not null)
        {
            // Example: a status text of "Online" and connection text of "Connected" give the
            // header "Online — Connected".
            _trayStatusItem.Header = $"{trayViewModel.StatusText} — {trayViewModel.ConnectionStateText}";
        }

        if (_trayPauseResumeItem is not null)
        {
            _trayPauseResumeItem.Header = trayViewModel.PauseResumeLabel;
            // The menu item's enabled state mirrors whether the pause/resume command can currently
            // execute.
            _trayPauseResumeItem.IsEnabled = trayViewModel.PauseResumeCommand.CanExecute(null);
        }

        if (_trayIcon is not null)
        {
            _trayIcon.ToolTipText = $"Omnibus — {trayViewModel.StatusText}";
        }

        RefreshTrayIcon();
    }

    private void RefreshTrayIcon()
    {
        if (_trayIcon is null)
        {
            return;
        }

        ClientStatus status = _applicationVm.TrayVm.Status;
        // A faulted host counts as reconnecting, as do the Reconnecting and AwaitingRetry
        // connection states.
        bool isReconnecting = _runtimeHost.State == ClientRuntimeHostState.Faulted
            || _runtimeHost.ConnectionState is ReconnectionState.Reconnecting or ReconnectionState.AwaitingRetry;

        // Example: Online while reconnecting gives ok-warn.ico, Online otherwise ok.ico;
        // Processing always gives work.ico, and statuses not listed fall back to ok-warn.ico or
        // idle.ico by the same reconnecting test.
        string iconName = status switch
        {
            ClientStatus.Offline => "idle.ico",
            ClientStatus.Online => isReconnecting ? "ok-warn.ico" : "ok.ico",
            ClientStatus.Processing => "work.ico",
            _ => isReconnecting ? "ok-warn.ico" : "idle.ico"
        };

        _trayIcon.Icon = GetTrayIcon(iconName);
    }

    private WindowIcon GetTrayIcon(string iconName)
    {
        if (_trayIconsByName.TryGetValue(iconName, out WindowIcon? icon))
        {
            return icon;
        }

        // Icons are loaded from the application's embedded assets under Assets/Tray; each name is
        // loaded once and stored in the cache for later calls.
        Uri iconUri = new($"avares://OmnibusCloud/Assets/Tray/{iconName}");
        using Stream stream = AssetLoader.Open(iconUri);
        WindowIcon windowIcon = new(stream);
        _trayIconsByName[iconName] = windowIcon;
        return windowIcon;
    }

    private void HandleTrayPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the bare member names from nameof are compared, whatever object raised the event;
        // other property changes do not touch the tray.
        if (e.PropertyName is nameof(ApplicationViewModel.Status)
            or nameof(ApplicationViewModel.ClientName)
            or nameof(ApplicationViewModel.ServerAddress)
            or nameof(ApplicationViewModel.Uptime))
        {
            UpdateTrayIconPresentation();
        }
    }

    private void ReleaseShellResources()
    {
        DisposeTrayInfrastructure();
        // Tray disposal comes first; the window fields are only cleared and the windows are not
        // closed here.
        _trayStatusItem = null;
        _trayPauseResumeItem = null;
        _loginWindow = null;
        _settingsWindow = null;
        _controllersWindow = null;
        RaiseDiagnosticsStateChanged();
    }

    private void DisposeTrayInfrastructure()
    {
        TrayIcon? trayIcon = _trayIcon;

        if (trayIcon is null)
        {
            return;
        }

        // The field is cleared before Dispose, so even if disposal throws the shell no longer
        // treats the icon as present and repeated calls return early.
        _trayIcon = null;

        try
        {
            trayIcon.IsVisible = false;
            trayIcon.Dispose();
        }
        catch (Exception exception)
        {
            _applicationVm.Logger.Warning(exception, "ClientDesktopShell: Tray icon dispose failed.");
        }
    }

    private void RaiseDiagnosticsStateChanged()
    {
        DiagnosticsStateChanged?.Invoke();
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        // Observers are detached before resources are released, so no view-model or host event can
        // reach the shell while its windows and tray are being cleared.
        ReleaseShellObservers();
        ReleaseShellResources();
    }

    internal ClientDesktopShellDiagnosticsState GetDiagnosticsState()
    {
        // Settings and controllers report IsVisible of an open window, so a window that exists but
        // is hidden reads as not visible.
        return new ClientDesktopShellDiagnosticsState
        {
            HasTrayIcon = _trayIcon is not null,
            IsLoginWindowVisible = IsLoginWindowVisible(),
            IsSettingsWindowVisible = _settingsWindow?.IsVisible == true,
            IsControllersWindowVisible = _controllersWindow?.IsVisible == true
        };
    }

    private bool IsLoginWindowVisible()
    {
        return _loginWindow?.IsVisible == true;
    }

    /// <summary>
    /// Exposes the flag set by RequestShutdownCore; it stays true once any shutdown path has run.
    /// </summary>
    internal bool IsShutdownRequested => _isShutdownRequested;

    private void OnControllersWindowClosed(object? sender, System.EventArgs e)
    {
        _controllersWindow = null;
        RaiseDiagnosticsStateChanged();
    }

    private void OnTrayPauseResumeClicked(object? sender, EventArgs e)
    {
        // Tray menu clicks run the tray view model's commands rather than calling shell methods
        // directly, except Check for Updates, which opens settings itself.
        _applicationVm.TrayVm.PauseResumeCommand.Execute(null);
    }

    private void OnTraySettingsClicked(object? sender, EventArgs e)
    {
        _applicationVm.TrayVm.OpenSettingsCommand.Execute(null);
    }

    private void OnTrayControllersClicked(object? sender, EventArgs e)
    {
        _applicationVm.TrayVm.OpenControllersCommand.Execute(null);
    }

    private void OnTrayCheckForUpdatesClicked(object? sender, EventArgs e)
    {
        HandleShowSettingsAndCheckForUpdatesRequested();
    }

    private void OnShowLoginLogoutClicked(object? sender, EventArgs e)
    {
        _applicationVm.TrayVm.LogoutCommand.Execute(null);
    }

    private void OnExitClicked(object? sender, EventArgs e)
    {
        _applicationVm.TrayVm.ExitCommand.Execute(null);
    }

    private void OnTrayClicked(object? sender, EventArgs e)
    {
        // A plain click on the tray icon runs the same open-settings command as the Settings menu
        // item.
        _applicationVm.TrayVm.OpenSettingsCommand.Execute(null);
    }

    private void OnTrayPresentationUpdateDispatched()
    {
        // A posted update can run after Dispose, when the tray and menu items have been released,
        // so it is dropped in that case.
        if (_isDisposed)
        {
            return;
        }

        UpdateTrayIconPresentationCore();
    }

    private void HandleShellExitRequested()
    {
        // Exit requests from the tray, login and settings view models all quit with the clean exit
        // code.
        RequestShutdownCore(ClientExitCodes.CleanQuit);
    }
}
