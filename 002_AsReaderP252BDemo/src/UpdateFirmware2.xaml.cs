/*
 * Fetches a firmware file list from a configured URL, downloads the chosen .bin files into the
 * application folder and streams one of them to a device in packets of at most 256 bytes. The
 * constructor picks the URL, list file name and XPath from settings by update type, binds the list
 * to the grid and starts the list load on a background thread. Pressing update reads the checked
 * file and sends a request through Device. From then on, device replies arriving in ReceivedData
 * drive each step: start, per-packet acknowledgements and completion. The packet loop runs on its
 * own thread and waits on a shared AutoResetEvent that the reply handler sets, with
 * SendUpdateSuccess and SendPkgCnt carrying per-packet state between them, and UI changes from
 * worker threads go through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Net;
using System.Xml;
using System.Threading;
using Microsoft.Win32;

namespace AsReaderP252B_Demo
{
    /// <summary>
    /// UpdateFirmware2.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateFirmware2 : Window
    {
        #region Variables

        /// <summary>
        /// Chooses the settings group in the constructor and, in DoUpdateFirmware, the part of the
        /// file that is sent, the starting packet position and which Device calls are made; any
        /// value other than UpdateFirmware takes the RFID branch.
        /// </summary>
        public UpdateFirmwareType UpdateType;


        /// <summary>
        /// Bin File Path
        /// </summary>
        private string binPath = System.AppDomain.CurrentDomain.BaseDirectory;


        /// <summary>
        /// Base URL
        /// </summary>
        private string sURL = "";


        /// <summary>
        /// Xml File Name
        /// </summary>
        private string xmlName = "";


        /// <summary>
        /// Xml Element
        /// </summary>
        private string xPath = "";


        /// <summary>
        /// Xml数据提供者
        /// </summary>
        private XmlDataProvider xmlDataProvider = new XmlDataProvider();


        /// <summary>
        /// Holds the digits captured after "~R&lt;0000" in the device reply, or empty for a
        /// "~R&lt;0001" reply; DoUpdateFirmware compares it with one specific value to send the
        /// second half of the file instead of the first.
        /// </summary>
        private string AckApp = "";


        /// <summary>
        /// File Buffer
        /// </summary>
        byte[] fileBuffer = new byte[0];


        /// <summary>
        /// Indicates whether to download all files
        /// </summary>
        bool isDownloadAll = false;


        /// <summary>
        /// 接收到升级包应答
        /// </summary>
        private bool? SendUpdateSuccess = null;


        /// <summary>
        /// 发送过的升级包计数
        /// </summary>
        private int SendPkgCnt = 0;

        /// <summary>
        /// WinClose handler
        /// </summary>
        public WinClose winClose = null;


        /// <summary>
        /// 是否正在升级
        /// </summary>
        bool isUpdating = false;

        /// <summary>
        /// 正在获取文件列表的线程
        /// </summary>
        private Thread getFilesThread = null;

        #endregion

        #region delegate

        /// <summary>
        /// Called with the window's update type just before the window closes after a successful
        /// update.
        /// </summary>
        public delegate void WinClose(UpdateFirmwareType updateFirmwareType);

        public delegate void ProgressBarSetter(System.Windows.Controls.ProgressBar pb, System.Windows.Controls.Label lbl, double value);

        #endregion

        #region Constructor

        /// <summary>
        /// Uses the main-firmware settings but never assigns UpdateType, so that field keeps its
        /// default value and every later branch on it follows from that.
        /// </summary>
        public UpdateFirmware2()
        {
            InitializeComponent();

            // The reply handler is registered before anything is sent, so the first device reply
            // already reaches ReceivedData.
            SetDelegateMethod();

            sURL = Properties.Settings.Default.UpdateFirmwareUrl;
            xmlName = Properties.Settings.Default.UpdateFirmwareXmlName;
            xPath = Properties.Settings.Default.UpdateFirmwareXPath;

            // The XPath picks which nodes become grid rows, and the asynchronous provider keeps
            // the binding off the UI thread; the rows appear once TGetFilesList assigns a
            // Document.
            xmlDataProvider.XPath = xPath;
            xmlDataProvider.IsAsynchronous = true;
            dgBinFiles.DataContext = xmlDataProvider;

            // Raising Click here starts loading the file list as soon as the window opens, the
            // same way a user click would, and turns the button into "Cancel".
            this.btnGetFiles.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        public UpdateFirmware2(UpdateFirmwareType updateFirmwareType)
        {
            InitializeComponent();

            SetDelegateMethod();

            UpdateType = updateFirmwareType;

            // Only UpdateFirmware gets the main-firmware URL, list name and XPath; every other
            // type gets the RFID settings.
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

            this.btnGetFiles.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        #endregion

        #region Send/Received API

        /// <summary>
        /// Assignment replaces any handler already in Device.whenReceivedData, so replies go to the
        /// most recently constructed window.
        /// </summary>
        private void SetDelegateMethod()
        {
            Device.whenReceivedData = this.ReceivedData;
        }

        /// <summary>
        /// Static, so every instance of this window shares it: DoUpdateFirmware waits on it after
        /// each packet send, and ReceivedUpdateFirmwareResult sets it once the acknowledgement has
        /// been stored in SendUpdateSuccess.
        /// </summary>
        private static AutoResetEvent resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Choose file,only one select is kept
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ckFile_click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox ck = (CheckBox)sender;
                // Unchecking needs no work; only a newly checked box clears the others, which
                // keeps at most one box checked so GetUpdateFileName has a single choice.
                if (ck.IsChecked == false) return;

                DataGridTemplateColumn dataGridTemplateColumn = (DataGridTemplateColumn)dgBinFiles.Columns[0];
                if (dataGridTemplateColumn == null) return;

                // Only rows whose cell content has been generated are visited; for other rows fe
                // is null and the row is skipped.
                for (int i = 0; i < dgBinFiles.Items.Count; i++)
                {
                    FrameworkElement fe = dataGridTemplateColumn.GetCellContent(dgBinFiles.Items[i]);
                    if (fe == null) continue;
                    // FindName looks up the checkbox inside that row's template instance; the
                    // reference comparison leaves the clicked box checked.
                    CheckBox chk = (CheckBox)dataGridTemplateColumn.CellTemplate.FindName("ckFile", fe);
                    if (chk != null)
                    {
                        if (ck != chk)
                        {
                            chk.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("ckFile_click" + exp.Message);
            }
        }


        /// <summary>
        /// Read file to buffers
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private byte[] ReadFileToBuffers(string file)
        {
            try
            {
                // Returns null both when the file is missing and when reading throws, so callers
                // have to test for null as well as for length zero.
                if (File.Exists(file))
                    return File.ReadAllBytes(file);

                return null;
            }
            catch (Exception exc)
            {
                Console.WriteLine("ReadFileToBuffers: " + exc.Message);
                return null;
            }
        }


        /// <summary>
        /// Get local path of a bin file, kept inside the bin folder
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetBinFilePath(string fileName)
        {
            // Normalises the base folder and forces a trailing separator, so the prefix check
            // below cannot accept a sibling folder: "C:\app2\x.bin" would otherwise start with
            // "C:\app".
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(binPath) ? "." : binPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            // Example: binPath "C:\app\" and "fw.bin" give "C:\app\fw.bin", which passes;
            // "..\fw.bin" resolves to "C:\fw.bin", fails the case-insensitive prefix test and
            // throws, and the download or update handler catches that as a failure.
            string fullPath = Path.GetFullPath(binPath + fileName);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Invalid file name: " + fileName);

            return fullPath;
        }


        /// <summary>
        /// Get update file name
        /// </summary>
        /// <returns></returns>
        private string GetUpdateFileName()
        {
            // Stays empty when no box is checked or when the lookup throws; btnUpdate_Click treats
            // an empty result as no selection.
            string updateFile = "";

            try
            {
                DataGridTemplateColumn dataGridTemplateColumn = (DataGridTemplateColumn)dgBinFiles.Columns[0];

                if (dataGridTemplateColumn != null)
                {
                    for (int i = 0; i < dgBinFiles.Items.Count; i++)
                    {
                        FrameworkElement fe = dataGridTemplateColumn.GetCellContent(dgBinFiles.Items[i]);
                        if (fe == null) continue;
                        CheckBox chk = (CheckBox)dataGridTemplateColumn.CellTemplate.FindName("ckFile", fe);
                        // Each checkbox's Tag carries its row's XmlElement, whose trimmed
                        // InnerText is the file name; the first checked row found wins.
                        if (chk != null && chk.IsChecked == true && chk.Tag != null)
                        {
                            updateFile = ((XmlElement)chk.Tag).InnerText.Trim();
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("GetUpdateFileName: " + exc.Message);
            }

            return updateFile;
        }

        #endregion

        #region Protocal API

        /// <summary>
        /// Received data from device
        /// </summary>
        /// <param name="buffer"></param>
        private void ReceivedData(byte[] buffer)
        {
            // The reply is first read as ASCII text so that the two "~R<" prefixes can be tested;
            // otherwise it falls through to the binary form, which is dispatched on the bytes at
            // index 1 and 2.
            string received = Encoding.ASCII.GetString(buffer);

            if (received.StartsWith("~R<0001"))
            {
                // An empty acknowledgement makes ReceivedRequestUpdateFirmwareResult re-enable the
                // update button instead of starting the transfer.
                ReceivedRequestUpdateFirmwareResult("");
            }
            else if (received.StartsWith("~R<0000"))
            {
                // Captures the digits between "~R<0000" and CRLF, so "~R<00001234\r\n" gives
                // "1234"; when the pattern does not match, the group value is "", and that is
                // handled like a "~R<0001" reply.
                Match match = Regex.Match(received, "~R<0000(?<ACK>(\\d*)?)\\r\\n", RegexOptions.Singleline);
                ReceivedRequestUpdateFirmwareResult(match.Groups["ACK"].Value);
            }
            else if (buffer[1] == 0x57)
            {
                // 0x3d goes to the start handler, 0x3e and 0x5e to the packet acknowledgement,
                // 0x3f and 0x7c to completion, and 0x7b to the RFID request reply; any other value
                // is ignored.
                switch (buffer[2])
                {
                    case 0x3d:
                        ReceivedStartUpdateFirmwareResult(GetResultCode(buffer));
                        break;
                    case 0x3e:
                    case 0x5e:
                        ReceivedUpdateFirmwareResult(GetResultCode(buffer));
                        break;
                    case 0x3f:
                    case 0x7c:
                        ReceivedUpdateFirmwareCompleted(GetResultCode(buffer));
                        break;
                    case 0x7b:
                        ReceivedRequestUpdateRFIDFirmwareResult(GetResultCode(buffer));
                        break;
                }
            }
        }


        /// <summary>
        /// Get result code of a response
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private int GetResultCode(byte[] buffer)
        {
            // The result is the single ASCII digit at offset 6, so it ranges from 0 to 9, and
            // every handler here treats 0 as success; a non-digit at that offset makes int.Parse
            // throw.
            return int.Parse(Encoding.ASCII.GetString(buffer, 6, 1));
        }


        /// <summary>
        /// Update firmware
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedUpdateFirmwareResult(int resultCode)
        {
            Console.WriteLine(string.Format("Receive Update Firmware: {0}", resultCode));

            // Runs on the UI thread so the progress bar can change. A zero code marks the packet
            // accepted and counts it, and any other code marks it rejected. In both cases
            // resetEvent releases the waiting sender. Example: with Maximum 2, the first accepted
            // packet makes SendPkgCnt 1 and the label shows "50 %".
            this.Dispatcher.Invoke(() =>
            {
                if (resultCode == 0)
                {
                    SendUpdateSuccess = true;
                    SendPkgCnt++;

                    SetProgressBar(pbUpdateFirmware, lblUpgradeProgress, SendPkgCnt, null);
                }
                else
                    SendUpdateSuccess = false;
                resetEvent.Set();
            });
        }


        /// <summary>
        /// Start Update Firmware
        /// </summary>
        /// <param name="ackApp"></param>
        private void ReceivedRequestUpdateFirmwareResult(string ackApp)
        {
            // Stores the acknowledgement for DoUpdateFirmware's choice of half before asking
            // Device to start; the later 0x3d reply then reaches
            // ReceivedStartUpdateFirmwareResult.
            this.Dispatcher.Invoke(() =>
            {
                Console.WriteLine("Receive Request Update Firmware: " + ackApp);
                AckApp = ackApp;
                if (ackApp != "")
                    Device.StartUpdateFirmware();
                else
                    btnUpdate.IsEnabled = true;
            });

        }


        /// <summary>
        /// Update RFID firmware result
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedRequestUpdateRFIDFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                Console.WriteLine("Receive Request Update RFID Firmware result Code: " + resultCode.ToString());
                // While a transfer is running the reply is ignored, so a repeated reply cannot
                // start a second sending thread; a zero code starts DoUpdateFirmware, and any
                // other code re-enables update.
                if (isUpdating) return;
                if (resultCode != 0)
                    btnUpdate.IsEnabled = true;
                else
                {
                    // DoUpdateFirmware must not run on the UI thread: it blocks in WaitOne, while
                    // the acknowledgement handler that sets resetEvent needs the UI thread through
                    // Dispatcher.Invoke, so every wait would time out.
                    Thread t = new Thread(new ThreadStart(DoUpdateFirmware));
                    t.Start();
                }
            });
        }


        /// <summary>
        /// Start update firmware
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedStartUpdateFirmwareResult(int resultCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                Console.WriteLine(string.Format("Receive Start Update Firmware: {0}", resultCode));

                // On zero the main-firmware transfer starts and the update button stays disabled
                // until DoUpdateFirmware ends or fails; any other code gives the button back at
                // once.
                if (resultCode == 0)
                {
                    Thread t = new Thread(new ThreadStart(DoUpdateFirmware));
                    t.Start();
                }
                else
                {
                    btnUpdate.IsEnabled = true;
                }
            });
        }


        /// <summary>
        /// Received update firmware completed
        /// </summary>
        /// <param name="resultCode"></param>
        private void ReceivedUpdateFirmwareCompleted(int resultCode)
        {
            this.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(this.Title + (resultCode == 0 ? " succeed." : " failed."), "Tip", MessageBoxButton.OK, MessageBoxImage.Information);
                // On success RFID updates also restart the RFID firmware, then winClose is
                // notified before the window closes; on failure the window stays open after the
                // message.
                if (resultCode == 0)
                {
                    if (UpdateType == UpdateFirmwareType.RFIDUpdateFirmware)
                        Device.RestartRFIDFirmware();

                    winClose?.Invoke(UpdateType);
                    this.Close();
                }
            });
        }


        /// <summary>
        /// Do Update firmware
        /// </summary>
        private void DoUpdateFirmware()
        {
            try
            {
                // Raised for the whole run and cleared on every exit, so
                // ReceivedRequestUpdateRFIDFirmwareResult won't start a second run meanwhile.
                isUpdating = true;
                if (fileBuffer.Length == 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("Bin file size error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        btnUpdate.IsEnabled = true;
                    });
                }
                else
                {
                    // position is the packet number sent with each chunk, dataLen the chunk size
                    // and srcPosition the read offset into fileBuffer.
                    uint position = 1;
                    int dataLen = 256;
                    int srcPosition = 0;

                    // Main firmware sends only the first half of the file, numbered from 0; RFID
                    // sends the whole file, numbered from 1. Example: 1000 bytes of main firmware
                    // give a limit of 500 and chunks of 256 and 244 at positions 0 and 1; for RFID
                    // they give 256, 256, 256 and 232 at positions 1 to 4.
                    int fileSizeOnce = fileBuffer.Length;
                    if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                    {
                        fileSizeOnce = fileBuffer.Length / 2;
                        position = 0;
                    }
                    // With this acknowledgement value the range becomes the second half instead:
                    // 1000 bytes are sent from offset 500 to 999, still numbered from 0.
                    if(AckApp == "8040000" && UpdateType == UpdateFirmwareType.UpdateFirmware)
                    {
                        srcPosition = fileBuffer.Length / 2;
                        fileSizeOnce = fileBuffer.Length;
                    }
                    while (srcPosition < fileSizeOnce)
                    {
                        int remainLen = fileSizeOnce - srcPosition;

                        // Only the final chunk is shortened, and once dataLen shrinks to the
                        // remainder the loop ends after sending it.
                        if (remainLen < dataLen)
                        {
                            dataLen = remainLen;
                        }

                        byte[] sendbuffer = new byte[dataLen];
                        Array.Copy(fileBuffer, srcPosition, sendbuffer, 0, dataLen);
                        // Clearing the flag and the event before the attempts means an
                        // acknowledgement left over from the previous chunk cannot count for this
                        // one.
                        SendUpdateSuccess = null;
                        resetEvent.Reset();
                        uint ret = 0;
                        // Sends the same chunk at the same position up to five times; a non-zero
                        // return from the send call aborts at once without retrying.
                        for (int tryCount = 0; tryCount < 5; tryCount++)
                        {
                            if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                                ret = Device.UpdateFirmware((byte)position, sendbuffer);
                            else
                                ret = Device.UpdateRFIDFirmware(position, sendbuffer);

                            if (ret != 0)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    MessageBox.Show("Update error!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    btnUpdate.IsEnabled = true;
                                });
                                isUpdating = false;
                                return;
                            }
                            // Waits up to 2000 ms; a timeout leaves SendUpdateSuccess null, which
                            // counts as a failure just like a rejection, and after the fifth
                            // failed attempt the whole update stops with a warning.
                            resetEvent.WaitOne(2000);
                            if (SendUpdateSuccess.HasValue && SendUpdateSuccess.Value == true)
                            {
                                break;
                            }
                            else if (tryCount == 4 && (SendUpdateSuccess.HasValue == false || SendUpdateSuccess.Value == false))
                            {
                                this.Dispatcher.Invoke(() =>
                                 {
                                     MessageBox.Show(this.Title + " Failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                                     btnUpdate.IsEnabled = true;
                                 });
                                isUpdating = false;
                                return;
                            }
                        }
                        srcPosition += dataLen;
                        // Main-firmware positions pass through a byte, so the counter wraps from
                        // 255 to 0 here: chunk 256 goes out at position 255 and chunk 257 at 0;
                        // RFID positions keep counting as uint.
                        if (position == 255 && UpdateType == UpdateFirmwareType.UpdateFirmware)
                        {
                            position = 0;
                        }
                        else
                        {
                            position++;
                        }
                    }

                    // After the last chunk the completion call is sent; the window only closes
                    // when a completion reply later arrives in ReceivedData.
                    if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                        Device.UpdateFirmwareComplete();
                    else
                        Device.UpdateRFIDFirmwareComplete();
                }
            }
            catch (Exception exc)
            {
                // Any exception is reported and update is re-enabled; isUpdating is cleared by the
                // line after the catch.
                this.Dispatcher.Invoke(new Action(() => { MessageBox.Show("Update error! " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); btnUpdate.IsEnabled = true; }));
                Console.WriteLine("DoUpdateFirmware: " + exc.Message);
            }

            isUpdating = false;
        }

        #endregion

        /// <summary>
        /// Download File From Network
        /// </summary>
        /// <param name="pbDown"></param>
        /// <param name="lbl"></param>
        /// <param name="fileName"></param>
        private void Download2(ProgressBar pbDown, Label lbl, string fileName, Button button)
        {
            // Runs synchronously on the calling thread, and its catch blocks set the button
            // directly, so it has to be called from the UI thread; progress still goes through
            // SetProgressBar.
            string localPath = null;
            try
            {
                localPath = GetBinFilePath(fileName);
                WebRequest objWebReq = WebRequest.Create(sURL + "/" + fileName);
                WebResponse objWebRes = objWebReq.GetResponse();

                // 获取当前文件容量
                Dispatcher.Invoke(() =>
                {
                    // The content length becomes the bar's maximum so that the byte totals passed
                    // to SetProgressBar map directly to a percentage.
                    pbDown.Maximum = objWebRes.ContentLength;
                });
                Stream objStream = objWebRes.GetResponseStream();
                Stream write = new FileStream(localPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] buffers = new byte[1024];
                // 读取流
                long currentPosition = 0;
                int objSize = objStream.Read(buffers, 0, buffers.Length);
                while (objSize > 0)
                {
                    write.Write(buffers, 0, objSize);
                    currentPosition += objSize;

                    //将文件大小传参到SetProgressBar()进行处理
                    SetProgressBar(pbDown, lbl, currentPosition, button);

                    objSize = objStream.Read(buffers, 0, buffers.Length);
                }
                objStream.Close();
                write.Close();
                objWebRes.Dispose();
            }
            catch (WebException)
            {
                button.IsEnabled = true;
                MessageBox.Show("Failed to download file due to network exception.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (IOException ex)
            {
                button.IsEnabled = true;
                Console.WriteLine("Download: " + ex.Message);
            }
            catch (Exception ex)
            {
                button.IsEnabled = true;
                MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Only the general failure path removes the local file; the network and IO paths
                // leave whatever was written.
                if (localPath != null && File.Exists(localPath)) File.Delete(localPath);
                Console.WriteLine("Download: " + ex.Message);
            }
            // Cleared on every path once this download finishes.
            isDownloadAll = false;
        }


        /// <summary>
        /// Download File From Network
        /// </summary>
        /// <param name="pbDown"></param>
        /// <param name="lbl"></param>
        /// <param name="fileName"></param>
        private void Download(ProgressBar pbDown, Label lbl, string fileName, Button button)
        {
            // Runs on a thread-pool worker so the window stays responsive; Download All can queue
            // several of these at once, limited by the pool size set in btnDownloadAll_Click.
            ThreadPool.QueueUserWorkItem(delegate (object obj)
            {
                string localPath = null;
                bool isDownloading = false;
                try
                {
                    GC.Collect();

                    localPath = GetBinFilePath(fileName);

                    //发出请求
                    HttpWebRequest objWebReq = WebRequest.Create(sURL + "/" + fileName) as HttpWebRequest;
                    using HttpWebResponse objWebRes = objWebReq.GetResponse() as HttpWebResponse;

                    //获取文件的总容量
                    Dispatcher.Invoke(() =>
                    {
                        pbDown.Maximum = objWebRes.ContentLength;
                    });

                    using Stream write = new FileStream(localPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    // Set only after the file is created and cleared only after the full copy, so
                    // the delete below runs only when a failure occurred after the file existed.
                    isDownloading = true;
                    using Stream objStream = objWebRes.GetResponseStream();

                    // 读取流
                    byte[] buffers = new byte[1024];
                    long currentPosition = 0;

                    // Copies in reads of 1 KB until Read returns 0, reporting the running byte
                    // total after each write; SetProgressBar re-enables the button when that total
                    // reaches 100 %.
                    int objSize = objStream.Read(buffers, 0, buffers.Length);
                    while (objSize > 0)
                    {
                        write.Write(buffers, 0, objSize);
                        currentPosition += objSize;

                        //将文件大小传参到SetProgressBar()进行处理
                        SetProgressBar(pbDown, lbl, currentPosition, button);

                        objSize = objStream.Read(buffers, 0, buffers.Length);
                    }

                    objStream.Close();
                    write.Close();
                    objWebRes.Dispose();
                    objWebReq.Abort();
                    isDownloading = false;
                }
                catch (WebException)
                {
                    // The button belongs to the UI thread, so this pool thread changes it through
                    // the dispatcher.
                    Dispatcher.Invoke(() =>
                    {
                        button.IsEnabled = true;
                    });

                    MessageBox.Show("Failed to download file due to network exception.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch (IOException ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        button.IsEnabled = true;
                    });

                    Console.WriteLine("Download: " + ex.Message);
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        button.IsEnabled = true;
                    });

                    MessageBox.Show("Download " + fileName + " failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The later partial-file delete may then hit a path that is already gone,
                    // which File.Delete accepts without throwing.
                    if (localPath != null && File.Exists(localPath)) File.Delete(localPath);
                    Console.WriteLine("Download: " + ex.Message);
                }

                // A download that stopped part way leaves no partial file behind.
                if (isDownloading) File.Delete(localPath);
                // Reset after each download ends, whether it succeeded or failed.
                isDownloadAll = false;
            });
        }


        /// <summary>
        /// Set ProgressBar
        /// </summary>
        /// <param name="pbProgress"></param>
        /// <param name="lblProgress"></param>
        /// <param name="value"></param>
        public void SetProgressBar(ProgressBar pbProgress, Label lblProgress, double value, Button button)
        {
            // Does its work through Dispatcher.Invoke, so any thread may call it. Example: value
            // 512 with maximum 1024 gives 512 * 100 / 1024 = 50, shown as "50 %"; the int cast
            // truncates, so only a complete count reaches 100 and re-enables the button. Firmware
            // progress passes a null button.
            Dispatcher.Invoke(() =>
            {
                pbProgress.Value = value;

                int size = (int)value;
                int progress = (int)((size * 100 / pbProgress.Maximum));
                lblProgress.Content = progress.ToString() + " %";

                if (progress == 100 && button != null)
                    button.IsEnabled = true;
            });

        }

        /// <summary>
        /// Get File List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetFiles_Click(object sender, RoutedEventArgs e)
        {
            // The button text holds the state, and "Cancel" means a load is running. Cancelling
            // only forgets the thread: the load keeps going, and TGetFilesList drops its result
            // because the thread is no longer getFilesThread.
            if (btnGetFiles.Content.ToString() == "Cancel")
            {
                getFilesThread = null;
                btnGetFiles.Content = "Get Files";
            }
            else
            {
                btnGetFiles.Content = "Cancel";
                // A new thread replaces any older one in getFilesThread, so an earlier load that
                // is still running also discards its result.
                getFilesThread = new Thread(new ThreadStart(TGetFilesList));
                getFilesThread.Start();
            }
        }


        /// <summary>
        /// 下载全部文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownloadAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Caps the pool's worker and completion threads at the processor count; if the
                // runtime refuses that value, the existing limits stay and the refusal is only
                // logged.
                int count = Environment.ProcessorCount;
                bool flag = ThreadPool.SetMaxThreads(count, count);
                if (!flag)
                    Console.WriteLine("ProcessorCount: " + Environment.ProcessorCount.ToString());

                // Column 5 holds each row's download button; raising Click on it runs
                // btnDownload_click as a user click would, so each row with a generated cell
                // queues its own Download.
                DataGridTemplateColumn dataGridTemplateColumn = (DataGridTemplateColumn)dgBinFiles.Columns[5];
                if (dataGridTemplateColumn != null)
                {
                    for (int i = 0; i < dgBinFiles.Items.Count; i++)
                    {
                        FrameworkElement fe = dataGridTemplateColumn.GetCellContent(dgBinFiles.Items[i]);
                        Button btnDownload = (Button)dataGridTemplateColumn.CellTemplate.FindName("btnDownload", fe);
                        if (btnDownload != null)
                        {
                            isDownloadAll = true;
                            btnDownload.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("btnDownloadAll_Click: " + exc.Message);
            }
        }


        /// <summary>
        /// Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownload_click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            try
            {
                // Stays disabled until the download reaches 100 % or fails.
                btn.IsEnabled = false;

                // The grid comes from the button's CommandParameter and the row's data item from
                // its Tag; both are used to find the row's other cells.
                DataGrid dataGrid = (DataGrid)((Button)sender).CommandParameter;

                object item = btn.Tag;

                // Column 4 holds the row's progress bar and label and column 3 the file name text,
                // so these indices must match the grid's column order.
                DataGridTemplateColumn dataGridTemplateColumn = (DataGridTemplateColumn)dataGrid.Columns[4];
                if (dataGridTemplateColumn == null) return;

                FrameworkElement fe = dataGridTemplateColumn.GetCellContent(item);

                ProgressBar pbDown = (ProgressBar)dataGridTemplateColumn.CellTemplate.FindName("pbDown", fe);
                pbDown.Value = 0;

                Label lbProgress = (Label)dataGridTemplateColumn.CellTemplate.FindName("lblProgress", fe);
                lbProgress.Content = "0 %";

                string updateFile = ((TextBlock)dataGrid.Columns[3].GetCellContent(item)).Text.Trim();

                Download(pbDown, lbProgress, updateFile, btn);
            }
            catch (Exception exc)
            {
                btn.IsEnabled = true;
                Console.WriteLine("btnDownload_click: " + exc.Message);
            }
        }


        /// <summary>
        /// 更新固件文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled for the whole update; each early return and failure below turns it back
                // on, and on success it stays off until a reply handler or DoUpdateFirmware
                // enables it.
                btnUpdate.IsEnabled = false;

                string updateFile = GetUpdateFileName();

                if (updateFile == "")
                {
                    MessageBox.Show("Please select a file to update.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                string localFile = GetBinFilePath(updateFile);

                if (!File.Exists(localFile))
                {
                    MessageBox.Show(updateFile + " file does not exist.Please download it.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                fileBuffer = ReadFileToBuffers(localFile);
                if (fileBuffer == null || fileBuffer.Length == 0)
                {
                    MessageBox.Show(updateFile + " file is invalid.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    btnUpdate.IsEnabled = true;
                    return;
                }

                pbUpdateFirmware.Value = 0;
                SendPkgCnt = 0;
                uint ret = 0;

                if (UpdateType == UpdateFirmwareType.UpdateFirmware)
                {
                    // Maximum is the number of packets to be sent, because
                    // ReceivedUpdateFirmwareResult adds one per accepted packet: main firmware
                    // counts half the file, so 1000 bytes give ceil(500 / 256.0) = 2, and RFID
                    // counts the whole file, ceil(1000 / 256.0) = 4.
                    pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 2 / 256.0);
                    // Only the request is sent here; the transfer continues when the device's
                    // reply arrives in ReceivedData.
                    ret = Device.RequestUpdateFirmware();
                }
                else
                {
                    pbUpdateFirmware.Maximum = (int)Math.Ceiling(fileBuffer.Length / 256.0);
                    ret = Device.RequestUpdateRFIDFirmware();
                }

                if (ret != 0)
                {
                    MessageBox.Show("Request update frimware error.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    btnUpdate.IsEnabled = true;
                    return;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("btnUpdate_Click: " + exc.Message);
                MessageBox.Show(exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                btnUpdate.IsEnabled = true;
            }
        }


        /// <summary>
        /// Get File Name List From Network By Web
        /// </summary>
        private void TGetFilesList()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // Loads the list from sURL plus xmlName on this worker thread; a URL load goes
                // through a web request, so network errors surface as the WebException caught
                // below.
                document.Load(sURL + "/" + xmlName);
                // A load that was cancelled, or replaced by a newer one, leaves the list alone.
                if (getFilesThread != Thread.CurrentThread) return;
                // Assigning the Document makes the provider refresh, and the grid bound to it then
                // shows the nodes selected by xPath.
                xmlDataProvider.Document = document;
            }
            catch (WebException)
            {
                // A stale load shows no message either.
                if (getFilesThread != Thread.CurrentThread) return;
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Failed to get file list due to network exception.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                });
            }
            catch (Exception ex)
            {
                if (getFilesThread != Thread.CurrentThread) return;
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show("Get file failed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                });
                Console.WriteLine(ex.Message);
            }
            // Only the current load reaches this point and restores the label; a cancelled or
            // replaced load returned early, so it cannot overwrite the "Cancel" label of a newer
            // load.
            Dispatcher.Invoke(() =>
            {
                btnGetFiles.Content = "Get Files";
            });
        }
    }
}
