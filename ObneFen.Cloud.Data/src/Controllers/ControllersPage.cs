using System;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Controllers;

/// <summary>
/// One page of controller packages plus the total number of packages on the server.
/// </summary>
[MemoryPackable]
public partial class ControllersPage : ModelBase
{
    /// <summary>
    /// Gets or sets the requested page of controller packages.
    /// </summary>
    [MemoryPackOrder(0)]
    public ControllerPackage[] Items { get; set; } = Array.Empty<ControllerPackage>();

    /// <summary>
    /// Gets or sets the total number of controller packages stored on the server.
    /// </summary>
    [MemoryPackOrder(1)]
    public int TotalCount { get; set; }

    /// <summary>
    /// Returns whether this page is equal to another model.
    /// </summary>
    /// <param name="modelBase">Model to compare against.</param>
    /// <param name="tolerance">Floating-point comparison tolerance.</param>
    /// <returns><see langword="true" /> when equal; otherwise <see langword="false" />.</returns>
    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        // Any model that is not a ControllersPage is never equal to this page.
        if (modelBase is not ControllersPage other)
        {
            return false;
        }

        // TotalCount is checked first, which is the cheap comparison, before the item arrays are
        // compared. TotalCount counts every package on the server, not just the items on this
        // page, so it may be larger than Items.Length.
        return
            TotalCount.Is(other.TotalCount) &&
            Items.Is(other.Items);
    }

    /// <summary>
    /// Creates a clone of this page.
    /// </summary>
    /// <returns>Cloned page.</returns>
    public override ModelBase Clone() =>
        new ControllersPage
        {
            Items = Items.Select(p => (ControllerPackage)p.Clone()).ToArray(),
            TotalCount = TotalCount
        };
}
