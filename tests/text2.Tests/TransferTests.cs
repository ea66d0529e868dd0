/*
 * Checks how books get from a PC into the phone's store. Two tests send files with the PcSync
 * helper through Send and then inspect the stored bytes, the settings and the home list. Two
 * others play the PC themselves: they listen on port 52525 and exchange UTF-16 messages with the
 * phone once it connects to 127.0.0.1. In those tests the listener must be started before the
 * phone session, and the PC side runs on a task that runs alongside the session.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace text2.Tests
{
    public class TransferTests
    {
        static string[] Send(Phone phone, params string[] books)
        {
            // The helper is started before the session; the wait command gives the transfer time
            // inside that session. The result holds the phone's output first and the helper's
            // output second.
            Process pc = phone.Start("PcSync", books);
            string output = phone.Run("tap 传书", "wait 9000", "back");
            return new[] { output, Phone.Finish(pc) };
        }

        static string[] Names(JToken list)
        {
            // Reads a list that Json.NET saved with a $values array and takes the sBookName of
            // each entry.
            return list["$values"].Select(b => (string)b["sBookName"]).ToArray();
        }

        [Fact]
        public void BooksSentFromThePcAreStoredAndListed()
        {
            using (var phone = new Phone())
            {
                string text = Books.Novel(60);
                string txt = Books.Txt("小说.txt", text, new UTF8Encoding(false));
                // Each chapter array holds the title, the link in the NCX, the file path in the
                // archive and the body; the first link carries an escaped space and a fragment.
                string epub = Books.Epub("画册.epub", "toc.ncx", true,
                    new[] { "第一章", "Text/ch%201.html#p1", "Text/ch 1.html", "<p>正文</p>" },
                    new[] { "第二章", "Text/CH2.html", "Text/CH2.html", "<p>下文</p>" });
                string[] run = Send(phone, txt, epub);

                Assert.Contains("小说 发送完毕", run[1]);
                Assert.Contains("画册 发送完毕", run[1]);
                Assert.Contains("已经传送2个文件", run[0]);
                // The UTF-8 text without a mark is stored re-encoded as UTF-16 with its mark,
                // while the EPUB is stored unchanged.
                Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)), File.ReadAllBytes(Path.Combine(phone.Store, "小说.txt")));
                Assert.Equal(File.ReadAllBytes(epub), File.ReadAllBytes(Path.Combine(phone.Store, "画册.epub")));
                Assert.Equal(new[] { "画册.epub", "小说.txt" }, Names(phone.Settings["ALLBOOKNAMEREGIN"]));
                string home = Phone.Last(run[0]);
                Assert.Contains("picture 90x120 | 画册 | epub |", home);
                Assert.Contains("Images/cover_unknown.png | 小说 | 小说 | txt |", home);

                // The EPUB's cover is copied beside it and its contents stored, paths cut at '#' and decoded.
                Assert.Equal(Books.Jpeg, File.ReadAllBytes(Path.Combine(phone.Store, "画册.epubcover.jpg")));
                JToken contents = phone.Settings["lCalog画册.epub"]["$values"];
                Assert.Equal(new[] { "第一章", "第二章" }, contents.Select(c => (string)c["Everycatalog"]));
                // Besides the cut at '#' and the decoding, paths are lower-cased: Text/CH2.html
                // becomes text/ch2.html.
                Assert.Equal(new[] { "text/ch 1.html", "text/ch2.html" }, contents.Select(c => (string)c["Path"]));

                // A book read and then deleted from the PC leaves the home list and the reading history.
                Process delete = phone.Start("PcSync", "--delete", "小说");
                // Selecting row 1 opens 小说 so that it enters the history; screens[1] is the home
                // page after back.
                string after = phone.Run("select LocationBooklistBox1 1", "back", "tap 传书", "wait 9000", "back");
                Assert.Contains("删除成功小说", Phone.Finish(delete));
                Assert.Contains("BookName(TextBlock): 小说.txt", Phone.Screens(after)[1]);
                Assert.Equal(new[] { "画册.epub" }, Names(phone.Settings["ALLBOOKNAMEREGIN"]));
                Assert.DoesNotContain("小说", Phone.Last(after));
            }
        }

        [Fact]
        public void AnEpubWithoutCoverTakesItsContentsFromFbNcx()
        {
            using (var phone = new Phone())
            {
                string epub = Books.Epub("无封面.epub", "fb.ncx", false, new[] { "唯一一章", "a.html", "a.html", "<p>文字</p>" });
                string[] run = Send(phone, epub);

                // With no cover in the archive, the saved cover path is null and no cover file is
                // written.
                Assert.Null((string)phone.Settings["ALLBOOKNAMEREGIN"]["$values"][0]["PicPath"]);
                Assert.False(File.Exists(Path.Combine(phone.Store, "无封面.epubcover.jpg")));
                Assert.Equal("唯一一章", (string)phone.Settings["lCalog无封面.epub"]["$values"][0]["Everycatalog"]);
                Assert.Contains("Images/cover_unknown.png | 无封面 | 无封面 | epub |", Phone.Last(run[0]));
            }
        }

        /// <summary>
        /// Prefix of every message the test sends while playing the PC.
        /// </summary>
        const string Command = "鼶鲥";

        /// <summary>
        /// Sends the prefixed message as UTF-16 and returns the phone's reply decoded as UTF-8,
        /// taken from a single read of at most 4096 bytes that waits up to 15 seconds.
        /// </summary>
        static string Ask(NetworkStream pc, string message)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(Command + message);
            pc.Write(bytes, 0, bytes.Length);
            var answer = new byte[4096];
            pc.ReadTimeout = 15000;
            return Encoding.UTF8.GetString(answer, 0, pc.Read(answer, 0, answer.Length));
        }

        [Fact]
        public void ThePhoneRefusesNamesItHasOrWithAPathAndDeletesOnRequest()
        {
            using (var phone = new Phone())
            {
                phone.Run();
                File.WriteAllText(Path.Combine(phone.Store, "旧书.txt"), "旧");
                // The phone connects to this port after its host box is filled and btnConn is
                // tapped.
                var listener = new TcpListener(IPAddress.Loopback, 52525);
                listener.Start();
                Task<string[]> pc = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream s = client.GetStream();
                        // In order: the greeting, an offer whose name has a path part, an offer of
                        // a name already stored, and a delete request; an offer has the form
                        // name/length.
                        return new[] { Ask(s, "连接成功"), Ask(s, @"..\旧书/10"), Ask(s, "旧书/10"), Ask(s, "删除文件 旧书") };
                    }
                });
                string output = phone.Run("tap 传书", "type txtHost 127.0.0.1", "tap btnConn", "wait 8000");
                listener.Stop();

                Assert.Contains("btnConn(Button): 连接成功", output);
                // The reply to the greeting is ? followed by the one stored book's name.
                Assert.Equal(new[] { "?旧书", @"..\旧书不能发送", "旧书已经存在，不能发送", "删除成功旧书" }, pc.Result);
                Assert.False(File.Exists(Path.Combine(phone.Store, "旧书.txt")));
                // The PC has hung up, and the phone shows it.
                Assert.Contains("btnConn(Button): 连接 {", Phone.Last(output));
            }
        }

        /// <summary>Offers a book and sends it between its markers, the end marker alone.</summary>
        static void Give(NetworkStream pc, string name, byte[] data, string start, string end)
        {
            // The offer is answered before the body is sent.
            Ask(pc, name + "/" + data.Length);
            byte[] body = Encoding.Unicode.GetBytes(start).Concat(data).ToArray();
            pc.Write(body, 0, body.Length);
            Thread.Sleep(1000);
            // The four bytes are the end marker's two UTF-16 characters; the pauses on either side
            // let it arrive apart from the body.
            pc.Write(Encoding.Unicode.GetBytes(end), 0, 4);
            Thread.Sleep(1000);
        }

        [Fact]
        public void ABookThatCannotBeStoredIsReportedAndTheNextArrivesWhole()
        {
            using (var phone = new Phone())
            {
                byte[] text = Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(Books.Novel(30))).ToArray();
                var listener = new TcpListener(IPAddress.Loopback, 52525);
                listener.Start();
                Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream s = client.GetStream();
                        Ask(s, "连接成功");
                        // An EPUB that is no zip archive.
                        Give(s, "坏书", Encoding.UTF8.GetBytes("不是压缩包"), "枫纙", "纙枫");
                        // The second marker pair yields a .txt file, whose bytes must arrive
                        // unchanged after the first book failed.
                        Give(s, "好书", text, "蛗躀", "躀蛗");
                    }
                });
                string output = phone.Run("tap 传书", "type txtHost 127.0.0.1", "tap btnConn", "wait 9000");
                listener.Stop();

                Assert.Contains("MessageBox: : \"坏书\"接收失败", output);
                Assert.Equal(text, File.ReadAllBytes(Path.Combine(phone.Store, "好书.txt")));
            }
        }
    }
}
