using ObneFen.Common.Values;

namespace ObneFen.Common.Collections;

/// <summary>
/// Null-safe, order-sensitive comparisons of sequences and dictionaries.
/// </summary>
public static class CollectionUtils
{
    /// <summary>
    /// True when both are null, or both hold equal elements in the same order (elements compared by
    /// <see cref="ValueUtils.Check"/>: models by their <c>Is</c>).
    /// </summary>
    public static bool Is<T>(this IEnumerable<T>? me, IEnumerable<T>? other)
    {
        if (ReferenceEquals(me, other))
            return true;

        if (me is null || other is null)
            return false;

        using var left = me.GetEnumerator();
        using var right = other.GetEnumerator();

        while (true)
        {
            var hasLeft = left.MoveNext();
            var hasRight = right.MoveNext();

            if (hasLeft != hasRight)
                return false;

            if (!hasLeft)
                return true;

            if (!((object?)left.Current).Check(right.Current))
                return false;
        }
    }

    /// <summary>
    /// True when both are null, or both hold the same keys with equal values (compared by <see cref="ValueUtils.Check"/>).
    /// </summary>
    public static bool Is<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue>? me, IReadOnlyDictionary<TKey, TValue>? other)
    {
        if (ReferenceEquals(me, other))
            return true;

        if (me is null || other is null || me.Count != other.Count)
            return false;

        foreach (var pair in me)
        {
            if (!other.TryGetValue(pair.Key, out var value) || !((object?)pair.Value).Check(value))
                return false;
        }

        return true;
    }
}
