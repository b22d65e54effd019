/*
 * Serializable model linking one scope id to one group id, recording when and by which user id the
 * link was added and whether it is active. Is returns false for null or any type other than
 * UserExecutionScopeGroup. Otherwise it compares all six properties through ValueUtils.Is in
 * order, stopping at the first mismatch because of the && chain. Clone copies the same six values
 * into a new instance, and since each is a value type or an immutable string, the copy shares no
 * mutable state.
 */
namespace ObneFen.Cloud.Data.Access
{
    using MemoryPack;
    using ObneFen.Common.Abstract;

    [MemoryPackable]
    public partial class UserExecutionScopeGroup : ModelBase
    {
        // ------------------------------------------------------------
        // Identity
        // ------------------------------------------------------------

        [MemoryPackOrder(0)]
        public System.Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// MemoryPackOrder values pin each property's binary position, so changing them breaks
        /// existing payloads.
        /// </summary>
        [MemoryPackOrder(1)]
        public System.Guid ScopeId
        {
            get;
            set;
        }

        [MemoryPackOrder(2)]
        public System.Guid GroupId
        {
            get;
            set;
        }

        [MemoryPackOrder(3)]
        public System.DateTime AddedAtUtc
        {
            get;
            set;
        }

        [MemoryPackOrder(4)]
        public string AddedByUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to true, so a new link counts as active unless set otherwise.
        /// </summary>
        [MemoryPackOrder(5)]
        public bool IsActive
        {
            get;
            set;
        } = true;

        // ------------------------------------------------------------
        // Model contract
        // ------------------------------------------------------------

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not UserExecutionScopeGroup other)
            {
                return false;
            }

            return
                ObneFen.Common.Values.ValueUtils.Is(Id, other.Id) &&
                ObneFen.Common.Values.ValueUtils.Is(ScopeId, other.ScopeId) &&
                ObneFen.Common.Values.ValueUtils.Is(GroupId, other.GroupId) &&
                ObneFen.Common.Values.ValueUtils.Is(AddedAtUtc, other.AddedAtUtc) &&
                ObneFen.Common.Values.ValueUtils.Is(AddedByUserId, other.AddedByUserId) &&
                ObneFen.Common.Values.ValueUtils.Is(IsActive, other.IsActive);
        }

        public override ModelBase Clone()
        {
            return new UserExecutionScopeGroup
            {
                Id = Id,
                ScopeId = ScopeId,
                GroupId = GroupId,
                AddedAtUtc = AddedAtUtc,
                AddedByUserId = AddedByUserId,
                IsActive = IsActive
            };
        }

    }
}
