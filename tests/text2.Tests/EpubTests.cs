/*
 * Drives the reader page for EPUB books through Phone. Each test stores a book, runs typed
 * commands and checks the printed screens, the saved settings and, when a web folder is served,
 * the requests made. The tests read screens by the index of their command, so screens[0] is the
 * screen after the open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace text2.Tests
{
    public class EpubTests
    {
        /// <summary>
        /// Opens the reader on the stored book named in the query.
        /// </summary>
        const string Open = "open /Epuber.xaml?BookName_Start=书.epub";

        static Phone WithBook()
        {
            // Forty paragraphs of 30 repeated characters make chapter one fill several pages.
            // Chapter two's contents entry carries the fragment #p, and its body puts the picture
            // between two lines.
            string longText = string.Concat(Enumerable.Range(0, 40).Select(i => "<p>第" + i + "句" + new string("天地玄黄宇宙洪荒"[i % 8], 30) + "</p>"));
            string epub = Books.Epub("书.epub", "toc.ncx", true,
                new[] { "第一章", "Text/ch1.html", "Text/ch1.html", longText },
                new[] { "第二章", "Text/ch2.html#p", "Text/ch2.html", "<p>图前</p><p><img src=\"../Images/pic.jpg\"/></p><p>图后</p>" },
                new[] { "第三章", "Text/ch3.html", "Text/ch3.html", "<p>全书完</p>" });
            var phone = new Phone();
            phone.Put("书.epub", File.ReadAllBytes(epub));
            return phone;
        }


        static string Title(string screen)
        {
            return Phone.Shown(screen, "Curretitle");
        }

        /// <summary>Taps the shown panel's right half, as often as asked.</summary>
        static string[] Forward(int taps)
        {
            // Taps alternate between the elements one and two, right of the centre x of 240.
            // Forward(3) gives one, two, one.
            return Enumerable.Range(0, taps).Select(i => "tap " + (i % 2 == 0 ? "one" : "two") + " 400 300").ToArray();
        }

        [Fact]
        public void TheBookOpensOnChapterOneTurnsIntoChapterTwoAndReopensThere()
        {
            using (Phone phone = WithBook())
            {
                // Screens 0 to 6 are the open and the six taps; screen 7 follows back.
                string[] screens = Phone.Screens(phone.Run(new[] { Open }.Concat(Forward(6)).Concat(new[] { "back" }).ToArray()));
                Assert.Equal("1/3(第一章)", Title(screens[0]));
                Assert.StartsWith("第0句天天天", Phone.Rows(screens[0])[0]);
                // turn > 1 means screens 0 and 1 both show chapter one, so that chapter took more
                // than one page. A missing turn gives -1 and fails.
                int turn = screens.Take(7).Select(Title).ToList().IndexOf("2/3(第二章)");
                Assert.True(turn > 1, "turned into chapter two after " + turn + " taps");
                Assert.Contains("(Image): picture 90x120", screens[turn]);
                // The read history saved in the settings names this book first.
                Assert.Equal("书.epub", (string)phone.Settings["READHISTORY_ALLBOOKNAME"]["$values"][0]);

                string[] again = Phone.Screens(phone.Run(Open, "tap 查看", "back"));
                Assert.Equal("2/3(第二章)", Title(again[0]));
                // Reopening shows the rows the sixth tap left, so back saved the place.
                Assert.Equal(Phone.Rows(screens[6]), Phone.Rows(again[0]));
                // Back from the look-into page the chapter is not read a second time.
                Assert.Equal(Phone.Rows(again[0]), Phone.Rows(again[2]));
                Assert.Equal(Phone.Shown(again[0], "SChed_text"), Phone.Shown(again[2], "SChed_text"));
            }
        }

        [Fact]
        public void AChapterShowsItsPictureFirstThenItsTextThenTheNextChapter()
        {
            using (Phone phone = WithBook())
            {
                // Row 1 of the contents is chapter two. The pinch and the drag act on its picture,
                // tap two shows the text around it, and tap one moves on to chapter three.
                string[] screens = Phone.Screens(phone.Run(Open, "tap 目录", "select Menu_list 1", "pinch one 2", "drag one 10 -10", "tap two 400 300", "tap one 400 300"));
                Assert.Contains("Menu_list(ListBox): items 1-3 of 3\n  [0] 第一章\n  [1] 第二章\n  [2] 第三章\n", screens[1]);
                Assert.Equal("2/3(第二章)", Title(screens[2]));
                Assert.Contains("(Image): picture 90x120\n", screens[2]);
                // Chapter two opens on its picture alone, with no text rows.
                Assert.Empty(Phone.Rows(screens[2]));
                Assert.Contains("(Image): picture 90x120 zoom 2 moved 0,0", screens[3]);
                Assert.Contains("(Image): picture 90x120 zoom 2 moved 12,-12", screens[4]);
                Assert.Equal(new[] { "图前", "图后" }, Phone.Rows(screens[5]).Select(r => r.Trim()).Where(r => r != ""));
                // A chapter of one line shows that line.
                Assert.Equal(new[] { "全书完" }, Phone.Rows(screens[6]).Select(r => r.Trim()));
            }
        }

        [Fact]
        public void ARefusedTurnPastTheLastPageKeepsThePlaceAndTurnsBackFromIt()
        {
            using (Phone phone = WithBook())
            {
                // This run leaves the book on chapter three, its last page, so the next open
                // starts there.
                phone.Run(Open, "tap 目录", "select Menu_list 2", "tap one 400 300", "back");
                // A tap at x 100, left of centre, turns back.
                string[] screens = Phone.Screens(phone.Run(Open, "tap one 100 300", "back"));
                Assert.Equal("3/3(第三章)", Title(screens[0]));
                Assert.Equal(new[] { "全书完" }, Phone.Rows(screens[0]).Select(r => r.Trim()));
                Assert.Equal("2/3(第二章)", Title(screens[1]));
                // The page a back turn shows, text or picture, is the one the book reopens on.
                string[] again = Phone.Screens(phone.Run(Open, "tap one 100 300", "back", Open));
                Assert.Equal(Phone.Rows(screens[1]), Phone.Rows(again[0]));
                Assert.Contains("(Image): picture 90x120", again[1]);
                Assert.Contains("(Image): picture 90x120", again[3]);
            }
        }

        [Fact]
        public void AFontChangeAfterATurnIntoAChapterAndAJumpKeepThePageShown()
        {
            using (Phone phone = WithBook())
            {
                // Five taps reach chapter two. The settingmenu, the 字体 button and tap 30 change
                // the font, and screens[9], after back, must still show the picture.
                string[] screens = Phone.Screens(phone.Run(new[] { Open }.Concat(Forward(5)).Concat(new[] { "tap settingmenu", "appbar 字体", "tap 30", "back", "tap two 400 300", "tap one 400 300" }).ToArray()));
                Assert.Contains("(Image): picture 90x120", screens[9]);
                Assert.Equal(new[] { "图前", "图后" }, Phone.Rows(screens[10]).Select(r => r.Trim()).Where(r => r != ""));
                Assert.Equal("3/3(第三章)", Title(screens[11]));
                // Jumps to chapter one, sets the progress slider to 50, leaves and reopens;
                // screens[8] is that reopen.
                screens = Phone.Screens(phone.Run(Open, "tap 目录", "select Menu_list 0", "tap settingmenu", "appbar 进度", "slide slider1 50", "back", "back", Open));
                Assert.Equal("50.00%", Phone.Shown(screens[8], "SChed_text"));
            }
        }

        [Fact]
        public void AChapterThatIsNotXmlOrHasCdataOrAPngIsReadOnce()
        {
            // &nbsp; is not defined in XML, so chapter one is not well-formed. Chapter two holds a
            // CDATA script and a PNG picture.
            string epub = Books.Epub("杂.epub", "toc.ncx", false,
                new[] { "一", "Text/a.html", "Text/a.html", "<p>前言</p><p>甲&nbsp;乙</p>" },
                new[] { "二", "Text/b.html", "Text/b.html", "<script><![CDATA[var a = 1;]]></script><p><img src=\"../Images/p.png\"/></p><p>图后</p>" });
            // Update mode adds the PNG entry to the archive that Books.Epub built.
            using (ZipArchive zip = ZipFile.Open(epub, ZipArchiveMode.Update))
            using (Stream png = zip.CreateEntry("OEBPS/Images/p.png").Open())
            {
                png.Write(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            }
            using (var phone = new Phone())
            {
                phone.Put("杂.epub", File.ReadAllBytes(epub));
                string[] screens = Phone.Screens(phone.Run("open /Epuber.xaml?BookName_Start=杂.epub", "tap 目录", "select Menu_list 1"));
                // 前言 appears in exactly one row, so the chapter was read once.
                Assert.Single(Phone.Rows(screens[0]), "前言");
                // Neither the script nor the picture adds a row.
                Assert.Equal(new[] { "图后" }, Phone.Rows(screens[2]));
            }
        }

        [Fact]
        public void TheReaderBehindAForcedUpdateNoticeIsLeftWithoutSaving()
        {
            using (var phone = new Phone())
            {
                // The empty Run only starts the app against the catalogue served with --force.
                // This test stores no book file.
                phone.Serve(Books.Catalogue(1), "--force");
                phone.Run();
                Assert.Contains("== /Menu_Page.xaml", Phone.Last(phone.Run(Open, "back", "back")));
                // The settings hold nothing under the book's name.
                Assert.Null(phone.Settings["书.epub"]);
            }
        }

        [Fact]
        public void AnEpubBookmarkIsAddedChosenAndDeleted()
        {
            using (Phone phone = WithBook())
            {
                // screens[2] follows imageButton1, screens[4] the contents, screens[5] the chosen
                // bookmark, and screens[7] the deletion of row 0.
                string[] screens = Phone.Screens(phone.Run(new[] { Open, "tap one 400 300", "tap imageButton1", "tap two 400 300", "tap 目录", "select BookSign_list 0", "tap 目录", "menu BookSign_list 0 删除", "back", "back" }));
                Assert.Contains("Toast: 书签 / 保存成功", screens[2]);
                Assert.Contains("[0] 第一章 | 已阅读到当前章节的 ：", screens[4]);
                // Choosing the bookmark shows the page where it was added.
                Assert.Equal(Phone.Rows(screens[1]), Phone.Rows(screens[5]));
                Assert.Contains("BookSign_list(ListBox): empty", screens[7]);
                // The book's Ep_List in the settings is emptied too.
                Assert.Empty(phone.Settings["书.epub"]["Ep_List"]["$values"]);
            }
        }

        [Fact]
        public void TheLookIntoPageListsTheBookTheMetadataAndDownloadsAFile()
        {
            using (Phone phone = WithBook())
            {
                // The served folder holds jkl/rt.txt, the file that 下载 fetches.
                string data = Directory.CreateDirectory(Path.Combine(Books.Dir, "web")).FullName;
                Directory.CreateDirectory(Path.Combine(data, "jkl"));
                File.WriteAllText(Path.Combine(data, "jkl", "rt.txt"), "下载的文件");
                // Before anything is served, the contents list on the look-into page is empty.
                Assert.Contains("textBox(ListBox): empty", Phone.Last(phone.Run(Open, "tap 查看", "tap 目录")));
                File.Copy(Path.Combine(phone.Store, "书.epub"), Path.Combine(phone.Store, "gg.epub"));
                phone.Serve(data);
                string[] screens = Phone.Screens(phone.Run(Open, "tap 查看", "tap 目录", "tap 信息", "tap 下载"));
                Assert.Contains("[3] OEBPS/Text/ch3.html", screens[2]);
                // The six entries are toc.ncx, the three chapters, pic.jpg and cover.jpg, in that
                // order, so row 3 is chapter three.
                Assert.Contains("扫描到6个文件", screens[2]);
                Assert.Contains("lbxCarmakers(ListBox): items 1-4 of 4\n  [0] text2\n  [1] text2\n  [2] zh-CN\n  [3] fb", screens[3]);
                Assert.StartsWith("== /Menu_Page.xaml", screens[4].Split('\n')[1]);
                Assert.Equal("下载的文件", File.ReadAllText(Path.Combine(phone.Store, "rt.txt")));
                // The request log shows the download was fetched from the served folder with
                // status 200.
                Assert.Contains("GET http://10.10.0.213/jkl/rt.txt -> 200", phone.Served());
            }
        }
    }
}
