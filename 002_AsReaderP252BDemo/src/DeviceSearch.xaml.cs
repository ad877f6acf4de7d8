/*
 * Runs a Bluetooth device scan through the shared AsBluetoothManager, lists the devices it finds
 * in a grid, and hands the one the user picks back through the deviceSearchClose callback. The
 * constructor registers the list callback and starts a scan at once. The search button's text is
 * the only record of whether a scan is running. Device lists can arrive off the UI thread, so they
 * are moved onto the dispatcher before binding. On close or dispatcher shutdown, the window stops
 * a running scan and detaches its callback.
 */
using AsReaderP252B;
using AsReaderP252B.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AsReaderP252B_Demo
{
    /// <summary>
    /// DeviceSearch.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceSearch : Window
    {

        public delegate void DeviceSearchClose(SearchBluetoothDevice searchBluetoothDevices);

        /// <summary>
        /// The caller must set this before the user clicks Select, because btnSelect_Click invokes
        /// it without a null check.
        /// </summary>
        public DeviceSearchClose deviceSearchClose = null;
        /// <summary>
        /// The manager is a shared instance, so assigning its callback here replaces any handler
        /// set earlier.
        /// </summary>
        private AsBluetoothManager asBluetoothManager = AsBluetoothManager.SharedAsBluetoothManager();
        List<SearchBluetoothDevice> searchBluetoothDeviceList = new List<SearchBluetoothDevice>();

        public DeviceSearch()
        {
            InitializeComponent();
            this.Dispatcher.ShutdownStarted += ShutdownStarted;
            this.Closed += ShutdownStarted;
            SetDelegateMethod();
            // Passing null for the sender and the arguments works because the handler reads
            // neither; it only toggles on the button text.
            btnSeach_Click(null, null);
        }

        private void ShutdownStarted(object sender, EventArgs e)
        {
            if (btnSeach.Content.ToString() == "Stop Search")
            {
                asBluetoothManager.StopSearching();
            }
            this.Dispatcher.ShutdownStarted -= ShutdownStarted;
            // Clearing the callback stops later device lists from reaching this closed window.
            asBluetoothManager.whenReceivedDeviceList = null;
        }

        #region Delegate

        private void SetDelegateMethod()
        {
            asBluetoothManager.whenReceivedDeviceList = new AsBluetoothManager.WhenReceivedDeviceList(ReceivedDeviceList);
        }

        /// <summary>
        /// Each call replaces the whole list. DeviceIDShort is the second '-'-separated segment of
        /// the ID, so "A-B-C" gives "B". An ID with no '-' throws IndexOutOfRangeException.
        /// </summary>
        private void ReceivedDeviceList(List<BluetoothDevice> devices)
        {
            searchBluetoothDeviceList = new List<SearchBluetoothDevice>();
            for (int i = 0; i < devices.Count; i++)
            {
                searchBluetoothDeviceList.Add(new SearchBluetoothDevice()
                {
                    BluetoothDevice = devices[i],
                    DeviceIDShort = devices[i].DeviceID.Split(new char[] { '-' })[1],
                    DeviceName = devices[i].DeviceName
                });
            }
            // ItemsSource is reset to null first because a plain List raises no change
            // notifications, and the grid only rebinds when the source changes.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                dgDevices.ItemsSource = null;
                dgDevices.ItemsSource = searchBluetoothDeviceList;
            }));
        }
        #endregion

        private void btnSeach_Click(object sender, RoutedEventArgs e)
        {
            if (btnSeach.Content.ToString() == "Search")
            {
                dgDevices.ItemsSource = null;
                asBluetoothManager.StartSearching(BluetoothType.All);
                btnSeach.Content = "Stop Search";
            } 
            else
            {
                asBluetoothManager.StopSearching();
                btnSeach.Content = "Search";
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedItem != null)
            {
                SearchBluetoothDevice device = (SearchBluetoothDevice)dgDevices.SelectedItem;
                deviceSearchClose(device);
                Close();
            }
        }
    }
}
