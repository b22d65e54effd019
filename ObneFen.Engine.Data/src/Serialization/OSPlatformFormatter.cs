using System.Buffers;
using System.Runtime.InteropServices;
using MemoryPack;

namespace ObneFen.Engine.Data.Serialization;

/// <summary>
/// Writes an <see cref="OSPlatform"/> (carried by the capabilities' OS part) as its name.
/// </summary>
internal sealed class OSPlatformFormatter : MemoryPackFormatter<OSPlatform>
{
    public override void Serialize<TBufferWriter>(ref MemoryPackWriter<TBufferWriter> writer, scoped ref OSPlatform value)
    {
        writer.WriteString(value.ToString());
    }

    public override void Deserialize(ref MemoryPackReader reader, scoped ref OSPlatform value)
    {
        value = OSPlatform.Create(reader.ReadString() ?? string.Empty);
    }
}
