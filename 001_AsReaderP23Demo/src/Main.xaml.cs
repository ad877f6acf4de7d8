/*
 * Drives a WPF page for an RFID and barcode reader on a serial port. The user picks a COM port and
 * baud rate, and the page then sends commands through the static Device class and gets every reply
 * through callback fields that SetDelegateMethod assigns in the constructor. Commands mostly
 * return at once, and results arrive later in the Received* handlers, which move onto the UI
 * thread with Dispatcher.Invoke before touching controls. Most Set* helpers record the requested
 * value in a matching Set...Value field, and the matching success callback copies it into the
 * application settings and saves them, so a setting is kept only after the device confirms it. On
 * connect, a background task pushes saved settings to the device and reads its state back, pausing
 * between commands with Thread.Sleep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Ports;
using AsReaderP252B;
using AsReaderP252B.Types;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Data;
using CommandType = AsReaderP252B.Types.CommandType;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;

namespace AsReaderP23_Demo
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class Main : Page
    {
        /// <summary>
        /// One entry per frequency channel name from ReceivedFrequencyList, with isChecked marking
        /// channels found in curFrequency. It is rebuilt in full by both ReceivedFrequency and
        /// ReceivedFrequencyList and bound to lvBTChannel.
        /// </summary>
        public List<Bind> KVFrequencyList { get; set; }
        /// <summary>
        /// Set to true only after Device.Connect returns 0, and to false only after
        /// Device.Disconnect returns 0. It gates the tab-click queries, the Stop sent at shutdown
        /// and the enabled state of controls in EnableControllers.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Created lazily by SetBatteryInterverTimer and reused afterwards. With AutoReset it keeps
        /// calling Device.GetBattery until stopped on disconnect or when the saved interval is not
        /// positive.
        /// </summary>
        private System.Timers.Timer GetBatteryTimer;
        /// <summary>
        /// Fixed value that SetOption writes as BatteryInterval, so a factory restore leaves the
        /// saved polling interval at 10 seconds.
        /// </summary>
        private int _batteryInterval = 10;
        /// <summary>
        /// Fixed value that SetOption writes as DefaultLinkProfile after a factory restore;
        /// InitOption prefers DefaultLinkProfile over LinkProfile on the next connect.
        /// </summary>
        private int _defaultLinkProfile = 1;
        /// <summary>
        /// Ticks once per second while an inventory runs and drives the elapsed-time and
        /// reads-per-second labels in InventoryTimerDo. The inventory button starts and stops it,
        /// and ReceivedStopResult stops it again.
        /// </summary>
        private System.Timers.Timer STimerInventory;

        private System.Timers.Timer RescanBarcodeTimer;
        /// <summary>
        /// Periodic barcode rescan timer created in RescanBarcode; each tick calls
        /// Device.StartBarcodeScan. It is disposed and set back to null on stop, so a later start
        /// creates a fresh one.
        /// </summary>
        private System.Threading.Timer TRescanBarcodeTimer;

        /// <summary>
        /// Parsed from the BatteryInterval setting in the constructor. It stays 0 when the setting
        /// is not an integer, which keeps battery polling off at connect; btnOptionSave_Click
        /// rewrites it.
        /// </summary>
        int SettingBatteryInterval = 0;
        /// <summary>
        /// Parsed from the DefaultLinkProfile setting in the constructor; it is 0 when the setting
        /// does not parse.
        /// </summary>
        int SettingDefaultLinkProfile = 0;

        /// <summary>
        /// Last tag operation started from the Operation tab. ReceivedStopResult uses it to restore
        /// the right button caption and ReceivedLockResult uses its name in the log, so it must be
        /// set before the device command is sent.
        /// </summary>
        private ActionType actionType = ActionType.None;

        /// <summary>
        /// Pending values held between a Set command and its success callback. The callback
        /// persists whatever the field holds when it runs.
        /// </summary>
        private string SetPowerGainValue;
        private string SetOperationTimeValue;

        /// <summary>
        /// "1" for automatic channel selection or "0" for assigned channels;
        /// ReceivedSetFrequencyResult saves SetFrequencyAssignedValue as LBTChannel only in the "0"
        /// case.
        /// </summary>
        private string SetFrequencyAutomaticValue;
        private string SetFrequencyAssignedValue;
        /// <summary>
        /// Channel names from the last ReceivedFrequencyList. It starts empty, so ReceivedFrequency
        /// skips building the channel list until the names are known.
        /// </summary>
        private string[] freqArr = new string[] { };
        /// <summary>
        /// Channel string last reported by the device, a run of 1-based channel numbers such as
        /// "13" for the first and third channels. A channel counts as selected when its number
        /// occurs anywhere in the string.
        /// </summary>
        private string curFrequency = "";

        private string SetBuzzerValue;
        private string SetIdleTimeValue;
        private string SetSleepTimeValue;
        private string SetAutoOffTimeValue;
        private string SetQValueValue;
        private string SetLinkProfileValue;
        private string SetBarcodeTimeoutValue;
        private string SetBaudRateValue;

        /// <summary>
        /// Mask offset and length are in bits and match the keys of the offset and length combos
        /// (0, 16 ... 240). The data is hex text whose length in 4-character words must equal
        /// length / 16.
        /// </summary>
        private string SetMaskDataValue;
        private int SetMaskOffsetValue;
        private int SetMaskLengthValue;

        /// <summary>
        /// Backing lists for dgTags and dgBarcodes. ExportCSV reads them by grid row index, so
        /// their order must match the grid order.
        /// </summary>
        private ObservableCollection<Tag> TagList = new ObservableCollection<Tag>();
        private ObservableCollection<Barcode> BarcodeList = new ObservableCollection<Barcode>();

        /// <summary>
        /// Seconds since the inventory clock started, shown in lblTime; only btnIvtClear_Click
        /// resets it.
        /// </summary>
        private int inventorySecondCount = 0;

        /// <summary>
        /// Total tag reports received, repeats included, and its value at the previous one-second
        /// tick. Their difference is the reads-per-second figure.
        /// </summary>
        private int readTagCount = 0;
        private int readTagCountBK = 0;

        /// <summary>
        /// Firmware update dialog instances. Only one is open at a time because each is shown with
        /// ShowDialog.
        /// </summary>
        private UpdateFirmware updateFirmware;
        private UpdateFirmware2 updateFirmware2;
        private string SetRssiValue;
        private string SetSessionValue;
        private string SetSessionFlagValue;

        private string SetContinuousModeValue;

        /// <summary>
        /// Index of the power entry last reported by the device, or -1. It lets
        /// cmbPowerGain_SelectionChanged skip the selection change that ReceivedPowerGain causes,
        /// so the reported value is not sent back as a new setting. It is reset to -1 after a
        /// successful set.
        /// </summary>
        private int ReceivedPowerGainIndex = -1;

        /// <summary>
        /// Encoding used to decode barcode bytes. It is chosen from the radio buttons when a scan
        /// starts and is ASCII until the first scan.
        /// </summary>
        private Encoding encoding = Encoding.ASCII;

        /// <summary>
        /// Order matters here. Controls must exist (InitializeComponent) before the combos and
        /// states are filled, and SetDelegateMethod assigns every Device callback field before
        /// Device.SetDelegates is called.
        /// </summary>
        public Main()
        {
            InitializeComponent();
            // Stops any running read, scan or inventory on the device when the application shuts
            // down.
            this.Dispatcher.ShutdownStarted += new EventHandler(ShutdownStarted);

            // TryParse leaves 0 for an empty or non-numeric setting, so battery polling stays off
            // at connect.
            int.TryParse(AsReaderP23_Demo.Properties.Settings.Default.BatteryInterval, out SettingBatteryInterval);
            int.TryParse(AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile, out SettingDefaultLinkProfile);

            InitTimers();
            GetComPorts();
            SetComboxList();
            EnableControllers();
            SetDelegateMethod();

            Device.SetDelegates();
        }

        /// <summary>
        /// Sends Stop only while connected; otherwise the device is left as it is.
        /// </summary>
        private void ShutdownStarted(object sender, EventArgs e)
        {
            if (isConnected) Device.Stop();
        }

        /// <summary>
        /// 初始化计时器
        /// </summary>
        private void InitTimers()
        {
            RescanBarcodeTimer = new System.Timers.Timer();
            RescanBarcodeTimer.Elapsed += new System.Timers.ElapsedEventHandler(RescanBarcode);

            // The interval is fixed at 1000 ms, so each InventoryTimerDo tick counts one second of
            // inventory.
            STimerInventory = new System.Timers.Timer();
            STimerInventory.Elapsed += new System.Timers.ElapsedEventHandler(InventoryTimerDo);
            STimerInventory.Interval = 1000;
        }

        private void RescanBarcode(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.StartBarcodeScan();
        }

        private void InventoryTimerDo(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Timers.Timer raises Elapsed on a pool thread, so the label updates go through the
            // dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                inventorySecondCount++;
                lblTime.Content = inventorySecondCount.ToString();
                // Speed is computed only once a read count has been shown. Example: readTagCount
                // 150 with 120 at the previous tick shows 30 reads per second and stores 150 for
                // the next tick.
                if (lblReadCount.Content.ToString() != "")
                {
                    lblSpeed.Content = (readTagCount - readTagCountBK).ToString();
                    readTagCountBK = readTagCount;
                }
            });
        }

        /// <summary>
        /// 设置轮询电量
        /// </summary>
        /// <param name="interval">间隔时间</param>
        private void SetBatteryInterverTimer(int interval)
        {
            // The timer is created once; later calls only change its interval, and the caller
            // starts it. interval is in seconds, so 10 becomes 10000 ms, and the callers pass only
            // positive values.
            if (GetBatteryTimer == null)
            {
                GetBatteryTimer = new System.Timers.Timer();
                GetBatteryTimer.Elapsed += new System.Timers.ElapsedEventHandler(GetBattery);
                GetBatteryTimer.AutoReset = true;
            }
            GetBatteryTimer.Interval = interval * 1000;
        }

        /// <summary>
        /// Runs on a pool thread; the reply comes back through ReceivedBattery.
        /// </summary>
        private void GetBattery(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.GetBattery();
        }

        /// <summary>
        /// 绑定COM口
        /// </summary>
        private void GetComPorts()
        {
            // Refreshed each time the port list drops down. The first port is selected whenever
            // any exist, so Connect has a value.
            string[] arr = SerialPort.GetPortNames();
            cmbPorts.Items.Clear();

            Console.WriteLine(string.Format("COM ports count: {0}", arr.Length));

            for (int i = 0; i < arr.Length; i++)
            {
                cmbPorts.Items.Add(arr[i]);
            }
            if (cmbPorts.Items.Count > 0)
                cmbPorts.SelectedIndex = 0;
        }

        /// <summary>
        /// 初始化下拉数据
        /// </summary>
        private void SetComboxList()
        {
            //符号-波特率
            DataTable dt = Device.getComboxList(typeof(Baudrate));
            // The table's name column is displayed and index 2 is the default. btnConnect_Click
            // parses the combo's Text as the baud rate.
            cmbBaundrate.ItemsSource = dt.DefaultView;
            cmbBaundrate.DisplayMemberPath = "name";
            cmbBaundrate.SelectedIndex = 2;

            //脉冲-Buzzer
            dt = Device.getComboxList(typeof(BuzzerStatus));
            // SetBuzzer casts the selected index to BuzzerStatus, and ReceivedBuzzer selects by
            // the reported value, so the index is treated as the enum value.
            cmbBuzzer.ItemsSource = dt.DefaultView;
            cmbBuzzer.DisplayMemberPath = "name";

            //脉冲-Q值
            var qValueList = Device.GetQValueList();
            // One Q list is shared by three combos. ReceivedQValue, ReceivedQMaxValue and
            // ReceivedQMinValue select by index, so the index stands for the reported value.
            cmbQValue.ItemsSource = qValueList;
            cmbMaxQ.ItemsSource = qValueList;
            cmbMinQ.ItemsSource = qValueList;

            // The index equals the session number: SetSession sends the selected index and
            // ReceivedSession selects by the reported number.
            string[] sessionList = new string[4] { "S0", "S1", "S2", "S3" };
            cmbIvtSession.ItemsSource = sessionList;

            // Index 0, 1 or 2 is what gets sent as the session flag, and ReceivedSessionFlag
            // selects by the reported flag.
            string[] sessionFlagList = new string[3] { "A Only", "B Only", "A or B" };
            cmbSessionFlag.ItemsSource = sessionFlagList;

            //脉冲-Link Profile
            int[] arr = new int[] { 0, 1, 2, 3 };
            // The index equals the profile number, so SelectedIndex is what Option save sends and
            // stores.
            cmbLinkProfile.ItemsSource = arr;
            cmbDefaultLinkProfile.ItemsSource = arr;

            Dictionary<int, string> maskOffsetDataSource = new Dictionary<int, string>();//键值对，Key对物理地址，Value对显示的值
            // Builds 16 entries in 16-bit steps: i runs 0, 2 ... 30, giving keys 0, 16 ... 240 and
            // display texts such as "16 bit".
            for (int i = 0; i <= 30; i += 2)
            {
                maskOffsetDataSource.Add(8 * i, (8 * i) + " bit");
            }
            // Both combos bind to the same dictionary through DataContext and an empty Binding.
            // Their SelectedValue is the bit count read by btnMaskSave_Click and set by
            // ReceivedEPCMaskData.
            cmbMaskOffset.DataContext = maskOffsetDataSource;
            cmbMaskOffset.SetBinding(ComboBox.ItemsSourceProperty, new Binding());
            cmbMaskLength.DataContext = maskOffsetDataSource;
            cmbMaskLength.SetBinding(ComboBox.ItemsSourceProperty, new Binding());

            // Builds 20 entries: "Not Used", 100 to 1300 ms in 100 ms steps, 1500 ms, then 2000,
            // 2500, 3000 and 3500 ms, and finally "5000 ms". RescanBarcode parses the number out
            // of the text, and index 0 means a single scan.
            List<string> rescanTimeSource = new List<string>();
            int ms = 0;
            for (int i = 0; i < 20; i++)
            {

                if (i == 0) rescanTimeSource.Add("Not Used");
                else if (i <= 13)
                {
                    ms += 100;
                    rescanTimeSource.Add(ms.ToString() + " ms");
                }
                else if (i == 14)
                {
                    ms += 200;
                    rescanTimeSource.Add(ms.ToString() + " ms");
                }
                else if (i > 14 && i < 19)
                {
                    ms += 500;
                    rescanTimeSource.Add(ms.ToString() + " ms");
                }
                else rescanTimeSource.Add("5000 ms");
            }

            cmbRescanTime.ItemsSource = rescanTimeSource;
            cmbRescanTime.SelectedIndex = 0;

            // Entries run from "0 WORD" to "15 WORD". The selected index is passed as the word
            // offset or word count, so index and number agree.
            List<string> rwMemoryOffsetSource = new List<string>();
            for (int i = 0; i < 16; i++)
            {
                rwMemoryOffsetSource.Add(i + " WORD");
            }
            cmbReadOffset.ItemsSource = rwMemoryOffsetSource;
            cmbReadLength.ItemsSource = rwMemoryOffsetSource;
            cmbWriteOffset.ItemsSource = rwMemoryOffsetSource;

            // Defaults to offset 2 and length 2 words, the same values the Read and Write clear
            // buttons restore.
            cmbReadOffset.SelectedIndex = cmbReadLength.SelectedIndex = cmbWriteOffset.SelectedIndex = 2;

        }

        /// <summary>
        /// 清空Information
        /// </summary>
        private void ClearInformation()
        {
            // Blanked before a fresh query so values from an earlier connection are not shown
            // while replies are pending.
            lblFirmwareVer.Content = "";
            lblHardVer.Content = "";
            lblRegionCoutry.Content = "";
            lblSN.Content = "";
            lblUhfHf.Content = "";
        }

        /// <summary>
        /// 清空Option
        /// </summary>
        private void ClearOption()
        {
            // SelectedIndex -1 clears each combo. The channel list is hidden until a frequency
            // reply shows it again.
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

        /// <summary>
        /// Enter lblChk, SelectedItem add to dgBarcodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the checkbox in column 0 of the selected row. A null (indeterminate) state
            // stays null, and nothing happens when that cell has no generated content.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                object item = dgBarcodes.SelectedItem;
                FrameworkElement element = dgBarcodes.Columns[0].GetCellContent(item);
                if (element != null)
                {
                    CheckBox chkSelected = (CheckBox)element;
                    chkSelected.IsChecked = chkSelected.IsChecked != null ? !chkSelected.IsChecked : null;
                }
            }
        }

        private void lblOperationHeader_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // The queries are spaced 50 ms apart on the UI thread. Replies arrive in
            // ReceivedPowerGain, ReceivedOperationTime and ReceivedRssiOnOff.
            if (isConnected)
            {
                Device.GetPower();
                Thread.Sleep(50);
                Device.GetOperationTime();
                Thread.Sleep(50);
                Device.GetRssiOnOff();
            }
        }

        private void DataGridRow_GotFocus(object sender, RoutedEventArgs e)
        {
            DataGridRow dataGridRow = (DataGridRow)sender;
            string id = ((TextBlock)dgTags.Columns[4].GetCellContent(dataGridRow)).Text;
        }

        /// <summary>
        /// UI设置可用状态
        /// </summary>
        private void EnableControllers()
        {
            // Both tab controls, the battery image and Disconnect follow the connected state.
            // Connect is the inverse, so only one of the two buttons is usable at a time.
            tbLeft.IsEnabled = isConnected;
            tbRight.IsEnabled = isConnected;
            btnDisconnect.IsEnabled = isConnected;
            btnConnect.IsEnabled = !isConnected;
            imgBattery.IsEnabled = isConnected;
        }
        
        /// <summary>
        /// 提示信息
        /// </summary>
        /// <param name="message">提示信息</param>
        private void ShowMessage(string message)
        {
            // Appends a timestamped line and scrolls to it. It touches txtLog, so callers on other
            // threads go through the dispatcher first.
            txtLog.AppendText(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + message + Environment.NewLine);
            txtLog.ScrollToEnd();
        }

        /// <summary>
        /// 绑定回调事件
        /// </summary>
        private void SetDelegateMethod()
        {
            // Assigns every reply callback. Each handler wraps its UI work in Dispatcher.Invoke so
            // it can run on whatever thread raises it.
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
            Device.whenReceivedInventoryTime = new Device.WhenReceivedInventoryTime(ReceivedInventoryTime);
            Device.whenReceivedIdleTime = new Device.WhenReceivedIdleTime(ReceivedIdleTime);
            Device.whenReceivedBattery = new Device.WhenReceivedBattery(ReceivedBattery);
            Device.whenReceivedLinkProfile = new Device.WhenReceivedLinkProfile(ReceivedLinkProfile);
            Device.whenReceivedBaudRate = new Device.WhenReceivedBaudRate(ReceivedBaudRate);
            Device.whenReceivedBaudRateList = new Device.WhenReceivedBaudRateList(ReceivedBaudRateList);
            Device.whenReceivedBarcodeScanTime = new Device.WhenReceivedBarcodeScanTime(ReceivedBarcodeScanTime);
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
            Device.whenReceivedSetInventoryTimeResult = new Device.WhenReceivedSetInventoryTimeResult(ReceivedSetInventoryTimeResult);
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
        }

        private void ReceivedPermaLockResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Permalock succeed.");
            });
        }

        private void ReceivedSetBaudRateResult()
        {
            // Like the other success callbacks here, it persists the pending value only when that
            // value is non-empty, so a result with no recorded request saves nothing.
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Baud Rate succeed.");

                // SetBaudRateValue holds the combo index as text and is set by
                // btnOptionSave_Click; SetBaudRate does not record it.
                if (!string.IsNullOrEmpty(SetBaudRateValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.BaudRate = SetBaudRateValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }

            });
        }

        private void ReceivedSetLinkProfileResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Link Profile succeed.");

                if (!string.IsNullOrEmpty(SetLinkProfileValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.LinkProfile = SetLinkProfileValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }

            });
        }

        private void ReceivedSetQValueResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set QValue succeed.");

                if (!string.IsNullOrEmpty(SetQValueValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.QValue = SetQValueValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }

            });
        }

        private void ReceivedModeStatus(ButtonActionStatus buttonActionStatus)
        {

            this.Dispatcher.Invoke(() =>
            {
                // Only logs the status; a mode change starts nothing on this page.
                ShowMessage("Received mode status: " + Enum.GetName(typeof(ButtonActionStatus), buttonActionStatus));
            });
        }

        private void ReceivedTriggerStatus(ButtonActionStatus buttonActionStatus)
        {

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received trigger status: " + Enum.GetName(typeof(ButtonActionStatus), buttonActionStatus));

                // A trigger press acts like the Start/Stop button of the visible right tab: index
                // 0 toggles barcode scanning and index 1 toggles inventory. Those handlers switch
                // by caption, so a second press stops what the first started.
                if(buttonActionStatus == ButtonActionStatus.TRIGGER_PRESS)
                {
                    if (tbRight.SelectedIndex == 0) btnScanBarcode_Click(null,null);
                    else if (tbRight.SelectedIndex == 1) btnStartInventory_Click(null, null);
                }
            });
        }

        private void ReceivedReadTagData(CommandType commandType, ResultCode resultCode, TagData tagData, string[] readMemory)
        {
            // Fills the result fields of whichever Operation tab issued the command, then logs the
            // outcome only when it is not CMD_SUCCESS.
            this.Dispatcher.Invoke(() =>
            {

                var retMessage = Enum.GetName(typeof(ResultCode), resultCode);
                var command = Enum.GetName(typeof(CommandType), commandType);

                // Both memory labels are cleared first so words from a previous read do not
                // remain.
                lblReadMemory1.Content = lblReadMemory2.Content = "";

                switch (commandType)
                {
                    case CommandType.CMD_READ:

                        txtReadData.Text = tagData.EPC;
                        lblReadRssi.Content = cbReadReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                        lblReadPhase.Content = cbReadReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";

                        // Words 0 to 8 go to the first label and 9 to 16 to the second, each
                        // prefixed with a space; anything past 17 words is dropped. Example: 10
                        // words put 9 on line one and 1 on line two.
                        if (readMemory != null && readMemory.Length > 0)
                        {
                            for (int i = 0; i < readMemory.Length; i++)
                            {
                                if (i <= 8) lblReadMemory1.Content = lblReadMemory1.Content.ToString() + " " + readMemory[i];
                                else if (i <= 16) lblReadMemory2.Content = lblReadMemory2.Content.ToString() + " " + readMemory[i];
                                else break;
                            }
                        }

                        break;
                    // Write, lock, kill and permalock share one branch. The visible left tab
                    // decides which fields get the tag data: 4 is the write tab and 5 the lock
                    // tab.
                    case CommandType.CMD_WRITE:
                    case CommandType.CmdLockTag:
                    case CommandType.CmdKillTag:
                    case CommandType.CmdPermalockTag:

                        if (tbLeft.SelectedIndex == 4)
                        {
                            txtWriteReadData.Text = tagData.EPC;
                            lblWriteRssi.Content = cbWriteReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                            lblWritePhase.Content = cbWriteReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";

                            if (readMemory != null && readMemory.Length > 0)
                            {
                                for (int i = 0; i < readMemory.Length; i++)
                                {
                                    if (i <= 8) lblReadMemory1.Content = lblReadMemory1.Content.ToString() + " " + readMemory[i];
                                    else if (i <= 16) lblReadMemory2.Content = lblReadMemory2.Content.ToString() + " " + readMemory[i];
                                    else break;
                                }
                            }
                        }
                        else if (tbLeft.SelectedIndex == 5)
                        {
                            txtLockReadData.Text = tagData.EPC;
                            lblLockRssi.Content = cbLockReportRssi.IsChecked == true ? tagData.Rssi.ToString("F1") + " dB" : "";
                            lblLockPhase.Content = cbLockReportRssi.IsChecked == true ? tagData.Phase.ToString("F0") + " °" : "";
                            if (readMemory != null && readMemory.Length > 0)
                            {
                                for (int i = 0; i < readMemory.Length; i++)
                                {
                                    if (i <= 8) lblReadMemory1.Content = lblReadMemory1.Content.ToString() + " " + readMemory[i];
                                    else if (i <= 16) lblReadMemory2.Content = lblReadMemory2.Content.ToString() + " " + readMemory[i];
                                    else break;
                                }
                            }
                        }

                        break;
                }

                // Only failures are logged here; success messages come from the dedicated result
                // callbacks.
                if (resultCode != ResultCode.CMD_SUCCESS)
                {
                    ShowMessage(command + ": " + retMessage);
                }

            });
        }

        /// <summary>
        /// min and max are in tenths of a dB. Example: 50 to 300 gives 26 entries, "5.0 dB" through
        /// "30.0 dB" in 1 dB steps. The same list feeds all four power combos, so their indexes
        /// line up.
        /// </summary>
        private void ReceivedPowerRange(int min, int max)
        {
            this.Dispatcher.Invoke(() =>
            {
                List<string> powerGainDataSource = new List<string>();
                for (int i = min; i <= max; i += 10)
                {
                    powerGainDataSource.Add((i / 10f).ToString("#0.0") + " dB");
                }
                cmbPowerGain.ItemsSource = powerGainDataSource;
                cmbReadPowerGain.ItemsSource = powerGainDataSource;
                cmbWritePowerGain.ItemsSource = powerGainDataSource;
                cmbLockPowerGain.ItemsSource = powerGainDataSource;

            });
        }

        private void ReceivedTagData(TagData tagData)
        {
            // Any exception from the merge, including one thrown inside the dispatcher call, is
            // written to the console and that report is dropped.
            try
            {

                this.Dispatcher.Invoke(() =>
                {
                    readTagCount++;

                    // A tag is identified by PC plus EPC. A repeat increases Count and keeps the
                    // newest TagData, so RSSI, phase and frequency show the latest read. A new tag
                    // gets Index = current count + 1, its 1-based order of first sight.
                    List<Tag> searchResult = TagList.Where(t => t.TagData.PC == tagData.PC && t.TagData.EPC == tagData.EPC).ToList();
                    if (searchResult.Count > 0)
                    {
                        for (int i = 0; i < searchResult.Count; i++)
                        {
                            int index = TagList.IndexOf(searchResult[i]);
                            TagList[index].Count += 1;
                            TagList[index].TagData = tagData;
                        }
                    }
                    else
                    {
                        Tag tag = new Tag() { Index = TagList.Count + 1, TagData = tagData, Count = 1 };
                        TagList.Add(tag);
                    }

                    // Setting ItemsSource to null and back makes the grid rebind and show the
                    // changed Count and TagData values.
                    dgTags.ItemsSource = null;
                    dgTags.ItemsSource = TagList;
                    lblTagCount.Content = TagList.Count;
                    lblReadCount.Content = readTagCount;
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReceivedTagData: " + ex.Message);
            }

        }

        private void ReceivedStartInventoryResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Start inventory succeed.");
            });
        }

        private void ReceivedSession(int session)
        {

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received session.");
                // The index is the session number. Setting it raises
                // cmbIvtSession_SelectionChanged, which sends that session back to the device.
                cmbIvtSession.SelectedIndex = session;
            });
        }

        private void ReceivedPowerGain(int power)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received power gain.");
                // Device power is in tenths of a dB and is matched by its text: 250 becomes "25.0
                // dB". IndexOf gives -1 when the power range has not been received or the value is
                // not in the list, and that clears all four selections.
                int psIndex = cmbPowerGain.Items.IndexOf((power / 10f).ToString("#0.0") + " dB");
                // Recorded before the selections change so the SelectionChanged handler can
                // recognise this update.
                ReceivedPowerGainIndex = psIndex;
                cmbPowerGain.SelectedIndex = psIndex;
                cmbReadPowerGain.SelectedIndex = psIndex;
                cmbWritePowerGain.SelectedIndex = psIndex;
                cmbLockPowerGain.SelectedIndex = psIndex;

            });
        }

        private void ReceivedSetInventoryTimeResult()
        {

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set inventory time succeed.");
            });
        }

        private void ReceivedSetOperationTimeResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set operation time succeed.");
                if (!string.IsNullOrEmpty(SetOperationTimeValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.OperationTime = SetOperationTimeValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }
            });
        }

        private void ReceivedSetPowerGainResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Cleared so the power read back by GetPower below updates the combos and is
                // recorded again.
                ReceivedPowerGainIndex = -1;
                ShowMessage("Set power succeed.");
                if (!string.IsNullOrEmpty(SetPowerGainValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.PowerGain = SetPowerGainValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }

                // Reads the power back so all four combos show the value the device now holds.
                Device.GetPower();
            });
        }

        private void ReceivedSetInventoryModeResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set inventory mode succeed.");
                if (!string.IsNullOrEmpty(SetContinuousModeValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.ContinuousMode = SetContinuousModeValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }
            });
            // Runs on the callback's own thread after the dispatcher work and refreshes
            // cbContinuousMode from the device.
            Device.GetInventoryMode();

        }

        private void ReceivedSetSessionFlagResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set session flag succeed.");
                if (!string.IsNullOrEmpty(SetSessionFlagValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.SessionFlag = SetSessionFlagValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }
            });
        }

        private void ReceivedSetRssiOnOffResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set rssi on off succeed.");
                if (!string.IsNullOrEmpty(SetRssiValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.ReportRssi = SetRssiValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }
                // Reading RSSI back updates the grid columns and all four RSSI checkboxes.
                Device.GetRssiOnOff();
            });
        }

        private void ReceivedSetSessionResult()
        {

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set session succeed.");
                if (!string.IsNullOrEmpty(SetSessionValue))
                {
                    AsReaderP23_Demo.Properties.Settings.Default.Session = SetSessionValue;
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }
            });
        }

        private void ReceivedSessionFlag(int sessionFlag)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received session flag.");
                cmbSessionFlag.SelectedIndex = sessionFlag;
            });
        }

        private void ReceivedRssiOnOff(RssiOnOff onOff)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received report rssi.");
                // Columns 5 to 7 are the RSSI, phase and frequency columns (the same indexes
                // ExportCSV maps), and they are shown only while RSSI reporting is on. All four
                // RSSI checkboxes follow the device.
                dgTags.Columns[5].Visibility = dgTags.Columns[6].Visibility = dgTags.Columns[7].Visibility = onOff == RssiOnOff.ON ? Visibility.Visible : Visibility.Hidden;
                cbReportRssi.IsChecked = cbReadReportRssi.IsChecked = cbWriteReportRssi.IsChecked
                    = cbLockReportRssi.IsChecked
                    = onOff == RssiOnOff.ON;
            });
        }

        private void ReceivedInventoryMode(InventoryMode mode)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received inventory mode.");
                cbContinuousMode.IsChecked = mode == InventoryMode.CONTINUOUS;
            });
        }

        private void ReceivedOperationTime(int operationTime)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Received operation time.");
                // One operation time is shared: the inventory, read, write and lock boxes all show
                // the reported value.
                txtOperationTime.Text = txtReadOperationTime.Text = txtWriteOperationTime.Text = txtLockOperationTime.Text =operationTime.ToString();
            });
        }

        private void ReceivedKillResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Kill tag succeed.");
            });
        }

        private void ReceivedLockResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Lock and Unlock both end here, so the text comes from actionType, for example
                // "Unlock succeed.".
                ShowMessage(Enum.GetName(typeof(ActionType), actionType) + " succeed.");
            });
        }

        private void ReceivedWriteResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                // A write ends on success as well as on stop, so the caption is restored here.
                btnWrite.Content = "Write";
                ShowMessage("Write tag succeed.");
            });
        }

        private void ReceivedReadResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Read tag succeed.");
            });
        }

        private void ReceivedSetPasswordResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set password succeed.");
            });
        }

        /// <summary>
        /// Settings are saved on the callback's thread before the UI update. The mask is then read
        /// back so the controls show what the device holds.
        /// </summary>
        private void ReceivedSetEPCMaskResult()
        {
            //将设置好的mask值保存
            AsReaderP23_Demo.Properties.Settings.Default.MaskOffset = SetMaskOffsetValue.ToString();
            AsReaderP23_Demo.Properties.Settings.Default.MaskData = SetMaskDataValue;
            AsReaderP23_Demo.Properties.Settings.Default.MaskLength = SetMaskLengthValue.ToString();
            AsReaderP23_Demo.Properties.Settings.Default.Save();

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Mask saved succeed.");
                Device.GetEPCMaskData();
            });
        }

        private void ReceivedClearEPCMaskResult()
        {
            // Clearing also empties the saved mask, so InitMask will not restore it on the next
            // connect.
            AsReaderP23_Demo.Properties.Settings.Default.MaskOffset = "";
            AsReaderP23_Demo.Properties.Settings.Default.MaskData = "";
            AsReaderP23_Demo.Properties.Settings.Default.MaskLength = "";
            AsReaderP23_Demo.Properties.Settings.Default.Save();

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Clear EPC mask data succeed.");
                cmbMaskOffset.SelectedIndex = -1;
                txtMaskData.Text = "";
                cmbMaskLength.SelectedIndex = -1;
            });
        }

        private void ReceivedEPCMaskData(int maskOffset, string maskData, int maskLength)
        {
            this.Dispatcher.Invoke(() =>
            {
                // SelectedValue matches the dictionary keys, so an offset or length that is not a
                // multiple of 16 bits from 0 to 240 leaves no selection.
                cmbMaskOffset.SelectedValue = maskOffset;
                txtMaskData.Text = maskData;
                cmbMaskLength.SelectedValue = maskLength;
            });
        }

        /// <summary>
        /// Bytes are decoded with the encoding chosen at scan start. The merge is posted through
        /// Task.Run and then the dispatcher, so the library's callback returns without waiting for
        /// the UI.
        /// </summary>
        private void ReceivedBarcodeData(byte[] barcodeData, string typeName)
        {
            try
            {
                Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Trailing CR and LF are stripped before the comparison, so the same code
                        // with or without a line ending counts as one entry.
                        string value = encoding.GetString(barcodeData).TrimEnd('\r', '\n');
                        // Duplicates are matched by decoded text and type name together; the same
                        // text under two barcode types gives two rows.
                        List<int> searchIndexResult = BarcodeList.Where(t => t.BarcodeData == value && t.TypeName == typeName).Select(t => BarcodeList.IndexOf(t)).ToList();

                        if (searchIndexResult.Count > 0)
                        {
                            foreach (int searchIndex in searchIndexResult)
                            {
                                BarcodeList[searchIndex].Count += 1;
                            }
                        }
                        else
                        {
                            Barcode barcode = new Barcode() { Index = BarcodeList.Count + 1, BarcodeData = value, TypeName = typeName,Count=1 };
                            BarcodeList.Add(barcode);
                        }
                        dgBarcodes.ItemsSource = null;
                        dgBarcodes.ItemsSource = BarcodeList;
                        lblBacodeCnt.Content = BarcodeList.Count.ToString();
                    });
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReceivedBarcode:" + ex.Message);
            }
        }

        /// <summary>
        /// Vertical offset from the previous scroll event, used to tell scrolling down from
        /// scrolling up.
        /// </summary>
        private double preOffet = 0;
        private void dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = (DataGrid)sender;
                double offset = e.VerticalOffset;
                // When the view stays put or moves down, it jumps to the last item so new rows
                // stay in view. Scrolling up leaves the view where the user put it.
                if (e.VerticalOffset >= 0 && offset >= preOffet)
                {
                    dataGrid.Items.MoveCurrentToLast();
                    if (dataGrid.Items.CurrentItem != null)
                    {
                        object currItem = dataGrid.Items.CurrentItem;
                        dataGrid.ScrollIntoView(currItem);
                        dataGrid.UpdateLayout();
                    }
                }
                preOffet = offset;
            }
            catch (Exception ex)
            {
                Console.WriteLine("dataGrid_ScrollChanged:" + ex.Message);
            }
        }

        private void ReceivedStartBarcodeScanResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                // In rescan mode a start is sent every timer period, so the success message is
                // suppressed to keep the log readable.
                if (cmbRescanTime.SelectedIndex > 0) return;
                ShowMessage("Start Barcode Scan succeed.");
            });
        }

        private void ReceivedStopResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Restores the caption of whichever operation actionType names; any other value
                // changes no caption.
                switch (actionType)
                {
                    case ActionType.Read:
                        btnRead.Content = "Read";
                        break;
                    case ActionType.Write:
                        btnWrite.Content = "Write";
                        break;
                    case ActionType.Lock:
                        btnLock.Content = "Lock";
                        break;
                    case ActionType.Unlock:
                        btnUnLock.Content = "Unlock";
                        break;
                    case ActionType.Permalock:
                        btnPermalock.Content = "Permalock";
                        break;
                    case ActionType.Kill:
                        btnKill.Content = "Kill";
                        break;
                    case ActionType.Set_Access_Password:
                        btnSetAccessPwd.Content = "Set Access Password";
                        break;
                    case ActionType.Set_Kill_Password:
                        btnSetKillPwd.Content = "Set Kill Password";
                        break;
                }
                // During a periodic rescan each scan ends with a stop reply, and while the button
                // still reads "Stop Scan" that reply is ignored so scanning continues. A user stop
                // sets the caption to "Start Scan" in the same click, so its reply falls through
                // to the reset below.
                if (btnScanBarcode.Content.ToString() == "Stop Scan" && cmbRescanTime.SelectedIndex > 0) return;

                ShowMessage("Stop succeed.");
                btnScanBarcode.Content = "Start Scan";
                btnInventory.Content = "Start";
                // A stop also ends any rescan timer and the inventory clock.
                if (TRescanBarcodeTimer != null)
                {
                    TRescanBarcodeTimer.Dispose();
                    TRescanBarcodeTimer = null;
                }
                if (STimerInventory != null)
                    STimerInventory.Stop();
            });
        }

        private void ReceivedSetBarcodeTimeoutResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Barcode Timeout succeed.");

                // Saved unconditionally, unlike the callbacks that check for an empty pending
                // value.
                AsReaderP23_Demo.Properties.Settings.Default.BarcodeTimeout = SetBarcodeTimeoutValue;
                AsReaderP23_Demo.Properties.Settings.Default.Save();
            });
        }

        private void ReceivedSetAutoOffTimeResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Auto Off Time succeed.");

                AsReaderP23_Demo.Properties.Settings.Default.AutoOffTime = SetAutoOffTimeValue;
                AsReaderP23_Demo.Properties.Settings.Default.Save();
            });
        }

        private void ReceivedSetAutoOffSleepResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Sleep Time succeed.");

                AsReaderP23_Demo.Properties.Settings.Default.SleepTime = SetSleepTimeValue;
                AsReaderP23_Demo.Properties.Settings.Default.Save();
            });
        }

        private void ReceivedSetIdleTimeResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Idle Time succeed.");

                AsReaderP23_Demo.Properties.Settings.Default.IdleTime = SetIdleTimeValue;
                AsReaderP23_Demo.Properties.Settings.Default.Save();
            });
        }

        private void ReceivedSetBuzzerResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Buzzer succeed.");

                AsReaderP23_Demo.Properties.Settings.Default.Buzzer = SetBuzzerValue;
                AsReaderP23_Demo.Properties.Settings.Default.Save();
            });
        }

        private void ReceivedSetFrequencyResult()
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Set Frequency succeed.");

                // Nothing is saved when no frequency request recorded a mode. The assigned channel
                // string is kept only for the assigned ("0") mode.
                if (SetFrequencyAutomaticValue != null)
                {
                    AsReaderP23_Demo.Properties.Settings.Default.FrequencyAutomatic = SetFrequencyAutomaticValue;
                    if (SetFrequencyAutomaticValue == "0")
                    {
                        AsReaderP23_Demo.Properties.Settings.Default.LBTChannel = SetFrequencyAssignedValue;
                    }
                    AsReaderP23_Demo.Properties.Settings.Default.Save();
                }

            });
        }

        private void ReceivedRestoreFactorySettings()
        {
            // GetOption runs on the callback's thread, pauses included, and refreshes the Option
            // controls from the device. SetOption then copies the controls into the settings on
            // the UI thread.
            GetOption();

            this.Dispatcher.Invoke(() =>
            {
                ShowMessage("Restore Factory Settings succeed.");

                SetOption();
            });
        }

        private void ReceivedFrequency(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // "0" or an empty reply means automatic channel selection; the channel list is
                // left as it was.
                if (data == "0" || data == "") cbFrequencyAuto.IsChecked = true;
                else
                {
                    curFrequency = data;
                    if (freqArr != null && freqArr.Length > 0)
                    {
                        lblLBTChannel.Visibility = Visibility.Visible;
                        lvBTChannel.Visibility = Visibility.Visible;
                        KVFrequencyList = new List<Bind>();

                        bool isChecked = false;
                        for (int i = 0; i < freqArr.Length; i++)
                        {
                            // This is a substring test on 1-based channel numbers: with
                            // curFrequency "13", the channels at index 0 and 2 are checked.
                            if (curFrequency.IndexOf((i + 1).ToString()) >= 0) isChecked = true;
                            else isChecked = false;
                            KVFrequencyList.Add(new Bind { Id = i, Value = freqArr[i], isChecked = isChecked });
                        }
                        lvBTChannel.ItemsSource = KVFrequencyList;
                    }
                }
            });
        }

        private void ReceivedFrequencyList(string[] arr)
        {
            // Channel names and the current frequency may arrive in either order. This builds the
            // list with whatever curFrequency holds, and ReceivedFrequency rebuilds it once the
            // frequency is known.
            this.Dispatcher.Invoke(() =>
            {
                freqArr = arr;

                KVFrequencyList = new List<Bind>();

                bool isChecked = false;
                for (int i = 0; i < arr.Length; i++)
                {
                    if (curFrequency != "" && curFrequency.IndexOf((i + 1).ToString()) >= 0) isChecked = true;
                    else isChecked = false;
                    KVFrequencyList.Add(new Bind { Id = i, Value = arr[i], isChecked = isChecked });
                }
                lvBTChannel.ItemsSource = KVFrequencyList;
            });
        }

        private void ReceivedBarcodeScanTime(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Shown in txtBarcodeTimeout, the same field that Option save sends with
                // SetBarcodeTimeout.
                txtBarcodeTimeout.Text = data.ToString();
            });
        }

        private void ReceivedBaudRateList(string[] list)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbOptionBaudRate.ItemsSource = list;
            });
        }

        private void ReceivedBaudRate(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The value is used as an index into the list from ReceivedBaudRateList.
                cmbOptionBaudRate.SelectedIndex = data;
            });
        }

        private void ReceivedLinkProfile(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Selects by text, so the reported number has to be one of the profiles 0 to 3.
                cmbLinkProfile.Text = data.ToString();
            });
        }

        private void ReceivedBattery(int battery)
        {
            this.Dispatcher.Invoke(() =>
            {
                ShowMessage($"battery:{battery}");
                // Levels 1 to 4 pick the matching image; any other value, 0 included, shows the
                // empty battery.
                if (battery == 1)
                {
                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery1.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == 2)
                {
                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery2.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == 3)
                {
                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery3.png", UriKind.RelativeOrAbsolute));
                }
                else if (battery == 4)
                {
                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery4.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery0.png", UriKind.RelativeOrAbsolute));
                }
            });
        }

        private void ReceivedBuzzer(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The reported value is used directly as the combo index.
                cmbBuzzer.SelectedIndex = data;
            });
        }

        private void ReceivedAutoOffSleep(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtSleepTime.Text = data.ToString();
            });
        }
        private void ReceivedAutoOffTime(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtAutoOffTime.Text = data.ToString();
            });
        }
        private void ReceivedQValue(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbQValue.SelectedIndex = data;
            });
        }
        private void ReceivedQMaxValue(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbMaxQ.SelectedIndex = data;
            });
        }
        private void ReceivedQMinValue(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                cmbMinQ.SelectedIndex = data;
            });
        }
        private void ReceivedInventoryTime(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
            });
        }
        private void ReceivedIdleTime(int data)
        {
            this.Dispatcher.Invoke(() =>
            {
                txtIdle.Text = data.ToString();
            });
        }
        private void ReceivedHardVersion(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblHardVer.Content = data;
            });
        }
        private void ReceivedFirmwareVersion(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblFirmwareVer.Content = data;
            });
        }
        private void ReceivedRegionCountry(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblRegionCoutry.Content = data;
            });
        }
        private void ReceivedSerialNumber(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblSN.Content = data;
            });
        }
        private void ReceivedRFIDModuleVersion(string data)
        {
            this.Dispatcher.Invoke(() =>
            {
                lblUhfHf.Content = data;
            });
        }

        /// <summary>
        /// 获取Information信息
        /// </summary>
        private void GetInformations()
        {
            // Five queries 50 ms apart, each reply filling one label through its callback. The
            // pauses block the calling thread, so the tab click runs this on a pool thread.
            Device.GetFirmwareVersion();
            Thread.Sleep(50);

            Device.GetHardVersion();
            Thread.Sleep(50);

            Device.GetRegionCountry();
            Thread.Sleep(50);

            Device.GetSerialNumber();
            Thread.Sleep(50);

            Device.GetUhfHfVersion();
            Thread.Sleep(50);
        }

        /// <summary>
        /// 获取Option信息
        /// </summary>
        private void GetOption()
        {
            // Twelve queries spaced 300 ms apart, about 3.6 s in all, so callers run this on a
            // background task. Replies fill the controls through the Received* callbacks.
            Device.GetBuzzer();
            Thread.Sleep(300);

            Device.GetIdleTime();
            Thread.Sleep(300);

            Device.GetAutoOffSleep();
            Thread.Sleep(300);

            Device.GetAutoOffTime();
            Thread.Sleep(300);

            Device.GetQValue();
            Thread.Sleep(300);

            Device.GetQMaxValue();
            Thread.Sleep(300);

            Device.GetQMinValue();
            Thread.Sleep(300);

            Device.GetLinkProfile();
            Thread.Sleep(300);

            Device.GetBarcodeScanTime();
            Thread.Sleep(300);

            //GET BAUD RATE
            Device.GetBaudRate();
            Thread.Sleep(300);

            //GET FREQUENCY
            Device.GetFrequencyList();
            Thread.Sleep(300);

            //GET Inventory time
            Device.GetInventoryTime();
            Thread.Sleep(300);

            //GET FREQUENCY 也会回调Frequency
            Device.GetFrequency();


            // Battery interval and default link profile are not device values and come from the
            // settings. A link profile that does not parse leaves -1 and no selection.
            this.Dispatcher.Invoke(() =>
            {
                txtBatteryInterval.Text = AsReaderP23_Demo.Properties.Settings.Default.BatteryInterval;
                int linkProfileIndex = -1;
                int.TryParse(AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile, out linkProfileIndex);
                cmbDefaultLinkProfile.SelectedIndex = linkProfileIndex;
            });
        }

        /// <summary>
        /// Tab Selected Reading Tag Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabInventory_Clicked(object sender, RoutedEventArgs e)
        {
            if (isConnected)
            {
                // PC column visibility follows the checkbox, then the current RFID settings are
                // read. The 50 ms pauses in GetRFIDSettings run on the UI thread here.
                if (cbDisplayPC.IsChecked == true)
                    dgTags.Columns[3].Visibility = Visibility.Visible;
                else
                    dgTags.Columns[3].Visibility = Visibility.Hidden;

                GetRFIDSettings();
            }
        }

        /// <summary>
        /// Information Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabItemInfo_Clicked(object sender, RoutedEventArgs e)
        {
            if (isConnected)
            {
                ClearInformation();
                // Runs on a pool thread because GetInformations sleeps between commands.
                Task.Run(() =>
                {
                    GetInformations();
                });
            }
        }

        /// <summary>
        /// EPC Mask Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabItemMask_Clicked(object sender, RoutedEventArgs e)
        {
            if (isConnected)
            {
                Device.GetEPCMaskData();
            }
        }

        /// <summary>
        /// 频道自动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbFrequencyAuto_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            lblLBTChannel.Visibility = cb.IsChecked == true ? Visibility.Hidden : Visibility.Visible;
            lvBTChannel.Visibility = cb.IsChecked == true ? Visibility.Hidden : Visibility.Visible;

        }

        /// <summary>
        /// Option Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabItemOption_Clicked(object sender, RoutedEventArgs e)
        {
            if (isConnected)
            {
                // ClearOption empties the controls first; the background GetOption then refills
                // them as replies arrive.
                ClearOption();
                Task.Run(() =>
                {
                    GetOption();
                });
            }
        }

        /// <summary>
        /// Button Mask Save Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaskSave_Click(object sender, RoutedEventArgs e)
        {
            // Requires mask data, and its length in 4-hex-digit words must equal the selected
            // length in 16-bit words. Example: 32 bits needs 2 words, so 8 hex characters. With
            // integer division, 9 to 11 characters also count as 2 words.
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
                // The old mask is cleared 50 ms before the new one is sent. The pending fields are
                // filled first so ReceivedSetEPCMaskResult can save them.
                Device.ClearEPCMaskData();
                Thread.Sleep(50);

                SetMaskOffsetValue = Convert.ToInt32(cmbMaskOffset.SelectedValue);
                SetMaskDataValue = txtMaskData.Text.Trim();
                SetMaskLengthValue = Convert.ToInt32(cmbMaskLength.SelectedValue);

                Device.SetEPCMaskData(SetMaskOffsetValue, SetMaskDataValue, SetMaskLengthValue);
            }
        }

        /// <summary>
        /// Button Mask Clear Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaskClear_Click(object sender, RoutedEventArgs e)
        {
            Device.ClearEPCMaskData();
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Both a port and a baud rate must be chosen; the rate is parsed from the combo text.
            if (cmbPorts.SelectedIndex < 0 || cmbBaundrate.SelectedIndex < 0)
            {
                ShowMessage("Connect parameters can not be null.");
            }
            else
            {
                // 0 means success. Any other code only logs a failure and leaves isConnected
                // false.
                uint result = Device.Connect(cmbPorts.Text, Convert.ToInt32(cmbBaundrate.Text));
                if (result == 0)
                {
                    ShowMessage("Connect succeed.");
                    isConnected = true;

                    // Battery polling starts only when the saved interval is positive.
                    if (SettingBatteryInterval > 0)
                    {
                        SetBatteryInterverTimer(SettingBatteryInterval);
                        GetBatteryTimer.Start();
                    }

                    ClearInformation();
                    ClearOption();
                    EnableControllers();

                    // The connect sequence runs on a pool thread with 50 ms between steps:
                    // battery, baud-rate list and power range (which fills the power combos before
                    // any power value is read). Then device information, restore of saved options
                    // and mask, a read-back of the options, and finally restore and read-back of
                    // the RFID settings.
                    Task.Run(() =>
                    {
                        Device.GetBattery();
                        Thread.Sleep(50);

                        Device.GetBaudRateList();
                        Thread.Sleep(50);

                        Device.GetPowerRange();
                        Thread.Sleep(50);
                        GetInformations();
                        Thread.Sleep(50);

                        InitOption();
                        Thread.Sleep(50);

                        InitMask();
                        Thread.Sleep(50);

                        GetOption();
                        Thread.Sleep(50);

                        SetRFIDSetting();
                        Thread.Sleep(50);
                        GetRFIDSettings();
                    });
                }
                else
                {
                    ShowMessage("Connect Failed.");
                }
            }
        }

        private void InitMask()
        {
            // Any mask on the device is cleared first. It is set again only when all three saved
            // values exist, both numbers parse, and data length / 4 equals length / 16.
            Device.ClearEPCMaskData();

            string offset = AsReaderP23_Demo.Properties.Settings.Default.MaskOffset;
            string data = AsReaderP23_Demo.Properties.Settings.Default.MaskData;
            string length = AsReaderP23_Demo.Properties.Settings.Default.MaskLength;

            if (!string.IsNullOrEmpty(offset) && !string.IsNullOrEmpty(data) && !string.IsNullOrEmpty(length))
            {
                int offsetValue;
                int lengthValue;
                if (int.TryParse(offset, out offsetValue) && int.TryParse(length, out lengthValue))
                {
                    if (data.Length / 4 == lengthValue / 16)
                    {
                        // Pause after the clear. The pending fields are filled so the success
                        // callback saves the same values again.
                        Thread.Sleep(100);
                        SetMaskOffsetValue = offsetValue;
                        SetMaskDataValue = data;
                        SetMaskLengthValue = lengthValue;
                        Device.SetEPCMaskData(offsetValue, data, lengthValue);
                    }
                }
            }
        }

        private void InitOption()
        {
            // "1" selects automatic channels; otherwise a saved channel string, if any, is sent as
            // the assigned channels.
            if (AsReaderP23_Demo.Properties.Settings.Default.FrequencyAutomatic == "1") Device.SetFrequencyAutomatic();
            else if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.LBTChannel)) SetFrequencyAssigned(AsReaderP23_Demo.Properties.Settings.Default.LBTChannel);
            Thread.Sleep(50);

            BuzzerStatus buzzerStatus;
            // Enum.TryParse accepts the saved index text or an enum name, and the pending value is
            // stored as the numeric value.
            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.Buzzer) && Enum.TryParse(AsReaderP23_Demo.Properties.Settings.Default.Buzzer, out buzzerStatus)) { SetBuzzerValue = ((int)buzzerStatus).ToString(); Device.SetBuzzer(buzzerStatus); }
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.IdleTime)) SetIdleTime(AsReaderP23_Demo.Properties.Settings.Default.IdleTime);
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.SleepTime)) SetSleepTime(AsReaderP23_Demo.Properties.Settings.Default.SleepTime);
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.AutoOffTime)) SetAutoOffTime(AsReaderP23_Demo.Properties.Settings.Default.AutoOffTime);
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.QValue)) SetQValue(AsReaderP23_Demo.Properties.Settings.Default.QValue);
            Thread.Sleep(50);

            // A saved default link profile wins over the last profile that was set.
            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile)) SetLinkProfile(AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile);
            else if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.LinkProfile)) SetLinkProfile(AsReaderP23_Demo.Properties.Settings.Default.LinkProfile);
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.BarcodeTimeout)) SetBarcodeTimeout(AsReaderP23_Demo.Properties.Settings.Default.BarcodeTimeout);
            Thread.Sleep(50);

            if (!string.IsNullOrEmpty(AsReaderP23_Demo.Properties.Settings.Default.BaudRate)) SetBaudRate(AsReaderP23_Demo.Properties.Settings.Default.BaudRate);
            Thread.Sleep(50);
        }

        /// <summary>
        /// 从界面取option数值并保存
        /// </summary>
        private void SetOption()
        {
            // Copies the current Option controls into the settings. Indexes are saved as text, so
            // an empty combo is saved as "-1".
            AsReaderP23_Demo.Properties.Settings.Default.FrequencyAutomatic = cbFrequencyAuto.IsChecked == true ? "1" : "0";
            if (cbFrequencyAuto.IsChecked == false)
            {
                // The channel string is saved only when automatic selection is off.
                AsReaderP23_Demo.Properties.Settings.Default.LBTChannel = GetLBTChannels();
            }

            AsReaderP23_Demo.Properties.Settings.Default.Buzzer = cmbBuzzer.SelectedIndex.ToString();

            AsReaderP23_Demo.Properties.Settings.Default.IdleTime = txtIdle.Text;
            AsReaderP23_Demo.Properties.Settings.Default.SleepTime = txtSleepTime.Text;
            AsReaderP23_Demo.Properties.Settings.Default.BatteryInterval = _batteryInterval.ToString();
            AsReaderP23_Demo.Properties.Settings.Default.AutoOffTime = txtAutoOffTime.Text;

            AsReaderP23_Demo.Properties.Settings.Default.QValue = cmbQValue.SelectedIndex.ToString();

            AsReaderP23_Demo.Properties.Settings.Default.LinkProfile = cmbLinkProfile.SelectedIndex.ToString();
            AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile = _defaultLinkProfile.ToString();

            AsReaderP23_Demo.Properties.Settings.Default.BarcodeTimeout = txtBarcodeTimeout.Text;

            AsReaderP23_Demo.Properties.Settings.Default.BaudRate = cmbOptionBaudRate.SelectedIndex.ToString();

            AsReaderP23_Demo.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// 取现在设置的所有RFID参数（点击Inventory框，通讯前）
        /// </summary>
        private void GetRFIDSettings()
        {
            // Six queries 50 ms apart; the replies update the power, session, session flag,
            // operation time, inventory mode and RSSI controls.
            Device.GetPower();
            Thread.Sleep(50);

            Device.GetSession();
            Thread.Sleep(50);

            Device.GetSessionFlag();
            Thread.Sleep(50);

            Device.GetOperationTime();
            Thread.Sleep(50);

            Device.GetInventoryMode();
            Thread.Sleep(50);

            Device.GetRssiOnOff();
        }

        private void SetRFIDSetting()
        {
            // Pushes each saved RFID setting that is not empty and blocks until the inner task
            // ends. Each Set* helper needs the UI thread through Dispatcher.Invoke, so this is
            // called from the background connect task and not from the UI thread.
            Task.Run(() =>
            {
                if (AsReaderP23_Demo.Properties.Settings.Default.PowerGain != "") SetPowerGain(AsReaderP23_Demo.Properties.Settings.Default.PowerGain);
                Thread.Sleep(50);

                if (AsReaderP23_Demo.Properties.Settings.Default.Session != "") SetSession(AsReaderP23_Demo.Properties.Settings.Default.Session);
                Thread.Sleep(50);

                if (AsReaderP23_Demo.Properties.Settings.Default.SessionFlag != "") SetSessionFlag(AsReaderP23_Demo.Properties.Settings.Default.SessionFlag);
                Thread.Sleep(50);

                if (AsReaderP23_Demo.Properties.Settings.Default.OperationTime != "") SetOperationTime(AsReaderP23_Demo.Properties.Settings.Default.OperationTime);
                Thread.Sleep(50);

                if (AsReaderP23_Demo.Properties.Settings.Default.ContinuousMode != "") SetContinuousMode(AsReaderP23_Demo.Properties.Settings.Default.ContinuousMode);
                Thread.Sleep(50);

                if (AsReaderP23_Demo.Properties.Settings.Default.ReportRssi != "") SetReportRssi(AsReaderP23_Demo.Properties.Settings.Default.ReportRssi);
                Thread.Sleep(50);

            }).Wait();
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A running inventory or scan is stopped first by calling its own toggle handler,
                // so captions, timers and Device.Stop follow the usual path.
                if (tbRight.SelectedIndex == 1 && btnInventory.Content.ToString() == "Stop") btnStartInventory_Click(null, null);
                if (tbRight.SelectedIndex == 0 && btnScanBarcode.Content.ToString() == "Stop Scan") btnScanBarcode_Click(null, null);

                // 0 means success; on failure the page stays connected and battery polling
                // continues.
                uint result = Device.Disconnect();
                if (result == 0)
                {
                    ShowMessage("Disconnect succeed.");
                    isConnected = false;

                    imgBattery.Source = new BitmapImage(new Uri("Resources/battery0.png", UriKind.RelativeOrAbsolute));

                    EnableControllers();
                    if (GetBatteryTimer != null)
                        GetBatteryTimer.Stop();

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
        /// Scan Barcode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScanBarcode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button caption holds the state: "Start Scan" means idle.
                if (btnScanBarcode.Content.ToString() == "Start Scan")
                {
                    // The encoding stays fixed for the whole scan; later radio changes take effect
                    // on the next start.
                    this.encoding = rbASCII.IsChecked == true? Encoding.ASCII : (rbUTF8.IsChecked == true? Encoding.UTF8 :Encoding.GetEncoding("Shift-JIS"));

                    btnScanBarcode.Content = "Stop Scan";
                    // Index 0 ("Not Used") means a single scan; any other index starts periodic
                    // scanning.
                    if (cmbRescanTime.SelectedIndex == 0)
                        Device.StartBarcodeScan();
                    else
                        RescanBarcode();
                }
                else
                {
                    // The timer is disposed before Device.Stop so that no new start is sent after
                    // the stop.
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

        private void RescanTimeDo(object obj)
        {
            Device.StartBarcodeScan();
        }

        private void RescanBarcode()
        {
            try
            {
                // The timer fires at once (due time 0) and then repeats at the chosen period: "300
                // ms" gives 300. It calls Device.StartBarcodeScan from pool threads.
                TRescanBarcodeTimer = new System.Threading.Timer(new TimerCallback(RescanTimeDo), null, 0, int.Parse(cmbRescanTime.Text.Replace(" ms", "")));
            }
            catch (Exception ex)
            {
                ShowMessage("RescanBarcode:" + ex.Message);
            }
        }

        /// <summary>
        /// Restore
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRestoreFactorySettings_Click(object sender, RoutedEventArgs e)
        {
            // The options are blanked now. ReceivedRestoreFactorySettings reads them again and
            // saves them after the device confirms.
            ClearOption();
            Device.RestoreFactorySettings();
        }

        #region ValidateParameters
        /// <summary>
        /// 校验输入值
        /// </summary>
        /// <param name="data">要校验的值</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="name">项目名称</param>
        /// <returns></returns>
        private bool IsNumeric(string data, int? min, int? max, string name)
        {
            // Digits only, so signs, spaces and decimals fail. int.TryParse then rejects values
            // too large for int, and the range is checked only when both bounds are given.
            // Example: "1801" against 0~1800 fails as out of range.
            Regex r = new Regex("^[0-9]+$");
            if (!r.IsMatch(data))
            {
                ShowMessage(name + ": Please enter a numeric value.");
                return false;
            }
            int value;
            if (!int.TryParse(data, out value) || (max != null && min != null && (value > max || value < min)))
            {
                ShowMessage($"{name}: Value out of range({min}~{max}).");
                return false;
            }

            return true;
        }
        #endregion

        #region Device Parameters

        private void SetBuzzer()
        {

            // Runs through the dispatcher because btnOptionSave_Click calls it from a background
            // task and it reads cmbBuzzer.
            this.Dispatcher.Invoke(() =>
            {
                string name = "Buzzer";
                if (cmbBuzzer.SelectedIndex >= 0)
                {
                    SetBuzzerValue = cmbBuzzer.SelectedIndex.ToString();
                    Device.SetBuzzer((BuzzerStatus)cmbBuzzer.SelectedIndex);
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetIdleTime(string txtIdle)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Idle Time";
                // Range 0 to 65535. The pending value is recorded after the command is sent,
                // before any reply can be handled on this thread.
                if (txtIdle != "" && IsNumeric(txtIdle, 0, 65535, name))
                {
                    Device.SetIdleTime(txtIdle);
                    SetIdleTimeValue = txtIdle;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetSleepTime(string txtSleepTime)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Sleep Time";
                // Range 0 to 1800, sent with SetAutoOffSleep.
                if (txtSleepTime != "" && IsNumeric(txtSleepTime, 0, 1800, name))
                {
                    Device.SetAutoOffSleep(txtSleepTime);
                    SetSleepTimeValue = txtSleepTime;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetAutoOffTime(string txtAutoOffTime)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Auto Off Time";
                // Range 0 to 1800; the pending value is recorded before sending.
                if (txtAutoOffTime != "" && IsNumeric(txtAutoOffTime, 0, 1800, name))
                {
                    SetAutoOffTimeValue = txtAutoOffTime;
                    Device.SetAutoOffTime(txtAutoOffTime);
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetQValue(string QValue)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "QValue";
                int value = -1;
                if (string.IsNullOrEmpty(QValue))
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
                else if (int.TryParse(QValue, out value) && value >= 0)
                {
                    Device.SetQValue(QValue);
                    SetQValueValue = QValue;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter error.(value={QValue})");
                }
            });
        }

        private void SetLinkProfile(string linkProfile)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Link Profile";
                int value = -1;
                if (string.IsNullOrEmpty(linkProfile))
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
                else if (int.TryParse(linkProfile, out value) && value >= 0)
                {
                    Device.SetLinkProfile(linkProfile);
                    SetLinkProfileValue = linkProfile;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter error.(value={linkProfile})");
                }
            });
        }

        private void SetBarcodeTimeout(string txtBarcodeTimeout)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Barcode Timeout";

                if (txtBarcodeTimeout != "")
                {
                    // Range 4 to 300. An invalid value is reported only by IsNumeric's own
                    // message.
                    if (IsNumeric(txtBarcodeTimeout, 4, 300, name))
                    {
                        Device.SetBarcodeTimeout(txtBarcodeTimeout);
                        SetBarcodeTimeoutValue = txtBarcodeTimeout;
                    }
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetFrequencyAssigned()
        {

            this.Dispatcher.Invoke(() =>
            {
                // Reads the checked channels on the UI thread and keeps them for
                // ReceivedSetFrequencyResult to save.
                SetFrequencyAssignedValue = GetLBTChannels();
                Device.SetFrequencyAssigned(SetFrequencyAssignedValue);
            });
        }

        private string GetLBTChannels()
        {
            // Concatenates the 1-based numbers of the checked channels: Ids 0 and 2 checked give
            // "13". The result is empty when none are checked.
            StringBuilder curLBT = new StringBuilder();
            foreach (Bind item in lvBTChannel.Items)
            {
                if (item.isChecked)
                {
                    curLBT.Append((byte)(item.Id + 1));
                }
            }
            return curLBT.ToString();
        }

        private void SetFrequencyAssigned(string freList)
        {
            // Sends a saved channel string as it is; no pending value is recorded on this path.
            Device.SetFrequencyAssigned(freList);
        }

        private void SetBaudRate(string baudRateIndex)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Baud Rate";
                int value = -1;
                if (string.IsNullOrEmpty(baudRateIndex))
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
                else if (int.TryParse(baudRateIndex, out value) && value >= 0)
                {
                    // The value is an index into the device's baud-rate list, not a rate.
                    Device.SetBaudRate(value);
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter error.(value={baudRateIndex})");
                }
            });
        }

        private void SetPowerGain(string powerGainArgs)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Power Gain";
                double value = 0;
                // The text is in dB and is sent in tenths: "25.0" becomes 250, and the cast drops
                // finer fractions, so "25.07" also becomes 250.
                if (double.TryParse(powerGainArgs, out value))
                {
                    if (value >= 0)
                    {
                        Device.SetPowerGain((int)(value * 10));
                        SetPowerGainValue = powerGainArgs;
                    }
                    else
                    {
                        ShowMessage($"Set {name}: Parameter value error.(value={powerGainArgs})");
                    }
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter convert to double error.(value={powerGainArgs})");
                }
            });
        }

        private void SetSession(string session)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Session";
                int result = -1;
                // Only negative or non-numeric text is rejected. An index taken from the combo is
                // -1 when nothing is selected and is then refused.
                if (int.TryParse(session, out result))
                {
                    if (result >= 0)
                    {
                        Device.SetSession(result);
                        SetSessionValue = result.ToString();
                    }
                    else
                    {
                        ShowMessage($"Set {name}: Parameter value error.(value={session})");
                    }
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter convert to int error.(value={session})");
                }
            });
        }

        private void SetSessionFlag(string sessionFlag)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Session Flag";
                int result = -1;
                if (int.TryParse(sessionFlag, out result))
                {
                    if (result >= 0)
                    {
                        Device.SetSessionFlag(result);
                        SetSessionFlagValue = result.ToString();
                    }
                    else
                    {
                        ShowMessage($"Set {name}: Parameter value error.(value={sessionFlag})");
                    }
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter convert to int error.(value={sessionFlag})");
                }
            });
        }

        private void SetOperationTime(string value)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Operation Time";
                // Range 0 to 1800, the same bound the text box enforces as the user types.
                if (!string.IsNullOrEmpty(value) && IsNumeric(value, 0, 1800, name))
                {
                    Device.SetOperationTime(value);
                    SetOperationTimeValue = value;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter can not be null.");
                }
            });
        }

        private void SetContinuousMode(string inventoryMode)
        {

            this.Dispatcher.Invoke(() =>
            {
                string name = "Continuous Mode";
                // Only "0" or "1" is accepted and cast to InventoryMode;
                // ReceivedSetInventoryModeResult saves the same text.
                if (inventoryMode == "0" || inventoryMode == "1")
                {
                    InventoryMode mode = (InventoryMode)int.Parse(inventoryMode);
                    Device.SetInventoryMode(mode);
                    SetContinuousModeValue = inventoryMode;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter error.(value={inventoryMode})");
                }
            });
        }

        private void SetReportRssi(string reportRssi)
        {
            this.Dispatcher.Invoke(() =>
            {
                string name = "Report Rssi";
                // Only "0" or "1" is accepted and cast to RssiOnOff; ReceivedSetRssiOnOffResult
                // saves the same text.
                if (reportRssi == "0" || reportRssi == "1")
                {
                    RssiOnOff value = (RssiOnOff)int.Parse(reportRssi);
                    Device.SetRssiOnOff(value);
                    SetRssiValue = reportRssi;
                }
                else
                {
                    ShowMessage($"Set {name}: Parameter error.(value={reportRssi})");
                }
            });
        }

        #endregion

        /// <summary>
        /// Barcode Scan Clear
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBarcodeScanClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the barcode count, the grid, its list and the shared log. Items.Clear is
            // called after ItemsSource is detached.
            lblBacodeCnt.Content = "";
            dgBarcodes.ItemsSource = null;
            dgBarcodes.Items.Clear();
            txtLog.Text = "";
            BarcodeList.Clear();
        }

        /// <summary>
        /// Option Save Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOptionSave_Click(object sender, RoutedEventArgs e)
        {
            // Control values are copied into the pending fields on the UI thread first. The
            // background task then sends each setting 100 ms apart, and each success callback
            // persists its own value.
            btnOptionSave.IsEnabled = false;

            SetIdleTimeValue = txtIdle.Text;
            SetSleepTimeValue = txtSleepTime.Text;

            SetAutoOffTimeValue = txtAutoOffTime.Text;
            SetQValueValue = cmbQValue.SelectedIndex.ToString();

            SetBarcodeTimeoutValue = txtBarcodeTimeout.Text;

            SetLinkProfileValue = cmbLinkProfile.SelectedIndex.ToString();

            SetBaudRateValue = cmbOptionBaudRate.SelectedIndex.ToString();
            SetFrequencyAutomaticValue = cbFrequencyAuto.IsChecked == true ? "1" : "0";

            // This task is not awaited, so the code below runs and saves at once without waiting
            // for the device.
            Task.Run(() =>
            {
                if (SetFrequencyAutomaticValue == "1")
                {
                    Device.SetFrequencyAutomatic();
                }
                else
                {
                    SetFrequencyAssigned();
                }
                Thread.Sleep(100);

                SetBuzzer();
                Thread.Sleep(100);

                SetIdleTime(SetIdleTimeValue);
                Thread.Sleep(100);

                SetSleepTime(SetSleepTimeValue);
                Thread.Sleep(100);

                SetAutoOffTime(SetAutoOffTimeValue);
                Thread.Sleep(100);

                SetQValue(SetQValueValue);

                Thread.Sleep(100);

                SetLinkProfile(SetLinkProfileValue);
                Thread.Sleep(100);

                SetBarcodeTimeout(SetBarcodeTimeoutValue);
                Thread.Sleep(100);

                SetBaudRate(SetBaudRateValue);
            });
            // Default link profile and battery interval are local settings and are saved without
            // any device round trip.
            if (cmbDefaultLinkProfile.SelectedIndex >= 0)
            {
                AsReaderP23_Demo.Properties.Settings.Default.DefaultLinkProfile = cmbDefaultLinkProfile.SelectedIndex.ToString();
            }

            int batteryInterval;
            if (int.TryParse(txtBatteryInterval.Text, out batteryInterval))
            {
                AsReaderP23_Demo.Properties.Settings.Default.BatteryInterval = txtBatteryInterval.Text;
            }

            AsReaderP23_Demo.Properties.Settings.Default.Save();

            btnOptionSave.IsEnabled = true;

            // A positive interval starts polling at the new period; zero, negative or non-numeric
            // text stops the timer if one exists.
            if (int.TryParse(txtBatteryInterval.Text, out SettingBatteryInterval) && SettingBatteryInterval > 0)
            {
                SetBatteryInterverTimer(SettingBatteryInterval);
                GetBatteryTimer.Start();
            }
            else if (GetBatteryTimer != null)
            {
                GetBatteryTimer.Stop();
            }
        }


        private void InventoryTimerDo(object obj)
        {
            Device.StartBarcodeScan();
        }

        /// <summary>
        /// 启用及禁用Inventory相关控件
        /// </summary>
        /// <param name="isEnabled"></param>
        private void EnabledInventoryItems(bool isEnabled)
        {
        }

        /// <summary>
        /// Start Inventory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartInventory_Click(object sender, RoutedEventArgs e)
        {
            // The caption "Start" means idle. The inventory kind follows the radio buttons: EPC,
            // temperature, and otherwise moisture.
            if (btnInventory.Content.ToString() == "Start")
            {
                // The one-second clock starts before the command is sent, so the first tick covers
                // the first second.
                STimerInventory.Start();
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
            }
            else
            {
                // The clock and caption are reset here and again by ReceivedStopResult when the
                // device confirms.
                STimerInventory.Stop();
                Device.Stop();
                EnabledInventoryItems(true);
                btnInventory.Content = "Start";
            }
        }

        /// <summary>
        /// Inventory Clear
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIvtClear_Click(object sender, RoutedEventArgs e)
        {
            // Resets the tag list, counters and labels, and the elapsed-time count restarts at 0
            // for the next inventory. The shared log is cleared as well.
            TagList.Clear();

            readTagCount = 0;
            readTagCountBK = 0;
            lblTagCount.Content = "0";
            lblReadCount.Content = "0";
            lblTime.Content = "0";
            lblSpeed.Content = "0";
            dgTags.ItemsSource = null;

            inventorySecondCount = 0;
            txtLog.Text = "";
        }

        private void UpdateFirmwareWinClosed(UpdateFirmwareType updateFirmwareType)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // After a main firmware update window closes, the page disconnects; an RFID
                    // firmware update keeps the connection.
                    if (updateFirmwareType == UpdateFirmwareType.UpdateFirmware)
                        btnDisconnect_Click(null, null);
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateFirmwareWinClosed: " + ex.Message);
            }
        }

        /// <summary>
        /// 更新固件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            // Both update buttons go through UpdateFirmwareCommon2 and differ only in the update
            // type and window title.
            UpdateFirmwareCommon2(UpdateFirmwareType.UpdateFirmware, "Update Firmware");
        }

        /// <summary>
        /// 更新RFID固件
        /// </summary> 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRfidUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            UpdateFirmwareCommon2(UpdateFirmwareType.RFIDUpdateFirmware, "RFID Update Firmware");
        }

        private void UpdateFirmwareCommon(UpdateFirmwareType updateFirmwareType, string title)
        {
            if (btnScanBarcode.Content.ToString() == "Stop Scan")
                System.Windows.MessageBox.Show("Please stop scan barcodes.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else if (btnInventory.Content.ToString() == "Stop")
                System.Windows.MessageBox.Show("Please stop inventory tags.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
            // Refuses while a scan or inventory runs, judged by the button captions. Otherwise it
            // shows the update window modally, owned by the main window, with a callback for when
            // it closes.
            if (btnScanBarcode.Content.ToString() == "Stop Scan")
                System.Windows.MessageBox.Show("Please stop scan barcodes.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else if (btnInventory.Content.ToString() == "Stop")
                System.Windows.MessageBox.Show("Please stop inventory tags.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            else
            {
                updateFirmware2 = new UpdateFirmware2(updateFirmwareType);
                updateFirmware2.Owner = Application.Current.MainWindow;
                updateFirmware2.Title = title;
                updateFirmware2.winClose = new UpdateFirmware2.WinClose(UpdateFirmwareWinClosed);
                updateFirmware2.ShowDialog();
            }
        }

        private void cbReportRssi_Click(object sender, RoutedEventArgs e)
        {
            // Records the pending value as the enum's numeric text before sending, so
            // ReceivedSetRssiOnOffResult can save it.
            bool isChecked = ((CheckBox)sender).IsChecked == true;
            if (isChecked)
            {
                SetRssiValue = ((int)RssiOnOff.ON).ToString();
                Device.SetRssiOnOff(RssiOnOff.ON);
            }
            else
            {
                SetRssiValue = ((int)RssiOnOff.OFF).ToString();
                Device.SetRssiOnOff(RssiOnOff.OFF);
            }
        }

        /// <summary>
        /// 连续模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbContinuousMode_Click(object sender, RoutedEventArgs e)
        {
            // Records the pending mode as numeric text before sending, so
            // ReceivedSetInventoryModeResult can save it.
            bool isChecked = ((CheckBox)sender).IsChecked == true;
            if (isChecked)
            {
                SetContinuousModeValue = ((int)InventoryMode.CONTINUOUS).ToString();
                Device.SetInventoryMode(InventoryMode.CONTINUOUS);
            }
            else
            {
                SetContinuousModeValue = ((int)InventoryMode.ONESHOT).ToString();
                Device.SetInventoryMode(InventoryMode.ONESHOT);
            }
        }

        #region Operation
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            // The caption "Read" means idle. The access password is sent 50 ms before the read,
            // the area comes from the radios with RESERVED as the fallback, and offset and length
            // are word counts from the combo indexes.
            if (btnRead.Content.ToString() == "Read")
            {
                btnRead.Content = "Stop";
                actionType = ActionType.Read;

                Device.SetPassword(txtReadPwd.Text);
                Thread.Sleep(50);

                DataArea area =
                    rbReadEPC.IsChecked == true ? DataArea.EPC
                    : rbReadTID.IsChecked == true ? DataArea.TID
                    : rbReadUser.IsChecked == true ? DataArea.USER : DataArea.RESERVED;
                uint result = Device.Read(area, cmbReadOffset.SelectedIndex, cmbReadLength.SelectedIndex);
                // A non-zero return means the command was not accepted, and the caption goes back
                // at once. Otherwise data comes through ReceivedReadTagData and the caption is
                // restored by ReceivedStopResult.
                if (result != 0)
                {
                    ShowMessage("Read error");
                    btnRead.Content = "Read";
                }
            }
            else
            {
                btnRead.Content = "Read";
                Device.Stop();
            }
        }

        private void btnReadClear_Click(object sender, RoutedEventArgs e)
        {
            rbReadEPC.IsChecked = true;
            cmbReadOffset.SelectedIndex = 2;
            cmbReadLength.SelectedIndex = 2;
            txtReadPwd.Text = "00000000";
            txtReadData.Text = "";
            lblReadRssi.Content = "";
            lblReadPhase.Content = "";
            lblReadMemory1.Content = "";
            lblReadMemory2.Content = "";
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {

            if (btnWrite.Content.ToString() == "Write")
            {
                // Data must be whole 16-bit words of 4 hex digits each, from 1 to 32 words:
                // "ABCD1234" is 2 words, and 132 characters (33 words) is rejected.
                if (txtWriteData.Text.Length == 0 || txtWriteData.Text.Length % 4 != 0)
                {
                    ShowMessage("Write Data must be entered in WORD unit.(1WORD = 16-bit)");
                }
                else if (txtWriteData.Text.Length / 4 > 32)
                {
                    ShowMessage("Write Data cannot be exceed 32WORD.(1WORD = 16-bit)");
                }
                else
                {
                    actionType = ActionType.Write;
                    btnWrite.Content = "Stop";

                    // Operation time and password go to the device before the write, with pauses
                    // between the commands.
                    Device.SetOperationTime(txtWriteOperationTime.Text);
                    Thread.Sleep(100);

                    Device.SetPassword(txtWritePwd.Text);




                    DataArea area =
                        rbWriteEPC.IsChecked == true ? DataArea.EPC
                        : rbWriteTID.IsChecked == true ? DataArea.TID
                        : rbWriteUser.IsChecked == true ? DataArea.USER : DataArea.RESERVED;
                    Thread.Sleep(50);

                    uint result = Device.Write(area, cmbWriteOffset.SelectedIndex, txtWriteData.Text);
                    if (result != 0)
                    {
                        ShowMessage("Write error");
                        btnWrite.Content = "Write";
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
            cmbWriteOffset.SelectedIndex = 2;
            txtWriteData.Text = "";
            txtWritePwd.Text = "00000000";
            txtWriteReadData.Text = "";
            lblWriteRssi.Content = "";
            lblWritePhase.Content = "";
        }

        private void btnLock_Click(object sender, RoutedEventArgs e)
        {

            // Clicking while the caption is "Stop" only restores the caption; no stop command is
            // sent.
            if (btnLock.Content.ToString() == "Stop")
            {
                btnLock.Content = "Lock";
            }
            else
            {
                btnLock.Content = "Stop";
                Device.SetPassword(txtLockPwd.Text);
                Thread.Sleep(50);

                // An empty operation time is sent as "0".
                Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text.Trim());
                Thread.Sleep(50);

                actionType = ActionType.Lock;
                // Each flag selects one area to lock: kill password, access password, EPC, TID or
                // user memory.
                uint result = Device.Lock(
                    cbLockKillPassword.IsChecked == true,
                    cbLockAccessPassword.IsChecked == true,
                    cbLockEPC.IsChecked == true,
                    cbLockTID.IsChecked == true,
                    cbLockUser.IsChecked == true);
                if (result != 0)
                {
                    ShowMessage("Lock error");
                    btnLock.Content = "Lock";
                }
            }
        }

        private void btnUnLock_Click(object sender, RoutedEventArgs e)
        {

            if (btnUnLock.Content.ToString() == "Stop")
            {
                btnUnLock.Content = "Unlock";
            }
            else
            {
                // Unlock, permalock and both password setters need the current access password
                // from txtLockPwd.
                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                    return;
                }
                btnUnLock.Content = "Stop";
                Device.SetPassword(txtLockPwd.Text);
                Thread.Sleep(50);

                Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text);
                Thread.Sleep(50);

                actionType = ActionType.Unlock;
                uint result = Device.UnLock(
                    cbLockKillPassword.IsChecked == true,
                    cbLockAccessPassword.IsChecked == true,
                    cbLockEPC.IsChecked == true,
                    cbLockTID.IsChecked == true,
                    cbLockUser.IsChecked == true);
                if (result != 0)
                {
                    ShowMessage("Unlock error");
                    btnUnLock.Content = "Unlock";
                }
            }
        }

        private void btnPermaLock_Click(object sender, RoutedEventArgs e)
        {

            if (btnPermalock.Content.ToString() == "Stop")
            {
                btnPermalock.Content = "Permalock";
            }
            else
            {
                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                    return;
                }

                btnPermalock.Content = "Stop";
                Device.SetPassword(txtLockPwd.Text);
                Thread.Sleep(100);

                Device.SetOperationTime(txtLockOperationTime.Text.Trim() == "" ? "0" : txtLockOperationTime.Text);
                Thread.Sleep(100);

                actionType = ActionType.Permalock;
                uint result = Device.PermaLock(
                    cbLockKillPassword.IsChecked == true,
                    cbLockAccessPassword.IsChecked == true,
                    cbLockEPC.IsChecked == true,
                    cbLockTID.IsChecked == true,
                    cbLockUser.IsChecked == true);
                if (result != 0)
                {
                    ShowMessage("Permalock error.");
                    btnPermalock.Content = "Permalock";
                }
            }
        }

        private void btnKill_Click(object sender, RoutedEventArgs e)
        {
            if (btnKill.Content.ToString() == "Stop")
            {
                btnKill.Content = "Kill";
            }
            else
            {
                // The kill password must be exactly 8 characters, as long as the "00000000"
                // default of the other password boxes.
                if (txtKillPwd.Text.Length != 8)
                {
                    ShowMessage("Kill Password length is not valid.");
                    return;
                }

                btnKill.Content = "Stop";
                actionType = ActionType.Kill;
                uint result = Device.Kill(txtKillPwd.Text);
                if (result != 0)
                {
                    ShowMessage("Kill error.");
                    btnKill.Content = "Kill";
                }
            }
        }

        private void btnSetAccessPwd_Click(object sender, RoutedEventArgs e)
        {
            if (btnSetAccessPwd.Content.ToString() == "Stop")
            {
                btnSetAccessPwd.Content = "Set Access Password";
            }
            else
            {
                if (txtAccessPwd.Text.Trim() == "")
                {
                    ShowMessage("Access password can not be null.");
                    return;
                }
                else if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                    return;
                }
                else
                {
                    actionType = ActionType.Set_Access_Password;
                    btnSetAccessPwd.Content = "Stop";
                    // The password in txtLockPwd authorises the change, and txtAccessPwd holds the
                    // new access password.
                    Device.SetPassword(txtLockPwd.Text);
                    Thread.Sleep(50);
                    uint result = Device.SetAccessPassword(txtAccessPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Set Access Password error.");
                        btnSetAccessPwd.Content = "Set Access Password";
                    }
                }
            }
        }

        private void btnSetKillPwd_Click(object sender, RoutedEventArgs e)
        {
            if (btnSetKillPwd.Content.ToString() == "Stop")
            {
                btnSetKillPwd.Content = "Set Kill Password";
            }
            else
            {
                if (txtLockPwd.Text.Trim() == "")
                {
                    ShowMessage("Password can not be null.");
                    return;
                }
                else if (txtKillPwd.Text.Trim() == "")
                {
                    ShowMessage("Kill Password can not be null.");
                    return;
                }
                else
                {
                    actionType = ActionType.Set_Kill_Password;
                    btnSetKillPwd.Content = "Stop";
                    // The password in txtLockPwd authorises the change, and txtKillPwd holds the
                    // new kill password.
                    Device.SetPassword(txtLockPwd.Text);
                    Thread.Sleep(50);

                    uint result = Device.SetKillPassword(txtKillPwd.Text);
                    if (result != 0)
                    {
                        ShowMessage("Set Kill Password error.");
                        btnSetKillPwd.Content = "Set Kill Password";
                    }
                }
            }
        }

        private void btnLockClear_Click(object sender, RoutedEventArgs e)
        {
            // Resets all lock flags and fields; the current password returns to "00000000".
            cbLockKillPassword.IsChecked = cbLockAccessPassword.IsChecked = cbLockEPC.IsChecked = cbLockTID.IsChecked = cbLockUser.IsChecked = false;
            txtLockPwd.Text = "00000000";
            txtAccessPwd.Text = "";
            txtKillPwd.Text = "";
            txtLockReadData.Text = "";
            lblLockRssi.Content = "";
            lblLockPhase.Content = "";
        }
        #endregion

        private void txtOperationTime_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            // An emptied box is filled with "0" and sent, so leaving the field always issues
            // SetOperationTime.
            if (txt.Text == "")
                txt.Text = "0";
            SetOperationTime(txt.Text);
        }

        private void cmbPowerGain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;

            // Skips the change that ReceivedPowerGain made. A null item occurs while the list is
            // being replaced. The text loses " dB" and SetPowerGain sends it in tenths.
            if (ReceivedPowerGainIndex != -1 && ReceivedPowerGainIndex== cmb.SelectedIndex) return; 

            if (cmb.SelectedItem == null) return;

            SetPowerGain(cmb.SelectedItem.ToString().Replace(" dB", ""));
        }

        private void cmbIvtSession_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSession(cmbIvtSession.SelectedIndex.ToString());
        }

        private void cmbSessionFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetSessionFlag(cmbSessionFlag.SelectedIndex.ToString());
        }

        private void cbDisplayPC_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events can fire while the XAML is loading, before dgTags exists.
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

        private void cmbPorts_DropDownOpened(object sender, EventArgs e)
        {
            GetComPorts();
        }

        private void rbInventoryType_Checked(object sender, EventArgs e)
        {
            if (dgTags != null)
            {
                // Column 1 is temperature and column 2 moisture. Results are cleared because rows
                // from another inventory kind do not fit the new columns.
                dgTags.Columns[1].Visibility = rbTemperature.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
                dgTags.Columns[2].Visibility = rbMoisture.IsChecked == true ? Visibility.Visible : Visibility.Hidden;

                btnIvtClear_Click(null, null);

            }
        }

        private void txtWriteData_LostFocus(object sender, EventArgs e)
        {
        }
        private void txtHexData_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks Back and every key outside the top-row digits as handled.
            if (e.Key == Key.Back) e.Handled = true;
            //0-9
            if (e.Key != Key.Back && (e.Key < Key.D0 || e.Key > Key.D9))
            {
                e.Handled = true;
            }
        }
        private void txtNumberData_KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine(e.Key.ToString());
            if (e.Key == Key.Back) e.Handled = true;
            if (e.Key != Key.Back && (e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9))
            {
                e.Handled = true;
            }
        }
        private void txtHexData_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Lets through only text made of hex digits.
            if (!Regex.IsMatch(e.Text, "^[0-9A-Fa-f]+$"))
            {
                e.Handled = true;
            }
        }
        private void txtOperationTime_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Regex.IsMatch(e.Text, "^[0-9]+$"))
            {
                e.Handled = true;
            }
            else
            {
                TextBox textBox = (TextBox)sender;
                // Checks the text as it would read after insertion at the caret: with "180" and
                // the caret at the end, typing "1" gives 1801 and is refused.
                string str = textBox.Text.Insert(textBox.CaretIndex, e.Text);

                int v = 0;
                if (!int.TryParse(str, out v) || v < 0 || v > 1800)
                {

                    e.Handled = true;

                }
            }
        }
        private void txtOperationTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allows Back, Left, Right, top-row digits without Shift and keypad digits; every
            // other key is swallowed.
            if (e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right) //退格键和左右键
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

        private void btnTagExport_Click(object sender, RoutedEventArgs e)
        {
            if (TagList.Count == 0)
            {
                ShowMessage("There is no data to export!");
            }
            else
            {
                // The file name carries an inventory-kind prefix and a yyyyMMddHHmmssfff
                // timestamp, so repeated exports do not share a name.
                string filename = (rbTemperature.IsChecked == true ? "Temperature_" : (rbMoisture.IsChecked == true ? "Moisture" : "")) + "Tag_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";

                // The export runs on its own thread, with tag files written in Encoding.Default.
                Thread t = new Thread(new ParameterizedThreadStart(ExportCSV));
                ExportParameters ep = new ExportParameters() { FileName = filename, DataGridObj = dgTags, Encode = Encoding.Default };
                t.Start(ep);
            }
        }

        private void btnExportBarcode_Click(object sender, RoutedEventArgs e)
        {
            if (dgBarcodes.Items.Count == 0)
            {
                ShowMessage("There is no data to export!");
            }
            else
            {
                string filename = "Barcode_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";

                Thread t = new Thread(new ParameterizedThreadStart(ExportCSV));
                // Barcode files use the encoding the radio buttons select at export time.
                ExportParameters ep = new ExportParameters() { FileName = filename, DataGridObj = dgBarcodes, Encode = rbASCII.IsChecked == true ? Encoding.ASCII : (rbUTF8.IsChecked == true? Encoding.UTF8 : Encoding.GetEncoding("Shift-JIS")) };
                t.Start(ep);
            }
        }

        /// <summary>
        /// 导出CSV
        /// </summary>
        /// <param name="obj">导出参数</param>
        private void ExportCSV(object obj)
        {
            try
            {
                ExportParameters exportParameters = (ExportParameters)obj;
                //1.设置保存的文件默认路径
                string defaultPath = AsReaderP23_Demo.Properties.Settings.Default.CsvDefaultPath;
                // The configured CSV folder must exist; it becomes the dialog's starting folder.
                if (!System.IO.Directory.Exists(defaultPath))
                {
                    MessageBox.Show(defaultPath + "folder does not exists.");
                }
                else
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    //2.设置文件保存的时候是否需要还原当前路径
                    sfd.RestoreDirectory = true;
                    //3.设置文件可以保存的类型，该例子中为 csv文件类型
                    sfd.Filter = "csv(*.csv)|*.csv|all(*.*)|*.*";
                    //4.设置保存的文件名
                    sfd.FileName = exportParameters.FileName;
                    //5.初始化保存时默认的路径
                    if (defaultPath != "")
                        sfd.InitialDirectory = defaultPath;

                    if (sfd.ShowDialog() == true)
                    {
                        using FileStream fs = new FileStream(sfd.FileName, FileMode.Create);

                        // Grid and list reads happen on the UI thread. The stream is created on
                        // the export thread, and the writer closes it.
                        this.Dispatcher.Invoke(() =>
                        {
                            DataGrid dg = exportParameters.DataGridObj;
                            StreamWriter sw = new StreamWriter(fs, exportParameters.Encode);

                            //构建列的标题
                            string[] headArr = dg.Columns.Where(t => t.Visibility == Visibility.Visible).Select(t => t.Header.ToString()).ToArray();

                            // Headers cover only the visible columns, in column order.
                            sw.Write(string.Join(",", headArr));
                            //换行
                            sw.Write(Environment.NewLine);

                            //数据的内容是根据行和列来读取的，循环的时候先处理行，再处理列
                            for (int i = 0; i < dg.Items.Count; i++)
                            {
                                // Rows come from TagList or BarcodeList by grid row index, and
                                // each visible column index maps to one field. For tags: 0 index,
                                // 1 temperature, 2 moisture, 3 PC, 4 EPC, 5 RSSI, 6 phase, 7
                                // frequency, 8 count; for barcodes: 0 index, 1 data, 2 type, 3
                                // count. Each value is wrapped in double quotes.
                                for (int j = 0; j < dg.Columns.Count; j++)
                                {
                                    if (dg.Columns[j].Visibility != Visibility.Visible) continue;

                                    if (dg.Name == "dgTags")
                                    {
                                        switch (j)
                                        {
                                            case 0: sw.Write(string.Format("\"{0}\"", TagList[i].Index)); break;
                                            case 1: sw.Write(string.Format("\"{0}\"", TagList[i].TagData.Temperature)); break;
                                            case 2: sw.Write(string.Format("\"{0}\"", TagList[i].TagData.Moisture)); break;
                                            case 3: sw.Write("\"" + TagList[i].TagData.PC + "\""); break;
                                            case 4: sw.Write("\"" + TagList[i].TagData.EPC + "\""); break;
                                            case 5: sw.Write("\"" + TagList[i].TagData.Rssi.ToString("F1") + "dB\""); break;
                                            case 6: sw.Write("\"" + TagList[i].TagData.Phase.ToString("F0") + "°\""); break;
                                            case 7: sw.Write("\"" + TagList[i].TagData.Frequency + "MHz\""); break;
                                            case 8: sw.Write(string.Format("\"{0}\"", TagList[i].Count)); break;
                                        }
                                    }
                                    else
                                    {
                                        switch (j)
                                        {
                                            case 0: sw.Write(string.Format("\"{0}\"", BarcodeList[i].Index)); break;
                                            case 1: sw.Write("\"" + BarcodeList[i].BarcodeData + "\"");break;
                                            case 2: sw.Write("\"" + BarcodeList[i].TypeName + "\""); break;
                                            case 3:sw.Write(string.Format("\"{0}\"", BarcodeList[i].Count));break;
                                        }
                                    }

                                    // A comma follows each written value unless its column is the
                                    // grid's last one.
                                    if (j != dg.Columns.Count - 1) sw.Write(",");
                                }
                                //每行结尾需要换行
                                sw.Write(Environment.NewLine);
                            }
                            sw.Flush();
                            sw.Close();
                            ShowMessage("Export csv file succeed.");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including ones raised inside the dispatcher call, are logged on the UI
                // thread.
                this.Dispatcher.Invoke(() =>
                {
                    ShowMessage("Export csv file failed." + ex.Message);
                });
            }
        }


    }
}
