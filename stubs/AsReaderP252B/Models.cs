// A stand-in for the reader SDK's plain types (no registry serves the real SDK).
using System;

namespace AsReaderP252B
{
    public class TagData
    {
        public string PC { get; set; } = "";
        public string EPC { get; set; } = "";
        public double Rssi { get; set; }
        public double Phase { get; set; }
        public string Frequency { get; set; } = "";
        public string Temperature { get; set; } = "";
        public string Moisture { get; set; } = "";
    }

    public class BluetoothDevice
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
    }

    public enum ConnectStatus { Disconnected, Connecting, Connected }

    public static class Log
    {
        public static void Error(string message, Exception exception)
        {
            Console.Error.WriteLine(message + (exception == null ? "" : ": " + exception.Message));
        }
    }
}
