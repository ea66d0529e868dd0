// Stand-in for the web services the app calls (the update check, the book API, its cover images and
// plain files such as rt.txt). One HTTP server on 127.0.0.1; the phone reaches it through the
// http_proxy setting, so it receives every request with its full URL and answers whatever host the
// URL names, from the files in DIR:
//   DIR/books.json   the catalogue: [{ "id", "name", "author", "pub", "pubtime", "intro", "thumb", "mode", "url", "links" }]
//   DIR/<path>       any other file, by the request's path (covers at img/b/<thumb>, jkl/rt.txt)
//   BookService --port N --data DIR [--version CODE] [--force]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace BookService
{
    public static class Program
    {
        static string data;
        static int version = 1;
        static bool force;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            int port = 8080;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--version": version = int.Parse(args[++i]); break;
                    case "--force": force = true; break;
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("BookService: listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                if (requestLine == null)
                {
                    return;
                }
                // "GET http://host/path?query HTTP/1.1" through a proxy, "GET /path HTTP/1.1" directly.
                string target = requestLine.Split(' ')[1];
                Uri url = new Uri(new Uri("http://localhost/"), target);
                byte[] body = Answer(url);
                Console.WriteLine(requestLine.Split(' ')[0] + " " + url + " -> " + (body == null ? 404 : 200));
                string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK")
                    + "\r\nContent-Length: " + (body?.Length ?? 0) + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null)
                {
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        static byte[] Answer(Uri url)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            switch (url.AbsolutePath)
            {
                case "/active/checkupdate.php":
                    return Json(new JsonObject
                    {
                        ["code"] = 0,
                        ["msg"] = "ok",
                        ["data"] = new JsonObject { ["urlString"] = "", ["versionCode"] = version, ["isForce"] = force ? 1 : 0, ["upgradeNotes"] = "" },
                    });
                case "/hotbook":
                    int page = int.Parse(query["p"]), size = int.Parse(query["psize"]);
                    var result = new JsonArray();
                    foreach (JsonNode book in Books().Skip((page - 1) * size).Take(size))
                    {
                        result.Add(new JsonObject
                        {
                            ["bookid"] = book["id"].GetValue<int>(),
                            ["name"] = (string)book["name"],
                            ["url"] = (string)book["url"],
                            ["thumb"] = (string)book["thumb"],
                            ["mode"] = (string)book["mode"],
                            ["intro"] = (string)book["intro"],
                        });
                    }
                    return Json(new JsonObject { ["status"] = Status(0, "ok"), ["result"] = result });
                case "/book":
                    JsonNode found = Books().FirstOrDefault(b => b["id"].GetValue<int>() == int.Parse(query["id"], CultureInfo.InvariantCulture));
                    return found == null ? null : Json(new JsonObject { ["status"] = Status(0, "ok"), ["result"] = found.DeepClone() });
                default:
                    string file = Path.GetFullPath(Path.Combine(data, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
                    return file.StartsWith(Path.GetFullPath(data)) && File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
        }

        static JsonArray Books() { return JsonNode.Parse(File.ReadAllText(Path.Combine(data, "books.json"))).AsArray(); }
        static JsonObject Status(int code, string msg) { return new JsonObject { ["code"] = code, ["msg"] = msg }; }
        static byte[] Json(JsonNode node) { return Encoding.UTF8.GetBytes(node.ToJsonString()); }
    }
}
