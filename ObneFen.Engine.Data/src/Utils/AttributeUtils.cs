/*
 * Reads the operator type string from the single TOperator attribute on a type.
 */
using System;
using System.Linq;
using System.Reflection;
using ObneFen.Engine.Data.Attributes;

namespace ObneFen.Engine.Data.Utils;

public static class AttributeUtils
{
    public static string GetOperatorType<TOperator>(
        this Type                   type)
        where TOperator: OperatorAttribute
    {
        // Single throws InvalidOperationException when the type has no TOperator attribute or has
        // more than one.
        return type.
            GetTypeInfo().
            GetCustomAttributes().
            OfType<TOperator>().
            Single().
            Type;
    }
}
