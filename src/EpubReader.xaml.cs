/*
 * Page for trying out downloads and EPUB reading against isolated storage. button1 fetches a text
 * file from a fixed server address, and the completion handler copies it to rt.txt and moves to
 * the menu page. Button_Tap walks the entries of gg.epub in the store and lists each entry name
 * until it meets fb.opf, whose metadata text it gathers into sbook instead. b21 reads fb.opf by
 * path and lists its metadata text nodes.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Xml;

namespace text2
{
    public partial class EpubReader : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Store used by the download handler; Button_Tap opens its own.
        /// </summary>
        public IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication();
        WebClient w1 = new WebClient();
        /// <summary>
        /// Bytes of the last completed download, kept between reading the response and writing the
        /// file.
        /// </summary>
        byte[] b1;
        /// <summary>
        /// Accumulates the text nodes of fb.opf's metadata, one per line, across taps; nothing
        /// resets it.
        /// </summary>
        string sbook;
        private const string SavePathZip = "gg.epub";
        public EpubReader()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // One download at a time, with its handler added once.
            if (w1.IsBusy)
            {
                return;
            }
            w1.OpenReadAsync(new Uri("http://10.10.0.213/jkl/rt.txt"));
            w1.OpenReadCompleted -= new OpenReadCompletedEventHandler(w1_OpenReadCompleted);
            w1.OpenReadCompleted += new OpenReadCompletedEventHandler(w1_OpenReadCompleted);
        }

        private void w1_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                // The title keeps this value when reading the result throws, since the catch below
                // returns before the save can change it.
                ApplicationTitle.Text = "dd";
                // Read whole here: .NET's WebClient hands over the network stream itself, which,
                // unlike the phone's buffered one, has no length and cannot seek.
                var whole = new MemoryStream();
                using (Stream result = e.Result)
                {
                    result.CopyTo(whole);
                }
                b1 = whole.ToArray();
            }
            catch
            {
                return;
            }


            // CreateFile replaces any earlier rt.txt, so only the latest download is kept.
            using (IsolatedStorageFileStream isoFileStream = i1.CreateFile("rt.txt"))
            {
                isoFileStream.Write(b1, 0, b1.Length);
                ApplicationTitle.Text = "保存成功";
                isoFileStream.Close();
            }
            // Navigation happens only after a successful save.
            this.NavigationService.Navigate(new Uri("/Menu_Page.xaml", UriKind.Relative));
        }

        private void Button_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Until gg.epub is in the store there is nothing to list.
                    if (!storage.FileExists(SavePathZip))
                    {
                        return;
                    }
                    // Entries come out in archive order, and the loop ends when GetNextEntry
                    // returns null.
                    using (ZipInputStream s = new ZipInputStream(storage.OpenFile(SavePathZip, FileMode.Open)))
                    {
                        ZipEntry theEntry;
                        int i = 0;

                        while ((theEntry = s.GetNextEntry()) != null)
                        {
                            if (theEntry != null)
                            {
                                string fileName = System.IO.Path.GetFileName(theEntry.Name);
                                // Only the file name is compared, so fb.opf is found in any folder
                                // of the archive.
                                if (fileName == "fb.opf")
                                {
                                    // The zip stream is positioned at this entry's data, so the
                                    // reader sees only fb.opf's contents.
                                    var OpfFile = new StreamReader(s);
                                    using (XmlReader reader = XmlReader.Create(OpfFile))
                                    {
                                        while (reader.Read())
                                        {
                                            if (reader.Name == "CarBrand")
                                            {
                                                ApplicationTitle.Text = reader.ReadInnerXml();
                                            }
                                            if (reader.Name == "metadata")
                                            {

                                                // ReadSubtree covers the metadata element and its
                                                // descendants, and every text node in it is added to
                                                // sbook followed by a newline.
                                                XmlReader metadata = reader.ReadSubtree();
                                                while (metadata.Read())
                                                {
                                                    if (metadata.NodeType == XmlNodeType.Text)
                                                    {

                                                        sbook += metadata.Value + '\n';
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    // Returning here skips the remaining entries and the count
                                    // line, so ttt is only updated when the archive has no fb.opf.
                                    return;
                                }
                                // i counts the entries listed, so for an archive of 5 entries
                                // without fb.opf the message reports 5.
                                ++i;
                               
                                {
                                    var l6 = new TextBlock { Text = theEntry.Name };

                                    textBox.Items.Add(l6);
                                }
                            }
                        }
                        ttt.Text = "Epub文件历遍完成  总共 扫描到" + i.ToString() + "个文件";
                    }
                }
        }

        private void b21_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Button_Tap, this reads fb.opf by a relative path rather than from the zip,
            // and shows each metadata text node as a wrapping TextBlock.
            XmlReader reader = XmlReader.Create("fb.opf");
            while (reader.Read())
            {
                if (reader.Name == "CarBrand")
                {
                    ApplicationTitle.Text = reader.ReadInnerXml();
                }
                if (reader.Name == "metadata")
                {

                    XmlReader metadata = reader.ReadSubtree();
                    while (metadata.Read())
                    {
                        if (metadata.NodeType == XmlNodeType.Text)
                        {

                            TextBlock l1 = new TextBlock { Text = metadata.Value, TextWrapping = TextWrapping.Wrap };

                            lbxCarmakers.Items.Add(l1);
                        }
                    }
                }

            }
            reader.Close();
        }
    }
}
