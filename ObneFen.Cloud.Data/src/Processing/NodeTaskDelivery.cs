using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// A task the gateway pushes to a client: the activity to run on the variable pool and the names
/// of the variables to return. The activity and the pool's variables are read once the controller
/// declaring their types is loaded.
/// </summary>
[MemoryPackable]
public partial class NodeTaskDelivery : ModelBase
{
    /// <summary>Task id, echoed by <see cref="NodeTaskResult.TaskId"/> and used to cancel.</summary>
    [MemoryPackOrder(0)] public Guid TaskId { get; set; }

    /// <summary>Job the task belongs to, echoed by <see cref="NodeTaskResult.JobId"/>.</summary>
    [MemoryPackOrder(1)] public Guid JobId { get; set; }

    /// <summary>Batch the task belongs to, for progress reports.</summary>
    [MemoryPackOrder(2)] public Guid BatchId { get; set; }

    /// <summary>The activity to run.</summary>
    [MemoryPackOrder(3)]
    [MemoryPackAllowSerialize]
    public IWitActivity? Activity { get; set; }

    /// <summary>The variable pool the activity operates on.</summary>
    [MemoryPackOrder(4)] public WitVariableCollection? Pool { get; set; }

    /// <summary>Names of the variables to return.</summary>
    [MemoryPackOrder(5)] public string[] ReturnVariables { get; set; } = [];

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not NodeTaskDelivery other) return false;

        return TaskId.Is(other.TaskId) &&
               JobId.Is(other.JobId) &&
               BatchId.Is(other.BatchId) &&
               Activity.Check(other.Activity) &&
               Pool.Check(other.Pool) &&
               ReturnVariables.Check(other.ReturnVariables);
    }

    public override ModelBase Clone() => new NodeTaskDelivery
    {
        TaskId = TaskId,
        JobId = JobId,
        BatchId = BatchId,
        Activity = (IWitActivity?)Activity?.Clone(),
        Pool = Pool?.Clone(),
        ReturnVariables = ReturnVariables.ToArray(),
    };
}
