/*
 * Carries one client group's admin-facing summary as a MemoryPack-serializable model, with value
 * equality through Is and copying through Clone. Is and Clone each cover all eleven properties, so
 * a property added later must be added to both and must also get a MemoryPack order number.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Admin-oriented description of one client group, with the owner resolved to
    /// display name and counters of items it gathers.
    /// </summary>
    [MemoryPackable]
    public partial class ClientGroupAdminItem : ModelBase
    {
        /// <summary>
        /// Returns false for null or for any other model type. Otherwise every property must match
        /// through the Is helpers, and the tolerance parameter is not passed on to them.
        /// </summary>
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ClientGroupAdminItem model)
                return false;

            return GroupId.Is(model.GroupId) &&
                   Name.Is(model.Name) &&
                   Description.Is(model.Description) &&
                   OwnerUserId.Is(model.OwnerUserId) &&
                   OwnerDisplayName.Is(model.OwnerDisplayName) &&
                   CreatedByUserId.Is(model.CreatedByUserId) &&
                   CreatedAtUtc.Is(model.CreatedAtUtc) &&
                   IsManagedByAdmin.Is(model.IsManagedByAdmin) &&
                   IsActive.Is(model.IsActive) &&
                   ClientCount.Is(model.ClientCount) &&
                   AllowedUserCount.Is(model.AllowedUserCount);
        }

        /// <summary>
        /// Copies each property by assignment. The strings are immutable and the other properties
        /// are value types, so the copy shares no mutable state with the source.
        /// </summary>
        public override ModelBase Clone() => new ClientGroupAdminItem
                                             {
                                                 GroupId = GroupId,
                                                 Name = Name,
                                                 Description = Description,
                                                 OwnerUserId = OwnerUserId,
                                                 OwnerDisplayName = OwnerDisplayName,
                                                 CreatedByUserId = CreatedByUserId,
                                                 CreatedAtUtc = CreatedAtUtc,
                                                 IsManagedByAdmin = IsManagedByAdmin,
                                                 IsActive = IsActive,
                                                 ClientCount = ClientCount,
                                                 AllowedUserCount = AllowedUserCount
                                             };

        [MemoryPackOrder(0)] public Guid GroupId { get; set; }
        [MemoryPackOrder(1)] public string? Name { get; set; }
        [MemoryPackOrder(2)] public string? Description { get; set; }
        [MemoryPackOrder(3)] public string? OwnerUserId { get; set; }
        /// <summary>
        /// The order number, not the declaration position, sets where a member sits in the binary
        /// payload. This one is numbered 10, so it is written after AllowedUserCount (9).
        /// Renumbering any member changes the layout that data was written with.
        /// </summary>
        [MemoryPackOrder(10)] public string? OwnerDisplayName { get; set; }
        [MemoryPackOrder(4)] public string? CreatedByUserId { get; set; }
        [MemoryPackOrder(5)] public DateTime CreatedAtUtc { get; set; }
        [MemoryPackOrder(6)] public bool IsManagedByAdmin { get; set; }
        [MemoryPackOrder(7)] public bool IsActive { get; set; }
        [MemoryPackOrder(8)] public int ClientCount { get; set; }
        [MemoryPackOrder(9)] public int AllowedUserCount { get; set; }
    }
}
