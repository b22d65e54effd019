using System.Buffers;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Values;

namespace ObneFen.Cloud.Data.Processing;

/// <summary>
/// One named value of a job's parameters or results. On the wire the value carries its type name, then the value
/// serialized by that type.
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

    public override bool Is(ModelBase modelBase, double tolerance = 0.0000001)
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
/// Writes an <see cref="object"/> member as its type name followed by the value serialized by that type.
/// </summary>
internal sealed class TypedValueFormatterAttribute : MemoryPackCustomFormatterAttribute<object>
{
    public override IMemoryPackFormatter<object> GetFormatter() => TypedValueFormatter.Instance;

    private sealed class TypedValueFormatter : MemoryPackFormatter<object>
    {
        public static readonly TypedValueFormatter Instance = new();

        public override void Serialize<TBufferWriter>(ref MemoryPackWriter<TBufferWriter> writer, scoped ref object? value)
        {
            if (value is null)
            {
                writer.WriteString(null);
                return;
            }

            var type = value.GetType();
            writer.WriteString(type.AssemblyQualifiedName);
            writer.WriteValue(type, value);
        }

        public override void Deserialize(ref MemoryPackReader reader, scoped ref object? value)
        {
            var typeName = reader.ReadString();

            if (typeName is null)
            {
                value = null;
                return;
            }

            var type = Type.GetType(typeName, throwOnError: true)!;
            object? read = null;
            reader.ReadValue(type, ref read);
            value = read;
        }
    }
}
