using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access;

/// <summary>
/// One filter option of a usage page (a project or a counterparty group).
/// </summary>
[MemoryPackable]
public partial class UsageFilterOption : ModelBase
{
    /// <summary>
    /// Project or counterparty guid.
    /// </summary>
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    /// <summary>
    /// Human-readable label.
    /// </summary>
    [MemoryPackOrder(1)]
    public string Name { get; set; } = string.Empty;

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) =>
        modelBase is UsageFilterOption other &&
        Id.Is(other.Id) &&
        Name.Is(other.Name);

    public override ModelBase Clone() =>
        new UsageFilterOption
        {
            Id   = Id,
            Name = Name
        };
}
