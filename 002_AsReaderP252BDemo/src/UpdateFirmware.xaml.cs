/*
 * Downloads a firmware binary named in a remote XML index and sends it to the connected device in
 * 256-byte packets, using a reply-driven handshake. btnUpdate_Click downloads the file and calls
 * Device.RequestUpdateFirmware. ReceivedData parses each ASCII reply and routes it to a handler. A
 * non-empty request ack calls Device.StartUpdateFirmware, and a successful start reply launches
 * DoUpdateFirmware on a worker thread. That thread sends each packet and waits on resetEvent until
 * ReceivedUpdateFirmwareResult sets SendUpdateSuccess. After the last packet it calls
 * Device.UpdateFirmwareComplete, and the completion reply shows the result, invokes winClose and
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace AsReaderP252B_Demo
{
    /// <summary>
    /// UpdateFirmware.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFirmware : Window
    {

        public delegate void WinClose(UpdateFirmwareType updateFirmwareType);

        /// <summary>
        /// The update type is passed back through winClose when the update finishes.
        /// </summary>
        private UpdateFirmwareType updateType;

        /// <summary>
        /// Holds the digits from a "~R&lt;0000" reply. DoUpdateFirmware uses this value to choose
        /// which half of the file to send. An empty value means the request was refused.
        /// </summary>
        private string AckApp = "";
        private string sURL = "";
        private string xmlName = "";
        private XmlDataProvider xmlDataProvider = new XmlDataProvider();
        private string xPath = "";

        public WinClose winClose = null;
        /// <summary>
        /// Three states: null means no reply yet, true means the packet was accepted with code 0,
        /// and false means it was rejected. The UI thread writes this value and the sending thread
        /// reads it.
        /// </summary>
        private bool? SendUpdateSuccess = null;
        /// <summary>
        /// The field is static, so every instance shares one event. The sending thread waits on it,
        /// and an accepted-packet reply sets it.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Counts the packets the device has accepted and drives the progress bar. btnUpdate_Click
        /// resets it for each update.
        /// </summary>
        int SendPkgCnt = 0;
        byte[] fileBuffer = new byte[0];
        Thread getFilesThread = null;

        public UpdateFirmware(UpdateFirmwareType updateFirmwareType)
        {
            InitializeComponent();
            SetDelegateMethod();
            updateType = updateFirmwareType;
            if (updateFirmwareType == UpdateFirmwareType.UpdateFirmware)
            {
                sURL = Properties.Settings.Default.UpdateFirmwareUrl;
                xmlName = Properties.Settings.Default.UpdateFirmwareXmlName;
                xPath = Properties.Settings.Default.UpdateFirmwareXPath;
            }
            else //RFID
            {
                sURL = Properties.Settings.Default.RFIDUpdateFirmwareUrl;
                xmlName = Properties.Settings.Default.RFIDUpdateFirmwareXmlName;
                xPath = Properties.Settings.Default.RFIDUpdateFirmwareXPath;
            }

            xmlDataProvider.XPath = xPath;
            // The provider loads asynchronously so that assigning a document does not block the
            // UI; the file combo box binds to it through DataContext.
            xmlDataProvider.IsAsynchronous = true;
            cmbBinFiles.DataContext = xmlDataProvider;
        }

        /// <summary>
        /// Builds a map from a key to a string made of the node's status followed by its child
        /// texts, joined with '_'. For example, status "a" with children "x" and "y" gives "a_x_y".
        /// Dictionary.Add throws if two nodes produce the same key.
        /// </summary>
        void GetFileList()
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load("https://camera.vendor.example/mrxapp/W3/fw/W3.xml");

            XmlNodeList nodes = xmlDoc.SelectSingleNode("/W3_Fw").ChildNodes;

            Dictionary<string, string> dics = new Dictionary<string, string>();

            foreach (XmlNode x in nodes)
            {
                XmlElement element = (XmlElement)x;
                string status = element.GetAttribute("status");

                StringBuilder sb = new StringBuilder();
                sb.Append(status);
                sb.Append("_");

                int i = x.ChildNodes.Count;
                string val = "";
                string key = "";

                for (int j = 0; j < i; j++)
                {
                    XmlElement dd = (XmlElement)x.ChildNodes[j];
                    val = dd.InnerText.Trim();
                    sb.Append(val);
                    if (dd.Name == "") key = val;
                    if (j < (i - 1)) sb.Append("_");
                }
                dics.Add(key, sb.ToString());
            }
        }


        #region Delegate

        private void SetDelegateMethod()
        {
            // Device replies go to a single handler, so this window receives all of them while it
            // is open.
            Device.whenReceivedData = new Device.WhenReceivedData(ReceivedData);
        }

        /// <summary>
        /// The buffer is decoded as ASCII and first checked for the text prefixes. "~R&lt;0001" is
        /// passed on as an empty ack. "~R&lt;0000" captures the digits before CRLF, and a failed
        /// match also yields an empty ack. Any other frame needs 'W' at byte 1. Byte 2 then selects
        /// the reply kind, and byte 6 holds a single ASCII digit result code: '0' gives 0, and a
        /// non-digit byte makes int.Parse throw. These frames must be at least 7 bytes long.
        /// </summary>
        private void ReceivedData(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("ASCII").GetString(buffer);
            if (str.StartsWith("~R<0001"))
            {
                ReceivedRequestUpdateFirmwareResult("");
            }
            else if (str.StartsWith("~R<0000"))
            {
                string sContent = System.Text.RegularExpressions.Regex.Match(str, @"~R<0000(?<ACK>(\d*)?)\r\n", System.Text.RegularExpressions.RegexOptions.Singleline).Groups["ACK"].Value;
                ReceivedRequestUpdateFirmwareResult(sContent);
            }
            else if (buffer[1] == (byte)'W')
            {
                switch (buffer[2])
                {
                    case (byte)'=':
                        ReceivedStartUpdateFirmwareResult(int.Parse(System.Text.Encoding.GetEncoding("ASCII").GetString(new byte[] { buffer[6] })));
                        break;
                    case (byte)'>':
                        ReceivedUpdateFirmwareResult(int.Parse(System.Text.Encoding.GetEncoding("ASCII").GetString(new byte[] { buffer[6] })));
                        break;
                    case (byte)'?':
                        ReceivedUpdateFirmwareCompleted(int.Parse(System.Text.Encoding.GetEncoding("ASCII").GetString(new byte[] { buffer[6] })));
                        break;
                    default:
                        break;
                }
            }
        }

        private void ReceivedUpdateFirmwareResult(int resultCode)
        {
            Console.WriteLine(string.Format("Receive Update Firmware: {0}", resultCode));
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                if (resultCode == 0)
                {
                    //发送下一个循环
                    SendUpdateSuccess = true;
                    resetEvent.Set();
                    SendPkgCnt++;
                    Thread progressThread = new Thread(new ParameterizedThreadStart(UpdateProgressBar));
                    progressThread.Start(SendPkgCnt);
                }
                else
                {
                    SendUpdateSuccess = false;
                }
            }));
        }

        private void ReceivedRequestUpdateFirmwareResult(string ackApp)
        {
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                Console.WriteLine("Receive Request Update Firmware: " + ackApp);
                AckApp = ackApp;

                // A non-empty ack moves on to the start phase. An empty ack only re-enables the
                // Update button.
                if (ackApp != "")
                    Device.StartUpdateFirmware();
                else
                    btnUpdate.IsEnabled = true;
            }));
        }

        private void ReceivedStartUpdateFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                Console.WriteLine(string.Format("Receive Start Update Firmware: {0}", resultCode));
                if (resultCode == 0)
                {
                    // Sending runs on its own thread because it blocks on resetEvent for up to 2 s
                    // per attempt. Blocking the UI thread would also block the dispatcher call
                    // that sets the event.
                    Thread updateThread = new Thread(new ThreadStart(DoUpdateFirmware));
                    updateThread.Start();
                }
                else
                {
                    btnUpdate.IsEnabled = true;
                }
            }));
        }

        private void ReceivedUpdateFirmwareCompleted(int resultCode)
        {
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                MessageBox.Show(Title + (resultCode == 0 ? " succeed." : " failed."), "Tip", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                winClose?.Invoke(updateType);
                Close();
            }));
        }

        private void DoUpdateFirmware()
        {
            try
            {
                // fileBuffer is filled by btnUpdate_Click.
                if (fileBuffer.Length == 0)
                {
                    this.Dispatcher.Invoke(new Action(delegate ()
                    {
                        MessageBox.Show("Bin file size error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        btnUpdate.IsEnabled = true;
                    }));
                    return;
                }

                byte packageNumber = 0x00;

                int offsetHex = 0;
                int packageSize = 256;

                int startIndex = 0;
                // Only half of the file is sent. By default it is the first half; when AckApp
                // equals "8040000" it is the second half. For a 10,001-byte file, the first half
                // is bytes 0–4,999 and the second half is bytes 5,000–10,000.
                int endIndex = fileBuffer.Length / 2;
                if (AckApp == "8040000")
                {
                    startIndex = fileBuffer.Length / 2;
                    endIndex = fileBuffer.Length;
                }

                while (startIndex < endIndex)
                {
                    int cur = endIndex - startIndex;
                    // The final packet shrinks to the remainder. For 5,000 bytes this gives 19
                    // packets of 256 bytes and a last packet of 136 bytes.
                    if (cur < packageSize)
                    {
                        packageSize = cur;
                    }
                    byte[] tmp = new byte[packageSize];
                    Array.Copy(fileBuffer, startIndex, tmp, offsetHex, packageSize);

                    // Clearing the flag and the event before each send keeps a late reply to the
                    // previous packet from counting for this one.
                    SendUpdateSuccess = null;
                    resetEvent.Reset();
                    // Each packet gets up to five attempts with a 2 s wait each, and a timeout or
                    // rejection resends it with the same number. A non-zero return from
                    // Device.UpdateFirmware aborts at once.
                    for (int i = 0; i < 5; i++)
                    {
                        if (Device.UpdateFirmware(packageNumber, tmp) != 0)
                        {
                            this.Dispatcher.Invoke(new Action(delegate ()
                            {
                                MessageBox.Show("Update error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                btnUpdate.IsEnabled = true;
                            }));
                            return;
                        }
                        resetEvent.WaitOne(2000);
                        if (SendUpdateSuccess.HasValue && SendUpdateSuccess.Value)
                        {
                            break;
                        }
                        else if (i == 4 && (!SendUpdateSuccess.HasValue || !SendUpdateSuccess.Value))
                        {
                            this.Dispatcher.Invoke(new Action(delegate ()
                            {
                                MessageBox.Show(Title + " Failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                btnUpdate.IsEnabled = true;
                            }));
                            return;
                        }
                    }
                    startIndex += packageSize;
                    // The packet number wraps from 0xFF back to 0x00, so it counts modulo 256.
                    if (packageNumber == 0xFF)
                        packageNumber = 0x00;
                    else
                        packageNumber++;
                }
                // The device confirms completion with a '?' frame, which
                // ReceivedUpdateFirmwareCompleted handles.
                Device.UpdateFirmwareComplete();
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    MessageBox.Show("Update error! " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                }));
                Console.WriteLine("DoUpdateFirmware: " + ex.Message);
            }
        }

        private void UpdateProgressBar(object val)
        {
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                int value = (int)val;
                // Maximum is a double, so the percentage is computed in floating point and then
                // truncated. For example, 5 of 20 packets gives 25%.
                int i = (int)(value * 100 / pbUpdateFirmware.Maximum);
                pbUpdateFirmware.Value = value;
                lblUpdateProgress.Content = i.ToString() + "%";
            }));
        }
        #endregion

        [Obsolete]
        private void btnGetFiles_Click(object sender, RoutedEventArgs e)
        {
            // The button text records the load state. Cancel only clears getFilesThread and does
            // not stop the running thread.
            Button button = (Button)sender;
            if (button.Content.ToString() == "Cancel")
            {
                button.Content = "Get Files";
                getFilesThread = null;
                return;
            }
            else
            {
                button.Content = "Cancel";
            }
            getFilesThread = new Thread(new ThreadStart(GetFilesList));
            getFilesThread.Start();
        }

        private void GetFilesList()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The index is loaded on a worker thread so that the network fetch does not block
                // the UI.
                doc.Load(sURL + "/" + xmlName);
                // A load that was cancelled, or replaced by a newer one, leaves the list alone.
                if (getFilesThread != Thread.CurrentThread) return;
                xmlDataProvider.Document = doc;
                xmlDataProvider.XPath = xPath;
                MessageBox.Show("Get bin files succeed.", "Tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (getFilesThread != Thread.CurrentThread) return;
                MessageBox.Show("Get bin files failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The button text is reset only by the thread that is still current, because a
            // superseded thread returns earlier.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                btnGetFiles.Content = "Get Files";
            }));
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled for the whole update. Each failure path re-enables it,
                // and a successful update closes the window.
                btnUpdate.IsEnabled = false;
                if (cmbBinFiles.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a file for update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                // DownloadBinFile rethrows network errors, and the catch below reports them.
                fileBuffer = DownloadBinFile(cmbBinFiles.SelectedValue.ToString());
                if (fileBuffer == null || fileBuffer.Length == 0)
                {
                    MessageBox.Show("Bin file not exists.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                pbUpdateFirmware.Value = 0;
                SendPkgCnt = 0;
                // Maximum counts the 256-byte packets in half the file, matching DoUpdateFirmware.
                // For 10,000 bytes, 5,000 / 256 = 19.53, which rounds up to 20.
                pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 2 / 256.0);
                // A zero return only means the request was sent. The update continues in
                // ReceivedData when the device replies.
                uint ret = Device.RequestUpdateFirmware();
                if (ret != 0)
                {   
                    MessageBox.Show("Request update frimware error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                btnUpdate.IsEnabled = true;
            }
        }

        private byte[] DownloadBinFile(string fileName)
        {
            // An empty name returns null, which the caller treats as a missing file.
            if (fileName == "")
                return null;
            try
            {
                using WebClient client = new WebClient();
                // The name is trimmed for the URL, but the failure message shows it untrimmed.
                return client.DownloadData(sURL + "/" + fileName.Trim());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                throw ex;
            }
        }

    }
}
