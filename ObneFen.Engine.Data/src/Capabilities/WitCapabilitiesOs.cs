/*
 * Describes a machine's operating system as a platform and a version string, in a
 * MemoryPack-serializable model with comparison and copying.
 */
using System.Runtime.InteropServices;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Capabilities;

[MemoryPackable]
public partial class WitCapabilitiesOs : ModelBase, IWitCapabilitiesOs
{
   /// <summary>
   /// OSPlatform is not a MemoryPack type, so this attribute lets it be serialized.
   /// </summary>
   [MemoryPackAllowSerialize]
   [MemoryPackOrder(0)]
   [ToString]
   public OSPlatform? Platform { get; init; }

   [MemoryPackOrder(1)]
   [ToString]
   public string Version   { get; init; } = string.Empty;

   /// <summary>
   /// Nullable Equals counts two null platforms as equal without throwing.
   /// </summary>
   public override bool Is(
      ModelBase modelBase,
      double    tolerance = TOLERANCE)
      => modelBase is WitCapabilitiesOs p &&
         Platform.Equals(p.Platform)      &&
         Version.Is(p.Version);

   public override WitCapabilitiesOs Clone()
      => new()
      {
         Platform = Platform,
         Version  = Version
      };
}
