using System.Diagnostics;
using ObneFen.Cloud.Client.Resources.Strings;

namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Runs the downloaded update installer with the captured arguments, as the <c>--mode update</c> sub-process.
/// It waits for the client processes in the caller's install folder to exit, runs the installer, and
/// relaunches the client.
/// </summary>
public sealed partial class ClientUpdaterModeRunner
{
    private readonly string _installerPath;
    private readonly string _caller;
    private readonly string? _installFolder;

    public ClientUpdaterModeRunner(IReadOnlyDictionary<string, string> args)
    {
        // A missing argument leaves this null despite the non-nullable field, which the emptiness
        // check in RunAsync relies on.
        _installerPath = args.GetValueOrDefault(ClientUpdaterMode.InstallerPathArgument);
        _caller = args.GetValueOrDefault(ClientUpdaterMode.CallerPathArgument);
        // Without a caller path there is no folder to match, so every client process counts as
        // inside it.
        _installFolder = string.IsNullOrEmpty(_caller) ? null : Path.GetDirectoryName(_caller);
    }

    /// <summary>Runs the update to completion. Returns 0 when the installer succeeded, 2 when it did not, 1 when there is no installer.</summary>
    public async Task<int> RunAsync()
    {
        Trail(string.Format(InstallStrings.UpdaterStart, _installerPath, _caller));

        if (string.IsNullOrEmpty(_installerPath) || !File.Exists(_installerPath))
        {
            Trail(InstallStrings.UpdaterNoInstaller);

            return 1;
        }

        // The installer replaces files the running clients hold open, so they must be gone before
        // it starts.
        await WaitForCallerExitAsync();

        (bool Succeeded, bool UpdatedInstallation) result = InstallFile(_installerPath);

        Trail(string.Format(InstallStrings.UpdaterInstalled, result.Succeeded, result.UpdatedInstallation));

        // Relaunch only when an installer actually ran in place; an unknown package that was
        // merely opened reports UpdatedInstallation false.
        if (result.Succeeded && result.UpdatedInstallation && !string.IsNullOrEmpty(_caller) && File.Exists(_caller))
        {
            RelaunchCaller(_caller);
        }

        // Exit codes: 0 installed, 2 installer failed or could not start, 1 returned earlier for a
        // missing installer.
        return result.Succeeded ? 0 : 2;
    }

    #region      === CONSTANTS ============================================================================================

    /// <summary>How long to wait for the client processes to exit before killing them.</summary>
    private static readonly TimeSpan _callerWaitTimeout = TimeSpan.FromSeconds(60);

    private static readonly TimeSpan _pollInterval = TimeSpan.FromMilliseconds(300);

    #endregion
    #region      === METHODS ==============================================================================================

    /// <summary>Waits for the client processes in the install folder to exit; kills them once the timeout has passed.</summary>
    private async Task WaitForCallerExitAsync()
    {
        // UTC keeps the deadline immune to clock shifts from daylight saving; at 300 ms per poll
        // the 60 s window gives about 200 checks.
        DateTime deadline = DateTime.UtcNow + _callerWaitTimeout;

        while (DateTime.UtcNow < deadline)
        {
            // The handles are only counted here, so they are released before the next poll.
            List<Process> running = ProcessesInInstallFolder();
            running.ForEach(clientProcess => clientProcess.Dispose());

            if (running.Count == 0)
            {
                Trail(InstallStrings.UpdaterCallerClosed);

                return;
            }

            await Task.Delay(_pollInterval);
        }

        Trail(InstallStrings.UpdaterTimeout);

        // The list is taken afresh, so a process that exited after the last poll is not killed;
        // Kill(true) also ends its child processes.
        foreach (Process clientProcess in ProcessesInInstallFolder())
        {
            try
            {
                clientProcess.Kill(true);
            }
            catch (Exception e)
            {
                Trail(InstallStrings.UpdaterKillFailed + e.Message);
            }
            finally
            {
                clientProcess.Dispose();
            }
        }
    }

