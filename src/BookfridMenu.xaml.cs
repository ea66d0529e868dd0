/*
 * Holds the JSON mapping classes for the book API and the hot-books list page. On first load the
 * page hooks the list's vertical scrollbar and fetches page 1 of 25 books. It binds that page,
 * then downloads the covers one at a time: each completion starts the next request, and the shared
 * index n1 tracks which book is being fetched. Scrolling near the bottom fetches the next page
 * into b1d1, loads its covers the same way, and appends them to b1d.result. The close flag stops a
 * new page from starting while one is still loading. Picking a book stores its id and cover in
 * App.bookdetail and opens the detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using HtmlAgilityPack;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using Microsoft.Phone.Shell;
using Newtonsoft.Json.Linq;


namespace text2
{
    //书架目录的映射类
    public class BookFrid
    {
        /// <summary>
        /// API status block, with a numeric code and a message.
        /// </summary>
        public status status { get; set; }
        public result[] result { get; set; }
    }
    public class result
    {
        public string name { get; set; }
        public toplistd[] toplist { get; set; }
        public int id { get; set; }
    }
    public class toplistd
    {
        public string status { get; set; }
        public string name { get; set; }
        public string mode { get; set; }
        public string type { get; set; }
        public int id { get; set; }
        public string channel { get; set; }
    }



    //热门书籍列表的映射类
    public class Hotbook_mapping
    {
        public status status { get; set; }
        /// <summary>
        /// An ObservableCollection, so pages appended later show up in the bound list without
        /// rebinding.
        /// </summary>
        public ObservableCollection<HotBook_information> result { get; set; }
    }
    public class HotBook_information
    {
        public int bookid { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public string thumb { get; set; }
        public string mode { get; set; }
        public string intro { get; set; }
        /// <summary>
        /// Set by the page once the cover has been downloaded and decoded. It is null before that,
        /// or if the download failed.
        /// </summary>
        public WriteableBitmap Source { get; set; }
    }



    //书籍详情的映射类
    public class BookDetail
    {
        public status status { get; set; }
        public Detailresult result { get; set; }
    }
    public class Detailresult
    {
        public int id { get; set; }
        public string name { get; set; }
        public string thumb { get; set; }
        public string author { get; set; }
        public string pub { get; set; }
        public string pubtime { get; set; }
        public string intro { get; set; }
        public C_links links { get; set; }
    }
    public class C_links
    {
        public List<C_txtOrepub_URL> txt { get; set; }
        public List<C_txtOrepub_URL> Epub { get; set; }
    }
    public class C_txtOrepub_URL
    {
        public string url { get; set; }
        public string format { get; set; }
        public string size { get; set; }
        public string pwd { get; set; }
    }
    public class status
    {
        public string msg { get; set; }
        /// <summary>
        /// Numeric result code reported by the API alongside msg.
        /// </summary>
        public int code { get; set; }
    }

    
    public partial class BookfridMenu : PhoneApplicationPage
    {
        /// <summary>
        /// Replaced with a fresh client for every page request.
        /// </summary>
        public WebClient wb_Hot = new WebClient();
        public WebHeaderCollection wcollction = new WebHeaderCollection();
        /// <summary>
        /// Number of the last page requested. It is pre-incremented before each further request, so
        /// the first scroll asks for p=2.
        /// </summary>
        int iPage = 1;
        public BookfridMenu()
        {
            InitializeComponent();
            // Adds the tilt effect to the items of the hot-books list.
            this.HotBookMenu_List.SetValue(TiltEffect.IsTiltEnabledProperty, true);
        }
        private void Hot_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A list that fails to arrive, e.g. with no network, leaves the list empty.
            if (e.Error != null)
                return;
            // b1d holds the full shown list; later pages are appended to its result collection.
            b1d = (Hotbook_mapping)JsonConvert.DeserializeObject(e.Result, typeof(Hotbook_mapping));

            // The list is bound before any cover arrives, so names and intros show at once and
            // covers fill in later.
            HotBookMenu_List.ItemsSource = b1d.result;
            // Marks loading as busy, so scrolling cannot start page 2 while the first covers are
            // still arriving.
            close = 1;
            // Starts the cover chain at the first book; n1 is 0 at this point.
            Uri u1 = new Uri("http://a.cdn123.net/img/b/" + b1d.result[0].thumb);
            WebClient w = new WebClient();

            WebHeaderCollection w1 = new WebHeaderCollection();
            w1[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";

            w.Headers = w1;

            w.OpenReadAsync(u1);

            w.OpenReadCompleted += new OpenReadCompletedEventHandler(wb_cover_OpenReadCompleted);
        }
        /// <summary>
        /// Index of the book whose cover is being fetched. Both cover chains share it, and each
        /// chain resets it to 0 when it ends.
        /// </summary>
        int n1 = 0;
        Hotbook_mapping b1d;
        private void wb_cover_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {

            // Only one cover request is ever outstanding, so n1 still points at the book this
            // response was requested for. A cover that fails to arrive leaves its book without one.
            this.b1d.result[n1++].Source = e.Error == null ? PictureDecoder.DecodeJpeg(e.Result) : null;

            // The first page's chain stops after 25 covers or at the end of the list, whichever
            // comes first. With 10 books it stops when n1 reaches 10.
            if (n1 >= 25 || n1 >= b1d.result.Count)
            {
                n1 = 0;
                close = 0;
                // HotBook_information raises no change notifications, so clearing and re-setting
                // ItemsSource makes the list read the new Source values.
                HotBookMenu_List.ItemsSource = null;
                HotBookMenu_List.ItemsSource = b1d.result;
                this.progressBar1.Opacity = 0;
                // Hides the progress bar and lets touches pass through it to the list.
                this.progressBar1.IsHitTestVisible = false;
                return;
            }
            // Requests the next cover. Its completion re-enters this handler, so there is only
            // ever one request in flight.
            Uri u11 = new Uri("http://a.cdn123.net/img/b/" + b1d.result[n1].thumb);
            WebClient w = new WebClient();

            WebHeaderCollection w1 = new WebHeaderCollection();
            w1[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";

            w.Headers = w1;

            w.OpenReadAsync(u11);

            w.OpenReadCompleted += new OpenReadCompletedEventHandler(wb_cover_OpenReadCompleted);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Back from the detail page Loaded fires again: the loaded pages and the scroll handler
            // stay, and only the selection is cleared so that the same book can be chosen again.
            if (b1d != null)
            {
                HotBookMenu_List.SelectedIndex = -1;
                return;
            }
            // Hides the vertical scrollbar and subscribes to its ValueChanged events, which drive
            // the paging.
            WaitingListStates();

            wb_Hot = new WebClient();

            wcollction = new WebHeaderCollection();
            wcollction[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";


            wb_Hot.Headers = wcollction;

            wb_Hot.DownloadStringCompleted += new DownloadStringCompletedEventHandler(Hot_DownloadStringCompleted);

            // The page size of 25 matches the 25-cover limit in wb_cover_OpenReadCompleted.
            wb_Hot.DownloadStringAsync(new Uri("http://api.shupeng.com/hotbook?p=1&psize=25"));
        }

        /// <summary>
        /// Runs on every change of the list's vertical scrollbar and requests the next page when
        /// the scroll position nears the end.
        /// </summary>
        private void verticalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            ScrollBar scroll = (ScrollBar)sender;
            Object value1 = scroll.GetValue(RangeBase.ValueProperty);
            Object Maximum = scroll.GetValue(RangeBase.MaximumProperty);

            if (value1 != null && Maximum != null)
            {
                ScrollViewer scrollViewer = FindChildOfType<ScrollViewer>(HotBookMenu_List);
                // Shows the scrollbar again once the user scrolls; WaitingListStates hid it on
                // first load.
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                double value2 = (double)value1;
                double max = (double)Maximum;
                if (max < 0)
                    return;

                // Triggers within 10 units of the end. With a Maximum of 1200, a value of 1191
                // starts a request but 1189 does not.
                if (value2 >= max - 10)
                {
                    // A page or its covers are still loading.
                    if (close == 1)
                        return;
                    close = 1;
                    wb_Hot = new WebClient();

                    wcollction = new WebHeaderCollection();
                    wcollction[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";


                    wb_Hot.Headers = wcollction;

                    // A failed or empty reply leaves iPage incremented and close at 1, so no
                    // further page is requested.
                    wb_Hot.DownloadStringAsync(new Uri("http://api.shupeng.com/hotbook?p=" + ++iPage + "&psize=25"));
                    wb_Hot.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wb_Hot_DownloadStringCompleted);
                }
            }

        }

        /// <summary>
        /// The incoming page is held here until all of its covers are loaded, and only then
        /// appended to b1d.
        /// </summary>
        Hotbook_mapping b1d1;
        private void wb_Hot_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A page that fails to arrive ends paging as an empty one does: close stays 1.
            if (e.Error != null)
                return;
            Hotbook_mapping hb1d = (Hotbook_mapping)JsonConvert.DeserializeObject(e.Result, typeof(Hotbook_mapping));

            b1d1 = hb1d;
            // An empty page returns with close still 1, which ends paging for good.
            if (hb1d.result.Count == 0)
                return;

            // n1 was reset to 0 by the chain that finished before this page was requested.
            Uri u1 = new Uri("http://a.cdn123.net/img/b/" + hb1d.result[n1].thumb);
            WebClient w = new WebClient();

            WebHeaderCollection w1 = new WebHeaderCollection();
            w1[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";

            w.Headers = w1;

            w.OpenReadAsync(u1);

            w.OpenReadCompleted += new OpenReadCompletedEventHandler(wb_cover_OpenReadCompleted_next);
        }

        private void wb_cover_OpenReadCompleted_next(object sender, OpenReadCompletedEventArgs e)
        {

            // Same one-request-at-a-time chain as wb_cover_OpenReadCompleted, but over b1d1 with
            // no 25-item limit.
            this.b1d1.result[n1++].Source = e.Error == null ? PictureDecoder.DecodeJpeg(e.Result) : null;

            // Ends when every cover on the page has been handled; with 25 books, after the 25th
            // response.
            if (n1 == b1d1.result.Count)
            {
                foreach (HotBook_information val in b1d1.result)
                {
                    // Adding to the ObservableCollection updates the bound list directly; covers
                    // are already set, so no rebind is needed.
                    b1d.result.Add(val);
                }
                n1 = 0;
                // Reopens paging for the next scroll to the end.
                close = 0;
                b1d1 = null;
                return;
            }
            {
                Uri u11 = new Uri("http://a.cdn123.net/img/b/" + b1d1.result[n1].thumb);
                WebClient w = new WebClient();

                WebHeaderCollection w1 = new WebHeaderCollection();
                w1[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";

                w.Headers = w1;

                w.OpenReadAsync(u11);

                w.OpenReadCompleted += new OpenReadCompletedEventHandler(wb_cover_OpenReadCompleted_next);
            }

        }



        /// <summary>
        /// Collects the scrollbars in the list's visual tree, hides the vertical one, and
        /// subscribes every non-horizontal scrollbar to verticalScrollBar_ValueChanged.
        /// </summary>
        private void WaitingListStates()
        {
            List<ScrollBar> ll = GetVisualChildCollection<ScrollBar>(HotBookMenu_List);

            ScrollViewer scrollViewer = FindChildOfType<ScrollViewer>(HotBookMenu_List);
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            foreach (ScrollBar scroll in ll)
            {
                if (scroll.Orientation != Orientation.Horizontal)
                {
                    scroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(verticalScrollBar_ValueChanged);
                    continue;


                }
            }




        }
        /// <summary>
        /// Breadth-first search that returns the first T nearest the root. Within one level it
        /// checks children last to first. Returns null if there is no match.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
        /// <summary>
        /// Depth-first collection of every T below parent. It does not descend into a matched
        /// element, so a T nested inside another T is not collected.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : UIElement
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, visualCollection);
            return visualCollection;
        }

        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : UIElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }

        /// <summary>
        /// 1 while a page or its covers are loading, 0 when a new page may start; it begins at 0.
        /// </summary>
        int close;
        private void HotBookMenu_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            ListBox l1 = sender as ListBox;
            // Loaded sets the index to -1 when returning to this page, which raises this event
            // again with no book chosen.
            if (l1.SelectedIndex == -1)
                return;
            // A new object is made for each pick; the detail page reads its id and wr.
            App.bookdetail = new BookDetail_pageInformation_Page();
            // The list is bound to b1d.result, so the selected index points at the same book in
            // it.
            App.bookdetail.id = b1d.result[l1.SelectedIndex].bookid;
            App.bookdetail.wr= b1d.result[l1.SelectedIndex].Source;
            this.NavigationService.Navigate(new Uri("/BookFr/BF_detailednessPage.xaml", UriKind.Relative));
        }

    }
}
