/*
 * Starts the Avalonia desktop client and wires its process-level lifecycle. After applying a light
 * Material theme, a duplicate instance only shows a dialog for what the later launch asked for and
 * stops there. A first instance builds the runtime host and shell, then hooks up POSIX signals,
 * supervisor loss, restart and update events, second-launch intents and exception handlers.
 * Callbacks from other threads are posted to the UI dispatcher and become shell exit or routing
 * requests. On desktop exit a watchdog forces the process to end after two seconds while the owned
 * objects are disposed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Material.Styles.Themes;
using ObneFen.Cloud.Client.Bootstrap;
using ObneFen.Cloud.Client.Runtime;
using ObneFen.Cloud.Client.Shell;
using ObneFen.Cloud.Client.Shell.SecondLaunch;
using ObneFen.Cloud.Client.Update;
using Avalonia.Media;
using Avalonia.Threading;
using Serilog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace ObneFen.Cloud.Client;

/// <summary>
/// Represents the Avalonia application.
/// </summary>
public class App : Application
{
    /// <summary>
    /// Every signal handler registered at startup is kept here so OnDesktopExit can dispose it: two
    /// on Windows, three elsewhere.
    /// </summary>
    private readonly List<PosixSignalRegistration> signalRegistrations = new();
    /// <summary>
    /// These fields stay null for a duplicate instance, so every handler reaches them through
    /// null-conditional access.
    /// </summary>
    private ClientDesktopShell? shell;
    private ClientDesktopDiagnosticsObserver? diagnosticsObserver;
    private ClientSecondLaunchIpcServer? secondLaunchIpcServer;
    private ClientSupervisorWatch? supervisorWatch;
    private ClientRuntimeHost? runtimeHost;
    
    /// <summary>
    /// Initializes the desktop application.
    /// </summary>
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }
    
    /// <summary>
    /// Finalizes Avalonia framework initialization.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        this.LocateMaterialTheme<MaterialThemeBase>().CurrentTheme = Theme.Create(
            Theme.Light,
            Color.Parse("#FF101010"),
            Color.Parse("#FF3CAFFE"));
        
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Returning here means no host, shell, signal handler or IPC server is created, and
            // none of the exit handlers are attached.
            if (Program.IsDuplicateInstance)
            {
                ClientSecondLaunchIntent intent = ClientRuntimeBootstrap.ResolveSecondLaunchIntent(Program.CliOverrides);
                ClientDesktopShell.ShowDuplicateInstanceDialog(desktop, intent);
                
                base.OnFrameworkInitializationCompleted();
                return;
            }
            
            // Closing the last window does not end the process; the lifetime exits only when
            // shutdown is requested explicitly.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            
            ClientRuntimeBootstrap bootstrap = new(Program.CliOverrides);
            
            runtimeHost = bootstrap.CreateHost();
            shell = new ClientDesktopShell(desktop, runtimeHost);
            // The result can be null, and OnSupervisorStopped and OnDesktopExit both allow for
            // that.
            supervisorWatch = ClientSupervisorWatch.TryStart(Program.CliOverrides, OnSupervisorStopped);

            signalRegistrations.Add(RegisterSignalHandler(PosixSignal.SIGTERM));
            signalRegistrations.Add(RegisterSignalHandler(PosixSignal.SIGINT));

            // SIGHUP is registered only off Windows, which is why the list holds two entries on
            // Windows and three elsewhere.
            if (!OperatingSystem.IsWindows())
            {
                signalRegistrations.Add(RegisterSignalHandler(PosixSignal.SIGHUP));
            }

            string? diagnosticsFilePath = ClientDesktopDiagnosticsObserver.ResolveDiagnosticsFilePath(Program.CliOverrides);
            bool consoleDiagnosticsEnabled = ClientDesktopDiagnosticsObserver.ResolveConsoleDiagnosticsEnabled(Program.CliOverrides);
            
            // The observer exists only if a diagnostics file path or console output is requested;
            // otherwise the field stays null.
            if (!string.IsNullOrWhiteSpace(diagnosticsFilePath) || consoleDiagnosticsEnabled)
            {
                diagnosticsObserver = new ClientDesktopDiagnosticsObserver(
                    runtimeHost,
                    shell,
                    diagnosticsFilePath,
                    consoleDiagnosticsEnabled);
            }
            
            // Intents from a later launch are marshalled to the UI thread and routed to the window
            // they ask for.
            secondLaunchIpcServer = new ClientSecondLaunchIpcServer(OnSecondLaunchIntentReceivedAsync);
            // Subscriptions come after the shell is built, so the posted callbacks already have a
            // shell to act on.
            runtimeHost.RestartRequested += OnRestartRequested;
            runtimeHost.UpdateInstallLaunched += OnUpdateInstallLaunched;
            desktop.Exit += OnDesktopExit;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Dispatcher.UIThread.UnhandledException += OnUnhandledDispatcherException;
            // The call is not awaited, so framework initialization finishes while the initial
            // session starts in the background.
            StartRuntimeAsync();
        }
        
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The try/catch keeps a startup failure from escaping this async void method; the failure is
    /// only logged.
    /// </summary>
    private async void StartRuntimeAsync()
    {
        try
        {
            await runtimeHost!.StartInitialSessionAsync(CancellationToken.None);
        }
        catch (Exception exception)
        {
            runtimeHost!.ApplicationViewModel.Logger.Error(exception, "[ClientDesktop#StartRuntimeAsync] Runtime startup failed.");
        }
    }

    private void OnUnhandledDispatcherException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Only exceptions that IsKnown recognizes are marked handled; any other dispatcher
        // exception keeps its default handling.
        if (!AvaloniaTrayWatchException.IsKnown(e.Exception))
            return;

        runtimeHost?.ApplicationViewModel.Logger.Warning(
            "[ClientDesktop#OnUnhandledDispatcherException] Ignoring known Avalonia tray WatchAsync exception. ShutdownRequested={ShutdownRequested}",
            shell?.IsShutdownRequested ?? false);

        e.Handled = true;
    }

    private void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // The shutdown flag is read before logging because it later decides whether the process is
        // forced to exit.
        bool shutdownRequested = shell?.IsShutdownRequested ?? false;
        Exception? exception = e.ExceptionObject as Exception;

        try
        {
            // Before the runtime host exists there is no logger, so the message goes to standard
            // error instead.
            ILogger? logger = runtimeHost?.ApplicationViewModel.Logger;

            if (logger is not null)
            {
                logger.Fatal(
                    exception,
                    "[ClientDesktop#OnUnhandledException] Unhandled managed exception. ThreadName={ThreadName} ShutdownRequested={ShutdownRequested} IsTerminating={IsTerminating} Exception={Exception}",
                    Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString(),
                    shutdownRequested,
                    e.IsTerminating,
                    exception?.ToString() ?? e.ExceptionObject?.ToString() ?? "(null)");
            }
            else
            {
                Console.Error.WriteLine(
                    $"[ClientDesktop#OnUnhandledException] Unhandled managed exception. ShutdownRequested={shutdownRequested} Exception={e.ExceptionObject}");
            }
        }
        catch
        {
        }

        // If no shutdown was requested, the exception is only logged and the process is not ended
        // from here.
        if (!shutdownRequested)
            return;

        // During a requested shutdown the process ends at once with the exit code the program
        // recorded.
        Environment.Exit(Program.RequestedExitCode);
    }

    private PosixSignalRegistration RegisterSignalHandler(PosixSignal signal)
    {
        // Signal callbacks run off the UI thread, so the shutdown request is posted to the
        // dispatcher; the default handling is cancelled so the process lives until the shell exits.
        return PosixSignalRegistration.Create(
            signal,
            context =>
            {
                context.Cancel = true;
                Dispatcher.UIThread.Post(() => shell?.RequestExitOnSignal(signal.ToString()));
            });
    }

    private void OnRestartRequested()
    {
        // The restart request comes off the UI thread, so the shell call is posted to the
        // dispatcher.
        Dispatcher.UIThread.Post(() => shell?.RequestRestartToApplyControllerUpdate());
    }

    /// <summary>
    /// Handles a downloaded release once its installer has been launched.
    /// </summary>
    private void OnUpdateInstallLaunched(DownloadedUpdate installer)
    {
        // Only the installer's version is passed on; the shell uses it when it exits to apply the
        // client update.
        Dispatcher.UIThread.Post(() => shell?.RequestExitToApplyClientUpdate(installer.Version));
    }

    private void OnDesktopExit(object? sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        runtimeHost?.ApplicationViewModel.Logger.Information(
            "[ClientDesktop#OnDesktopExit] Exit observed. ApplicationExitCode={ApplicationExitCode} RequestedExitCode={RequestedExitCode}",
            e.ApplicationExitCode,
            Program.RequestedExitCode);

        // The watchdog starts before any disposal, so the process still ends after two seconds
        // with the requested exit code, even if a Dispose call below blocks.
        ForceProcessExitWatchdog(TimeSpan.FromSeconds(2));

        supervisorWatch?.Dispose();
        supervisorWatch = null;
        
        foreach (PosixSignalRegistration registration in signalRegistrations)
        {
            registration.Dispose();
        }
        
        // Clearing the list after disposal means a second Exit event has nothing left to dispose
        // twice.
        signalRegistrations.Clear();
        
        secondLaunchIpcServer?.Dispose();
        secondLaunchIpcServer = null;
        diagnosticsObserver?.Dispose();
        diagnosticsObserver = null;
        // The shell is disposed last, after the objects that post requests to it.
        shell?.Dispose();
        shell = null;
    }

    /// <summary>
    /// As a background thread it does not keep the process alive, so a normal exit within the delay
    /// ends the thread too.
    /// </summary>
    private static void ForceProcessExitWatchdog(TimeSpan delay)
    {
        Thread watchdogThread = new(
            () =>
            {
                Thread.Sleep(delay);
                Environment.Exit(Program.RequestedExitCode);
            });
        
        watchdogThread.IsBackground = true;
        watchdogThread.Name = "ClientDesktopExitWatchdog";
        watchdogThread.Start();
    }

    private void OnSupervisorStopped()
    {
        // If the watch has already been cleared on exit, a process id of 0 is passed.
        Dispatcher.UIThread.Post(() => shell?.RequestExitAfterSupervisorLoss(supervisorWatch?.SupervisorPid ?? 0));
    }

    /// <summary>
    /// The task completes at once and the routing runs later on the UI thread, so the IPC server
    /// never waits on the shell.
    /// </summary>
    private Task OnSecondLaunchIntentReceivedAsync(ClientSecondLaunchIntent intent)
    {
        Dispatcher.UIThread.Post(
            () =>
            {
                shell?.HandleSecondLaunchIntent(intent);
            });
        
        return Task.CompletedTask;
    }
}
