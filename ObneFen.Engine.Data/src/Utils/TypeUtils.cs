namespace ObneFen.Engine.Data.Utils;

public static class TypeUtils
{
    /// <summary>
    /// The first generic argument assignable to <typeparamref name="T"/>, looked up on the type and then on its base
    /// classes, e.g. WitVariableAdapter&lt;WitVariableTuple&gt; gives WitVariableTuple; null when there is none.
    /// </summary>
    public static Type? GetFirstGenericTypeOf<T>(this Type type)
    {
        for (var current = type; current is not null; current = current.BaseType)
        {
            if (!current.IsGenericType)
                continue;

            var argument = current.GetGenericArguments().FirstOrDefault(typeof(T).IsAssignableFrom);

            if (argument is not null)
                return argument;
        }

        return null;
    }
}
