// Stand-in for Mono.Android (Java.Lang, Java.Util, Java.IO): the bound Java base object, UUID, File, FileDescriptor and FileOutputStream.
using System;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type. Dispose releases the managed handle only; the Java-side object lives on.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value) => _value = value;

        internal static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        // Java prints UUIDs in lower case, 8-4-4-4-12.
        public override string ToString() => _value.ToString("D");
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string pathname)
        {
            _path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        /// <summary>The last segment of the path.</summary>
        public string Name => System.IO.Path.GetFileName(_path.TrimEnd('/'));

        internal string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public override string ToString() => _path;
    }

    /// <summary>An open file; here it wraps the stream the content resolver opened.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(Stream stream) => Stream = stream;

        internal Stream Stream { get; private set; }

        internal void Close()
        {
            Stream?.Dispose();
            Stream = null;
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private FileDescriptor _fd;

        public FileOutputStream(FileDescriptor fdObj)
        {
            _fd = fdObj ?? throw new ArgumentNullException(nameof(fdObj));
        }

        public void Write(byte[] b, int off, int len)
        {
            var stream = _fd?.Stream ?? throw new IOException("Stream Closed");
            stream.Write(b, off, len);
        }

        /// <summary>Closing the stream closes the descriptor it was made from, as in Java.</summary>
        public void Close()
        {
            _fd?.Close();
            _fd = null;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing releases the handle only; a Java stream left unclosed stays open.
            base.Dispose(disposing);
        }
    }
}
