/*
 * Builds test input files in one temporary folder: plain-text books in a chosen encoding, small
 * EPUB archives with a contents file, chapters and pictures, and a separate folder for a
 * web-service replacement to serve as a catalogue. Epub, Txt and Catalogue write files and return
 * full paths. Novel only returns text, which Txt can then write. Every picture, in EPUBs and the
 * catalogue alike, uses the same JPEG bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace text2.Tests
{
    /// <summary>Books made for the tests, in a folder of their own.</summary>
    static class Books
    {
        /// <summary>A 90x120 JPEG.</summary>
        public static readonly byte[] Jpeg = Convert.FromBase64String("/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABsSFBcUERsXFhceHBsgKEIrKCUlKFE6PTBCYFVlZF9VXVtqeJmBanGQc1tdhbWGkJ6jq62rZ4C8ybqmx5moq6T/2wBDARweHigjKE4rK06kbl1upKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKSkpKT/wAARCAB4AFoDASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAT/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/8QAFQEBAQAAAAAAAAAAAAAAAAAAAAX/xAAUEQEAAAAAAAAAAAAAAAAAAAAA/9oADAMBAAIRAxEAPwC0BDUQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAH//2Q==");
        /// <summary>
        /// Created once, when the class is first used, under the system's temp folder. All books of
        /// a test run share it, so a name used twice replaces the earlier file.
        /// </summary>
        public static readonly string Dir = Directory.CreateTempSubdirectory("text2-books-").FullName;

        /// <summary>Numbered paragraphs of Chinese with some ASCII and a blank line after every fifth.</summary>
        public static string Novel(int paragraphs)
        {
            var text = new StringBuilder();
            for (int i = 0; i < paragraphs; i++)
            {
                // Paragraph 3 is 第3段, a space, the fourth of the sixteen characters repeated 13
                // times, then " ASCII text 3", because 3 % 7 is 3. Run lengths cycle from 10 to
                // 49.
                text.Append("第" + i + "段 " + new string("天地玄黄宇宙洪荒日月盈昃辰宿列张"[i % 16], 10 + i % 40) + (i % 7 == 3 ? " ASCII text " + i : "") + "\r\n");
                // The empty line follows paragraphs 4, 9, 14 and so on.
                if (i % 5 == 4)
                {
                    text.Append("\r\n");
                }
            }
            return text.ToString();
        }

        public static string Txt(string name, string text, Encoding encoding)
        {
            string path = Path.Combine(Dir, name);
            // The preamble goes first, so encodings that have one start the file with a byte order
            // mark. An encoding with an empty preamble writes only the text.
            File.WriteAllBytes(path, encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray());
            return path;
        }

        /// <summary>An EPUB whose contents file names each chapter: (label, path in the contents, file, body).</summary>
        public static string Epub(string name, string ncx, bool cover, params string[][] chapters)
        {
            string path = Path.Combine(Dir, name);
            // ZipFile.Open in Create mode throws if the file exists, so a book built again under
            // the same name is deleted first.
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Chapters become navPoints n0, n1 and so on. Label and src go in unescaped, so
                // src may carry a fragment such as #p.
                string points = string.Concat(chapters.Select((c, i) =>
                    "<navPoint id=\"n" + i + "\"><navLabel><text>" + c[0] + "</text></navLabel><content src=\"" + c[1] + "\"/></navPoint>"));
                Write(zip, "OEBPS/" + ncx, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\"><navMap>" + points + "</navMap></ncx>");
                foreach (string[] c in chapters)
                {
                    Write(zip, "OEBPS/" + c[2], "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + c[0] + "</title></head><body>" + c[3] + "</body></html>");
                }
                // pic.jpg is always stored, for chapter bodies that point to ../Images/pic.jpg.
                // cover.jpg is stored only when cover is true.
                using (Stream s = zip.CreateEntry("OEBPS/Images/pic.jpg").Open())
                {
                    s.Write(Jpeg, 0, Jpeg.Length);
                }
                if (cover)
                {
                    using (Stream s = zip.CreateEntry("OEBPS/Images/cover.jpg").Open())
                    {
                        s.Write(Jpeg, 0, Jpeg.Length);
                    }
                }
            }
            return path;
        }

        /// <summary>A folder for the web-service replacement: a catalogue of count books, each with a cover.</summary>
        public static string Catalogue(int count)
        {
            string data = Directory.CreateTempSubdirectory("text2-web-").FullName;
            Directory.CreateDirectory(Path.Combine(data, "img", "b"));
            // Book i gets id 100+i and thumbnail ci.jpg under img/b, so count 2 gives ids 101 and
            // 102. The covers are written lazily, when string.Join enumerates the books.
            var books = Enumerable.Range(1, count).Select(i =>
            {
                File.WriteAllBytes(Path.Combine(data, "img", "b", "c" + i + ".jpg"), Jpeg);
                return "{\"id\":" + (100 + i) + ",\"name\":\"热门书" + i + "\",\"author\":\"作者" + i + "\",\"intro\":\"简介" + i
                    + "\",\"thumb\":\"c" + i + ".jpg\",\"mode\":\"txt\",\"url\":\"\",\"links\":{\"txt\":[],\"Epub\":[]}}";
            });
            File.WriteAllText(Path.Combine(data, "books.json"), "[" + string.Join(",", books) + "]");
            return data;
        }

        static void Write(ZipArchive zip, string entry, string text)
        {
            // UTF8Encoding(false) writes no byte order mark, so each entry starts with its XML
            // declaration.
            using (var w = new StreamWriter(zip.CreateEntry(entry).Open(), new UTF8Encoding(false)))
            {
                w.Write(text);
            }
        }
    }
}
