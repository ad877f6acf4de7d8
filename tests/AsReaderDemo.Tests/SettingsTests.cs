/*
 * Drives the reader's settings through Device as the pages do. Each setter is awaited through its
 * result handler with Reader.Done, and then the matching getter's report is read with Reader.Ask
 * and compared. Most setters take strings while the getters report ints, so SetIdleTime("120") is
 * expected to read back as 120. A request Device refuses returns a nonzero code at once and is
 * checked without setting a handler. Device's handlers are static fields shared by every test, and
 * the assembly runs tests one at a time; each test starts from a fresh connection with factory
 * settings restored.
 */
using System;
using System.Data;
using System.Linq;
using AsReaderP252B.Types;
using AsReaderP23_Demo;
using Xunit;

namespace AsReaderDemo.Tests
{
    /// <summary>Connection, reader information, options, RFID settings, factory restore and EPC mask.</summary>
    public class SettingsTests
    {
        public SettingsTests() => Reader.Connect();

        [Fact]
        public void ConnectAnswersUntilDisconnect()
        {
            // The battery level is expected to lie between 0 and 4.
            Assert.InRange(Reader.Ask<int>(h => Device.whenReceivedBattery = h.Invoke, Device.GetBattery), 0, 4);
            Assert.Equal(0u, Device.Disconnect());
            // Once the reader is disconnected, a request is refused with a nonzero code rather
            // than answered, so no handler is set.
            Assert.NotEqual(0u, Device.GetBattery());
            // An empty port name is expected to be refused as well.
            Assert.NotEqual(0u, Device.Connect("", 115200));
        }

        [Fact]
        public void ReaderInformationArrives()
        {
            // Each query is expected to answer with a non-empty string. The RFID module version is
            // requested through GetUhfHfVersion.
            Assert.NotEmpty(Reader.Ask<string>(h => Device.whenReceivedFirmwareVersion = h.Invoke, Device.GetFirmwareVersion));
            Assert.NotEmpty(Reader.Ask<string>(h => Device.whenReceivedHardVersion = h.Invoke, Device.GetHardVersion));
            Assert.NotEmpty(Reader.Ask<string>(h => Device.whenReceivedRegionCountry = h.Invoke, Device.GetRegionCountry));
            Assert.NotEmpty(Reader.Ask<string>(h => Device.whenReceivedSerialNumber = h.Invoke, Device.GetSerialNumber));
            Assert.NotEmpty(Reader.Ask<string>(h => Device.whenReceivedRFIDModuleVersion = h.Invoke, Device.GetUhfHfVersion));
        }