    /// <summary>Finds running client processes that live in the caller's install folder, or whose path cannot be read.</summary>
    private List<Process> ProcessesInInstallFolder()
    {
        // The updater may run under the client's process name, so it must never wait for or kill
        // itself.
        int selfId = Environment.ProcessId;
        List<Process> inside = [];

        foreach (Process clientProcess in Process.GetProcessesByName(ClientConstants.ClientProcessName))
        {
            if (clientProcess.Id == selfId)
            {
                // Processes not returned are disposed here; the returned ones are disposed by the
                // caller.
                clientProcess.Dispose();

                continue;
            }

            string? processPath = null;

            try
            {
                processPath = clientProcess.MainModule?.FileName;
            }
            catch
            {
                // Unreadable: counted as inside the install folder.
            }

            // Erring towards inclusion means an unreadable process is waited for or killed rather
            // than left holding files.
            if (_installFolder is null || processPath is null
                || processPath.StartsWith(_installFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                inside.Add(clientProcess);
            }
            else
            {
                clientProcess.Dispose();
            }
        }

        return inside;
    }

    /// <summary>
    /// Runs the installer for the current platform; an installer without an extension is first given the platform's one.
    /// Returns whether it succeeded and whether it updated the installation.
    /// </summary>
    private (bool Succeeded, bool UpdatedInstallation) InstallFile(string path)
    {
        string extension = Path.GetExtension(path).ToLowerInvariant();

        if (string.IsNullOrEmpty(extension))
        {
            // On an unrecognised OS the empty extension skips the rename and the file falls
            // through to the generic shell launch.
            string platformExtension = OperatingSystem.IsWindows() ? ClientUpdaterMode.WindowsInstallerExtension
                : OperatingSystem.IsMacOS() ? ClientUpdaterMode.MacInstallerExtension
                : OperatingSystem.IsLinux() ? ClientUpdaterMode.LinuxInstallerExtension
                : string.Empty;

            if (platformExtension.Length > 0)
            {
                try
                {
                    string renamedPath = path + platformExtension;

                    // Overwrite is set so a leftover renamed file from an earlier attempt does not
                    // block the move.
                    File.Move(path, renamedPath, true);

                    path = renamedPath;
                    // If the move fails, path and extension stay unchanged and the generic launch
                    // below is tried instead.
                    extension = platformExtension;

                    Trail(InstallStrings.UpdaterRenamed + path);
                }
                catch (Exception e)
                {
                    Trail(InstallStrings.UpdaterRenameFailed + e.Message);
                }
            }
        }

        try
        {
            if (OperatingSystem.IsWindows() && extension == ClientUpdaterMode.WindowsInstallerExtension)
            {
                using Process? installer = Process.Start(new ProcessStartInfo(path, ClientUpdaterMode.WindowsInstallerArguments) { UseShellExecute = true });

                installer?.WaitForExit();

                // A null process means the shell gave no handle to wait on, which is reported as
                // failure.
                return (installer is not null && installer.ExitCode == 0, true);
            }

            if (OperatingSystem.IsLinux() && extension == ClientUpdaterMode.LinuxInstallerExtension)
            {
                using Process? installer = Process.Start(new ProcessStartInfo(ClientUpdaterMode.LinuxInstallTool,
                    ClientUpdaterMode.LinuxInstallArgumentsPrefix + path + ClientUpdaterMode.LinuxInstallArgumentsSuffix) { UseShellExecute = false });

                installer?.WaitForExit();

                return (installer is not null && installer.ExitCode == 0, true);
            }

            if (OperatingSystem.IsMacOS() && extension == ClientUpdaterMode.MacInstallerExtension)
            {
                return (InstallMacPackage(path), true);
            }

            // An unrecognised package is opened without waiting, so success here only means it was
            // started.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

            return (true, false);
        }
        catch (Exception e)
        {
            Trail(InstallStrings.UpdaterInstallFailed + e.Message);

            return (false, false);
        }
    }

    /// <summary>Relaunches the caller. On macOS the enclosing <c>.app</c> bundle is opened instead of starting the binary.</summary>
    private void RelaunchCaller(string callerPath)
    {
        try
        {
            if (OperatingSystem.IsMacOS())
            {
                string? bundlePath = FindAppBundle(callerPath);

                if (bundlePath is not null)
                {
                    RunProcess(ClientUpdaterMode.MacOpenTool, [bundlePath]);
                    Trail(string.Format(InstallStrings.UpdaterReopenedBundle, bundlePath));

                    return;
                }
            }

            Process.Start(new ProcessStartInfo(callerPath) { UseShellExecute = true });

            Trail(InstallStrings.UpdaterRelaunched);
        }
        catch (Exception e)
        {
            Trail(InstallStrings.UpdaterRelaunchFailed + e.Message);
        }
    }

    /// <summary>Runs a helper process and returns its exit code, or <c>-1</c> when it could not be launched.</summary>
    private static int RunProcess(string fileName, string[] argumentList)
    {
        ProcessStartInfo info = new(fileName) { UseShellExecute = false };

        foreach (string argument in argumentList)
        {
            info.ArgumentList.Add(argument);
        }

        using Process? process = Process.Start(info);

        if (process is null)
        {
            return -1;
        }

        process.WaitForExit();

        return process.ExitCode;
    }

    /// <summary>Finds the <c>.app</c> an executable lives in, by walking up from its folder.</summary>
    private static string? FindAppBundle(string executablePath)
    {
        // Walks up parent by parent until the root, where GetDirectoryName returns null or empty,
        // e.g. /Apps/X.app/Contents/MacOS gives /Apps/X.app.
        for (string? folder = string.IsNullOrEmpty(executablePath) ? null : Path.GetDirectoryName(executablePath);
             !string.IsNullOrEmpty(folder);
             folder = Path.GetDirectoryName(folder))
        {
            if (folder.EndsWith(ClientUpdaterMode.AppBundleExtension, StringComparison.OrdinalIgnoreCase))
            {
                return folder;
            }
        }

        return null;
    }

    /// <summary>Appends a diagnostic line to the updater log in the temp folder, to follow the otherwise-silent updater.</summary>
    private static void Trail(string message)
    {
        try
        {
            string logPath = Path.Combine(Path.GetTempPath(), ClientUpdaterMode.LogFileName);

            // Appending from each run lets several updater runs share one log file.
            File.AppendAllText(logPath, $"{DateTime.Now:HH:mm:ss.fff} [updater-mode] {message}{Environment.NewLine}");
        }
        catch
        {
            // Trailing is diagnostic only.
        }
    }

    #endregion
}
