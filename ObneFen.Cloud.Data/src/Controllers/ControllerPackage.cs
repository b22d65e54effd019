using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers;

/// <summary>
/// Controller package of the server catalogue, with its archive variants.
/// </summary>
[MemoryPackable]
public partial class ControllerPackage : ModelBase
{
    [MemoryPackOrder(0)]
    public Guid Id { get; set; }

    [MemoryPackOrder(1)]
    public string Name { get; set; } = string.Empty;

    [MemoryPackOrder(2)]
    public string Version { get; set; } = string.Empty;

    [MemoryPackOrder(3)]
    public string? Description { get; set; }

    [MemoryPackOrder(4)]
    public ControllerValidationStatus Status { get; set; }

    [MemoryPackOrder(5)]
    public ControllerArchiveVariant[] Variants { get; set; } = [];

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE) =>
        modelBase is ControllerPackage other &&
        Id.Is(other.Id) &&
        Name.Is(other.Name) &&
        Version.Is(other.Version) &&
        Description.Is(other.Description) &&
        Status.Is(other.Status) &&
        Variants.Is(other.Variants);

    public override ModelBase Clone() =>
        new ControllerPackage
        {
            Id          = Id,
            Name        = Name,
            Version     = Version,
            Description = Description,
            Status      = Status,
            Variants    = Variants.Select(variant => (ControllerArchiveVariant)variant.Clone()).ToArray()
        };
}
