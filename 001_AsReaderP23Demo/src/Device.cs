/*
 * Wraps one shared AsReader instance in static methods and relays its callbacks to public static
 * delegate fields, so the program reaches the reader through this class. SetDelegates fills a
 * single AsReaderDelegate with forwarding lambdas and registers it. Each callback then runs
 * whatever handler sits in the matching whenReceived field at that moment. The command wrappers
 * pass their arguments to the reader and return its uint result. The firmware methods put raw byte
 * frames in the shared command field and push them through Send; two of them build the frame with
 * a CRC. getComboxList and GetQValueList build display lists without touching the device.
 */
using AsReaderP252B;
using AsReaderP252B.Types;
using System;
using System.Data;
using CommandType = AsReaderP252B.Types.CommandType;

namespace AsReaderP23_Demo
{
    class Device
    {


        /// <summary>
        /// Each delegate type below matches one callback on AsReaderDelegate, and SetDelegates
        /// relays the library's arguments unchanged to a static field of the matching type. The
        /// parameterless types carry only the fact that a result arrived.
        /// </summary>
        public delegate void WhenReceivedFirmwareVersion(String firmwareVersion);
        public delegate void WhenReceivedHardVersion(String hardVersion);
        public delegate void WhenReceivedRegionCountry(String regionCountry);
        public delegate void WhenReceivedSerialNumber(String serialNumber);
        public delegate void WhenReceivedRFIDModuleVersion(String rfidModuleVersion);
        public delegate void WhenReceivedBuzzer(int buzzerStatus);
        public delegate void WhenReceivedAutoOffSleep(int autoOffSleep);
        public delegate void WhenReceivedQValue(int QValue);
        public delegate void WhenReceivedSetQValueResult();
        public delegate void WhenReceivedQMaxValue(int QMaxValue);
        public delegate void WhenReceivedQMinValue(int QMinValue);
        public delegate void WhenReceivedInventoryTime(int inventoryTime);
        public delegate void WhenReceivedIdleTime(int idleTime);
        public delegate void WhenReceivedAutoOffTime(int autoOffTime);
        public delegate void WhenReceivedBattery(int battery);
        public delegate void WhenReceivedLinkProfile(int linkProfile);
        public delegate void WhenReceivedBaudRate(int baudRate);
        public delegate void WhenReceivedBaudRateList(String[] baudRateList);
        public delegate void WhenReceivedBarcodeScanTime(int barcodeScanTime);
        public delegate void WhenReceivedFrequencyList(String[] frequencyList);
        public delegate void WhenReceivedFrequency(String frequency);
        public delegate void WhenReceivedRestoreFactorySettings();
        public delegate void WhenReceivedSetFrequencyResult();
        public delegate void WhenReceivedSetBuzzerResult();
        public delegate void WhenReceivedSetIdleTimeResult();
        public delegate void WhenReceivedSetAutoOffSleepResult();
        public delegate void WhenReceivedSetAutoOffTimeResult();
        public delegate void WhenReceivedSetBarcodeTimeoutResult();
        public delegate void WhenReceivedStartBarcodeScanResult();
        public delegate void WhenReceivedStopBarcodeScanResult();
        /// <summary>
        /// Barcode data is passed on as the raw bytes received plus a type name string; nothing in
        /// this class decodes the bytes.
        /// </summary>
        public delegate void WhenReceivedBarcodeData(byte[] barcodeData, String typeName);
        /// <summary>
        /// Parameter order matches SetEPCMaskData below: offset, mask string, length.
        /// </summary>
        public delegate void WhenReceivedEPCMaskData(int maskOffset, String maskData, int maskLength);
        public delegate void WhenReceivedEPCMaskCount(int count);
        public delegate void WhenReceivedClearEPCMaskResult();
        public delegate void WhenReceivedSetEPCMaskResult();
        public delegate void WhenReceivedSetPasswordResult();
        public delegate void WhenReceivedReadResult();
        public delegate void WhenReceivedWriteResult();
        public delegate void WhenReceivedLockResult();
        public delegate void WhenReceivedKillResult();
        public delegate void WhenReceivedOperationTime(int operationTime);
        public delegate void WhenReceivedInventoryMode(InventoryMode mode);
        public delegate void WhenReceivedRssiOnOff(RssiOnOff OnOff);
        public delegate void WhenReceivedSessionFlag(int sessionFlag);
        public delegate void WhenReceivedSetSessionResult();
        public delegate void WhenReceivedSetRssiOnOffResult();
        public delegate void WhenReceivedSetSessionFlagResult();
        public delegate void WhenReceivedSetInventoryModeResult();
        public delegate void WhenReceivedSetPowerGainResult();
        public delegate void WhenReceivedSetOperationTimeResult();
        public delegate void WhenReceivedSetInventoryTimeResult();

        public delegate void WhenReceivedPowerGain(int power);
        public delegate void WhenReceivedSession(int session);
        public delegate void WhenReceivedStartInventoryResult();
        public delegate void WhenReceivedTagData(TagData tag);
        public delegate void WhenReceivedPowerRange(int min, int max);
        /// <summary>
        /// The read-tag callback bundles the command type, its result code, the tag and the memory
        /// read as an array of strings; SetDelegates forwards all four in this order.
        /// </summary>
        public delegate void WhenReceivedReadTagData(CommandType commandType, ResultCode resultCode, TagData tagData, String[] readMemory);
        public delegate void WhenReceivedTriggerStatus(ButtonActionStatus buttonActionStatus);
        public delegate void WhenReceivedModeStatus(ButtonActionStatus buttonActionStatus);
        public delegate void WhenReceivedSetLinkProfileResult();
        public delegate void WhenReceivedSetBaudRateResult();
        public delegate void WhenReceivedData(byte[] data);
        public delegate void WhenReceivedPermaLockResult();
        /// <summary>
        /// Carries the connection state as a bool; SetDelegates wires it like every other callback,
        /// so it reaches whenDeviceIsConnected only after SetDelegates has run.
        /// </summary>
        public delegate void WhenDeviceIsConnected(bool isConnected);
        public delegate void WhenReceivedTemperature(String temperature);
        /// <summary>
        /// Two strings, a working temperature and a threshold, passed through as text with no
        /// parsing here.
        /// </summary>
        public delegate void WhenReceivedWorkTemperature(String workTemperature, String threshold);
        public delegate void WhenReceivedSetTemperatureResult();


