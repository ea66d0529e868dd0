/*
 * Runs the app against the BookService helper serving a generated catalogue and checks both the
 * screens and the request log the helper prints. Serve points the phone's proxy at the helper.
 * Served stops it and returns its log, so a test reads the log only after the sessions it measures
 * are done. The tests cover the update check, a forced update, paging of the hot-book list, the
 * detail page and a network lost mid-session.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace text2.Tests
{
    public class OnlineTests
    {

        static int Count(string log, string what)
        {
            // Counts the log lines containing what; a line holding it twice still counts once.
            return log.Split('\n').Count(l => l.Contains(what));
        }

        [Fact]
        public void TheUpdateCheckIsStoredOnceADay()
        {
            using (var phone = new Phone())
            {
                phone.Serve(Books.Catalogue(1), "--version", "7");
                // Two sessions in a row, so the single check request asserted below means the
                // second session used the stored result.
                phone.Run();
                phone.Run();
                Assert.Equal(7, (int)phone.Settings["Usings"]["versionCode"]);
                Assert.Equal(0, (int)phone.Settings["Usings"]["isForce"]);
                string served = phone.Served();
                Assert.Equal(1, Count(served, "/active/checkupdate.php?"));
                // The model parameter carries the machine name after a literal [winphone] prefix.
                Assert.Contains("&model=[winphone]" + System.Environment.MachineName + "&", served);
            }
        }

        [Fact]
        public void AForcedUpdateKeepsTheAppBehindItsNotice()
        {
            using (var phone = new Phone())
            {
                phone.Serve(Books.Catalogue(1), "--force");
                phone.Run();
                // The first run stores the forced state. In the second run, screens[1] shows 书友
                // cannot be reached behind the popup, and opening the reader directly still brings
                // the popup.
                string[] screens = Phone.Screens(phone.Run("show", "tap 书友", "open /TxtReader.xaml"));
                Assert.Contains("-- popup BK_Latter\nimage1(Image): /text2;component/Images/bg.jpg\ntextBlock1(TextBlock): 此版本已停止使用", screens[0]);
                Assert.Contains("shell: nothing is named or shows 书友", screens[1]);
                Assert.Contains("== /TxtReader.xaml\n", screens[2]);
                // The popup line appears twice in the reader's screen.
                Assert.Equal(2, Count(screens[2], "-- popup BK_Latter"));
            }
        }

        [Fact]
        public void TheHotListShowsPageOneThenAppendsPageTwo()
        {
            using (var phone = new Phone())
            {
                string data = Books.Catalogue(30);
                // Covers of books 2 and 27 are removed, so those rows show no picture.
                File.Delete(Path.Combine(data, "img", "b", "c2.jpg"));
                File.Delete(Path.Combine(data, "img", "b", "c27.jpg"));
                phone.Serve(data);
                // Indices: 0 is page one, 1 follows the scroll to row 19 that appends page two, 2
                // the scroll to 24, 3 the detail of row 27, 4 the list after back, 5 the same row
                // opened again.
                string[] screens = Phone.Screens(phone.Run("tap 书友", "scroll HotBookMenu_List 19", "scroll HotBookMenu_List 24",
                    "select HotBookMenu_List 27", "back", "select HotBookMenu_List 27"));
                Assert.Contains("HotBookMenu_List(ListBox): items 1-6 of 25\n  [0] picture 90x120 | 热门书1 | 简介1\n  [1] 热门书2 | 简介2\n", screens[0]);
                Assert.DoesNotContain("progressBar1", screens[0]);
                Assert.Contains("items 20-25 of 30", screens[1]);
                Assert.Contains("\n  [26] 热门书27 | 简介27\n", screens[2]);
                Assert.EndsWith("  [29] picture 90x120 | 热门书30 | 简介30", screens[2]);

                // Back from the detail page the list keeps both pages, and the same book opens again.
                Assert.Contains("HotBookMenu_List(ListBox): items 25-30 of 30\n", screens[4]);
                Assert.Contains("Bookname(TextBlock): 热门书28\n", screens[5]);
                string served = phone.Served();
                // Thirty cover requests for thirty books, the missing covers included; the total
                // stays at 30 across both visits to the list.
                Assert.Equal(30, Count(served, "GET http://a.cdn123.net/img/b/c"));
                // Each page is asked for once, though the list is shown again after the detail
                // page.
                Assert.Equal(1, Count(served, "/hotbook?p=1&psize=25"));
                Assert.Equal(1, Count(served, "/hotbook?p=2&psize=25"));
            }
        }

        [Fact]
        public void AnEmptyPageEndsThePaging()
        {
            using (var phone = new Phone())
            {
                phone.Serve(Books.Catalogue(25));
                // Twenty-five books fill page one exactly, so reaching row 19 asks for page two,
                // which comes back empty; scrolling up and down again must ask for neither page
                // two again nor page three.
                phone.Run("tap 书友", "scroll HotBookMenu_List 19", "scroll HotBookMenu_List 10", "scroll HotBookMenu_List 19");
                string served = phone.Served();
                Assert.Equal(1, Count(served, "/hotbook?p=2&"));
                Assert.Equal(0, Count(served, "/hotbook?p=3&"));
            }
        }

        [Fact]
        public void TheDetailPageShowsTheChosenBook()
        {
            using (var phone = new Phone())
            {
                phone.Serve(Books.Catalogue(5));
                // Row 3 is the fourth book, whose detail is requested by id 104.
                string detail = Phone.Screens(phone.Run("tap 书友", "select HotBookMenu_List 3"))[1];
                Assert.Contains("== /BookFr/BF_detailednessPage.xaml\nimage1(Image): picture 90x120\nBookname(TextBlock): 热门书4\nanthor(TextBlock): 作者4\nintro(TextBlock): 简介4", detail);
                Assert.Contains("GET http://api.shupeng.com/book?id=104 -> 200", phone.Served());
            }
        }

        [Fact]
        public void TheHotListAndTheDetailPageOutliveALostNetwork()
        {
            using (var phone = new Phone())
            {
                phone.Serve(Books.Catalogue(30));
                // This session is fed by hand, so the service can be stopped in the middle of it.
                Process host = phone.Start("PhoneHost");
                host.StandardInput.Write("tap 书友\nshow\n");
                // Reads up to the echo of show, so page one has been printed before the service
                // stops; the screens parsed later start with the next command.
                while (host.StandardOutput.ReadLine() != "> show")
                {
                }
                // Stopping the service stands for the lost network.
                phone.Served();
                host.StandardInput.Write("scroll HotBookMenu_List 19\nselect HotBookMenu_List 3\nback\nback\ntap 书友\nquit\n");
                string output = host.StandardOutput.ReadToEnd();
                string[] screens = Phone.Screens(output);
                Assert.DoesNotContain("unhandled exception", output);
                // With the service gone no second page arrives, so the list stays at 25.
                Assert.Contains("items 20-25 of 25", screens[0]);
                Assert.StartsWith("\n== /BookFr/BF_detailednessPage.xaml\n", screens[1]);
                // Opening the list again with no network leaves it empty.
                Assert.Contains("HotBookMenu_List(ListBox): empty", screens[4]);
            }
        }
    }
}
