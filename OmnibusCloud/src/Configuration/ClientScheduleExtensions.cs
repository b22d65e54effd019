using ObneFen.Cloud.Data.Client;

namespace ObneFen.Cloud.Client.Configuration;

public static class ClientScheduleExtensions
{
    public static ClientSchedule WithLocalUtcOffset(this ClientSchedule schedule)
    {
        // Offset is taken for the current instant, so it reflects daylight saving now; a schedule
        // stamped in winter and summer differs, e.g. 60 versus 120 minutes.
        schedule.UtcOffsetMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        return schedule;
    }

    /// <summary>
    /// Whether the schedule lets the client process at the given local time: an empty schedule
    /// sets no restriction, else any window containing the time allows it.
    /// </summary>
    public static bool AllowsProcessingAt(this ClientSchedule schedule, DateTime localNow)
    {
        return schedule.Windows.Count == 0 || schedule.Windows.Any(window => window.Contains(localNow));
    }
}
