using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Status;

/// <summary>
/// The status of a job or of one of its steps (<see cref="Children"/>).
/// </summary>
public class WitProcessingStatus : ModelBase, IWitProcessingStatus
{
    public Guid                                 EngineId { get; set; }

    public Guid                                 JobId    { get; set; }

    public DateTimeOffset                       Started  { get; set; }

    public TimeSpan?                            Duration { get; set; }

    public WitProcessingResult                  Result   { get; set; }

    /// <summary>
    /// The error text of a failed job.
    /// </summary>
    public string?                              Message  { get; set; }

    public IReadOnlyList<IWitProcessingStatus>  Children { get; set; } = [];

    public IEnumerator<IWitProcessingStatus> GetEnumerator() => Children.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        return modelBase is WitProcessingStatus other &&
               EngineId.Is(other.EngineId)            &&
               JobId   .Is(other.JobId)               &&
               Started .Is(other.Started)             &&
               Duration.Is(other.Duration)            &&
               Result  .Is(other.Result)              &&
               Message .Is(other.Message)             &&
               Children.Is(other.Children);
    }

    public override WitProcessingStatus Clone()
    {
        return new WitProcessingStatus
        {
            EngineId = EngineId,
            JobId    = JobId,
            Started  = Started,
            Duration = Duration,
            Result   = Result,
            Message  = Message,
            Children = Children.ArrayClone()
        };
    }
}
