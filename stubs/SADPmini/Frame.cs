// Stand-in for the SADPmini dewpoint meter: the Bluetooth frame format (STX, LEN 64, 64 payload bytes, CRC lo/hi, ETL).
using System;
using System.Collections.Generic;

namespace SADPmini
{
    /// <summary>Builds frames and parses them byte by byte, the way the meter's serial receiver does.</summary>
    public static class Frame
    {
        public const byte STX = 0x02;
        public const byte ETL = 0x03;
        public const byte LEN = 64;
        public const int PayloadSize = 64;
        public const int FrameSize = PayloadSize + 5;

        /// <summary>Wraps a 64-byte payload: CRC over the LEN byte and the payload, low byte first.</summary>
        public static byte[] Build(byte[] payload)
        {
            if (payload == null || payload.Length != PayloadSize)
                throw new ArgumentException("payload must be 64 bytes", nameof(payload));
            var frame = new byte[FrameSize];
            frame[0] = STX;
            frame[1] = LEN;
            Array.Copy(payload, 0, frame, 2, PayloadSize);
            ushort crc = Crc16.Compute(frame, 1, PayloadSize + 1);
            frame[66] = (byte)(crc & 0xFF);
            frame[67] = (byte)(crc >> 8);
            frame[68] = ETL;
            return frame;
        }
    }

    /// <summary>
    /// Receiver state machine: hunt for STX, expect LEN 64, collect 64 payload + 2 CRC bytes, expect ETL,
    /// check the CRC. Anything that does not fit is dropped and the hunt for STX resumes.
    /// </summary>
    public sealed class FrameParser
    {
        private enum State { Idle, GotStx, Rx, WantEtl }

        private State _state = State.Idle;
        private readonly byte[] _rx = new byte[1 + Frame.PayloadSize + 2]; // LEN, payload, CRC lo, CRC hi
        private int _index;

        /// <summary>Number of frames dropped for a bad ETL or CRC.</summary>
        public int Rejected { get; private set; }

        /// <summary>Feeds bytes; returns the payloads of the complete, valid frames among them.</summary>
        public List<byte[]> Feed(byte[] buffer, int offset, int count)
        {
            var frames = new List<byte[]>();
            for (int i = offset; i < offset + count; i++)
            {
                byte b = buffer[i];
                switch (_state)
                {
                    case State.Idle:
                        if (b == Frame.STX) _state = State.GotStx;
                        break;
                    case State.GotStx:
                        if (b == Frame.LEN)
                        {
                            _rx[0] = b;
                            _index = 1;
                            _state = State.Rx;
                        }
                        else
                        {
                            _state = State.Idle;
                        }
                        break;
                    case State.Rx:
                        _rx[_index++] = b;
                        if (_index == _rx.Length) _state = State.WantEtl;
                        break;
                    case State.WantEtl:
                        _state = State.Idle;
                        ushort crc = Crc16.Compute(_rx, 0, Frame.PayloadSize + 1);
                        if (b == Frame.ETL && _rx[65] == (byte)(crc & 0xFF) && _rx[66] == (byte)(crc >> 8))
                        {
                            var payload = new byte[Frame.PayloadSize];
                            Array.Copy(_rx, 1, payload, 0, Frame.PayloadSize);
                            frames.Add(payload);
                        }
                        else
                        {
                            Rejected++;
                        }
                        break;
                }
            }
            return frames;
        }
    }
}
