/*
 * Home page of the reader: it lists the locally stored books, draws the reading history as a grid
 * of tiles, and offers opening, deleting and pinning books to the Start screen. The constructor
 * first checks a stored "Usings" record, which a once-a-day update request fills in, and can stop
 * there behind a popup. Otherwise it sends that request and builds the book list from the
 * "ALLBOOKNAMEREGIN" setting. The history is rebuilt on every Loaded from App.LReadhiy. Every page
 * action reads and writes IsolatedStorageSettings and passes the chosen book to the reader pages
 * through App.sBookName.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using HtmlAgilityPack;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Microsoft.Phone.Net.NetworkInformation;
using System.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Info;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Microsoft.Phone.Controls.LocalizedResources;
using Microsoft.Phone;
using System.Windows.Resources;
namespace text2
{
    public partial class first : PhoneApplicationPage
    {
    public IsolatedStorageFileStream is4;
        /// <summary>
        /// Shared application settings. The keys used here are "Usings", "newestTime",
        /// "ALLBOOKNAMEREGIN", "READHISTORY_ALLBOOKNAME", "SettingALLBook", "shadowOrnone",
        /// "lCalog" plus a book name, and each book name alone, which holds that book's reading
        /// progress.
        /// </summary>
        private IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
        private int n1 =0;
        /// <summary>
        /// The history tile last pressed. The mouse handlers set it, and the tap and context-menu
        /// handlers read it to learn which book they act on.
        /// </summary>
        private HubTile h1=null; 
       List<SaveSchedult> listHitle = new List<SaveSchedult>();
       /// <summary>
       /// In-memory copy of the stored book list. It keeps the same order as lo and the list box,
       /// so a list index also indexes this list.
       /// </summary>
       List<TimeAndData> lT1 = new List<TimeAndData>();
       /// <summary>
       /// Set before going to the sync page, so that the next Loaded rebuilds the book list.
       /// </summary>
       private bool UpdateLocation;

        /// <summary>
        /// Store kept open for the page's lifetime, used to delete book and cover files and to read
        /// the history's covers.
        /// </summary>
        public IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication();

        /// <summary>
        /// Only set when the forced-update popup is shown; the back-key handler checks whether it
        /// is open.
        /// </summary>
        private Popup popup;
        private set_Text Set_Text;
        private string fact;
        private SettingStates setS;
        /// <summary>
        /// Display rows built from lT1 and bound to the book list box.
        /// </summary>
        private ObservableCollection<LocationBookList> lo;
        public first()
        {
            // Must run before the named XAML elements below are touched.
            InitializeComponent();
            
            // Gives the book list items the system tilt feedback when pressed.
            LocationBooklistBox1.SetValue(Microsoft.Phone.Controls.TiltEffect.IsTiltEnabledProperty, true);
            //设置系统Tiltle Effect点击的效果
            BackKeyPress += first_BackKeyPress;
            // A stored record with a nonzero isForce puts the page behind a BK_Latter popup. It
            // also returns early, so neither the update check nor the book list runs.
            if (setting.Contains("Usings"))
            {
                Usings u1 = (Usings)setting["Usings"];
                if (u1.isForce != 0)//版本强制 体验设置
                {
                    popup = new Popup();
                    BK_Latter bk_Later = new BK_Latter();
                    popup.Child = bk_Later;
                    bk_Later.changel();
                    popup.IsOpen = true;
                    return;
                }
            }
            // Update check first, then the local list; the history is filled later by LoadStates.
            Initial();
            UpdateLocationList();
        }

        /// <summary>
        /// Runs the update check at most once per calendar day. Today is stored as month/day
        /// without padding, for example March 5 gives "3/5", and a matching stored value returns at
        /// once. The new date is written before any request is sent, so a request that fails is not
        /// tried again that day.
        /// </summary>
        private void Initial()
        {
            DateTime dt = DateTime.Now;
          
            long nowMonth = dt.Month;
            long d = dt.Day;
            if (setting.Contains("newestTime"))
            {
                string timeStr = (string)setting["newestTime"];
                if (timeStr == nowMonth + "/" + d)
                {
                    return;
                }
                else
                {
                    setting["newestTime"] = nowMonth + "/" + d;
                }
            }
            else
            {
                setting["newestTime"] = nowMonth + "/" + d;
            }
            // With no network the date is still recorded, so no check happens until the next day.
            if (DeviceNetworkInformation.IsNetworkAvailable)
            {
                
                 // DeviceUniqueId comes back as a byte array and is sent as Base64 text, together
                 // with the device model name.
                 object Id;
                byte[] deviceUniqueId = null;
                if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out Id))
                {
                    deviceUniqueId = (byte[])Id;
                }
                string deviceId = Convert.ToBase64String(deviceUniqueId);
                string deviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString();//手机型号
                WebClient wb = new WebClient();
                // 每次版本更新去查看有没有更新的服务器是否强制用户更新
                wb.DownloadStringCompleted += wb1_DownloadStringCompleted;
                // The query carries the device id and model; the version, cell id and position
                // fields are fixed values.
                string path = "http://s.update-service.example/active/checkupdate.php?idtype=3&from=1&aid=" + deviceId + "&ver=1.0&model=[winphone]" + deviceName + "&cellid=0&latlon=0,0,0";
                wb.DownloadStringAsync(new Uri(path));
            }         
        }

        void wb2_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            
        }
        /// <summary>
        /// Turns the update server's JSON reply into a Usings record (isForce, versionCode), which
        /// the constructor reads on the next launch. Reading e.Result throws when the download
        /// failed. That failure, or a reply that does not parse, is swallowed, and any earlier
        /// record stays in place.
        /// </summary>
        void wb1_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
         try
            {
                string  res = e.Result;  //获得返回来的之
                object jsob = JsonConvert.DeserializeObject(res, typeof(JsonBack));
                JsonBack jk = (JsonBack)jsob;
                  Usings us2 = new Usings();
                us2.isForce = jk.data.isForce;
                us2.versionCode = jk.data.versionCode;
                setting["Usings"] = us2;
            }
         catch
         { 
         }
         
        }


        // 现在时间线程
        private void timeNow()
        { 
            
        
        }
        // 抢占系统
        private void Subordination()
        {
           // Takes the first active tile; First throws if the collection is empty.
           ShellTile t1= ShellTile.ActiveTiles.First();
            
        
        }
      
        /// <summary>
        /// Blocks all touch input to the page and disables each icon button of the application bar,
        /// if the page has one.
        /// </summary>
        private void CoerceExit()
        {
            this.IsHitTestVisible = false;
            if (this.ApplicationBar != null)
            {
                foreach (ApplicationBarIconButton button in this.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>())
                {
                    button.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// While the forced-update popup is open, back is not cancelled and no dialog is shown, so
        /// the back press goes ahead. Otherwise an OK/Cancel dialog asks whether to quit, and only
        /// Cancel keeps the app open.
        /// </summary>
        void first_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {

           // 阻止后退事件 当异步结束继续调用 这个事件
            if (popup != null && popup.IsOpen)
                return;


            MessageBoxResult m1 = MessageBox.Show("要退出Selrotec？", "提示", MessageBoxButton.OKCancel);
       if( m1==MessageBoxResult.Cancel )
       {
           e.Cancel = true;
       }
       
        }
       
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Loaded handler. Clearing the selection lets the same book be chosen again on return,
        /// because SelectionChanged only fires on a change. The -1 it causes is ignored by
        /// Location_SelectionChanged.
        /// </summary>
        private void LoadStates(object sender, RoutedEventArgs e)
        {
            LocationBooklistBox1.SelectedIndex = -1;
            // The flag is cleared first, so the list is rebuilt only once after each visit to the
            // sync page.
            if (UpdateLocation)
            {
                UpdateLocation = false;
                UpdateLocationList();
            }
            // The thread does no work itself: UpdateHisy posts its whole body back to the UI
            // thread through the Dispatcher.
            Thread s1 = new Thread(UpdateHisy);
            s1.IsBackground = true;
            s1.Start();

        }

        /// <summary>
        /// Redraws the reading history from App.LReadhiy. The list's first book fills the fixed
        /// FirstHIS tile, and every later book gets a new HubTile laid out in two columns. Any
        /// exception inside shows one error message box, and the panel stays as drawn so far.
        /// </summary>
        private void UpdateHisy()
        {
            Dispatcher.BeginInvoke(() =>
            {
                try
                { 
                // Clearing also removes FirstHIS, which is put back below when the history has a
                // first entry. With an empty history the panel stays empty.
                ReadHistory.Children.Clear();
                // 阅读历史样式
                if (setting.Contains("READHISTORY_ALLBOOKNAME"))
                {
                    // The stored history is loaded only while the in-memory list is empty, so
                    // removals made in App.LReadhiy are kept across redraws.
                    if (App.LReadhiy.Count == 0)
                    {
                        App.LReadhiy = (List<string>)setting["READHISTORY_ALLBOOKNAME"];
                       
                    }
                    if (App.LReadhiy.Count != 0)
                    {
                        // n is the left margin of the next tile (10 for the left column, 200 for
                        // the right) and m is its top margin, starting at 210 below the FirstHIS
                        // area.
                        int n = 10;
                        int m = 210;
                        for (int i = 0; i < App.LReadhiy.Count; i++)
                        {
                            if (App.LReadhiy[i] == null)
                            {}
                            else
                            {
                                SaveSchedult save = new SaveSchedult();

                                // Books with no stored progress record are skipped, so they take
                                // no grid slot.
                                if (setting.Contains(App.LReadhiy[i]))
                                {
                                    save = (SaveSchedult)setting[App.LReadhiy[i]];

                                    string Bookname = App.LReadhiy[i];
                                    // IndexOf returns the first match, so only the list's first
                                    // name gets the FirstHIS slot.
                                    int aa = App.LReadhiy.IndexOf(App.LReadhiy[i]);
                                    if (aa == 0)//推送历史记录
                                    {

                                        this.ReadHistory.Children.Insert(0, this.FirstHIS);
                                        FirstHIS.Opacity = 1;
                                        FirstHIS.IsHitTestVisible = true;
                                        BookName.Text = Bookname;
                                        per.Text = save.SSchedule;

                                        // Cleared first, so a .txt book, or an .epub without a
                                        // readable cover, shows the tile's own background. An epub
                                        // cover is read from the book name plus "cover.jpg".
                                        bg_his_img.Source = null;//清除的 让其他的东西显示
                                        if (Path.GetExtension(App.LReadhiy[i]) == ".epub") // 图片还原
                                        {
                                            try
                                            {
                                                using (Stream fs = i1.OpenFile(App.LReadhiy[i] + "cover.jpg", FileMode.Open, FileAccess.Read))
                                                    {
                                                        bg_his_img.Source = PictureDecoder.DecodeJpeg(fs);
                                                    }

                                            }
                                            catch
                                            {
                                                bg_his_img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg1.png", UriKind.Relative));

                                            }


                                        }
                                    }
                                    else
                                    {

                                        // This local h1 hides the h1 field; the field is set only
                                        // when the user presses the tile.
                                        HubTile h1 = new HubTile();
                                        h1.MouseLeftButtonDown += new MouseButtonEventHandler(HisToryReader_MouseLeftButtonDown);
                                        h1.MouseLeftButtonUp += new MouseButtonEventHandler(h1_MouseLeftButtonUp);
                                        h1.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(h1_Tap);
                                        h1.Title = Bookname;
                                        h1.FontSize = 14;
                                        h1.Message = save.SSchedule;
                                        h1.HorizontalAlignment = HorizontalAlignment.Left;
                                        h1.VerticalAlignment = VerticalAlignment.Top;
                                        Image img = new Image();
                                        img.Width = 127;
                                        img.Height = 127;
                                        // Title text that is drawn into the tile image. It is set
                                        // to null whenever a real cover loads, so the cover shows
                                        // without text over it.
                                        TextBlock SladeLeft_01 = new TextBlock() { Text = h1.Title, TextWrapping = TextWrapping.Wrap, TextTrimming = TextTrimming.WordEllipsis, FontSize = 20, Foreground = new SolidColorBrush(Colors.Gray), Height = 80, Width = 90 };
                                        img.Stretch = Stretch.UniformToFill;
                                        h1.Background = FirstHIS.Background;
                                        Thickness t = new Thickness();

                                        t.Left = n;//坐标
                                        t.Top = m;
                                        h1.Margin = t;

                                        this.ReadHistory.Children.Add(h1);

                                        // Right-column case. Its default is black text on
                                        // FirstHIS's background with book_bg2, and it then wraps
                                        // to the next row. For example, the 2nd and 3rd history
                                        // entries go to (10,210) and (200,210), and the 4th starts
                                        // the row at (10,420).
                                        if (n == 200)
                                        {
                                            h1.Foreground = new SolidColorBrush(Colors.Black);
                                            h1.Background = FirstHIS.Background;
                                            if (Path.GetExtension(App.LReadhiy[i]) == ".epub") // 图片还原
                                            {
                                                try
                                                {
                                                    using (Stream fs = i1.OpenFile(App.LReadhiy[i] + "cover.jpg", FileMode.Open, FileAccess.Read))
                                                    {
                                                        img.Source = PictureDecoder.DecodeJpeg(fs);
                                                        SladeLeft_01.Text = null;
                                                    } 
                                                }
                                                catch
                                                {
                                                    img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg2.png", UriKind.Relative));
                                                }

                                            }
                                            else
                                            {
                                                img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg2.png", UriKind.Relative));
                                            }
                                            img.Stretch = Stretch.UniformToFill;
                                            // Renders the Image into a bitmap, then paints the
                                            // title over it 34 px right and 20 px down, and uses
                                            // the result as the tile picture.
                                            WriteableBitmap bitmap = new WriteableBitmap(img, null);
                                            bitmap.Render(SladeLeft_01, new TranslateTransform() { X = 34, Y = 20 });
                                            bitmap.Invalidate();
                                            h1.Source = bitmap;

                                            // Rows whose top is an even multiple of 210 after the
                                            // first (420, 840, ...) swap the colours of both
                                            // columns. Row 210 is left column white/book_bg1 and
                                            // right column black/book_bg2, row 420 the other way
                                            // round, so the grid forms a checkerboard.
                                            if (m > 210 && m / 210 % 2 == 0)
                                            {
                                                h1.Background = whites.Foreground;
                                                h1.Foreground = new SolidColorBrush(Colors.White);


                                                if (Path.GetExtension(App.LReadhiy[i]) == ".epub") // 图片还原
                                                {
                                                    try
                                                    {
                                                        using (Stream fs = i1.OpenFile(App.LReadhiy[i] + "cover.jpg", FileMode.Open, FileAccess.Read))
                                                        {
                                                            img.Source = PictureDecoder.DecodeJpeg(fs);
                                                            SladeLeft_01.Text = null;
                                                        } 
                                                    }
                                                    catch
                                                    {
                                                        img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg1.png", UriKind.Relative));

                                                    }
                                                }
                                                else
                                                {
                                                    img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg1.png", UriKind.Relative));
                                                }
                                                img.Stretch = Stretch.UniformToFill;
                                                bitmap = new WriteableBitmap(img, null);
                                                SladeLeft_01.Foreground = new SolidColorBrush(Colors.White);
                                                bitmap.Render(SladeLeft_01, new TranslateTransform() { X = 34, Y = 20 });
                                                bitmap.Invalidate();
                                                h1.Source = bitmap;
                                            }
                                            // Moves down one row and back to the left column for
                                            // the next tile.
                                            m += 210;
                                            n = 10;
                                        }
                                        else
                                        {
                                            // Left-column case, defaulting to white text on
                                            // whites.Foreground with book_bg1.
                                            h1.Foreground = new SolidColorBrush(Colors.White);
                                            h1.Background = whites.Foreground;
                                            if (Path.GetExtension(App.LReadhiy[i]) == ".epub") // 图片还原
                                            {
                                                try
                                                {
                                                    using (Stream fs = i1.OpenFile(App.LReadhiy[i] + "cover.jpg", FileMode.Open, FileAccess.Read))
                                                    {
                                                        img.Source = PictureDecoder.DecodeJpeg(fs);
                                                        SladeLeft_01.Text = null;
                                                    } 

                                                }
                                                catch
                                                {
                                                    img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg1.png", UriKind.Relative));

                                                }
                                            }
                                            else
                                            {
                                                img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg1.png", UriKind.Relative));
                                            }
                                            img.Stretch = Stretch.UniformToFill;
                                            WriteableBitmap bitmap = new WriteableBitmap(img, null);
                                            SladeLeft_01.Foreground = new SolidColorBrush(Colors.White);
                                            bitmap.Render(SladeLeft_01, new TranslateTransform() { X = 34, Y = 20 });
                                            bitmap.Invalidate();
                                            h1.Source = bitmap;
                                            // Same even-row test as above, which turns the left
                                            // tile to the right column's default look.
                                            if (m > 210 && m / 210 % 2 == 0)
                                            {
                                                h1.Background = FirstHIS.Background;
                                                h1.Foreground = new SolidColorBrush(Colors.Black);

                                                if (Path.GetExtension(App.LReadhiy[i]) == ".epub") // 图片还原
                                                {
                                                    try
                                                    {
                                                        using (Stream fs = i1.OpenFile(App.LReadhiy[i] + "cover.jpg", FileMode.Open, FileAccess.Read))
                                                        {
                                                            img.Source = PictureDecoder.DecodeJpeg(fs);
                                                            SladeLeft_01.Text = null;
                                                        } 
                                                    }
                                                    catch
                                                    {
                                                        img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg2.png", UriKind.Relative));

                                                    }
                                                }
                                                else
                                                {
                                                    img.Source = new BitmapImage(new Uri("/text2;component/StaticImage/book_bg2.png", UriKind.Relative));
                                                }
                                                img.Stretch = Stretch.UniformToFill;
                                                bitmap = new WriteableBitmap(img, null);
                                                SladeLeft_01.Foreground = new SolidColorBrush(Colors.Gray);
                                                bitmap.Render(SladeLeft_01, new TranslateTransform() { X = 34, Y = 20 });
                                                bitmap.Invalidate();
                                                h1.Source = bitmap;
                                            }
                                            // The next tile goes in the right column of the same
                                            // row.
                                            n = 200;
                                        }


                                        // Each generated tile gets a context menu: delete from
                                        // history, or pin to Start. Both handlers find the book
                                        // through the h1 field.
                                        MenuItem item = new MenuItem();
                                        item.Header = "删除";
                                        item.Click += this.item_Click;
                                        MenuItem item1 = new MenuItem();
                                        item1.Header = "开始界面";
                                        item1.Click += Set_Begin;
                                        Separator separator = new Separator();
                                        ContextMenu contextMenu = new ContextMenu();
                                        contextMenu.HorizontalAlignment = HorizontalAlignment.Left;
                                        contextMenu.Background = contextMenu1.Background;
                                        // The menu copies contextMenu1's background at half
                                        // opacity and ends up with a 5 px red border, because the
                                        // second BorderBrush assignment replaces the first.
                                        contextMenu.Opacity = 0.5;
                                        contextMenu.BorderBrush = contextMenu1.Background;
                                        contextMenu.IsFadeEnabled = true;
                                        contextMenu.IsZoomEnabled = false;
                                        contextMenu.VerticalAlignment = VerticalAlignment.Top;
                                        contextMenu.BorderBrush = new SolidColorBrush(Colors.Red);
                                        contextMenu.BorderThickness = new Thickness(5);
                                        contextMenu.Items.Add(item);
                                        contextMenu.Items.Add(separator);
                                        contextMenu.Items.Add(item1);
                                        ContextMenuService.SetContextMenu(h1, contextMenu);
                                    }
                                }

                            }
                        }
                    }
                   
                }
                }
                catch
                {
                    MessageBox.Show("多线程冲突错误");
                }
                
            });

        }

        /// <summary>
        /// Pins the pressed history tile's book to Start. The tile's deep link carries
        /// BookName_Start=name and opens the EPUB page for ".epub" and the text page otherwise. Any
        /// exception, such as one from creating a tile whose link is already pinned, shows the same
        /// "already created" toast.
        /// </summary>
        private void Set_Begin(object sender, RoutedEventArgs e)
        {
            try
            {
                string Bookname = this.h1.Title;
                StandardTileData m_standardTileData = new StandardTileData
                {
                    Title = h1.Title,

                    BackgroundImage = new Uri("StaticImage/icon_book.png", UriKind.Relative),

                };
                Uri ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                if (Path.GetExtension(h1.Title) == ".epub")
                {
                  ui = new Uri("/Epuber.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                else if (Path.GetExtension(h1.Title) == ".txt")
                {
                 ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                ShellTile.Create(ui, m_standardTileData);
            }
            catch
            {
                var myPrompt = new ToastPrompt
                {
                    Title = "提示",
                    Message = "这本书籍已经创建在开始界面创建过了  呵呵 所以不能在创建了啊",
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Colors.Black),

                };
                myPrompt.Show();
            }

        }

        private void delayloaded()
        {
            Dispatcher.BeginInvoke(() =>
            {
            });
        }

        /// <summary>
        /// Builds the display rows for the stored books. lT1 is read from settings only while
        /// empty, so later calls build from the list in memory. lo is always recreated and rebound,
        /// and rows are added in lT1 order.
        /// </summary>
        private void UpdateLocationList()
        {
            if (setting.Contains("ALLBOOKNAMEREGIN"))
            {
                lo = new ObservableCollection<LocationBookList>();
                if (lT1.Count == 0)
                {
                    lT1 = (List<TimeAndData>)setting["ALLBOOKNAMEREGIN"];
                }
                  
                    foreach (var i in lT1)
                    {
                        TimeAndData timedata = new TimeAndData();
                        string texgLatter = "";
                        BitmapImage b2 = new BitmapImage();
                        String name = "";
                        String name2 = "";

                        // For "abc.epub" LastIndexOf gives 3, so the type text is "epub" and the
                        // name is "abc". The cover is loaded from PicPath; if that fails, the
                        // unknown cover is used and Name1 gets the name.
                        if (i.BookType_Epub)
                        {
                          
                                int m1=i.sBookName.LastIndexOf(".epub");
                                if (m1 != -1)
                                {
                                    texgLatter = i.sBookName.Substring(m1 + 1);
                                    name = i.sBookName.Substring(0, m1);
                                }
                                // This local store hides the i1 field and is disposed after each
                                // book.
                                using (IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication())
                                {
                                    try
                                    {
                                        using (Stream fs1 = i1.OpenFile(i.PicPath, FileMode.Open, FileAccess.Read))
                                        {
                                                b2.SetSource(fs1);
                                        }
                                        }
                                    catch
                                    {
                                        b2 = new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
                                        name2 = name;
                                    }
                                }
                            
                        }
                        else
                        {
                            // A .txt book always gets the unknown cover, and Name1 is always set.
                            // A name with neither extension keeps an empty name, empty type and an
                            // unset image.
                            int m2=i.sBookName.LastIndexOf(".txt");
                                if (m2 != -1)
                            {
                                texgLatter =i.sBookName.Substring(m2+1);
                                b2 =new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
                                name = i.sBookName.Substring(0, m2);
                                name2 = name;
                            }
                        }


                        LocationBookList Locatl = new LocationBookList() { Name = name, Time = "[" + (i.Time) + "]", Size = "[" + (i.Size) + "]", Name1 = (name2) };//决定编号显示方式
                        Locatl.sType = texgLatter;
                        Locatl.Source = b2;
                        lo.Add(Locatl);
                    }
                    LocationBooklistBox1.ItemsSource = lo;
                }
            }
        
      
        /// <summary>
        /// Depth-first search of the visual tree below obj. It returns the first element of type T
        /// whose Name equals name, or the first T at all when name is null or empty. Each child is
        /// tested before its own children, and null means nothing matched.
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj, string name)
        where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    if (((T)child).Name == name | string.IsNullOrEmpty(name))
                    {
                        return (T)child;
                    }
                }

                grandChild = GetChildObject<T>(child, name);
                if (grandChild != null)
                    return grandChild;
            }
            return null;
        }


        /// <summary>
        /// Context-menu delete for a generated history tile. It removes the first matching name
        /// from the in-memory history and redraws; the settings are not written here.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            string bookname = h1.Title;
            int a1 = App.LReadhiy.IndexOf(bookname);
            if (a1 != -1)
            {
                App.LReadhiy.RemoveAt(a1);
            }
            UpdateHisy();
        }


        /// <summary>
        /// Dims the tile as feedback, hands its title to the reader through App.sBookName, and
        /// picks the reader page by file extension.
        /// </summary>
        private void h1_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            h1.Opacity = 0.5;
            App.sBookName = h1.Title;

            if (Path.GetExtension(h1.Title) == ".epub")
            {
                NavigationService.Navigate(new Uri("/Epuber.xaml", UriKind.Relative));
            }
            else
            {
                NavigationService.Navigate(new Uri("/TxtReader.xaml", UriKind.Relative));
            }
        }
        /// <summary>
        /// Records which tile is being pressed, so that Tap and the context-menu handlers can read
        /// it from the h1 field.
        /// </summary>
        private void HisToryReader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            h1 = sender as HubTile;
        }
        private void h1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            h1 = sender as HubTile;
        }


        /// <summary>
        /// Deletes a book from the local list through its context menu. The menu item's DataContext
        /// is the row object, and its container gives the row index; -1 means no container was
        /// found, and nothing is done.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {

            ListBoxItem lbi = LocationBooklistBox1.ItemContainerGenerator.ContainerFromItem(((sender as MenuItem).DataContext)) as ListBoxItem;
            int index = LocationBooklistBox1.ItemContainerGenerator.IndexFromContainer(lbi);
            if (index < 0)
            {
                return;
            }
            // Sets App.sBookName, which delete_File_Thread reads later to clean up the history,
            // tiles and the book file.
            App.sBookName = lT1[index].sBookName;
            // 删除时间还有内存区域的存储
            if (setting.Contains(App.sBookName))
            {
                setting.Remove(App.sBookName);
            }
            int count = lT1.Count;
            string picPath = lT1[index].PicPath;
            // A cover file may be missing, as the list code allows for.
            if (picPath!=null && i1.FileExists(picPath))
            {
                i1.DeleteFile(picPath);
            }
            // Removes the first entry with this name from lT1 and the row at the same index from
            // lo; the two lists stay parallel.
            for (int i = 0; i < count; i++)
            {
                if (lT1[i].sBookName == App.sBookName)
                {
                    lT1.Remove(lT1[i]);
                    count = LocationBooklistBox1.Items.Count;
                    lo.RemoveAt(i);
                    break;
                }
            }
            Thread delete_File= new Thread(delete_File_Thread);
            delete_File.IsBackground = true;
            // The updated list is handed to the thread, which posts the rest of the deletion back
            // to the UI thread.
            delete_File.Start(lT1);
        }

        /// <summary>
        /// Runs on the UI thread. It saves the shortened book list, removes the book from the
        /// history and saves that, redraws the history, drops the book's "lCalog" setting, removes
        /// a pinned tile whose link contains BookName_Start=name, and finally deletes the book
        /// file.
        /// </summary>
        private void delete_File_Thread(object  lT1)//线程删除
        {
            Dispatcher.BeginInvoke(() =>
            {
                setting["ALLBOOKNAMEREGIN"] = (List<TimeAndData>)lT1;
                setting.Save();
                    string bookname = App.sBookName;
                    int a1 = App.LReadhiy.IndexOf(bookname);
                    if (a1 != -1)
                    {
                        App.LReadhiy.RemoveAt(a1);
                    }
                    setting["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
                    UpdateHisy();
                    if (setting.Contains("lCalog" + App.sBookName))
                    { setting.Remove("lCalog" + App.sBookName); }
                    ShellTile t1;
                    try
                    {
                        // An exception during the tile search counts as no tile found, so deletion
                        // carries on.
                        t1 = ShellTile.ActiveTiles.FirstOrDefault(n => n.NavigationUri.ToString().Contains(("BookName_Start=" + App.sBookName)));
                    }
                    catch
                    {
                        t1 = null;
                    }
                    if (t1 != null)
                    {
                        t1.Delete();
                    }
                    // The book file is stored under the bare book name.
                    i1.DeleteFile(App.sBookName);//删除文件
            });
    
        }

        /// <summary>
        /// 书籍选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Location_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index also indexes lT1, because lo is built from lT1 in the same order.
            ListBox lb = (sender as ListBox);

            // This local hides the n1 field.
            int n1 = lb.SelectedIndex;
            if (n1 == -1)
                {
                    return;
                }
          
            // The reader pages learn which book to open from App.sBookName, so it is set before
            // navigating.
            App.sBookName = lT1[n1].sBookName;
           if(lT1[n1].BookType_Epub)
                {
                    NavigationService.Navigate(new Uri("/Epuber.xaml", UriKind.Relative));
            }
            else
                {
                    NavigationService.Navigate(new Uri("/TxtReader.xaml", UriKind.Relative));
                }
            
        }

        private void IPconect_click(object sender, RoutedEventArgs e)
        {
              // Makes LoadStates rebuild the book list when this page is shown again.
              UpdateLocation = true;
              NavigationService.Navigate(new Uri("/SelroTecSync.xaml", UriKind.Relative));
        }

       
        /// <summary>
        /// Opens the book shown in the first history slot, using the same extension rule as the
        /// tile tap.
        /// </summary>
        private void Histoy_one_click(object sender, System.Windows.Input.GestureEventArgs e)
        {
            App.sBookName = BookName.Text;
           
            if (Path.GetExtension(BookName.Text) == ".epub")
            {
              
                    NavigationService.Navigate(new Uri("/Epuber.xaml", UriKind.Relative));
            
            }
            else
            {
              
                    NavigationService.Navigate(new Uri("/TxtReader.xaml", UriKind.Relative));
              
            }
            

        }

        /// <summary>
        /// Removes the first history slot's book from the in-memory history and redraws, so the
        /// next entry moves into that slot.
        /// </summary>
        private void Delete_Hisy_First(object sender, RoutedEventArgs e)
        {

            string bookname =BookName.Text;
            int a1 = App.LReadhiy.IndexOf(bookname);
            if (a1 != -1)
            {
                App.LReadhiy.RemoveAt(a1);
            }

            UpdateHisy();
          
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {

            AboutPrompt about_Text = new AboutPrompt();
            about_Text.Title = "关于";
            about_Text.Body = " Selrotec是一款在手机上运行的阅读软件。使\n用Selrotec，您可以直接阅读拷贝在手机里的\n文章。" + "\n  此版本为公测版本 。谢谢您的使用。\n  有许多不如意的地方 如果您觉得不好的地方请\n到群里面给出您的建议 我们尽快改正.\n ,群号码--100000000";
            about_Text.VersionNumber = "公测版   1.0";//版本信息
            about_Text.Opacity=0.67;
            about_Text.Show();
        }

        private void imageButton1_Click(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Picker index 1 is reset to 0. Indexes 2 and 3 turn ReadStyle off in the stored
        /// "SettingALLBook" and set "shadowOrnone" to false or true. When no stored settings exist,
        /// the new object stays only in the setS field. The settings are saved for every index.
        /// </summary>
        private void lister_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lis1 = sender as ListPicker;
            int n = lis1.SelectedIndex;
            if (n == 1)
            {
                lis1.SelectedIndex=0;
            }
            if (n == 2)
            {
                if (setting.Contains("SettingALLBook"))
                {
                    setS = (SettingStates)setting["SettingALLBook"];
                    setS.ReadStyle = false;
                    setting["SettingALLBook"] = setS;
                }
                else
                {
                     setS = new SettingStates();
                        setS.ReadStyle = false;
                        setS.BK_Path = null;
                }
                setting["shadowOrnone"] = false;
            }
            else if (n == 3)
            {
                if (setting.Contains("SettingALLBook"))
                {
                    setS = (SettingStates)setting["SettingALLBook"];
                    setS.ReadStyle = false;
                    setting["SettingALLBook"] = setS;
                }
                else
                {
                      setS = new SettingStates();
                        setS.ReadStyle = false;
                    setS.BK_Path = null;
                }
                setting["shadowOrnone"] = true;
            }
            setting.Save();
        }

        private void text2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Pins the first history slot's book to Start, using the same link and toast rules as
        /// Set_Begin.
        /// </summary>
        private void Start_Interface(object sender, RoutedEventArgs e)
        {
            try
            {
                string Bookname = this.BookName.Text;
                StandardTileData m_standardTileData = new StandardTileData
                {
                    Title = Bookname,

                    BackgroundImage = new Uri("StaticImage/icon_book.png", UriKind.Relative),

                };
                Uri ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                if (Path.GetExtension(Bookname) == ".epub")
                {
                    ui = new Uri("/Epuber.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                else if (Path.GetExtension(Bookname) == ".txt")
                {
                    ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                ShellTile.Create(ui, m_standardTileData);
            }
            catch
            {
                var myPrompt = new ToastPrompt
                {
                    Title = "提示",
                    Message = "这本书籍已经创建在开始界面创建过了  呵呵 所以不能在创建了啊",
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Colors.Black),

                };
                myPrompt.Show();
            }
    
        }

        /// <summary>
        /// Pins a local-list book to Start. The book is found by row index as in Delete_Click, and
        /// the reader page is chosen by the stored BookType_Epub flag, not by the extension.
        /// </summary>
        private void List_Start_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = LocationBooklistBox1.ItemContainerGenerator.ContainerFromItem(((sender as MenuItem).DataContext)) as ListBoxItem;
            int index = LocationBooklistBox1.ItemContainerGenerator.IndexFromContainer(lbi);
            if (index < 0)
            {
                return;
            }
      
            try
            {
                string Bookname = lT1[index].sBookName;
                StandardTileData m_standardTileData = new StandardTileData
                {
                    Title = lT1[index].sBookName,

                    BackgroundImage = new Uri("StaticImage/icon_book.png", UriKind.Relative),

                };
                Uri ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                if (lT1[index].BookType_Epub)
                {
                    ui = new Uri("/Epuber.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                else if (!lT1[index].BookType_Epub)
                {
                    ui = new Uri("/TxtReader.xaml?BookName_Start=" + Bookname, UriKind.Relative);
                }
                ShellTile.Create(ui, m_standardTileData);
            }
            catch
            {
                var myPrompt = new ToastPrompt
                {
                    Title = "提示",
                    Message = "这本书籍已经创建在开始界面创建过了  呵呵 所以不能在创建了啊",
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Colors.Black),

                };
                myPrompt.Show();
            }
    
        }

        /// <summary>
        /// Sets the sync button text back to white; the mouse handlers below turn it black while
        /// pressed.
        /// </summary>
        private void Button_lost(object sender, RoutedEventArgs e)
        {
            ipconect.Foreground = new SolidColorBrush(Colors.White);
        }

        private void ipconect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ipconect.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void ipconect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ipconect.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void Bookfri_Click(object sender, RoutedEventArgs e)
        {
            // Opens the friends/book menu page.
            NavigationService.Navigate(new Uri("/BookfridMenu.xaml", UriKind.Relative));
        }
    }
}
