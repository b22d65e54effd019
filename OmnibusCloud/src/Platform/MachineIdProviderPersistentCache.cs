using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// <see cref="IMachineIdProvider"/> decorator that persists the computed
/// machine identity to disk so the value stays stable across runs.
/// </summary>
/// <remarks>
/// <para>
/// Strategy:
/// </para>
/// <list type="number">
/// <item><description>Read persisted file first and use it if it
/// already exists and is non-empty.</description></item>
/// <item><description>Otherwise delegate to the inner provider (typically
/// the OS-specific <see cref="PlatformMachineIdProviderAdapter"/>); a failure
/// or an empty result falls back to a locally generated GUID.</description></item>
/// <item><description>Write the result to disk synchronously.</description></item>
/// </list>
/// <para>
/// Concurrent callers serialize through a single <see cref="SemaphoreSlim"/>
/// so a stampede on cold start does not race on the file write.
/// </para>
/// </remarks>
internal sealed class MachineIdProviderPersistentCache : IMachineIdProvider
{
    private readonly IMachineIdProvider _inner;
    private readonly string _filePath;
    private readonly Serilog.ILogger _logger;

    private string? _cachedValue;
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Initializes a new <see cref="MachineIdProviderPersistentCache"/>.
    /// </summary>
    /// <param name="inner">Underlying provider chain.</param>
    /// <param name="filePath">Absolute path of the cache file (parent dir is created on demand).</param>
    /// <param name="logger">Logger for cache events.</param>
    public MachineIdProviderPersistentCache(IMachineIdProvider inner, string filePath, Serilog.ILogger logger)
    {
        _inner = inner;
        _filePath = filePath;
        _logger = logger;
    }

    /// <inheritdoc/>
    public async Task<string> GetMachineIdAsync()
    {
        // Fast path without the lock. Once the value is set it never changes, so a read that skips
        // the semaphore is consistent.
        if (_cachedValue is not null)
        {
            return _cachedValue;
        }

        await _gate.WaitAsync();
        try
        {
            // Checked again after acquiring the semaphore, because an earlier holder may already
            // have filled in the value.
            if (_cachedValue is not null)
            {
                return _cachedValue;
            }

            var fromFile = TryReadFromFile();
            // A file that contains only whitespace is treated as absent, so a corrupt or empty
            // file gets regenerated and overwritten.
            if (!string.IsNullOrWhiteSpace(fromFile))
            {
                _cachedValue = fromFile;
                return fromFile;
            }

            var fresh = await TryGetFromInnerAsync();
            // Both a thrown exception and an empty result from the inner chain end up here, so the
            // caller always receives a non-empty id.
            if (string.IsNullOrWhiteSpace(fresh))
            {
                // Inner provider returned nothing usable; generate a local
                // GUID so the cache file always carries a stable identity.
                fresh = Guid.NewGuid().ToString("D");
                _logger.Warning("Machine id provider chain produced an empty identity; using locally generated GUID.");
            }

            // Even if the write fails, the value is still cached and returned. It stays stable for
            // this process, but the next run may produce a different id.
            TryWriteToFile(fresh);
            _cachedValue = fresh;
            return fresh;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<string> TryGetFromInnerAsync()
    {
        try
        {
            return await _inner.GetMachineIdAsync();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Machine id provider chain failed.");
            return string.Empty;
        }
    }

    private string? TryReadFromFile()
    {
        try
        {
            if (!File.Exists(_filePath))
            {
                return null;
            }

            // The value is trimmed so that a trailing newline added by hand editing does not
            // change the identity.
            return File.ReadAllText(_filePath).Trim();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Could not read persistent client id from {FilePath}.", _filePath);
            return null;
        }
    }

    private void TryWriteToFile(string value)
    {
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            // A bare file name has no directory part. In that case the path is relative to the
            // current directory and nothing needs creating.
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            File.WriteAllText(_filePath, value);
            _logger.Information("Persisted client id to {FilePath}.", _filePath);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Could not persist client id to {FilePath}; continuing in-memory.", _filePath);
        }
    }
}