        /// <summary>
        /// The one reader object behind every wrapper in this class. It is fetched through
        /// SharedAsReader when the class is first used, so all static methods, the firmware senders
        /// included, address the same instance.
        /// </summary>
        private static AsReader asreader = AsReader.SharedAsReader();
        private static AsBluetoothManager asBluetoothManager = AsBluetoothManager.SharedAsBluetoothManager();
        /// <summary>
        /// Single delegate object that holds every forwarding lambda; SetDelegates fills it
        /// completely and then hands it to asreader.
        /// </summary>
        private static AsReaderDelegate asReaderDelegate = new AsReaderDelegate();
        /// <summary>
        /// Public handler slots, all null until the program assigns them. SetDelegates' lambdas
        /// read these fields each time a callback fires, so a handler assigned or replaced after
        /// SetDelegates still receives later callbacks. A field left null simply drops the event
        /// through the ?. check. Assigning with = replaces any handler already stored; += chains
        /// another one onto it.
        /// </summary>
        public static WhenReceivedFirmwareVersion whenReceivedFirmwareVersion = null;
        public static WhenReceivedHardVersion whenReceivedHardVersion = null;
        public static WhenReceivedRegionCountry whenReceivedRegionCountry = null;
        public static WhenReceivedSerialNumber whenReceivedSerialNumber = null;
        public static WhenReceivedRFIDModuleVersion whenReceivedRFIDModuleVersion = null;
        public static WhenReceivedBuzzer whenReceivedBuzzer = null;
        public static WhenReceivedAutoOffSleep whenReceivedAutoOffSleep = null;
        public static WhenReceivedQValue whenReceivedQValue = null;
        public static WhenReceivedSetQValueResult whenReceivedSetQValueResult = null;
        public static WhenReceivedQMaxValue whenReceivedQMaxValue = null;
        public static WhenReceivedQMinValue whenReceivedQMinValue = null;
        public static WhenReceivedInventoryTime whenReceivedInventoryTime = null;
        public static WhenReceivedIdleTime whenReceivedIdleTime = null;
        public static WhenReceivedAutoOffTime whenReceivedAutoOffTime = null;
        public static WhenReceivedBattery whenReceivedBattery = null;
        public static WhenReceivedLinkProfile whenReceivedLinkProfile = null;
        public static WhenReceivedBaudRate whenReceivedBaudRate = null;
        public static WhenReceivedBaudRateList whenReceivedBaudRateList = null;
        public static WhenReceivedBarcodeScanTime whenReceivedBarcodeScanTime = null;
        public static WhenReceivedFrequencyList whenReceivedFrequencyList = null;
        public static WhenReceivedFrequency whenReceivedFrequency = null;
        public static WhenReceivedRestoreFactorySettings whenReceivedRestoreFactorySettings = null;
        public static WhenReceivedSetFrequencyResult whenReceivedSetFrequencyResult = null;
        public static WhenReceivedSetBuzzerResult whenReceivedSetBuzzerResult = null;
        public static WhenReceivedSetIdleTimeResult whenReceivedSetIdleTimeResult = null;
        public static WhenReceivedSetAutoOffSleepResult whenReceivedSetAutoOffSleepResult = null;
        public static WhenReceivedSetAutoOffTimeResult whenReceivedSetAutoOffTimeResult = null;
        public static WhenReceivedSetBarcodeTimeoutResult whenReceivedSetBarcodeTimeoutResult = null;
        public static WhenReceivedStartBarcodeScanResult whenReceivedStartBarcodeScanResult = null;
        /// <summary>
        /// This slot has the barcode-stop delegate type but the shorter name
        /// whenReceivedStopResult, the same name as the library field it is wired to in
        /// SetDelegates, and it is the slot that callback reaches.
        /// </summary>
        public static WhenReceivedStopBarcodeScanResult whenReceivedStopResult = null;
        public static WhenReceivedBarcodeData whenReceivedBarcodeData = null;
        public static WhenReceivedEPCMaskData whenReceivedEPCMaskData = null;
        public static WhenReceivedEPCMaskCount whenReceivedEPCMaskCount = null;
        public static WhenReceivedClearEPCMaskResult whenReceivedClearEPCMaskResult = null;
        public static WhenReceivedSetEPCMaskResult whenReceivedSetEPCMaskResult = null;
        public static WhenReceivedSetPasswordResult whenReceivedSetPasswordResult = null;
        public static WhenReceivedReadResult whenReceivedReadResult = null;
        public static WhenReceivedWriteResult whenReceivedWriteResult = null;
        public static WhenReceivedLockResult whenReceivedLockResult = null;
        public static WhenReceivedKillResult whenReceivedKillResult = null;
        public static WhenReceivedOperationTime whenReceivedOperationTime = null;
        public static WhenReceivedInventoryMode whenReceivedInventoryMode = null;
        public static WhenReceivedRssiOnOff whenReceivedRssiOnOff = null;
        public static WhenReceivedSessionFlag whenReceivedSessionFlag = null;
        public static WhenReceivedSetSessionResult whenReceivedSetSessionResult = null;
        public static WhenReceivedSetRssiOnOffResult whenReceivedSetRssiOnOffResult = null;
        public static WhenReceivedSetSessionFlagResult whenReceivedSetSessionFlagResult = null;
        public static WhenReceivedSetInventoryModeResult whenReceivedSetInventoryModeResult = null;
        public static WhenReceivedSetPowerGainResult whenReceivedSetPowerGainResult = null;
        public static WhenReceivedSetOperationTimeResult whenReceivedSetOperationTimeResult = null;
        public static WhenReceivedSetInventoryTimeResult whenReceivedSetInventoryTimeResult = null;

