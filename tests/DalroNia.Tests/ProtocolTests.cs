using System.Text;
using DalroNia.Models.Bluetooth.Utils;
using Xunit;

namespace DalroNia.Tests
{
    public class ProtocolTests
    {
        // Every frame to and from the meter carries this checksum: CRC-16/XMODEM, whose published check value is 0x31C3.
        [Fact]
        public void TheFrameChecksumIsCrc16Xmodem()
        {
            var data = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0x31C3, Checksum.CalcChecksum(ref data, 0, 9));
        }
    }
}
