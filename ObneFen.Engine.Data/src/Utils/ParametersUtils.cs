/*
 * Type checks on parameters. Each single-parameter test accepts a constant of the matching kind or
 * any IWitReference, and each sequence overload requires every parameter to pass.
 */
using System.Collections.Generic;
using System.Linq;
using ObneFen.Engine.Data.Constants;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class ParametersUtils
{
    public static bool                           IsStringOrReference(this IWitParameter        me)
    {
        // A null parameter fails every test here, because an is check on null is false.
        return me is WitConstantString || me is IWitReference;
    }

    public static bool                           IsStringOrReference(this IEnumerable<IWitParameter> me)
    {
        // All returns true for an empty sequence, so an empty parameter list passes.
        return me.All(parameter => parameter.IsStringOrReference());
    }

    public static bool                           IsBooleanOrReference(this IWitParameter       me)
    {
        return me is WitConstantBoolean || me is IWitReference;
    }

    public static bool                           IsBooleanOrReference(this IEnumerable<IWitParameter> me)
    {
        return me.All(parameter => parameter.IsBooleanOrReference());
    }

    public static bool                           IsNumericOrReference(this IWitParameter       me)
    {
        return me is WitConstantNumeric || me is IWitReference;
    }

    public static bool                           IsArrayOrReference(this IWitParameter         me)
    {
        // Any IWitArray passes, whatever its elements are; there is no sequence overload for this
        // test.
        return me is IWitArray || me is IWitReference;
    }

    public static bool                           IsNumericOrReference(this IEnumerable<IWitParameter> me)
    {
        return me.All(parameter => parameter.IsNumericOrReference());
    }
}
