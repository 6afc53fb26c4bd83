// Stand-in for the terminal maker's USB library (protocol part): only the members that
// WifiUpdater calls. The real library is not served by any registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace FortUtils
{
    /// <summary>
    /// Terminal model.
    /// </summary>
    public enum FortType { }
}

namespace FortProtocols
{
    /// <summary>
    /// Received data; the indexer gives one byte.
    /// </summary>
    public class buffer
    {
        private readonly byte[] data;

        public buffer(byte[] data)
        {
            this.data = data;
        }

        public byte this[int index] { get { return data[index]; } }
    }

    /// <summary>
    /// Terminal parameter identifiers.
    /// </summary>
    public enum VarId
    {
        ServerAddress = 1,
        ServerPort = 2
    }

    /// <summary>
    /// A parameter value as it travels to and from the terminal: raw bytes, a number
    /// (little-endian) or text.
    /// </summary>
    public class VarIdClass
    {
        private enum DataKind { Bytes, UInt, Text }

        private DataKind kind;

        internal VarId Id { get; private set; }

        private byte[] Data { get; set; } = new byte[0];

        public VarIdClass(VarId id)
        {
            Id = id;
        }

        public void SetByteArrayData(List<byte> bytes)
        {
            kind = DataKind.Bytes;
            Data = bytes.ToArray();
        }

        public void SetUIntValue(uint value)
        {
            kind = DataKind.UInt;
            Data = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(Data);
            }
        }

        public void SetStringData(string value)
        {
            kind = DataKind.Text;
            Data = Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Text as text, a number in decimal, raw bytes in hex.
        /// </summary>
        public string GetTextViewOfData()
        {
            switch (kind)
            {
                case DataKind.Text:
                    return Encoding.UTF8.GetString(Data);
                case DataKind.UInt:
                    return GetUIntData().ToString(CultureInfo.InvariantCulture);
                default:
                    return string.Concat(Data.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// Up to the first four bytes, lowest first.
        /// </summary>
        public uint GetUIntData()
        {
            uint value = 0;
            for (int i = Math.Min(Data.Length, 4) - 1; i >= 0; i--)
            {
                value = (value << 8) | Data[i];
            }
            return value;
        }
    }

    /// <summary>
    /// Connection to one terminal.
    /// </summary>
    public abstract class FortManager : IDisposable
    {
        public abstract bool Connect();

        public abstract void Disconnect();

        public abstract void Dispose();

        /// <summary>
        /// Null when the value cannot be read.
        /// </summary>
        public abstract VarIdClass GetParamValue(VarId id);

        public abstract bool SetParamValue(VarIdClass value);

        public Task<bool> SetParamValueAsync(VarIdClass value)
        {
            return Task.Run(() => SetParamValue(value));
        }

        public abstract void Reset();
    }
}
