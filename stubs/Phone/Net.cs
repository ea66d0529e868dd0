// Stand-in for the phone's networking extras (System.Net.HttpUtility and
// System.Net.Sockets.UdpAnySourceMulticastClient). The multicast client listens on the group's port
// on 127.0.0.1, where the PC stand-in announces itself, and sends nothing to the group address.
using System.Threading.Tasks;

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlDecode(string url) { return System.Web.HttpUtility.UrlDecode(url); }
    }
}

namespace System.Net.Sockets
{
    public class UdpAnySourceMulticastClient : IDisposable
    {
        readonly int port;
        Socket socket;

        /// <summary>
        /// The group address is ignored, while the phone's client joins that group.
        /// </summary>
        public UdpAnySourceMulticastClient(IPAddress groupAddress, int localPort) { port = localPort; }

        /// <summary>
        /// Setting this has no effect here.
        /// </summary>
        public bool MulticastLoopback { get; set; }

        public IAsyncResult BeginJoinGroup(AsyncCallback callback, object state)
        {
            Task join = Task.Run(() =>
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            });
            join.ContinueWith(t => callback(t));
            return join;
        }

        public void EndJoinGroup(IAsyncResult result) { ((Task)result).GetAwaiter().GetResult(); }

        public IAsyncResult BeginReceiveFromGroup(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            Task<Tuple<int, IPEndPoint>> receive = Task.Run(() =>
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n = socket.ReceiveFrom(buffer, offset, count, SocketFlags.None, ref from);
                return Tuple.Create(n, (IPEndPoint)from);
            });
            receive.ContinueWith(t => callback(t));
            return receive;
        }

        public int EndReceiveFromGroup(IAsyncResult result, out IPEndPoint source)
        {
            Tuple<int, IPEndPoint> r = ((Task<Tuple<int, IPEndPoint>>)result).GetAwaiter().GetResult();
            source = r.Item2;
            return r.Item1;
        }

        /// <summary>Closes the port; a pending receive then ends with an error.</summary>
        public void Dispose()
        {
            if (socket != null)
            {
                socket.Close();
            }
        }
    }
}
