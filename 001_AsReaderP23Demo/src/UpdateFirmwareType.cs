/*
 * Enum choosing between a firmware update and an RFID firmware update.
 */
namespace AsReaderP23_Demo
{
    public enum UpdateFirmwareType
    {
        UpdateFirmware,
        RFIDUpdateFirmware
    };
}
