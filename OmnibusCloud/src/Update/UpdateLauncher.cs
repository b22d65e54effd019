using System.Diagnostics;

using ObneFen.Cloud.Client.Bootstrap;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Hands the downloaded installer to a copy of the running executable, started from a scratch directory, so the
/// update can complete once this process has exited.
/// </summary>
public sealed class UpdateLauncher
{
    /// <summary>
    /// Every failure in Launch is logged here and reported as false, never thrown.
    /// </summary>
    readonly Serilog.ILogger _logger;

    public UpdateLauncher(Serilog.ILogger logger)
    {
        _logger = logger;
    }

    /// <param name="installerPath">The downloaded, checksum-verified installer.</param>
    public bool Launch(string installerPath)
    {
        try
        {
            var executable = Environment.ProcessPath;

            // The copy and the --update-target argument both need a real path to the running
            // executable.
            if (string.IsNullOrEmpty(executable) || !File.Exists(executable))
            {
                _logger.Warning("Update launch skipped: the running executable path is unavailable");
                return false;
            }

            // A fresh GUID-named directory per launch, so earlier helper copies are never
            // overwritten.
            var workDir = Path.Combine(Path.GetTempPath(), "ObneFen.Cloud.Updater-" + Guid.NewGuid().ToString("N"));

            // The helper runs from a scratch copy so it never executes out of whatever is about to be replaced:
            // on macOS the whole .app bundle is reproduced, elsewhere the executable's directory is copied.
            string helper;

            // Without an enclosing .app directory, macOS falls through to the plain directory
            // copy.
            if (OperatingSystem.IsMacOS() && TryFindBundleRoot(executable, out var bundleRoot))
            {
                Directory.CreateDirectory(workDir);

                var scratchDir = Path.Combine(workDir, Path.GetFileName(bundleRoot));

                if (!CopyBundle(bundleRoot, scratchDir))
                {
                    _logger.Warning("Update extraction did not produce a bundle: {ScratchDir}", scratchDir);
                    return false;
                }

                // The helper is the executable at its own bundle-relative location in the copy.
                helper = Path.Combine(scratchDir, Path.GetRelativePath(bundleRoot, executable));
            }
            else
            {
                var directory = Path.GetDirectoryName(executable);

                if (string.IsNullOrEmpty(directory))
                    return false;

                // The whole directory is copied, so the helper finds its dependencies next to it.
                CopyDirectory(directory, workDir);

                helper = Path.Combine(workDir, Path.GetFileName(executable));
            }

            // Checked after either branch because the expected file name may not exist in the
            // copy.
            if (!File.Exists(helper))
            {
                _logger.Warning("Update helper is missing: {Helper}", helper);
                return false;
            }

            // Copying may lose the execute bit on Unix, which would stop the helper from starting.
            MarkExecutable(helper);

            // The working directory is the scratch copy, never the install location.
            var start = new ProcessStartInfo(helper)
            {
                UseShellExecute  = false,
                WorkingDirectory = Path.GetDirectoryName(helper)
            };

            // Everything the helper needs to finish unattended.
            start.ArgumentList.Add(ClientBootstrapOptions.MODE);
            // ArgumentList passes each value as one argument, so paths with spaces need no
            // quoting.
            start.ArgumentList.Add(ClientUpdaterModeRunner.MODE_VALUE);
            start.ArgumentList.Add(ClientUpdaterMode.InstallerPathArgument);
            start.ArgumentList.Add(installerPath);
            start.ArgumentList.Add(ClientUpdaterMode.CallerPathArgument);
            start.ArgumentList.Add(executable);

            // Launch does not wait for the helper; it returns true once the process has been
            // started.
            Process.Start(start);

            _logger.Information("Update installer launched from {Helper}", helper);
            return true;
        }
        catch (Exception exception)
        {
            _logger.Warning(exception, "Update launch failed");
            return false;
        }
    }

    /// <summary>
    /// Locates the .app bundle containing <paramref name="executable"/>: the nearest ancestor directory whose name
    /// ends in .app.
    /// </summary>
    static bool TryFindBundleRoot(string executable, out string bundleRoot)
    {
        // Walks up from the executable's directory until the root, where GetDirectoryName returns
        // null.
        for (var directory = Path.GetDirectoryName(executable); !string.IsNullOrEmpty(directory); directory = Path.GetDirectoryName(directory))
        {
            // Case-insensitive, so "MyApp.APP" also counts as a bundle root.
            if (directory.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
            {
                bundleRoot = directory;
                return true;
            }
        }

        bundleRoot = string.Empty;
        return false;
    }

    /// <summary>
    /// Reproduces the bundle at <paramref name="destinationDir"/> with an external system tool.
    /// </summary>
    static bool CopyBundle(string sourcePath, string destinationDir)
    {
        var start = new ProcessStartInfo("/usr/bin/ditto")
        {
            UseShellExecute = false
        };

        start.ArgumentList.Add(sourcePath);
        start.ArgumentList.Add(destinationDir);

        using var process = Process.Start(start);

        // false only when the process could not be started at all
        if (process is null)
            return false;

        // Blocks until the tool exits; a zero exit code is the only success.
        process.WaitForExit();

        return process.ExitCode == 0;
    }

    /// <summary>
    /// Mirrors a directory tree into a scratch directory so the helper runs from outside whatever is
    /// about to be replaced.
    /// </summary>
    static void CopyDirectory(string source, string destination)
    {
        Directory.CreateDirectory(destination);

        foreach (var file in Directory.EnumerateFiles(source))
        {
            // Existing files are overwritten, so the copy is complete even if the destination
            // exists.
            File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
        }

        foreach (var directory in Directory.EnumerateDirectories(source))
        {
            CopyDirectory(directory, Path.Combine(destination, Path.GetFileName(directory)));
        }
    }

    /// <summary>
    /// Makes the helper executable. No-op on Windows.
    /// </summary>
    static void MarkExecutable(string path)
    {
        // Windows has no Unix file mode, so there is nothing to set.
        if (OperatingSystem.IsWindows())
            return;

        try
        {
            // Existing permission bits are kept; only execute is added for user, group and other.
            var mode = File.GetUnixFileMode(path);

            File.SetUnixFileMode(path, mode
                | UnixFileMode.UserExecute
                | UnixFileMode.GroupExecute
                | UnixFileMode.OtherExecute);
        }
        catch
        {
            // Best effort.
        }
    }
}
