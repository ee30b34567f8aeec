/*
 * Frames 64-byte reports for a Bluetooth serial link and recovers them from the incoming byte
 * stream, using the input and output streams held by the injected ISocketStreams. Sending wraps
 * the report as STX, a length byte, the 64 data bytes, a two-byte checksum stored low byte first,
 * and ETL, all in one reused 69-byte buffer. Receiving runs a small state machine that hunts for
 * STX, checks the length byte, collects payload and checksum, and accepts the frame only if ETL
 * follows and the checksum matches. Single-byte reads go through ReadByteAsync, which keeps an
 * unfinished read across calls so that a byte arriving after a timeout is still delivered to the
 * next caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalroNia.Common.Models.Bluetooth;
using DalroNia.Models.Bluetooth.Utils;
using Enums = DalroNia.Models.Bluetooth.Enums;

using DalroNia.Services;

namespace DalroNia.Models.Bluetooth
{
    public class SADPminiComms 
    {
        private readonly IDiagnosticsService _diagnosticsService;

        /// <summary>
        /// Reused by every WriteReportToDevice call; each call overwrites all 69 bytes before
        /// writing.
        /// </summary>
        private byte[] _bluetoothTxBuffer;

        private  ISocketStreams _streams;

        /// <summary>
        /// These three fields persist across ReadByteAsync calls: the input stream the pending
        /// one-byte read was started on, that read itself, and the one-byte buffer it fills.
        /// </summary>
        private Stream _readStream;
        private Task<int> _pendingRead;
        private readonly byte[] _readByte = new byte[1];

        public SADPminiComms(IDiagnosticsService diagnosticsService, ISocketStreams streams)
        {
            _diagnosticsService = diagnosticsService;
            _diagnosticsService.WriteLine("SADPminiComms::SADPminiComms()");

            _streams = streams;
            _bluetoothTxBuffer = new byte[69];        // 64 + STX + length + checksum16 + ETL
        }

        /// <summary>
        /// txBuff must hold at least 65 bytes, because index 0 is skipped and indexes 1 to 64
        /// become the payload. Returns FAILED without writing if the output stream is missing or
        /// not writable, or if any step throws.
        /// </summary>
        public Enums.COMMS_STATUS WriteReportToDevice(ref byte[] txBuff)
        {
            if (_streams.mmOutStream == null || !_streams.mmOutStream.CanWrite)
            {
                _diagnosticsService.WriteLine("SADPminiComms::WriteReportToBlueTooth() : Stream not ready");
                return Enums.COMMS_STATUS.FAILED;
            }
            try
            {

                _bluetoothTxBuffer[0] = (byte)SPECIAL_CHARACTERS.STX;
                _bluetoothTxBuffer[1] = (byte)SPECIAL_CHARACTERS.LEN_64;             // msg length

                Array.Copy(txBuff, 1, _bluetoothTxBuffer, 2, 64);

                // Both this call and the receive check start at the length byte and pass 65, which
                // matches the length byte plus the 64 payload bytes.
                ushort chkSum = Checksum.CalcChecksum(ref _bluetoothTxBuffer, 1, 65);

                _bluetoothTxBuffer[66] = (byte)(chkSum & 0xff);        // b0
                _bluetoothTxBuffer[67] = (byte)(chkSum >> 8);          // b1
                _bluetoothTxBuffer[68] = (byte)SPECIAL_CHARACTERS.ETL;

                _streams.mmOutStream.Write(_bluetoothTxBuffer, 0, 69);
            }
            catch (Exception e)
            {
                _diagnosticsService.WriteLine("SADPminiComms::WriteReportToBlueTooth() : Exception: " + e.Message);
                return Enums.COMMS_STATUS.FAILED;
            }
            return Enums.COMMS_STATUS.SUCCESS;

        }
        /// <summary>
        /// Waits about one second for one valid frame and copies its payload into buffer[1..64],
        /// leaving buffer[0] unchanged, so buffer needs at least 65 bytes. Returns TIMEOUT if no
        /// valid frame arrives in time, and FAILED if the input stream is missing or an exception
        /// is thrown.
        /// </summary>
        public async Task<Enums.COMMS_STATUS> ReadReportFromDevice(byte[] buffer)
        {
            if (_streams.mmInStream == null)
            {
                _diagnosticsService.WriteLine("SADPminiComms::ReadReportFromBluetooth() : Stream not ready");
                return Enums.COMMS_STATUS.FAILED;
            }
            try
            {
                Enums.BTH_RX_STATE state = Enums.BTH_RX_STATE.IDLE;           // wait for STX
                DateTime now = DateTime.Now;
                // Every read in this call shares this one delay task, so the whole frame has a
                // single one-second budget. Once it completes, each ReadByteAsync returns -1 at
                // once until the clock check ends the loop.
                Task timeout = Task.Delay(TimeSpan.FromSeconds(1));

                // Layout: index 0 holds the length byte, 1 to 64 the payload, and 65 and 66 the
                // checksum, low byte first.
                byte[] rxBuffer = new byte[67];
                int idx = 1;

                while ((DateTime.Now - now) < TimeSpan.FromSeconds(1))
                {
                    if (_streams.mmInStream.CanRead)
                    {

                        switch (state)
                        {
                            case Enums.BTH_RX_STATE.IDLE:
                                if (await ReadByteAsync(timeout) == (int)SPECIAL_CHARACTERS.STX)
                                {
                                    state = Enums.BTH_RX_STATE.GOT_STX;
                                }
                                break;
                            case Enums.BTH_RX_STATE.GOT_STX:
                                // Resetting first means any byte other than LEN_64 sends the
                                // machine back to hunting for STX.
                                state = Enums.BTH_RX_STATE.IDLE;
                                if (await ReadByteAsync(timeout) == (int)SPECIAL_CHARACTERS.LEN_64)
                                {
                                    state = Enums.BTH_RX_STATE.RX;
                                    rxBuffer[0] = (byte)SPECIAL_CHARACTERS.LEN_64;
                                    idx = 1;
                                }
                                break;
                            case Enums.BTH_RX_STATE.RX:
                                // idx above 66 means the payload and both checksum bytes are in.
                                // For example, after the 66th stored byte idx is 67, so the next
                                // byte read must be ETL.
                                if (idx > 66)
                                {
                                    state = Enums.BTH_RX_STATE.IDLE;
                                    if (await ReadByteAsync(timeout) == (int)SPECIAL_CHARACTERS.ETL)
                                    {
                                        ushort chk16 = Checksum.CalcChecksum(ref rxBuffer, 0, 65);
                                        if (((byte)(chk16 & 0xff) == rxBuffer[65]) && ((byte)(chk16 >> 8) == rxBuffer[66]))
                                        {
                                            Array.Copy(rxBuffer, 1, buffer, 1, 64);
                                            return Enums.COMMS_STATUS.SUCCESS;
                                        }
                                    }
                                    // A missing ETL or a checksum mismatch drops the frame and
                                    // returns to IDLE, and the search goes on within the remaining
                                    // time.
                                    break;
                                }
                                else
                                {
                                    // ReadByteAsync returns -1 at end of stream or time out, which
                                    // the cast stores as 0xFF.
                                    rxBuffer[idx++] = (byte)(await ReadByteAsync(timeout));
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Polls every 10 ms while the stream cannot be read.
                        await Task.Delay(10);
                    }
                }
                return Enums.COMMS_STATUS.TIMEOUT;
            }
            catch (Exception e)
            {
                _diagnosticsService.WriteLine("SADPminiComms::ReadReportFromBluetooth() : Exception:" + e.Message);
            }
            return Enums.COMMS_STATUS.FAILED;
        }

        /// <summary>
        /// Returns the next byte, or -1 at end of stream or once timeout has completed. A read still
        /// pending then is kept for the next call on the same stream, so its byte is not lost.
        /// </summary>
        private async Task<int> ReadByteAsync(Task timeout)
        {
            // A new read starts only when none is pending or the socket streams now expose a
            // different input stream; otherwise the earlier read is awaited again.
            if (_pendingRead == null || _readStream != _streams.mmInStream)
            {
                _readStream = _streams.mmInStream;
                _pendingRead = _readStream.ReadAsync(_readByte, 0, 1);
            }
            if (await Task.WhenAny(_pendingRead, timeout) != _pendingRead)
            {
                return -1;
            }
            Task<int> read = _pendingRead;
            // Cleared before returning so the next call starts a fresh read.
            _pendingRead = null;
            return await read == 1 ? _readByte[0] : -1;
        }
    }
}
