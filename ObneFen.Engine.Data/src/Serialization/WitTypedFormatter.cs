using MemoryPack;

namespace ObneFen.Engine.Data.Serialization;

/// <summary>
/// Writes a value declared as <typeparamref name="T"/> with its concrete type's identity, so it reads back as that type
/// (see <see cref="SerializationCore"/>).
/// </summary>
internal sealed class WitTypedFormatter<T> : MemoryPackFormatter<T> where T : class
{
    public override void Serialize<TBufferWriter>(ref MemoryPackWriter<TBufferWriter> writer, scoped ref T? value)
    {
        if (value is null)
        {
            writer.WriteString(null);
            return;
        }

        var type = value.GetType();

        writer.WriteString(type.FullName);
        writer.WriteString(type.Assembly.GetName().Name);
        writer.WriteValue(type, value);
    }

    public override void Deserialize(ref MemoryPackReader reader, scoped ref T? value)
    {
        var typeName = reader.ReadString();

        if (typeName is null)
        {
            value = null;
            return;
        }

        var assemblyName = reader.ReadString();
        var type = SerializationCore.ResolveType(typeName, assemblyName) ??
                   throw new MemoryPackSerializationException($"Type {typeName}, {assemblyName} is not loaded.");

        value = (T?)reader.ReadValue(type);
    }
}
