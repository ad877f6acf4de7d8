// A stand-in for the reader SDK's AsReader and for the reader it drives (no registry serves the
// real SDK). Every request returns 0 when the reader takes it and non-zero when it does not; its
// answer comes afterwards through the AsReaderDelegate fields, in the order the requests came. Each
// answer runs on a pool thread; one whose handler has not returned within HandlerWait no longer
// holds back the answers after it, as a reader's serial data keeps coming while a handler runs.
// The tags, barcodes, Bluetooth devices and button presses in front of it are read from field.txt
// when it connects.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsReaderP252B.Types;

namespace AsReaderP252B
{
    public partial class AsReader
    {
        private const uint Taken = 0, NotConnected = 1, NotValid = 2;
        private const int HandlerWait = 100;

        // The reader's own identity, ranges and lists.
        private const string FirmwareVersion = "1.0.0", HardVersion = "1.0", RegionCountry = "Japan",
            SerialNumber = "SN00000001", ModuleVersion = "1.0.0", CurrentTemperature = "25.0";
        private const int PowerMin = 50, PowerMax = 300, QMax = 15, QMin = 0, InventoryTime = 0, BatteryLevel = 4;
        private static readonly string[] Channels = { "916.8", "918.0", "919.2", "920.4", "920.6", "920.8", "921.0", "921.2", "921.4" };
        private static readonly string[] BaudRates = Enum.GetNames(typeof(Baudrate)).Select(n => n.Replace("_", "")).ToArray();

        private static readonly AsReader shared = new AsReader();
        public static AsReader SharedAsReader() => shared;

        private readonly BlockingCollection<Action> answers = new BlockingCollection<Action>();
        private AsReaderDelegate d = new AsReaderDelegate();
        private Field field = new Field();
        private bool connected, bluetooth, inventorying;
        private int round, nextBarcode, link;
        private uint password;

        // Settings the reader keeps, with their factory values.
        private int buzzer, idleTime, autoOffSleep, autoOffTime, qValue, linkProfile, barcodeScanTime, baudRate,
            power, operationTime, session, sessionFlag, maskOffset, maskLength, temperatureOnOff, overrunAction;
        private string frequency, maskData;
        private double threshold;
        private RssiOnOff rssi;
        private InventoryMode mode;

        // Firmware update state: the application half the reader runs, and good packets since the request.
        private string appAddress = "8000000";
        private int goodPackets;

