/*
 * Runs inventory, barcode scan and tag memory operations against the field's tags and checks what
 * the reader reports. Mask limits operations to tags whose EPC starts with the given hex, and
 * Password sets the password that later operations send. Tag operations go through Reader.Operate,
 * which keeps the last whenReceivedReadTagData report before the stop. Inventories go through
 * Reader.Inventory, which collects tags until the stop. Each test starts with settings restored by
 * the constructor.
 */
using System.Linq;
using AsReaderP252B.Types;
using AsReaderP23_Demo;
using Xunit;
using CommandType = AsReaderP252B.Types.CommandType;

namespace AsReaderDemo.Tests
{
    /// <summary>Inventory, barcode scan and tag memory operations on the field in stubs/AsReaderP252B/field.txt.</summary>
    public class TagTests
    {
        /// <summary>
        /// Tag3 starts with 30, so a mask on E2 leaves only Tag1 and Tag2.
        /// </summary>
        private const string Tag1 = "E20000000000000000000001", Tag2 = "E20000000000000000000002", Tag3 = "300000000000000000000003";

        public TagTests() => Reader.Connect();

        /// <summary>
        /// The mask starts at bit 32, the first EPC word, and its length is 4 bits per hex digit. A
        /// 24-digit EPC gives 96 bits, and FFFF gives 16.
        /// </summary>
        private static void Mask(string epc) =>
            Reader.Done(h => Device.whenReceivedSetEPCMaskResult = h.Invoke, () => Device.SetEPCMaskData(32, epc, epc.Length * 4));

        private static void Password(string password) =>
            Reader.Done(h => Device.whenReceivedSetPasswordResult = h.Invoke, () => Device.SetPassword(password));

        [Fact]
        public void InventoryReportsEachTagOnceAndOnlyMaskedOnes()
        {
            var tags = Reader.Inventory(Device.StartInventory);
            // With no mask, all three tags are expected in this order, each reported once.
            Assert.Equal(new[] { Tag1, Tag2, Tag3 }, tags.Select(t => t.EPC));
            // PC holds the EPC length in words from bit 11 up, so six words give 6 << 11 = 0x3000.
            Assert.All(tags, t => Assert.Equal("3000", t.PC));
            Reader.Done(h => Device.whenReceivedSetEPCMaskResult = h.Invoke, () => Device.SetEPCMaskData(32, "E2", 8));
            // This mask stays in force for the temperature inventory below, so only Tag1 and Tag2
            // are expected to report temperatures.
            Assert.Equal(new[] { Tag1, Tag2 }, Reader.Inventory(Device.StartInventory).Select(t => t.EPC));
            Assert.Equal(new[] { "24.5", "26.0" }, Reader.Inventory(Device.StartInventoryTemperature).Select(t => t.Temperature));
        }

        [Fact]
        public void BarcodeScanReportsAFieldBarcodeThenStops()
        {
            (string Text, string Type) barcode = default;
            // The handler keeps the last barcode reported, and UntilStop returns once the scan's
            // stop arrives.
            Device.whenReceivedBarcodeData = (data, type) => barcode = (System.Text.Encoding.ASCII.GetString(data), type);
            Reader.UntilStop(Device.StartBarcodeScan);
            Assert.Contains(barcode, new[] { ("4901234567894", "EAN13"), ("HELLO-READER", "QRCode") });
        }

        [Fact]
        public void WrittenUserWordsAreReadBack()
        {
            Password("00000000");
            // Writes two words, ABCD and 1234, starting at USER word 1.
            Assert.Equal(ResultCode.CMD_SUCCESS, Reader.Operate(() => Device.Write(DataArea.USER, 1, "ABCD1234")).Result);
            var read = Reader.Operate(() => Device.Read(DataArea.USER, 0, 3));
            Assert.Equal((CommandType.CMD_READ, ResultCode.CMD_SUCCESS), (read.Command, read.Result));
            // Word 0 is not touched by the write and reads as 1111.
            Assert.Equal(new[] { "1111", "ABCD", "1234" }, read.Words);
            // Word 2 of the EPC bank is the first EPC word after CRC and PC, so the first
            // inventoried EPC is expected to start with AAAA.
            Assert.Equal(ResultCode.CMD_SUCCESS, Reader.Operate(() => Device.Write(DataArea.EPC, 2, "AAAA")).Result);
            Assert.StartsWith("AAAA", Reader.Inventory(Device.StartInventory)[0].EPC);
        }

        [Fact]
        public void LockWithTheTagsPasswordSucceeds()
        {
            Mask(Tag2);
            Password("00000000");
            // Zeros are not the masked tag's password, so the lock is expected to fail with
            // PasswordError.
            Assert.Equal(ResultCode.PasswordError, Reader.Operate(() => Device.Lock(false, false, true, false, false)).Result);
            Password("12345678");
            bool locked = false;
            // whenReceivedLockResult is expected to fire in addition to the read-tag-data report.
            Device.whenReceivedLockResult = () => locked = true;
            var lockReport = Reader.Operate(() => Device.Lock(false, false, true, false, false));
            Assert.Equal((CommandType.CmdLockTag, ResultCode.CMD_SUCCESS), (lockReport.Command, lockReport.Result));
            Assert.True(locked);
        }

        [Fact]
        public void KillWithTheRightPasswordRemovesTheTag()
        {
            Mask(Tag2);
            // Kill takes its own password argument. Zeros fail and 87654321 succeeds, which
            // differs from the 12345678 the lock test uses for Tag2.
            Assert.NotEqual(ResultCode.CMD_SUCCESS, Reader.Operate(() => Device.Kill("00000000")).Result);
            Assert.Equal(ResultCode.CMD_SUCCESS, Reader.Operate(() => Device.Kill("87654321")).Result);
            // The mask is cleared so that the inventory covers every tag, and the killed Tag2 is
            // expected to be absent.
            Reader.Done(h => Device.whenReceivedClearEPCMaskResult = h.Invoke, Device.ClearEPCMaskData);
            Assert.Equal(new[] { Tag1, Tag3 }, Reader.Inventory(Device.StartInventory).Select(t => t.EPC));
        }

        [Fact]
        public void ReadWithTheOldPasswordFailsAfterSettingANewOne()
        {
            Mask(Tag1);
            Password("00000000");
            // Changes Tag1's access password while the old password, zeros, is still the one being
            // sent.
            Assert.Equal(ResultCode.CMD_SUCCESS, Reader.Operate(() => Device.SetAccessPassword("11112222")).Result);
            // Words 2 to 7 are Tag1's six EPC words.
            var read = Reader.Operate(() => Device.Read(DataArea.EPC, 2, 6));
            // A password failure is expected to report null words rather than an empty array.
            Assert.Equal((ResultCode.PasswordError, null), (read.Result, read.Words));
            Password("11112222");
            // Joined together, the six words are expected to rebuild Tag1's EPC.
            Assert.Equal(Tag1, string.Concat(Reader.Operate(() => Device.Read(DataArea.EPC, 2, 6)).Words));
        }

        [Fact]
        public void OperationWithNoMatchingTagFails()
        {
            // None of the three EPCs starts with FFFF, so no tag matches.
            Mask("FFFF");
            Assert.Equal(ResultCode.NoTag, Reader.Operate(() => Device.Read(DataArea.TID, 0, 2)).Result);
        }
    }
}
