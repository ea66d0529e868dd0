// Stand-in for the PC program of Wi-Fi transfer, written from what src/Server.cs reads and sends.
// It announces itself by UDP to 127.0.0.1 on the group port until a phone connects, listens on TCP
// 52525 at 127.0.0.1, and speaks the phone's protocol: its messages are UTF-16LE behind the marker
// Server.cs tests for, the phone's answers are UTF-8. It prints every answer of the phone.
//   PcSync FILE...            offers each .txt or .epub file, by name without extension
//   PcSync --delete NAME      asks the phone to delete NAME.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PcSync
{
    public static class Program
    {
        const int GroupPort = 1214;
        const int Port = 52525;
        const string Command = "鼶鲥";
        const string TxtStart = "蛗躀", TxtEnd = "躀蛗", EpubStart = "枫纙", EpubEnd = "纙枫";

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            var files = new List<string>();
            var deletes = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--delete")
                {
                    deletes.Add(args[++i]);
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Console.WriteLine("PcSync: waiting for the phone on 127.0.0.1:" + Port);
            var connected = new ManualResetEventSlim();
            new Thread(() => Announce(connected)) { IsBackground = true }.Start();
            using (TcpClient phone = listener.AcceptTcpClient())
            {
                connected.Set();
                listener.Stop();
                NetworkStream stream = phone.GetStream();
                Console.WriteLine("PcSync: phone connected");
                Say(stream, "连接成功");
                Console.WriteLine("phone's books: " + Answer(stream));
                foreach (string file in files)
                {
                    Offer(stream, file);
                }
                foreach (string name in deletes)
                {
                    Say(stream, "删除文件 " + name);
                    Console.WriteLine("phone: " + Answer(stream));
                }
                string answer;
                while ((answer = Answer(stream, Timeout.Infinite)) != null)
                {
                    Console.WriteLine("phone: " + answer);
                    if (answer.Contains("断开连接"))
                    {
                        break;
                    }
                }
            }
            Console.WriteLine("PcSync: done");
            return 0;
        }

        /// <summary>One datagram a second to the phone's group port, until a phone connects.</summary>
        static void Announce(ManualResetEventSlim connected)
        {
            using (var udp = new UdpClient())
            {
                byte[] hello = Encoding.Unicode.GetBytes(Environment.MachineName);
                do
                {
                    udp.Send(hello, hello.Length, new IPEndPoint(IPAddress.Loopback, GroupPort));
                }
                while (!connected.Wait(1000));
            }
        }

        static void Say(NetworkStream stream, string text)
        {
            byte[] message = Encoding.Unicode.GetBytes(Command + text);
            stream.Write(message, 0, message.Length);
        }

        /// <summary>Offers a book; once the phone agrees, sends it between its markers.</summary>
        static void Offer(NetworkStream stream, string file)
        {
            bool epub = Path.GetExtension(file).Equals(".epub", StringComparison.OrdinalIgnoreCase);
            byte[] data = epub ? File.ReadAllBytes(file) : Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(ReadText(file)));
            string name = Path.GetFileNameWithoutExtension(file);
            Say(stream, name + "/" + data.Length);
            string answer = Answer(stream);
            Console.WriteLine("phone: " + answer);
            if (answer == null || !answer.EndsWith("能够发送"))
            {
                return;
            }
            byte[] start = Encoding.Unicode.GetBytes(epub ? EpubStart : TxtStart);
            byte[] body = new byte[start.Length + data.Length];
            start.CopyTo(body, 0);
            data.CopyTo(body, start.Length);
            stream.Write(body, 0, body.Length);
            // The end marker goes alone once the phone has taken in the data, so that it arrives whole
            // at the end of one read.
            Thread.Sleep(1500);
            byte[] end = Encoding.Unicode.GetBytes(epub ? EpubEnd : TxtEnd);
            stream.Write(end, 0, end.Length);
            do
            {
                answer = Answer(stream);
                Console.WriteLine("phone: " + answer);
            }
            while (answer != null && !answer.Contains("发送完毕"));
        }

        static byte[] Concat(this byte[] a, byte[] b)
        {
            byte[] all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        /// <summary>A text file's content, by its byte-order mark, else UTF-8, else GB2312.</summary>
        static string ReadText(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
            {
                try
                {
                    return reader.ReadToEnd();
                }
                catch (DecoderFallbackException)
                {
                    return CodePagesEncodingProvider.Instance.GetEncoding(936).GetString(bytes);
                }
            }
        }

        /// <summary>What the phone says next, or null when it says nothing in time or hangs up.</summary>
        static string Answer(NetworkStream stream, int timeoutMs = 20000)
        {
            stream.ReadTimeout = timeoutMs;
            var buffer = new byte[65536];
            try
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                return n == 0 ? null : Encoding.UTF8.GetString(buffer, 0, n);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
