namespace ObneFen.Cloud.Client.Configuration;

/// <summary>
/// Fixed names the client uses for its folders and files on disk.
/// </summary>
internal static class OmnibusCloudClient
{
    /// <summary>Folder under the per-user and machine-wide data roots that holds everything of the client.</summary>
    public const string CompanyName = "ObneFen";

    /// <summary>Folder of the installed controllers under the company folder.</summary>
    public const string ControllerStorageDirectoryName = "Controllers";

    /// <summary>Folder of the activity scratch files under the company folder.</summary>
    public const string ControllerImageCacheDirectoryName = "ControllerImageCache";

    /// <summary>File that keeps the machine identity stable across runs.</summary>
    public const string MachineIdFileName = "machine-id";

    /// <summary>Prefix of the throw-away file that proves a folder is writable.</summary>
    public const string WritableProbeFilePrefix = ".write-probe-";

    /// <summary>Guid format of the probe file names (32 digits, no hyphens).</summary>
    public const string GuidFormat = "N";
}
