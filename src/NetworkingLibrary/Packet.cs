using System;
using System.Collections.Generic;

namespace NetworkingLibrary
{
    /// <summary>
    /// A sequence of int, float, double, byte and bool values, read back in the order they were added.
    /// On the wire a packet is its length, then its values.
    /// </summary>
    public class Packet
    {
        private readonly List<byte> _data = new List<byte>();
        private int _read;

        public Packet(params object[] values)
        {
            Add(values);
        }

        private Packet(byte[] data)
        {
            _data.AddRange(data);
        }

        /// <summary>
        /// Adds the values; an enum is written as an int, a packet as its values.
        /// </summary>
        public void Add(params object[] values)
        {
            foreach (object value in values)
            {
                switch (value)
                {
                    case int i: _data.AddRange(BitConverter.GetBytes(i)); break;
                    case float f: _data.AddRange(BitConverter.GetBytes(f)); break;
                    case double d: _data.AddRange(BitConverter.GetBytes(d)); break;
                    case byte b: _data.Add(b); break;
                    case bool b: _data.Add(b ? (byte)1 : (byte)0); break;
                    case Enum e: _data.AddRange(BitConverter.GetBytes(Convert.ToInt32(e))); break;
                    case Packet p: _data.AddRange(p._data); break;
                    default: throw new ArgumentException("A packet can't hold " + value?.GetType());
                }
            }
        }

        private byte[] Read(int count)
        {
            byte[] bytes = _data.GetRange(_read, count).ToArray();
            _read += count;
            return bytes;
        }

        public int GetInt() { return BitConverter.ToInt32(Read(4), 0); }
        public float GetFloat() { return BitConverter.ToSingle(Read(4), 0); }
        public double GetDouble() { return BitConverter.ToDouble(Read(8), 0); }
        public byte GetByte() { return Read(1)[0]; }
        public bool GetBool() { return Read(1)[0] != 0; }

        /// <summary>
        /// The whole packet: its length, then its values.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                List<byte> bytes = new List<byte>(BitConverter.GetBytes(_data.Count));
                bytes.AddRange(_data);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Cuts a byte stream into packets. The leftover of the last call goes in front of the bytes;
        /// an incomplete packet at the end is handed back in leftover.
        /// </summary>
        public static List<Packet> GetPackets(byte[] bytes, ref byte[] leftover)
        {
            byte[] stream = new byte[leftover.Length + bytes.Length];
            leftover.CopyTo(stream, 0);
            bytes.CopyTo(stream, leftover.Length);

            List<Packet> packets = new List<Packet>();
            int start = 0;
            while (stream.Length - start >= 4)
            {
                int length = BitConverter.ToInt32(stream, start);
                if (stream.Length - start - 4 < length) break;
                packets.Add(new Packet(stream[(start + 4)..(start + 4 + length)]));
                start += 4 + length;
            }
            leftover = stream[start..];
            return packets;
        }
    }
}
