/*
 * Carries one page of user summary rows plus a separate total count as a MemoryPack model, with
 * element-wise equality and a clone that copies each row.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using System;
using System.Linq;

namespace ObneFen.Cloud.Data.Access
{
    [MemoryPackable]
    public partial class ExecutionUsersPage : ModelBase
    {
        [MemoryPackOrder(0)]
        public ExecutionUserAdminItem[] Items { get; set; } = Array.Empty<ExecutionUserAdminItem>();
        [MemoryPackOrder(1)]
        public int TotalCount { get; set; }

        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ExecutionUsersPage other)
                return false;

            // TotalCount is compared on its own, not derived from Items.Length. The rows are then
            // matched pair by pair in order, after the length check that stops Zip from ignoring
            // extra rows.
            return TotalCount == other.TotalCount &&
                Items.Length == other.Items.Length &&
                Items.Zip(other.Items, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
        }

        public override ModelBase Clone()
        {
            return new ExecutionUsersPage
            {
                TotalCount = TotalCount,
                Items = Items.Select(me => (ExecutionUserAdminItem)me.Clone()).ToArray()
            };
        }
    }
}
