using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Scripts;

/// <summary>
/// One page of published script packages: rows plus the unpaginated total.
/// </summary>
[MemoryPackable(GenerateType.Object)]
public partial class ScriptsPage :
    ModelBase
{
    #region Properties

    /// <summary>
    /// Rows in the requested page.
    /// </summary>
    [MemoryPackOrder(0)]
    public ScriptPackage[] Items { get; set; } = System.Array.Empty<ScriptPackage>();

    /// <summary>
    /// Total number of rows available, independent of paging.
    /// </summary>
    [MemoryPackOrder(1)]
    public int TotalCount { get; set; }

    #endregion

    #region Methods

    /// <inheritdoc />
    public override bool Is( ModelBase modelBase, double tolerance = TOLERANCE )
    {
        // Any other model type, including a null argument, compares unequal rather than throwing.
        if (modelBase is not ScriptsPage page)
        {
            return false;
        }

        // The tolerance argument is not passed on, so comparison uses the defaults of the Is
        // extensions for the count and the item array.
        return this.TotalCount.Is(page.TotalCount)
            && Items.Is(page.Items);
    }

    /// <inheritdoc />
    public override ModelBase Clone()
    {
        // Each package is cloned into a new array, so editing the copy's rows leaves this page's
        // rows untouched.
        return new ScriptsPage
        {
            Items      = Items.Select(p => (ScriptPackage)p.Clone()).ToArray(),
            TotalCount = TotalCount,
        };
    }

    #endregion
}
