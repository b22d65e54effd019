using ObneFen.Engine.Interfaces;

namespace ObneFen.Cloud.Client.Services;

/// <summary>
/// Local temp-storage implementation of <see cref="IWitTempStorage"/> that gives the engine a
/// scoped scratch area under the configured storage root. Delegates to
/// <see cref="WitTempStorageDefault"/> and sweeps leftovers of a previous process at startup.
/// </summary>
internal sealed class WitTempStorage : IWitTempStorage
{
    /// <summary>
    /// All scope and file operations are delegated to this instance.
    /// </summary>
    private readonly WitTempStorageDefault _inner;

    /// <param name="rootPath">Storage root that all scoped temp paths live under.</param>
    public WitTempStorage(string rootPath)
    {
        _inner = new WitTempStorageDefault(rootPath);

        // The sweep runs once per construction and empties the root, so only one instance should
        // exist while scopes are live.
        CleanupOrphansAtStartup();
    }

    public string RootPath => _inner.RootPath;

    /// <inheritdoc cref="IWitTempStorage.CreateScope"/>
    public string CreateScope(string label) => _inner.CreateScope(label);

    /// <inheritdoc cref="IWitTempStorage.CreateTempFile"/>
    public string CreateTempFile(string? extension = null) => _inner.CreateTempFile(extension);

    /// <inheritdoc cref="IWitTempStorage.DeleteScope"/>
    public void DeleteScope(string scopePath) => _inner.DeleteScope(scopePath);

    /// <inheritdoc cref="IWitTempStorage.DeleteFile"/>
    public void DeleteFile(string path) => _inner.DeleteFile(path);

    /// <summary>
    /// Removes any files and directories left under <see cref="RootPath"/> by a previous
    /// client process that exited before its cleanup ran.
    /// </summary>
    private void CleanupOrphansAtStartup()
    {
        try
        {
            if (!Directory.Exists(RootPath))
            {
                return;
            }

            // Directories go first, with their contents removed recursively; top-level files are
            // swept afterwards.
            foreach (string directory in Directory.EnumerateDirectories(RootPath))
            {
                // Each entry has its own guard, so one locked entry does not stop the rest of the
                // sweep.
                SafeCleanup(() => Directory.Delete(directory, recursive: true));
            }

            foreach (string file in Directory.EnumerateFiles(RootPath))
            {
                SafeCleanup(() => File.Delete(file));
            }
        }
        catch
        {
            // Best-effort; never let a startup sweep fail the client.
        }
    }

    private static void SafeCleanup(Action cleanupAction)
    {
        try
        {
            cleanupAction();
        }
        catch
        {
            // An entry still in use is skipped.
        }
    }
}
