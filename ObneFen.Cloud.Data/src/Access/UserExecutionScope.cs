/*
 * Serializable model of one execution scope tied to a user id. It holds a flag for running on all
 * clients, a creation timestamp, an optional update timestamp and an active flag. Is returns false
 * unless its argument is also a UserExecutionScope, then compares all six properties through
 * ValueUtils.Is. Clone builds a new instance with the same six values.
 */
namespace ObneFen.Cloud.Data.Access
{
    using MemoryPack;
    using ObneFen.Common.Abstract;

    [MemoryPackable]
    public partial class UserExecutionScope : ModelBase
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
        /// Order numbers fix each property's place in the MemoryPack binary layout, so renumbering
        /// or reusing one breaks reading data written with the old layout.
        /// </summary>
        [MemoryPackOrder(1)]
        public string UserId
        {
            get;
            set;
        }

        [MemoryPackOrder(2)]
        public bool CanRunOnAllClients
        {
            get;
            set;
        }

        [MemoryPackOrder(3)]
        public System.DateTime CreatedAtUtc
        {
            get;
            set;
        }

        [MemoryPackOrder(4)]
        public System.DateTime? UpdatedAtUtc
        {
            get;
            set;
        }

        /// <summary>
        /// Starts true, so a newly constructed scope is active until cleared.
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
            // A null argument or any other model type fails this pattern and yields false.
            if (modelBase is not UserExecutionScope other)
            {
                return false;
            }

            return
                ObneFen.Common.Values.ValueUtils.Is(Id, other.Id) &&
                ObneFen.Common.Values.ValueUtils.Is(UserId, other.UserId) &&
                ObneFen.Common.Values.ValueUtils.Is(CanRunOnAllClients, other.CanRunOnAllClients) &&
                ObneFen.Common.Values.ValueUtils.Is(CreatedAtUtc, other.CreatedAtUtc) &&
                ObneFen.Common.Values.ValueUtils.Is(UpdatedAtUtc, other.UpdatedAtUtc) &&
                ObneFen.Common.Values.ValueUtils.Is(IsActive, other.IsActive);
        }

        /// <summary>
        /// Every copied value is a value type or an immutable string, so the clone shares no
        /// mutable state with the original.
        /// </summary>
        public override ModelBase Clone()
        {
            return new UserExecutionScope
            {
                Id = Id,
                UserId = UserId,
                CanRunOnAllClients = CanRunOnAllClients,
                CreatedAtUtc = CreatedAtUtc,
                UpdatedAtUtc = UpdatedAtUtc,
                IsActive = IsActive
            };
        }
    }
}
