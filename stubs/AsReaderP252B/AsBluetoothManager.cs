// A stand-in for the reader SDK's Bluetooth search (no registry serves the real SDK): a search
// reports the Bluetooth devices listed in field.txt.
using System.Collections.Generic;
using System.Threading.Tasks;
using AsReaderP252B.Types;

namespace AsReaderP252B
{
    public class AsBluetoothManager
    {
        public delegate void WhenReceivedDeviceList(List<BluetoothDevice> devices);
        public WhenReceivedDeviceList whenReceivedDeviceList;

        private static readonly AsBluetoothManager shared = new AsBluetoothManager();
        public static AsBluetoothManager SharedAsBluetoothManager() => shared;

        private AsBluetoothManager() { }

        public void StartSearching(BluetoothType type)
        {
            Task.Run(() => whenReceivedDeviceList?.Invoke(Field.Load().Devices));
        }

        public void StopSearching() { }
    }
}
