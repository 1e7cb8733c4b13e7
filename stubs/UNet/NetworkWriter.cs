// Stand-in for UNet's serialization (NetworkWriter/NetworkReader: a real little-endian binary
// format), MessageBase, NetworkInstanceId, NetworkCRC and NetworkTransport.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private readonly BinaryWriter m_Writer;

        public NetworkWriter() { m_Writer = new BinaryWriter(m_Stream, Encoding.UTF8); }

        public byte[] ToArray() => m_Stream.ToArray();

        public void Write(short value) => m_Writer.Write(value);
        public void Write(int value) => m_Writer.Write(value);
        public void Write(float value) => m_Writer.Write(value);
        public void Write(double value) => m_Writer.Write(value);
        public void Write(bool value) => m_Writer.Write(value);
        public void Write(string value) => m_Writer.Write(value ?? "");
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        /// <summary>Seven bits per byte, so small values take one byte.</summary>
        public void WritePackedUInt32(uint value) => m_Writer.Write7BitEncodedInt((int)value);
    }

    public class NetworkReader
    {
        private readonly BinaryReader m_Reader;

        public NetworkReader(byte[] buffer) { m_Reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public short ReadInt16() => m_Reader.ReadInt16();
        public int ReadInt32() => m_Reader.ReadInt32();
        public float ReadSingle() => m_Reader.ReadSingle();
        public double ReadDouble() => m_Reader.ReadDouble();
        public bool ReadBoolean() => m_Reader.ReadBoolean();
        public string ReadString() => m_Reader.ReadString();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        /// <summary>
        /// Reads .NET's 7-bit encoding, which is not the real UNet packed format (one byte only up
        /// to 240), so these bytes cannot be exchanged with real UNet peers.
        /// </summary>
        public uint ReadPackedUInt32() => (uint)m_Reader.Read7BitEncodedInt();
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        private readonly uint m_Value;

        public NetworkInstanceId(uint value) { m_Value = value; }

        public uint Value => m_Value;

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
    }

    public class NetworkCRC
    {
        internal static readonly Dictionary<string, int> Scripts = new Dictionary<string, int>();

        public static void RegisterBehaviour(string name, int channel) => Scripts[name] = channel;
    }

    public static class NetworkTransport
    {
        public static bool IsStarted { get; private set; }

        /// <summary>
        /// Only sets the flag here; the real call starts the low-level transport layer.
        /// </summary>
        public static void Init() => IsStarted = true;
    }
}
