using System;
using System.Collections.Generic;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;

namespace ObneFen.Identity.Contracts.Shared.Results;

/// <summary>
/// Contract-level paginated list result. Carries a single page of items
/// plus the total number of matching rows so the main app can render
/// pagination controls. Extends <see cref="ResultBase{TSelf}"/> so the
/// standard Status / ErrorMessage / ReauthRequired vocabulary crosses the
/// wire without re-defining the failure-shaping helpers.
/// </summary>
/// <typeparam name="T">Item type carried by the page.</typeparam>
[MemoryPackable]
public partial class ResultPaged<T> : ResultBase<ResultPaged<T>>
{
    /// <summary>
    /// The page of items. Defaults to an empty array; deserialized payloads
    /// may still return null if the wire shape omits the field.
    /// </summary>
    [MemoryPackOrder(3)]
    public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();

    /// <summary>
    /// Total count of rows matching the same filter predicate, ignoring
    /// <c>Skip</c> and <c>Take</c>. Drives the last-page button and the
    /// "showing X-Y of Z" footer string.
    /// </summary>
    [MemoryPackOrder(4)]
    public int TotalCount { get; set; }

    /// <summary>
    /// Creates a successful paged result. Auth flags are pinned to false.
    /// </summary>
    /// <param name="items">Page of items; null is stored as an empty page.</param>
    /// <param name="totalCount">Total number of matching rows.</param>
    /// <param name="message">Optional informational message.</param>
    public static ResultPaged<T> Success(IReadOnlyList<T>? items, int totalCount, string? message = null) =>
        new()
        {
            Status = ResultStatus.Success,
            ErrorMessage = message,
            ReauthRequired = false,
            Items = items ?? Array.Empty<T>(),
            TotalCount = totalCount
        };

    /// <inheritdoc />
    public override bool Is(ObneFen.Common.Abstract.ModelBase? modelBase, double tolerance = ValueUtils.DefaultDoubleDeltaTolerance) =>
        modelBase is ResultPaged<T> that && base.Is(that, tolerance) &&
            CollectionUtils.Is(Items, that.Items) && ValueUtils.Is(TotalCount, that.TotalCount);

    /// <inheritdoc />
    public override ResultPaged<T> Clone() => new()
    {
        Status = Status,
        ErrorMessage = ErrorMessage,
        ReauthRequired = ReauthRequired,
        Items = Items.ToArray(),
        TotalCount = TotalCount
    };
}
