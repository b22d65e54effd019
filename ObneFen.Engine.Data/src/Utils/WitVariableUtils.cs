/*
 * Resolves parameters to values against a variables collection. Constants are converted directly,
 * references are passed on by their Reference, and arrays go through WitArrayUtils. WithValue
 * returns a changed copy of a variable.
 */
using ObneFen.Engine.Data.Constants;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class WitVariableUtils
{
    public static TVariable                      WithValue<TVariable, TValue>(
        this TVariable           me,
        TValue                   value) where TVariable : WitVariable<TValue>
    {
        // The cast relies on Clone returning an instance of me's runtime type; SetValue is called
        // on that copy, not on me.
        TVariable result = (TVariable)me.Clone();
        
        result.SetValue(value);
        
        return result;
    }
    
    private static bool TryGetValue<TValue>(
        this WitConstant             constant,
        out                          TValue value)
    {
        value = default;
        
        // Any exception from GetValue counts as "not convertible", so value stays default and the
        // result is false.
        try
        {
            value = constant.GetValue<TValue>();
            
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }
    
    public static bool TryGetValue<TValue>(
        this IWitVariablesCollection me,
        IWitParameter                parameter,
        out TValue                   value)
    {
        value = default;
        
        switch(parameter)
        {
            // This case comes before the constant case, so with TValue WitConstant a constant
            // parameter is returned as the object itself, not converted.
            case TValue typed:
                value = typed;
                return true;

            case WitConstant constant:
                return constant.TryGetValue(out value);

            case IWitReference reference:
                return me.TryGetValue(reference.Reference, out value);
        }
        
        return false;
    }

    public static bool TryGetObject(
        this IWitVariablesCollection me,
        IWitParameter                parameter,
        out object?                  value)
    {
        value = null;

        switch(parameter)
        {
            case WitConstantNumeric constantNumeric:
            {
                // int is tried first, so a constant that GetValue<int> accepts is boxed as int.
                // Only when that fails is double tried, and if both fail the call returns false.
                if (constantNumeric.TryGetValue(out int integer))
                {
                    value = integer;
                    return true;
                }

                if (constantNumeric.TryGetValue(out double real))
                {
                    value = real;
                    return true;
                }

                return false;
            }

            case WitConstantString constantString:
                // String and boolean constants call GetValue without the try/catch used for
                // numeric ones, so a conversion error here propagates.
                value = constantString.GetValue<string>();
                return true;

            case WitConstantBoolean constantBoolean:
                value = constantBoolean.GetValue<bool>();
                return true;

            // An explicit null succeeds with a null value, unlike an unmatched parameter, which
            // returns false.
            case WitConstantNull _:
                value = null;
                return true;

            case IWitArray array:
                return me.TryGetObject(array, out value);

            case IWitReference reference:
                return me.TryGetObject(reference.Reference, out value);
        }

        return false;
    }

    public static bool                           TryGetString(
        this IWitVariablesCollection me, 
        IWitParameter                parameter, 
        out string?                  value)
    {
        value = "";
        
        switch(parameter)
        {
            case WitConstant constant:
                // Any kind of constant is accepted here through its Value, and a null Value
                // becomes "", so this path never yields null.
                value = constant.Value ?? "";
                return true;

            case IWitReference reference:
                return me.TryGetString(reference.Reference, out value);
        }

        return false;
    }
}
