using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Capabilities;

[MemoryPackable]
public partial class WitCapabilitiesGpu : ModelBase, IWitCapabilitiesGpu
{
   [MemoryPackOrder(0)]
   [ToString]
   public GpuType     GpuType           { get; init; }

   [MemoryPackOrder(1)]
   [ToString]
   public string      ModelName         { get; init; } = string.Empty;

   [MemoryPackOrder(2)]
   [ToString]
   public long        VRamMb            { get; init; }

   [MemoryPackOrder(3)]
   [ToString]
   public GpuFeatures SupportedFeatures { get; init; }

   public override bool Is(
      ModelBase modelBase,
      double    tolerance = TOLERANCE)
      => modelBase is WitCapabilitiesGpu p                 &&
         GpuType        .Is(p.GpuType)                     &&
         ModelName      .Is(p.ModelName)                   &&
         VRamMb         .Is(p.VRamMb)                      &&
         SupportedFeatures.Is(p.SupportedFeatures);

   public override WitCapabilitiesGpu Clone()
      => new()
      {
         GpuType           = GpuType,
         ModelName         = ModelName,
         VRamMb            = VRamMb,
         SupportedFeatures = SupportedFeatures
      };
}
