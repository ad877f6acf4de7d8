/*
 * Drives a firmware update for the reader over the Device link: a selected bin file is downloaded
 * from a configured URL, the device is asked for permission, and once it agrees the file is
 * streamed in packages of up to 256 bytes on a worker thread. Replies arrive through ReceivedData,
 * which routes them by prefix or command byte to handlers that move the sequence forward on the UI
 * thread. The worker and the reply handlers share SendUpdateSuccess and the static resetEvent:
 * each package send clears them, and a zero reply sets them so the worker moves on. Only one half
 * of the file is sent, chosen by the reply to the request.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace AsReaderP23_Demo
{
    /// <summary>
    /// UpdateFirmware.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFirmware : Window
    {
        /// <summary>
        /// Picks which settings the constructor loads and is passed back through winClose when the
        /// update completes.
        /// </summary>
        private UpdateFirmwareType updateType;
        /// <summary>
        /// Digits captured from the "~R&lt;0000" reply; DoUpdateFirmware compares them to choose
        /// which half of fileBuffer to send.
        /// </summary>
        private string AckApp = "";
        private string sURL = "";
        private string xmlName = "";
        private XmlDataProvider xmlDataProvider = new XmlDataProvider();
        private string xPath = "";
        /// <summary>
        /// Static, so shared by every instance of this window; the worker waits on it after each
        /// package, and ReceivedUpdateFirmwareResult sets it on a zero result.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Tri-state reply flag: null means no reply yet for the current package, true a zero
        /// result, false a nonzero one; written on the UI thread and read by the worker.
        /// </summary>
        private bool? SendUpdateSuccess = null;
        /// <summary>
        /// Count of acknowledged packages, fed to the progress bar; reset to 0 before each update.
        /// </summary>
        private int SendPkgCnt = 0;
        private byte[] fileBuffer = new byte[] { };
        /// <summary>
        /// The thread of the latest file-list load; it is replaced on a new load or set to null on
        /// cancel, so an older load can tell it is stale.
        /// </summary>
        private Thread getFilesThread = null;

        public UpdateFirmware(UpdateFirmwareType updateFirmwareType)
        {
            InitializeComponent();
            SetDelegateMethod();
            updateType = updateFirmwareType;
            // UpdateFirmware uses one set of URL, XML name and XPath settings; any other type uses
            // the RFID set.
            if ( updateFirmwareType == UpdateFirmwareType.UpdateFirmware )
            {
                sURL = Properties.Settings.Default.UpdateFirmwareUrl;
                xmlName = Properties.Settings.Default.UpdateFirmwareXmlName;
                xPath = Properties.Settings.Default.UpdateFirmwareXPath;
            }
            else
            {
                sURL = Properties.Settings.Default.RFIDUpdateFirmwareUrl;
                xmlName = Properties.Settings.Default.RFIDUpdateFirmwareXmlName;
                xPath = Properties.Settings.Default.RFIDUpdateFirmwareXPath;
            }
            xmlDataProvider.XPath = xPath;
            // Loads the XML document off the UI thread; the combo box binds to it through its
            // DataContext.
            xmlDataProvider.IsAsynchronous = true;
            cmbBinFiles.DataContext = xmlDataProvider;
        }

        private void SetDelegateMethod()
        {
            // Plain assignment, so this window's handler replaces whatever delegate Device held
            // before.
            Device.whenReceivedData = new Device.WhenReceivedData(ReceivedData);
        }

        private void ReceivedData(byte[] buffer)
        {
            string data = System.Text.Encoding.ASCII.GetString(buffer);
            // "~R<0001" passes an empty ack and "~R<0000" passes the digits after it; any other
            // reply is routed by byte 2 when byte 1 is 0x57, and its result code is the single
            // ASCII digit at byte 6.
            if ( data.StartsWith("~R<0001") )
            {
                ReceivedRequestUpdateFirmwareResult("");
            }
            else if ( data.StartsWith("~R<0000") )
            {
                // Captures the digits between "~R<0000" and CRLF; if the pattern does not match,
                // Value is empty, and the handler then re-enables the button instead of starting.
                string ack = System.Text.RegularExpressions.Regex.Match(data, @"~R<0000(?<ACK>(\d*)?)\r\n", System.Text.RegularExpressions.RegexOptions.Singleline).Groups["ACK"].Value;
                ReceivedRequestUpdateFirmwareResult(ack);
            }
            else if ( buffer[1] == 0x57 )
            {
                switch ( buffer[2] )
                {
                    case 0x3d:
                        ReceivedStartUpdateFirmwareResult(int.Parse(System.Text.Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x3e:
                        ReceivedUpdateFirmwareResult(int.Parse(System.Text.Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x3f:
                        ReceivedUpdateFirmwareCompleted(int.Parse(System.Text.Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                }
            }
        }

        private void ReceivedUpdateFirmwareResult(int resultCode)
        {
            Console.WriteLine(string.Format("Receive Update Firmware: {0}", resultCode));
            // The flag is set before resetEvent, so the woken worker sees true; each success also
            // starts a short thread that pushes the new count to the progress bar.
            this.Dispatcher.Invoke(() =>
            {
                if ( resultCode == 0 )
                {
                    SendUpdateSuccess = true;
                    resetEvent.Set();
                    SendPkgCnt++;
                    var thread = new Thread(UpdateProgressBar);
                    thread.Start(SendPkgCnt);                    
                }
                else
                    SendUpdateSuccess = false;
            });
        }

        private void ReceivedRequestUpdateFirmwareResult(string ackApp)
        {
            this.Dispatcher.Invoke(() =>
            {
                Console.WriteLine("Receive Request Update Firmware: " + ackApp);
                AckApp = ackApp;
                // A nonempty ack moves on to the start step; an empty one ends the attempt and
                // lets the user try again.
                if ( ackApp != "" )
                    Device.StartUpdateFirmware();
                else
                    btnUpdate.IsEnabled = true;                
            });
        }

        private void ReceivedStartUpdateFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                Console.WriteLine(string.Format("Receive Start Update Firmware: {0}", resultCode));
                // A zero result starts the package loop on a worker thread, because that loop
                // blocks for up to 2 s per reply.
                if ( resultCode == 0 )
                {
                    Thread thread = new Thread(DoUpdateFirmware);
                    thread.Start();
                }
                else
                {
                    btnUpdate.IsEnabled = true;
                }
                    
            });
        }

        public WinClose winClose = null;
        public delegate void WinClose(UpdateFirmwareType updateFirmwareType);

        private void ReceivedUpdateFirmwareCompleted(int resultCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Shows the outcome, notifies the owner through winClose with the update type,
                // then closes the window.
                MessageBox.Show(this.Title + (resultCode == 0 ? " succeed." : " failed."), "Tip", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if ( winClose != null )
                {
                    winClose(updateType);
                }
                Close();
            });
        }

        private void DoUpdateFirmware()
        {
            try
            {
                
                // fileBuffer is filled by btnUpdate_Click before the request is sent.
                if ( fileBuffer.Length == 0 )
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("Bin file size error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        btnUpdate.IsEnabled = true;
                    });
                    return;
                }
                // A byte sequence number that goes from 255 back to 0.
                byte pkgCnt = 0;
                int buflen = 256;
                int i = 0;
                // By default the first half is sent, and the second half when AckApp is "8040000".
                // Example: a 1000-byte file gives i=0 and j=500, so packages of 256 and 244 bytes;
                // with that ack, bytes 500 to 999 are sent the same way.
                int j = fileBuffer.Length / 2;
                if ( AckApp == "8040000" )
                {
                    i = fileBuffer.Length / 2;
                    j = fileBuffer.Length;
                }
                while ( i < j )
                {
                    int len = j - i;
                    // The last package shrinks to what remains.
                    if ( len < buflen )
                    {
                        buflen = len;
                    }
                    byte[] copyBuffer = new byte[buflen];

                    Array.Copy(fileBuffer, i, copyBuffer, 0, buflen);
                    // Clears the flag and event before the first send of each package, so the wait
                    // below reacts only to replies that arrive after this point.
                    SendUpdateSuccess = null;
                    resetEvent.Reset();
                    // Up to five sends of the same package, each followed by a wait of at most
                    // 2000 ms; a nonzero return from Device.UpdateFirmware stops the update at
                    // once.
                    for ( int k = 0; k < 5; k++ )
                    {
                        if ( Device.UpdateFirmware(pkgCnt, copyBuffer) != 0 )
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                MessageBox.Show("Update error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                btnUpdate.IsEnabled = true;
                            });
                            return;
                        }

                        resetEvent.WaitOne(2000);
                        if ( SendUpdateSuccess != null && (bool)SendUpdateSuccess )
                        {
                            break;
                        }
                        else if ( k == 4 && (SendUpdateSuccess == null || (bool)SendUpdateSuccess == false) )
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                MessageBox.Show(this.Title + " Failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                btnUpdate.IsEnabled = true;
                            });
                            return;
                        }
                    }

                    i += buflen;
                    if ( pkgCnt == 255 )
                        pkgCnt = 0;
                    else
                        pkgCnt++;
                }

                // Asks the device to finish; its 0x3f reply reaches
                // ReceivedUpdateFirmwareCompleted.
                Device.UpdateFirmwareComplete();
            }
            catch ( Exception ex )
            {
                this.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Update error! " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                });
                Console.WriteLine("DoUpdateFirmware: " + ex.Message);
            }
        }

        /// <summary>
        /// Update progress bar
        /// </summary>
        /// <param name="val"></param>
        private void UpdateProgressBar(object val)
        {
            this.Dispatcher.Invoke(() =>
            {
                int currVal = (int)val;
                // Example: with Maximum 2 and a count of 1, the bar shows 1 and the label shows
                // "50%".
                int perVal = (int)((currVal * 100) / pbUpdateFirmware.Maximum);

                pbUpdateFirmware.Value = currVal;
                lblUpdateProgress.Content = perVal.ToString() + "%";
            });
        }

        [Obsolete]
        private void btnGetFiles_Click(object sender, RoutedEventArgs e)
        {
            var btn = ((Button)sender);
            // The button doubles as Cancel: cancelling resets its text and drops the thread
            // reference, so the running load finds itself stale.
            if ( btn.Content.ToString() == "Cancel" )
            {
                btn.Content = "Get Files";
                getFilesThread = null;
                return;
            }
            else
            {
                btn.Content = "Cancel";
            }
            getFilesThread = new Thread(GetFilesList);
            getFilesThread.Start();
        }

        private void GetFilesList()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Reads the list from the configured URL plus the XML name, blocking this worker
                // thread.
                xmlDoc.Load(sURL + "/" + xmlName);
                // A load that was cancelled, or replaced by a newer one, leaves the list alone.
                if ( getFilesThread != Thread.CurrentThread ) return;
                xmlDataProvider.Document = xmlDoc;
                xmlDataProvider.XPath = xPath;
                MessageBox.Show("Get bin files succeed.", "Tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
            catch ( Exception ex )
            {
                Console.WriteLine(ex.Message);
                if ( getFilesThread != Thread.CurrentThread ) return;
                MessageBox.Show("Get bin files failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // Resets the button text on the UI thread; a stale load has already returned and skips
            // this step.
            this.Dispatcher.Invoke(() =>
            {
                btnGetFiles.Content = "Get Files";
            });
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled first so a second click cannot start another update; each failure path
                // below re-enables it, and after a sent request it stays off until a reply handler
                // acts.
                btnUpdate.IsEnabled = false;
                if ( cmbBinFiles.SelectedIndex < 0 )
                {
                    MessageBox.Show("Please select a file for update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                fileBuffer = DownloadBinFile(cmbBinFiles.SelectedValue.ToString());
                if ( fileBuffer == null || fileBuffer.Length == 0 )
                {
                    MessageBox.Show("Bin file not exists.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                pbUpdateFirmware.Value = 0;
                SendPkgCnt = 0;
                // Counts the 256-byte packages in half the file, matching what DoUpdateFirmware
                // sends: 1000 bytes gives ceil(500 / 256.0) = 2.
                pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 2 / 256.0);
                // Only sends the request; the flow continues in
                // ReceivedRequestUpdateFirmwareResult when the device answers.
                uint retval = Device.RequestUpdateFirmware();
                if ( retval != 0 )
                {
                    MessageBox.Show("Request update frimware error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                }
            }
            catch ( Exception ex )
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                btnUpdate.IsEnabled = true;
            }

        }

        private byte[] DownloadBinFile(string fileName)
        {
            // An empty name returns null, which the caller reports as a missing file.
            if ( fileName == "" )
                return null;
            try
            {
                using WebClient wcDownload = new WebClient();
                // Downloads from the same base URL as the file list, with the name trimmed.
                return wcDownload.DownloadData(sURL + "/" + fileName.Trim());
                
            }
            catch ( Exception ex)
            {
                Console.WriteLine(ex.Message);
                MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // The exception goes on to the catch in btnUpdate_Click, which shows its message
                // and re-enables the button, so a failed download shows two messages.
                throw ex;
            }
        }
    }
}
