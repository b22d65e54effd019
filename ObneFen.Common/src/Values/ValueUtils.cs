using System.Collections;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;

namespace ObneFen.Common.Values;

/// <summary>
/// Value comparisons used by the models' <c>Is</c> implementations.
/// </summary>
public static class ValueUtils
{
    /// <summary>
    /// Default absolute delta for comparing doubles.
    /// </summary>
    public const double DefaultDoubleDeltaTolerance = 1e-7;

    /// <summary>
    /// Same as <see cref="DefaultDoubleDeltaTolerance"/>.
    /// </summary>
    public const double Tolerance = DefaultDoubleDeltaTolerance;

    /// <summary>
    /// Same as <see cref="DefaultDoubleDeltaTolerance"/>.
    /// </summary>
    public const double Epsilon = DefaultDoubleDeltaTolerance;

    /// <summary>
    /// Ordinal string equality; two nulls are equal.
    /// </summary>
    public static bool Is(this string? me, string? other) => string.Equals(me, other, StringComparison.Ordinal);

    /// <summary>
    /// True when the values differ by at most <see cref="DefaultDoubleDeltaTolerance"/>. (A separate overload: with an
    /// optional tolerance the struct overload below would be picked for two arguments.)
    /// </summary>
    public static bool Is(this double me, double other) => me.Is(other, DefaultDoubleDeltaTolerance);

    /// <summary>
    /// True when the values differ by at most <paramref name="tolerance"/>.
    /// </summary>
    public static bool Is(this double me, double other, double tolerance)
    {
        if (me.Equals(other))
            return true;

        return Math.Abs(me - other) <= tolerance;
    }

    /// <summary>
    /// Two nulls are equal; otherwise as <see cref="Is(double, double)"/>.
    /// </summary>
    public static bool Is(this double? me, double? other) => me.Is(other, DefaultDoubleDeltaTolerance);

    /// <summary>
    /// Two nulls are equal; otherwise as <see cref="Is(double, double, double)"/>.
    /// </summary>
    public static bool Is(this double? me, double? other, double tolerance)
    {
        if (me is null || other is null)
            return me is null && other is null;

        return me.Value.Is(other.Value, tolerance);
    }

    /// <summary>
    /// Exact equality of scalars and enums.
    /// </summary>
    public static bool Is<T>(this T me, T other) where T : struct => EqualityComparer<T>.Default.Equals(me, other);

    /// <summary>
    /// Exact equality of nullable scalars and enums; two nulls are equal.
    /// </summary>
    public static bool Is<T>(this T? me, T? other) where T : struct
    {
        if (me is null || other is null)
            return me is null && other is null;

        return EqualityComparer<T>.Default.Equals(me.Value, other.Value);
    }

    /// <summary>
    /// Equality of two enum values of the same type.
    /// </summary>
    public static bool Is(this Enum? me, Enum? other) => Equals(me, other);

    /// <summary>
    /// Compares any two values: two nulls are equal, models by <see cref="ModelBase.Is"/>, sequences (but strings) element-wise
    /// in order, the rest by <see cref="object.Equals(object?)"/>.
    /// </summary>
    public static bool Check(this object? me, object? other)
    {
        if (ReferenceEquals(me, other))
            return true;

        if (me is null || other is null)
            return false;

        if (me is ModelBase model)
            return other is ModelBase otherModel && model.Is(otherModel);

        if (me is IEnumerable sequence && me is not string)
            return other is IEnumerable otherSequence && other is not string && sequence.Cast<object?>().Is(otherSequence.Cast<object?>());

        return me.Equals(other);
    }
}
