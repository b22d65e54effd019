using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Client;

/// <summary>
/// Fenêtre horaire définissant quand le client peut se lancer.
/// </summary>
[MemoryPackable]
public partial class TimeWindow : ModelBase
{
    /// <summary>
    /// Jour de la semaine applicable. Null = tous les jours.
    /// </summary>
    [MemoryPackOrder(0)]
    public DayOfWeek? DayOfWeek { get; set; }

    /// <summary>
    /// Heure de début de la fenêtre (heure locale du client).
    /// </summary>
    [MemoryPackOrder(1)]
    public TimeOnly StartTime { get; set; }

    /// <summary>
    /// Heure de fin de la fenêtre (heure locale du client).
    /// </summary>
    [MemoryPackOrder(2)]
    public TimeOnly EndTime { get; set; }

    /// <summary>
    /// Retourne true si l'heure locale actuelle du client tombe dans cette plage.
    /// </summary>
    public bool Contains(DateTime wallClockNow)
    {
        // The day filter uses the date of wallClockNow itself. For an overnight window restricted
        // to Monday, Monday 02:00 falls inside, but Tuesday 02:00 does not.
        if (DayOfWeek.HasValue && wallClockNow.DayOfWeek != DayOfWeek.Value)
            return false;

        // Only the time of day is kept, and DateTime.Kind is ignored. The caller must pass the
        // client's local wall-clock time.
        TimeOnly time = TimeOnly.FromDateTime(wallClockNow);

        // Both bounds are inclusive. When StartTime equals EndTime, only that exact instant
        // matches.
        if (StartTime <= EndTime)
            return time >= StartTime && time <= EndTime;

        // Fenêtre à cheval sur minuit (22:00..06:00)
        return time >= StartTime || time <= EndTime;
    }

    /// <summary>
    /// Two windows are equal when the day and both bounds match.
    /// </summary>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // A null argument or another model type gives false.
        if (modelBase is not TimeWindow other) return false;

        // A null DayOfWeek, meaning every day, only matches another null.
        return DayOfWeek.Is(other.DayOfWeek) &&
               StartTime.Is(other.StartTime) &&
               EndTime.Is(other.EndTime);
    }

    /// <summary>
    /// Every field is a value type, so this copy is fully independent.
    /// </summary>
    public override ModelBase Clone() =>
        new TimeWindow
        {
            DayOfWeek = DayOfWeek,
            StartTime = StartTime,
            EndTime   = EndTime
        };
}
