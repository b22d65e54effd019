/*
 * Resolves a parameter to a list according to its kind. An explicit null constant succeeds with a
 * null list. An array literal is resolved element by element through WitArrayUtils. A reference is
 * passed to the collection's lookup by its Reference. Any other parameter fails.
 */
using System.Collections.Generic;
using ObneFen.Engine.Data.Constants;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class WitCollectionUtils
{
    public static bool TryGetCollection<TValue>(
        this IWitVariablesCollection me,
        IWitParameter                parameter,
        out IReadOnlyList<TValue>?   value)
    {
        value = null;

        switch(parameter)
        {
            // Returning true with a null value lets callers tell an explicit null apart from a
            // failed lookup, which returns false.
            case WitConstantNull _:
                value = null;
                return true;

            case IWitArray array:
                return me.TryGetCollection(array, out value);

            case IWitReference reference:
                return me.TryGetCollection<TValue>(reference.Reference, out value);
        }

        return false;
    }

    public static bool TryGetCollection(
        this IWitVariablesCollection me,
        IWitParameter                parameter,
        out IReadOnlyList<object?>?  value)
    {
        value = null;

        // The typed overload has no such check, but a null parameter matches none of its type
        // patterns and also returns false.
        if(parameter == null)
        {
            return false;
        }

        switch(parameter)
        {
            case WitConstantNull _:
                value = null;
                return true;

            case IWitArray array:
                return me.TryGetCollection(array, out value);

            case IWitReference reference:
                // The reference case uses the typed lookup with object?, so both overloads resolve
                // references the same way.
                return me.TryGetCollection<object?>(reference.Reference, out value);
        }

        return false;
    }
}
