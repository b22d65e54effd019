/*
 * Holds one page of group summaries together with a total count, and provides ordered,
 * element-wise equality and a deep copy.
 */
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Access
{
    /// <summary>
    /// Paged result of client group administration queries.
    /// </summary>
    [MemoryPackable]
    public partial class ClientGroupsPage : ModelBase
    {
        public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
        {
            if (modelBase is not ClientGroupsPage model)
                return false;

            // TotalCount is checked first with plain equality. The length check before Zip keeps a
            // shorter Items array from matching as a prefix of a longer one.
            return TotalCount == model.TotalCount &&
                   Items.Length == model.Items.Length &&
                   Items.Zip(model.Items, (me, otherItem) => me.Is(otherItem, tolerance)).All(me => me);
        }

        public override ModelBase Clone() => new ClientGroupsPage
                                             {
                                                 TotalCount = TotalCount,
                                                 Items = Items.Select(me => (ClientGroupAdminItem)me.Clone()).ToArray()
                                             };

        /// <summary>
        /// Starts as an empty array rather than null, so Is and Clone can read Length and enumerate
        /// a freshly constructed page.
        /// </summary>
        [MemoryPackOrder(0)] public ClientGroupAdminItem[] Items { get; set; } = Array.Empty<ClientGroupAdminItem>();
        [MemoryPackOrder(1)] public int TotalCount { get; set; }
    }
}
