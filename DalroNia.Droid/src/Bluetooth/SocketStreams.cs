/*
 * Holds an input stream and an output stream as settable properties implementing ISocketStreams.
 */
using DalroNia.Models.Bluetooth;
using System.IO;

namespace DalroNia.Droid.Bluetooth
{
    public class SocketStreams : ISocketStreams
    {
        #region Properties

        public Stream mmInStream { get; set; }
        public Stream mmOutStream { get; set; }

        #endregion
    }
}