        /// <summary>
        /// These slots follow the same pattern as those above: null by default and read at callback
        /// time.
        /// </summary>
        public static WhenReceivedPowerGain whenReceivedPowerGain = null;
        public static WhenReceivedSession whenReceivedSession = null;
        public static WhenReceivedStartInventoryResult whenReceivedStartInventoryResult = null;
        public static WhenReceivedTagData whenReceivedTagData = null;
        public static WhenReceivedPowerRange whenReceivedPowerRange = null;
        public static WhenReceivedReadTagData whenReceivedReadTagData = null;
        public static WhenReceivedTriggerStatus whenReceivedTriggerStatus = null;
        public static WhenReceivedModeStatus whenReceivedModeStatus = null;
        public static WhenReceivedSetLinkProfileResult whenReceivedSetLinkProfileResult = null;
        public static WhenReceivedSetBaudRateResult whenReceivedSetBaudRateResult = null;
        public static WhenReceivedData whenReceivedData = null;
        public static WhenReceivedPermaLockResult whenReceivedPermaLockResult = null;
        public static WhenDeviceIsConnected whenDeviceIsConnected = null;
        public static WhenReceivedTemperature whenReceivedTemperature = null;
        public static WhenReceivedWorkTemperature whenReceivedWorkTemperature = null;
        public static WhenReceivedSetTemperatureResult whenReceivedSetTemperatureResult = null;