        [Fact]
        public void OptionsSavedAreReadBack()
        {
            Reader.Done(h => Device.whenReceivedSetBuzzerResult = h.Invoke, () => Device.SetBuzzer(BuzzerStatus.High));
            // The buzzer is reported as an int and compared with the enum's value, which is 2 for
            // High.
            Assert.Equal((int)BuzzerStatus.High, Reader.Ask<int>(h => Device.whenReceivedBuzzer = h.Invoke, Device.GetBuzzer));
            Reader.Done(h => Device.whenReceivedSetIdleTimeResult = h.Invoke, () => Device.SetIdleTime("120"));
            Assert.Equal(120, Reader.Ask<int>(h => Device.whenReceivedIdleTime = h.Invoke, Device.GetIdleTime));
            Reader.Done(h => Device.whenReceivedSetAutoOffSleepResult = h.Invoke, () => Device.SetAutoOffSleep("600"));
            Assert.Equal(600, Reader.Ask<int>(h => Device.whenReceivedAutoOffSleep = h.Invoke, Device.GetAutoOffSleep));
            Reader.Done(h => Device.whenReceivedSetAutoOffTimeResult = h.Invoke, () => Device.SetAutoOffTime("900"));
            Assert.Equal(900, Reader.Ask<int>(h => Device.whenReceivedAutoOffTime = h.Invoke, Device.GetAutoOffTime));
            Reader.Done(h => Device.whenReceivedSetQValueResult = h.Invoke, () => Device.SetQValue("7"));
            Assert.Equal(7, Reader.Ask<int>(h => Device.whenReceivedQValue = h.Invoke, Device.GetQValue));
            Reader.Done(h => Device.whenReceivedSetLinkProfileResult = h.Invoke, () => Device.SetLinkProfile("3"));
            Assert.Equal(3, Reader.Ask<int>(h => Device.whenReceivedLinkProfile = h.Invoke, Device.GetLinkProfile));
            // The timeout set through SetBarcodeTimeout is read back through GetBarcodeScanTime.
            Reader.Done(h => Device.whenReceivedSetBarcodeTimeoutResult = h.Invoke, () => Device.SetBarcodeTimeout("20"));
            Assert.Equal(20, Reader.Ask<int>(h => Device.whenReceivedBarcodeScanTime = h.Invoke, Device.GetBarcodeScanTime));
            // The baud rate is set and read back as an index into the reported list. The last
            // index is used, so the test does not depend on the list's length.
            string[] baudRates = Reader.Ask<string[]>(h => Device.whenReceivedBaudRateList = h.Invoke, Device.GetBaudRateList);
            Reader.Done(h => Device.whenReceivedSetBaudRateResult = h.Invoke, () => Device.SetBaudRate(baudRates.Length - 1));
            Assert.Equal(baudRates.Length - 1, Reader.Ask<int>(h => Device.whenReceivedBaudRate = h.Invoke, Device.GetBaudRate));
            // At least three frequency entries are expected.
            Assert.True(Reader.Ask<string[]>(h => Device.whenReceivedFrequencyList = h.Invoke, Device.GetFrequencyList).Length >= 3);
            // A channel string fixes the channels, and SetFrequencyAutomatic afterwards is
            // expected to read back as 0.
            Reader.Done(h => Device.whenReceivedSetFrequencyResult = h.Invoke, () => Device.SetFrequencyAssigned("13"));
            Assert.Equal("13", Reader.Ask<string>(h => Device.whenReceivedFrequency = h.Invoke, Device.GetFrequency));
            Reader.Done(h => Device.whenReceivedSetFrequencyResult = h.Invoke, Device.SetFrequencyAutomatic);
            Assert.Equal("0", Reader.Ask<string>(h => Device.whenReceivedFrequency = h.Invoke, Device.GetFrequency));
        }

        [Fact]
        public void RfidSettingsSavedAreReadBack()
        {
            // The power-range handler passes min and max separately, and the lambda packs them
            // into a tuple.
            var (min, max) = Reader.Ask<(int, int)>(h => Device.whenReceivedPowerRange = (a, b) => h((a, b)), Device.GetPowerRange);
            // A gain 10 above the minimum is expected to be accepted and read back. A gain 10
            // above the maximum is refused at once with a nonzero code, with no handler set.
            Reader.Done(h => Device.whenReceivedSetPowerGainResult = h.Invoke, () => Device.SetPowerGain(min + 10));
            Assert.Equal(min + 10, Reader.Ask<int>(h => Device.whenReceivedPowerGain = h.Invoke, Device.GetPower));
            Assert.NotEqual(0u, Device.SetPowerGain(max + 10));
            Reader.Done(h => Device.whenReceivedSetOperationTimeResult = h.Invoke, () => Device.SetOperationTime("500"));
            Assert.Equal(500, Reader.Ask<int>(h => Device.whenReceivedOperationTime = h.Invoke, Device.GetOperationTime));
            Reader.Done(h => Device.whenReceivedSetRssiOnOffResult = h.Invoke, () => Device.SetRssiOnOff(RssiOnOff.ON));
            // RSSI and inventory mode are reported as their enum types, not as ints.
            Assert.Equal(RssiOnOff.ON, Reader.Ask<RssiOnOff>(h => Device.whenReceivedRssiOnOff = h.Invoke, Device.GetRssiOnOff));
            Reader.Done(h => Device.whenReceivedSetSessionResult = h.Invoke, () => Device.SetSession(2));
            Assert.Equal(2, Reader.Ask<int>(h => Device.whenReceivedSession = h.Invoke, Device.GetSession));
            Reader.Done(h => Device.whenReceivedSetSessionFlagResult = h.Invoke, () => Device.SetSessionFlag(1));
            Assert.Equal(1, Reader.Ask<int>(h => Device.whenReceivedSessionFlag = h.Invoke, Device.GetSessionFlag));
            Reader.Done(h => Device.whenReceivedSetInventoryModeResult = h.Invoke, () => Device.SetInventoryMode(InventoryMode.CONTINUOUS));
            Assert.Equal(InventoryMode.CONTINUOUS, Reader.Ask<InventoryMode>(h => Device.whenReceivedInventoryMode = h.Invoke, Device.GetInventoryMode));
        }

