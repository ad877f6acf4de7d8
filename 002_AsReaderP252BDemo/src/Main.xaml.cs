/*
 * Runs a reader's control page: it connects to the device over a COM port or Bluetooth, registers
 * a handler for every reply type on the static Device API, and turns clicks into Device commands.
 * Replies arrive off the UI thread, so each handler marshals through the Dispatcher before
 * touching controls. Values the user asks to set are parked in Set...Value fields and copied into
 * Properties.Settings only when the matching success reply comes back. A successful connection
 * triggers a background chain of queries spaced by Thread.Sleep pauses, and a disconnect resets
 * state and may restart the 7-second Bluetooth auto-reconnect timer. During inventory, worker
 * tasks add tags to TagList under a lock while a 200 ms timer pushes snapshots of that list into
 * the grid; LED reading, CSV export, firmware dialogs and input filters build on the same shared
 * state.
 */
using AsReaderP252B;
using Types = AsReaderP252B.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace AsReaderP252B_Demo
{
    /// <summary>
    /// Main.xaml 的交互逻辑
    /// </summary>
    public partial class Main : Page
    {
        #region Global variables
        /// <summary>
        /// Set to true only by btnBTDisconnect_Click; WhenDisconnected reads it to tell a
        /// user-requested Bluetooth disconnect (forget the device, stop auto-reconnect) from a
        /// dropped link (keep retrying), then clears it.
        /// </summary>
        bool _isBTDisConnClick = false;
        /// <summary>
        /// Static handshake signal for Bluetooth connections: DeviceIsConnected resets it, asks for
        /// the battery level and waits up to 2 s; ReceivedBattery sets it from a worker task once a
        /// battery reply arrives while the transport is Bluetooth.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Gates most handlers and timers; WhenConnected sets Connected and WhenDisconnected sets
        /// Disconnected, and ConnectBTDeviceAuto skips its tick while this reads Connecting or
        /// Connected.
        /// </summary>
        private ConnectStatus connectStatus = ConnectStatus.Disconnected;
        /// <summary>
        /// Null until a battery reply arrives over Bluetooth; DeviceIsConnected treats a value here
        /// as proof the link answers, and the Bluetooth disconnect path resets it to null so each
        /// new link must answer again.
        /// </summary>
        private int? rcvBattery = null;
        /// <summary>
        /// Factory default that both restore-factory paths write back into the BatteryInterval
        /// setting.
        /// </summary>
        private int _batteryInterval = 10;// Battery getting time interval(seconds) 
        /// <summary>
        /// Factory default written into the DefaultLinkProfile setting by both restore-factory
        /// paths.
        /// </summary>
        private int _defaultLinkProfile = 1;
        /// <summary>
        /// Parsed from settings at startup and again on each options save; WhenConnected and
        /// btnOptionSave_Click start battery polling only when it is above 0, and a failed parse
        /// leaves 0, which turns polling off.
        /// </summary>
        private int SettingBatteryInterval = 0;
        /// <summary>
        /// Parsed from the DefaultLinkProfile setting at startup; a value that is not a number
        /// leaves 0.
        /// </summary>
        private int SettingDefaultLinkProfile = 0;
        /// <summary>
        /// Last tag-access operation started; SwitchButtonContent uses it to restore the matching
        /// button caption, and ReceivedLockResult puts its enum name into the success message. It
        /// is not reset afterwards, so later calls act on the same button.
        /// </summary>
        private ActionType actionType = ActionType.None;

        #region timers
        /// <summary>
        /// Bluetooth device remembered in settings; non-null at startup arms auto-connect, and
        /// ConnectBTDeviceAuto reloads it on every tick because disconnect paths may clear it.
        /// </summary>
        private BluetoothDevice SettingDefaultBTDevice;
        /// <summary>
        /// Its Elapsed handler runs on a pool thread and does nothing while a connection is being
        /// made or is up, so the timer can keep running during a session until DeviceIsConnected or
        /// WhenConnected stops it.
        /// </summary>
        private System.Timers.Timer ConnectBTDeviceTimer;//connect Auto every 7s;
        /// <summary>
        /// Created lazily by SetBatteryInterverTimer, so it stays null until a positive interval is
        /// first applied; WhenDisconnected checks for null before stopping it.
        /// </summary>
        private System.Timers.Timer GetBatteryTimer;//get battery periodically;
        /// <summary>
        /// One-second tick during inventory that feeds the elapsed-seconds and reads-per-second
        /// labels through InventoryTimerDo.
        /// </summary>
        private System.Timers.Timer STimerInventory;
        /// <summary>
        /// Wired in InitTimers so each elapsed tick sends one barcode scan command through the
        /// event-style RescanBarcode overload.
        /// </summary>
        private System.Timers.Timer RescanBarcodeTimer;//rescan barcode
        /// <summary>
        /// Created by the parameterless RescanBarcode when a rescan interval is chosen;
        /// ReceivedStopResult and the stop branch of btnScanBarcode_Click dispose it and set it to
        /// null, so null means no repeated scanning is active.
        /// </summary>
        private System.Threading.Timer TRescanBarcodeTimer;//rescan barcode
        /// <summary>
        /// Created when inventory starts to call ShowTags every 200 ms; ReceivedStopResult disposes
        /// it, sets it to null and does one last grid refresh, so non-null also marks an inventory
        /// that has not yet been confirmed stopped.
        /// </summary>
        System.Threading.Timer InventoryTimer;

        #endregion timers

        #region datagrid
        /// <summary>
        /// Channel names from ReceivedFrequencyList; position i is the channel Id used in Bind
        /// items, in GetLBTChannels and in the received frequency indexes.
        /// </summary>
        private string[] freqArr = new string[] { };
        string curFrequency = "";
        /// <summary>
        /// Shared between reply-driven worker tasks and UI code. ReceivedTagData, ShowTags,
        /// ReceivedStopResult and btnIvtClear_Click take lock(TagList) before touching it. The
        /// first element's TotalCount carries the total number of reads for the whole list, not
        /// just for that tag.
        /// </summary>
        ObservableCollection<Tag> TagList = new ObservableCollection<Tag>();
        /// <summary>
        /// Touched only inside Dispatcher callbacks and UI handlers, so it needs no lock; ExportCSV
        /// reads it by row index to match the barcode grid.
        /// </summary>
        ObservableCollection<Barcode> BarcodeList = new ObservableCollection<Barcode>();

        /// <summary>
        /// Rebuilt from freqArr whenever the channel list or the selected channels arrive; each
        /// Bind holds the channel index, its display text and whether it is ticked, and it becomes
        /// lvBTChannel's ItemsSource.
        /// </summary>
        public List<Bind> KVFrequencyList { get; set; }
        #endregion

        #region search bluetooth 
        /// <summary>
        /// Search dialog; its close callback hands the chosen device to DeviceSearchUIClose.
        /// </summary>
        DeviceSearch deviceSearchUI;
        /// <summary>
        /// Active transport: btnConnect_Click sets COM, DeviceIsConnected sets Bluetooth,
        /// WhenDisconnected sets None. EnableControllers uses it to enable only the matching
        /// disconnect button, and ReceivedBattery only signals the handshake when it reads
        /// Bluetooth.
        /// </summary>
        ConnectTypes _connectTypes = ConnectTypes.None;
        /// <summary>
        /// Device to connect to, chosen in the search dialog or restored from settings by the
        /// auto-connect timer; WhenConnected stores it back into settings after a Bluetooth
        /// connection succeeds.
        /// </summary>
        BluetoothDevice currentBluetoothDevice;
        #endregion search bluetooth

        #region setting values
        /// <summary>
        /// Pending values: a Set... method or click stores the requested value here, and the
        /// matching Received...Result callback copies it into Properties.Settings only after the
        /// reader confirms, so a failed command leaves the saved setting untouched.
        /// </summary>
        private string SetPowerGainValue;
        private string SetOperationTimeValue;
        private string SetReportRssiValue;
        private string SetFrequencyAutomaticValue;
        private string SetFrequencyAssignedValue;
        private string SetBuzzerValue;
        private string SetIdleTimeValue;
        private string SetSleepTimeValue;
        private string SetAutoOffTimeValue;
        private string SetQValueValue;
        private string SetLinkProfileValue;
        private string SetBarcodeTimeoutValue;
        private string SetBaudRateValue;
        private string SetMaskDataValue;
        /// <summary>
        /// Mask offset and length are bit counts, the keys of the dictionary built in
        /// SetComboxList; ReceivedSetEPCMaskResult saves them as strings.
        /// </summary>
        private int SetMaskOffsetValue = 0;
        private int SetMaskLengthValue = 0;
        /// <summary>
        /// Older firmware dialog opened by UpdateFirmwareCommon; the button handlers use
        /// UpdateFirmwareCommon2 and updateFirmware2 instead.
        /// </summary>
        UpdateFirmware updateFirmware;
        private UpdateFirmware2 updateFirmware2;
        private string SetRssiValue;
        private string SetSessionValue;
        private string SetSessionFlagValue;
        private string SetContinuousModeValue;
        #endregion setting values
        #endregion Global variables

        #region constructor
        /// <summary>
        /// Startup order matters: reply handlers are assigned before Device.SetDelegates, controls
        /// are set for the disconnected state before anything can connect, and InitTimers must run
        /// before ConnectBTDeviceTimer.Start or the start would hit a null timer.
        /// </summary>
        public Main()
        {
            InitializeComponent();

            #region 读取本地文件配置
            // Null when the last session used a COM port or the user explicitly disconnected
            // Bluetooth, because those paths clear this setting.
            SettingDefaultBTDevice = Properties.Settings.Default.BluetoothDevice;
            #endregion

            // Assigns one page method to each reply delegate field on Device, so they are in place
            // before Device.SetDelegates runs on the next line.
            SetDelegateMethod();

            Device.SetDelegates();

            // connectStatus is still Disconnected here, so this disables the tab panels and leaves
            // only the connect and search buttons usable.
            EnableControllers();

            // Fills the port drop-down and preselects the first port when any exist; the list is
            // refreshed again each time the drop-down opens.
            GetComPorts();

            SetComboxList();

            // Hooks application shutdown so a running reader operation is stopped and settings are
            // flushed to disk before exit.
            this.Dispatcher.ShutdownStarted += ShutdownStarted;

            // A missing or non-numeric BatteryInterval leaves SettingBatteryInterval at 0, which
            // keeps battery polling off after connecting.
            Int32.TryParse(Properties.Settings.Default.BatteryInterval, out SettingBatteryInterval);
            Int32.TryParse(Properties.Settings.Default.DefaultLinkProfile, out SettingDefaultLinkProfile);

            // Creates the rescan, inventory-second and auto-connect timers; it must precede the
            // auto-connect start below.
            InitTimers();

            // Auto-connect only when a Bluetooth device was remembered; the first attempt comes 7
            // s after startup and repeats every 7 s until a link is confirmed.
            if (SettingDefaultBTDevice != null) ConnectBTDeviceTimer.Start();

            lblWarning.Visibility = Visibility.Hidden;
        }
        #endregion constructor

        #region  shut down hook method
        /// <summary>
        /// Shutdown hook: stops any reader operation if connected, persists settings, then blanks
        /// AdminPwd in the executable's config file.
        /// </summary>
        private void ShutdownStarted(object sender, EventArgs e)
        {
            // Stop is only sent while connected; on a closed link there is nothing to stop.
            if (connectStatus == ConnectStatus.Connected) Device.Stop();

            // Several Received... callbacks assign settings without calling Save, so this final
            // Save is what persists those values.
            Properties.Settings.Default.Save();

            // 修改后密码置空
            var xx = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // With AdminPwd blank, EnableControllers on the next start finds no password and keeps
            // the temperature tab hidden until the value is set again.
            xx.AppSettings.Settings["AdminPwd"].Value = "";
            xx.Save();
        }

        #endregion shut down hook method

        #region timer
        /// <summary>
        /// System.Timers.Timer repeats by default and raises Elapsed on pool threads, which is why
        /// every handler here marshals to the Dispatcher before touching controls.
        /// </summary>
        private void InitTimers()
        {
            // No Interval is assigned, so this timer keeps the class default of 100 ms.
            RescanBarcodeTimer = new System.Timers.Timer();
            RescanBarcodeTimer.Elapsed += new System.Timers.ElapsedEventHandler(RescanBarcode);

            STimerInventory = new System.Timers.Timer();
            STimerInventory.Elapsed += new System.Timers.ElapsedEventHandler(InventoryTimerDo);
            STimerInventory.Interval = 1000;

            ConnectBTDeviceTimer = new System.Timers.Timer();
            ConnectBTDeviceTimer.Elapsed += new System.Timers.ElapsedEventHandler(ConnectBTDeviceAuto);
            ConnectBTDeviceTimer.Interval = 7000;
        }
        /// <summary>
        /// Elapsed-style wrapper that requests the temperature; the answer arrives through
        /// ReceivedTemperature.
        /// </summary>
        private void GetTemperature(object sender, ElapsedEventArgs e)
        {
            Device.GetTemperature();
        }
        /// <summary>
        /// Event-signature overload used by RescanBarcodeTimer; the parameterless RescanBarcode
        /// further down is a separate method that builds the threading timer.
        /// </summary>
        private void RescanBarcode(object sender, ElapsedEventArgs e)
        {

            Device.StartBarcodeScan();
        }

        //auto connect if bluetooth is disconnected
        private void ConnectBTDeviceAuto(object sender, ElapsedEventArgs e)
        {
            // A tick that lands while a connection attempt or session is in progress does nothing,
            // which prevents overlapping connect calls.
            if (connectStatus == ConnectStatus.Connecting || connectStatus == ConnectStatus.Connected) return;

            // Re-read on each tick because WhenDisconnected and WhenConnected may clear the saved
            // device between ticks.
            SettingDefaultBTDevice = Properties.Settings.Default.BluetoothDevice;

            if (SettingDefaultBTDevice == null)
            {
                // Nothing left to reconnect to, so the timer stops itself; this is how a COM
                // session ends auto-connect after a disconnect restarts the timer.
                ConnectBTDeviceTimer.Stop();
            }
            else
            {
                // Runs on the UI thread because the label and btnBTConnect_Click touch controls;
                // the null sender tells btnBTConnect_Click the call is automatic, so it leaves
                // this timer running for the next retry.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    currentBluetoothDevice = SettingDefaultBTDevice;

                    lblBTName.Content = currentBluetoothDevice.DeviceName;

                    btnBTConnect_Click(null, null);
                }));
            }
        }

        /// <summary>
        /// Per-second statistics: the seconds counter goes up by one and speed is the number of
        /// reads since the previous tick. Example: readTagCount 150 and readTagCountBK 120 show a
        /// speed of 30, then readTagCountBK becomes 150 for the next second.
        /// </summary>
        private void InventoryTimerDo(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                inventorySecondCount++;

                lblTime.Content = inventorySecondCount.ToString();

                lblSpeed.Content = readTagCount - readTagCountBK;

                readTagCountBK = readTagCount;
            }));


        }
        #endregion timer

        #region set beltInterval
        /// <summary>
        /// Creates the battery timer on first use and sets its period from seconds; for example 10
        /// gives 10000 ms. The caller starts it, and callers only pass values above 0, since a zero
        /// interval is not accepted by the timer.
        /// </summary>
        private void SetBatteryInterverTimer(int interval)
        {
            if (GetBatteryTimer == null)
            {
                GetBatteryTimer = new System.Timers.Timer();
                GetBatteryTimer.Elapsed += new ElapsedEventHandler(GetBattery);
                GetBatteryTimer.AutoReset = true;
            }

            GetBatteryTimer.Interval = interval * 1000;
        }
        #endregion

        #region get battery
        /// <summary>
        /// Each tick asks for the battery level; the image and the Bluetooth handshake are updated
        /// by ReceivedBattery when the reply arrives.
        /// </summary>
        private void GetBattery(object sender, ElapsedEventArgs e)
        {
            Device.GetBattery();
        }
        #endregion
        /// <summary>
        /// Reset only by btnIvtClear_Click, not when inventory starts, so the time label keeps
        /// counting across several start/stop runs until the list is cleared.
        /// </summary>
        private int inventorySecondCount = 0;
        //Read tag count
        private int[] countArr = new int[5];
        //Index
        private int arrTop = -1;

        #region COM ports
        /// <summary>
        /// Lists serial port names from the system and selects the first one, leaving the selection
        /// empty when there are none, which btnConnect_Click rejects.
        /// </summary>
        private void GetComPorts()
        {
            string[] _Ports = SerialPort.GetPortNames();

            cmbPorts.Items.Clear();

            Console.WriteLine(string.Format("COM ports count: {0}", _Ports.Length));

            for (int i = 0; i < _Ports.Length; i++)
            {
                cmbPorts.Items.Add(_Ports[i]);
            }

            if (cmbPorts.Items.Count > 0) cmbPorts.SelectedIndex = 0;

        }
        #endregion

        #region 下拉列表框数据定义
        /// <summary>
        /// Fills the drop-downs once at startup; several of them are later driven by index, so list
        /// order has to match the values the reader reports and accepts.
        /// </summary>
        private void SetComboxList()
        {
            // Device.getComboxList returns a table with a "name" column used for display; index 2
            // preselects the third baud rate, and btnConnect_Click parses the displayed text as
            // the rate.
            DataTable dt = Device.getComboxList(typeof(Types.Baudrate));
            cmbBaundrate.ItemsSource = dt.DefaultView;
            cmbBaundrate.DisplayMemberPath = "name";
            cmbBaundrate.SelectedIndex = 2;

            dt = Device.getComboxList(typeof(Types.BuzzerStatus));
            cmbBuzzer.ItemsSource = dt.DefaultView;
            cmbBuzzer.DisplayMemberPath = "name";

            // The same Q list backs three combos; ReceivedQValue, ReceivedQMaxValue and
            // ReceivedQMinValue select by index, so index equals the reported Q value.
            string[] qList = Device.GetQValueList();
            cmbQValue.ItemsSource = qList;
            cmbMaxQ.ItemsSource = qList;
            cmbMinQ.ItemsSource = qList;

            // Session index equals the session number, S0 at 0 to S3 at 3, and
            // cmbIvtSession_SelectionChanged sends SelectedIndex as the session.
            string[] sessionList = new string[] { "S0", "S1", "S2", "S3" };
            cmbIvtSession.ItemsSource = sessionList;

            // Session flag index 0 to 2 is what SetSessionFlag sends and what ReceivedSessionFlag
            // selects.
            string[] sessionFlagList = new string[] { "A Only", "B Only", "A or B" };
            cmbSessionFlag.ItemsSource = sessionFlagList;

            // Link profile values 0 to 3 back both the device setting and the locally stored
            // default profile.
            int[] linkProfileList = new int[] { 0, 1, 2, 3 };
            cmbLinkProfile.ItemsSource = linkProfileList;
            cmbDefaultLinkProfile.ItemsSource = linkProfileList;

            Dictionary<int, string> dataSource = new Dictionary<int, string> { };
            // Keys are bit counts in 16-bit steps: i takes 0, 2, ... 30, so keys run 0, 16, 32 ...
            // 240 (16 entries). Example: i = 4 gives key 32 shown as "32 bit". Offset and length
            // share this dictionary.
            for (int i = 0; i <= 30; i += 2)
            {
                dataSource.Add(8 * i, 8 * i + " bit");
            }
            cmbMaskOffset.DataContext = dataSource;
            // An empty Binding binds ItemsSource to the DataContext itself, so the combo lists the
            // dictionary's key/value pairs.
            cmbMaskOffset.SetBinding(ComboBox.ItemsSourceProperty, new Binding());


            cmbMaskLength.DataContext = dataSource;
            cmbMaskLength.SetBinding(ComboBox.ItemsSourceProperty, new Binding());

            List<string> rescanTime = new List<string>();

            int nStep = 0;
            // Builds 20 rescan choices: index 0 "Not Used", indexes 1 to 13 step by 100 ms up to
            // 1300, index 14 adds 200 to reach 1500, indexes 15 to 18 add 500 each (2000, 2500,
            // 3000, 3500), and index 19 is "5000 ms". RescanBarcode strips " ms" and parses the
            // rest as the period.
            for (int i = 0; i < 20; i++)
            {
                if (i == 0)
                    rescanTime.Add("Not Used");
                else if (i <= 13)
                {
                    nStep += 100;
                    rescanTime.Add(nStep.ToString() + " ms");
                }
                else if (i == 14)
                {
                    nStep += 200;
                    rescanTime.Add(nStep.ToString() + " ms");
                }
                else if (i > 14 && i < 19)
                {
                    nStep += 500;
                    rescanTime.Add(nStep.ToString() + " ms");
                }
                else
                    rescanTime.Add("5000 ms");
            }

            cmbRescanTime.ItemsSource = rescanTime;
            // Index 0 means a single scan per click; any other index makes btnScanBarcode_Click
            // start repeated scanning.
            cmbRescanTime.SelectedIndex = 0;


            List<string> operationOffset = new List<string>();
            // Sixteen word offsets, "0 WORD" to "15 WORD"; all three combos default to index 2.
            for (int i = 0; i < 16; i++)
            {
                operationOffset.Add(i.ToString() + " WORD");
            }
            cmbReadOffset.ItemsSource = operationOffset;
            cmbReadLength.ItemsSource = operationOffset;
            cmbWriteOffset.ItemsSource = operationOffset;

            cmbReadOffset.SelectedIndex = cmbReadLength.SelectedIndex = cmbWriteOffset.SelectedIndex = 2;

            string[] temperatureOnOff = new string[] { "Off", "On" };
            cmbTemperatureOnOff.ItemsSource = temperatureOnOff;

            // The index of the chosen overrun action is passed straight to Device.SetTemperature,
            // as is the Off/On index above.
            string[] overrunActions = new string[] { "Only Warning", "Warning and interval reading", "Warning and stop reading" };
            cmbOverrunAction.ItemsSource = overrunActions;
        }
        #endregion

        /// <summary>
        /// Set to Opened when the power drop-down opens; cmbPowerGain_SelectionChanged only sends a
        /// set command in that state, so selections made by ReceivedPowerGain do not echo a command
        /// back.
        /// </summary>
        private DropDownStatus cmbPowerGainStatus = DropDownStatus.None;
        /// <summary>
        /// Index of the power last reported by the reader; a user selection equal to it sends
        /// nothing, and a confirmed set resets it to -1 before the power is queried again.
        /// </summary>
        private int ReceivedPowerGainIndex = -1;
        //ascii as default
        private System.Text.Encoding encoding = System.Text.Encoding.ASCII;
        /// <summary>
        /// Counts every tag report, duplicates included, and is incremented inside the TagList
        /// lock; readTagCountBK holds its value at the previous second so InventoryTimerDo can
        /// compute the rate.
        /// </summary>
        private int readTagCount = 0;
        private int readTagCountBK = 0;
        #region clear information
        /// <summary>
        /// Blanks the information labels before they are requested again, so a value that does not
        /// arrive cannot be mistaken for a fresh one.
        /// </summary>
        private void ClearInformation()
        {
            lblFirmwareVer.Content = "";
            lblHardVer.Content = "";
            lblRegionCoutry.Content = "";
            lblSN.Content = "";
            lblUhfHf.Content = "";
        }
        #endregion
        #region Clear Option
        /// <summary>
        /// Empties the option fields before GetOption refills them from replies, and hides the
        /// channel list until a frequency reply decides its visibility.
        /// </summary>
        private void ClearOption()
        {
            cmbBuzzer.SelectedIndex = -1;
            txtIdle.Text = "";
            txtSleepTime.Text = "";
            txtBatteryInterval.Text = "";
            txtAutoOffTime.Text = "";
            cmbQValue.SelectedIndex = -1;
            cmbMaxQ.SelectedIndex = -1;
            cmbMinQ.SelectedIndex = -1;
            cmbLinkProfile.SelectedIndex = -1;
            cmbDefaultLinkProfile.SelectedIndex = -1;
            txtBarcodeTimeout.Text = "";
            cmbOptionBaudRate.SelectedIndex = -1;
            cbFrequencyAuto.IsChecked = false;
            lblLBTChannel.Visibility = Visibility.Hidden;
            lvBTChannel.Visibility = Visibility.Hidden;
        }

        #endregion
        #region Scan barcode result list selection changed hook
        /// <summary>
        /// A left click toggles the checkbox in the first column of the selected barcode row;
        /// GetCellContent returns null for rows without a generated cell, and a null IsChecked
        /// stays null rather than flipping.
        /// </summary>
        private void DataGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {

                var currentItem = dgBarcodes.SelectedItem;
                //Get selected column.
                DataGridColumn column = dgBarcodes.Columns[0];
                FrameworkElement element = column.GetCellContent(currentItem);
                if (element != null)
                {
                    CheckBox checkBoxControl = (CheckBox)element;
                    checkBoxControl.IsChecked = checkBoxControl.IsChecked == null ? (bool?)null : !(checkBoxControl.IsChecked.GetValueOrDefault());
                }
            }
        }
        #endregion

        #region REFRESH INTERFACE
        /// <summary>
        /// Refreshes power, operation time and RSSI reporting from the reader; it runs on the UI
        /// thread, so the two 50 ms pauses between commands briefly block input.
        /// </summary>
        private void lblOperationHeader_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (connectStatus == ConnectStatus.Connected)
            {
                Device.GetPower();
                Thread.Sleep(50);
                Device.GetOperationTime();
                Thread.Sleep(50);
                Device.GetRssiOnOff();
            }
        }
        #endregion
        #region DataGridRow Get Focused
        /// <summary>
        /// Column 4 is the EPC column, as the column map in ExportCSV shows; the cast assumes that
        /// cell is a TextBlock.
        /// </summary>
        private void DataGridRow_GotFocus(object sender, RoutedEventArgs e)
        {
            DataGridRow dataGridRow = (DataGridRow)sender;
            string tid = ((TextBlock)dgTags.Columns[4].GetCellContent(dataGridRow)).Text;
        }
        #endregion

        #region  ENABLE CONTROLLS
        /// <summary>
        /// Enables controls from the connection state: tabs only when connected, the disconnect
        /// button only for the active transport, and connect and search only when disconnected.
        /// </summary>
        private void EnableControllers()
        {
            // Bluetooth and COM share one connected flag, so both connect buttons go disabled
            // together once either link is up.
            bool isEnabled = connectStatus == ConnectStatus.Connected ? true : false;
            this.tbLeft.IsEnabled = isEnabled;
            this.tbRight.IsEnabled = isEnabled;
            this.btnDisconnect.IsEnabled = isEnabled && _connectTypes == ConnectTypes.COM;
            this.btnConnect.IsEnabled = !isEnabled;

            this.btnBTDisconnect.IsEnabled = isEnabled && _connectTypes == ConnectTypes.Bluetooth;
            this.btnBTConnect.IsEnabled = !isEnabled;

            this.imgBattery.IsEnabled = isEnabled;

            this.btnSearch.IsEnabled = !isEnabled;

            // Temperature tab visibility: the AdminPwd app setting is hashed with MD5 and compared
            // with the stored AdminPwdKey; an empty password leaves the tab hidden.
            Visibility displayTempTab = Visibility.Hidden;
            //add hashcode
            string hashcode = ConfigurationManager.AppSettings["AdminPwd"];
            if (!string.IsNullOrEmpty(hashcode))
            {
                #region 获取 MD5
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] md5Bytes = md5.ComputeHash(Encoding.Default.GetBytes(hashcode));
                // BitConverter gives uppercase pairs joined by dashes; the dashes are removed here
                // and the result is lowercased on the next comparison, so AdminPwdKey must hold
                // lowercase hex.
                string result = BitConverter.ToString(md5Bytes).Replace("-", "");
                #endregion

                if (Properties.Settings.Default.AdminPwdKey == result.ToLower())
                {
                    displayTempTab = Visibility.Visible;
                }
            }
            tbItemTemp.Visibility = displayTempTab;
        }

        #endregion

        #region output message
        /// <summary>
        /// Appends a timestamped line to the log and keeps it scrolled to the end; it touches a
        /// control, so callers off the UI thread wrap it in the Dispatcher.
        /// </summary>
        private void ShowMessage(string message)
        {
            txtLog.AppendText(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + message + Environment.NewLine);
            txtLog.ScrollToEnd();
        }
        #endregion

        #region set delegate methed
        /// <summary>
        /// Binds each Device reply delegate to one handler on this page; Device calls these when
        /// replies arrive, and each handler that touches controls marshals through the Dispatcher.
        /// </summary>
        private void SetDelegateMethod()
        {
            Device.whenReceivedFirmwareVersion = new Device.WhenReceivedFirmwareVersion(ReceivedFirmwareVersion);

            Device.whenReceivedHardVersion = new Device.WhenReceivedHardVersion(ReceivedHardVersion);

            Device.whenReceivedRegionCountry = new Device.WhenReceivedRegionCountry(ReceivedRegionCountry);

            Device.whenReceivedSerialNumber = new Device.WhenReceivedSerialNumber(ReceivedSerialNumber);

            Device.whenReceivedRFIDModuleVersion = new Device.WhenReceivedRFIDModuleVersion(ReceivedRFIDModuleVersion);

            Device.whenReceivedBuzzer = new Device.WhenReceivedBuzzer(ReceivedBuzzer);

            Device.whenReceivedAutoOffSleep = new Device.WhenReceivedAutoOffSleep(ReceivedAutoOffSleep);

            Device.whenReceivedAutoOffTime = new Device.WhenReceivedAutoOffTime(ReceivedAutoOffTime);

            Device.whenReceivedQValue = new Device.WhenReceivedQValue(ReceivedQValue);

            Device.whenReceivedQMaxValue = new Device.WhenReceivedQMaxValue(ReceivedQMaxValue);

            Device.whenReceivedQMinValue = new Device.WhenReceivedQMinValue(ReceivedQMinValue);

            Device.whenReceivedIdleTime = new Device.WhenReceivedIdleTime(ReceivedIdleTime);

            Device.whenReceivedBattery = new Device.WhenReceivedBattery(ReceivedBattery);

            Device.whenReceivedLinkProfile = new Device.WhenReceivedLinkProfile(ReceivedLinkProfile);

            Device.whenReceivedBaudRate = new Device.WhenReceivedBaudRate(ReceivedBaudRate);

            Device.whenReceivedBaudRateList = new Device.WhenReceivedBaudRateList(ReceivedBaudRateList);

            // The barcode scan time reply is handled by ReceivedBarcodeTimeout, which can also
            // push the saved timeout back to the reader.
            Device.whenReceivedBarcodeScanTime = new Device.WhenReceivedBarcodeScanTime(ReceivedBarcodeTimeout);

            Device.whenReceivedFrequencyList = new Device.WhenReceivedFrequencyList(ReceivedFrequencyList);

            Device.whenReceivedFrequency = new Device.WhenReceivedFrequency(ReceivedFrequency);

            Device.whenReceivedRestoreFactorySettings = new Device.WhenReceivedRestoreFactorySettings(ReceivedRestoreFactorySettings);

            Device.whenReceivedSetBuzzerResult = new Device.WhenReceivedSetBuzzerResult(ReceivedSetBuzzerResult);

            Device.whenReceivedSetIdleTimeResult = new Device.WhenReceivedSetIdleTimeResult(ReceivedSetIdleTimeResult);

            Device.whenReceivedSetAutoOffSleepResult = new Device.WhenReceivedSetAutoOffSleepResult(ReceivedSetAutoOffSleepResult);

            Device.whenReceivedSetFrequencyResult = new Device.WhenReceivedSetFrequencyResult(ReceivedSetFrequencyResult);

            Device.whenReceivedSetAutoOffTimeResult = new Device.WhenReceivedSetAutoOffTimeResult(ReceivedSetAutoOffTimeResult);

            Device.whenReceivedSetBarcodeTimeoutResult = new Device.WhenReceivedSetBarcodeTimeoutResult(ReceivedSetBarcodeTimeoutResult);

            Device.whenReceivedStartBarcodeScanResult = new Device.WhenReceivedStartBarcodeScanResult(ReceivedStartBarcodeScanResult);

            // Although the delegate type is named after barcode scanning, ReceivedStopResult
            // handles the end of inventory, scans and tag-access operations alike.
            Device.whenReceivedStopResult = new Device.WhenReceivedStopBarcodeScanResult(ReceivedStopResult);

            Device.whenReceivedBarcodeData = new Device.WhenReceivedBarcodeData(ReceivedBarcodeData);

            Device.whenReceivedEPCMaskData = new Device.WhenReceivedEPCMaskData(ReceivedEPCMaskData);

            Device.whenReceivedClearEPCMaskResult = new Device.WhenReceivedClearEPCMaskResult(ReceivedClearEPCMaskResult);

            Device.whenReceivedSetEPCMaskResult = new Device.WhenReceivedSetEPCMaskResult(ReceivedSetEPCMaskResult);

            Device.whenReceivedSetPasswordResult = new Device.WhenReceivedSetPasswordResult(ReceivedSetPasswordResult);

            Device.whenReceivedReadResult = new Device.WhenReceivedReadResult(ReceivedReadResult);

            Device.whenReceivedWriteResult = new Device.WhenReceivedWriteResult(ReceivedWriteResult);

            Device.whenReceivedLockResult = new Device.WhenReceivedLockResult(ReceivedLockResult);

            Device.whenReceivedKillResult = new Device.WhenReceivedKillResult(ReceivedKillResult);

            Device.whenReceivedOperationTime = new Device.WhenReceivedOperationTime(ReceivedOperationTime);

            Device.whenReceivedInventoryMode = new Device.WhenReceivedInventoryMode(ReceivedInventoryMode);

            Device.whenReceivedRssiOnOff = new Device.WhenReceivedRssiOnOff(ReceivedRssiOnOff);

            Device.whenReceivedSessionFlag = new Device.WhenReceivedSessionFlag(ReceivedSessionFlag);

            Device.whenReceivedSetSessionResult = new Device.WhenReceivedSetSessionResult(ReceivedSetSessionResult);

            Device.whenReceivedSetRssiOnOffResult = new Device.WhenReceivedSetRssiOnOffResult(ReceivedSetRssiOnOffResult);

            Device.whenReceivedSetSessionFlagResult = new Device.WhenReceivedSetSessionFlagResult(ReceivedSetSessionFlagResult);

            Device.whenReceivedSetInventoryModeResult = new Device.WhenReceivedSetInventoryModeResult(ReceivedSetInventoryModeResult);

            Device.whenReceivedSetPowerGainResult = new Device.WhenReceivedSetPowerGainResult(ReceivedSetPowerGainResult);

            Device.whenReceivedSetOperationTimeResult = new Device.WhenReceivedSetOperationTimeResult(ReceivedSetOperationTimeResult);

            Device.whenReceivedPowerGain = new Device.WhenReceivedPowerGain(ReceivedPowerGain);

            Device.whenReceivedSession = new Device.WhenReceivedSession(ReceivedSession);

            Device.whenReceivedStartInventoryResult = new Device.WhenReceivedStartInventoryResult(ReceivedStartInventoryResult);

            Device.whenReceivedTagData = new Device.WhenReceivedTagData(ReceivedTagData);

            Device.whenReceivedPowerRange = new Device.WhenReceivedPowerRange(ReceivedPowerRange);

            Device.whenReceivedReadTagData = new Device.WhenReceivedReadTagData(ReceivedReadTagData);

            Device.whenReceivedTriggerStatus = new Device.WhenReceivedTriggerStatus(ReceivedTriggerStatus);

            Device.whenReceivedModeStatus = new Device.WhenReceivedModeStatus(ReceivedModeStatus);

            Device.whenReceivedSetQValueResult = new Device.WhenReceivedSetQValueResult(ReceivedSetQValueResult);

            Device.whenReceivedSetLinkProfileResult = new Device.WhenReceivedSetLinkProfileResult(ReceivedSetLinkProfileResult);

            Device.whenReceivedSetBaudRateResult = new Device.WhenReceivedSetBaudRateResult(ReceivedSetBaudRateResult);

            Device.whenReceivedPermaLockResult = new Device.WhenReceivedPermaLockResult(ReceivedPermaLockResult);

            // Connection state changes for Bluetooth links arrive here rather than as a return
            // value from Device.Connect.
            Device.whenDeviceIsConnected = new Device.WhenDeviceIsConnected(DeviceIsConnected);

            Device.whenReceivedSetTemperatureResult = new Device.WhenReceivedSetTemperatureResult(ReceivedSetTemperatureResult);

            Device.whenReceivedTemperature = new Device.WhenReceivedTemperature(ReceivedTemperature);

            Device.whenReceivedWorkTemperature = new Device.WhenReceivedWorkTemperature(ReceivedWorkTemperature);

        }



        #endregion

        #region receive events

        private void ReceivedWorkTemperature(string workTemp, string threshold)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {

            }));
        }

        /// <summary>
        /// The single temperature value is shown both on the temperature tab and in the work
        /// temperature label, which WhenDisconnected resets to "- ℃".
        /// </summary>
        private void ReceivedTemperature(string currentTemp)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Received Temperature.");
                lblCurrentTemp.Content = currentTemp + " ℃";

                lblWorkTemperature.Content = currentTemp + " ℃";

            }));
        }

        private void ReceivedSetTemperatureResult()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Set Temperature succeed.");

            }));
        }

        /// <summary>
        /// Handles Bluetooth link changes. A new link is marked connected only after the optional
        /// battery handshake; a lost link while the Bluetooth disconnect button is enabled tears
        /// the session down.
        /// </summary>
        private void DeviceIsConnected(bool isConnected)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Logged asynchronously so the slow handshake below does not wait on the UI
                // thread.
                ShowMessage($"DeviceIsConnected: {isConnected}");

            }));


            // The battery handshake runs only when _connectTypes already reads Bluetooth at this
            // point; the assignment to Bluetooth happens further down, inside the UI callback.
            if (connectStatus != ConnectStatus.Connected && isConnected)
            {
                if (_connectTypes == ConnectTypes.Bluetooth)
                {
                    // Waits 1 s for the link to settle, requests the battery, then blocks up to 2
                    // s for ReceivedBattery to set the event; about 3 s of this thread are spent
                    // here.
                    Thread.Sleep(1000);
                    resetEvent.Reset();
                    Device.GetBattery();
                    resetEvent.WaitOne(2000);
                    // No battery answer means the link is not treated as usable: the method
                    // returns without calling WhenConnected and the auto-connect timer keeps
                    // retrying.
                    if (!rcvBattery.HasValue) return;

                    if (ConnectBTDeviceTimer.Enabled)
                    {
                        // A confirmed link ends auto-connect so ticks stop competing with the live
                        // session.
                        ConnectBTDeviceTimer.Stop();
                    }
                }
            }

            // btnBTDisconnect is enabled only while connected over Bluetooth, so it tells a real
            // drop from a failed attempt; a false report outside that state falls to
            // WhenConnected(false), which logs the failure and re-enables search and connect.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!isConnected && btnBTDisconnect.IsEnabled)
                {
                    rcvBattery = null;

                    // Running inventory or scanning is toggled off through its own click handler
                    // before teardown, so captions and timers go back to their idle state.
                    if (tbRight.SelectedIndex == 0 && btnInventory.Content.ToString() == "Stop") btnStartInventory_Click(null, null);
                    if (tbRight.SelectedIndex == 1 && btnScanBarcode.Content.ToString() == "Stop Scan") btnScanBarcode_Click(null, null);

                    WhenDisconnected();
                }
                else
                {
                    _connectTypes = ConnectTypes.Bluetooth;
                    WhenConnected(isConnected);
                }
            }));
        }

        private void ReceivedPermaLockResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Permalock succeed.");
            }));
        }

        /// <summary>
        /// Confirms the baud rate set; SetBaudRateValue holds the combo index captured by
        /// btnOptionSave_Click, so the setting stores an index rather than a rate.
        /// </summary>
        private void ReceivedSetBaudRateResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Baud Rate succeed.");

                if (!String.IsNullOrEmpty(SetBaudRateValue))
                {
                    Properties.Settings.Default.BaudRate = SetBaudRateValue;
                    Properties.Settings.Default.Save();
                }

            }));
        }

        /// <summary>
        /// Same confirm-then-save pattern: the link profile index captured by btnOptionSave_Click
        /// is stored only after the reader accepts it.
        /// </summary>
        private void ReceivedSetLinkProfileResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Link Profile succeed.");

                if (!String.IsNullOrEmpty(SetLinkProfileValue))
                {
                    Properties.Settings.Default.LinkProfile = SetLinkProfileValue;
                    Properties.Settings.Default.Save();
                }

            }));
        }

        /// <summary>
        /// Stores the Q value index captured by btnOptionSave_Click once the reader confirms it.
        /// </summary>
        private void ReceivedSetQValueResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set QValue succeed.");

                if (!String.IsNullOrEmpty(SetQValueValue))
                {
                    Properties.Settings.Default.QValue = SetQValueValue;
                    Properties.Settings.Default.Save();
                }

            }));
        }

        private void ReceivedModeStatus(Types.ButtonActionStatus buttonActionStatus)
        {
            // The enum name is built before BeginInvoke so the queued UI action only logs it.
            string info = "Received mode status: " + Enum.GetName(typeof(Types.ButtonActionStatus), buttonActionStatus);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage(info);
            }));
        }

        /// <summary>
        /// A trigger press toggles the action of the visible right-hand tab: index 1 starts or
        /// stops barcode scanning, index 0 starts or stops inventory; other states are only logged.
        /// </summary>
        private void ReceivedTriggerStatus(Types.ButtonActionStatus buttonActionStatus)
        {
            string info = "Received trigger status: " + Enum.GetName(typeof(Types.ButtonActionStatus), buttonActionStatus);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage(info);

                if (buttonActionStatus == Types.ButtonActionStatus.Pressed)//0x31
                {
                    if (tbRight.SelectedIndex == 1) btnScanBarcode_Click(null, null);
                    else if (tbRight.SelectedIndex == 0) btnStartInventory_Click(null, null);
                }
            }));
        }

        /// <summary>
        /// Read Tag
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="resultCode"></param>
        /// <param name="tagData"></param>
        /// <param name="readMemory"></param>
        private void ReceivedReadTagData(Types.CommandType commandType, Types.ResultCode resultCode, TagData tagData, string[] readMemory)
        {
            // Runs synchronously on the UI thread; when the LED mode is on (caption "LED OFF"),
            // each read also counts as a sighting of the matching row in the tag list.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (btnLED.Content.ToString() == "LED OFF")
                {
                    #region update  tag  list items count,total count.
                    for (int i = 0; i < TagList.Count; i++)
                    {
                        // A tag is identified by both PC and EPC; the row's count and the list
                        // total on the first row go up, and the grid is rebound and the row
                        // selected so the change shows.
                        if (TagList[i].TagData.EPC == tagData.EPC && TagList[i].TagData.PC == tagData.PC)
                        {
                            TagList[i].Count++;
                            TagList[0].TotalCount++;
                            //Update tag data
                            TagList[i].TagData = tagData;
                            //Change tags data source
                            dgTags.ItemsSource = null;
                            dgTags.ItemsSource = TagList;
                            dgTags.SelectedItem = dgTags.Items[i];


                            lblReadCount.Content = TagList[0].TotalCount;

                            break;
                        }
                    }
                    #endregion
                }

                Console.WriteLine((DateTime.Now).ToString() + "Read: " + tagData.EPC);
                string resultCodeStr = Enum.GetName(typeof(Types.ResultCode), resultCode);
                string commandTypeStr = Enum.GetName(typeof(Types.CommandType), commandType);

                switch (commandType)
                {
                    case Types.CommandType.CmdReadTagData:
                        {
                            txtReadData.Text = tagData.EPC;
                            lblReadRssi.Content = cbReadReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                            lblReadPhase.Content = cbReadReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";

                            // Formats the returned words: the first 8 are space-separated on one
                            // line; if more follow, a blank line separates them from words 9 to
                            // 16; words beyond 16 are not shown. Example: 10 words give "w0 ...
                            // w7", two line breaks, then "w8 w9".
                            if (readMemory != null && readMemory.Length > 0)
                            {
                                int memoryLength = readMemory.Length;
                                string memoryContent = "";
                                for (int i = 0; i < memoryLength; i++)
                                {
                                    if (i < 8)
                                        memoryContent += (i == 0 ? "" : " ") + readMemory[i] + (i == 7 && i < memoryLength - 1 ? Environment.NewLine + Environment.NewLine : "");
                                    else if (i < 16)
                                        memoryContent += (i == 8 ? "" : " ") + readMemory[i];
                                }
                                txtReadMemory.Text = memoryContent;
                            }
                        }
                        break;
                    // The write reply fills the write tab when tab 4 is selected and the lock tab
                    // when tab 5 is; with any other tab selected nothing is shown.
                    case Types.CommandType.CmdWriteTagData:
                        if (tbLeft.SelectedIndex == 4)
                        {
                            txtWriteReadData.Text = tagData.EPC;
                            lblWriteRssi.Content = cbWriteReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                            lblWritePhase.Content = cbWriteReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";
                        }
                        else if (tbLeft.SelectedIndex == 5)
                        {
                            txtLockReadData.Text = tagData.EPC;
                            lblLockRssi.Content = cbLockReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                            lblLockPhase.Content = cbLockReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";
                        }
                        break;
                    case Types.CommandType.CmdLockTag:
                    case Types.CommandType.CmdKillTag:
                    case Types.CommandType.CmdPermalockTag:
                        txtLockReadData.Text = tagData.EPC;
                        lblLockRssi.Content = cbLockReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                        lblLockPhase.Content = cbLockReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";
                        break;
                }

                // Only failures are logged here; successes are logged by the separate
                // Received...Result callbacks.
                if (resultCode != Types.ResultCode.Success)
                {
                    ShowMessage(commandTypeStr + ": " + resultCodeStr);
                }

                // Restores the caption of the button that started the operation, ending its "Stop"
                // state.
                SwitchButtonContent();
            }));
        }

        #region command

        /// <summary>
        /// Power bounds arrive in tenths of a dB and options step by 10, that is 1.0 dB. Example:
        /// min 50 and max 300 give "5.0 dB" to "30.0 dB", 26 entries. ReceivedPowerGain finds its
        /// entry by building the same text, so both formats must match.
        /// </summary>
        private void ReceivedPowerRange(int min, int max)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                List<string> powerRangeOptions = new List<string>();
                for (int i = min; i <= max; i += 10)
                {
                    powerRangeOptions.Add((i / 10f).ToString("#0.0") + " dB");
                }
                cmbPowerGain.ItemsSource = powerRangeOptions;
                cmbReadPowerGain.ItemsSource = powerRangeOptions;
                cmbWritePowerGain.ItemsSource = powerRangeOptions;
                cmbLockPowerGain.ItemsSource = powerRangeOptions;
            }));
        }

        /// <summary>
        /// Offloads list updates to a worker task so the reply thread returns at once; all changes
        /// happen inside lock(TagList), and the grid shows them only through the snapshots that
        /// ShowTags and ReceivedStopResult bind.
        /// </summary>
        private void ReceivedTagData(TagData tagData)
        {
            try
            {
                #region 
                Task.Run(() =>
                {

                    lock (TagList)
                    {
                        readTagCount++;
                        bool isExist = false;

                        for (int i = 0; i < TagList.Count; i++)
                        {
                            if (TagList[i].TagData.PC == tagData.PC && TagList[i].TagData.EPC == tagData.EPC)
                            {
                                isExist = true;
                                TagList[i].Count += 1;
                                TagList[i].TagData = tagData;
                                // The first row's TotalCount is kept equal to the running read
                                // count, which is what lblReadCount shows.
                                TagList[0].TotalCount = readTagCount;
                                break;
                            }
                        }

                        if (!isExist)
                        {
                            // The new row gets a 1-based index equal to its position at append
                            // time and a count of 1.
                            Tag tag = new Tag(TagList.Count + 1, tagData, 1, 0);
                            TagList.Add(tag);
                            TagList[0].TotalCount = readTagCount;
                        }
                    }

                });
                #endregion
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReceivedTagData: " + ex.Message);
            }
        }

        /// <summary>
        /// Timer callback, every 200 ms during inventory: copies TagList under the lock and binds
        /// the copy, so the grid never enumerates a list that worker tasks are changing. Background
        /// priority lets input and rendering run first.
        /// </summary>
        private void ShowTags(object state)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                #region
                ObservableCollection<Tag> tl;
                lock (TagList)
                {
                    tl = new ObservableCollection<Tag>(TagList);
                }
                dgTags.ItemsSource = null;
                dgTags.ItemsSource = tl;
                lblTagCount.Content = tl.Count;
                lblReadCount.Content = tl.Count > 0 ? tl[0].TotalCount : 0;
                #endregion
            }), DispatcherPriority.Background);
        }

        private void ReceivedStartInventoryResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Start inventory succeed.");
            }));
        }

        /// <summary>
        /// The reported session number is used directly as the combo index; that selection change
        /// also fires cmbIvtSession_SelectionChanged, which sends the same session back to the
        /// reader.
        /// </summary>
        private void ReceivedSession(int session)
        {
            #region 读取会话
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Received session.");
                cmbIvtSession.SelectedIndex = session;
            }));
            #endregion
        }

        /// <summary>
        /// Power arrives in tenths of a dB; for example 250 becomes "25.0 dB" and is looked up in
        /// the combo items. If the power range has not been loaded yet, IndexOf returns -1 and all
        /// four combos are cleared.
        /// </summary>
        private void ReceivedPowerGain(int power)
        {
            #region 读取功率增益

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Received power gain." + power);
                int index = cmbPowerGain.Items.IndexOf((power / 10f).ToString("#0.0") + " dB");
                // Remembered so cmbPowerGain_SelectionChanged can tell the user re-picking the
                // reported value from a real change.
                ReceivedPowerGainIndex = index;
                cmbPowerGain.SelectedIndex = index;
                cmbReadPowerGain.SelectedIndex = index;
                cmbWritePowerGain.SelectedIndex = index;
                cmbLockPowerGain.SelectedIndex = index;

            }));
            #endregion
        }

        private void ReceivedSetOperationTimeResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set operation time succeed.");

                if (!String.IsNullOrEmpty(SetOperationTimeValue))
                {
                    Properties.Settings.Default.OperationTime = SetOperationTimeValue;
                    Properties.Settings.Default.Save();
                }
            }));
        }

        /// <summary>
        /// After a confirmed set, the remembered index is dropped and the power is read back, so
        /// the combos end up showing what the reader actually holds.
        /// </summary>
        private void ReceivedSetPowerGainResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ReceivedPowerGainIndex = -1;
                ShowMessage("Set power succeed.");
                if (!String.IsNullOrEmpty(SetPowerGainValue))
                {
                    Properties.Settings.Default.PowerGain = SetPowerGainValue;
                    Properties.Settings.Default.Save();
                }

                Device.GetPower();
            }));
        }

        /// <summary>
        /// After saving, the mode is read back so the continuous-mode checkbox reflects the reader.
        /// </summary>
        private void ReceivedSetInventoryModeResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set inventory mode succeed.");
                if (!String.IsNullOrEmpty(SetContinuousModeValue))
                {
                    Properties.Settings.Default.ContinuousMode = SetContinuousModeValue;
                    Properties.Settings.Default.Save();
                }
            }));

            Device.GetInventoryMode();
        }

        private void ReceivedSetSessionFlagResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set session flag succeed.");
                if (!String.IsNullOrEmpty(SetSessionFlagValue))
                {
                    Properties.Settings.Default.SessionFlag = SetSessionFlagValue;
                    Properties.Settings.Default.Save();
                }
            }));
        }

        /// <summary>
        /// The RSSI setting is saved and then read back, which updates the grid columns and all
        /// RSSI checkboxes through ReceivedRssiOnOff.
        /// </summary>
        private void ReceivedSetRssiOnOffResult()
        {

            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set rssi on off succeed.");

                if (!String.IsNullOrEmpty(SetRssiValue))
                {
                    Properties.Settings.Default.ReportRssi = SetRssiValue;
                    Properties.Settings.Default.Save();
                }
                Device.GetRssiOnOff();
            }));


        }

        private void ReceivedSetSessionResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set session succeed.");

                if (!String.IsNullOrEmpty(SetSessionValue))
                {
                    Properties.Settings.Default.Session = SetSessionValue;
                    Properties.Settings.Default.Save();
                }

            }));
        }

        private void ReceivedSessionFlag(int sessionFlag)
        {
            #region 读取会话
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Received session flag.");
                cmbSessionFlag.SelectedIndex = sessionFlag;

            }));
            #endregion
        }

        /// <summary>
        /// Columns 5, 6 and 7 hold RSSI, phase and frequency, as in ExportCSV; they are hidden
        /// together when reporting is off, and all four tab checkboxes follow the same state.
        /// </summary>
        private void ReceivedRssiOnOff(Types.RssiOnOff onOff)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Received report rssi.");
                dgTags.Columns[5].Visibility =
                dgTags.Columns[6].Visibility =
                dgTags.Columns[7].Visibility = onOff == Types.RssiOnOff.On ? Visibility.Visible : Visibility.Hidden;
                cbReportRssi.IsChecked =
                cbReadReportRssi.IsChecked =
                cbWriteReportRssi.IsChecked =
                cbLockReportRssi.IsChecked =
                onOff == Types.RssiOnOff.On;
            }));
        }

        private void ReceivedInventoryMode(Types.InventoryMode mode)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Received inventory mode.");

                cbContinuousMode.IsChecked = mode == Types.InventoryMode.Continue;

            }));


        }

        /// <summary>
        /// One operation time is shared by the inventory, read, write and lock tabs, so one reply
        /// fills all four boxes.
        /// </summary>
        private void ReceivedOperationTime(int operationTime)
        {
            #region 读取操作时间

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage("Received operation time.");
                txtOperationTime.Text =
                txtReadOperationTime.Text =
                txtWriteOperationTime.Text =
                txtLockOperationTime.Text = operationTime.ToString();
            }));
            #endregion
        }

        private void ReceivedKillResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Kill tag succeed.");
            }));
        }

        /// <summary>
        /// Maps actionType to the button whose caption it restores; ActionType.None matches no case
        /// and changes nothing.
        /// </summary>
        private void SwitchButtonContent()
        {
            switch (actionType)
            {
                case ActionType.Read: btnRead.Content = "Read"; break;
                case ActionType.Write: btnWrite.Content = "Write"; break;
                case ActionType.Lock: btnLock.Content = "Lock"; break;
                case ActionType.Unlock: btnUnLock.Content = "Unlock"; break;
                case ActionType.Permalock: btnPermalock.Content = "Permalock"; break;
                case ActionType.Kill: btnKill.Content = "Kill"; break;
                case ActionType.Set_Access_Password: btnSetAccessPwd.Content = "Set Access Password"; break;
                case ActionType.Set_Kill_Password: btnSetKillPwd.Content = "Set Kill Password"; break;
            }
        }
        private void ReceivedLockResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The message names the operation from actionType, so one handler serves lock,
                // unlock and the password operations. Example: after btnUnLock_Click it logs
                // "Unlock succeed.".
                ShowMessage(System.Enum.GetName(typeof(ActionType), actionType) + " succeed.");
            }));
        }

        private void ReceivedWriteResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Write tag succeed.");
                SwitchButtonContent();
            }));
        }

        private void ReceivedReadResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Read tag succeed.");
            }));
        }

        private void ReceivedSetPasswordResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set password succeed.");
            }));
        }

        /// <summary>
        /// Saves the pending mask offset, data and length once the reader confirms the set; the
        /// values come from the last btnMaskSave_Click.
        /// </summary>
        private void ReceivedSetEPCMaskResult()
        {
            #region 保存掩码设置
            Properties.Settings.Default.MaskOffset = SetMaskOffsetValue.ToString();
            Properties.Settings.Default.MaskData = SetMaskDataValue;
            Properties.Settings.Default.MaskLength = SetMaskLengthValue.ToString();
            Properties.Settings.Default.Save();
            #endregion

            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Mask saved succeed.");
                // The mask is read back into the mask tab only when the LED mode is not On, since
                // the LED loop sets its own per-tag masks.
                if (_LEDStatus != LEDStatus.On) Device.GetEPCMaskData();
            }));
        }

        /// <summary>
        /// Clearing wipes the saved mask. btnMaskSave_Click clears before setting, so this fires
        /// first and the following set result writes the new values.
        /// </summary>
        private void ReceivedClearEPCMaskResult()
        {
            #region 清空掩码设置
            Properties.Settings.Default.MaskOffset = "";
            Properties.Settings.Default.MaskData = "";
            Properties.Settings.Default.MaskLength = "";
            Properties.Settings.Default.Save();
            #endregion

            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Clear EPC mask data succeed.");
                cmbMaskOffset.SelectedIndex = -1;
                txtMaskData.Text = "";
                cmbMaskLength.SelectedIndex = -1;
            }));

        }

        /// <summary>
        /// Offset and length are selected by value, matching the bit-count keys of the mask
        /// dictionary.
        /// </summary>
        private void ReceivedEPCMaskData(int maskOffset, string maskData, int maskLength)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                cmbMaskOffset.SelectedValue = maskOffset;
                txtMaskData.Text = maskData;
                cmbMaskLength.SelectedValue = maskLength;
            }));
        }

        /// <summary>
        /// Decodes a barcode with the encoding chosen at scan start and trims trailing CR and LF. A
        /// barcode with the same text and type only increments the count of the existing row; a new
        /// one is appended with a 1-based index and count 1.
        /// </summary>
        private void ReceivedBarcodeData(byte[] barcodeData, string typeName)
        {
            try
            {
                #region 去除尾部回车换行符
                Task.Run(() => {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        char[] charsToTrim = { '\r', '\n' };
                        string value = encoding.GetString(barcodeData).TrimEnd(charsToTrim);
                        //Return the order of the barcode when its status is Barcode exist.
                        var idx = BarcodeList.Where(t => t.BarcodeData == value && t.TypeName == typeName).Select(t => BarcodeList.IndexOf(t)).ToList();
                        if (idx.Count > 0)
                        {
                            foreach (var id in idx)
                            {
                                BarcodeList[id].Count = BarcodeList[id].Count + 1;
                            }
                        }
                        else
                        {
                            Barcode barcode = new Barcode
                            {
                                Index = BarcodeList.Count + 1,
                                BarcodeData = value,
                                TypeName = typeName,
                                Count = 1
                            };
                            BarcodeList.Add(barcode);
                        }

                        // Clearing and resetting ItemsSource forces the grid to show the changed
                        // counts.
                        dgBarcodes.ItemsSource = null;
                        dgBarcodes.ItemsSource = BarcodeList;
                        lblBacodeCnt.Content = BarcodeList.Count.ToString();
                    }));
                });
                #endregion
            }
            catch (Exception e)
            {
                Console.WriteLine("ReceivedBarcode:" + e.Message);
            }
        }

        /// <summary>
        /// Vertical offset seen on the previous scroll event; dataGrid_ScrollChanged compares
        /// against it to detect a user scrolling up.
        /// </summary>
        private double preOffet = 0;

        /// <summary>
        /// scroll to the neww bottom row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                DataGrid dg = (DataGrid)sender;
                double offset = e.VerticalOffset;

                // While the offset does not decrease, the grid follows new rows by moving to the
                // last item and scrolling it into view; scrolling up stops this until the offset
                // grows again. Example: previous 120, now 80 leaves the view where the user put
                // it.
                if (e.VerticalOffset >= 0 && offset >= preOffet)
                {
                    dg.Items.MoveCurrentToLast();
                    if (dg.Items.CurrentItem != null)
                    {
                        object item = dg.Items.CurrentItem;
                        dg.ScrollIntoView(item);
                        dg.UpdateLayout();
                    }
                }
                preOffet = offset;
            }
            catch (Exception ex)
            {
                Console.WriteLine("dataGrid_ScrollChanged:" + ex.Message);
            }
        }
        /// <summary>
        /// With a rescan interval selected each repeat would log, so success is logged only for
        /// single scans.
        /// </summary>
        private void ReceivedStartBarcodeScanResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (cmbRescanTime.SelectedIndex > 0) return;
                ShowMessage("Start Barcode Scan succeed.");
            }));
        }

        /// <summary>
        /// start or stop finished.
        /// </summary>
        private void ReceivedStopResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Console.WriteLine("Stop.......");
                SwitchButtonContent();

                // During repeated scanning each single scan ends with its own stop report;
                // returning here keeps scan mode, the caption and the rescan timer alive.
                if (btnScanBarcode.Content.ToString() == "Stop Scan" && cmbRescanTime.SelectedIndex > 0) return;
                ShowMessage("Stop succeed.");

                //scan barcode broath over.and dispose TRescanBarcodeTimer.
                btnScanBarcode.Content = "Start Scan";

                btnInventory.Content = "Start";

                btnRead.Content = "Read";

                // Inventory settings were locked while running; they become editable again once
                // the stop is confirmed.
                EnabledInventoryItems(true);


                // Disposing the rescan timer here covers stops initiated by the reader or another
                // path, not only the scan button.
                if (TRescanBarcodeTimer != null)
                {
                    TRescanBarcodeTimer.Dispose();
                    TRescanBarcodeTimer = null;
                }

                //inventory tags broath over
                if (STimerInventory != null) STimerInventory.Stop();
                // A live InventoryTimer means inventory was running: it is disposed and one final
                // snapshot is bound, so tags that arrived after the last 200 ms tick still appear.
                if (InventoryTimer != null)
                {
                    //copy array
                    ObservableCollection<Tag> tl;
                    lock (TagList) tl = new ObservableCollection<Tag>(TagList);

                    InventoryTimer?.Dispose();
                    InventoryTimer = null;

                    //read tag data
                    dgTags.ItemsSource = null;
                    dgTags.ItemsSource = tl;
                    lblTagCount.Content = tl.Count;
                    lblReadCount.Content = tl.Count > 0 ? tl[0].TotalCount : 0;
                }

            }));
        }

        /// <summary>
        /// Stores the pending barcode timeout unconditionally; SetBarcodeTimeout only assigns it
        /// after validation passes.
        /// </summary>
        private void ReceivedSetBarcodeTimeoutResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Barcode Timeout succeed.");
                #region
                Properties.Settings.Default.BarcodeTimeout = SetBarcodeTimeoutValue;
                Properties.Settings.Default.Save();
                #endregion
            }));
        }

        private void ReceivedSetAutoOffTimeResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Auto Off Time succeed.");
                #region
                Properties.Settings.Default.AutoOffTime = SetAutoOffTimeValue;
                Properties.Settings.Default.Save();
                #endregion
            }));
        }

        private void ReceivedSetAutoOffSleepResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Sleep Time succeed.");
                #region
                Properties.Settings.Default.SleepTime = SetSleepTimeValue;
                Properties.Settings.Default.Save();
                #endregion
            }));
        }

        private void ReceivedSetIdleTimeResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Idle Time succeed.");
                #region
                Properties.Settings.Default.IdleTime = SetIdleTimeValue;
                Properties.Settings.Default.Save();
                #endregion
            }));
        }

        private void ReceivedSetBuzzerResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Buzzer succeed.");
                #region
                Properties.Settings.Default.Buzzer = SetBuzzerValue;
                Properties.Settings.Default.Save();
                #endregion
            }));
        }

        /// <summary>
        /// A "0" automatic flag means assigned channels, saved as LBTChannel; "1" means automatic,
        /// so the channel ticks are cleared. Nothing is saved when no frequency choice was pending.
        /// </summary>
        private void ReceivedSetFrequencyResult()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Set Frequency succeed.");
                #region
                if (SetFrequencyAutomaticValue != null)
                {
                    Properties.Settings.Default.FrequencyAutomatic = SetFrequencyAutomaticValue;

                    if (SetFrequencyAutomaticValue == "0")
                    {
                        Properties.Settings.Default.LBTChannel = SetFrequencyAssignedValue;
                    }
                    else
                    {
                        ClearLBTChannels();
                    }

                    Properties.Settings.Default.Save();
                }
                #endregion
            }));
        }

        /// <summary>
        /// GetOption runs first on the calling thread, with about 1.3 s of pauses, before the
        /// success message is queued.
        /// </summary>
        private void ReceivedRestoreFactorySettings()
        {
            GetOption();

            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowMessage("Restore Factory Settings succeed.");

                #region Restore link profile and battery time
                // The app-side defaults are written again without Save; ShutdownStarted or a later
                // save persists them.
                Properties.Settings.Default.DefaultLinkProfile = _defaultLinkProfile.ToString();
                Properties.Settings.Default.BatteryInterval = _batteryInterval.ToString();
                #endregion
            }));
        }

        /// <summary>
        /// Channel indexes the reader reported as selected; kept so ReceivedFrequencyList can tick
        /// them whichever of the two replies comes first.
        /// </summary>
        private int[] _receivedFrequencyArr = new int[] { };

        private void ReceivedFrequency(string frequency)
        {
            // Each non-'0' character c becomes channel index c - '1'. Example: "1300" gives [0,
            // 2]. A string with only zeros, or an empty one, gives no indexes and means automatic
            // frequency.
            int[] frequencyArr = frequency.Where(c => c != '0').Select(c => c - '1').ToArray();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //auto 
                if (frequencyArr.Length == 0)
                {
                    cbFrequencyAuto.IsChecked = true;
                    lblLBTChannel.Visibility = Visibility.Hidden;
                    lvBTChannel.Visibility = Visibility.Hidden;
                }
                else
                {
                    _receivedFrequencyArr = frequencyArr;

                    // The channel list may not have arrived yet; in that case only the indexes are
                    // kept, and ReceivedFrequencyList builds the ticked list later.
                    if (freqArr != null && freqArr.Length > 0)
                    {
                        lblLBTChannel.Visibility = Visibility.Visible;
                        lvBTChannel.Visibility = Visibility.Visible;

                        KVFrequencyList = new List<Bind>();
                        bool checkedFlag = false;
                        for (int i = 0; i < freqArr.Length; i++)
                        {
                            if (Array.IndexOf(_receivedFrequencyArr, i) >= 0) checkedFlag = true; else checkedFlag = false;
                            KVFrequencyList.Add(new Bind { Id = i, Value = freqArr[i], isChecked = checkedFlag });
                        }

                        lvBTChannel.ItemsSource = KVFrequencyList;
                    }
                }

                // Records in settings whether the checkbox shows automatic mode.
                Properties.Settings.Default.FrequencyAutomatic = (cbFrequencyAuto.IsChecked == true) ? "1" : "0";
            }));
        }

        /// <summary>
        /// Builds the channel list from the names and ticks any channel already reported by
        /// ReceivedFrequency, so reply order does not matter.
        /// </summary>
        private void ReceivedFrequencyList(string[] arr)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                freqArr = arr;
                //Check frequency items
                KVFrequencyList = new List<Bind>();
                bool checkedFlag = false;
                for (int i = 0; i < arr.Length; i++)
                {
                    if (_receivedFrequencyArr.Length > 0 && Array.IndexOf(_receivedFrequencyArr, i) >= 0) checkedFlag = true; else checkedFlag = false;
                    KVFrequencyList.Add(new Bind { Id = i, Value = arr[i], isChecked = checkedFlag });
                }

                lvBTChannel.ItemsSource = KVFrequencyList;
            }));
        }

        /// <summary>
        /// A positive timeout is shown, and a saved numeric timeout that differs is pushed back to
        /// the reader. A zero or negative value is replaced with 4, the lowest accepted by
        /// SetBarcodeTimeout, and read again after 100 ms, which calls this handler with the new
        /// value.
        /// </summary>
        private void ReceivedBarcodeTimeout(int barcodeTimeout)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (barcodeTimeout > 0)
                {
                    txtBarcodeTimeout.Text = barcodeTimeout.ToString();
                    #region read from file
                    string barcodeTimeoutConfig = Properties.Settings.Default.BarcodeTimeout;
                    if (!String.IsNullOrEmpty(barcodeTimeoutConfig) && int.TryParse(barcodeTimeoutConfig, out int timeout))
                        if (barcodeTimeout.ToString() != barcodeTimeoutConfig)
                            SetBarcodeTimeout(barcodeTimeoutConfig);
                    #endregion

                }
                else
                {
                    SetBarcodeTimeout("4");

                    Thread.Sleep(100);
                    Device.GetBarcodeScanTime();
                }
            }));

        }

        // Baud Rate List
        private void ReceivedBaudRateList(string[] list)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                cmbOptionBaudRate.ItemsSource = list;
            }));
        }

        /// <summary>
        /// The reply is an index into the baud rate list; it is stored in settings but not saved
        /// here.
        /// </summary>
        private void ReceivedBaudRate(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbOptionBaudRate.SelectedIndex = data;

                Properties.Settings.Default.BaudRate = data.ToString();
            }));
        }

        /// <summary>
        /// Shown through the combo text and stored in settings without saving.
        /// </summary>
        private void ReceivedLinkProfile(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbLinkProfile.Text = data.ToString();

                Properties.Settings.Default.LinkProfile = data.ToString();
            }));
        }

        /// <summary>
        /// The handshake part runs on a worker task: for Bluetooth it stores the level and releases
        /// DeviceIsConnected's wait. The UI part picks one of five images; any value outside the
        /// four level constants shows the empty battery.
        /// </summary>
        private void ReceivedBattery(int battery)
        {

            Task.Run(() =>
            {
                if (_connectTypes == ConnectTypes.Bluetooth)
                {
                    rcvBattery = battery;
                    resetEvent.Set();
                }
            });

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage($"battery:{battery}");
                if (battery == (int)(Types.Battery.Level1))
                {
                    imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery1.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == (int)(Types.Battery.Level2))
                {
                    imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery2.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == (int)(Types.Battery.Level3))
                {
                    imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery3.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == (int)(Types.Battery.Level4))
                {
                    imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery4.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery0.png", UriKind.RelativeOrAbsolute));
                }

            }));
        }

        /// <summary>
        /// The buzzer status index selects the combo entry built from the BuzzerStatus enum.
        /// </summary>
        private void ReceivedBuzzer(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbBuzzer.SelectedIndex = data;
            }));
        }

        /// <summary>
        /// Sleep time and auto-off time are shown and stored in settings, but not saved here.
        /// </summary>
        private void ReceivedAutoOffSleep(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtSleepTime.Text = data.ToString();

                Properties.Settings.Default.SleepTime = data.ToString();
            }));
        }

        private void ReceivedAutoOffTime(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtAutoOffTime.Text = data.ToString();

                Properties.Settings.Default.AutoOffTime = data.ToString();
            }));
        }

        /// <summary>
        /// The Q value is used as the combo index, and the max and min Q handlers below do the
        /// same.
        /// </summary>
        private void ReceivedQValue(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbQValue.SelectedIndex = data;

                Properties.Settings.Default.QValue = data.ToString();
            }));
        }

        private void ReceivedQMaxValue(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbMaxQ.SelectedIndex = data;
            }));
        }

        private void ReceivedQMinValue(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                cmbMinQ.SelectedIndex = data;
            }));
        }

        private void ReceivedIdleTime(int data)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtIdle.Text = data.ToString();

                Properties.Settings.Default.IdleTime = data.ToString();
            }));
        }

        private void ReceivedHardVersion(string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblHardVer.Content = data;
            }));
        }

        #region Receive Firmware Version
        private void ReceivedFirmwareVersion(string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblFirmwareVer.Content = data;
            }));
        }
        #endregion

        #region ReceivedRegionCountry
        /// <summary>
        /// The frequency controls are shown only when the region text contains "japan", ignoring
        /// case; later frequency replies can still change the channel list visibility.
        /// </summary>
        private void ReceivedRegionCountry(string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblRegionCoutry.Content = data;
                lblFrequencyAutoTitle.Visibility = 
                lblLBTChannel.Visibility =
                lvBTChannel.Visibility = 
                cbFrequencyAuto.Visibility = (data.ToLower().IndexOf("japan") >= 0) ? Visibility.Visible : Visibility.Hidden;
            }));
        }
        #endregion

        #region ReceivedSerialNumber
        private void ReceivedSerialNumber(string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblSN.Content = data;
            }));
        }
        #endregion

        #region  ReceivedRFIDModuleVersion
        private void ReceivedRFIDModuleVersion(string data)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblUhfHf.Content = data;
            }));
        }
        #endregion

        #endregion

        #endregion
        #region GET BARCODE SCAN OR RFID SETTINGS
        /// <summary>
        /// Queries device identity one item at a time with 100 ms gaps; each reply fills its label
        /// through its handler. Callers run it in a task so the pauses do not block the UI.
        /// </summary>
        private void GetInformations()
        {
            Device.GetFirmwareVersion();

            Thread.Sleep(100);
            Device.GetHardVersion();

            Thread.Sleep(100);
            Device.GetRegionCountry();
            Thread.Sleep(100);

            Device.GetSerialNumber();
            Thread.Sleep(100);

            Device.GetUhfHfVersion();
        }

        /// <summary>
        /// Queries every option setting with pauses that add up to about 1.3 s, so it runs off the
        /// UI thread and reaches controls only through BeginInvoke. The frequency list is requested
        /// before the selected frequency, though ReceivedFrequency and ReceivedFrequencyList accept
        /// either order.
        /// </summary>
        private void GetOption()
        {
            Thread.Sleep(100);
            Device.GetBuzzer();

            Thread.Sleep(200);
            Device.GetIdleTime();

            Thread.Sleep(100);
            Device.GetAutoOffSleep();

            Thread.Sleep(100);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The battery interval is an app-side setting, so it comes from settings rather
                // than from the reader.
                txtBatteryInterval.Text = Properties.Settings.Default.BatteryInterval;
            }));

            Device.GetAutoOffTime();

            Thread.Sleep(100);
            Device.GetQValue();

            Thread.Sleep(100);
            Device.GetQMaxValue();

            Thread.Sleep(100);
            Device.GetQMinValue();

            Thread.Sleep(100);
            Device.GetLinkProfile();
            Thread.Sleep(100);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int linkProfileIndex = -1;
                // A missing or invalid default profile leaves index 0 selected, since TryParse
                // outputs 0 on failure.
                int.TryParse(Properties.Settings.Default.DefaultLinkProfile, out linkProfileIndex);
                cmbDefaultLinkProfile.SelectedIndex = linkProfileIndex;
            }));

            Device.GetBaudRate();

            Thread.Sleep(100);
            Device.GetFrequencyList();

            Thread.Sleep(100);
            Device.GetFrequency();

            Thread.Sleep(100);
            Device.GetBarcodeScanTime();
        }
        #endregion

        #region click event
        #region inventory tabitem mouse click
        /// <summary>
        /// Reloads inventory settings in a task because GetRFIDSettings spends about 1.4 s in
        /// pauses, then shows or hides the PC column from its checkbox.
        /// </summary>
        private void tabInventory_Clicked(object sender, RoutedEventArgs e)
        {
            if (connectStatus == ConnectStatus.Connected)
            {
                Task.Run(() =>
                {
                    GetRFIDSettings();
                });

                if (cbDisplayPC.IsChecked == true)
                    dgTags.Columns[3].Visibility = Visibility.Visible;
                else
                    dgTags.Columns[3].Visibility = Visibility.Hidden;

            }
        }
        #endregion

        #region information tabitem mouse click
        /// <summary>
        /// Clears and reloads the information labels in the background when the tab is clicked
        /// while connected.
        /// </summary>
        private void tabItemInfo_Clicked(object sender, RoutedEventArgs e)
        {
            if (connectStatus == ConnectStatus.Connected)
            {
                ClearInformation();
                Task.Run(() =>
                {
                    //Get barcode scan module version which is building in the reader,firmware version and so on.
                    GetInformations();
                });
            }
        }
        #endregion

        #region mask tabitem mouse click
        /// <summary>
        /// Asking for the mask fills the mask controls through ReceivedEPCMaskData.
        /// </summary>
        private void tabItemMask_Clicked(object sender, RoutedEventArgs e)
        {
            if (connectStatus == ConnectStatus.Connected)
            {
                Device.GetEPCMaskData();
            }
        }
        #endregion

        #region parameter tabitem mouse click
        /// <summary>
        /// The channel list is hidden while automatic frequency is ticked and shown otherwise.
        /// </summary>
        private void cbFrequencyAuto_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            lblLBTChannel.Visibility = c.IsChecked == true ? Visibility.Hidden : Visibility.Visible;
            lvBTChannel.Visibility = c.IsChecked == true ? Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Clears the option fields, then reloads them from the reader in the background.
        /// </summary>
        private void tabItemOption_Clicked(object sender, RoutedEventArgs e)
        {
            if (connectStatus == ConnectStatus.Connected)
            {
                ClearOption();
                Task.Run(() =>
                {
                    //Get parameter option
                    GetOption();
                });

            }
        }
        #endregion

        #region click button to save mask value
        /// <summary>
        /// Filter EPC data which match the criteria.
        /// When the MaskLength value is 0,no filtering is performed.
        /// MaskLength is matching the length of the character.
        ///  
        /// 0000H commonly used to specify an offset of zero in the TagMask. 
        ///     After an active reader has singulated a tag, 
        ///     it might access the EPC bank of that tag using an offset of zero bits, length of 512 bits, and specifying any MaskAction.
        ///      
        /// Only support the EPC bank.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaskSave_Click(object sender, RoutedEventArgs e)
        {
            // Checks that the mask text and length agree in words: 4 hex characters and 16 bits
            // each make one word. Example: "30001234" has 8 characters, 2 words, so it needs a
            // length of 32 bits.
            if (txtMaskData.Text == "")
            {
                ShowMessage("Mask data can not be null.");
            }
            else if (txtMaskData.Text.Length / 4 != Convert.ToInt32(cmbMaskLength.SelectedValue) / 16)
            {
                ShowMessage("Mask length is not valid.");
            }
            else
            {
                // The old mask is cleared first and, after a 50 ms pause on the UI thread, the new
                // one is set; the pending values are stored for ReceivedSetEPCMaskResult to save.
                Device.ClearEPCMaskData();
                Thread.Sleep(50);
                SetMaskOffsetValue = Convert.ToInt32(cmbMaskOffset.SelectedValue);
                SetMaskDataValue = txtMaskData.Text.Trim();
                SetMaskLengthValue = Convert.ToInt32(cmbMaskLength.SelectedValue);
                Device.SetEPCMaskData(SetMaskOffsetValue, SetMaskDataValue, SetMaskLengthValue);
            }
        }
        #endregion

        #region Clean the setting mask
        private void btnMaskClear_Click(object sender, RoutedEventArgs e)
        {
            Device.ClearEPCMaskData();
        }
        #endregion  

        #region Connect bluetooth serial port deleggate
        /// <summary>
        /// A manual COM connect stops Bluetooth auto-connect and re-enables the Bluetooth controls.
        /// Device.Connect returning 0 means success; the baud rate is parsed from the combo's
        /// display text.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectBTDeviceTimer.Enabled)
            {
                ConnectBTDeviceTimer.Stop();
                btnSearch.IsEnabled = btnBTConnect.IsEnabled = true;
            }

            if (cmbPorts.SelectedIndex < 0 || cmbBaundrate.SelectedIndex < 0)
            {
                ShowMessage("Connect parameters can not be null.");
            }
            else
            {
                uint result = Device.Connect(cmbPorts.Text, Convert.ToInt32(cmbBaundrate.Text));
                if (result == 0)
                {
                    _connectTypes = ConnectTypes.COM;
                    ShowMessage("Connect succeed.");
                    WhenConnected();
                }
                else
                {
                    ShowMessage("Connect Failed.");
                }
            }
        }

        /// <summary>
        /// Completes a connection for both transports; connResult false comes only from
        /// DeviceIsConnected and just re-enables the Bluetooth controls.
        /// </summary>
        private void WhenConnected(bool connResult = true)
        {
            if (connResult)
            {
                connectStatus = ConnectStatus.Connected;

                ShowMessage("Connect succeed.");

                if (_connectTypes == ConnectTypes.COM)
                {
                    // A COM session forgets the saved Bluetooth device and stops auto-connect, so
                    // the next startup does not try Bluetooth; a Bluetooth session saves its
                    // device instead.
                    Properties.Settings.Default.BluetoothDevice = null;
                    ConnectBTDeviceTimer.Stop();
                }
                else
                    Properties.Settings.Default.BluetoothDevice = currentBluetoothDevice;

                // Battery polling starts only for a positive interval; GetBatteryTimer exists
                // after SetBatteryInterverTimer, so Start is safe here.
                if (SettingBatteryInterval > 0)
                {
                    SetBatteryInterverTimer(SettingBatteryInterval);
                    GetBatteryTimer.Start();
                }

                ClearInformation();
                ClearOption();

                EnableControllers();

                Task.Run(() =>
                {
                    // The power range is fetched first so the power combos have items before
                    // GetRFIDSettings asks for the current power, which ReceivedPowerGain looks up
                    // by text. The baud list likewise comes before GetOption asks for the baud
                    // index.
                    Device.GetPowerRange();
                    Thread.Sleep(100);

                    Device.GetBaudRateList();

                    // Continuous inventory mode is forced before the settings are read back, so
                    // the checkbox shows the forced mode.
                    SetRFIDSetting();
                    Thread.Sleep(100);

                    GetRFIDSettings();
                    Thread.Sleep(100);

                    Device.GetBattery();
                    Thread.Sleep(100);

                    GetInformations();
                    Thread.Sleep(100);

                    GetOption();
                });
            }
            else
            {
                btnSearch.IsEnabled = btnBTConnect.IsEnabled = true;
                ShowMessage("Connect failed.");
            }
        }
        #endregion
        #region Init Mask
        /// <summary>
        /// Clears the reader's mask and re-applies the saved one only when offset, data and length
        /// are all present, parse, and agree in words as in btnMaskSave_Click.
        /// </summary>
        private void InitMask()
        {
            Device.ClearEPCMaskData();
            string maskOffset = Properties.Settings.Default.MaskOffset;
            string maskData = Properties.Settings.Default.MaskData;
            string maskLength = Properties.Settings.Default.MaskLength;

            if (!String.IsNullOrEmpty(maskOffset) && !String.IsNullOrEmpty(maskData) && !String.IsNullOrEmpty(maskLength))
            {
                if (int.TryParse(maskOffset, out int maskOffsetVal) && int.TryParse(maskLength, out int maskLengthVal))
                {
                    if (maskData.Length / 4 == maskLengthVal / 16)
                    {
                        Thread.Sleep(100);
                        Device.SetEPCMaskData(maskOffsetVal, maskData, maskLengthVal);
                    }
                }
            }
        }
        #endregion
        #region Get RFID Settings
        /// <summary>
        /// Reads the inventory settings with 200 ms gaps, seven pauses in all, about 1.4 s; callers
        /// run it off the UI thread.
        /// </summary>
        private void GetRFIDSettings()
        {
            Thread.Sleep(200);
            Device.GetPower();

            Thread.Sleep(200);
            Device.GetSession();

            Thread.Sleep(200);
            Device.GetSessionFlag();

            Thread.Sleep(200);
            Device.GetOperationTime();

            Thread.Sleep(200);
            Device.GetInventoryMode();

            Thread.Sleep(200);
            Device.GetRssiOnOff();
            Thread.Sleep(200);
        }
        #endregion
        #region Set Default RFID Setting
        /// <summary>
        /// The only default pushed on connect is continuous inventory mode.
        /// </summary>
        private void SetRFIDSetting()
        {
            Device.SetInventoryMode(Types.InventoryMode.Continue);
        }
        #endregion

        #region click event disconnect button to close serial port
        /// <summary>
        /// COM disconnect: stops inventory and LED mode when the inventory tab is selected, or
        /// scanning when the barcode tab is, then disconnects; 0 means success.
        /// </summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbRight.SelectedIndex == 0)
                {
                    if (btnInventory.Content.ToString() == "Stop") btnStartInventory_Click(null, null);
                    if (btnLED.Content.ToString() == "LED OFF") btnLED_Click(null, null);
                }

                if (tbRight.SelectedIndex == 1 && btnScanBarcode.Content.ToString() == "Stop Scan") btnScanBarcode_Click(null, null);

                uint result = Device.Disconnect();
                if (result == 0)
                {
                    WhenDisconnected();
                }
                else
                {
                    ShowMessage("Disconnect failed.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("btnDisconnect_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets the session state for both transports. Unless the user pressed the Bluetooth
        /// disconnect, auto-connect restarts; after a COM session the saved device is already null,
        /// so the first tick stops the timer again.
        /// </summary>
        private void WhenDisconnected()
        {
            ShowMessage("Disconnect succeed.");

            lblWarning.Visibility = Visibility.Hidden;

            imgBattery.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Resources/battery0.png", UriKind.RelativeOrAbsolute));

            connectStatus = AsReaderP252B.ConnectStatus.Disconnected;
            _connectTypes = ConnectTypes.None;
            EnableControllers();
            if (GetBatteryTimer != null)
                GetBatteryTimer.Stop();
            // The flag is consumed here: a user Bluetooth disconnect forgets the device and keeps
            // auto-connect off.
            if (!_isBTDisConnClick)
                ConnectBTDeviceTimer.Start();
            else
            {
                ConnectBTDeviceTimer.Stop();
                Properties.Settings.Default.BluetoothDevice = null;
                _isBTDisConnClick = false;
            }

            lblWorkTemperature.Content = "- ℃";
        }
        #endregion

        #region start barcode scan
        /// <summary>
        /// Start picks the decoding encoding and either scans once (rescan index 0) or starts
        /// repeated scanning. Stop disposes the rescan timer before sending Stop, so no scan
        /// command follows the stop.
        /// </summary>
        private void btnScanBarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btnScanBarcode.Content.ToString() == "Start Scan")
                {
                    //Get encoding.
                    encoding = rbASCII.IsChecked == true ? System.Text.Encoding.ASCII
                        : rbUTF8.IsChecked == true ? System.Text.Encoding.UTF8
                        : System.Text.Encoding.GetEncoding("Shift-JIS");

                    btnScanBarcode.Content = "Stop Scan";

                    //Disposable.
                    if (cmbRescanTime.SelectedIndex == 0) Device.StartBarcodeScan();
                    else RescanBarcode();
                }
                else
                {
                    if (TRescanBarcodeTimer != null)
                    {
                        TRescanBarcodeTimer.Dispose();
                        TRescanBarcodeTimer = null;
                    }
                    Device.Stop();

                    btnScanBarcode.Content = "Start Scan";
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Scan Barcode: " + ex.Message);
            }
        }
        private void RescanTimeDo(Object obj)
        {
            Device.StartBarcodeScan();
        }
        /// <summary>
        /// dueTime 0 sends the first scan at once, and the period is parsed from the chosen entry;
        /// for example "1500 ms" gives 1500. The callback runs on a pool thread, and a parse
        /// failure is logged instead of starting.
        /// </summary>
        private void RescanBarcode()
        {
            try
            {
                TRescanBarcodeTimer = new System.Threading.Timer(new TimerCallback(RescanTimeDo), null, 0, int.Parse(cmbRescanTime.Text.Replace(" ms", "")));
            }
            catch (Exception ex)
            {
                ShowMessage("RescanBarcode:" + ex.Message);
            }
        }
        #endregion

        #region click event to restore factory settings is success
        /// <summary>
        /// Clears the option fields, resets the app-side battery and link-profile defaults, then
        /// asks the reader to restore; ReceivedRestoreFactorySettings reloads the options.
        /// </summary>
        private void btnRestoreFactorySettings_Click(object sender, RoutedEventArgs e)
        {
            ClearOption();

            #region Restore link profile and battery time
            Properties.Settings.Default.DefaultLinkProfile = _defaultLinkProfile.ToString();
            Properties.Settings.Default.BatteryInterval = _batteryInterval.ToString();
            #endregion

            Device.RestoreFactorySettings();
        }
        #endregion
        /// <summary>
        /// set option value method
        /// </summary>
        #region analytical parameter method
        private bool IsNumeric(string data, int? min, int? max, string name)
        {
            Regex r = new Regex(@"^[0-9]+$");

            if (!r.IsMatch(data))
            {
                ShowMessage(name + ": Please enter a numeric value.");
                return false;
            }
            else
            {
                int dataInt = int.Parse(data);
                if (max.HasValue && min.HasValue && (dataInt > max || dataInt < min))
                {
                    ShowMessage($"{name}: Value out of range({min}~{max}).");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        #endregion

        #region System option
        /// <summary>
        /// Invoke runs the body on the UI thread because btnOptionSave_Click calls this from a task
        /// and the combo is a control; the selected index is cast to BuzzerStatus.
        /// </summary>
        private void SetBuzzer()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Buzzer";
                if (cmbBuzzer.SelectedIndex >= 0)
                {
                    SetBuzzerValue = cmbBuzzer.SelectedIndex.ToString();

                    Device.SetBuzzer((Types.BuzzerStatus)cmbBuzzer.SelectedIndex);
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }

        private void SetIdleTime(string txtIdle)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Idle Time";
                // Idle time must fit 0 to 65535; IsNumeric logs its own errors, so only the empty
                // case is reported here.
                if (txtIdle != "" && IsNumeric(txtIdle, 0, ushort.MaxValue, name))
                {
                    Device.SetIdleTime(txtIdle);
                    SetIdleTimeValue = txtIdle;
                }
                else
                {
                    if (txtIdle == "") ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }

        private void SetSleepTime(string txtSleepTime)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Sleep Time";
                // Sleep time accepts 0 to 1800.
                if (txtSleepTime != "" && IsNumeric(txtSleepTime, 0, 1800, name))
                {
                    Device.SetAutoOffSleep(txtSleepTime);
                    SetSleepTimeValue = txtSleepTime;
                }
                else
                {
                    if (txtSleepTime == "") ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }

        private void SetAutoOffTime(string txtAutoOffTime)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Auto Off Time";
                // Auto-off time accepts 0 to 1800, and the pending value is stored before the
                // command is sent.
                if (txtAutoOffTime != "" && IsNumeric(txtAutoOffTime, 0, 1800, name))
                {
                    SetAutoOffTimeValue = txtAutoOffTime;
                    Device.SetAutoOffTime(txtAutoOffTime);
                }
                else
                {
                    if (txtAutoOffTime == "") ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }

        private void SetQValue(string QValue)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "QValue";
                int iQValue = -1;
                // The value is a combo index string; "-1", meaning nothing selected, fails the
                // non-negative check and is logged as a parameter error.
                if (string.IsNullOrEmpty(QValue))
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
                else if (int.TryParse(QValue, out iQValue) && iQValue >= 0)
                {
                    Device.SetQValue(QValue);
                    SetQValueValue = QValue;
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter error.(value=" + QValue + ")");
                }
            }));
        }

        private void SetLinkProfile(string linkProfile)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Link Profile";
                int iLinkProfile = -1;
                // Same index check as the Q value: empty is reported as null, a negative or
                // non-numeric value as a parameter error.
                if (string.IsNullOrEmpty(linkProfile))
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
                else if (int.TryParse(linkProfile, out iLinkProfile) && iLinkProfile >= 0)
                {
                    Device.SetLinkProfile(linkProfile);
                    SetLinkProfileValue = linkProfile;
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter error.(value=" + linkProfile + ")");
                }
            }));
        }

        private void SetBarcodeTimeout(string txtBarcodeTimeout)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Barcode Timeout";

                if (txtBarcodeTimeout != "")
                {
                    // Barcode timeout must be 4 to 300; this is also the fallback path
                    // ReceivedBarcodeTimeout uses with "4".
                    if (IsNumeric(txtBarcodeTimeout, 4, 300, name))
                    {
                        Device.SetBarcodeTimeout(txtBarcodeTimeout);
                        SetBarcodeTimeoutValue = txtBarcodeTimeout;
                    }
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }
        #endregion

        #region RFID Option
        /// <summary>
        /// Sends the ticked channels; with none ticked it only logs a prompt and sends nothing.
        /// </summary>
        private void SetFrequencyAssigned()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                int[] chanels = GetLBTChannels();
                if (chanels.Length == 0)
                    ShowMessage("Please select the LBT Channel");
                else
                    Device.SetFrequencyAssigned(chanels);
            }));
        }

        // select channel  
        private int[] GetLBTChannels()
        {
            List<int> selChannel = new List<int> { };
            // Collects the Id of every ticked Bind; the Ids are indexes into freqArr.
            foreach (Bind b in lvBTChannel.Items)
            {
                if (b.isChecked)
                {
                    selChannel.Add((byte)(b.Id));
                }
            }
            return selChannel.ToArray();
        }

        /// <summary>
        /// Rebuilds the channel list from freqArr with every tick cleared; resetting ItemsSource to
        /// null first forces the list view to redraw.
        /// </summary>
        private void ClearLBTChannels()
        {
            KVFrequencyList = new List<Bind>();
            for (int i = 0; i < freqArr.Length; i++)
            {
                KVFrequencyList.Add(new Bind { Id = i, Value = freqArr[i], isChecked = false });
            }
            lvBTChannel.ItemsSource = null;
            lvBTChannel.ItemsSource = KVFrequencyList;
        }

        /// <summary>
        /// Sends the baud rate index; the pending value used by ReceivedSetBaudRateResult comes
        /// from btnOptionSave_Click.
        /// </summary>
        private void SetBaudRate(string baudRateIndex)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Baud Rate";
                int iBaudRate = -1;
                if (string.IsNullOrEmpty(baudRateIndex))
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
                else if (int.TryParse(baudRateIndex, out iBaudRate) && iBaudRate >= 0)
                {
                    Device.SetBaudRate(iBaudRate);
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter error.(value=" + baudRateIndex + ")");
                }
            }));
        }

        private void SetPowerGain(string powerGainArgs)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Power Gain";
                double value = 0;
                // Power is entered in dB and sent in tenths; for example "25.0" becomes 250.
                // Negative values are rejected, and the cast drops any further digits, so "25.05"
                // also sends 250.
                if (double.TryParse(powerGainArgs, out value))
                {
                    if (value >= 0)
                    {
                        Device.SetPowerGain((int)(value * 10));
                        SetPowerGainValue = powerGainArgs;
                    }
                    else
                    {
                        ShowMessage("Set " + name + ": Parameter value error.(value=" + powerGainArgs + ")");
                    }
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter convert to double error.(value=" + powerGainArgs + ")");
                }
            }));
        }

        private void SetSession(string session)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Session";
                int iSession = -1;
                // Sessions must parse and be non-negative, so the "-1" of an empty selection is
                // rejected with a message.
                if (int.TryParse(session, out iSession))
                {
                    if (iSession >= 0)
                    {
                        Device.SetSession(iSession);
                        SetSessionValue = iSession.ToString();
                    }
                    else
                    {
                        ShowMessage("Set " + name + ": Parameter value error.(value=" + session + ")");
                    }
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter convert to int error.(value=" + session + ")");
                }
            }));
        }

        private void SetSessionFlag(string sessionFlag)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Session Flag";
                int iSessionFlag = -1;
                if (int.TryParse(sessionFlag, out iSessionFlag))
                {
                    if (iSessionFlag >= 0)
                    {
                        Device.SetSessionFlag(iSessionFlag);
                        SetSessionFlagValue = iSessionFlag.ToString();
                    }
                    else
                    {
                        ShowMessage("Set " + name + ": Parameter value error.(value=" + sessionFlag + ")");
                    }
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter convert to int error.(value=" + sessionFlag + ")");
                }
            }));
        }

        private void SetOperationTime(string value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Operation Time";
                // Operation time accepts 0 to 1800; an empty or invalid value logs the null
                // message.
                if (!String.IsNullOrEmpty(value) && IsNumeric(value, 0, 1800, name))
                {
                    Device.SetOperationTime(value);
                    SetOperationTimeValue = value;
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter can not be null.");
                }
            }));
        }

        private void SetContinuousMode(string inventoryMode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Continuous Mode";
                // Only "0" and "1" are accepted, and they are cast directly to the InventoryMode
                // enum.
                if (inventoryMode == "0" || inventoryMode == "1")
                {
                    Types.InventoryMode mode = (Types.InventoryMode)(int.Parse(inventoryMode));
                    Device.SetInventoryMode(mode);
                    SetContinuousModeValue = inventoryMode;
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter error.(value=" + inventoryMode + ")");
                }
            }));
        }

        private void SetReportRssi(string reportRssi)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                string name = "Report Rssi";
                // Only "0" and "1" are accepted and cast to RssiOnOff.
                if (reportRssi == "0" || reportRssi == "1")
                {
                    Types.RssiOnOff rssiOnOofStatus = (Types.RssiOnOff)(int.Parse(reportRssi));
                    Device.SetRssiOnOff(rssiOnOofStatus);
                    SetReportRssiValue = reportRssi;
                }
                else
                {
                    ShowMessage("Set " + name + ": Parameter error.(value=" + reportRssi + ")");
                }
            }));
        }
        #endregion

        #region Clear barcode results
        /// <summary>
        /// Clears the barcode grid, the count and the log together, then empties the backing list.
        /// </summary>
        private void btnBarcodeScanClear_Click(object sender, RoutedEventArgs e)
        {
            lblBacodeCnt.Content = "";
            dgBarcodes.ItemsSource = null;
            dgBarcodes.Items.Clear();
            txtLog.Text = "";
            BarcodeList.Clear();
        }
        #endregion

        #region save option settings
        /// <summary>
        /// Copies control values into the pending fields on the UI thread, then sends them from a
        /// task with 50 ms gaps; each Set... call marshals back to the UI thread. The save button
        /// is re-enabled as soon as the synchronous part ends, before the task finishes.
        /// </summary>
        private void btnOptionSave_Click(object sender, RoutedEventArgs e)
        {
            btnOptionSave.IsEnabled = false;

            #region 数据初始化
            SetIdleTimeValue = txtIdle.Text;

            SetSleepTimeValue = txtSleepTime.Text;

            SetAutoOffTimeValue = txtAutoOffTime.Text;

            SetQValueValue = cmbQValue.SelectedIndex.ToString();

            SetBarcodeTimeoutValue = txtBarcodeTimeout.Text;

            SetLinkProfileValue = cmbLinkProfile.SelectedIndex.ToString();

            SetBaudRateValue = cmbOptionBaudRate.SelectedIndex.ToString();

            if (cbFrequencyAuto.IsChecked == true) SetFrequencyAutomaticValue = "1";
            else SetFrequencyAutomaticValue = "0";
            #endregion

            Task.Run(() =>
            {
                // Frequency goes first; the automatic flag was captured above because the task
                // reads fields, not controls.
                if (SetFrequencyAutomaticValue == "1")
                {
                    Device.SetFrequencyAutomatic();
                }
                else
                {
                    SetFrequencyAssigned();
                }

                Thread.Sleep(50);

                SetBuzzer();

                Thread.Sleep(50);

                SetIdleTime(SetIdleTimeValue);

                Thread.Sleep(50);

                SetSleepTime(SetSleepTimeValue);

                Thread.Sleep(50);

                SetAutoOffTime(SetAutoOffTimeValue);

                Thread.Sleep(50);

                SetQValue(SetQValueValue);

                Thread.Sleep(50);

                SetLinkProfile(SetLinkProfileValue);

                Thread.Sleep(50);

                SetBarcodeTimeout(SetBarcodeTimeoutValue);

                Thread.Sleep(50);

                SetBaudRate(SetBaudRateValue);

                Thread.Sleep(50);
            });

            // The default link profile is an app-side setting and is only stored locally.
            if (cmbDefaultLinkProfile.SelectedIndex >= 0)
                #region Default link profile
                Properties.Settings.Default.DefaultLinkProfile = cmbDefaultLinkProfile.SelectedIndex.ToString();
            #endregion

            #region Battery value
            int batteryInterval = -1;
            // The battery interval is stored only when it parses as a number.
            if (Int32.TryParse(txtBatteryInterval.Text, out batteryInterval))
                Properties.Settings.Default.BatteryInterval = txtBatteryInterval.Text;
            #endregion
            Properties.Settings.Default.Save();

            btnOptionSave.IsEnabled = true;

            // The interval is parsed again into the field: a positive value restarts polling at
            // the new period, anything else stops an existing timer.
            if (Int32.TryParse(txtBatteryInterval.Text, out SettingBatteryInterval) && SettingBatteryInterval > 0)
            {
                SetBatteryInterverTimer(SettingBatteryInterval);
                GetBatteryTimer.Start();
            }
            else if (GetBatteryTimer != null)
            {
                GetBatteryTimer.Stop();
            }
        }

        #endregion

        #region Inventory operation
        /// <summary>
        /// TimerCallback-shaped overload; it sends a barcode scan command rather than an inventory
        /// command.
        /// </summary>
        private void InventoryTimerDo(object obj)
        {
            Device.StartBarcodeScan();
        }

        /// <summary>
        /// Locks or unlocks the inventory settings as a group; they stay disabled from start until
        /// ReceivedStopResult or the stop click re-enables them.
        /// </summary>
        private void EnabledInventoryItems(bool isEnabled)
        {
            cmbPowerGain.IsEnabled = isEnabled;
            cmbIvtSession.IsEnabled = isEnabled;
            cmbSessionFlag.IsEnabled = isEnabled;
            txtOperationTime.IsEnabled = isEnabled;
            cbDisplayPC.IsEnabled = isEnabled;
            cbContinuousMode.IsEnabled = isEnabled;
            cbReportRssi.IsEnabled = isEnabled;
            rbEPC.IsEnabled = isEnabled;
            rbTemperature.IsEnabled = isEnabled;
            rbMoisture.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Start clears row checkmarks, starts the seconds timer and the 200 ms snapshot timer,
        /// then starts inventory in EPC, temperature or moisture mode from the radio buttons. Stop
        /// sends Stop and halts the seconds timer; the snapshot timer is disposed when
        /// ReceivedStopResult arrives.
        /// </summary>
        private void btnStartInventory_Click(object sender, RoutedEventArgs e)
        {
            if (btnInventory.Content.ToString() == "Start")
            {
                //clear TagList isCheck property 
                if (TagList != null && TagList.Count > 0)
                {
                    var checklines = TagList.Where(x => x.IsCheck == true);

                    foreach (Tag tag in checklines)
                    {
                        tag.IsCheck = false;
                    }

                }

                lblWarning.Visibility = Visibility.Hidden;
                //inventory timgin
                STimerInventory.Start();
                InventoryTimer = new System.Threading.Timer(new TimerCallback(ShowTags), null, 0, 200);

                //Start inventory operation
                if (rbEPC.IsChecked == true)
                {
                    Device.StartInventory();
                }
                else if (rbTemperature.IsChecked == true)
                {
                    Device.StartInventoryTemperature();
                }
                else
                {
                    Device.StartInventoryMoisture();
                }
                EnabledInventoryItems(false);
                btnInventory.Content = "Stop";

                // Starting inventory also resets the selection used by the LED data-grid loop and
                // the select-all checkbox.
                selectedTags.Clear();
                ckTagAll.IsChecked = false;

            }
            else
            {
                Device.Stop();
                STimerInventory.Stop();
                EnabledInventoryItems(true);
                btnInventory.Content = "Start";
            }
        }

        /// <summary>
        /// Clears the tag list under the lock and resets every counter and label, including the
        /// seconds and speed statistics.
        /// </summary>
        private void btnIvtClear_Click(object sender, RoutedEventArgs e)
        {
            lock (TagList)
            {
                TagList.Clear();
                dgTags.ItemsSource = null;
            }

            readTagCount = 0;
            readTagCountBK = 0;

            lblTagCount.Content = "0";
            lblReadCount.Content = "0";

            lblTime.Content = "0";
            lblSpeed.Content = "0";

            inventorySecondCount = 0;

            txtLog.Text = "";

            countArr = new int[5];
            arrTop = -1;
        }
        #endregion

        #region Firmware Update

        /// <summary>
        /// After the main firmware dialog closes, the COM disconnect path runs on the UI thread;
        /// the RFID module update closes without disconnecting.
        /// </summary>
        private void UpdateFirmwareWinClosed(UpdateFirmwareType updateFirmwareType)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (updateFirmwareType == UpdateFirmwareType.UpdateFirmware)
                        btnDisconnect_Click(null, null);
                }));
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateFirmwareWinClosed: " + e.Message);
            }
        }
        #endregion

        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            UpdateFirmwareCommon2(UpdateFirmwareType.UpdateFirmware, "Update Firmware");
        }

        private void btnRfidUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            UpdateFirmwareCommon2(UpdateFirmwareType.RFIDUpdateFirmware, "RFID Update Firmware");
        }

        /// <summary>
        /// Refuses to open while scanning or inventory is running; the button handlers use
        /// UpdateFirmwareCommon2, which applies the same checks.
        /// </summary>
        private void UpdateFirmwareCommon(UpdateFirmwareType updateFirmwareType, string title)
        {
            if (btnScanBarcode.Content.ToString() == "Stop Scan")
            {
                MessageBox.Show("Please stop scan barcodes.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (btnInventory.Content.ToString() == "Stop")
            {
                MessageBox.Show("Please stop inventory tags.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                updateFirmware = new UpdateFirmware(updateFirmwareType);
                updateFirmware.Owner = Application.Current.MainWindow;
                updateFirmware.Title = title;
                updateFirmware.winClose = new UpdateFirmware.WinClose(UpdateFirmwareWinClosed);
                updateFirmware.ShowDialog();
            }
        }

        private void UpdateFirmwareCommon2(UpdateFirmwareType updateFirmwareType, string title)
        {
            if (btnScanBarcode.Content.ToString() == "Stop Scan")
            {
                MessageBox.Show("Please stop scan barcodes.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (btnInventory.Content.ToString() == "Stop")
            {
                MessageBox.Show("Please stop inventory tags.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                updateFirmware2 = new UpdateFirmware2(updateFirmwareType);
                updateFirmware2.Owner = Application.Current.MainWindow;
                updateFirmware2.Title = title;
                updateFirmware2.winClose = new UpdateFirmware2.WinClose(UpdateFirmwareWinClosed);
                updateFirmware2.ShowDialog();
            }
        }


        #region Action button click
        /// <summary>
        /// The pending value is stored so ReceivedSetRssiOnOffResult can save it once the reader
        /// confirms.
        /// </summary>
        private void cbReportRssi_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                SetRssiValue = ((int)Types.RssiOnOff.On).ToString();
                Device.SetRssiOnOff(Types.RssiOnOff.On);
            }
            else
            {
                SetRssiValue = ((int)Types.RssiOnOff.Off).ToString();
                Device.SetRssiOnOff(Types.RssiOnOff.Off);
            }
        }

        /// <summary>
        /// Stores the pending mode for ReceivedSetInventoryModeResult before asking the reader to
        /// switch.
        /// </summary>
        private void cbContinuousMode_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
            {
                SetContinuousModeValue = ((int)Types.InventoryMode.Continue).ToString();
                Device.SetInventoryMode(Types.InventoryMode.Continue);
            }
            else
            {
                SetContinuousModeValue = ((int)Types.InventoryMode.Single).ToString();
                Device.SetInventoryMode(Types.InventoryMode.Single);
            }
        }

        /// <summary>
        /// Offset and length must parse and the length must be non-zero. The operation time is sent
        /// first with a 50 ms pause, and the memory bank defaults to Reserved when no other radio
        /// is set. A non-zero return fails at once; otherwise the caption stays "Stop" until a
        /// reply restores it.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            if (btnRead.Content.ToString() == "Read")
            {
                txtReadData.Text = "";
                txtReadMemory.Text = "";

                //validate
                if (txtReadOffset.Text == "" || txtReadLength.Text == ""
                    || !int.TryParse(txtReadOffset.Text.Trim(), out int offset) || !int.TryParse(txtReadLength.Text.Trim(), out int length)
                    || length == 0)
                {
                    ShowMessage("Read parameters error.");
                }
                else
                {
                    btnRead.Content = "Stop";
                    actionType = ActionType.Read;

                    Device.SetOperationTime(txtReadOperationTime.Text);
                    Thread.Sleep(50);

                    Types.DataArea area = rbReadEPC.IsChecked == true ? Types.DataArea.EPC
                        : rbReadTID.IsChecked == true ? Types.DataArea.TID
                        : rbReadUser.IsChecked == true ? Types.DataArea.User
                        : Types.DataArea.Reserved;

                    var result = Device.Read(area, offset, length, txtReadPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Read error");
                        btnRead.Content = "Read";
                    }
                }
            }
            else
            {
                btnRead.Content = "Read";
                Device.Stop();
            }
        }

        /// <summary>
        /// Resets the read tab to EPC, offset 2, length 2 and the all-zero password text.
        /// </summary>
        private void btnReadClear_Click(object sender, RoutedEventArgs e)
        {
            rbReadEPC.IsChecked = true;
            txtReadOffset.Text = "2";
            txtReadLength.Text = "2";
            txtReadPwd.Text = "00000000";
            txtReadData.Text = "";
            lblReadRssi.Content = "";
            lblReadPhase.Content = "";
            txtReadMemory.Text = "";
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (btnWrite.Content.ToString() == "Write")
            {
                // Write data must be whole 16-bit words, 4 hex characters each, and at most 32
                // words, 128 characters. Example: "1234ABCD" is 2 words.
                if (txtWriteData.Text.Length == 0 || txtWriteData.Text.Length % 4 != 0)
                {
                    ShowMessage("Write Data must be entered in WORD unit.(1WORD = 16-bit)");
                }
                else if (txtWriteData.Text.Length / 4 > 32)
                {
                    ShowMessage("Write Data cannot be exceed 32WORD.(1WORD = 16-bit)");
                }
                else if (txtWriteOffset.Text == "")
                {
                    ShowMessage("Offset can not be null.");
                }
                else
                {
                    if (!int.TryParse(txtWriteOffset.Text, out int offset))
                    {
                        ShowMessage("Offset error.");
                    }
                    else
                    {
                        actionType = ActionType.Write;
                        btnWrite.Content = "Stop";

                        // The operation time is sent first and the pauses total 150 ms before the
                        // write.
                        Device.SetOperationTime(txtWriteOperationTime.Text);
                        Thread.Sleep(100);

                        Types.DataArea area = rbWriteEPC.IsChecked == true ? Types.DataArea.EPC
                        : rbWriteTID.IsChecked == true ? Types.DataArea.TID
                        : rbWriteUser.IsChecked == true ? Types.DataArea.User
                        : Types.DataArea.Reserved;
                        Thread.Sleep(50);

                        var result = Device.Write(area, offset, txtWriteData.Text, txtWritePwd.Text);
                        if (result != 0)
                        {
                            ShowMessage("Write error");
                            btnWrite.Content = "Write";
                        }
                    }
                }
            }
            else
            {
                btnWrite.Content = "Write";
                Device.Stop();
            }
        }

        private void btnWriteClear_Click(object sender, RoutedEventArgs e)
        {
            rbWriteEPC.IsChecked = true;
            txtWriteOffset.Text = "2";
            txtWriteData.Text = "";
            txtWritePwd.Text = "00000000";
            txtWriteReadData.Text = "";
            lblWriteRssi.Content = "";
            lblWritePhase.Content = "";
        }

        private void ClearLockAndKillResult()
        {
            txtLockReadData.Text = "";
            lblLockRssi.Content = "";
            lblLockPhase.Content = "";
        }

        /// <summary>
        /// Clicking while the caption is "Stop" only restores the caption. Otherwise the password
        /// must not be empty, an empty operation time is sent as "0", and the five checkboxes
        /// choose which areas to lock.
        /// </summary>
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnLock.Content.ToString() == "Stop")
            {
                btnLock.Content = "Lock";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                }
                else
                {
                    btnLock.Content = "Stop";

                    Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text.Trim());
                    Thread.Sleep(50);
                    actionType = ActionType.Lock;
                    var result = Device.Lock(
                        cbLockKillPassword.IsChecked == true,
                        cbLockAccessPassword.IsChecked == true,
                        cbLockEPC.IsChecked == true,
                        cbLockTID.IsChecked == true,
                        cbLockUser.IsChecked == true,
                        txtLockPwd.Text);

                    if (result != 0)
                    {
                        ShowMessage("Lock error");
                        btnLock.Content = "Lock";
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as locking, using the same checkboxes and password with Device.UnLock.
        /// </summary>
        private void btnUnLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnUnLock.Content.ToString() == "Stop")
            {
                btnUnLock.Content = "Unlock";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                }
                else
                {
                    btnUnLock.Content = "Stop";

                    Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text);
                    Thread.Sleep(50);
                    actionType = ActionType.Unlock;
                    var result = Device.UnLock(
                        cbLockKillPassword.IsChecked == true,
                        cbLockAccessPassword.IsChecked == true,
                        cbLockEPC.IsChecked == true,
                        cbLockTID.IsChecked == true,
                        cbLockUser.IsChecked == true,
                        txtLockPwd.Text);

                    if (result != 0)
                    {
                        ShowMessage("Unlock error");
                        btnUnLock.Content = "Unlock";
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as locking with a 100 ms pause and Device.PermaLock; success is reported by
        /// ReceivedPermaLockResult.
        /// </summary>
        private void btnPermaLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnPermalock.Content.ToString() == "Stop")
            {
                btnPermalock.Content = "Permalock";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                }
                else
                {
                    btnPermalock.Content = "Stop";

                    Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text);
                    Thread.Sleep(100);
                    actionType = ActionType.Permalock;
                    var result = Device.PermaLock(
                        cbLockKillPassword.IsChecked == true,
                        cbLockAccessPassword.IsChecked == true,
                        cbLockEPC.IsChecked == true,
                        cbLockTID.IsChecked == true,
                        cbLockUser.IsChecked == true,
                        txtLockPwd.Text);

                    if (result != 0)
                    {
                        ShowMessage("Permalock error.");
                        btnPermalock.Content = "Permalock";
                    }
                }
            }
        }

        /// <summary>
        /// Kill needs only the password and sends no operation time first.
        /// </summary>
        private void btnKill_Click(object sender, RoutedEventArgs e)
        {
            if (btnKill.Content.ToString() == "Stop")
            {
                btnKill.Content = "Kill";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                }
                else
                {
                    btnKill.Content = "Stop";
                    actionType = ActionType.Kill;
                    var result = Device.Kill(txtLockPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Kill error.");
                        btnKill.Content = "Kill";
                    }
                }
            }
        }

        /// <summary>
        /// The new access password comes from its own box; the lock tab's password box supplies the
        /// second argument.
        /// </summary>
        private void btnSetAccessPwd_Click(object sender, RoutedEventArgs e)
        {
            if (btnSetAccessPwd.Content.ToString() == "Stop")
            {
                btnSetAccessPwd.Content = "Set Access Password";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtAccessPwd.Text.Trim() == "")
                {
                    ShowMessage("Access password can not be null.");
                }
                else
                {
                    actionType = ActionType.Set_Access_Password;
                    btnSetAccessPwd.Content = "Stop";
                    var result = Device.SetAccessPassword(txtAccessPwd.Text, txtLockPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Set Access Password error.");
                        btnSetAccessPwd.Content = "Set Access Password";
                    }
                }
            }
        }

        /// <summary>
        /// The new kill password comes from its own box, with the lock tab's password as the second
        /// argument.
        /// </summary>
        private void btnSetKillPwd_Click(object sender, RoutedEventArgs e)
        {
            if (btnSetKillPwd.Content.ToString() == "Stop")
            {
                btnSetKillPwd.Content = "Set Kill Password";
            }
            else
            {
                ClearLockAndKillResult();

                if (txtKillPwd.Text.Trim() == "")
                {
                    ShowMessage("Kill Password can not be null.");
                }
                else
                {
                    actionType = ActionType.Set_Kill_Password;
                    btnSetKillPwd.Content = "Stop";
                    var result = Device.SetKillPassword(txtKillPwd.Text, txtLockPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Set Kill Password error.");
                        btnSetKillPwd.Content = "Set Kill Password";
                    }
                }
            }
        }

        /// <summary>
        /// Resets the lock tab to no areas ticked and the all-zero password text.
        /// </summary>
        private void btnLockClear_Click(object sender, RoutedEventArgs e)
        {
            cbLockKillPassword.IsChecked = cbLockAccessPassword.IsChecked = cbLockEPC.IsChecked = cbLockTID.IsChecked = cbLockUser.IsChecked = false;
            txtLockPwd.Text = "00000000";
            txtAccessPwd.Text = "";
            txtKillPwd.Text = "";
            txtLockReadData.Text = "";
            lblLockRssi.Content = "";
            lblLockPhase.Content = "";
        }

        /// <summary>
        /// An emptied box becomes "0" before the value is sent, so leaving the field always sends a
        /// number.
        /// </summary>
        private void txtOperationTime_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox element = (TextBox)sender;
            if (element.Text == "") element.Text = "0";
            SetOperationTime(element.Text);
        }

        /// <summary>
        /// Sends a power change only after the user opened the drop-down and picked a value other
        /// than the one the reader reported; " dB" is stripped so SetPowerGain gets plain dB text.
        /// </summary>
        private void cmbPowerGain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPowerGainStatus != DropDownStatus.Opened) return;
            ComboBox element = (ComboBox)sender;
            if (ReceivedPowerGainIndex != -1 && ReceivedPowerGainIndex == element.SelectedIndex) return;
            SetPowerGain(element.SelectedItem.ToString().Replace(" dB", ""));
            cmbPowerGainStatus = DropDownStatus.None;
        }

        /// <summary>
        /// Also fires when ReceivedSession selects an index, which sends the same session back; an
        /// empty selection sends "-1", which SetSession rejects with a message.
        /// </summary>
        private void cmbIvtSession_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSession(cmbIvtSession.SelectedIndex.ToString());
        }

        private void cmbSessionFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSessionFlag(cmbSessionFlag.SelectedIndex.ToString());
        }

        /// <summary>
        /// The null check covers Checked firing while the XAML is still loading, before dgTags
        /// exists; column 3 is the PC column.
        /// </summary>
        private void cbDisplayPC_Checked(object sender, RoutedEventArgs e)
        {
            if (dgTags != null)
            {
                dgTags.Columns[3].Visibility = Visibility.Visible;
            }
        }

        private void cbDisplayPC_UnChecked(object sender, RoutedEventArgs e)
        {
            if (dgTags != null)
            {
                dgTags.Columns[3].Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #endregion

        #region search bluetooth
        /// <summary>
        /// Stops auto-connect so it cannot race the manual choice, then opens the search dialog
        /// modally.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectBTDeviceTimer.Enabled) ConnectBTDeviceTimer.Stop();

            deviceSearchUI = new DeviceSearch();
            deviceSearchUI.Owner = Application.Current.MainWindow;
            deviceSearchUI.deviceSearchClose = new DeviceSearch.DeviceSearchClose(DeviceSearchUIClose);
            deviceSearchUI.ShowDialog();
        }

        /// <summary>
        /// The chosen device becomes the connect target; its name is shown but nothing connects
        /// until the Bluetooth connect button is pressed.
        /// </summary>
        private void DeviceSearchUIClose(SearchBluetoothDevice SearchBluetoothDevice)
        {
            currentBluetoothDevice = SearchBluetoothDevice.BluetoothDevice;
            lblBTName.Content = currentBluetoothDevice.DeviceName;
        }
        #endregion

        #region Bluetooth
        /// <summary>
        /// Stops inventory or scanning first, marks the disconnect as user-requested, then
        /// disconnects; the teardown itself happens when DeviceIsConnected reports the link down
        /// and calls WhenDisconnected.
        /// </summary>
        private void btnBTDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbRight.SelectedIndex == 0 && btnInventory.Content.ToString() == "Stop") btnStartInventory_Click(null, null);
                if (tbRight.SelectedIndex == 1 && btnScanBarcode.Content.ToString() == "Stop Scan") btnScanBarcode_Click(null, null);

                if (connectStatus == ConnectStatus.Connected)
                {
                    _isBTDisConnClick = true;
                    Device.Disconnect();
                    lblWarning.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("btnBTDisconnect_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// A null sender means the auto-connect timer called, so the timer keeps running for
        /// retries; a real click stops it. The result arrives through DeviceIsConnected, and search
        /// and connect stay disabled until then.
        /// </summary>
        private void btnBTConnect_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("Connecting...");
            if (sender != null && ConnectBTDeviceTimer.Enabled)
            {
                ConnectBTDeviceTimer.Stop();
            }

            if (currentBluetoothDevice != null)
            {
                btnSearch.IsEnabled = btnBTConnect.IsEnabled = false;
                Device.Connect(currentBluetoothDevice);
            }
            else
            {
                ShowMessage("Please select a bluetooth device from the search page.");
            }
        }
        #endregion

        #region dropdown of the PowerGain 
        /// <summary>
        /// Marks that the user opened the power drop-down, which arms
        /// cmbPowerGain_SelectionChanged.
        /// </summary>
        private void cmbPowerGain_DropDownOpend(object sender, EventArgs e)
        {
            cmbPowerGainStatus = DropDownStatus.Opened;
        }
        #endregion

        #region  get temperature
        /// <summary>
        /// Opening the temperature tab requests a reading shown by ReceivedTemperature.
        /// </summary>
        private void tabTemperature_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Device.GetTemperature();
        }

        private void btnGetTemp_Click(object sender, RoutedEventArgs e)
        {

            Device.GetTemperature();
        }
        /// <summary>
        /// Sends the on/off index, the threshold and the overrun action index; a threshold that
        /// does not parse is reported instead.
        /// </summary>
        private void btnSetTemp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (double.TryParse(txtThreshold.Text, out double threshold))
                {
                    Device.SetTemperature(cmbTemperatureOnOff.SelectedIndex, threshold, cmbOverrunAction.SelectedIndex);
                }
                else
                {
                    ShowMessage("Set Temperature parameter threshold error.");
                }
            }
            catch (Exception ex)
            {
                ShowMessage("Set Temperature failed." + ex.Message);
            }

        }
        #endregion

        #region LED
        /// <summary>
        /// On while the LED read loop should run; setting Off makes the loop leave at its next
        /// check.
        /// </summary>
        LEDStatus _LEDStatus = LEDStatus.None;
        /// <summary>
        /// True while one tag's read cycle is in progress, so the off path can wait for that cycle
        /// to end.
        /// </summary>
        private bool LedReading = false;//防止漏检，放两次检测
        /// <summary>
        /// Selection used by the data-grid LED loop; cleared whenever inventory starts.
        /// </summary>
        private Dictionary<string, Tag> selectedTags = new Dictionary<string, Tag>();
        /// <summary>
        /// Turning on requires at least one ticked tag and starts ReadLEDByTagList in a task.
        /// Turning off sets Off, then a task polls without sleeping until the current read cycle
        /// ends or 3 s pass, and calls LedOff.
        /// </summary>
        private void btnLED_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btnLED.Content.ToString() == "LED ON")
                {
                    //LED是否关灯规则为：超过3秒没有检测到标签自动关灯
                    bool[] temp = TagList.Where(t => t.IsCheck == true).Select(t => t.IsCheck == true).ToArray();
                    if (temp.Length > 0)
                    {
                        btnLED.Content = "LED OFF";
                        //开灯
                        _LEDStatus = LEDStatus.On;
                        Task.Run(() =>
                        {
                            ReadLEDByTagList();

                        });
                    }
                }
                else
                {
                    //关灯
                    _LEDStatus = LEDStatus.Off;
                    Task.Run(() =>
                    {
                        DateTime step = DateTime.Now;
                        Console.WriteLine((DateTime.Now).ToString() + "while() START");
                        while (true)
                        {
                            //停止读标签，关灯
                            if (!LedReading)
                            {
                                LedOff();
                                break;
                            }

                            //等待3秒关灯
                            TimeSpan timeSpan = DateTime.Now.Subtract(step);
                            if(timeSpan.TotalSeconds >= 3)
                            {
                                Console.WriteLine((DateTime.Now).ToString() + "while() end"+ timeSpan.TotalSeconds.ToString());
                                LedOff();
                                break;
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("btnLED_Click error:" + ex.Message);
            }
        }

        /// <summary>
        /// Restores the LED caption on the UI thread, waits 200 ms, then clears the mask so later
        /// inventories are not limited to the last tag.
        /// </summary>
        private void LedOff()
        {
            Console.WriteLine((DateTime.Now).ToString() + "**LedOff**");
            this.Dispatcher.Invoke(new Action(() =>
            {
                btnLED.Content = "LED ON";
            }));
            Thread.Sleep(200);
            Device.ClearEPCMaskData();
        }

        //根据DataGrid列表循环发送EPC前盘点1次；
        private void ReadLEDByDataGridItems()
        {
            //选中的行的epc
            string epc;
            //上一次掩码
            string preMask = "";
            //遍历列表标签
            #region 遍历列表标签
            while (_LEDStatus == LEDStatus.On)
            {
                //遍历列表标签
                for (int i = 0; i < selectedTags.Count; i++)
                {
                    if (_LEDStatus == LEDStatus.Off)
                    {
                        break;
                    }

                    // Data-grid variant of the LED loop: for each selected tag it sets an EPC mask
                    // when the tag differs from the previous one, reads, waits 800 ms and stops.
                    epc = selectedTags.ElementAt(i).Value.TagData.EPC;

                    #region 掩码
                    //因为识别LED绑定的EPC固定，只需发送1次掩码
                    if (preMask != epc)
                    {
                        preMask = epc;

                        #region 清空掩码
                        Device.ClearEPCMaskData();
                        Thread.Sleep(200);
                        #endregion

                        #region 重设新掩码
                        // The mask starts at bit 32 of the EPC bank, after the CRC and PC words of
                        // Gen2, and its length is 4 bits per hex character; for example 24
                        // characters give 96 bits.
                        Device.SetEPCMaskData(32, epc, epc.Length * 4);
                        Thread.Sleep(200);
                        #endregion

                        #region 测试
                        Console.WriteLine("Mask: " + epc);

                        #endregion
                    }
                    #endregion

                    #region 读标签
                    Device.Read(Types.DataArea.User, 112, 1, "00000000");
                    Thread.Sleep(800);
                    #endregion

                    #region 停止读标签
                    Device.Stop();
                    Thread.Sleep(200);
                    #endregion
                }

                Thread.Sleep(100);
            }
            #endregion
        }

        /// <summary>
        /// Repeats over the ticked rows of TagList while the LED status is On: mask on the tag's
        /// EPC, read one User word, wait 1 s, stop, wait 200 ms. A pass for one tag takes about 1.2
        /// s, plus 400 ms when the mask changes.
        /// </summary>
        private void ReadLEDByTagList()
        {
            //上一次掩码
            string preMask = "";
            //遍历列表标签
            #region 遍历列表标签
            while (_LEDStatus == LEDStatus.On)
            {
                //遍历列表标签
                for (int i = 0; i < TagList.Count; i++)
                {
                    // The break only leaves the inner loop; the while condition then ends the
                    // outer one.
                    if (_LEDStatus == LEDStatus.Off)
                    {
                        break;
                    }

                    if (!TagList[i].IsCheck) continue;

                    LedReading = true;

                    // The mask is resent only when the EPC changes, so with a single ticked tag it
                    // is set once.
                    if (preMask != TagList[i].TagData.EPC)
                    {
                        Console.WriteLine((DateTime.Now).ToString() + "...start...");
                        preMask = TagList[i].TagData.EPC;

                        #region 清空掩码
                        Device.ClearEPCMaskData();
                        Thread.Sleep(200);
                        #endregion

                        #region 重设新掩码
                        Device.SetEPCMaskData(32, TagList[i].TagData.EPC, TagList[i].TagData.EPC.Length * 4);
                        Thread.Sleep(200);
                        #endregion

                        #region 测试
                        Console.WriteLine((DateTime.Now).ToString() + "Mask: " + TagList[i].TagData.EPC);

                        #endregion
                    }

                    #region 读标签
                    // Reads one word at offset 112 of User memory with the all-zero password text;
                    // tag replies from this read feed ReceivedReadTagData.
                    Device.Read(Types.DataArea.User, 112, 1, "00000000");
                    Console.WriteLine((DateTime.Now).ToString() + "Read");
                    Thread.Sleep(1000);
                    #endregion

                    #region 停止读标签
                    Device.Stop();
                    Console.WriteLine((DateTime.Now).ToString() + "...Stop...");
                    Thread.Sleep(200);
                    #endregion

                    // Cleared after the stop, so the off path treats the gap between tags as a
                    // safe point to stop.
                    LedReading = false;
                }

                Thread.Sleep(100);
            }
            #endregion
        }
        #endregion

        #region
        /// <summary>
        /// Applies the select-all state to every row and rebinds the grid so the checkboxes redraw.
        /// </summary>
        private void ckTagAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            for (int i = 0; i < TagList.Count; i++)
            {
                TagList[i].IsCheck = c.IsChecked.Value;
            }
            dgTags.ItemsSource = null;
            dgTags.ItemsSource = TagList;
        }

        /// <summary>
        /// Ticks every row and rebinds the grid.
        /// </summary>
        private void ckTagAll_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < TagList.Count; i++)
            {
                TagList[i].IsCheck = true;
            }
            dgTags.ItemsSource = null;
            dgTags.ItemsSource = TagList;
        }

        /// <summary>
        /// Clears every row tick and rebinds the grid.
        /// </summary>
        private void ckTagAll_UnChecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < TagList.Count; i++)
            {
                TagList[i].IsCheck = false;
            }
            dgTags.ItemsSource = null;
            dgTags.ItemsSource = TagList;
        }

        /// <summary>
        /// The row's checkbox carries its Tag as DataContext; the tick is applied to the matching
        /// list entry.
        /// </summary>
        private void ckTag_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox c = (CheckBox)sender;
                Tag t = (Tag)c.DataContext;


                UpdateTagListByCheckBox(c, t);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ckTag_Checked: " + ex.Message);
            }
        }

        private void ckTag_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox c = (CheckBox)sender;
                Tag t = (Tag)c.DataContext;

                UpdateTagListByCheckBox(c, t);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ckTag_Checked: " + ex.Message);
            }
        }

        private void ckTag_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unticking one row first clears the select-all checkbox.
                ckTagAll.IsChecked = false;

                CheckBox c = (CheckBox)sender;
                Tag t = (Tag)c.DataContext;
                UpdateTagListByCheckBox(c, t);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ckTag_UnChecked: " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the row by EPC and PC and copies the checkbox state, then ticks select-all only
        /// when every row is ticked; an empty list makes 0 equal 0 and ticks it.
        /// </summary>
        private void UpdateTagListByCheckBox(CheckBox cb, Tag t)
        {
            //Update TagList IsCheck
            int cnt = TagList.Count;
            for (int i = 0; i < cnt; i++)
            {
                if (TagList[i].TagData.EPC == t.TagData.EPC && TagList[i].TagData.PC == t.TagData.PC)
                {
                    TagList[i].IsCheck = (bool)cb.IsChecked;
                    break;
                }
            }

            var Data = TagList.Where(d => d.IsCheck == true).ToArray();
            ckTagAll.IsChecked = Data.Length == cnt ? true : false;
        }
        #endregion

        #region comboPort Opened
        /// <summary>
        /// Refreshes the port list each time the drop-down opens, picking up devices plugged in
        /// since startup.
        /// </summary>
        private void cmbPorts_DropDownOpened(object sender, EventArgs e)
        {
            GetComPorts();
        }
        #endregion

        #region Inventory type changed
        /// <summary>
        /// Shows the temperature or moisture column for the chosen inventory type and clears the
        /// list, since old rows lack the new column's data.
        /// </summary>
        private void rbInventoryType_Checked(object sender, EventArgs e)
        {
            if (dgTags != null)
            {
                dgTags.Columns[1].Visibility = rbTemperature.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
                dgTags.Columns[2].Visibility = rbMoisture.IsChecked == true ? Visibility.Visible : Visibility.Hidden;

                btnIvtClear_Click(null, null);
            }
        }
        #endregion

        #region text changed
        private void txtWriteData_LostFocus(object sender, EventArgs e)
        {
        }
        #endregion
        #region Validate the text input
        private void txtHexData_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
                e.Handled = true;

            if (e.Key != System.Windows.Input.Key.Back && (e.Key < System.Windows.Input.Key.D0 || e.Key > System.Windows.Input.Key.D9))
            {
                e.Handled = true;
            }
        }

        private void txtNumberData_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
                e.Handled = true;

            if (e.Key != System.Windows.Input.Key.Back && (e.Key < System.Windows.Input.Key.D0 || e.Key > System.Windows.Input.Key.D9) && (e.Key < System.Windows.Input.Key.NumPad0 || e.Key > System.Windows.Input.Key.NumPad9))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets only hexadecimal characters through, case-insensitive.
        /// </summary>
        private void txtHexData_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[0-9A-Fa-f]+$"))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rejects non-digits, then builds the text as it would look after the keystroke, replacing
        /// any selection, and checks it against the box's Tag, "min,max". Example with "0,1800":
        /// "180" plus "1" gives 1801 and is rejected. Errors such as a badly formed Tag are logged.
        /// </summary>
        private void txtOperationTime_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[0-9]+$"))
                {
                    e.Handled = true;
                }
                else
                {
                    int iEnterData = 0;
                    TextBox t = (TextBox)sender;
                    string strAllData;

                    #region 获取文本框所有内容
                    if (t.SelectedText != "")
                    {
                        strAllData = t.Text.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, e.Text);
                    }
                    else
                    {
                        strAllData = t.Text.Insert(t.CaretIndex, e.Text);
                    }
                    #endregion

                    #region 没有合法的数字数据校验文本框内容输入正确性
                    string[] ops = t.Tag.ToString().Split(new char[] { ',' });
                    int rangeStart = int.Parse(ops[0].Trim());
                    int rangeEnd = int.Parse(ops[1].Trim());
                    if (!int.TryParse(strAllData, out iEnterData) || iEnterData < 0 || rangeEnd < rangeStart || iEnterData > rangeEnd)
                    {
                        e.Handled = true;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                AsReaderP252B.Log.Error("txtOperationTime_PreviewTextInput error: " + ex.Message, null);
            }

        }

        /// <summary>
        /// Lets editing and arrow keys through, a decimal point only in txtThreshold, top-row
        /// digits without Shift and keypad digits; everything else is blocked.
        /// </summary>
        private void txtOperationTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox t = (TextBox)sender;

            if (e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Delete || e.Key == Key.Right
                || (t.Name == "txtThreshold" && e.Key == Key.Decimal))
            {
                e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9 && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Export TAG & CSV

        /// <summary>
        /// Exports only when the list is not empty and its count equals the count label, which is
        /// updated from snapshots, so a grid that has not caught up is refused. The file name is
        /// the type prefix, "Tag_" and a 17-digit timestamp; the moisture prefix has no underscore.
        /// </summary>
        private void btnTagExport_Click(object sender, RoutedEventArgs e)
        {
            int TagCount = TagList.Count;
            if (TagCount == 0)
            {
                ShowMessage("There is no data to export!");
            }
            else if (TagCount != Convert.ToInt32(lblTagCount.Content))
            {
                ShowMessage("Export data error!");
            }
            else
            {
                string strFileName = (rbTemperature.IsChecked == true ? "Temperature_" : (rbMoisture.IsChecked == true ? "Moisture" : "")) + "Tag_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";
                Thread ExportTht = new Thread(new ParameterizedThreadStart(ExportCSV));
                ExportParameters parameters = new ExportParameters
                {
                    FileName = strFileName,
                    DataGridObj = dgTags,
                    Encode = Encoding.Default

                };
                // Export runs on a new thread; ExportCSV marshals the grid work back to the UI
                // thread.
                ExportTht.Start(parameters);
            }
        }

        /// <summary>
        /// Barcodes are exported with the encoding currently selected by the radio buttons.
        /// </summary>
        private void btnExportBarcode_Click(object sender, RoutedEventArgs e)
        {
            if (dgBarcodes.Items.Count == 0)
            {
                ShowMessage("There is no data to export!");
            }
            else
            {
                string strFileName = "Barcode_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";
                Thread ExportTht = new Thread(new ParameterizedThreadStart(ExportCSV));
                ExportParameters parameters = new ExportParameters
                {
                    FileName = strFileName,
                    DataGridObj = dgBarcodes,
                    Encode = rbASCII.IsChecked == true ? System.Text.Encoding.ASCII
                        : rbUTF8.IsChecked == true ? System.Text.Encoding.UTF8
                        : System.Text.Encoding.GetEncoding("Shift-JIS")
                };
                ExportTht.Start(parameters);
            }
        }

        /// <summary>
        /// Requires the CsvDefaultPath folder to exist, asks for a file name, then writes a header
        /// of visible columns excluding display index 9 and one quoted row per item. Rows are taken
        /// by index from TagList or BarcodeList, so the lists must be in grid order.
        /// </summary>
        private void ExportCSV(object obj)
        {
            try
            {
                ExportParameters exportParameters = (ExportParameters)obj;
                string filePath = Properties.Settings.Default.CsvDefaultPath;
                if (!Directory.Exists(filePath))
                {
                    MessageBox.Show(filePath + "folder does not exists.");
                }
                else
                {
                    Microsoft.Win32.SaveFileDialog save = new Microsoft.Win32.SaveFileDialog();
                    save.RestoreDirectory = true;
                    save.Filter = "csv(*.csv)|*.csv|all(*.*)|*.*";
                    save.FileName = exportParameters.FileName;
                    if (filePath != "") save.InitialDirectory = filePath;
                    if (save.ShowDialog() == true)
                    {

                        using FileStream fs = new FileStream(save.FileName, FileMode.Create);
                        // Invoke is needed because columns and their visibility belong to the UI
                        // thread.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // get current datagrid through parameters
                            DataGrid currentDg = exportParameters.DataGridObj;

                            StreamWriter sw = new StreamWriter(fs, exportParameters.Encode ?? Encoding.Default);

                            //取表头
                            string[] header = exportParameters.DataGridObj.Columns.Where(t => t.Visibility == Visibility.Visible && t.DisplayIndex != 9).Select(t => t.Header.ToString()).ToArray();
                            sw.Write(String.Join(",", header));
                            sw.Write(Environment.NewLine);
                            for (int i = 0; i < currentDg.Items.Count; i++)
                            {
                                for (int j = 0; j < currentDg.Columns.Count; j++)
                                {
                                    if (currentDg.Columns[j].Visibility == Visibility.Visible)
                                    {
                                        if (currentDg.Name == "dgTags")
                                        {
                                            // Maps tag grid column positions to fields: 0 index, 1
                                            // temperature, 2 moisture, 3 PC, 4 EPC, 5 RSSI with
                                            // "dB", 6 phase with "°", 7 frequency with "MHz", 8
                                            // count; hidden columns are skipped.
                                            switch (j)
                                            {
                                                case 0:
                                                    sw.Write(string.Format("\"{0}\"", TagList[i].Index));
                                                    break;
                                                case 1:
                                                    sw.Write(string.Format("\"{0}\"", TagList[i].TagData.Temperature));
                                                    break;
                                                case 2:
                                                    sw.Write(string.Format("\"{0}\"", TagList[i].TagData.Moisture));
                                                    break;
                                                case 3:
                                                    sw.Write("\"" + TagList[i].TagData.PC + "\"");
                                                    break;
                                                case 4:
                                                    sw.Write("\"" + TagList[i].TagData.EPC + "\"");
                                                    break;
                                                case 5:
                                                    sw.Write("\"" + TagList[i].TagData.Rssi.ToString("F1") + "dB" + "\"");
                                                    break;
                                                case 6:
                                                    sw.Write("\"" + TagList[i].TagData.Phase.ToString("F0") + "°" + "\"");
                                                    break;
                                                case 7:
                                                    sw.Write("\"" + TagList[i].TagData.Frequency + "MHz" + "\"");
                                                    break;
                                                case 8:
                                                    sw.Write(string.Format("\"{0}\"", TagList[i].Count));
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Barcode columns: 0 index, 1 data, 2 type name, 3
                                            // count.
                                            switch (j)
                                            {
                                                case 0:
                                                    sw.Write(string.Format("\"{0}\"", BarcodeList[i].Index));
                                                    break;
                                                case 1:
                                                    sw.Write("\"" + BarcodeList[i].BarcodeData + "\"");
                                                    break;
                                                case 2:
                                                    sw.Write("\"" + BarcodeList[i].TypeName + "\"");
                                                    break;
                                                case 3:
                                                    sw.Write(string.Format("\"{0}\"", BarcodeList[i].Count));
                                                    break;
                                            }

                                        }

                                        // A comma follows every written cell except when it sits
                                        // in the grid's last column position.
                                        if (j != currentDg.Columns.Count - 1)
                                            sw.Write(",");
                                    }
                                }

                                sw.Write(Environment.NewLine);
                            }
                            sw.Flush();
                            sw.Close();
                            ShowMessage("Export csv file succeed.");
                        }));
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are reported in the log on the UI thread, since this method runs on the
                // export thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ShowMessage("Export csv file failed." + ex.Message);
                }));
            }
        }
        #endregion

    }
}
