using System;
using System.IO;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Implements <see cref="IWitTempStorage"/> on top of the host machine's own
/// temporary directory, giving processors a predictable scratch location
/// without each of them having to reinvent path construction and cleanup.
/// </summary>
public sealed class WitTempStorageDefault : IWitTempStorage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WitTempStorageDefault"/> class.
    /// </summary>
    /// <param name="rootPath">
    /// The root directory temporary files and scopes are created under. A
    /// folder in the system temporary directory is used when not specified.
    /// </param>
    public WitTempStorageDefault(string rootPath = null)
    {
        // A blank or whitespace-only argument counts as unspecified, so every instance built
        // without a usable path shares one "witengine" folder under the system temp directory.
        RootPath = string.IsNullOrWhiteSpace(rootPath)
            ? Path.Combine(Path.GetTempPath(), "witengine")
            : rootPath;

        // Failure is ignored here so construction never throws; CreateTempFile retries the
        // creation, and CreateScope surfaces the real error.
        TryCreateDirectory(RootPath);
    }

    /// <inheritdoc />
    public string RootPath { get; }

    /// <inheritdoc />
    public string CreateScope(string label)
    {
        // The label may contain separators, so it can become several nested folders, e.g.
        // "jobs/render" gives RootPath/jobs/render/<guid>.
        var safeLabel = SanitizeLabel(label);
        // The "N" format gives 32 hex digits without dashes, so two scopes with the same label
        // never collide.
        var path = Path.Combine(RootPath, safeLabel, Guid.NewGuid().ToString("N"));

        // CreateDirectory also creates RootPath and the label folders when they are missing, and
        // throws on failure instead of returning a path that does not exist.
        Directory.CreateDirectory(path);

        return path;
    }

    /// <inheritdoc />
    public string CreateTempFile(string extension = null)
    {
        // Recreates the root in case it was removed after construction, since only a path is
        // returned and the caller expects to write there directly.
        TryCreateDirectory(RootPath);

        // Only a name is generated; no file is created, so two callers can only clash if the GUIDs
        // collide.
        var fileName = Guid.NewGuid().ToString("N") + NormalizeExtension(extension);

        return Path.Combine(RootPath, fileName);
    }

    /// <inheritdoc />
    public void DeleteScope(string scopePath)
    {
        // Null and blank paths are a no-op, so callers can pass a scope that was never created.
        if (string.IsNullOrWhiteSpace(scopePath))
        {
            return;
        }

        try
        {
            if (Directory.Exists(scopePath))
            {
                // Recursive, so everything a processor left inside the scope goes with it.
                Directory.Delete(scopePath, recursive: true);
            }
        }
        catch
        {
            // Best-effort cleanup only - failing to delete a scope must never
            // mask the actual outcome of the processing that owned it.
        }
    }

    /// <inheritdoc />
    public void DeleteFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Same rationale as DeleteScope.
        }
    }

    /// <summary>
    /// Creates <paramref name="path"/> when missing, ignoring any failure so
    /// later operations produce a clearer error of their own.
    /// </summary>
    /// <param name="path">The directory to create.</param>
    private static void TryCreateDirectory(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
        }
        catch
        {
            // Intentionally ignored.
        }
    }

    /// <summary>
    /// Turns an arbitrary string into a safe relative path by splitting it on
    /// path separators and replacing characters the file system forbids.
    /// </summary>
    /// <param name="label">The raw label.</param>
    /// <returns>A filesystem-safe version of <paramref name="label"/>.</returns>
    private static string SanitizeLabel(string label)
    {
        // Null, empty and whitespace labels all map to the same "scope" folder.
        if (string.IsNullOrWhiteSpace(label))
        {
            return "scope";
        }

        // Empty segments are dropped, so "a//b" and "/a/" become "a/b" and "a"; a label made only
        // of separators leaves no segments.
        var segments = label.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        var invalid = Path.GetInvalidFileNameChars();

        for (var i = 0; i < segments.Length; i++)
        {
            var chars = segments[i].ToCharArray();

            for (var j = 0; j < chars.Length; j++)
            {
                // Each forbidden character becomes '_', e.g. "a:b" gives "a_b"; the forbidden set
                // depends on the platform.
                if (Array.IndexOf(invalid, chars[j]) >= 0)
                {
                    chars[j] = '_';
                }
            }

            segments[i] = new string(chars);
        }

        // A label made only of separators falls back to "scope" rather than putting the GUID
        // folder directly under RootPath.
        return segments.Length == 0 ? "scope" : Path.Combine(segments);
    }

    /// <summary>
    /// Normalizes a caller-provided extension to start with a dot, tolerating
    /// both <c>.ext</c> and <c>ext</c>.
    /// </summary>
    /// <param name="extension">The raw extension, possibly null.</param>
    /// <returns>The normalized extension, possibly empty.</returns>
    private static string NormalizeExtension(string extension)
    {
        // Null or blank gives a name with no extension.
        if (string.IsNullOrWhiteSpace(extension))
        {
            return string.Empty;
        }

        // "txt" and ".txt" both give ".txt"; a value such as "..txt" is kept as it is.
        return extension.StartsWith('.') ? extension : "." + extension;
    }
}
