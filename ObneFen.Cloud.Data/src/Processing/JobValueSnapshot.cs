using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Serialization;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// One named value of a job's parameters or results. On the wire the value carries its type (the <see cref="object"/>
/// formatter of <see cref="SerializationCore"/>).
/// </summary>
[MemoryPackable]
public partial class JobValueSnapshot : ModelBase
{
    public JobValueSnapshot(string name, object value)
    {
        Name = name;
        Value = value;
    }

    [MemoryPackOrder(0)]
    public string? Name { get; set; }

    [MemoryPackOrder(1)]
    [TypedValueFormatter]
    public object Value { get; set; }

    public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
    {
        if (modelBase is not JobValueSnapshot other || !Name.Is(other.Name))
            return false;

        return Value is double number && other.Value is double otherNumber
            ? number.Is(otherNumber, tolerance)
            : Value.Check(other.Value);
    }

    public override ModelBase Clone() =>
        new JobValueSnapshot(Name!, Value switch
        {
            ModelBase model => model.Clone(),
            ICloneable cloneable and not string => cloneable.Clone(),
            _ => Value
        });
}

/// <summary>
/// Hands an <see cref="object"/> member to the <see cref="object"/> formatter <see cref="SerializationCore"/> registers,
/// registering it first.
/// </summary>
internal sealed class TypedValueFormatterAttribute : MemoryPackCustomFormatterAttribute<object>
{
    public override IMemoryPackFormatter<object> GetFormatter()
    {
        SerializationCore.EnsureRegistered();
        return TypedValueFormatter.Instance;
    }

    private sealed class TypedValueFormatter : MemoryPackFormatter<object>
    {
        public static readonly TypedValueFormatter Instance = new();

        public override void Serialize<TBufferWriter>(ref MemoryPackWriter<TBufferWriter> writer, scoped ref object? value) =>
            writer.WriteValue(value);

        public override void Deserialize(ref MemoryPackReader reader, scoped ref object? value) => reader.ReadValue(ref value);
    }
}
