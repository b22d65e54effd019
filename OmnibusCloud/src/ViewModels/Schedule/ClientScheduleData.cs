namespace ObneFen.Cloud.Client.ViewModels.Schedule
{
    using System.Collections.Generic;
    using System.Text.Json;
    using ObneFen.Cloud.Data.Client;

    /// <summary>
    /// Text form of the client's schedule in the <c>ScheduleData</c> setting: the JSON array of its
    /// time windows. The UTC offset is not stored; it is stamped when the schedule is sent.
    /// </summary>
    public static class ClientScheduleData
    {
        /// <summary>
        /// A blank or unreadable value gives an empty schedule (no restriction).
        /// </summary>
        public static ClientSchedule Read(string? scheduleData)
        {
            if (string.IsNullOrWhiteSpace(scheduleData))
            {
                return new ClientSchedule();
            }

            try
            {
                return new ClientSchedule
                {
                    Windows = JsonSerializer.Deserialize<List<TimeWindow>>(scheduleData) ?? [],
                };
            }
            catch (JsonException)
            {
                return new ClientSchedule();
            }
        }

        public static string Write(ClientSchedule schedule) => JsonSerializer.Serialize(schedule.Windows);
    }
}
