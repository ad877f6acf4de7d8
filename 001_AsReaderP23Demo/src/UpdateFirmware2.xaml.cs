/*
 * Lists firmware files published on a server, downloads them into the application folder, and
 * streams a chosen file to the device in packages of up to 256 bytes. The list comes from an XML
 * document loaded on a background thread and bound to dgBinFiles through an XPath taken from
 * settings; which settings group is used depends on whether the main or the RFID firmware is being
 * updated. An update is a chain of device replies: btnUpdate_Click sends a request, ReceivedData
 * decodes each reply and dispatches it to a handler, and an accepting reply launches
 * DoUpdateFirmware on its own thread. That thread sends one package at a time and blocks on the
 * shared resetEvent until the per-package reply sets SendUpdateSuccess. It then asks the device to
 * finish, and a successful completion reply closes the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace AsReaderP23_Demo
{
    /// <summary>
    /// UpdateFirmware2.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFirmware2 : Window
    {
        /// <summary>
        /// Chooses between the main and RFID paths in every update step; the parameterless
        /// constructor leaves it at its default value.
        /// </summary>
        public UpdateFirmwareType UpdateType;

        public delegate void ProgressBarSetter(ProgressBar pb, Label lbl, double value);

        /// <summary>
        /// Signature of the callback run with UpdateType after a successful update, just before the
        /// window closes.
        /// </summary>
        public delegate void WinClose(UpdateFirmwareType updateFirmwareType);

        /// <summary>
        /// Static, so one signal is shared by every instance of this window; DoUpdateFirmware waits
        /// on it, and ReceivedUpdateFirmwareResult sets it once per package reply.
        /// </summary>
        private static readonly AutoResetEvent resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Digits that follow the "~R&lt;0000" prefix of the request reply; empty means the device
        /// refused, and the value "8040000" makes DoUpdateFirmware send the second half of the file
        /// instead of the first.
        /// </summary>
        private string AckApp = "";
        /// <summary>
        /// Whole firmware image read in btnUpdate_Click; DoUpdateFirmware slices packages from it,
        /// and an empty buffer stops the upload.
        /// </summary>
        private byte[] fileBuffer = new byte[0];

        /// <summary>
        /// Set before each button click raised by btnDownloadAll_Click and cleared whenever any
        /// download ends.
        /// </summary>
        private bool isDownloadAll = false;

        /// <summary>
        /// Source bound to dgBinFiles; giving it a Document makes the grid show the nodes its XPath
        /// selects.
        /// </summary>
        private XmlDataProvider xmlDataProvider = new XmlDataProvider();
        private string sURL = "";
        public WinClose winClose = null;
        private string xPath = "";
        private string xmlName = "";
        /// <summary>
        /// Folder that downloads are written to and updates are read from; GetLocalBinPath keeps
        /// every file name inside it.
        /// </summary>
        private string binPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Outcome of the current package: null while no reply has arrived, true or false once
        /// ReceivedUpdateFirmwareResult has seen the device's result code.
        /// </summary>
        private bool? SendUpdateSuccess = null;
        /// <summary>
        /// Count of acknowledged packages, shown as the progress value against the package count
        /// set in btnUpdate_Click.
        /// </summary>
        private int SendPkgCnt = 0;

        /// <summary>
        /// True while DoUpdateFirmware runs, so a repeated RFID request acknowledgement does not
        /// start a second sending thread.
        /// </summary>
        private bool isUpdating = false;

        /// <summary>
        /// Identifies the list load whose result still counts; TGetFilesList drops its result when
        /// this field no longer refers to its own thread.
        /// </summary>
        private Thread getFilesThread = null;

        /// <summary>
        /// Uses the main firmware settings and starts loading the file list at once by raising the
        /// Get Files click.
        /// </summary>
        public UpdateFirmware2()
        {
            InitializeComponent();
            SetDelegateMethod();

            sURL = Properties.Settings.Default.UpdateFirmwareUrl;
            xmlName = Properties.Settings.Default.UpdateFirmwareXmlName;
            xPath = Properties.Settings.Default.UpdateFirmwareXPath;

            xmlDataProvider.XPath = xPath;
            xmlDataProvider.IsAsynchronous = true;
            dgBinFiles.DataContext = xmlDataProvider;
            // Raising the click starts TGetFilesList on a background thread, so the grid fills
            // after the constructor has returned.
            btnGetFiles.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        public UpdateFirmware2(UpdateFirmwareType updateFirmwareType)
        {
            InitializeComponent();
            SetDelegateMethod();//设置委托

            UpdateType = updateFirmwareType;

            // Any type other than UpdateFirmware takes the RFID URL, XML name and XPath.
            if (updateFirmwareType == UpdateFirmwareType.UpdateFirmware)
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
            xmlDataProvider.IsAsynchronous = true;
            dgBinFiles.DataContext = xmlDataProvider;
            btnGetFiles.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        ///     设置委托方法
        /// </summary>
        private void SetDelegateMethod()
        {
            // Every buffer the device reports from here on is handed to ReceivedData, which drives
            // the whole update sequence.
            Device.whenReceivedData = ReceivedData;
        }

        /// <summary>
        /// Makes the check boxes behave as a single choice: checking one clears all the others,
        /// while unchecking changes nothing else.
        /// </summary>
        private void ckFile_click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox ck = (CheckBox)sender;
                if (ck.IsChecked == false) return;
                DataGridTemplateColumn column = (DataGridTemplateColumn)dgBinFiles.Columns[0];
                if (column == null) return;
                // Rows whose cells are not generated give no content and are skipped, so only
                // realized rows are cleared.
                for (int i = 0; i < dgBinFiles.Items.Count; i++)
                {
                    FrameworkElement fe = column.GetCellContent(dgBinFiles.Items[i]);
                    if (fe == null) continue;
                    CheckBox ckFile = (CheckBox)column.CellTemplate.FindName("ckFile", fe);
                    if (ckFile != null)
                    {
                        if (ck == ckFile) continue;

                        ckFile.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ckFile_click" + ex.Message);
            }
        }

        #region update

        /// <summary>
        ///     读取二进制文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private byte[] ReadFileToBuffers(string file)
        {
            try
            {
                // A missing file or any read error gives null, which the caller treats like an
                // empty file.
                if (File.Exists(file)) return File.ReadAllBytes(file);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ReadFileToBuffers: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolve a firmware file name to its full path inside the local bin folder.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetLocalBinPath(string fileName)
        {
            // Normalizes the folder and appends a separator, so the prefix test below cannot match
            // a sibling folder whose name merely starts the same way.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(binPath) ? "." : binPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(binPath + fileName);
            // A name such as "..\other.bin" resolves outside the folder, fails this prefix test
            // and throws, which callers turn into a failed update or download.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name is outside the firmware folder: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Get File name.
        /// </summary>
        /// <returns></returns>
        private string GetUpdateFileName()
        {
            string fileName = "";
            try
            {
                // Column 0 holds the selection check box, whose Tag is the row's XmlElement; the
                // first checked realized row wins, and "" means nothing was chosen or an error
                // occurred.
                DataGridTemplateColumn column = (DataGridTemplateColumn)dgBinFiles.Columns[0];
                if (column != null)
                    for (int i = 0; i < dgBinFiles.Items.Count; i++)
                    {
                        FrameworkElement fe = column.GetCellContent(dgBinFiles.Items[i]);
                        if (fe == null) continue;
                        CheckBox ckFile = (CheckBox)column.CellTemplate.FindName("ckFile", fe);
                        if (ckFile != null && ckFile.IsChecked == true && ckFile.Tag != null)
                        {
                            fileName = ((XmlElement)ckFile.Tag).InnerText.Trim();
                            break;
                        }
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetUpdateFileName: " + ex.Message);
            }

            return fileName;
        }

        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled so a second request cannot start while this one is in flight; the early
                // exits below turn it back on.
                btnUpdate.IsEnabled = false;
                // 发送cmd，并获取ack
                string binFileName = GetUpdateFileName();
                if (binFileName == "")
                {
                    MessageBox.Show("Please select a file to update.", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                string binFile = GetLocalBinPath(binFileName);
                if (!File.Exists(binFile))
                {
                    MessageBox.Show(binFileName + " file does not exist.Please download it.", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                fileBuffer = ReadFileToBuffers(binFile);

                if (fileBuffer == null || fileBuffer.Length == 0)
                {
                    MessageBox.Show(binFileName + " file is invalid.", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                pbUpdateFirmware.Value = 0;
                SendPkgCnt = 0;
                uint rt = 0;
                if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                {
                    // Main firmware sends only half of the file, so the package count is
                    // ceil(Length / 2 / 256); for a 1000-byte file, 1000 / 2 = 500 and 500 / 256.0
                    // = 1.95, giving 2 packages.
                    pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 2 / 256.0);
                    rt = Device.RequestUpdateFirmware();
                }
                else
                {
                    // RFID firmware sends the whole file: a 1000-byte file gives ceil(1000 /
                    // 256.0) = 4 packages.
                    pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 256.0);
                    rt = Device.RequestUpdateRFIDFirmware();
                }

                // A non-zero return means the request was not sent; otherwise the flow continues
                // when the device's reply reaches ReceivedData.
                if (rt != 0)
                {
                    MessageBox.Show("Request update frimware error.", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("btnUpdate_Click: " + ex.Message);
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                btnUpdate.IsEnabled = true;
            }
        }

        /// <summary>
        /// Download single file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownload_click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            try
            {
                button.IsEnabled = false;
                // The button carries the grid in CommandParameter and its row item in Tag; column
                // 4 holds that row's progress bar and label, and column 3 holds the file name.
                DataGrid dataGrid = (DataGrid)((Button)sender).CommandParameter;
                var item = button.Tag;
                DataGridTemplateColumn column = (DataGridTemplateColumn)dataGrid.Columns[4];
                if (column == null) return;

                FrameworkElement fe = column.GetCellContent(item);
                ProgressBar pbDown = (ProgressBar)column.CellTemplate.FindName("pbDown", fe);
                pbDown.Value = 0;
                Label lbl = (Label)column.CellTemplate.FindName("lblProgress", fe);
                lbl.Content = "0 %";

                TextBlock txtFileName = (TextBlock)dataGrid.Columns[3].GetCellContent(item);
                string filename = txtFileName.Text.Trim();
                // Returns at once; the button stays disabled until the progress reaches 100 % or
                // the download fails.
                Download(pbDown, lbl, filename, button);
            }
            catch (Exception ex)
            {
                button.IsEnabled = true;
                Console.WriteLine("btnDownload_click: " + ex.Message);
            }
        }
        /// <summary>
        ///     Download file.
        /// </summary>
        /// <param name="pbDown"></param>
        /// <param name="lbl"></param>
        /// <param name="fileName"></param>
        private void Download2(ProgressBar pbDown, Label lbl, string fileName, Button button)
        {
            // Same copy loop as Download, but run on the calling thread instead of a thread-pool
            // work item.
            string localPath = null;
            try
            {
                localPath = GetLocalBinPath(fileName);
                WebRequest req = WebRequest.Create(sURL + "/" + fileName);
                WebResponse respone = req.GetResponse();
                this.Dispatcher.Invoke(() =>
                {
                    // The response length becomes the bar maximum, so progress is measured in
                    // bytes.
                    pbDown.Maximum = respone.ContentLength;
                });

                Stream ns = respone.GetResponseStream();
                Stream fs = new FileStream(localPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] nbytes = new byte[1024];
                long totalDownloadedByte = 0L;
                int nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                while (nReadSize > 0)
                {
                    fs.Write(nbytes, 0, nReadSize);
                    totalDownloadedByte = nReadSize + totalDownloadedByte;
                    SetProgressBar(pbDown, lbl, totalDownloadedByte, button);
                    nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                }

                ns.Close();
                fs.Close();
                respone.Dispose();
            }
            catch (WebException) // 网络异常
            {
                button.IsEnabled = true;
                MessageBox.Show("Failed to download file due to network exception.", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
            catch (IOException ex) // 文件在使用
            {
                button.IsEnabled = true;
                Console.WriteLine("Download: " + ex.Message);
            }
            catch (Exception ex) // 其他异常
            {
                button.IsEnabled = true;
                MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // Other failures remove the file, so a broken download is not later picked up by
                // btnUpdate_Click.
                if (localPath != null && File.Exists(localPath)) File.Delete(localPath);
                Console.WriteLine("Download: " + ex.Message);
            }

            isDownloadAll = false;
        }

        private void Download(ProgressBar pbDown, Label lbl, string fileName, Button button)
        {
            // The transfer runs on a thread-pool thread, so each UI change goes through the
            // Dispatcher; btnDownloadAll_Click caps how many transfers run at once.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                string localPath = null;
                bool isDownloading = false;
                try
                {
                    GC.Collect();
                    localPath = GetLocalBinPath(fileName);
                    HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(sURL + "/" + fileName);
                    using HttpWebResponse myHttpWebResponse =
                        (HttpWebResponse)myHttpWebRequest.GetResponse();
                    this.Dispatcher.Invoke(() =>
                    {
                        pbDown.Maximum = myHttpWebResponse.ContentLength;
                    });

                    using Stream myStream = new FileStream(localPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    // Set only after the file has been created with FileMode.Create, which
                    // truncates any older copy; from here until the copy completes, any exception
                    // leaves the flag true, so the file is deleted below.
                    isDownloading = true;
                    using Stream ns = myHttpWebResponse.GetResponseStream();
                    byte[] nbytes = new byte[1024];
                    long totalDownloadedByte = 0L;
                    int nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                    while (nReadSize > 0)
                    {
                        myStream.Write(nbytes, 0, nReadSize);
                        totalDownloadedByte = nReadSize + totalDownloadedByte;
                        // Each chunk of up to 1024 bytes updates the bar and label; reaching 100 %
                        // re-enables the button.
                        SetProgressBar(pbDown, lbl, totalDownloadedByte, button);
                        nReadSize = ns.Read(nbytes, 0, nbytes.Length);
                    }

                    ns.Close();
                    myStream.Close();
                    myHttpWebResponse.Dispose();
                    myHttpWebRequest.Abort();
                    // Cleared only after every byte has been written, so a complete file survives
                    // the deletion check below.
                    isDownloading = false;
                }
                catch (WebException) // 网络异常
                {
                    this.Dispatcher.Invoke(() => { button.IsEnabled = true; });
                    MessageBox.Show("Failed to download file due to network exception.", "Warning",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch (IOException ex) // 文件在使用
                {
                    this.Dispatcher.Invoke(() => { button.IsEnabled = true; });
                    Console.WriteLine("Download: " + ex.Message);
                }
                catch (Exception ex) // 其他异常
                {
                    this.Dispatcher.Invoke(() => { button.IsEnabled = true; });
                    MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    if (localPath != null && File.Exists(localPath)) File.Delete(localPath);
                    Console.WriteLine("Download: " + ex.Message);
                }

                // A download that stopped part way leaves no partial file behind.
                if (isDownloading) File.Delete(localPath);
                // Cleared however the download ended.
                isDownloadAll = false;
            });
        }

        /// <summary>
        ///     设置ProgressBar值
        /// </summary>
        /// <param name="pbProgress">ProgressBar</param>
        /// <param name="value">值</param>
        public void SetProgressBar(ProgressBar pbProgress, Label lblProgress, double value, Button button)
        {
            // Runs synchronously on the UI thread, so callers on worker threads wait until the bar
            // has been updated.
            this.Dispatcher.Invoke(() =>
            {
                pbProgress.Value = value;
                int v = (int)value;
                // The percentage is value × 100 / Maximum, truncated; 512 of 2048 bytes gives 25,
                // and 3 of 4 packages gives 75.
                int percent = (int)((v * 100) / pbProgress.Maximum);
                lblProgress.Content = percent.ToString() + " %";
                // Only an exact 100 re-enables the button; the firmware progress passes null, so
                // no button changes there.
                if (percent == 100 && button != null) button.IsEnabled = true;
            });
        }

        #endregion

        /// <summary>
        ///     Get file from server.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetFiles_Click(object sender, RoutedEventArgs e)
        {
            // The button text doubles as state: while a load runs it reads Cancel, and clicking it
            // clears getFilesThread so that the running thread's result is ignored, rather than
            // stopping the thread.
            if (btnGetFiles.Content.ToString() == "Cancel")
            {
                getFilesThread = null;
                btnGetFiles.Content = "Get Files";
                return;
            }

            btnGetFiles.Content = "Cancel";
            // A new thread replaces any earlier one in getFilesThread, so an older load that
            // finishes later discards its result.
            getFilesThread = new Thread(TGetFilesList);
            getFilesThread.Start();
        }

        /// <summary>
        ///     Download all file in purse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownloadAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Caps both worker and I/O pool threads at the processor count to limit parallel
                // downloads; SetMaxThreads returns false and leaves the limits unchanged when the
                // value is below the pool minimum.
                int processCounts = Environment.ProcessorCount;
                bool flag = ThreadPool.SetMaxThreads(processCounts, processCounts);
                if (!flag)
                    Console.WriteLine("ProcessorCount: " + Environment.ProcessorCount);
                // Column 5 holds each row's download button; raising its click starts that row's
                // download just as a user click would.
                DataGridTemplateColumn column = (DataGridTemplateColumn)dgBinFiles.Columns[5];
                if (column != null)
                {
                    for (int i = 0; i < dgBinFiles.Items.Count; i++)
                    {
                        FrameworkElement fe = column.GetCellContent(dgBinFiles.Items[i]);
                        Button button = (Button)column.CellTemplate.FindName("btnDownload", fe);
                        if (button != null)
                        {
                            isDownloadAll = true;
                            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("btnDownloadAll_Click: " + ex.Message);
            }
        }

        private void TGetFilesList()
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // Blocks this background thread while the XML list is fetched from the server URL.
                xmlDocument.Load(sURL + "/" + xmlName);
                // A load that was cancelled, or replaced by a newer one, leaves the list alone.
                if (getFilesThread != Thread.CurrentThread) return;
                //Get file list.
                xmlDataProvider.Document = xmlDocument;
            }
            catch (WebException) //网络异常
            {
                // A cancelled or replaced load also stays silent about errors.
                if (getFilesThread != Thread.CurrentThread) return;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show("Failed to get file list due to network exception.", "Warning", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }));
            }
            catch (Exception ex)
            {
                if (getFilesThread != Thread.CurrentThread) return;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show("Get file failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }));
                Console.WriteLine(ex.Message);
            }

            // Reached only by the load that is still current, because the staleness checks above
            // return first; it restores the button text.
            this.Dispatcher.Invoke(new Action(() =>
            {
                btnGetFiles.Content = "Get Files";
            }));

        }

        #region 自定义事件

        /// <summary>
        /// Text replies starting "~R&lt;0001" or "~R&lt;0000" answer the update request. Other
        /// frames are told apart by the byte at index 2 once index 1 holds 0x57, with the result
        /// code read as one ASCII decimal digit at index 6.
        /// </summary>
        private void ReceivedData(byte[] buffer)
        {
            string ack = Encoding.ASCII.GetString(buffer);
            // This reply carries no digits, so the empty string tells the handler that the request
            // was refused.
            if (ack.StartsWith("~R<0001"))
            {
                ReceivedRequestUpdateFirmwareResult("");
            }
            else if (ack.StartsWith("~R<0000"))
            {
                // Captures the digits between the prefix and the CRLF; if the pattern does not
                // match, the group is empty and is handled as a refusal.
                string str_ackApp = Regex.Match(ack, @"~R<0000(?<ACK>(\d*)?)\r\n", RegexOptions.Singleline).Groups["ACK"].Value;
                ReceivedRequestUpdateFirmwareResult(str_ackApp);
            }
            else if (buffer[1] == 0x57)
            {
                // Codes 0x3e and 0x5e both report one package, 0x3f and 0x7c both report
                // completion, and 0x7b answers the RFID request; other codes are ignored.
                switch (buffer[2])
                {
                    case 0x3d://0x3d StartUpdateFirmware
                        ReceivedStartUpdateFirmwareResult(Int32.Parse(Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x3e://0x3e UpdateFirmware
                        ReceivedUpdateFirmwareResult(Int32.Parse(Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x3f://0x3f UpdateFirmwareComplete
                    case 0x7c:
                        ReceivedUpdateFirmwareCompleted(Int32.Parse(Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x7b:
                        ReceivedRequestUpdateRFIDFirmwareResult(Int32.Parse(Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                    case 0x5e:
                        ReceivedUpdateFirmwareResult(Int32.Parse(Encoding.ASCII.GetString(new byte[] { buffer[6] })));
                        break;
                }
            }
        }

        /// <summary>
        /// 接收升级工作结果
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedUpdateFirmwareResult(int resultCode)
        {
            Console.WriteLine(string.Format("Receive Update Firmware: {0}", resultCode));

            this.Dispatcher.Invoke(new Action(() =>
            {
                // Only code 0 counts the package and advances the bar; any other code marks the
                // attempt as failed, so DoUpdateFirmware tries it again.
                if (resultCode == 0)
                {
                    SendUpdateSuccess = true;
                    SendPkgCnt++;
                    SetProgressBar(pbUpdateFirmware, lblUpgradeProgress, SendPkgCnt, null);
                }
                else
                    SendUpdateSuccess = false;

                // Set after SendUpdateSuccess is written, so the waiting thread wakes to a decided
                // result.
                resetEvent.Set();
            }));
        }

        /// <summary>
        /// update Frimware
        /// </summary>
        /// <param name="ackApp"></param>
        private void ReceivedRequestUpdateFirmwareResult(string ackApp)
        {
            // Keeps the reply in AckApp for DoUpdateFirmware; non-empty digits lead to the start
            // command, whose reply arrives as code 0x3d.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Console.WriteLine("Receive Request Update Firmware: " + ackApp);
                AckApp = ackApp;
                if (ackApp != "")
                    Device.StartUpdateFirmware();
                else
                    btnUpdate.IsEnabled = true;
            }));
        }

        private void ReceivedRequestUpdateRFIDFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Console.WriteLine("Receive Request Update RFID Firmware result Code: " + resultCode.ToString());
                // Ignores the acknowledgement while a sending thread is already running.
                if (isUpdating) return;
                if (resultCode != 0)
                    btnUpdate.IsEnabled = true;
                else
                {
                    // The RFID path skips the separate start command and begins sending as soon as
                    // the request is accepted.
                    Thread thread = new Thread(DoUpdateFirmware);
                    thread.Start();

                }
            }));
        }

        private void ReceivedStartUpdateFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Console.WriteLine(string.Format("Receive Start Update Firmware: {0}", resultCode));
                if (resultCode == 0)
                {
                    // Sending runs on its own thread because it blocks on resetEvent, while
                    // replies are handled on the UI thread.
                    Thread thread = new Thread(DoUpdateFirmware);
                    thread.Start();
                }
                else
                {
                    btnUpdate.IsEnabled = true;
                    return;
                }
            }));
        }

        /// <summary>
        /// update done
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedUpdateFirmwareCompleted(int resultCode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Title supplies the operation name in the message; on failure the window stays
                // open.
                MessageBox.Show(Title + (resultCode == 0 ? " succeed." : " failed."), "Tip", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                if (resultCode == 0)
                {
                    // Only the RFID path asks the device to restart after a good update.
                    if (UpdateType == UpdateFirmwareType.RFIDUpdateFirmware)
                        Device.RestartRFIDFirmware();

                    // The owner is told which update finished before the window closes.
                    winClose?.Invoke(UpdateType);

                    Close();
                }
            }));
        }

        /// <summary>
        /// Sends fileBuffer in packages of up to 256 bytes, one at a time, each confirmed by a
        /// reply before the next is sent. For the main firmware only half of the buffer is sent:
        /// normally the first half, or the second half when AckApp is "8040000".
        /// </summary>
        private void DoUpdateFirmware()
        {
            try
            {
                isUpdating = true;
                if (fileBuffer.Length == 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show("Bin file size error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        btnUpdate.IsEnabled = true;
                    }));
                    return;
                }

                // Main firmware package numbers start at 0 and are sent as a byte; RFID numbers
                // start at 1 and are sent as a uint.
                uint pkgIdx = 1;
                int pkgSize = 256;
                int sendCounter = 0;
                int fileContentLen = fileBuffer.Length;
                if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                {
                    fileContentLen = fileBuffer.Length / 2;
                    pkgIdx = 0;
                }

                // With this acknowledgement the range becomes [Length / 2, Length); for a
                // 1000-byte file, the packages cover bytes 500 to 999.
                if (AckApp == "8040000" && UpdateType == UpdateFirmwareType.UpdateFirmware)
                {
                    sendCounter = fileBuffer.Length / 2;
                    fileContentLen = fileBuffer.Length;
                }

                while (sendCounter < fileContentLen)
                {
                    int byteLenLeft = fileContentLen - sendCounter;
                    // The last package shrinks to what is left; for 500 bytes, the packages are
                    // 256 and 244 bytes long.
                    if (byteLenLeft < pkgSize)
                    {
                        pkgSize = byteLenLeft;
                    }

                    byte[] pakage = new byte[pkgSize];
                    Array.Copy(fileBuffer, sendCounter, pakage, 0, pkgSize);
                    // Cleared before sending, so the wait below starts with no reply recorded.
                    SendUpdateSuccess = null;
                    resetEvent.Reset();
                    uint ret = 0;
                    // Up to five attempts, each waiting at most 2000 ms for the reply; a failed
                    // send aborts at once, and five attempts without a success code abort the
                    // update.
                    for (int i = 0; i < 5; i++)
                    {
                        if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                            ret = Device.UpdateFirmware((byte)pkgIdx, pakage);
                        else
                            ret = Device.UpdateRFIDFirmware(pkgIdx, pakage);
                        if (ret != 0)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show("Update error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                btnUpdate.IsEnabled = true;
                            }));
                            isUpdating = false;
                            return;
                        }
                        // A timeout leaves SendUpdateSuccess null, which counts as a failed
                        // attempt.
                        resetEvent.WaitOne(2000);
                        if (SendUpdateSuccess.HasValue && SendUpdateSuccess.Value)
                        {
                            break;
                        }
                        if (i == 4 && (!SendUpdateSuccess.HasValue || !SendUpdateSuccess.Value))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Title + " Failed.", "Warning", MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                btnUpdate.IsEnabled = true;
                            }));
                            isUpdating = false;
                            return;
                        }

                    }

                    sendCounter += pkgSize;
                    // Main firmware numbers wrap from 255 to 0 to fit in a byte; RFID numbers keep
                    // counting.
                    if (pkgIdx == 255 && UpdateType == UpdateFirmwareType.UpdateFirmware)
                    {
                        pkgIdx = 0;
                    }
                    else
                        pkgIdx++;
                }

                // The device's completion reply, code 0x3f or 0x7c, reaches
                // ReceivedUpdateFirmwareCompleted, which reports the result.
                if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                    Device.UpdateFirmwareComplete();
                else
                    Device.UpdateRFIDFirmwareComplete();
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show("Update error! " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); btnUpdate.IsEnabled = true; }));
                Console.WriteLine("DoUpdateFirmware: " + ex.Message);
            }

            // Reached after the completion command or after an exception, which lets a new RFID
            // acknowledgement start sending again.
            isUpdating = false;
        }

        #endregion
    }
}
