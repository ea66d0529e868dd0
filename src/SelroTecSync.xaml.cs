/*
 * Finds a PC on the local network and opens a TCP connection to it for receiving files. On arrival
 * the page joins a UDP multicast group on a background thread. The sender address of the first
 * datagram fills txtHost and triggers Conn; if joining fails, a cached address is shown instead.
 * Conn creates a SocketClient whose callbacks update the UI, and a background thread polls Receive
 * and turns the reply text into status codes. connStatus, IsAccept and both clients are shared by
 * the UI thread, the receive thread and async callbacks, and changes from other threads reach the
 * controls through the Dispatcher.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System;
using System.Windows.Media;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using WinP_Test.Classess;

namespace text2
{
    public partial class SelroTecSync : PhoneApplicationPage
    {
        /// <summary>
        /// TCP port passed to client.Connect; the PC side has to listen on the same port.
        /// </summary>
        private const int port = 52525;//TCP端口
        /// <summary>
        /// Multicast group the page joins to hear the PC announce itself. Only the datagram's
        /// sender address is used, not its content.
        /// </summary>
        private const string GROUP_ADDRESS = "239.255.255.255";
        private const int GROUP_PORT = 1214;//组端口号
        /// <summary>
        /// Sizes _receiveBuffer, which is the most bytes one BeginReceiveFromGroup call can take.
        /// </summary>
        private const int MAX_MESSAGE_SIZE = 512;
        private SocketClient client;
        /// <summary>
        /// Loop condition of ThreadStart. Conn sets it true before starting the thread, and ReLoad
        /// and Clear set it false to stop the loop.
        /// </summary>
        private bool IsAccept;//是否开启接收
        private Thread receiveThread;//接收数据的线程
        /// <summary>
        /// Written inside StatusHandel's dispatched action and by Clear, so after a StatusHandel
        /// call it changes only once the UI thread runs that action.
        /// </summary>
        public int connStatus = 0;//0连接前，1连接中，2连接失败，3连接成功
        /// <summary>
        /// UDP对象
        /// </summary>
        private UdpAnySourceMulticastClient _client;
        /// <summary>
        /// 是否已经加入成功
        /// </summary>
        private bool _joined;

        /// <summary>
        /// 数据接收缓冲区
        /// </summary>
        private byte[] _receiveBuffer;
        /// <summary>
        /// Trimmed address from the last Conn that passed validation.
        /// </summary>
        private string host = string.Empty;
        /// <summary>
        /// IsolatedStorageSettings key whose value is shown as the fallback PC address when
        /// discovery fails.
        /// </summary>
        private string key = "IpConfig";

        public SelroTecSync()
        {
            InitializeComponent();
            // 电脑上的simulator必须禁用这个
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
        }

        private void txtHost_GotFocus(object sender, RoutedEventArgs e)
        {
            
            this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 59, 153, 225));
            // The placeholder text 正在检测... is compared literally here, in txtHost_LostFocus, in
            // StatusHandel and in ValidateRemoteHost, so all of them must use the same string.
            if (this.txtHost.Text == "正在检测...")
            {
                this.txtHost.Text = "";
            }
            else
            {
                this.txtHost.SelectAll();
            }
        }

        private void btnConn_Click(object sender, RoutedEventArgs e)
        {
            Conn();
        }

        private void txtHost_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder comes back only when the box is empty and no connection has been
            // tried (status 0). StatusHandel then redraws the colors, replacing the focus color
            // set on GotFocus.
            if (this.txtHost.Text == "" && connStatus == 0)
            {
                this.txtHost.Text = "正在检测...";
            }
            this.StatusHandel(connStatus);
        }

        /// <summary>
        /// 连接
        /// </summary>
        private void Conn()
        {
            // A live socket means a connection exists, and the user must confirm before it is
            // dropped.
            if (client != null && client._socket!=null)
            {
                if (MessageBox.Show("您确定重新连接吗？", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    ReLoad();
                    // The old thread must see IsAccept false and end before IsAccept is set again.
                    if (receiveThread != null)
                    {
                        receiveThread.Join();
                    }
                }
                else
                {
                    return;
                }
            }
            // ClearLog writes to controls directly, so Conn has to run on the UI thread; the
            // Receive callback calls it through the Dispatcher.
            ClearLog();
            IsAccept = true;
            // Each attempt gets a new SocketClient. Its callbacks are the page's Message,
            // ShowInfo, ShowTotal and StatusHandel, and each of these marshals to the UI thread
            // itself.
            client = new SocketClient(new AllDelegate(Message, ShowInfo, ShowTotal, StatusHandel));
            // 连接前，先验证数据
            if (ValidateRemoteHost())
            {
                host = this.txtHost.Text.Trim();
                try
                {
                    // If Connect throws, status 2 is shown and no receive thread starts.
                    client.Connect(host, port);
                    this.StatusHandel(1);//连接中
                }
                catch (Exception)
                {
                    this.StatusHandel(2);
                    return;
                }
                
                this.ShowTotal("等待接收文件，请勿主动锁屏或切换程序");
                // A background thread does not keep the process alive. It is stored in
                // receiveThread so that the next Conn can wait for it to end.
                Thread thread = new Thread(new ThreadStart(this.ThreadStart));
                thread.IsBackground = true;
                thread.Start();//创建一个线程接收数据
                receiveThread = thread;
            }
        }

       /// <summary>
       /// Passed to SocketClient and called from worker threads, so the box is shown through the
       /// Dispatcher.
       /// </summary>
       public void Message(string msg)
        {
            //在线程外面更改UI
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(msg);
            }));
        }

       public void ShowInfo(string value,double dvalue)
       {
           this.Dispatcher.BeginInvoke(new Action(() =>
           {
               this.SendInfo.Text = value;
               this.schel.Value = dvalue;
           }));
       }

       public void ShowTotal(string value)
       {
           this.Dispatcher.BeginInvoke(new Action(() =>
           {
               this.SendTotal.Text = value;
           }));
       }

       /// <summary>
       /// Maps a status code to the background image, the button text and the colors; any code
       /// other than 0 to 3 is drawn like 0.
       /// </summary>
       public void StatusHandel(int status)
       {
           this.Dispatcher.BeginInvoke(new Action(() =>
           {
               BitmapImage bitmapImage = new BitmapImage();
               connStatus = status;
               switch (status)
               {
                   case 0:
                       bitmapImage.UriSource = new Uri("/Images/2.png", UriKind.Relative);
                       this.imgBG.Source = bitmapImage;
                       this.btnConn.Content = "连接";
                       this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 187, 203));
                       this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 232, 242, 252));
                       break;
                   case 1:
                       bitmapImage.UriSource = new Uri("/Images/1.png", UriKind.Relative);
                       this.imgBG.Source = bitmapImage;
                       this.btnConn.Content = "连接中";
                       this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 59, 153, 225));
                       this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 232, 242, 252));
                       break;
                   case 2:
                       // On a failure with no address typed, the page shows 3.png and fills
                       // txtHost through GetInIp. With an address present it keeps 1.png and only
                       // resets the button so the user can retry.
                       string hot=this.txtHost.Text;
                       if (hot == "" || hot == "正在检测...")
                       {
                           bitmapImage.UriSource = new Uri("/Images/3.png", UriKind.Relative);
                           this.imgBG.Source = bitmapImage;
                           GetInIp();
                           this.btnConn.Content = "连接";
                           this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 187, 203));
                           this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 59, 153, 225));
                       }
                       else 
                       {
                           bitmapImage.UriSource = new Uri("/Images/1.png", UriKind.Relative);
                           this.imgBG.Source = bitmapImage;
                           this.btnConn.Content = "连接";
                           this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 59, 153, 225));
                           this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 232, 242, 252));
                       }
                       break;
                   case 3:
                       bitmapImage.UriSource = new Uri("/Images/1.png", UriKind.Relative);
                       this.imgBG.Source = bitmapImage;
                       this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 153, 0));
                       this.btnConn.Content = "连接成功";
                       this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 232, 242, 252));
                       break;
                   default:
                       bitmapImage.UriSource = new Uri("/Images/2.png", UriKind.Relative);
                       this.imgBG.Source = bitmapImage;
                       this.btnConn.Content = "连接";
                       this.btnConn.BorderBrush = this.btnConn.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 187, 203));
                       this.txtHost.Foreground = new SolidColorBrush(Color.FromArgb(255, 232, 242, 252));
                       break;
               }
           }));
       }


        /// <summary>
        /// 接收线程函数
        /// </summary>
        private void ThreadStart()
        {
            while (IsAccept)
            {
                // Only substrings of the reply matter. Error, uninitialized and disconnect
                // markers, or a timeout marker, close the connection and show status 2; the
                // success marker shows 3. Any other reply leaves the status unchanged.
                string rec = client.Receive();
                if (rec.Contains("错误") || rec.Contains("未初始化") || rec.Contains("断开连接"))
                {
                    // ReLoad sets IsAccept false, so the loop ends after this pass's sleep.
                    ReLoad();
                    this.StatusHandel(2);
                }
                else if (rec.Contains("连接超时"))
                {
                    ReLoad();
                    this.StatusHandel(2);
                }
                else if (rec.Contains("连接成功"))
                {
                    this.StatusHandel(3);
                }
                Thread.Sleep(500);//必须挂起一会，否则容易出错
            }
        }

        private bool ValidateRemoteHost()
        {
            // 验证IP输入
            if (string.IsNullOrWhiteSpace(this.txtHost.Text) || this.txtHost.Text == "正在检测...")
            {
                this.Message("请输入IP地址");
                // Only emptiness and the placeholder are checked; any other text is passed on to
                // Connect as typed.
                return false;
            }

            return true;
        }

        private void ClearLog()
        {

            this.SendInfo.Text = "";
            this.SendTotal.Text = "";
        }
        
        
        /// <summary>
        /// 重新加载信息
        /// </summary>
        private void ReLoad()
        {

            // Stops the ThreadStart loop and closes the socket. ReLoad runs on both the UI thread
            // and the receive thread, so the log is cleared through the Dispatcher.
            IsAccept = false;
            if (client != null)
            {
                client.Close();
            }
            // 清空日志
            this.Dispatcher.BeginInvoke(() =>
            {
                this.SendInfo.Text = "";
                this.SendTotal.Text = "";
            });
        }

        /// <summary>
        /// 页面跳转时
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Discovery runs only when a network is available. Join runs on a background thread
            // and returns as soon as BeginJoinGroup is issued.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Thread thread = new Thread(new ThreadStart(this.Join));
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                this.Message("您的手机暂时无网络");
            }

        }

        /// <summary>
        /// 页面离开时
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // OnNavigatedTo joins the group again with a new client.
            _joined = false;
            if (_client != null)
            {
                _client.Dispose();
            }
        }
        private void Join()
        {
            // The buffer is allocated before the client so that Receive can clear it.
            _receiveBuffer = new byte[MAX_MESSAGE_SIZE];
            // 创建新的UDP用户端
            _client = new UdpAnySourceMulticastClient(
                    IPAddress.Parse(GROUP_ADDRESS),
                    GROUP_PORT);

            // 与主机连接
            _client.BeginJoinGroup(
                (result) =>
                {
                    try
                    {
                        // EndJoinGroup throws if the join failed, which sends control to the
                        // cached-address fallback below.
                        _client.EndJoinGroup(result);

                        _client.MulticastLoopback = true;

                        _joined = true;
                        // Receive starts only after _joined is true, since Receive checks that
                        // flag first.
                        Receive();
                    }
                    catch (Exception)
                    {
                        // Fallback: shows the address stored under key with status 2; if none is
                        // stored, the user is asked to type one.
                        if (IsolatedStorageSettings.ApplicationSettings.Contains(key) && !string.IsNullOrEmpty((IsolatedStorageSettings.ApplicationSettings[key]).ToString()))
                        {
                            this.Dispatcher.BeginInvoke(() =>
                            {
                                this.txtHost.Text = IsolatedStorageSettings.ApplicationSettings[key].ToString();
                                this.StatusHandel(2);//显示无ip 显示上次缓存的IP
                            });
                        }
                        else
                        {
                            this.Message("获取电脑IP失败，请自己手动输入");
                        }
                    }
                }, null);
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        private void Receive()
        {
            if (_joined)
            {
                // 清空
                Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);

                // One receive is posted per join, and the callback does not post another, so only
                // the first datagram is handled.
                _client.BeginReceiveFromGroup(_receiveBuffer, 0, _receiveBuffer.Length,
                    (result) =>
                    {
                        // The page has left the group (Clear, OnNavigatedFrom) and disposed the client.
                        if (!_joined)
                        {
                            return;
                        }
                        System.Net.IPEndPoint source;
                        // EndReceiveFromGroup fills source with the sender's endpoint, and its
                        // address is used below as the PC address.
                        _client.EndReceiveFromGroup(result, out source);

                        // Unicode解码
                        string received = Encoding.Unicode.GetString(_receiveBuffer, 0, _receiveBuffer.Length);

                        // 获取电脑IP 内网的
                        if (!string.IsNullOrEmpty(source.Address.ToString()))
                        {
                            // txtHost is set before Conn runs, because Conn validates and connects
                            // to whatever txtHost holds.
                            this.Dispatcher.BeginInvoke(() =>
                            {
                                this.txtHost.Text = source.Address.ToString();
                                Conn();
                            });
                        }
                        else//结束获取IP 显示为缓存的IP地址
                        {
                            if (IsolatedStorageSettings.ApplicationSettings.Contains(key) && !string.IsNullOrEmpty((IsolatedStorageSettings.ApplicationSettings[key]).ToString()))
                            {
                                this.Dispatcher.BeginInvoke(() =>
                                {
                                    this.txtHost.Text = IsolatedStorageSettings.ApplicationSettings[key].ToString();
                                    this.StatusHandel(2);//显示无ip 显示上次缓存的IP
                                });
                            }
                        }

                    }, null);
            }
            else//无法获取IP，则
            {
                this.Message("获取电脑IP失败，请自己手动输入");
            }
        }

        /// <summary>
        /// 获取手机在局域网的IP
        /// </summary>
        private void GetInIp()
        {
            // The address reported by MyIPAddress.Find is applied on the UI thread; a null result
            // leaves txtHost unchanged.
            MyIPAddress ipAddress = new MyIPAddress();
            ipAddress.Find(address =>
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    if (address != null)
                    {
                        this.txtHost.Text = address.ToString();
                    }
                });
            });
        }

        /// <summary>
        /// 获取手机在广域网的IP
        /// </summary>
        private void GetOutIp()
        {
            // Runs only when a network is available; the extracted address is shown in a message
            // box.
            if (Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.IsNetworkAvailable)
            {
                this.GetResponseText("http://www.ip138.com/ip2city.asp", s =>
                {
                    this.Message("本机IP: " + s);
                });
            }
        }

        public void GetResponseText(string url, Action<string> action)
        {
            HttpWebRequest request = HttpWebRequest.CreateHttp(url);
            request.BeginGetResponse(ar =>
            {
                string responseStr;
                using (WebResponse response = request.EndGetResponse(ar))
                {
                    responseStr = GetResponseText(response);
                }
                // Takes the text between the first [ and the first ]. Example: for ab[cd] start is
                // 3 and end is 5, giving cd. If ] is missing, end is -1 and Substring throws
                // inside the callback.
                int start=responseStr.IndexOf("[") + 1;
                int end=responseStr.IndexOf("]");

                string ip = responseStr.Substring(start, end - start);
                  // action runs on the UI thread, so it can touch controls.
                  Deployment.Current.Dispatcher.BeginInvoke(() =>
                { action(ip); });
            }, null);
        }
        public static string GetResponseText(WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            {
                // StreamReader decodes as UTF-8 unless the body starts with a byte order mark.
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private void IsEnable(bool b)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (b)
                {
                    this.btnConn.Content = "连 接";
                }
                else
                {
                    this.btnConn.Content = "断 开";
                }
            }));
        }


        
       
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cleanup on the back key runs only when a TCP socket exists; the back navigation
            // itself is not cancelled.
            if (client!=null && client._socket!=null)
            {
                Clear();
            }
        }
        private void Clear()
        {
            this.SendInfo.Text = "";
            this.SendTotal.Text = "";
            IsAccept = false;
            connStatus = 0;
            ClearLog();
            // Clearing _joined before disposing makes a pending receive callback return without
            // touching the disposed client.
            _joined = false;
            if (_client != null)
            {
                _client.Dispose();
            }
            _client = null;
            if (_receiveBuffer != null)
            {
                _receiveBuffer.Initialize();
            }
            if (client != null)
            {

                // The disconnect notice is best effort: a failed Send is ignored, and Close still
                // runs in finally.
                try
                {
                    client.Send("断开连接");
                }
                catch (Exception )
                {
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }
}
