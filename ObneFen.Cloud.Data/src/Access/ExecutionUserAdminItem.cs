/*
 * Holds one user's summary row (id, display name, email, an all-clients flag and three counts) as
 * a MemoryPack-serializable model. Is compares all seven properties through the Is extension calls
 * and rejects any other model type. Clone copies each property into a new instance.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access
{
    [MemoryPackable]
    public partial class ExecutionUserAdminItem : ModelBase
    {
        /// <summary>
        /// MemoryPack writes members by these order numbers, not by declaration order, so
        /// DisplayName (5) and Email (6) are written after the counts; renumbering changes the
        /// binary layout and breaks reading data written before.
        /// </summary>
        [MemoryPackOrder(0)]
        public string UserId { get; set; }
        [MemoryPackOrder(5)]
        public string DisplayName { get; set; }
        [MemoryPackOrder(6)]
        public string Email { get; set; }
        [MemoryPackOrder(1)]
        public bool CanRunOnAllClients { get; set; }
        [MemoryPackOrder(2)]
        public int AllowedGroupCount { get; set; }
        [MemoryPackOrder(3)]
        public int OwnedGroupCount { get; set; }
        [MemoryPackOrder(4)]
        public int ClientCount { get; set; }

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            // A null argument or any other ModelBase subtype makes this return false instead of
            // throwing.
            if (modelBase is not ExecutionUserAdminItem other)
                return false;

            return UserId.Is(other.UserId) &&
                   DisplayName.Is(other.DisplayName) &&
                   Email.Is(other.Email) &&
                   CanRunOnAllClients.Is(other.CanRunOnAllClients) &&
                   AllowedGroupCount.Is(other.AllowedGroupCount) &&
                   OwnedGroupCount.Is(other.OwnedGroupCount) &&
                   ClientCount.Is(other.ClientCount);
        }

        public override ModelBase Clone()
        {
            return new ExecutionUserAdminItem
            {
                UserId = UserId,
                DisplayName = DisplayName,
                Email = Email,
                CanRunOnAllClients = CanRunOnAllClients,
                AllowedGroupCount = AllowedGroupCount,
                OwnedGroupCount = OwnedGroupCount,
                ClientCount = ClientCount
            };
        }
    }
}
