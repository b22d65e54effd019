namespace ObneFen.Cloud.Client.Services;

/// <summary>
/// Tracks whether the client is actively moving data between the local cache and the cloud.
/// </summary>
internal sealed class BlobTransferActivityTracker
{
    /// <summary>Longest stretch without reported progress that still counts as active. Guards against a leaked
    /// counter after an aborted transfer.</summary>
    public static readonly TimeSpan ProgressStallCap = TimeSpan.FromSeconds(120);

    private int _activeTransfers;
    private long _lastProgressUtcTicks;

    /// <summary>
    /// The stamp is written before the count rises, so a reader that sees the new count also sees a
    /// fresh stamp.
    /// </summary>
    public void BeginTransfer()
    {
        Volatile.Write(ref _lastProgressUtcTicks, DateTime.UtcNow.Ticks);
        Interlocked.Increment(ref _activeTransfers);
    }

    public void EndTransfer()
    {
        Interlocked.Decrement(ref _activeTransfers);
    }

    public void ReportProgress()
    {
        Volatile.Write(ref _lastProgressUtcTicks, DateTime.UtcNow.Ticks);
    }

    public bool IsActivelyTransferring
    {
        get
        {
            // A count of zero or below means idle; an unmatched EndTransfer can push it negative
            // and still reads as idle.
            if (Volatile.Read(ref _activeTransfers) <= 0)
            {
                return false;
            }
            // With no progress for 120 seconds, a transfer whose EndTransfer never ran stops
            // counting as active.
            DateTime last = new(Volatile.Read(ref _lastProgressUtcTicks), DateTimeKind.Utc);
            return DateTime.UtcNow - last < ProgressStallCap;
        }
    }
}
