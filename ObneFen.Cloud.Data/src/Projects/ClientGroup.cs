using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Projects;

/// <summary>
/// A named client group defining fine-grained access to contexts within projects
/// </summary>
[MemoryPackable]
public partial class ClientGroup : ModelBase
{
	#region Object

	/// <inheritdoc />
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// Any other model type, including another ModelBase subclass or null, is never equal; the
		// tolerance argument is not used because no member here is floating point.
		if(modelBase is not ClientGroup clientGroup)
			return false;

		// Every serialized member is compared, so a property added later must be added here and in
		// Clone too, or copies will stop comparing equal.
		return Id.Is(clientGroup.Id)
		    && Name.Is(clientGroup.Name)
		    && Description.Is(clientGroup.Description)
		    && OwnerUserId.Is(clientGroup.OwnerUserId)
		    && CreatedAtUtc.Is(clientGroup.CreatedAtUtc)
		    && CreatedByUserId.Is(clientGroup.CreatedByUserId)
		    && IsManagedByAdmin.Is(clientGroup.IsManagedByAdmin)
		    && IsActive.Is(clientGroup.IsActive);
	}

	/// <inheritdoc />
	public override ModelBase Clone()
	{
		// Copies member by member; strings are immutable and the rest are value types, so the copy
		// shares nothing that can change under it.
		return new ClientGroup
		{
			Id = Id,
			Name = Name,
			Description = Description,
			OwnerUserId = OwnerUserId,
			CreatedAtUtc = CreatedAtUtc,
			CreatedByUserId = CreatedByUserId,
			IsManagedByAdmin = IsManagedByAdmin,
			IsActive = IsActive
		};
	}

	#endregion

	#region Properties

	/// <summary>
	/// Unique identifier
	/// </summary>
	[MemoryPackOrder(0)]
	public Guid Id { get; set; }

	/// <summary>
	/// Display name
	/// </summary>
	[MemoryPackOrder(1)]
	public string Name { get; set; } = null!;

	/// <summary>
	/// Optional description
	/// </summary>
	[MemoryPackOrder(2)]
	public string? Description { get; set; }

	/// <summary>
	/// Owner user identifier (who manages this group)
	/// </summary>
	[MemoryPackOrder(3)]
	public string OwnerUserId { get; set; } = null!;

	/// <summary>
	/// Creation timestamp (UTC)
	/// </summary>
	[MemoryPackOrder(4)]
	public DateTime CreatedAtUtc { get; set; }

	/// <summary>
	/// Identifier of the user who created this group
	/// </summary>
	[MemoryPackOrder(5)]
	public string? CreatedByUserId { get; set; }

	/// <summary>
	/// Whether the Admin group controls this group.
	/// When true, the group cannot be modified except by Admin members.
	/// </summary>
	[MemoryPackOrder(6)]
	public bool IsManagedByAdmin { get; set; }

	/// <summary>
	/// Indicates whether this group is active
	/// </summary>
	[MemoryPackOrder(7)]
	public bool IsActive { get; set; } = true;

	#endregion
}
