using MemoryPack;
using ObneFen.Engine.Data.Variables;

namespace ObneFen.Engine.Data.Serialization;

/// <summary>
/// Writes a <see cref="WitVariableObject"/> (not MemoryPackable itself) as its name and its value with the value's own type.
/// </summary>
internal sealed class WitVariableObjectFormatter : MemoryPackFormatter<WitVariableObject>
{
    public override void Serialize<TBufferWriter>(ref MemoryPackWriter<TBufferWriter> writer, scoped ref WitVariableObject? value)
    {
        if (value is null)
        {
            writer.WriteNullObjectHeader();
            return;
        }

        var content = value.GetValue();

        writer.WriteObjectHeader(2);
        writer.WriteString(value.Name);
        writer.WriteValue(in content);
    }

    public override void Deserialize(ref MemoryPackReader reader, scoped ref WitVariableObject? value)
    {
        if (!reader.TryReadObjectHeader(out _))
        {
            value = null;
            return;
        }

        var name = reader.ReadString()!;
        var content = reader.ReadValue<object>();

        value = new WitVariableObject(name, content!);
    }
}
