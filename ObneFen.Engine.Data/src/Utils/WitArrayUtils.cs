/*
 * Resolves every element of an IWitArray against the variables collection into a new array and
 * fails as a whole if any element fails. The untyped path resolves elements with TryGetObject and
 * the typed one with TryGetValue<TValue>. TryGetObject here returns the resolved list as a single
 * object.
 */
using System.Collections.Generic;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class WitArrayUtils
{
    public static bool TryGetObject(
        this IWitVariablesCollection me,
        IWitArray                    array,
        out object?                  value)
    {
        value = null;

        if(me.TryGetCollection(array, out IReadOnlyList<object?>? collection))
        {
            value = collection;
        }

        // A successful TryGetCollection always sets a non-null array, so this test matches its
        // result.
        return value != null;
    }

    public static bool TryGetCollection(
        this IWitVariablesCollection me,
        IWitArray                    array,
        out IReadOnlyList<object?>?  value)
    {
        // An element that resolves to null, such as a WitConstantNull, is stored as null and does
        // not cause failure.
        object?[] result = new object[array.Count];
        
        for(int i = 0; i < array.Count; i++)
        {
            // An element that is itself an array goes through TryGetObject's IWitArray case, so
            // nested arrays become nested lists.
            if(me.TryGetObject(array[i], out object? element))
            {
                result[i] = element;
            }
            else
            {
                // No partial result is returned: at the first element that fails, the filled part
                // is discarded and value becomes null.
                value = null;
                
                return false;
            }
        }

        value = result;
        
        return true;
    }

    public static bool                           TryGetCollection<TValue>(
        this IWitVariablesCollection me, 
        IWitArray                    array,
        out IReadOnlyList<TValue>?   value)
    {
        // Same loop as the untyped version, but each element must convert to TValue through
        // TryGetValue.
        TValue[] result = new TValue[array.Count];
        
        for(int i = 0; i < array.Count; i++)
        {
            if(me.TryGetValue(array[i], out TValue? element))
            {
                result[i] = element;
            }
            else
            {
                value = null;
                
                return false;
            }
        }

        value = result;
        
        return true;
    }
}
