using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace WinP_Test.Classess
{
    /// <summary>
    /// 获取手机在局域网中的IPv4地址
    /// </summary>
    public class MyIPAddress
    {
        /// <summary>
        /// Looks the address up on a worker thread and passes it to the callback there; null when no
        /// network interface other than loopback is up with an IPv4 address.
        /// </summary>
        public void Find(Action<IPAddress> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                callback(address);
            });
        }
    }
}
