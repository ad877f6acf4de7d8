/*
 * Checks the two firmware-update exchanges frame by frame. Each Device call goes through
 * Reader.Frame, which hooks whenReceivedData and returns the reader's raw reply, and Reply reduces
 * that reply to a command byte and a result digit. The reader update runs request address, start,
 * numbered packages and complete, and expects the requested address to change afterwards. The RFID
 * update runs request, packages numbered from 1, and complete. xUnit builds a new instance per
 * test, so the constructor reconnects and restores factory settings before each one.
 */
using System.Linq;
using System.Text;
using AsReaderP23_Demo;
using Xunit;

namespace AsReaderDemo.Tests
{
    /// <summary>The firmware-update frames Device builds, answered by the reader as UpdateFirmware2 reads them.</summary>
    public class FirmwareTests
    {
        public FirmwareTests() => Reader.Connect();

        /// <summary>The reply's command byte and its one-digit result, as UpdateFirmware2.ReceivedData reads them.</summary>
        private static (byte, char) Reply(byte[] reply) => (reply[1] == 0x57 ? reply[2] : (byte)0, (char)reply[6]);

        private static string RequestedAddress() => Encoding.ASCII.GetString(Reader.Frame(Device.RequestUpdateFirmware));

        [Fact]
        public void ReaderFirmwareUpdateIsAcceptedAndFlipsTheAddress()
        {
            string address = RequestedAddress();
            // The reply is expected to be ASCII text: the prefix, then one of two addresses, then
            // CRLF.
            Assert.Matches(@"^~R<0000(8000000|8040000)\r\n$", address);
            Assert.Equal(((byte)0x3D, '0'), Reply(Reader.Frame(Device.StartUpdateFirmware)));
            // The byte cast wraps at 256, so this holds the values 0..255 and then 0..43, 300
            // bytes in all. The loop therefore sends package 0 with 256 bytes and package 1 with
            // the last 44.
            byte[] half = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            for (int offset = 0, pkg = 0; offset < half.Length; offset += 256, pkg++)
            {
                byte[] chunk = half.Skip(offset).Take(256).ToArray();
                // The lambda captures pkg and chunk, but Ask runs it at once, so each frame
                // carries this iteration's values.
                Assert.Equal(((byte)0x3E, '0'), Reply(Reader.Frame(() => Device.UpdateFirmware((byte)pkg, chunk))));
            }
            Assert.Equal(((byte)0x3F, '0'), Reply(Reader.Frame(Device.UpdateFirmwareComplete)));
            // After a complete update, the next request is expected to name the other of the two
            // addresses.
            Assert.NotEqual(address, RequestedAddress());
        }

        [Fact]
        public void RfidFirmwareUpdateIsAccepted()
        {
            Assert.Equal(((byte)0x7B, '0'), Reply(Reader.Frame(Device.RequestUpdateRFIDFirmware)));
            // Completing before any package has arrived is answered with result '1' rather than
            // '0'.
            Assert.Equal(((byte)0x7C, '1'), Reply(Reader.Frame(Device.UpdateRFIDFirmwareComplete)));
            for (uint pkg = 1; pkg <= 3; pkg++)
            {
                // Packages 1 and 2 carry 256 bytes and package 3 carries 100, each byte equal to
                // its package number.
                byte[] chunk = Enumerable.Repeat((byte)pkg, pkg == 3 ? 100 : 256).ToArray();
                Assert.Equal(((byte)0x5E, '0'), Reply(Reader.Frame(() => Device.UpdateRFIDFirmware(pkg, chunk))));
            }
            Assert.Equal(((byte)0x7C, '0'), Reply(Reader.Frame(Device.UpdateRFIDFirmwareComplete)));
        }
    }
}
