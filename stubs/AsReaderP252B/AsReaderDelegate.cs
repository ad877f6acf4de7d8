// A stand-in for the reader SDK's delegate holder (no registry serves the real SDK): the reader
// raises every answer through these fields; a null field drops the answer.
using System;
using AsReaderP252B.Types;

namespace AsReaderP252B
{
    public class AsReaderDelegate
    {
        public Action<string> whenReceivedFirmwareVersion, whenReceivedHardVersion, whenReceivedRegionCountry,
            whenReceivedSerialNumber, whenReceivedRFIDModuleVersion, whenReceivedFrequency, whenReceivedTemperature;
        public Action<int> whenReceivedBattery, whenReceivedBuzzer, whenReceivedIdleTime, whenReceivedAutoOffSleep,
            whenReceivedAutoOffTime, whenReceivedQValue, whenReceivedQMaxValue, whenReceivedQMinValue,
            whenReceivedInventoryTime, whenReceivedLinkProfile, whenReceivedBarcodeScanTime, whenReceivedBaudRate,
            whenReceivedPowerGain, whenReceivedOperationTime, whenReceivedSession, whenReceivedSessionFlag;
        public Action<string[]> whenReceivedBaudRateList, whenReceivedFrequencyList;
        public Action<int, int> whenReceivedPowerRange;
        public Action<RssiOnOff> whenReceivedRssiOnOff;
        public Action<InventoryMode> whenReceivedInventoryMode;
        public Action<int, string, int> whenReceivedEPCMaskData;
        public Action<string, string> whenReceivedWorkTemperature;
        public Action<bool> whenDeviceIsConnected;
        public Action<TagData> whenReceivedTagData;
        public Action<byte[], string> whenReceivedBarcodeData;
        public Action<CommandType, ResultCode, TagData, string[]> whenReceivedReadTagData;
        public Action<ButtonActionStatus> whenReceivedTriggerStatus, whenReceivedModeStatus;
        public Action<byte[]> whenReceivedData;
        public Action whenReceivedSetBuzzerResult, whenReceivedSetIdleTimeResult, whenReceivedSetAutoOffSleepResult,
            whenReceivedSetAutoOffTimeResult, whenReceivedSetQValueResult, whenReceivedSetLinkProfileResult,
            whenReceivedSetBarcodeTimeoutResult, whenReceivedSetBaudRateResult, whenReceivedSetFrequencyResult,
            whenReceivedSetPowerGainResult, whenReceivedSetOperationTimeResult, whenReceivedSetInventoryTimeResult,
            whenReceivedSetRssiOnOffResult, whenReceivedSetSessionResult, whenReceivedSetSessionFlagResult,
            whenReceivedSetInventoryModeResult, whenReceivedSetTemperatureResult, whenReceivedSetEPCMaskResult,
            whenReceivedClearEPCMaskResult, whenReceivedRestoreFactorySettings, whenReceivedStartInventoryResult,
            whenReceivedStartBarcodeScanResult, whenReceivedStopResult, whenReceivedSetPasswordResult,
            whenReceivedReadResult, whenReceivedWriteResult, whenReceivedLockResult, whenReceivedPermaLockResult,
            whenReceivedKillResult;
    }
}
