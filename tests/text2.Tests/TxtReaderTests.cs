/*
 * Checks the paged reader of plain-text books. WithBook stores the text as UTF-16 with its mark
 * under 书.txt. Turns builds taps that alternate between the panels one and two, tapping the right
 * half to go forward and the left half to go back. Tests compare the rows of shown screens with
 * each other and with the book, and read the saved settings for history, bookmarks and reading
 * style. The last test calls the encoding detection directly on files.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace text2.Tests
{
    public class TxtReaderTests
    {
        const string Open = "open /TxtReader.xaml?BookName_Start=书.txt";

        static Phone WithBook(string text)
        {
            // The caller owns the returned phone and disposes it.
            var phone = new Phone();
            phone.Put("书.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray());
            return phone;
        }

        /// <summary>Taps the shown panel's right half (forward) or left half, as often as asked.</summary>
        static string[] Turns(int forward, int back)
        {
            // The shown panel alternates with every turn, and back taps continue the count from
            // the forward ones; Turns(3, 1), for example, gives one 400, two 400, one 400, two
            // 100.
            var taps = Enumerable.Range(0, forward).Select(i => "tap " + (i % 2 == 0 ? "one" : "two") + " 400 300");
            return taps.Concat(Enumerable.Range(forward, back).Select(i => "tap " + (i % 2 == 0 ? "one" : "two") + " 100 300")).ToArray();
        }


        [Fact]
        public void ABookReopensOnThePageItWasLeftOn()
        {
            using (Phone phone = WithBook(Books.Novel(120)))
            {
                // Screens 0-3 are the opening and three turns; screen 4 is the home page after
                // back.
                string[] first = Phone.Screens(phone.Run(new[] { Open }.Concat(Turns(3, 0)).Concat(new[] { "back" }).ToArray()));
                string[] left = Phone.Rows(first[3]);
                // The progress of the page left is what the home card shows as per.
                Assert.Equal(Phone.Shown(first[3], "SChed_text"), Phone.Shown(first[4], "per"));
                Assert.Equal("书.txt", (string)phone.Settings["READHISTORY_ALLBOOKNAME"]["$values"][0]);

                // again[0] is the reopened page, again[1] the shelf and again[2] the page after
                // back.
                string[] again = Phone.Screens(phone.Run(Open, "tap 书架", "back"));
                Assert.Equal(left, Phone.Rows(again[0]));
                // Back from the shelf the page is shown again as it was left.
                Assert.Equal(left, Phone.Rows(again[2]));
            }
        }

        [Fact]
        public void PagingShowsEveryCharacterAndComesBackTheSameWay()
        {
            string text = Books.Novel(100);
            using (Phone phone = WithBook(text))
            {
                // Far more turns than the book has pages: forward stops at the end, back at the start.
                string[] screens = Phone.Screens(phone.Run(new[] { Open }.Concat(Turns(30, 30)).ToArray()));
                // The first 31 screens are the opening and the 30 forward taps.
                string[][] pages = screens.Take(31).Select(Phone.Rows).ToArray();
                int last = pages.Length - 1;
                while (pages[last - 1].SequenceEqual(pages[last])) last--;
                Assert.True(last > 5 && last < 30, "the book has " + last + " pages");
                string shown = string.Concat(pages.Take(last + 1).SelectMany(p => p)).Replace("\uFEFF", "");
                Assert.Equal(string.Concat(text.Where(c => !char.IsWhiteSpace(c))), string.Concat(shown.Where(c => !char.IsWhiteSpace(c))));

                // Screens 30 to 60 are the page forward taps reached, then each back tap; back[i]
                // must match pages[last - i], so with last 12, back[3] matches pages[9].
                string[][] back = screens.Skip(30).Take(31).Select(Phone.Rows).ToArray();
                for (int i = 0; i <= last; i++)
                {
                    // A row that ends a chunk keeps the end of its line break; it shows the same.
                    Assert.Equal(pages[last - i].Select(r => r.TrimEnd()).Where(r => r != ""), back[i].Select(r => r.TrimEnd()).Where(r => r != ""));
                }
                // The surplus back taps stay on the first page.
                Assert.Equal(pages[0], back[30]);
            }
        }

        [Fact]
        public void AJumpWithNothingTypedAsksForANumber()
        {
            using (Phone phone = WithBook(Books.Novel(20)))
            {
                string[] screens = Phone.Screens(phone.Run(Open, "tap button2"));
                Assert.StartsWith("\nMessageBox: : 请输入一个具体的数值\n== /TxtReader.xaml", screens[1]);
            }
        }

        [Fact]
        public void ABookPageTileOpensItsBookInTheReader()
        {
            using (var phone = new Phone())
            {
                phone.Put("nihao.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("商海沉浮的开头")).ToArray());
                // The tile is tapped by its shown text, and back returns to the tile page.
                string[] screens = Phone.Screens(phone.Run("open /BookPage.xaml", "tap 商海沉浮", "back"));
                Assert.StartsWith("\n== /TxtReader.xaml?BookName_Start=nihao.txt", screens[1]);
                Assert.Equal("\uFEFF商海沉浮的开头", Phone.Rows(screens[1])[0]);
                Assert.StartsWith("\n== /BookPage.xaml", screens[2]);
            }
        }

        [Fact]
        public void APercentageJumpsThereOneHundredShowsTheLastPageAndOtherEntriesAreRefused()
        {
            string text = Books.Novel(100);
            using (Phone phone = WithBook(text))
            {
                // Indices: 2 follows the jump to 50, 4 the jump to 100, and 6, 8 and 10 follow the
                // entries abc, 101 and -5.
                string[] screens = Phone.Screens(phone.Run(Open, "type textBox1 50", "tap button2", "type textBox1 100", "tap button2",
                    "type textBox1 abc", "tap button2", "type textBox1 101", "tap button2", "type textBox1 -5", "tap button2"));
                Assert.Contains("SChed_text(TextBlock): 50.00%", screens[2]);
                Assert.Contains("SChed_text(TextBlock): 100.00%", screens[4]);
                Assert.EndsWith(Phone.Rows(screens[4]).Last(r => r.Trim() != ""), text.TrimEnd());
                Assert.StartsWith("\nMessageBox: : 请输入一个具体的数值\n", screens[6]);
                Assert.StartsWith("\nMessageBox: : 请输入范围在0--100的数字", screens[8]);
                Assert.StartsWith("\nMessageBox: : 请输入范围在0--100的数字", screens[10]);
                // The refused entries leave the last page in place.
                Assert.Equal(Phone.Rows(screens[4]), Phone.Rows(screens[10]));
            }
        }

        [Fact]
        public void ABookmarkIsSavedChosenAndDeleted()
        {
            using (Phone phone = WithBook(Books.Novel(100)))
            {
                // Indices: 1 is one turn, 2 the saved bookmark, 4 the jump to 80, 6 the bookmark
                // list, 7 the chosen bookmark and 10 the list after the delete.
                string[] screens = Phone.Screens(phone.Run(Open, "tap one 400 300", "tap imageButton1", "type textBox1 80", "tap button2",
                    "tap settingmenu", "appbar 书签", "select listBox1 0", "tap settingmenu", "appbar 书签", "menu listBox1 0 删除"));
                Assert.Contains("Toast: 书签 / 保存成功", screens[2]);
                Assert.Contains("[0] " + Phone.Shown(screens[2], "SChed_text"), screens[6]);
                // Choosing the bookmark returns to the page saved after one turn, even though the
                // jump to 80 moved away from it.
                Assert.Equal(Phone.Rows(screens[1]), Phone.Rows(screens[7]));
                Assert.Contains("listBox1(ListBox): empty", screens[10]);
                // The delete is saved too, leaving the book's bookmark list empty.
                Assert.Empty(phone.Settings["书.txt"]["Bookm"]["$values"]);
            }
        }

        [Fact]
        public void ReadingSettingsApplyAtOnceAndOnTheNextOpen()
        {
            using (Phone phone = WithBook(Books.Novel(100)))
            {
                // Indices: 3 follows the font size 30, 4 the check box, 6 the background bg4.
                string[] screens = Phone.Screens(phone.Run(Open, "tap settingmenu", "appbar 字体", "tap 30", "tap checkBox1", "appbar 主题", "tap bg4", "back", "back"));
                string[] rows = Phone.Rows(screens[3]);
                // The larger font fits fewer rows on the page.
                Assert.True(rows.Length < Phone.Rows(screens[0]).Length);
                Assert.All(screens[6].Split('\n').Where(l => l.StartsWith("(TextBlock): 第")), l => Assert.EndsWith("{#FF000000, underline}", l));

                string again = Phone.Screens(phone.Run(Open, "tap settingmenu", "appbar 字体"))[2];
                // The next session shows the same rows at size 30, with the size still checked and
                // the row look still applied.
                Assert.Equal(rows, Phone.Rows(again));
                Assert.Contains("radioButton10(RadioButton): 30 [x]", again);
                Assert.Contains("{#FF000000, underline}", again);
            }
        }

        [Fact]
        public void TheEncodingIsTakenFromTheMarkElseUtf8ElseGb2312()
        {
            string path = Path.Combine(Books.Dir, "encoding.txt");
            // Each case pairs the file bytes with the instance the detection must return.
            var cases = new[]
            {
                (new byte[] { 0xFF, 0xFE }.Concat(Encoding.Unicode.GetBytes("中文")).ToArray(), Encoding.Unicode),
                (new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes("中文")).ToArray(), Encoding.BigEndianUnicode),
                (new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.UTF8.GetBytes("中文")).ToArray(), Encoding.UTF8),
                (Encoding.UTF8.GetBytes("没有标记的中文 text"), Encoding.UTF8),
            };
            foreach (var c in cases)
            {
                File.WriteAllBytes(path, c.Item1);
                using (FileStream s = File.OpenRead(path))
                {
                    // Assert.Same requires the very same Encoding instance, not just an equal one.
                    Assert.Same(c.Item2, Encod.GetEncoding(s));
                }
            }
            // Bytes in code page 936 with no mark; only the text decoded with the returned
            // encoding is checked.
            File.WriteAllBytes(path, CodePagesEncodingProvider.Instance.GetEncoding(936).GetBytes("国标编码的中文"));
            using (FileStream s = File.OpenRead(path))
            {
                Assert.Equal("国标编码的中文", Encod.GetEncoding(s).GetString(File.ReadAllBytes(path)));
            }
        }
    }
}
