using System.Collections;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Collections;

/// <summary>
/// Base for a variable holding a list; enumerating it walks the elements (none while the list is null).
/// </summary>
public abstract class WitCollection<T> : WitVariable<IReadOnlyList<T>?>, IWitCollection
{
    protected WitCollection(string name, IReadOnlyList<T>? value) : base(name, value)
    {
    }

    /// <summary>
    /// Prints the elements in brackets, e.g. [1, 2].
    /// </summary>
    protected override string ValueString()
    {
        return "[" + string.Join(", ", (GetValue() ?? []).Select(ValueString)) + "]";
    }

    /// <summary>
    /// Prints one element.
    /// </summary>
    protected virtual string ValueString(T value)
    {
        return $"{value}";
    }

    /// <summary>
    /// Takes a list of another element type when every element is a <typeparamref name="T"/> (or null where T allows it);
    /// otherwise the value is left unchanged and false is returned.
    /// </summary>
    public bool SetCollection<TOther>(IReadOnlyList<TOther>? collection)
    {
        switch (collection)
        {
            case null:
                SetValue(null);
                return true;
            case IReadOnlyList<T> typed:
                SetValue(typed);
                return true;
        }

        if (!collection.All(item => item is T || (item is null && default(T) is null)))
            return false;

        SetValue(collection.Select(item => (T)(object?)item!).ToArray());
        return true;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return (GetValue() ?? []).GetEnumerator();
    }
}