        private AsReader()
        {
            Restore();
            Thread thread = new Thread(() =>
            {
                foreach (Action answer in answers.GetConsumingEnumerable())
                {
                    Task.Run(() =>
                    {
                        try { answer(); }
                        catch (Exception ex) { Log.Error("AsReader answer", ex); }
                    }).Wait(HandlerWait);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Restore()
        {
            buzzer = 1; idleTime = 30; autoOffSleep = 300; autoOffTime = 600; qValue = 4; linkProfile = 1;
            barcodeScanTime = 10; baudRate = 2; power = PowerMax; operationTime = 0; session = 0; sessionFlag = 2;
            frequency = "0"; rssi = RssiOnOff.OFF; mode = InventoryMode.ONESHOT;
            maskOffset = 0; maskData = ""; maskLength = 0;
            temperatureOnOff = 0; threshold = 60; overrunAction = 0;
        }

        public void SetDelegates(AsReaderDelegate asReaderDelegate) => d = asReaderDelegate;

        /// <summary>Queues an answer when the reader is connected and the request is valid.</summary>
        private uint Take(bool valid, Action answer)
        {
            if (!connected) return NotConnected;
            if (!valid) return NotValid;
            answers.Add(answer);
            return Taken;
        }

        private uint Get(Action answer) => Take(true, answer);

        /// <summary>Keeps a whole number in [min, max] given as text and answers with result.</summary>
        private uint Set(string text, int min, int max, Action<int> keep, Action result)
        {
            bool valid = int.TryParse(text, out int value) && value >= min && value <= max;
            return Set(valid, () => keep(value), result);
        }

        private uint Set(bool valid, Action keep, Action result) => Take(valid, () => { keep(); result?.Invoke(); });

        #region link

        public uint Connect(string comPort, int baudrate)
        {
            if (string.IsNullOrEmpty(comPort) || baudrate <= 0) return NotValid;
            Open(false);
            return Taken;
        }

        public uint Connect(BluetoothDevice device)
        {
            if (device == null) return NotValid;
            Field seen = Field.Load();
            bool found = seen.Devices.Any(x => x.DeviceID == device.DeviceID);
            if (found) Open(true, seen);
            LinkEvent(found);
            return Taken;
        }

        private void Open(bool overBluetooth, Field seen = null)
        {
            field = seen ?? Field.Load();
            connected = true;
            bluetooth = overBluetooth;
            inventorying = false;
            password = 0;
            int opened = ++link;
            foreach (string[] press in field.Presses)
                Task.Delay(TimeSpan.FromSeconds(double.Parse(press[1], CultureInfo.InvariantCulture))).ContinueWith(_ => answers.Add(() =>
                {
                    if (!connected || link != opened) return;
                    if (press[0] == "trigger") d.whenReceivedTriggerStatus?.Invoke(ButtonActionStatus.TRIGGER_PRESS);
                    else d.whenReceivedModeStatus?.Invoke(ButtonActionStatus.TRIGGER_PRESS);
                }));
        }

        public uint Disconnect()
        {
            if (!connected) return NotConnected;
            connected = inventorying = false;
            if (bluetooth) LinkEvent(false);
            return Taken;
        }

        /// <summary>Link changes come from the link's own thread, as a Bluetooth stack's do.</summary>
        private void LinkEvent(bool isConnected) => Task.Run(() => d.whenDeviceIsConnected?.Invoke(isConnected));

        #endregion

        #region information and options

        public uint GetFirmwareVersion() => Get(() => d.whenReceivedFirmwareVersion?.Invoke(FirmwareVersion));
        public uint GetHardVersion() => Get(() => d.whenReceivedHardVersion?.Invoke(HardVersion));
        public uint GetRegionCountry() => Get(() => d.whenReceivedRegionCountry?.Invoke(RegionCountry));
        public uint GetSerialNumber() => Get(() => d.whenReceivedSerialNumber?.Invoke(SerialNumber));
        public uint GetUhfHfVersion() => Get(() => d.whenReceivedRFIDModuleVersion?.Invoke(ModuleVersion));
        public uint GetBattery() => Get(() => d.whenReceivedBattery?.Invoke(BatteryLevel));
        public uint GetBuzzer() => Get(() => d.whenReceivedBuzzer?.Invoke(buzzer));
        public uint GetIdleTime() => Get(() => d.whenReceivedIdleTime?.Invoke(idleTime));
        public uint GetAutoOffSleep() => Get(() => d.whenReceivedAutoOffSleep?.Invoke(autoOffSleep));
        public uint GetAutoOffTime() => Get(() => d.whenReceivedAutoOffTime?.Invoke(autoOffTime));
        public uint GetQValue() => Get(() => d.whenReceivedQValue?.Invoke(qValue));
        public uint GetQMaxValue() => Get(() => d.whenReceivedQMaxValue?.Invoke(QMax));
        public uint GetQMinValue() => Get(() => d.whenReceivedQMinValue?.Invoke(QMin));
        public uint GetInventoryTime() => Get(() => d.whenReceivedInventoryTime?.Invoke(InventoryTime));
        public uint GetLinkProfile() => Get(() => d.whenReceivedLinkProfile?.Invoke(linkProfile));
        public uint GetBarcodeScanTime() => Get(() => d.whenReceivedBarcodeScanTime?.Invoke(barcodeScanTime));
        public uint GetBaudRate() => Get(() => d.whenReceivedBaudRate?.Invoke(baudRate));
        public uint GetBaudRateList() => Get(() => d.whenReceivedBaudRateList?.Invoke(BaudRates));
        public uint GetFrequencyList() => Get(() => d.whenReceivedFrequencyList?.Invoke(Channels));
        public uint GetFrequency() => Get(() => d.whenReceivedFrequency?.Invoke(frequency));
        public uint GetPowerRange() => Get(() => d.whenReceivedPowerRange?.Invoke(PowerMin, PowerMax));
        public uint GetPower() => Get(() => d.whenReceivedPowerGain?.Invoke(power));
        public uint GetOperationTime() => Get(() => d.whenReceivedOperationTime?.Invoke(operationTime));
        public uint GetRssiOnOff() => Get(() => d.whenReceivedRssiOnOff?.Invoke(rssi));
        public uint GetSession() => Get(() => d.whenReceivedSession?.Invoke(session));
        public uint GetSessionFlag() => Get(() => d.whenReceivedSessionFlag?.Invoke(sessionFlag));
        public uint GetInventoryMode() => Get(() => d.whenReceivedInventoryMode?.Invoke(mode));
        public uint GetEPCMaskData() => Get(() => d.whenReceivedEPCMaskData?.Invoke(maskOffset, maskData, maskLength));

        public uint GetTemperature() => Get(() =>
        {
            d.whenReceivedTemperature?.Invoke(CurrentTemperature);
            d.whenReceivedWorkTemperature?.Invoke(CurrentTemperature, threshold.ToString("0.0"));
        });

        public uint SetBuzzer(BuzzerStatus status) =>
            Set(Enum.IsDefined(typeof(BuzzerStatus), status), () => buzzer = (int)status, () => d.whenReceivedSetBuzzerResult?.Invoke());
        public uint SetIdleTime(string value) => Set(value, 0, 65535, v => idleTime = v, () => d.whenReceivedSetIdleTimeResult?.Invoke());
        public uint SetAutoOffSleep(string value) => Set(value, 0, 1800, v => autoOffSleep = v, () => d.whenReceivedSetAutoOffSleepResult?.Invoke());
        public uint SetAutoOffTime(string value) => Set(value, 0, 1800, v => autoOffTime = v, () => d.whenReceivedSetAutoOffTimeResult?.Invoke());
        public uint SetQValue(string value) => Set(value, QMin, QMax, v => qValue = v, () => d.whenReceivedSetQValueResult?.Invoke());
        public uint SetLinkProfile(string value) => Set(value, 0, 3, v => linkProfile = v, () => d.whenReceivedSetLinkProfileResult?.Invoke());
        public uint SetBarcodeTimeout(string value) => Set(value, 4, 300, v => barcodeScanTime = v, () => d.whenReceivedSetBarcodeTimeoutResult?.Invoke());
        public uint SetBaudRate(int index) => Set(index.ToString(), 0, BaudRates.Length - 1, v => baudRate = v, () => d.whenReceivedSetBaudRateResult?.Invoke());
        public uint SetPowerGain(int tenthsOfDb) => Set(tenthsOfDb.ToString(), PowerMin, PowerMax, v => power = v, () => d.whenReceivedSetPowerGainResult?.Invoke());
        public uint SetOperationTime(string value) => Set(value, 0, 1800, v => operationTime = v, () => d.whenReceivedSetOperationTimeResult?.Invoke());
        public uint SetSession(int value) => Set(value.ToString(), 0, 3, v => session = v, () => d.whenReceivedSetSessionResult?.Invoke());
        public uint SetSessionFlag(int value) => Set(value.ToString(), 0, 2, v => sessionFlag = v, () => d.whenReceivedSetSessionFlagResult?.Invoke());
        public uint SetRssiOnOff(RssiOnOff onOff) =>
            Set(Enum.IsDefined(typeof(RssiOnOff), onOff), () => rssi = onOff, () => d.whenReceivedSetRssiOnOffResult?.Invoke());
        public uint SetInventoryMode(InventoryMode inventoryMode) =>
            Set(Enum.IsDefined(typeof(InventoryMode), inventoryMode), () => mode = inventoryMode, () => d.whenReceivedSetInventoryModeResult?.Invoke());

        public uint SetFrequencyAutomatic() => SetFrequency("0");

        /// <summary>The 1-based channel numbers, one after another.</summary>
        public uint SetFrequencyAssigned(string channels) =>
            SetFrequency(!string.IsNullOrEmpty(channels) && channels.All(c => c >= '1' && c < '1' + Channels.Length) ? channels : null);

        /// <summary>The 0-based channel indices.</summary>
        public uint SetFrequencyAssigned(int[] channels) =>
            SetFrequency(channels != null && channels.Length > 0 && channels.All(c => c >= 0 && c < Channels.Length) ? string.Concat(channels.Select(c => c + 1)) : null);

        private uint SetFrequency(string channels) => Set(channels != null, () => frequency = channels, () => d.whenReceivedSetFrequencyResult?.Invoke());

        public uint SetTemperature(int onOff, double thresholdValue, int action) =>
            Set(onOff >= 0 && onOff <= 1 && action >= 0 && action <= 2,
                () => { temperatureOnOff = onOff; threshold = thresholdValue; overrunAction = action; },
                () => d.whenReceivedSetTemperatureResult?.Invoke());

        public uint SetEPCMaskData(int offsetBits, string maskHex, int lengthBits) =>
            Set(offsetBits >= 0 && lengthBits >= 0 && IsHex(maskHex) && maskHex.Length * 4 >= lengthBits,
                () => { maskOffset = offsetBits; maskData = maskHex; maskLength = lengthBits; },
                () => d.whenReceivedSetEPCMaskResult?.Invoke());

        public uint ClearEPCMaskData() =>
            Set(true, () => { maskOffset = maskLength = 0; maskData = ""; }, () => d.whenReceivedClearEPCMaskResult?.Invoke());

        public uint RestoreFactorySettings() => Set(true, Restore, () => d.whenReceivedRestoreFactorySettings?.Invoke());

        #endregion

        #region inventory and barcode

        public uint StartInventory() => StartInventory(false, false);
        public uint StartInventoryTemperature() => StartInventory(true, false);
        public uint StartInventoryMoisture() => StartInventory(false, true);

        private uint StartInventory(bool temperature, bool moisture)
        {
            uint taken = Take(true, () => d.whenReceivedStartInventoryResult?.Invoke());
            if (taken == Taken)
            {
                inventorying = true;
                answers.Add(() => Round(temperature, moisture));
            }
            return taken;
        }

        /// <summary>One inventory round: each tag that matches the mask once.</summary>
        private void Round(bool temperature, bool moisture)
        {
            if (!inventorying) return;
            int i = 0;
            foreach (FieldTag tag in field.Tags.Where(Matches).ToList())
            {
                TagData data = Report(tag, i++);
                if (temperature) data.Temperature = tag.Temperature;
                if (moisture) data.Moisture = tag.Moisture;
                d.whenReceivedTagData?.Invoke(data);
            }
            round++;
            if (mode == InventoryMode.CONTINUOUS)
            {
                Thread.Sleep(50);
                answers.Add(() => Round(temperature, moisture));
            }
            else
            {
                inventorying = false;
                d.whenReceivedStopResult?.Invoke();
            }
        }

        public uint StartBarcodeScan() => Get(() =>
        {
            d.whenReceivedStartBarcodeScanResult?.Invoke();
            if (field.Barcodes.Count > 0)
            {
                string[] barcode = field.Barcodes[nextBarcode++ % field.Barcodes.Count];
                d.whenReceivedBarcodeData?.Invoke(Encoding.UTF8.GetBytes(barcode[1]), barcode[0]);
            }
            d.whenReceivedStopResult?.Invoke();
        });

        public uint Stop()
        {
            if (!connected) return NotConnected;
            inventorying = false;
            return Get(() => d.whenReceivedStopResult?.Invoke());
        }

        /// <summary>Whether the tag's EPC bank holds the mask's bits at the mask's bit offset.</summary>
        private bool Matches(FieldTag tag)
        {
            string bank = Bits(tag.Banks[1].SelectMany(w => new[] { (byte)(w >> 8), (byte)w }));
            string mask = Bits(Enumerable.Range(0, maskData.Length / 2).Select(i => Convert.ToByte(maskData.Substring(i * 2, 2), 16)));
            if (maskData.Length % 2 == 1) mask += Convert.ToString(Convert.ToByte(maskData.Substring(maskData.Length - 1), 16), 2).PadLeft(4, '0');
            return maskLength == 0 || (maskOffset + maskLength <= bank.Length && bank.Substring(maskOffset, maskLength) == mask.Substring(0, maskLength));
        }

        private static string Bits(System.Collections.Generic.IEnumerable<byte> bytes) =>
            string.Concat(bytes.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));

        /// <summary>What the reader reports of a tag; RSSI, phase and frequency only while RSSI reporting is on.</summary>
        private TagData Report(FieldTag tag, int index)
        {
            TagData data = new TagData { PC = tag.PC, EPC = tag.EPC };
            if (rssi == RssiOnOff.ON)
            {
                string[] hopping = frequency == "0" ? Channels : frequency.Select(c => Channels[c - '1']).ToArray();
                data.Rssi = -45.0 - 2.5 * index;
                data.Phase = (37 * (index + 1) + 11 * round) % 360;
                data.Frequency = hopping[round % hopping.Length];
            }
            return data;
        }

        #endregion
    }
}
