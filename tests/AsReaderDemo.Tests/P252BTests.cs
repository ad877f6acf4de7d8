/*
 * Covers the P252B-only calls, each driven through Reader.Ask or Reader.Done so that the test
 * waits for the Device handler a page would set. The Bluetooth test searches through the shared
 * manager, drops the COM link the constructor opened, links to a found device and then tries an
 * unknown one. The other tests set a temperature threshold, read with a password passed as the
 * last argument, and assign channels by index.
 */
using System.Collections.Generic;
using System.Linq;
using AsReaderP252B;
using AsReaderP252B.Types;
using AsReaderP23_Demo;
using Xunit;

namespace AsReaderDemo.Tests
{
    /// <summary>What the P252B demo adds: Bluetooth search and link, temperature, the password-last forms.</summary>
    public class P252BTests
    {
        public P252BTests() => Reader.Connect();

        [Fact]
        public void BluetoothSearchConnectAndDisconnect()
        {
            AsBluetoothManager manager = AsBluetoothManager.SharedAsBluetoothManager();
            List<BluetoothDevice> devices = Reader.Ask<List<BluetoothDevice>>(
                h => manager.whenReceivedDeviceList = h.Invoke, () => { manager.StartSearching(BluetoothType.All); return 0; });
            Assert.NotEmpty(devices);
            // Every reported DeviceID is expected to contain a dash.
            Assert.All(devices, d => Assert.Contains("-", d.DeviceID));
            Assert.Equal(0u, Device.Disconnect());
            // whenDeviceIsConnected is expected to report true once the link to the last found
            // device is up.
            Assert.True(Reader.Ask<bool>(h => Device.whenDeviceIsConnected = h.Invoke, () => Device.Connect(devices.Last())));
            Assert.InRange(Reader.Ask<int>(h => Device.whenReceivedBattery = h.Invoke, Device.GetBattery), 0, 4);
            // The same handler reports false on disconnect, so Disconnect is passed as the awaited
            // request here instead of being called directly.
            Assert.False(Reader.Ask<bool>(h => Device.whenDeviceIsConnected = h.Invoke, Device.Disconnect));
            var stranger = new BluetoothDevice { DeviceID = "BT-000000000000", DeviceName = "Stranger" };
            // A device that the search did not report is expected to be reported as not connected.
            Assert.False(Reader.Ask<bool>(h => Device.whenDeviceIsConnected = h.Invoke, () => Device.Connect(stranger)));
        }

        [Fact]
        public void TemperatureThresholdSetIsReported()
        {
            Reader.Done(h => Device.whenReceivedSetTemperatureResult = h.Invoke, () => Device.SetTemperature(1, 42.5, 2));
            // The handler receives the current value and the limit as two strings, and the lambda
            // packs them into one tuple so a single Ask returns both.
            var (current, threshold) = Reader.Ask<(string, string)>(
                h => Device.whenReceivedWorkTemperature = (work, limit) => h((work, limit)), Device.GetTemperature);
            Assert.Equal("42.5", threshold);
            Assert.NotEmpty(current);
        }

        [Fact]
        public void PasswordLastReadUsesTheGivenPassword()
        {
            // Masks to Tag2's full EPC: an offset of 32 bits skips the CRC and PC words, and 96
            // bits covers its six words.
            Reader.Done(h => Device.whenReceivedSetEPCMaskResult = h.Invoke, () => Device.SetEPCMaskData(32, "E20000000000000000000002", 96));
            // The password is passed as the last argument instead of through SetPassword. Zeros
            // fail, while 12345678 reads USER word 0 as 0000.
            Assert.Equal(ResultCode.PasswordError, Reader.Operate(() => Device.Read(DataArea.User, 0, 1, "00000000")).Result);
            Assert.Equal(new[] { "0000" }, Reader.Operate(() => Device.Read(DataArea.User, 0, 1, "12345678")).Words);
        }

        [Fact]
        public void ChannelIndicesAreAssignedAsChannelNumbers()
        {
            Reader.Done(h => Device.whenReceivedSetFrequencyResult = h.Invoke, () => Device.SetFrequencyAssigned(new[] { 0, 2 }));
            // Indices 0 and 2 are expected to read back as 13, the same value that
            // SetFrequencyAssigned("13") reads back in SettingsTests.
            Assert.Equal("13", Reader.Ask<string>(h => Device.whenReceivedFrequency = h.Invoke, Device.GetFrequency));
        }
    }
}
