using AsReaderP252B;

namespace AsReaderP252B_Demo
{
    /// <summary>
    /// One row of the device search grid: the device, the part of its ID after the '-', and its name.
    /// </summary>
    public class SearchBluetoothDevice
    {
        public BluetoothDevice BluetoothDevice { get; set; }
        public string DeviceIDShort { get; set; }
        public string DeviceName { get; set; }
    }
}
