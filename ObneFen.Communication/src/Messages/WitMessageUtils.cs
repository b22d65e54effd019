namespace ObneFen.Communication.Messages
{
    using MemoryPack;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.WebSockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Packs and unpacks frames and the values they carry, the same way on both ends.
    /// </summary>
    public static class WitMessageUtils
    {
        #region METHODS

        /// <summary>
        /// Serializes a frame.
        /// </summary>
        public static byte[] ToBytes(this WitMessage me) => MemoryPackSerializer.Serialize(me);

        /// <summary>
        /// Deserializes a frame.
        /// </summary>
        public static WitMessage FromBytes(ReadOnlySpan<byte> data) =>
            MemoryPackSerializer.Deserialize<WitMessage>(data) ?? throw new InvalidOperationException("Empty frame");

        /// <summary>
        /// Reads one frame, however many parts the WebSocket message arrives in.
        /// </summary>
        /// <returns>
        /// The frame; null when the other end closes the socket.
        /// </returns>
        public static async Task<WitMessage?> ReceiveMessageAsync(this WebSocket socket, byte[] buffer, CancellationToken cancellationToken)
        {
            using MemoryStream frame = new MemoryStream();
            WebSocketReceiveResult received;

            do
            {
                received = await socket.ReceiveAsync(buffer, cancellationToken);

                if (received.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }

                frame.Write(buffer, 0, received.Count);
            }
            while (!received.EndOfMessage);

            return FromBytes(frame.GetBuffer().AsSpan(0, (int)frame.Length));
        }

        /// <summary>
        /// Serializes each value by its declared type.
        /// </summary>
        public static byte[][] PackValues(object?[] values, Type[] types) =>
            values.Select((value, i) => MemoryPackSerializer.Serialize(types[i], value)).ToArray();

        /// <summary>
        /// Deserializes each value by its declared type.
        /// </summary>
        public static object?[] UnpackValues(byte[][]? data, Type[] types)
        {
            if ((data?.Length ?? 0) != types.Length)
            {
                throw new InvalidOperationException($"Expected {types.Length} values, got {data?.Length ?? 0}");
            }

            return types.Select((type, i) => MemoryPackSerializer.Deserialize(type, data![i])).ToArray();
        }

        #endregion
    }
}
