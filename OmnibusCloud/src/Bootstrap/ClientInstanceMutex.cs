namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// The single-instance lock: held by the first launch until disposed, seen by every later launch of the same user.
/// A named mutex on Windows; elsewhere an exclusive lock on a file in the user's local data folder, which the
/// system drops when the process ends, however it ends.
/// </summary>
internal static class ClientInstanceMutex
{
    /// <summary>
    /// Takes the lock named <paramref name="name"/>. Returns the held lock with <paramref name="isNewInstance"/> true,
    /// or null with false when another process holds it.
    /// </summary>
    public static IDisposable? Create(string name, out bool isNewInstance)
    {
        if (OperatingSystem.IsWindows())
        {
            var mutex = new Mutex(true, "Local\\" + name, out isNewInstance);

            if (isNewInstance)
                return new WindowsMutexLock(mutex);

            mutex.Dispose();
            return null;
        }

        string folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "ObneFen.Cloud.Client");
        Directory.CreateDirectory(folder);

        try
        {
            // FileShare.None takes an exclusive advisory lock (flock) on Unix, so a second open by any
            // process fails until this stream is closed.
            var lockFile = new FileStream(Path.Combine(folder, name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            isNewInstance = true;
            return lockFile;
        }
        catch (IOException)
        {
            isNewInstance = false;
            return null;
        }
    }

    private sealed class WindowsMutexLock(Mutex mutex) : IDisposable
    {
        public void Dispose()
        {
            mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
