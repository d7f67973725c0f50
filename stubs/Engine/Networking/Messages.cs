// Stand-in for UNET's messages and serialization (UnityEngine.Networking): messages are handed over as objects.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Base of network messages.</summary>
    public abstract class MessageBase
    {
    }

    /// <summary>UNET's built-in message types.</summary>
    public class MsgType
    {
        /// <summary>A client loaded the play scene.</summary>
        public const short LobbySceneLoaded = 44;
    }

    /// <summary>A byte buffer to write to.</summary>
    public class NetworkWriter
    {
        readonly MemoryStream _stream = new MemoryStream();
        readonly BinaryWriter _writer;

        /// <summary>An empty buffer.</summary>
        public NetworkWriter()
        {
            _writer = new BinaryWriter(_stream);
        }

        /// <summary>Writes a bool (one byte).</summary>
        public void Write(bool value) { _writer.Write(value); }

        /// <summary>Writes a float.</summary>
        public void Write(float value) { _writer.Write(value); }

        /// <summary>Writes a uint in UNET's packed form (1 to 5 bytes).</summary>
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240)
                _writer.Write((byte)value);
            else if (value <= 2287)
            {
                _writer.Write((byte)((value - 240) / 256 + 241));
                _writer.Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                _writer.Write((byte)249);
                _writer.Write((byte)((value - 2288) / 256));
                _writer.Write((byte)((value - 2288) % 256));
            }
            else if (value <= 16777215)
            {
                _writer.Write((byte)250);
                _writer.Write((byte)value);
                _writer.Write((byte)(value >> 8));
                _writer.Write((byte)(value >> 16));
            }
            else
            {
                _writer.Write((byte)251);
                _writer.Write(value);
            }
        }

        /// <summary>The bytes written so far.</summary>
        public byte[] ToArray()
        {
            _writer.Flush();
            return _stream.ToArray();
        }
    }

    /// <summary>Reads a byte buffer.</summary>
    public class NetworkReader
    {
        readonly BinaryReader _reader;

        /// <summary>Reads these bytes.</summary>
        public NetworkReader(byte[] buffer)
        {
            _reader = new BinaryReader(new MemoryStream(buffer));
        }

        /// <summary>Reads what the writer holds.</summary>
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        /// <summary>Reads a bool.</summary>
        public bool ReadBoolean() { return _reader.ReadBoolean(); }

        /// <summary>Reads a float.</summary>
        public float ReadSingle() { return _reader.ReadSingle(); }

        /// <summary>Reads a uint in UNET's packed form.</summary>
        public uint ReadPackedUInt32()
        {
            uint a0 = _reader.ReadByte();
            if (a0 < 241)
                return a0;
            uint a1 = _reader.ReadByte();
            if (a0 <= 248)
                return 240 + 256 * (a0 - 241) + a1;
            uint a2 = _reader.ReadByte();
            if (a0 == 249)
                return 2288 + 256 * a1 + a2;
            uint a3 = _reader.ReadByte();
            if (a0 == 250)
                return a1 | a2 << 8 | a3 << 16;
            return a1 | a2 << 8 | a3 << 16 | (uint)_reader.ReadByte() << 24;
        }
    }

    /// <summary>A synced list of structs (kept as a plain list: server and client share it).</summary>
    public class SyncListStruct<T> : List<T> where T : struct { }

    /// <summary>Marks a synced field; the hook gets the new value.</summary>
    public class SyncVarAttribute : System.Attribute
    {
        /// <summary>Name of the method called with the new value.</summary>
        public string hook;
    }

    /// <summary>Marks a client-to-server call (runs at once here).</summary>
    public class CommandAttribute : System.Attribute { }

    /// <summary>Marks a server-to-clients call (runs at once here).</summary>
    public class ClientRpcAttribute : System.Attribute { }

    /// <summary>Server-only marker (no check here).</summary>
    public class ServerAttribute : System.Attribute { }

    /// <summary>Client-only marker (no check here).</summary>
    public class ClientAttribute : System.Attribute { }

    /// <summary>Server-only callback marker (no check here).</summary>
    public class ServerCallbackAttribute : System.Attribute { }
}

namespace UnityEngine.Networking.NetworkSystem
{
    /// <summary>A message holding one int.</summary>
    public class IntegerMessage : MessageBase
    {
        /// <summary>The value.</summary>
        public int value;

        /// <summary>A zero message.</summary>
        public IntegerMessage() { }

        /// <summary>A message holding v.</summary>
        public IntegerMessage(int v)
        {
            value = v;
        }
    }
}
