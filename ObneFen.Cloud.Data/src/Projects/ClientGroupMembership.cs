using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Projects;

/// <summary>
/// Association between a client and a group
/// </summary>
[MemoryPackable]
public partial class ClientGroupMembership : ModelBase
{
	#region Object

	/// <inheritdoc />
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// A group or other model with the same Id never matches; the tolerance is unused since no
		// member is floating point.
		if(modelBase is not ClientGroupMembership membership)
			return false;

		// Covers all six serialized members; keep this list, Clone and the MemoryPackOrder indices
		// in step when adding a property.
		return Id.Is(membership.Id)
		    && ClientId.Is(membership.ClientId)
		    && GroupId.Is(membership.GroupId)
		    && JoinedAtUtc.Is(membership.JoinedAtUtc)
		    && JoinedByUserId.Is(membership.JoinedByUserId)
		    && IsActive.Is(membership.IsActive);
	}

	/// <inheritdoc />
	public override ModelBase Clone()
	{
		// All members are Guid, DateTime, bool or string, so this flat copy is fully independent
		// of the source.
		return new ClientGroupMembership
		{
			Id = Id,
			ClientId = ClientId,
			GroupId = GroupId,
			JoinedAtUtc = JoinedAtUtc,
			JoinedByUserId = JoinedByUserId,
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
	/// Client identifier
	/// </summary>
	[MemoryPackOrder(1)]
	public Guid ClientId { get; set; }

	/// <summary>
	/// Group identifier
	/// </summary>
	[MemoryPackOrder(2)]
	public Guid GroupId { get; set; }

	/// <summary>
	/// Date the client joined the group (UTC)
	/// </summary>
	[MemoryPackOrder(3)]
	public DateTime JoinedAtUtc { get; set; }

	/// <summary>
	/// Identifier of the user who added this membership
	/// </summary>
	[MemoryPackOrder(4)]
	public string JoinedByUserId { get; set; } = null!;

	/// <summary>
	/// Indicates whether this membership is active
	/// </summary>
	[MemoryPackOrder(5)]
	public bool IsActive { get; set; } = true;

	#endregion
}
