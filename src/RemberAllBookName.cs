/*
 * Keeps the list of opened books, newest first, as TimeAndData records saved in application
 * settings under "ALLBOOKNAMEREGIN", and removes a book together with everything stored for it.
 * TheBookName records a book. For an .epub it first opens the archive twice through CheckFile:
 * once to copy the cover image out, and once to build the table of contents from the .ncx file,
 * which FormatXml turns into lowercase XML. The static lData is shared state:
 * DeleteHisAndBookExist reloads it from settings and drops any record for the name, then
 * TheBookName inserts the new record at the front and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using System.Net;
using System.IO.IsolatedStorage;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using HtmlAgilityPack;
using System.Text;
using System.Xml;

namespace text2
{
    class RemberAllBookName
    {
        static IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// In-memory copy of the history; when the settings key is absent DeleteHisAndBookExist
        /// leaves it as it is, so it keeps whatever earlier calls put in it.
        /// </summary>
        static List<TimeAndData> lData = new List<TimeAndData>();
        public static void DeleteHisAndBookExist(string bookName)
        {
            if (setting.Contains("ALLBOOKNAMEREGIN"))
            {
                lData = (List<TimeAndData>)setting["ALLBOOKNAMEREGIN"];
                TimeAndData tData = null;
                // Only the first record with a matching name is removed.
                foreach (var item in lData)
                {
                    if (item.sBookName == bookName)
                    {
                        tData = item;
                        break;
                    }
                }
                // Removal changes only lData; TheBookName and Delete_Book save the settings
                // afterwards.
                if (tData != null)
                    lData.Remove(tData);
            }
        }
        /// <summary>
        /// Works in two modes. With sfileName set, the first entry whose file name matches it
        /// ignoring case is copied to EpubName + "cover.jpg" in the store and that path is
        /// returned, so a.epub gives a.epubcover.jpg. With sfileName null, the first fb.ncx or
        /// toc.ncx entry is parsed into lCalog and null is returned. Null is also returned when the
        /// archive can't be opened or nothing matches.
        /// </summary>
        static string CheckFile(string sfileName = null, string EpubName = null,List<Epubcatalog> lCalog = null)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Stream stream;
                // Opening and closing once tests that the file exists; any failure ends the call
                // with null.
                try
                {
                    stream = storage.OpenFile(EpubName, FileMode.Open);
                    stream.Close();
                }
                catch { return null; }
                ZipInputStream s = new ZipInputStream(storage.OpenFile(EpubName, FileMode.Open));
                ZipEntry theEntry;

                try
                {
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        if (theEntry != null)
                        {
                            string fileName = System.IO.Path.GetFileName(theEntry.Name);

                            // string.Compare gives nonzero when sfileName is null, so in the
                            // table-of-contents mode this branch never fires.
                            if (string.Compare(sfileName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                string pic = EpubName + "cover.jpg";
                                using (IsolatedStorageFileStream fileStream = storage.CreateFile(pic))
                                {
                                    var data = new byte[s.Length];
                                    // One Read may return only part of the entry, so reading goes
                                    // on until all of it is in or the entry ends.
                                    int read = 0, got;
                                    while (read < data.Length && (got = s.Read(data, read, data.Length - read)) > 0)
                                        read += got;
                                    fileStream.Write(data, 0, read);
                                }
                                return EpubName + "cover.jpg";
                            }

                            if (sfileName == null)
                            {
                                if (fileName == "fb.ncx" || fileName == "toc.ncx")
                                {
                                    var reader = new StreamReader(s);
                                    string XML2 = null;
                                    try
                                    {
                                        XML2 = reader.ReadToEnd();
                                    }
                                    catch
                                    {
                                        // If ReadToEnd throws, one Read of at most 1 MiB from the
                                        // entry is decoded as UTF-8 instead.
                                        byte[] bytes = new byte[1024 * 1024];

                                        int iiline = s.Read(bytes, 0, bytes.Length);

                                        XML2 = Encoding.UTF8.GetString(bytes, 0, iiline);
                                    }
                                    // FormatXml lowercases the tags, which is why every name test below
                                    // uses lowercase.
                                    FormatXml(ref XML2);
                                    // FormatXml leaves the text starting with '<', so the reader can tell
                                    // these UTF-16 bytes apart without a byte-order mark.
                                    Byte[] by2 = System.Text.Encoding.Unicode.GetBytes(XML2);
                                    MemoryStream ms2 = new MemoryStream(by2);
                                    XmlReaderSettings settings2 = new XmlReaderSettings();
                                    // Fragment conformance lets the text hold more than one
                                    // top-level node.
                                    settings2.ConformanceLevel = ConformanceLevel.Fragment;
                                    settings2.IgnoreWhitespace = true;
                                    settings2.IgnoreComments = true;
                                    XmlReader xml2 = XmlReader.Create(ms2, settings2);
                                    while (xml2.Read())
                                    {
                                        // Each name is also matched in the prefixed form that FormatXml's
                                        // conversion produces.
                                        if (xml2.Name == "navpoint" || xml2.Name == "_ncx3a_navpoint")
                                        {
                                            Epubcatalog l=new Epubcatalog();
                                            // The navPoint's subtree includes any nested
                                            // navPoints, so those are read as part of their parent
                                            // and are not added on their own; the entry keeps the
                                            // last label text and the last content src met inside
                                            // it.
                                            XmlReader xmlnavPoint = xml2.ReadSubtree();
                                            while (xmlnavPoint.Read())
                                            {
                                                if (xmlnavPoint.Name == "navlabel" || xmlnavPoint.Name == "_ncx3a_navlabel")
                                                {
                                                    XmlReader xmlnavLabel = xmlnavPoint.ReadSubtree();
                                                    while (xmlnavLabel.Read())
                                                    {
                                                        if (XmlNodeType.Text == xmlnavLabel.NodeType)
                                                            l.Everycatalog = xmlnavLabel.Value;
                                                    }
                                                }
                                                if (xmlnavPoint.Name == "content" || xmlnavPoint.Name == "_ncx3a_content")
                                                {
                                                    if (xmlnavPoint.HasAttributes)
                                                    {
                                                        // The src is URL-decoded and cut at '#', so
                                                        // "text/ch%201.html#p3" becomes "text/ch 1.html".
                                                        l.Path = HttpUtility.UrlDecode(xmlnavPoint.GetAttribute("src"));
                                                        int idex = l.Path.IndexOf('#');
                                                        if(idex!=-1)
                                                        {
                                                            l.Path = l.Path.Substring(0, idex);
                                                        }
                                                    }

                                                }
                                            }
                                            lCalog.Add(l);
                                        }
                                    }
                                    // Only the first ncx entry found is used.
                                    return null;
                                }
                            }
                        }

                    }
                }
                finally
                {
                    if (s != null) s.Dispose();
                }
            }
            return null;

        }
        /// <summary>
        /// Extensions are compared exactly, so only a lowercase ".epub" counts as EPUB; ".txt",
        /// ".EPUB" and anything else give false.
        /// </summary>
        static bool FileType(string sBookName)
        {
            if (System.IO.Path.GetExtension(sBookName) == ".txt")
            {
                return false;
            }
            else if (System.IO.Path.GetExtension(sBookName) == ".epub")
            {
                return true;
            }
            return false;
        }
        public static void TheBookName(string sBookName,string Ssize=null, string Stime = null)
        {
            TimeAndData myData = new TimeAndData();
            myData.BookType_Epub = FileType(sBookName);
            if (myData.BookType_Epub)
            {
                // The cover comes from an entry named cover.jpg anywhere in the archive; PicPath
                // stays null when there is none.
                myData.PicPath = CheckFile("cover.jpg", sBookName);
                List<Epubcatalog> l = new List<Epubcatalog>();
                CheckFile(null, sBookName, l);
                // The contents list is stored under "lCalog" plus the book name and is saved along
                // with the history below.
                setting["lCalog" + sBookName] = l;
            }
            myData.sBookName = sBookName;
            myData.Time = Stime;
            myData.Size = Ssize;
            // Removing before inserting keeps one record per name and moves a reopened book to the
            // front: with history [B, A], recording A gives [A, B].
            DeleteHisAndBookExist(sBookName);

            lData.Insert(0, myData);
            setting["ALLBOOKNAMEREGIN"] = lData;
            setting.Save();
        }
        /// <summary>
        /// Clears the book's two settings keys (the name itself and name + "data"), drops it from
        /// App.C_allbook.ALLBookName, App.LReadhiy and the history, and resets App.lLocationBook.
        /// It then deletes the file from the store and removes a live tile whose navigation URI
        /// carries BookName_Start= followed by the name.
        /// </summary>
        public static void Delete_Book(string BookName = null)
        {
            if (setting.Contains(BookName))
            {
                setting.Remove(BookName);
            }
            if (setting.Contains(BookName + "data"))
            {
                setting.Remove(BookName + "data");
            }


            int i = App.C_allbook.ALLBookName.IndexOf(BookName);
            if (i != -1)
            {
                App.C_allbook.ALLBookName.RemoveAt(i);
            }
            App.lLocationBook = null;
            DeleteHisAndBookExist(BookName);
            setting.Save();
            int j = App.LReadhiy.IndexOf(BookName);
            if (j != -1)
            {
                App.LReadhiy.RemoveAt(j);
            }
            // The read history is written back even when the name was not in it; the final Save
            // persists it.
            setting["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
            IsolatedStorageFile ff = IsolatedStorageFile.GetUserStoreForApplication();
            ff.DeleteFile(BookName);
            // Tiles are matched by substring of the navigation URI, and only the first one
            // containing the book's start parameter is deleted.
            ShellTile myTile = ShellTile.ActiveTiles.FirstOrDefault(n => n.NavigationUri.ToString().Contains("BookName_Start=" + BookName));
            if (myTile != null)
            {
                myTile.Delete();
            }
            setting.Save();
        }
        /// <summary>
        /// Parses with HtmlAgilityPack, saves back out as XML, strips the first &lt;?xml ...&gt;
        /// and &lt;!DOCTYPE ...&gt;, then lowercases the tags, paths included; labels keep their case.
        /// </summary>
        static void FormatXml(ref string xml)//格式化字符串
        {
            HtmlDocument htmldoc = new HtmlDocument();
            htmldoc.LoadHtml(xml);
            htmldoc.OptionOutputAsXml = true;
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            htmldoc.Save(stringWriter);
            xml = stringWriter.ToString();
            // Only the first <?xml ...> is cut, up to the first '>' after it.
            int sindex2 = xml.IndexOf("<?xml");
            if (sindex2 != -1)
            {
                int eindex2 = xml.IndexOf(">", sindex2);
                xml = xml.Substring(0, sindex2) + xml.Substring(eindex2 + 1);
            }
            int sindex1 = xml.IndexOf("<!DOCTYPE");
            if (sindex1 != -1)
            {
                int eindex1 = xml.IndexOf(">", sindex1);
                xml = xml.Substring(0, sindex1) + xml.Substring(eindex1 + 1);
            }
            // Every tag except those starting with '!' (comments, DOCTYPE, CDATA) is lowercased,
            // attributes and their values included.
            xml = System.Text.RegularExpressions.Regex.Replace(xml, "<[^!>][^>]*>", m => m.Value.ToLower());
            // These two passes turn a default-namespace attribute into the plain attribute XMLNS,
            // while prefixed declarations go back to xmlns:. As a result, <ncx xmlns="..."> ends
            // up with no default namespace. The replace runs over the whole text, not only tags.
            xml = xml.Replace("xmlns", "XMLNS");
            xml = xml.Replace("XMLNS:", "xmlns:");
            // Anything before the first '<' is dropped.
            int index = xml.IndexOf('<');
            if (index != 0)
            {
                xml = xml.Substring(index);
            }
        }
    }
    /// <summary>
    /// One history record: Size and Time are the strings TheBookName was given, BookType_Epub comes
    /// from FileType, and PicPath is the path of the cover copy or null.
    /// </summary>
    public class TimeAndData
    {
        public string Size { get; set; }
        public string Time { get; set; }
        public string sBookName { get; set; }
        public bool BookType_Epub { get; set; }
        public string PicPath { get; set; }
    }
}
