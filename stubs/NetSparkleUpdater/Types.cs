// NetSparkleUpdater stand-in: a small local replacement for the update-download library the client names
// (not obtainable here), written from the client's calls only. This file: the plain types it hands around.
namespace NetSparkleUpdater.Enums
{
    /// <summary>What a signature checker verifies.</summary>
    public enum SecurityMode
    {
        /// <summary>Only downloaded files are verified; the appcast itself is taken as served.</summary>
        OnlyVerifySoftwareDownloads,
    }

    /// <summary>Outcome of an update check.</summary>
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        CouldNotDetermine,
    }
}

namespace NetSparkleUpdater.Interfaces
{
    /// <summary>Receives the updater's diagnostic lines.</summary>
    public interface ILogger
    {
        void PrintMessage(string message, params object[] arguments);
    }

    /// <summary>Narrows the items of an appcast.</summary>
    public interface IAppCastFilter
    {
        IEnumerable<AppCastItem> GetFilteredAppCastItems(IEnumerable<AppCastItem> items);
    }
}

namespace NetSparkleUpdater.Events
{
    /// <summary>Progress of a download.</summary>
    public sealed class ItemDownloadProgressEventArgs : EventArgs
    {
        public ItemDownloadProgressEventArgs(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public int ProgressPercentage { get; }
    }

    public delegate void DownloadProgressEvent(object sender, AppCastItem item, ItemDownloadProgressEventArgs args);

    public delegate void DownloadEvent(AppCastItem item, string path);

    public delegate void DownloadErrorEvent(AppCastItem item, string path, Exception exception);
}

namespace NetSparkleUpdater
{
    using NetSparkleUpdater.Enums;

    /// <summary>One release listed in an appcast.</summary>
    public sealed class AppCastItem
    {
        public string? Version { get; init; }
        public string? Channel { get; init; }
        public string? DownloadLink { get; init; }
        public string? DownloadSignature { get; init; }
        public long UpdateSize { get; init; }
    }

    /// <summary>Result of <see cref="SparkleUpdater.CheckForUpdatesQuietly"/>: the newer items, newest first.</summary>
    public sealed class UpdateInfo
    {
        public UpdateInfo(UpdateStatus status, List<AppCastItem>? updates = null)
        {
            Status = status;
            Updates = updates ?? [];
        }

        public UpdateStatus Status { get; }
        public List<AppCastItem> Updates { get; }
    }

    /// <summary>Writes the updater's diagnostic lines to the debug trace.</summary>
    public sealed class LogWriter : Interfaces.ILogger
    {
        public void PrintMessage(string message, params object[] arguments)
            => System.Diagnostics.Trace.WriteLine("netsparkle: " + (arguments.Length == 0 ? message : string.Format(message, arguments)));
    }
}
