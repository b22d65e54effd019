/*
 * Describes a machine's storage as free space in megabytes, a storage type and whether local
 * access is allowed, in a MemoryPack-serializable model with comparison and copying.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Attributes;
using ObneFen.Common.Values;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Capabilities;

[MemoryPackable]
public partial class WitCapabilitiesStorage : ModelBase, IWitCapabilitiesStorage
{
   /// <summary>
   /// MemoryPackOrder fixes each member's position in the serialized data, so renumbering changes
   /// the layout.
   /// </summary>
   [MemoryPackOrder(0)]
   [ToString]
   public long        AvailableSpaceMb      { get; init; }

   [MemoryPackOrder(1)]
   [ToString]
   public StorageType StorageType           { get; init; }

   // ReSharper disable once MemberCanBePrivate.Global
   [MemoryPackOrder(2)]
   [ToString]
   public bool        IsLocalAccessAllowed  { get; init; } = true;

   public override bool Is(
      ModelBase modelBase,
      double    tolerance = TOLERANCE)
      => modelBase is WitCapabilitiesStorage p       &&
         AvailableSpaceMb   .Is(p.AvailableSpaceMb)  &&
         StorageType        .Is(p.StorageType)        &&
         IsLocalAccessAllowed.Is(p.IsLocalAccessAllowed);

   /// <summary>
   /// The properties are init-only, so the copy is made through an object initializer, and
   /// IsLocalAccessAllowed is set explicitly rather than left at its true default.
   /// </summary>
   public override WitCapabilitiesStorage Clone()
      => new()
      {
         AvailableSpaceMb     = AvailableSpaceMb,
         StorageType          = StorageType,
         IsLocalAccessAllowed = IsLocalAccessAllowed
      };
}
