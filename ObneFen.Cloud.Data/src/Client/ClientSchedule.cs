using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Active hours of a client: the time windows in which it may process, in the client's local time.
/// </summary>
[MemoryPackable]
public partial class ClientSchedule : ModelBase
{
    /// <summary>
    /// Time windows, as produced by the schedule editor.
    /// </summary>
    [MemoryPackOrder(0)]
    public List<TimeWindow> Windows { get; set; } = [];

    /// <summary>
    /// Offset of the client's local time from UTC, in minutes, so the gateway can resolve weekdays and boundaries.
    /// </summary>
    [MemoryPackOrder(1)]
    public int UtcOffsetMinutes { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) =>
        modelBase is ClientSchedule other &&
        UtcOffsetMinutes.Is(other.UtcOffsetMinutes) &&
        Windows.Is(other.Windows);

    public override ModelBase Clone() =>
        new ClientSchedule
        {
            Windows          = Windows.Select(window => (TimeWindow)window.Clone()).ToList(),
            UtcOffsetMinutes = UtcOffsetMinutes
        };
}
