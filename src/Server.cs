/*
 * Receives files pushed over TCP by a sending peer and stores them in the application's isolated
 * storage. Connect opens the socket, and each Receive call takes one chunk and dispatches on its
 * first four bytes. A chunk may be a command header carrying a file name and size, a list or
 * delete request, or file data whose trailing bytes mark the end. Data chunks pile up in the
 * shared tempData buffer at offset tempLength until WriteFile saves them as .txt or .epub, reports
 * totals and resets that state. Replies go back through Send, which blocks on its own event so it
 * can run inside Receive's handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Windows;
using System.Net.Sockets;
using System.Threading;
using System.IO.IsolatedStorage;
using WinP_Test.Classess;


namespace text2
{
    /// <summary>
    /// Holds one connection plus per-file receive state (fileName, fileSize, tempData, tempLength)
    /// that persists across Receive calls until WriteFile clears it.
    /// </summary>
    public class SocketClient
    {
        // Constants
        private const int TIMEOUT_MILLISECONDS = 10000;
        /// <summary>
        /// Each Receive posts a buffer of this size, so one chunk holds at most 10,485,760 bytes.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 1024 * 1024 * 10;
        public Socket _socket;
        /// <summary>
        /// Assembly buffer for the file being received, starting at 50 MiB; the size command
        /// replaces it when the announced size plus its four-byte end marker would not fit.
        /// </summary>
        private byte[] tempData = new byte[52428800];
        /// <summary>
        /// Announced byte count of the current file, the divisor for progress percentages and the
        /// target that completes a headered transfer.
        /// </summary>
        private int fileSize = 1;
        private string hostName;
        /// <summary>
        /// Bytes copied into tempData so far; also the write offset for the next chunk and the
        /// length WriteFile saves.
        /// </summary>
        private int tempLength;
        private string fileName ;
        private int fileCount;
        /// <summary>
        /// Running sum of saved file lengths, with fileCount counting saved files over this
        /// client's lifetime, both shown through showTotal.
        /// </summary>
        private int totalSize;
        public Message message { get; set; }
        public ShowInfo showInfo { get; set; }
        public ShowTotal showTotal { get; set; }
        public StatusHandel statusHandel { get; set; }
        /// <summary>
        /// Copies four callbacks out of the bundle; showDialog is not taken.
        /// </summary>
        public SocketClient(AllDelegate alldelegate)
        {
            message = alldelegate.message;
            showInfo = alldelegate.showInfo;
            showTotal = alldelegate.showTotal;
            statusHandel = alldelegate.statusHandel;
        }

        // Connect to a TCP stream
        //---------------------------------------------------
        public string Connect(string hostName, int portNumber)
        {
            this.hostName = hostName;
            // Stays empty if the connect does not finish within the timeout, so callers then get
            // an empty string rather than an error name.
            var response = string.Empty;

            // DnsEndPoint accepts a host name or an address literal; the socket itself is IPv4
            // only.
            var hostEntry = new DnsEndPoint(hostName, portNumber);
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            var socketEventArg = new SocketAsyncEventArgs { RemoteEndPoint = hostEntry };
            EventHandler<SocketAsyncEventArgs> completed = (s, e) =>
                {
                    // The SocketError name is the result, so "Success" means connected.
                    response = e.SocketError.ToString();
                    _clientDone.Set();
                };
            socketEventArg.Completed += completed;

            // Reset before starting so a Set left over from an earlier operation cannot release
            // the wait at once.
            _clientDone.Reset();
            // ConnectAsync returns false when it connected at once, and Completed is not raised then.
            if (!_socket.ConnectAsync(socketEventArg))
            {
                completed(_socket, socketEventArg);
            }
            // WaitOne's result is ignored; after 10 seconds the method returns whatever response
            // holds.
            _clientDone.WaitOne(TIMEOUT_MILLISECONDS);
            return response;
        }

        // Send data to the currently connected TCP
        //---------------------------------------------------
        public string Send(string data)
        {
            // Preset reply returned if the send does not complete within the timeout.
            string response = "操作超时";
            try
            {
                if (_socket != null)
                {
                    var socketEventArg = new SocketAsyncEventArgs();
                    socketEventArg.RemoteEndPoint = _socket.RemoteEndPoint;
                    socketEventArg.UserToken = null;

                    EventHandler<SocketAsyncEventArgs> completed = (s, e) =>
                    {
                        response = e.SocketError.ToString();
                        _sendDone.Set();
                    };
                    socketEventArg.Completed += completed;

                    // Outgoing text is UTF-8, while incoming commands are decoded as UTF-16
                    // (Encoding.Unicode).
                    byte[] payload = Encoding.UTF8.GetBytes(data);
                    socketEventArg.SetBuffer(payload, 0, payload.Length);

                    _sendDone.Reset();
                    // SendAsync returns false when it finished at once, and Completed is not raised then.
                    if (!_socket.SendAsync(socketEventArg))
                    {
                        completed(_socket, socketEventArg);
                    }
                    _sendDone.WaitOne(TIMEOUT_MILLISECONDS);
                }
                else
                {
                    response = "Socket未初始化";
                }
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            return response;
        }

        // Receive data from the currently connected TCP
        //---------------------------------------------------
        public string Receive()
        {
            // Returned unchanged when a chunk was handled or the wait timed out; only a failed or
            // empty receive replaces it.
            var response = "等待接收文件...";
            if (_socket != null)
            {
                var socketEventArg = new SocketAsyncEventArgs();
                socketEventArg.RemoteEndPoint = _socket.RemoteEndPoint;

                // Setup the buffer to receive the data.
                try
                {
                    // A fresh 10 MiB array per call; a failed allocation is reported as a
                    // connection message.
                    socketEventArg.SetBuffer(new Byte[MAX_BUFFER_SIZE], 0, MAX_BUFFER_SIZE);
                }
                catch (Exception)
                {
                    return "连接超时，请重新连接";
                }
                EventHandler<SocketAsyncEventArgs> completed = (s, e) =>
                {
                    // No bytes with Success: the PC has closed the connection.
                    if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
                    {
                        try
                        {
                            // Fewer than four bytes cannot hold a header and are dropped.
                            if (e.BytesTransferred < 4)
                            {
                                return;
                            }
                            // The first four bytes, read as two UTF-16 characters, select the
                            // chunk kind by comparison with fixed marker strings.
                            var ss = System.Text.Encoding.Unicode.GetString(e.Buffer, 0, 4);
                            if (ss == "鼶鲥")
                            {
                                // Command text after the header; for example "book/2048" announces
                                // a file "book" of 2048 bytes.
                                var text = System.Text.Encoding.Unicode.GetString(e.Buffer, 4, e.BytesTransferred - 4);
                                if (!string.IsNullOrEmpty(text) && text.Trim().Length > 0)
                                {
                                    // IndexOf > 0 requires a non-empty name before the slash; a
                                    // leading slash falls through to the other checks.
                                    if (text.IndexOf('/') > 0)
                                    {
                                        var requestedName = text.Substring(0, text.IndexOf('/'));
                                        // Names with path parts are refused with a reply, so
                                        // writes stay in the storage root.
                                        if (!IsPlainFileName(requestedName))
                                        {
                                            Send(requestedName + "不能发送");
                                            return;
                                        }
                                        fileName = requestedName;
                                        //这里是检查文件是不是已经存在，然后给对方回复能否发送
                                        var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
                                        // A name already stored as either .txt or .epub is
                                        // refused, so this path never overwrites an existing book.
                                        if (myIsolatedStorage.FileExists(fileName + ".txt"))
                                        {
                                            myIsolatedStorage.Dispose();
                                            Send(fileName + "已经存在，不能发送");
                                            return;
                                        }
                                        if (myIsolatedStorage.FileExists(fileName + ".epub"))
                                        {
                                            myIsolatedStorage.Dispose();
                                            Send(fileName + "已经存在，不能发送");
                                            return;
                                        }
                                        myIsolatedStorage.Dispose();
                                        // The acceptance reply goes out before the size is parsed;
                                        // the sender's data chunks follow it.
                                        Send(fileName + "能够发送");
                                        // An unparsable size leaves fileSize 0. For "book/2048"
                                        // fileSize becomes 2048, and 2052 bytes fit the 50 MiB
                                        // buffer, so no new array is made.
                                        int.TryParse(text.Substring(text.IndexOf('/') + 1), out fileSize);
                                        // The data and its four-byte end marker must fit.
                                        if (fileSize + 4 > tempData.Length)
                                        {
                                            tempData = new byte[fileSize + 4];
                                        }
                                    }
                                    else if (text.Contains("连接成功"))
                                    {
                                        // The handshake is answered with the list of stored books,
                                        // and statusHandel receives a fixed code.
                                        SendList();
                                        statusHandel(3);
                                    }
                                    else if(text.Contains("删除文件"))
                                    {
                                        // Drops the first five characters of the command text and
                                        // treats the rest as the book name without extension.
                                        var name = text.Substring(5);
                                        // No reply is sent when the file is missing or deletion
                                        // fails.
                                        if (Delete(name))
                                        {
                                            Send("删除成功" + name);
                                        }
                                    }
                                }
                            }
                            else if (ss == "枫纙")
                            {
                                // Data chunk with a leading header: the four header bytes are
                                // skipped, so a 1000-byte chunk appends 996 bytes at tempLength.
                                var temp = e.BytesTransferred - 4;
                                Buffer.BlockCopy(e.Buffer, 4, tempData, tempLength, temp);
                                tempLength += temp;
                                // Progress is tempLength / fileSize × 100, so 1024 of 2048 bytes
                                // shows "50.00%"; the count includes the end-marker bytes, so the
                                // last report sits slightly above 100.
                                showInfo("\"" + fileName + "\"正在传送... " + (((double)tempLength / fileSize) * 100.00).ToString("0.00") + "%", ((double)tempLength / fileSize) * 100.00);
                                // Completion needs exact equality with the announced bytes plus
                                // the four-byte end marker, e.g. 2052 for fileSize 2048.
                                if (tempLength == fileSize + 4)
                                {
                                    // Trimming tempLength to fileSize makes WriteFile save the
                                    // data without the marker.
                                    tempLength = fileSize;
                                    // This header kind saves as .epub; the next branch saves as
                                    // .txt.
                                    WriteFile(fileName, true);
                                }

                            }
                            else if (ss == "蛗躀")
                            {
                                var temp = e.BytesTransferred - 4;
                                Buffer.BlockCopy(e.Buffer, 4, tempData, tempLength, temp);
                                tempLength += temp;
                                showInfo("\"" + fileName + "\"正在传送... " + (((double)tempLength / fileSize) * 100.00).ToString("0.00") + "%", ((double)tempLength / fileSize) * 100.00);
                                if (tempLength == fileSize + 4)
                                {
                                    tempLength = fileSize;
                                    WriteFile(fileName);
                                }
                            }
                            else
                            {
                                // Header-less chunks are checked for an end marker in their last
                                // four bytes; this marker saves as .txt, the one below as .epub.
                                if (System.Text.Encoding.Unicode.GetString(e.Buffer, e.BytesTransferred - 4, 4) == "躀蛗")
                                {
                                    // All bytes but the trailing marker are appended, and the file
                                    // is written at once without comparing against fileSize.
                                    Buffer.BlockCopy(e.Buffer, 0, tempData, tempLength, e.BytesTransferred - 4);
                                    tempLength += e.BytesTransferred - 4;
                                    showInfo("\"" + fileName + "\"正在传送... " + (((double)tempLength / fileSize) * 100.00).ToString("0.00") + "%", ((double)tempLength / fileSize) * 100.00);
                                    showInfo("\"" + fileName + "\"正在传送... " + "100%", ((double)tempLength / fileSize) * 100.00);
                                    WriteFile(fileName);
                                }
                                else if (System.Text.Encoding.Unicode.GetString(e.Buffer, e.BytesTransferred - 4, 4) == "纙枫")
                                {
                                    Buffer.BlockCopy(e.Buffer, 0, tempData, tempLength, e.BytesTransferred - 4);
                                    tempLength += e.BytesTransferred - 4;
                                    showInfo("\"" + fileName + "\"正在传送... " + (((double)tempLength / fileSize) * 100.00).ToString("0.00") + "%", ((double)tempLength / fileSize) * 100.00);
                                    showInfo("\"" + fileName + "\"正在传送... " + "100%", ((double)tempLength / fileSize) * 100.00);
                                    WriteFile(fileName, true);
                                }

                                else
                                {
                                    // A plain middle chunk is appended whole; the file stays
                                    // pending until a marked chunk arrives.
                                    Buffer.BlockCopy(e.Buffer, 0, tempData, tempLength, e.BytesTransferred);
                                    tempLength += e.BytesTransferred;
                                    showInfo("\"" + fileName + "\"正在传送... " + (((double)tempLength / fileSize) * 100.00).ToString("0.00") + "%", ((double)tempLength / fileSize) * 100.00);
                                }
                            }
                        }
                        catch(Exception rx)
                        {
                            // The next file starts afresh, and the user learns that this one failed.
                            tempLength = 0;
                            message("\"" + fileName + "\"接收失败：" + rx.Message);
                        }
                        finally
                        {
                            // Receive waits for this handler, also when it returns early.
                            _clientDone.Set();
                        }

                    }
                    else
                    {
                        // Also reached when the peer closes the connection (Success with zero
                        // bytes); Receive then returns this message.
                        response = "断开连接：" + e.SocketError.ToString();
                    }
                    // On the success path the finally has already signalled the event, so only the
                    // failure path relies on this Set.
                    _clientDone.Set();
                };
                socketEventArg.Completed += completed;

                _clientDone.Reset();
                // ReceiveAsync returns false when data was waiting, and Completed is not raised then.
                if (!_socket.ReceiveAsync(socketEventArg))
                {
                    // Running the handler inline means any Send inside it completes before the
                    // wait below.
                    completed(_socket, socketEventArg);
                }
                _clientDone.WaitOne(TIMEOUT_MILLISECONDS);
            }
            else
            {
                response = "Socket未初始化";
            }
            return response;
        }
        /// <summary>
        /// Accepts only a bare name: not empty, without backslash, slash, colon or "..", and
        /// unchanged by Path.GetFileName.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '\\', '/', ':' }) >= 0 || name.Contains(".."))
            {
                return false;
            }
            try
            {
                return Path.GetFileName(name) == name;
            }
            catch (ArgumentException)
            {
                // Path.GetFileName throws ArgumentException on characters invalid in paths; such
                // names are refused.
                return false;
            }
        }
        /// <summary>
        /// Saves tempData[0..tempLength) under the current name with the extension chosen by
        /// b_Epub, updates totals, replies to the sender, clears the per-file state and stores the
        /// peer's host name.
        /// </summary>
        public void WriteFile(string filename, bool b_Epub = false)
        {
            var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            string fileNameTempSave;
            // Without a current name the file is named from the current time's parts, concatenated
            // without padding.
            if (string.IsNullOrEmpty(fileName))
            {
                if (!b_Epub)
                {
                    fileNameTempSave = DateTime.Now.Year + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() +
                            DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + ".txt";
                }
                else
                {
                    fileNameTempSave = DateTime.Now.Year + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() +
                            DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + ".epub";

                }
            }
            else
            {
                if (!b_Epub)
                {
                    fileNameTempSave = fileName + ".txt";
                }
                else
                {
                    fileNameTempSave = filename + ".epub";
                }
            }
            using (var file2 = new IsolatedStorageFileStream(fileNameTempSave, FileMode.Create, myIsolatedStorage))
            {
                if (!b_Epub)
                {
                    // Data opening with bytes FF FE (the UTF-16 little-endian byte order mark) and
                    // not followed by FF is written byte for byte.
                    if (tempData[0] == 0xff && tempData[1] == 0xfe && tempData[2] != 0xff)//是檔頭，而且是Unicode档，因为我搜索到可能的汉字编码的第一位是0XFF的，你要在不是Unicode档中使用就要注志DWORD，是不是在1或3或4或5个拉开，有时后拉开的好像TEXT编码不一样
                    {
                        file2.Write(tempData, 0, tempLength);//完全直接写入
                    }
                    else
                    {
                        // Other text is decoded as UTF-16 and re-encoded through a StreamWriter
                        // using Encoding.Unicode, which writes a byte order mark first.
                        using (var streamWriter = new StreamWriter(file2, Encoding.Unicode))
                        {
                            streamWriter.Write(Encoding.Unicode.GetString(tempData, 0, tempLength));

                        }
                    }
                }
                else
                {
                    // E-books are stored unchanged.
                    file2.Write(tempData, 0, tempLength);//完全直接写入
                }

            }
            var strl = "";
            totalSize += tempLength;
            fileCount++;
            // Size label: 1,572,864 bytes gives "1.5M"; 512,000 bytes gives "500KB".
            if (tempLength > (1024 * 1024))
            {
                strl = Math.Round(tempLength / (1024.00 * 1024.00), 2) + "M";
            }
            else
            {
                strl = Math.Round(tempLength / (1024.00), 2) + "KB";
            }
            var totalstr = "";
            // Same formatting for the running total across saved files.
            if (totalSize > 1024 * 1024)
            {
                totalstr = Math.Round(totalSize / (1024.00 * 1024.00), 2) + "M";
            }
            else
            {
                totalstr = Math.Round(totalSize / (1024.00), 2) + "KB";
            }

            showTotal("已经传送" + fileCount + "个文件,节省流量" + totalstr);
            //记录下相关信息
            DateTime dt = DateTime.Now;
            string tempTime = dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute;
            // Records the stored name, its size label and a minute-precision timestamp in the book
            // list.
            RemberAllBookName.TheBookName(fileNameTempSave, strl, tempTime);
            // Sent while fileName still holds the name; it is cleared just below.
            Send(fileName + " 发送完毕");
            tempData.Initialize();
            tempLength = 0;
            this.fileName = "";
            // fileSize 0 and tempLength 0 mean no file is in progress; the next size command sets
            // them again.
            this.fileSize = 0;
            myIsolatedStorage.Dispose();
            // Remembers the host of the last completed transfer under "IpConfig"; removing first
            // lets Add replace an existing value.
            var key = "IpConfig";
            if (IsolatedStorageSettings.ApplicationSettings.Contains(key))
            {
                IsolatedStorageSettings.ApplicationSettings.Remove(key);
            }
            IsolatedStorageSettings.ApplicationSettings.Add(key, hostName);
        }
        /// <summary>
        /// Deletes only the .txt book named txt; returns true if it existed and every update
        /// succeeded, false otherwise, including on any exception.
        /// </summary>
        public bool Delete(string txt)
        {
                var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
                try
                {
                    if (myIsolatedStorage.FileExists(txt + ".txt"))
                    {
                        myIsolatedStorage.DeleteFile(txt + ".txt");
                        // The book leaves the home list and the reading history too, as the home page's delete does.
                        RemberAllBookName.DeleteHisAndBookExist(txt + ".txt");
                        // The in-memory reading history is saved back to settings so the removal
                        // persists.
                        App.LReadhiy.Remove(txt + ".txt");
                        IsolatedStorageSettings.ApplicationSettings["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
                        IsolatedStorageSettings.ApplicationSettings.Save();
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    myIsolatedStorage.Dispose();//是需要退出啊
                }
        }
        /// <summary>
        /// Replies with every stored book name without extension, each prefixed by "?": a.txt and
        /// b.epub give "?a?b", an empty store gives "?" alone.
        /// </summary>
        public void SendList()
        {
                var myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
                string[] files = myIsolatedStorage.GetFileNames("*.txt");
                string[] files0 = myIsolatedStorage.GetFileNames("*.epub");
                // Storage is closed before sending, since only the name arrays are needed.
                myIsolatedStorage.Dispose();
                var builder = new StringBuilder();
                if (files.Length > 0 || files0.Length > 0)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        builder.Append("?" + Path.GetFileNameWithoutExtension(files[i]));
                    }
                    for (int i = 0; i < files0.Length; i++)
                    {
                        builder.Append("?" + Path.GetFileNameWithoutExtension(files0[i]));
                    }
                    Send(builder.ToString());
                }
                else
                {
                    Send("?");
                }
        }
        /// <summary>
        /// Closes and disposes the socket, swallowing any error.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_socket != null)
                {
                    _socket.Close();
                    _socket.Dispose();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                tempData.Initialize();
            }

        }

        #region Private Fields
        /// <summary>
        /// Static, so both events are shared by every SocketClient instance; _clientDone serves
        /// both Connect and Receive.
        /// </summary>
        private static ManualResetEvent _clientDone = new ManualResetEvent(false);
        // Send has its own event: Receive's handler sends, and Receive must wait for that handler to end.
        private static ManualResetEvent _sendDone = new ManualResetEvent(false);
        #endregion

    }
    /// <summary>
    /// Reading display preferences; Dlight starts at 1.
    /// </summary>
    public class SettingStates
    {
        public bool Underline { get; set; }//编辑选项阅读模式下划线
        public System.Windows.Media.Color FontColor { get; set; }//字体颜色
        public double lineH { get; set; }//行距
        public string BK_Path { get; set; }//背景图片的路径
        public double FontSize { get; set; }//字体大小
        public bool ReadStyle;
        public bool Moonmode;
        public double Dlight=1;
     
    }
    #region 委托

    /// <summary>
    /// Bundles the UI callbacks handed to SocketClient; the constructor fills four of them, leaving
    /// showDialog null until assigned.
    /// </summary>
    public class AllDelegate
    {

        public AllDelegate(Message message,ShowInfo showInfo,ShowTotal showTotal,StatusHandel statusHandel)
        {
            this.message = message;
            this.showInfo = showInfo;
            this.showTotal = showTotal;
            this.statusHandel = statusHandel;
        }
        public Message message { get; set; }
        public ShowInfo showInfo { get; set; }
        public ShowTotal showTotal { get; set; }
        public ShowDialog showDialog { get; set; }//刚刚进去之后显示的Dialog-设置编码
        public StatusHandel statusHandel { get; set; }
    }
    #endregion
}
