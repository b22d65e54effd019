/*
 * Bundles one user's summary with the groups they may run on, the groups they own and their
 * clients, for MemoryPack transport. Is compares the user and then each array pair by pair in
 * order, passing the tolerance down. Clone copies the user and every array element through their
 * own Clone methods, so the copy shares no arrays with the source.
 */
using MemoryPack;
using ObneFen.Cloud.Data.Client;
using ObneFen.Common.Abstract;
using System;
using System.Linq;

namespace ObneFen.Cloud.Data.Access
{
    [MemoryPackable]
    public partial class ExecutionUserDetails : ModelBase
    {
        /// <summary>
        /// The defaults give a new instance a user object and zero-length arrays instead of nulls.
        /// </summary>
        [MemoryPackOrder(0)]
        public ExecutionUserAdminItem User { get; set; } = new();

        [MemoryPackOrder(1)]
        public ExecutionGroupOption[] AllowedGroups { get; set; } = Array.Empty<ExecutionGroupOption>();

        [MemoryPackOrder(2)]
        public ClientGroupAdminItem[] OwnedGroups { get; set; } = Array.Empty<ClientGroupAdminItem>();

        [MemoryPackOrder(3)]
        public CloudClient[] Clients { get; set; } = Array.Empty<CloudClient>();

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ExecutionUserDetails other)
                return false;

            // Each length check must come before its Zip, because Zip stops at the shorter array:
            // without it, [a] and [a, b] would compare equal. Elements are matched by position, so
            // the same groups or clients in a different order compare unequal.
            return User.Is(other.User, tolerance) &&
                AllowedGroups.Length == other.AllowedGroups.Length &&
                AllowedGroups.Zip(other.AllowedGroups, (me, otherGroup) => me.Is(otherGroup, tolerance)).All(me => me) &&
                OwnedGroups.Length == other.OwnedGroups.Length &&
                OwnedGroups.Zip(other.OwnedGroups, (me, otherGroup) => me.Is(otherGroup, tolerance)).All(me => me) &&
                Clients.Length == other.Clients.Length &&
                Clients.Zip(other.Clients, (me, otherClient) => me.Is(otherClient, tolerance)).All(me => me);
        }

        public override ModelBase Clone()
        {
            return new ExecutionUserDetails
            {
                User = (ExecutionUserAdminItem)User.Clone(),
                AllowedGroups = AllowedGroups.Select(me => (ExecutionGroupOption)me.Clone()).ToArray(),
                OwnedGroups = OwnedGroups.Select(me => (ClientGroupAdminItem)me.Clone()).ToArray(),
                Clients = Clients.Select(me => (CloudClient)me.Clone()).ToArray()
            };
        }
    }
}
