/*
 * Drives the home page through whole sessions of the phone shell and checks what its screens, the
 * store folder and the saved settings show afterwards. Each test builds a Phone, runs a command
 * list through it and indexes the returned screens in command order, so screens[i] is what the
 * i-th command printed. One test sends two books from the PC helper and deletes one. One fills the
 * reading history and prunes it. One checks the background picker and the exit prompt.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace text2.Tests
{
    public class HomeTests
    {

        [Fact]
        public void ADeletedBookLeavesNoRecordBehind()
        {
            using (var phone = new Phone())
            {
                string txt = Books.Txt("留下.txt", Books.Novel(30), new UTF8Encoding(false));
                string epub = Books.Epub("删掉.epub", "toc.ncx", true, new[] { "一", "a.html", "a.html", "<p>文字</p>" });
                Process pc = phone.Start("PcSync", txt, epub);
                // Screen indices follow this list: 3 and 4 pin the first two list entries, 5 pins
                // entry 0 again, 6 opens it, 7 is the home page after back and 8 follows the
                // delete.
                string[] screens = Phone.Screens(phone.Run("tap 传书", "wait 9000", "back",
                    "menu LocationBooklistBox1 0 开始界面", "menu LocationBooklistBox1 1 开始界面", "menu LocationBooklistBox1 0 开始界面",
                    "select LocationBooklistBox1 0", "back", "menu LocationBooklistBox1 0 删除"));
                // The PC helper is waited for, or stopped after 30 seconds, so it has ended before
                // the store is inspected.
                Phone.Finish(pc);

                Assert.Contains("\nTile: 删掉.epub /Epuber.xaml?BookName_Start=删掉.epub\n", screens[3]);
                Assert.Contains("\nTile: 留下.txt /TxtReader.xaml?BookName_Start=留下.txt\n", screens[4]);
                // Pinning the same entry a second time yields a toast.
                Assert.Contains("\nToast: 提示", screens[5]);
                Assert.Contains("BookName(TextBlock): 删掉.epub", screens[7]);
                Assert.Contains("\nTile removed: /Epuber.xaml?BookName_Start=删掉.epub\n", screens[8]);
                Assert.Contains("LocationBooklistBox1(ListBox): items 1-1 of 1\n  [0] Images/cover_unknown.png | 留下 |", screens[8]);
                // Only the text after the first page header of screen 8 must be free of the
                // deleted name, so the tile-removal line printed before it may still carry it.
                Assert.DoesNotContain("删掉", screens[8].Substring(screens[8].IndexOf("\n==")));
                // Sorting ordinally makes the check independent of the order the file system lists
                // files in; with just two files left, the deleted EPUB and its copied cover are
                // both gone.
                Assert.Equal(new[] { "__ApplicationSettings", "留下.txt" }, Directory.GetFiles(phone.Store).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
                Assert.DoesNotContain("删掉", phone.Settings.ToString());

                string later = Phone.Screens(phone.Run("open /TxtReader.xaml?BookName_Start=留下.txt"))[0];
                // A run with no commands prints only the start screen, which Last returns, so the
                // home page of a new session must not name the deleted book either.
                Assert.DoesNotContain("删掉", Phone.Last(phone.Run()));
                // The kept book opens at its start; the byte-order mark is trimmed from the first
                // row before the check.
                Assert.StartsWith("第0段", Phone.Rows(later)[0].TrimStart('\uFEFF'));
            }
        }

        [Fact]
        public void TheHistoryShowsTheLastBookOnItsCardAndTheOthersAsTiles()
        {
            using (var phone = new Phone())
            {
                foreach (string name in new[] { "一.txt", "二.txt", "三.txt" })
                {
                    // Each book is UTF-16 with its mark and begins with its own name, so the three
                    // texts differ.
                    phone.Put(name, Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(name + Books.Novel(80))).ToArray());
                }
                // Indices: 1 is one turn in 一, 7 is two turns in 三, 8 the home page after it, 9
                // the reopened 一, 10 home again, 11 and 12 pin tiles, 13 and 14 remove history
                // entries.
                string[] screens = Phone.Screens(phone.Run(
                    "open /TxtReader.xaml?BookName_Start=一.txt", "tap one 400 300", "back",
                    "open /TxtReader.xaml?BookName_Start=二.txt", "back",
                    "open /TxtReader.xaml?BookName_Start=三.txt", "tap one 400 300", "tap two 400 300", "back",
                    "tap 一.txt", "back", "menu FirstHIS 开始界面", "menu 三.txt 开始界面",
                    "menu 二.txt 删除", "menu FirstHIS 删除"));
                // The progress shown after the second turn of 三.txt is what its history card must
                // show.
                string per = Phone.Shown(screens[7], "SChed_text");
                Assert.Contains("BookName(TextBlock): 三.txt {#FF000000}\nper(TextBlock): " + per, screens[8]);
                Assert.Contains("(HubTile): 二.txt | 0.00% |", screens[8]);
                Assert.Contains("(HubTile): 一.txt | " + Phone.Shown(screens[1], "SChed_text") + " |", screens[8]);
                Assert.StartsWith("\n== /TxtReader.xaml", screens[9]);
                // Tapping the 一.txt tile reopens that book on the page left after its single turn.
                Assert.Equal(Phone.Rows(screens[1]), Phone.Rows(screens[9]));
                Assert.Contains("BookName(TextBlock): 一.txt", screens[10]);
                Assert.Contains("\nTile: 一.txt /TxtReader.xaml?BookName_Start=一.txt\n", screens[11]);
                Assert.Contains("\nTile: 三.txt /TxtReader.xaml?BookName_Start=三.txt\n", screens[12]);

                // Removal from the history leaves the books themselves.
                Assert.DoesNotContain("二.txt", screens[13]);
                Assert.Contains("BookName(TextBlock): 三.txt", screens[14]);
                Assert.DoesNotContain("一.txt", screens[14]);
                Assert.True(File.Exists(Path.Combine(phone.Store, "一.txt")) && File.Exists(Path.Combine(phone.Store, "二.txt")));
                // The settings entry of a book removed from the history is kept as well.
                Assert.NotNull(phone.Settings["二.txt"]);
            }
        }

        [Fact]
        public void ThePickerKeepsTheReadingStyleAndBackAsksBeforeLeaving()
        {
            using (var phone = new Phone())
            {
                // The first back, following answer cancel, stays on the home page; the second
                // closes the app, so the final show prints nothing.
                string output = phone.Run("select lister 3", "answer cancel", "back", "show", "back", "show");
                // Choosing entry 3 of the picker is saved as shadowOrnone being true.
                Assert.True((bool)phone.Settings["shadowOrnone"]);
                string[] screens = Phone.Screens(output);
                Assert.StartsWith("\nMessageBox: 提示: 要退出Selrotec？\n== /Menu_Page.xaml", screens[2]);
                Assert.EndsWith("> back\nMessageBox: 提示: 要退出Selrotec？\nThe app has closed.\n", output);
            }
        }
    }
}
