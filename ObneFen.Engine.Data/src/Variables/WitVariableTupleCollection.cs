/*
 * A named collection variable whose items are object arrays, or tuples, made serializable by
 * MemoryPack. It has a static Create so WitVariableAdapter can build it from a name. It supplies
 * the text form of one tuple, equality that also compares the tuple values, and copying.
 */
using System.Collections.Generic;
using System.Linq;
using MemoryPack;
using ObneFen.Common.Collections;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Collections;
using ObneFen.Engine.Interfaces;
using ObneFen.Common.Abstract;


namespace ObneFen.Engine.Data.Variables;

[Variable("TupleCollection")]
[MemoryPackable]
public partial class WitVariableTupleCollection : WitCollection<object[]>, IWitVariableFactory<WitVariableTupleCollection>
{
    /// <summary>
    /// With only a name, the variable starts with a null value.
    /// </summary>
    public WitVariableTupleCollection(
        string                     name) : base(name, null)
    {
    }

    /// <summary>
    /// MemoryPack uses this constructor when deserializing, passing the stored name and value.
    /// </summary>
    [MemoryPackConstructor]
    public WitVariableTupleCollection(
        string                     name,
        IReadOnlyList<object[]>?   value) : base(name, value)
    {
    }

    /// <summary>
    /// For example, the tuple {1, "a", null} renders as "[1, a, ]", because interpolating null
    /// gives an empty string; a null tuple gives NULL and an empty one gives [].
    /// </summary>
    protected override string ValueString(
        object[]                   value)
    {
        if(value == null)
        {
            return "NULL";
        }

        if(value.Length == 0)
        {
            return "[]";
        }

        return "[" + string.Join(", ", value.Select(x => $"{x}")) + "]";
    }
    
    public override bool Is(
        ModelBase                  modelBase,
        double                     tolerance = TOLERANCE)
    {
        if(modelBase is not WitVariableTupleCollection right)
        {
            return false;
        }

        // The type check above ensures right is the same type. The tolerance goes only to the base
        // comparison, not to Value.Is.
        return base.Is(modelBase, tolerance) &&
               Value.Is(right.Value);
    }

    public override WitVariableTupleCollection Clone()
    {
        // ToArray gives the copy its own outer array holding the same tuple references that
        // GetValue returned; a null value stays null.
        return new WitVariableTupleCollection(Name, GetValue()?.ToArray());
    }

    /// <summary>
    /// This static factory is what WitVariableAdapter calls through TVariable.Create.
    /// </summary>
    public static WitVariableTupleCollection Create(
        string                     name)
    {
        return new WitVariableTupleCollection(name);
    }
}
