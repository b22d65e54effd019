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
}
