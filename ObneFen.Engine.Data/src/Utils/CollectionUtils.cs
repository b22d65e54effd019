/*
 * Provides element-wise cloning for sequences, arrays and dictionary values whose items implement
 * ICloneable, casting each Clone result back to the item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObneFen.Engine.Data.Utils;

public static class CollectionUtils
{
    /// <summary>
    /// The result is lazy: items are cloned each time it is enumerated, so enumerating twice yields
    /// two separate sets of copies.
    /// </summary>
    public static IEnumerable<T>                 Clone<T>(this IEnumerable<T>              me) where T : ICloneable
    {
        return me.Select(item => (T)item.Clone());
    }

    public static T[]                            ArrayClone<T>(this IEnumerable<T>         me) where T : ICloneable
    {
        return me.Select(item => (T)item.Clone()).ToArray();
    }

    /// <summary>
    /// This overload is picked for T[] arguments because it is more specific than the IEnumerable
    /// one.
    /// </summary>
    public static T[]                            ArrayClone<T>(this T[]                    me) where T : ICloneable
    {
        return me.Select(item => (T)item.Clone()).ToArray();
    }

    public static IReadOnlyDictionary<TKey, TValue> Clone<TKey, TValue>(this IDictionary<TKey, TValue> me) where TValue : ICloneable
    {
        // Keys are reused as they are; only values are cloned. The cast throws
        // InvalidCastException if a Clone returns an object of another type.
        return me.ToDictionary(pair => pair.Key, pair => (TValue)pair.Value.Clone());
    }
}
