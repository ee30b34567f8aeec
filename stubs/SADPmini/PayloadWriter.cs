// Stand-in for the SADPmini dewpoint meter: writes reply fields into a 64-byte payload the way the firmware lays them out.
using System;
using System.Buffers.Binary;
using System.Text;

namespace SADPmini
{
    /// <summary>Little-endian integers, IEEE-754 binary32 floats, ASCII NUL-padded chars, at payload offsets.</summary>
    public sealed class PayloadWriter
    {
        public byte[] Bytes { get; } = new byte[Frame.PayloadSize];

        public PayloadWriter(byte command)
        {
            Bytes[0] = command;
        }

        public PayloadWriter U8(int offset, int value) { Bytes[offset] = unchecked((byte)value); return this; }

        public PayloadWriter U16(int offset, int value)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(Bytes.AsSpan(offset, 2), unchecked((ushort)value));
            return this;
        }

        public PayloadWriter I16(int offset, int value)
        {
            BinaryPrimitives.WriteInt16LittleEndian(Bytes.AsSpan(offset, 2), unchecked((short)value));
            return this;
        }

        public PayloadWriter U32(int offset, long value)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(Bytes.AsSpan(offset, 4), unchecked((uint)value));
            return this;
        }

        public PayloadWriter I32(int offset, long value)
        {
            BinaryPrimitives.WriteInt32LittleEndian(Bytes.AsSpan(offset, 4), unchecked((int)value));
            return this;
        }

        public PayloadWriter F32(int offset, double value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(Bytes.AsSpan(offset, 4), (float)value);
            return this;
        }

        /// <summary>ASCII text, cut to the field size and NUL-padded (non-ASCII characters become '?').</summary>
        public PayloadWriter Chars(int offset, int size, string text)
        {
            var ascii = Encoding.ASCII.GetBytes(text ?? "");
            Array.Clear(Bytes, offset, size);
            Array.Copy(ascii, 0, Bytes, offset, Math.Min(size, ascii.Length));
            return this;
        }
    }
}