        /// <summary>
        /// Must run before any callback result is expected. It assigns every callback on
        /// asReaderDelegate first and only then passes the object to asreader.SetDelegates, so the
        /// reader receives a fully populated delegate. Calling it again reassigns the same lambdas
        /// and passes the same object again; the handler fields themselves are not touched.
        /// </summary>
        public static void SetDelegates()
        {
            // Every lambda in this method follows one pattern: read the static field when the
            // callback fires and invoke it only if it is non-null, passing the library's arguments
            // as they are.
            asReaderDelegate.whenReceivedPermaLockResult = () => {
                whenReceivedPermaLockResult?.Invoke();
            };
            asReaderDelegate.whenReceivedData = (byte[] result) => {
                whenReceivedData?.Invoke(result);
            };
            asReaderDelegate.whenReceivedSetBaudRateResult = () => {
                whenReceivedSetBaudRateResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetLinkProfileResult = () => {
                whenReceivedSetLinkProfileResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetQValueResult = () => {
                whenReceivedSetQValueResult?.Invoke();
            };
            asReaderDelegate.whenReceivedTriggerStatus = (ButtonActionStatus result) => {
                whenReceivedTriggerStatus?.Invoke(result);
            };
            asReaderDelegate.whenReceivedModeStatus = (ButtonActionStatus result) => {
                whenReceivedModeStatus?.Invoke(result);
            };
            // The four values keep their positions: command type, result code, tag data, then the
            // string array of memory read.
            asReaderDelegate.whenReceivedReadTagData = (CommandType result1, ResultCode result2, TagData result3, String[] result4) => {
                whenReceivedReadTagData?.Invoke(result1, result2, result3, result4);
            };
            asReaderDelegate.whenReceivedPowerRange = (int result1, int result2) => {
                whenReceivedPowerRange?.Invoke(result1, result2);
            };
            asReaderDelegate.whenReceivedTagData = (TagData result) => {
                whenReceivedTagData?.Invoke(result);
            };
            asReaderDelegate.whenReceivedStartInventoryResult = () => {
                whenReceivedStartInventoryResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSession = (int result) => {
                whenReceivedSession?.Invoke(result);
            };
            asReaderDelegate.whenReceivedPowerGain = (int result) => {
                whenReceivedPowerGain?.Invoke(result);
            };
            asReaderDelegate.whenReceivedSetInventoryTimeResult = () => {
                whenReceivedSetInventoryTimeResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetOperationTimeResult = () => {
                whenReceivedSetOperationTimeResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetPowerGainResult = () => {
                whenReceivedSetPowerGainResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetInventoryModeResult = () => {
                whenReceivedSetInventoryModeResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetSessionFlagResult = () => {
                whenReceivedSetSessionFlagResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetRssiOnOffResult = () => {
                whenReceivedSetRssiOnOffResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetSessionResult = () => {
                whenReceivedSetSessionResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSessionFlag = (int result) => {
                whenReceivedSessionFlag?.Invoke(result);
            };
            asReaderDelegate.whenReceivedRssiOnOff = (RssiOnOff result) => {
                whenReceivedRssiOnOff?.Invoke(result);
            };
            asReaderDelegate.whenReceivedInventoryMode = (InventoryMode result) => {
                whenReceivedInventoryMode?.Invoke(result);
            };
            asReaderDelegate.whenReceivedOperationTime = (int result) => {
                whenReceivedOperationTime?.Invoke(result);
            };
            asReaderDelegate.whenReceivedKillResult = () => {
                whenReceivedKillResult?.Invoke();
            };
            asReaderDelegate.whenReceivedLockResult = () => {
                whenReceivedLockResult?.Invoke();
            };
            asReaderDelegate.whenReceivedWriteResult = () => {
                whenReceivedWriteResult?.Invoke();
            };
            asReaderDelegate.whenReceivedReadResult = () => {
                whenReceivedReadResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetPasswordResult = () => {
                whenReceivedSetPasswordResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetEPCMaskResult = () => {
                whenReceivedSetEPCMaskResult?.Invoke();
            };
            asReaderDelegate.whenReceivedClearEPCMaskResult = () => {
                whenReceivedClearEPCMaskResult?.Invoke();
            };
            asReaderDelegate.whenReceivedEPCMaskData = (int result1, String result2, int result3) => {
                whenReceivedEPCMaskData?.Invoke(result1, result2, result3);
            };
            asReaderDelegate.whenReceivedBarcodeData = (byte[] result1, String result2) => {
                whenReceivedBarcodeData?.Invoke(result1, result2);
            };
            // The library's stop callback feeds whenReceivedStopResult, the field whose type is
            // WhenReceivedStopBarcodeScanResult.
            asReaderDelegate.whenReceivedStopResult = () => {
                whenReceivedStopResult?.Invoke();
            };
            asReaderDelegate.whenReceivedStartBarcodeScanResult = () => {
                whenReceivedStartBarcodeScanResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetBarcodeTimeoutResult = () => {
                whenReceivedSetBarcodeTimeoutResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetAutoOffTimeResult = () => {
                whenReceivedSetAutoOffTimeResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetAutoOffSleepResult = () => {
                whenReceivedSetAutoOffSleepResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetIdleTimeResult = () => {
                whenReceivedSetIdleTimeResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetBuzzerResult = () => {
                whenReceivedSetBuzzerResult?.Invoke();
            };
            asReaderDelegate.whenReceivedSetFrequencyResult = () => {
                whenReceivedSetFrequencyResult?.Invoke();
            };
            asReaderDelegate.whenReceivedRestoreFactorySettings = () => {
                whenReceivedRestoreFactorySettings?.Invoke();
            };
            asReaderDelegate.whenReceivedFrequency = (String result) => {
                whenReceivedFrequency?.Invoke(result);
            };
            asReaderDelegate.whenReceivedFrequencyList = (String[] result) => {
                whenReceivedFrequencyList?.Invoke(result);
            };
            asReaderDelegate.whenReceivedBarcodeScanTime = (int result) => {
                whenReceivedBarcodeScanTime?.Invoke(result);
            };
            asReaderDelegate.whenReceivedBaudRateList = (String[] result) => {
                whenReceivedBaudRateList?.Invoke(result);
            };
            asReaderDelegate.whenReceivedBaudRate = (int result) => {
                whenReceivedBaudRate?.Invoke(result);
            };
            asReaderDelegate.whenReceivedFirmwareVersion = (String result) => {
                whenReceivedFirmwareVersion?.Invoke(result);
            };
            asReaderDelegate.whenReceivedHardVersion = (String result) => {
                whenReceivedHardVersion?.Invoke(result);
            };
            asReaderDelegate.whenReceivedRegionCountry = (String result) => {
                whenReceivedRegionCountry?.Invoke(result);
            };
            asReaderDelegate.whenReceivedSerialNumber = (String result) => {
                whenReceivedSerialNumber?.Invoke(result);
            };
            asReaderDelegate.whenReceivedRFIDModuleVersion = (String result) => {
                whenReceivedRFIDModuleVersion?.Invoke(result);
            };
            asReaderDelegate.whenReceivedBuzzer = (int result) => {
                whenReceivedBuzzer?.Invoke(result);
            };
            asReaderDelegate.whenReceivedAutoOffSleep = (int result) => {
                whenReceivedAutoOffSleep?.Invoke(result);
            };
            asReaderDelegate.whenReceivedAutoOffTime = (int result) => {
                whenReceivedAutoOffTime?.Invoke(result);
            };
            asReaderDelegate.whenReceivedQValue = (int result) => {
                whenReceivedQValue?.Invoke(result);
            };
            asReaderDelegate.whenReceivedQMaxValue = (int result) => {
                whenReceivedQMaxValue?.Invoke(result);
            };
            asReaderDelegate.whenReceivedQMinValue = (int result) => {
                whenReceivedQMinValue?.Invoke(result);
            };
            asReaderDelegate.whenReceivedInventoryTime = (int result) => {
                whenReceivedInventoryTime?.Invoke(result);
            };
            asReaderDelegate.whenReceivedIdleTime = (int result) => {
                whenReceivedIdleTime?.Invoke(result);
            };
            asReaderDelegate.whenReceivedBattery = (int result) => {
                whenReceivedBattery?.Invoke(result);
            };
            asReaderDelegate.whenReceivedLinkProfile = (int result) => {
                whenReceivedLinkProfile?.Invoke(result);
            };
            // Connection changes are relayed like any other result, so a handler placed in
            // whenDeviceIsConnected sees them once SetDelegates has run.
            asReaderDelegate.whenDeviceIsConnected = (bool result) => {
                whenDeviceIsConnected?.Invoke(result);
            };
            asReaderDelegate.whenReceivedTemperature = (String result) => {
                whenReceivedTemperature?.Invoke(result);
            };
            asReaderDelegate.whenReceivedWorkTemperature = (String result1, String result2) => {
                whenReceivedWorkTemperature?.Invoke(result1, result2);
            };
            asReaderDelegate.whenReceivedSetTemperatureResult = () => {
                whenReceivedSetTemperatureResult?.Invoke();
            };
            // Registration comes last, after every lambda above is in place.
            asreader.SetDelegates(asReaderDelegate);
        }


        /// <summary>
        /// Opens the serial connection with the given port name and baud rate and returns the
        /// library's uint unchanged. No argument checking happens here.
        /// </summary>
        public static uint Connect(String comPort, int baudrate)
        {
            return asreader.Connect(comPort, baudrate);
        }
        /// <summary>
        /// Bluetooth overload: the BluetoothDevice object is handed to the same shared reader, so
        /// either overload leaves asreader connected to one device.
        /// </summary>
        public static uint Connect(BluetoothDevice device)
        {
            return asreader.Connect(device);
        }
        /// <summary>
        /// Returns the library's result; the handler fields and the registered delegate stay as
        /// they are across a disconnect.
        /// </summary>
        public static uint Disconnect()
        {
            return asreader.Disconnect();
        }

        /// <summary>
        /// The Get wrappers return only the uint from the library call. The reading itself is not
        /// returned by these methods; the class exposes a matching whenReceived field for it, such
        /// as whenReceivedFirmwareVersion here.
        /// </summary>
        public static uint GetFirmwareVersion()
        {
            return asreader.GetFirmwareVersion();
        }
        public static uint GetHardVersion()
        {
            return asreader.GetHardVersion();
        }
        public static uint GetRegionCountry()
        {
            return asreader.GetRegionCountry();
        }
        public static uint GetOperationTime()
        {
            return asreader.GetOperationTime();
        }
        public static uint GetSerialNumber()
        {
            return asreader.GetSerialNumber();
        }
        public static uint GetUhfHfVersion()
        {
            return asreader.GetUhfHfVersion();
        }
        public static uint GetBuzzer()
        {
            return asreader.GetBuzzer();
        }
        public static uint GetAutoOffSleep()
        {
            return asreader.GetAutoOffSleep();
        }
        public static uint GetAutoOffTime()
        {
            return asreader.GetAutoOffTime();
        }
        public static uint GetQValue()
        {
            return asreader.GetQValue();
        }
        public static uint GetQMaxValue()
        {
            return asreader.GetQMaxValue();
        }
        public static uint GetQMinValue()
        {
            return asreader.GetQMinValue();
        }
        public static uint GetInventoryTime()
        {
            return asreader.GetInventoryTime();
        }
        public static uint GetIdleTime()
        {
            return asreader.GetIdleTime();
        }
        public static uint GetBattery()
        {
            return asreader.GetBattery();
        }
        public static uint GetSessionFlag()
        {
            return asreader.GetSessionFlag();
        }
        public static uint GetSession()
        {
            return asreader.GetSession();
        }
        public static uint GetLinkProfile()
        {
            return asreader.GetLinkProfile();
        }
        public static uint GetBaudRate()
        {
            return asreader.GetBaudRate();
        }
        public static uint GetBaudRateList()
        {
            return asreader.GetBaudRateList();
        }
        public static uint GetBarcodeScanTime()
        {
            return asreader.GetBarcodeScanTime();
        }
        public static uint GetEPCMaskData()
        {
            return asreader.GetEPCMaskData();
        }
        /// <summary>
        /// Builds the Q value choices locally without contacting the reader. The list has sixteen
        /// strings, "00" through "15", each padded to two digits: i = 7 gives "07", and i = 12
        /// stays "12".
        /// </summary>
        public static String[] GetQValueList()
        {
            String[] list = new String[16];
            for (int i = 0; i < 16; i++)
            {
                list[i] = i.ToString().PadLeft(2, '0');
            }
            return list;
        }
        public static uint GetInventoryMode()
        {
            return asreader.GetInventoryMode();
        }
        public static uint GetPower()
        {
            return asreader.GetPower();
        }
        public static uint GetPowerRange()
        {
            return asreader.GetPowerRange();
        }
        public static uint GetRssiOnOff()
        {
            return asreader.GetRssiOnOff();
        }
        /// <summary>
        /// Like the setters, it returns the library's uint; the restore result is relayed through
        /// whenReceivedRestoreFactorySettings.
        /// </summary>
        public static uint RestoreFactorySettings()
        {
            return asreader.RestoreFactorySettings();
        }
        public static uint GetFrequencyList()
        {
            return asreader.GetFrequencyList();
        }
        public static uint GetFrequency()
        {
            return asreader.GetFrequency();
        }
        /// <summary>
        /// The Set wrappers forward their argument exactly as given. String-typed settings such as
        /// idle time or Q value are passed as text, so any parsing or range checking is left to the
        /// library.
        /// </summary>
        public static uint SetBuzzer(BuzzerStatus buzzerStatus)
        {
            return asreader.SetBuzzer(buzzerStatus);
        }
        public static uint SetIdleTime(String idleTime)
        {
            return asreader.SetIdleTime(idleTime);
        }
        public static uint SetAutoOffSleep(String autoOffSleepTime)
        {
            return asreader.SetAutoOffSleep(autoOffSleepTime);
        }
        public static uint SetAutoOffTime(String autoOffTime)
        {
            return asreader.SetAutoOffTime(autoOffTime);
        }
        public static uint SetQValue(String value)
        {
            return asreader.SetQValue(value);
        }
        public static uint SetBarcodeTimeout(String value)
        {
            return asreader.SetBarcodeTimeout(value);
        }
        public static uint SetLinkProfile(String linkProfile)
        {
            return asreader.SetLinkProfile(linkProfile);
        }
        public static uint SetFrequencyAutomatic()
        {
            return asreader.SetFrequencyAutomatic();
        }
        public static uint SetSession(int session)
        {
            return asreader.SetSession(session);
        }
        public static uint SetInventoryMode(InventoryMode inventoryMode)
        {
            return asreader.SetInventoryMode(inventoryMode);
        }
        public static uint SetSessionFlag(int sessionFlag)
        {
            return asreader.SetSessionFlag(sessionFlag);
        }
        public static uint SetPowerGain(int power)
        {
            return asreader.SetPowerGain(power);
        }
        public static uint SetRssiOnOff(RssiOnOff onOff)
        {
            return asreader.SetRssiOnOff(onOff);
        }
        public static uint SetOperationTime(String operationTime)
        {
            return asreader.SetOperationTime(operationTime);
        }
        /// <summary>
        /// Two overloads accept the assigned frequencies either as one string or as an int array,
        /// and each forwards its form unchanged.
        /// </summary>
        public static uint SetFrequencyAssigned(String frequencies)
        {
            return asreader.SetFrequencyAssigned(frequencies);
        }
        public static uint SetFrequencyAssigned(int[] frequencies)
        {
            return asreader.SetFrequencyAssigned(frequencies);
        }
        public static uint SetBaudRate(int baudRate)
        {
            return asreader.SetBaudRate(baudRate);
        }
        /// <summary>
        /// Offset, mask and length go to the reader in this order, the same order in which
        /// whenReceivedEPCMaskData reports them back.
        /// </summary>
        public static uint SetEPCMaskData(int offset, String mask, int length)
        {
            return asreader.SetEPCMaskData(offset, mask, length);
        }
        public static uint ClearEPCMaskData()
        {
            return asreader.ClearEPCMaskData();
        }
        public static uint StartBarcodeScan()
        {
            return asreader.StartBarcodeScan();
        }
        public static uint Stop()
        {
            return asreader.Stop();
        }
        /// <summary>
        /// Inventory has three start variants, plain, moisture and temperature; each is a single
        /// forwarded call with no arguments.
        /// </summary>
        public static uint StartInventory()
        {
            return asreader.StartInventory();
        }
        public static uint StartInventoryMoisture()
        {
            return asreader.StartInventoryMoisture();
        }
        public static uint StartInventoryTemperature()
        {
            return asreader.StartInventoryTemperature();
        }
        public static uint SetPassword(String password)
        {
            return asreader.SetPassword(password);
        }
        /// <summary>
        /// Read without a password argument; the overload further down takes a trailing password
        /// string and forwards it as the last argument.
        /// </summary>
        public static uint Read(DataArea dataArea, int offset, int length)
        {
            return asreader.Read(dataArea, offset, length);
        }
        public static uint Write(DataArea dataArea, int offset, String writeData)
        {
            return asreader.Write(dataArea, offset, writeData);
        }
        /// <summary>
        /// Lock, UnLock and PermaLock take the same five flags, one each for kill password, access
        /// password, EPC, TID and user memory, and forward them in that order. Each one also has an
        /// overload with a trailing password.
        /// </summary>
        public static uint Lock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser)
        {
            return asreader.Lock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser);
        }
        public static uint UnLock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser)
        {
            return asreader.UnLock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser);
        }
        public static uint PermaLock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser)
        {
            return asreader.PermaLock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser);
        }
        /// <summary>
        /// Forwards the kill password string as given; the outcome is reported through
        /// whenReceivedKillResult.
        /// </summary>
        public static uint Kill(String killPwd)
        {
            return asreader.Kill(killPwd);
        }
        public static uint SetAccessPassword(String accessPassword)
        {
            return asreader.SetAccessPassword(accessPassword);
        }
        public static uint SetKillPassword(String killPassword)
        {
            return asreader.SetKillPassword(killPassword);
        }
        /// <summary>
        /// Password overloads mirror the versions above and add the password as the final argument
        /// to the library call.
        /// </summary>
        public static uint Read(DataArea dataArea, int offset, int length, String password)
        {
            return asreader.Read(dataArea, offset, length, password);
        }
        public static uint Write(DataArea dataArea, int offset, String writeData, String password)
        {
            return asreader.Write(dataArea, offset, writeData, password);
        }
        public static uint Lock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser, String password)
        {
            return asreader.Lock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser, password);
        }
        public static uint UnLock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser, String password)
        {
            return asreader.UnLock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser, password);
        }
        public static uint PermaLock(bool isLockKillPwd, bool isLockAccessPwd, bool isLockEPC, bool isLockTID, bool isLockUser, String password)
        {
            return asreader.PermaLock(isLockKillPwd, isLockAccessPwd, isLockEPC, isLockTID, isLockUser, password);
        }
        public static uint SetAccessPassword(String accessPassword, String password)
        {
            return asreader.SetAccessPassword(accessPassword, password);
        }
        public static uint SetKillPassword(String killPassword, String password)
        {
            return asreader.SetKillPassword(killPassword, password);
        }
        public static uint GetTemperature()
        {
            return asreader.GetTemperature();
        }
        /// <summary>
        /// On/off flag, threshold and overrun action are forwarded unchanged; no range check is
        /// applied here.
        /// </summary>
        public static uint SetTemperature(int onOff, double threshold, int overrunAction)
        {
            return asreader.SetTemperature(onOff, threshold, overrunAction);
        }

        /// <summary>
        /// Holds the most recently built raw frame. Each firmware method replaces it with a new
        /// array before calling Send, so its contents belong to whichever of them ran last. It
        /// starts as an empty array.
        /// </summary>
        static byte[] command = new byte[] { };
        /// <summary>
        /// Sends a fixed five-byte frame as written, with no CRC computed. Like the other fixed
        /// frames here it starts with 0x7E and ends with the same two bytes that UpdateFirmware and
        /// UpdateRFIDFirmware append after their CRC.
        /// </summary>
        public static uint RequestUpdateFirmware()
        {
            command = new byte[] {
                (byte)0x7E,
                (byte)0x72,
                (byte)0x3C,
                (byte)0x0D,
                (byte)0x0A
            };
            return asreader.Send(command);
        }
        /// <summary>
        /// Fixed frame with the same field widths as those UpdateRFIDFirmware builds, apart from a
        /// different third byte. It has 0x5A, then 00 01 04 01, a two-byte length of 6, a zero
        /// package number, a zero buffer length, two check bytes and the trailer. The length 6 is
        /// what UpdateRFIDFirmware computes for an empty buffer: 4 + 2 + 0.
        /// </summary>
        public static uint RequestUpdateRFIDFirmware()
        {
            command = new byte[] {
                (byte)0x7E,(byte)0x77,
                (byte)0x7B,(byte)0x5A,(byte)0x00,(byte)0x01,(byte)0x04,(byte)0x01,
                (byte)0x00,(byte)0x06,(byte)0x00,(byte)0x00,(byte)0x00,(byte)0x00,(byte)0x00,(byte)0x00,

                (byte)0x3F,(byte)0x7A,
                (byte)0x0D,(byte)0x0A
            };
            return asreader.Send(command);
        }
        /// <summary>
        /// Fixed seven-byte frame sent as written; none of its bytes are derived from arguments.
        /// </summary>
        public static uint StartUpdateFirmware()
        {
            command = new byte[] {
                (byte)0x7E,
                (byte)0x77,
                (byte)0x3D,
                (byte)0x57,
                (byte)0x33,
                (byte)0x0D,
                (byte)0x0A
            };
            return asreader.Send(command);
        }

        /// <summary>
        /// Builds and sends one RFID firmware package. The frame is 0x7E 0x77 0x5E 0x5A, then a
        /// data block, then the CRC16_CCITT of that block in two bytes, high byte first, then the
        /// trailer. The block holds 00 01 04 01, a two-byte length, the four-byte package number,
        /// the two-byte buffer length and the buffer, all numbers big-endian. Any exception,
        /// including a null buffer, is caught and logged, and the method then returns 1 instead of
        /// a Send result.
        /// </summary>
        public static uint UpdateRFIDFirmware(uint pkgNo, byte[] buffer)
        {

            // Only bytes 1 to 4 of this array are copied into data. Its leading 0x5A is not copied
            // from here; command[3] receives that value as a literal.
            byte[] pkgBasic = new byte[] {
                            (byte)0x5A,(byte)0x00,(byte)0x01,(byte)0x04,(byte)0x01};

            try
            {
                // buffLen is the width in bytes of the package-number field, not the size of
                // buffer.
                int buffLen = 4;
                // len counts every data-block byte after the length field itself: four
                // package-number bytes, two buffer-length bytes and the payload. A 256-byte buffer
                // gives len 262, which is 0x0106.
                int len = buffLen + 2 + buffer.Length;
                // Numbers are formatted as fixed-width hex text and split two characters at a time
                // into bytes, which yields big-endian order. With len 262, lenHex is "0106", so
                // data[4] is 0x01 and data[5] is 0x06. pkgNo 3 gives "00000003", which becomes the
                // bytes 00 00 00 03.
                String lenHex = len.ToString("X4");
                String pkgNoHex = pkgNo.ToString("X8");
                String buffLenHex = buffer.Length.ToString("X4");

                // data is 12 header bytes plus the payload. command wraps it in four leading bytes
                // and four trailing bytes (two CRC, two trailer). For a 256-byte buffer that is
                // 268 and 276 bytes.
                byte[] data = new byte[6 + buffLen + 2 + buffer.Length];
                command = new byte[4 + 6 + buffLen + 2 + buffer.Length + 4];
                Array.Copy(pkgBasic, 1, data, 0, 4); // 00 01 04 01
                data[4] = Convert.ToByte(lenHex.Substring(0, 2), 16);
                data[5] = Convert.ToByte(lenHex.Substring(2, 2), 16);
                data[6] = Convert.ToByte(pkgNoHex.Substring(0, 2), 16);
                data[7] = Convert.ToByte(pkgNoHex.Substring(2, 2), 16);
                data[8] = Convert.ToByte(pkgNoHex.Substring(4, 2), 16);
                data[9] = Convert.ToByte(pkgNoHex.Substring(6, 2), 16);
                data[10] = Convert.ToByte(buffLenHex.Substring(0, 2), 16);
                data[11] = Convert.ToByte(buffLenHex.Substring(2, 2), 16);
                // The payload starts at data[12], right after the two buffer-length bytes.
                Array.Copy(buffer, 0, data, 12, buffer.Length);

                // The CRC covers only data, not the four leading bytes of command. This method
                // uses the zero-initialised CRC16_CCITT, unlike UpdateFirmware. The 16-bit result
                // is formatted as four hex digits so that the same split gives the high byte, then
                // the low byte.
                String hexCrc = CRC16_CCITT(data, (UInt16)data.Length).ToString("X4");
                command[0] = (byte)0x7E;
                command[1] = (byte)0x77;
                command[2] = (byte)0x5E;

                command[3] = (byte)0x5A;
                // Placing data at offset 4 makes it end exactly before the last four slots, which
                // receive the CRC and trailer.
                Array.Copy(data, 0, command, 4, data.Length);

                command[command.Length - 4] = Convert.ToByte(hexCrc.Substring(0, 2), 16);
                command[command.Length - 3] = Convert.ToByte(hexCrc.Substring(2, 2), 16);
                command[command.Length - 2] = (byte)0x0D;
                command[command.Length - 1] = (byte)0x0A;

                return asreader.Send(command);
            }
            catch (Exception ex)
            {
                // The exception is only written to the console; the frame, possibly partly built,
                // is not sent.
                Console.WriteLine("UpdateRFIDFrimware:" + ex.Message);
            }
            return 1;
        }
        /// <summary>
        /// Builds and sends one main firmware package: 0x7E 0x77 0x3E, a two-byte length, the
        /// one-byte package number, the payload, a two-byte CRC16_CCITT_FALSE and the trailer. The
        /// CRC input is a separate copy of the length, package number and payload, the same bytes
        /// written from command[3] onward. Exceptions are logged and turn into a return of 1.
        /// </summary>
        public static uint UpdateFirmware(byte pkgNo, byte[] buffer)
        {
            try
            {
                // buffLen is the one-byte width of the package-number field.
                int buffLen = 1;
                // len counts everything after the two length bytes: package number, payload, two
                // CRC bytes and two trailer bytes. A 128-byte payload gives 1 + 128 + 2 + 2 = 133,
                // which is 0x0085, written as 00 85.
                int len = buffLen + buffer.Length + 2 + 2;
                String lenHex = len.ToString("X4");
                byte[] data = new byte[2 + buffLen + buffer.Length];
                // The frame is the payload length plus 10: three header bytes, two length bytes,
                // the package number, then after the payload two CRC bytes and two trailer bytes.
                // A 128-byte payload gives 138 bytes.
                command = new byte[1 + 2 + 1 + 1 + 1 + buffer.Length + 2 + 2];
                data[0] = Convert.ToByte(lenHex.Substring(0, 2), 16);
                data[1] = Convert.ToByte(lenHex.Substring(2, 2), 16);
                data[2] = pkgNo;
                Array.Copy(buffer, 0, data, 3, buffer.Length);

                // The CRC input is the two length bytes, the package number and the payload. The
                // result is split high byte first into the slots before the trailer.
                String hexCrc = CRC16_CCITT_FALSE(data, (UInt32)data.Length).ToString("X4");
                command[0] = (byte)0x7E;
                command[1] = (byte)0x77;
                command[2] = (byte)0x3E;
                // The length bytes are repeated in the frame exactly as they appear at the start
                // of the CRC input.
                command[3] = Convert.ToByte(lenHex.Substring(0, 2), 16);
                command[4] = Convert.ToByte(lenHex.Substring(2, 2), 16);
                command[5] = pkgNo;
                // The payload starts at offset 6, so it ends right before the four trailing slots.
                Array.Copy(buffer, 0, command, 6, buffer.Length);

                command[command.Length - 4] = Convert.ToByte(hexCrc.Substring(0, 2), 16);
                command[command.Length - 3] = Convert.ToByte(hexCrc.Substring(2, 2), 16);
                command[command.Length - 2] = (byte)0x0D;
                command[command.Length - 1] = (byte)0x0A;
                return asreader.Send(command);
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateFrimware:" + ex.Message);
            }
            return 1;

        }
        /// <summary>
        /// Fixed six-byte frame sent as written, with the same leading two bytes and trailing two
        /// bytes as the frames UpdateFirmware builds.
        /// </summary>
        public static uint UpdateFirmwareComplete()
        {
            command = new byte[] {
                (byte)0x7E,
                (byte)0x77,
                (byte)0x3F,
                (byte)0x2B,
                (byte)0x0D,
                (byte)0x0A
            };
            return asreader.Send(command);
        }
        /// <summary>
        /// Fixed frame laid out like UpdateRFIDFirmware's frames but with a different third byte.
        /// It has a length of 6, a package number of FF FF FF FF, a zero buffer length and two
        /// precomputed check bytes. It is sent as written.
        /// </summary>
        public static uint UpdateRFIDFirmwareComplete()
        {
            command = new byte[] {
                (byte)0x7E,(byte)0x77, //2

                //20
                (byte)0x7C,(byte)0x5A,(byte)0x00,(byte)0x01,(byte)0x04,(byte)0x01,
                (byte)0x00,(byte)0x06,
                (byte)0xFF,(byte)0xFF,(byte)0xFF,(byte)0xFF,
                (byte)0x00,(byte)0x00,

                (byte)0xB5,(byte)0xAA,
                (byte)0x0D,(byte)0x0A

            };
            return asreader.Send(command);
        }
        /// <summary>
        /// Fixed frame with the same 0x7E 0x77 start, 0x5A and trailer. Its block after 0x5A is 00
        /// 01 01 0F and a length of 00 00, a different shape from the package frames, followed by
        /// two check bytes.
        /// </summary>
        public static uint RestartRFIDFirmware()
        {
            command = new byte[] {
                (byte)0x7E,(byte)0x77, //2

                //12
                (byte)0x7D,(byte)0x5A,(byte)0x00,(byte)0x01,(byte)0x01,(byte)0x0F,
                (byte)0x00,(byte)0x00,

                (byte)0xF0,(byte)0xD4,
                (byte)0x0D,(byte)0x0A
            };
            return asreader.Send(command);
        }


        /// <summary>
        /// Turns an enum type into a DataTable with an int value column and a string name column,
        /// one row per value, in Enum.GetValues order, which is by value. It is meant for binding
        /// to a combo box. The type must be an enum with an int underlying type, because each boxed
        /// value is unboxed with (int)item; a non-enum type makes Enum.GetValues throw.
        /// </summary>
        public static DataTable getComboxList(Type type)
        {
            Array arr = Enum.GetValues(type);
            DataTable dt = new DataTable();   //创建一个DataTable
            dt.Columns.Add("value", typeof(int));  //添加列
            dt.Columns.Add("name", Type.GetType("System.String"));        //添加列


            String name;
            foreach (var item in arr)
            {
                // Only Baudrate names lose their underscores, so a member named, for example,
                // _9600 would be shown as 9600. Other enums keep their names as declared.
                if (type == typeof(Baudrate))
                {
                    // Parsing item's own name back gives the same member, so name is that member's
                    // name here with every underscore removed.
                    name = Enum.Parse(type, item.ToString()).ToString().Replace("_", "");
                }
                else
                {
                    name = Enum.Parse(type, item.ToString()).ToString();
                }
                DataRow dr = dt.NewRow();
                // Column 0 takes the numeric value and column 1 the display name, matching the
                // order the columns were added above.
                dr[0] = (int)item;
                dr[1] = name;
                dt.Rows.Add(dr);
            }
            return dt;
        }
        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, initial value 0xFFFF, most significant bit first,
        /// no reflection and no final XOR, the CRC-16/CCITT-FALSE parameters. The ASCII bytes of
        /// "123456789" give 0x29B1. It reads the first datalen bytes of data, so datalen must not
        /// exceed data.Length, and a datalen of 0 returns 0xFFFF.
        /// </summary>
        public static UInt16 CRC16_CCITT_FALSE(byte[] data, UInt32 datalen)
        {
            UInt16 wcrc = 0xffff;   /* initial value */
            UInt16 polynomial = 0x1021;
            for (int i = 0; i < datalen; i++)
            {
                // Each byte is XORed into the high half of the register. The shift is done in int,
                // so the cast back to UInt16 keeps only the low 16 bits.
                wcrc ^= (UInt16)(data[i] << 8);
                for (int j = 0; j < 8; j++)
                {
                    // When the top bit is set, shifting it out and XORing in the polynomial
                    // performs one division step; otherwise the register is simply shifted. The
                    // cast discards the bit pushed past bit 15.
                    if ((wcrc & 0x8000) > 0)
                        wcrc = (UInt16)((wcrc << 1) ^ polynomial);
                    else
                        wcrc <<= 1;
                }
            }
            return wcrc;
        }

        /// <summary>
        /// Same bit-by-bit algorithm as CRC16_CCITT_FALSE but starting from 0 instead of 0xFFFF.
        /// The bytes of "123456789" give 0x31C3, and a length of 0 returns 0. It reads the first
        /// wDataLen bytes, so wDataLen must not exceed pchMsg.Length.
        /// </summary>
        public static UInt16 CRC16_CCITT(byte[] pchMsg, UInt16 wDataLen)
        {
            UInt16 polynomial = 0x1021;
            byte i, tchar;
            UInt16 crc = 0;
            for (int j = 0; j < wDataLen; j++)
            {
                tchar = pchMsg[j];
                // The byte goes into the high half of crc, exactly as in CRC16_CCITT_FALSE. Only
                // the starting value differs, which is why the two functions give different
                // results for the same input.
                crc ^= (UInt16)(tchar << 8);
                for (i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) > 0)
                        crc = (UInt16)((crc << 1) ^ polynomial);
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }




    }
}
