// Stand-in for the SADPmini dewpoint meter: its end of the Bluetooth serial link (requests in, reply frames out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SADPmini
{
    /// <summary>
    /// Duplex stream of one session with a <see cref="Meter"/>. Written bytes are parsed as request frames; each
    /// answered request queues its reply frame, which Read returns. Write never blocks; Read blocks until reply bytes
    /// are there, and returns 0 (end of stream) once the session has ended (exit command, meter gone silent, or
    /// the stream disposed) and every queued byte has been read. ReadAsync does the same without holding a thread.
    /// </summary>
    internal sealed class MeterStream : Stream
    {
        private readonly Meter _meter;
        private readonly Meter.Session _session = new Meter.Session();
        private readonly FrameParser _parser = new FrameParser();
        private readonly Queue<byte> _outgoing = new Queue<byte>();
        private readonly object _lock = new object();
        private bool _disposed;
        private TaskCompletionSource<bool> _changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public MeterStream(Meter meter)
        {
            _meter = meter;
        }

        public override bool CanRead => !_disposed;
        public override bool CanWrite => !_disposed;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(MeterStream));
                foreach (var request in _parser.Feed(buffer, offset, count))
                {
                    if (_session.Ended) break; // silent: nothing more is answered
                    var reply = _meter.Handle(request, _session);
                    if (reply != null)
                    {
                        foreach (var b in Frame.Build(reply)) _outgoing.Enqueue(b);
                    }
                }
                Monitor.PulseAll(_lock);
                Signal();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            if (count == 0) return 0;
            lock (_lock)
            {
                while (_outgoing.Count == 0 && !_session.Ended && !_disposed)
                {
                    Monitor.Wait(_lock);
                }
                int n = 0;
                while (n < count && _outgoing.Count > 0)
                {
                    buffer[offset + n++] = _outgoing.Dequeue();
                }
                return n;
            }
        }

        /// <summary>Completes at once from queued reply bytes; otherwise waits, on no thread, for the next Write or Dispose.</summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            while (true)
            {
                Task changed;
                lock (_lock)
                {
                    if (count == 0 || _outgoing.Count > 0 || _session.Ended || _disposed) return Read(buffer, offset, count);
                    changed = _changed.Task;
                }
                await changed;
            }
        }

        private void Signal()
        {
            _changed.SetResult(true);
            _changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public override void Flush() { }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            lock (_lock)
            {
                _disposed = true;
                _outgoing.Clear();
                Monitor.PulseAll(_lock);
                Signal();
            }
            base.Dispose(disposing);
        }
    }
}