        [Fact]
        public void FactoryRestorePutsDefaultsBack()
        {
            // This is read right after the constructor's restore, so it is the factory Q value.
            int factoryQ = Reader.Ask<int>(h => Device.whenReceivedQValue = h.Invoke, Device.GetQValue);
            // Q is raised by one so that the restore has a change to undo.
            Reader.Done(h => Device.whenReceivedSetQValueResult = h.Invoke, () => Device.SetQValue((factoryQ + 1).ToString()));
            // As the page's handler does, the restore handler asks for an option and waits for its answer.
            int restoredQ = -1;
            Reader.Done(h => Device.whenReceivedRestoreFactorySettings = () =>
            {
                // This nested Ask blocks inside the restore handler until the Q answer arrives, so
                // Device must deliver that answer while the restore handler is still running.
                // restoredQ is written before h() releases the outer Done.
                restoredQ = Reader.Ask<int>(q => Device.whenReceivedQValue = q.Invoke, Device.GetQValue);
                h();
            }, Device.RestoreFactorySettings);
            Assert.Equal(factoryQ, restoredQ);
        }

        /// <summary>
        /// A trigger press is expected to be reported within Reader's 5-second wait after
        /// reconnecting.
        /// </summary>
        [Fact]
        public void TriggerPressFromTheFieldArrives() =>
            Assert.Equal(ButtonActionStatus.TRIGGER_PRESS,
                Reader.Ask<ButtonActionStatus>(h => Device.whenReceivedTriggerStatus = h.Invoke, () => Device.Connect("COM1", 115200)));

        [Fact]
        public void EpcMaskIsSetReadBackAndCleared()
        {
            // mask() returns the current mask as one (offset, data, length) tuple by wrapping the
            // three-argument handler.
            Func<(int, string, int)> mask = () => Reader.Ask<(int, string, int)>(
                h => Device.whenReceivedEPCMaskData = (offset, data, length) => h((offset, data, length)), Device.GetEPCMaskData);
            // An offset of 32 bits is the first EPC word after CRC and PC, and 16 bits covers the
            // four hex digits of E200.
            Reader.Done(h => Device.whenReceivedSetEPCMaskResult = h.Invoke, () => Device.SetEPCMaskData(32, "E200", 16));
            Assert.Equal((32, "E200", 16), mask());
            Reader.Done(h => Device.whenReceivedClearEPCMaskResult = h.Invoke, Device.ClearEPCMaskData);
            // A cleared mask is expected to read back as offset 0, empty data and length 0.
            Assert.Equal((0, "", 0), mask());
        }

        [Fact]
        public void ComboListsHoldBaudRatesAndQValues()
        {
            // Each row is expected to pair an enum value in column 0 with its number as text in
            // column 1.
            DataTable baudRates = Device.getComboxList(typeof(Baudrate));
            Assert.True(baudRates.Rows.Count >= 3);
            // For example, a row (2, "115200") names Baudrate._115200 by its value and gives
            // "_115200" from its text, so the two must agree.
            foreach (DataRow row in baudRates.Rows)
                Assert.Equal(((Baudrate)(int)row[0]).ToString(), "_" + int.Parse((string)row[1]));
            // The Q list is expected to hold 00 to 15, two digits each.
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i.ToString("00")), Device.GetQValueList());
        }
    }
}
