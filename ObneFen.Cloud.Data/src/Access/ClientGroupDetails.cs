/*
 * Bundles one group summary with its clients and allowed users into a single serializable model,
 * and compares and copies those three parts member by member.
 */
using MemoryPack;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Full admin view of one client group: the group, its clients and allowed users.
    /// </summary>
    [MemoryPackable]
    public partial class ClientGroupDetails : ModelBase
    {
        /// <summary>
        /// Array lengths are checked before each Zip because Zip stops at the shorter sequence.
        /// Without the check, clients [a, b] against [a] would yield one matching pair and pass.
        /// Elements are matched by position, so the same clients in another order compare unequal.
        /// </summary>
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ClientGroupDetails model)
                return false;

            return Group.Is(model.Group, tolerance) &&
                   Clients.Length == model.Clients.Length &&
                   Clients.Zip(model.Clients, (me, otherClient) => me.Is(otherClient, tolerance)).All(me => me) &&
                   AllowedUsers.Length == model.AllowedUsers.Length &&
                   AllowedUsers.Zip(model.AllowedUsers, (me, otherUser) => me.Is(otherUser, tolerance)).All(me => me);
        }

        /// <summary>
        /// Makes a deep copy: each nested model is cloned and cast back to its own type, so edits
        /// to the copy leave the source's group, clients and users untouched.
        /// </summary>
        public override ModelBase Clone() => new ClientGroupDetails
                                             {
                                                 Group = (ClientGroupAdminItem)Group.Clone(),
                                                 Clients = Clients.Select(me => (CloudClient)me.Clone()).ToArray(),
                                                 AllowedUsers = AllowedUsers.Select(me => (ExecutionUserAdminItem)me.Clone()).ToArray()
                                             };

        [MemoryPackOrder(0)] public ClientGroupAdminItem Group { get; set; } = new();
        [MemoryPackOrder(1)] public CloudClient[] Clients { get; set; } = Array.Empty<CloudClient>();
        [MemoryPackOrder(2)] public ExecutionUserAdminItem[] AllowedUsers { get; set; } = Array.Empty<ExecutionUserAdminItem>();
    }
}
