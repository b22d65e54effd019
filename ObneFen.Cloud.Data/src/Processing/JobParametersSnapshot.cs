using MemoryPack;
using ObneFen.Common.Abstract;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// Wire snapshot of the parameters of a submitted job: the named values in parameter order.
/// </summary>
[MemoryPackable]
public partial class JobParametersSnapshot : ModelBase
{
    [MemoryPackOrder(0)]
    public JobValueSnapshot[] Items { get; set; } = Array.Empty<JobValueSnapshot>();

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not JobParametersSnapshot other || Items.Length != other.Items.Length)
            return false;

        // Comparison is positional: the same items in a different order are not equal.
        return Items.Zip(other.Items, (left, right) => left.Is(right, tolerance)).All(me => me);
    }

    public override ModelBase Clone() =>
        new JobParametersSnapshot { Items = Items.Select(item => (JobValueSnapshot)item.Clone()).ToArray() };
}
