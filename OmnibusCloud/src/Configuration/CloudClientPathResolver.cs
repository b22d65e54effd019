/*
 * Picks writable directories for controller storage, activity temp files and the machine id file,
 * preferring a configured or application data path and falling back to one under the system temp
 * directory. Each resolver builds a primary and a fallback path and passes them to
 * PathWithFallback, which tests each one by creating the directory and then writing and deleting
 * an empty probe file.
 */
namespace ObneFen.Cloud.Client.Configuration;

internal static class CloudClientPathResolver
{
    public static string ResolveControllerStoragePath(CloudClientSettings settings)
    {
        return PathWithFallback(
            !string.IsNullOrWhiteSpace(settings.ControllerStoragePath)
                ? settings.ControllerStoragePath
                : Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    OmnibusCloudClient.CompanyName,
                    OmnibusCloudClient.ControllerStorageDirectoryName),
            Path.Combine(
                Path.GetTempPath(),
                OmnibusCloudClient.CompanyName,
                OmnibusCloudClient.ControllerStorageDirectoryName));
    }

    public static string ResolveActivityTempDirectory(CloudClientSettings settings)
    {
        return PathWithFallback(
            !string.IsNullOrWhiteSpace(settings.ActivityTempDirectory)
                ? settings.ActivityTempDirectory
                : Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    OmnibusCloudClient.CompanyName,
                    OmnibusCloudClient.ControllerImageCacheDirectoryName),
            Path.Combine(
                Path.GetTempPath(),
                OmnibusCloudClient.CompanyName,
                OmnibusCloudClient.ControllerImageCacheDirectoryName));
    }

    /// <summary>
    /// Unlike the other resolvers, this takes no settings override and probes the company folder
    /// rather than the file itself.
    /// </summary>
    public static string ResolveMachineIdFile()
    {
        string companyRoot = PathWithFallback(
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                OmnibusCloudClient.CompanyName),
            Path.Combine(
                Path.GetTempPath(),
                OmnibusCloudClient.CompanyName));

        return Path.Combine(companyRoot, OmnibusCloudClient.MachineIdFileName);
    }

    /// <summary>
    /// When neither probe succeeds, the primary is returned, so callers get a path that may not be
    /// writable.
    /// </summary>
    private static string PathWithFallback(string primary, string fallback)
    {
        if (TryCreateWritableDirectory(primary))
        {
            return primary;
        }

        return TryCreateWritableDirectory(fallback)
            ? fallback
            : primary;
    }

    /// <summary>
    /// Creating the directory alone does not prove write access, so the probe file checks it. Any
    /// exception, such as access denied, counts as not writable.
    /// </summary>
    private static bool TryCreateWritableDirectory(string directory)
    {
        try
        {
            Directory.CreateDirectory(directory);

            // A new GUID for each probe keeps concurrent callers from colliding on the same file
            // name.
            string probePath = Path.Combine(
                directory,
                OmnibusCloudClient.WritableProbeFilePrefix + Guid.NewGuid().ToString(OmnibusCloudClient.GuidFormat));

            File.WriteAllText(probePath, string.Empty);
            File.Delete(probePath);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
