/*
 * Shows an EPUB from isolated storage one chapter at a time as fixed pages of text lines, with
 * each chapter's pictures shown before its text. CheckFile walks the zip entries: with no name it
 * fills the chapter list from the NCX, and with a chapter name it collects the body text into s1
 * and decodes the pictures that img elements name. LastPage then cuts s1 into display lines that
 * fit the panel width. Page_Next and Page_Last draw a picture or nlineCount lines into panel one
 * or two and move the shared counters Ipageflg (chapter), iCoverflg (pictures shown) and i (next
 * line), crossing into neighbouring chapters at either end. The Last_ snapshot of the page on
 * screen is what gets saved on leaving, stored in bookmarks and redrawn after a font or
 * line-height change. The Loaded handler bgin must run before any tap: it builds the settings
 * popup, restores the look settings and saved place, and loads the catalog and chapter.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using System.Windows.Documents;
using System.Windows.Resources;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows.Media;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Xml.Linq;
using System.Xml;
using HtmlAgilityPack;
using Coding4Fun.Phone.Controls;
using System.Windows.Threading;
using System.Windows.Input;

namespace text2
{
    public partial class Epuber : PhoneApplicationPage
    {
        /// <summary>
        /// Size of the byte chunk ReadFileSize hands out: 3000 at start and after a line-height
        /// change, raised to 20000 once LastPage has cut a whole text.
        /// </summary>
        long LEventReadFileSize = 3000;
        /// <summary>
        /// Display lines of the current chapter as cut by LastPage; each entry fills one TextBlock,
        /// and an empty string stands for a blank line.
        /// </summary>
        private List<string> lstring = new List<string>();
        /// <summary>
        /// Width of one "你" at the current font size, measured in TextBlock_Show; LastPage adds it
        /// for every character it does not measure one by one.
        /// </summary>
        private double ChineseWidth;
        private long offsetLittle;
        /// <summary>
        /// Text of the last Schedule call, such as "37.50%"; set_font parses it back into a line
        /// index and bookmarks store it.
        /// </summary>
        private string DSchedule;//显示进度
        private long DPagestartOffset = -1;
        private long EveryTimeReadPotion_End;
        /// <summary>
        /// Panel the next page is drawn into: 1 for one, 2 for two. stackpanel2 sets 1 and
        /// stackpanel1 sets 2 before each turn, and the value also picks the page-turn storyboard.
        /// </summary>
        private int iWhichPage = 1;
        /// <summary>
        /// Shared by BK_Latter and the book menu; the back key closes it before anything else.
        /// </summary>
        private Popup popup = new Popup();
        /// <summary>
        /// Read from the "shadowOrnone" setting in bgin; when true the _new page-turn storyboards
        /// are played.
        /// </summary>
        bool bReadStyle;//阅读风格
         string strT;//时间
        /// <summary>
        /// Clock timer made by Event_Setting, stopped there before a new one is made and again on
        /// the back key.
        /// </summary>
        DispatcherTimer dt;
        /// <summary>
        /// Look settings shared by all books, stored under "SettingALLBook"; a FontSize or lineH of
        /// 0 means the value was never set.
        /// </summary>
        SettingStates setS = new SettingStates();//该页面的状态
        /// <summary>
        /// LastPage reads it to count the bytes of each character.
        /// </summary>
        static EEncoding E1;//获取文件的编码格式
        private double FontSize = 25;//字体大小，默认为25
        /// <summary>
        /// Off-screen TextBlock used for measuring: one "你" in TextBlock_Show and single narrow
        /// characters in LastPage.
        /// </summary>
        TextBlock t1 = new TextBlock();
        double LineHeight;//行高
        /// <summary>
        /// Index in lstring of the next line to draw; after Page_Next it is one past the last line
        /// shown, and a back turn first subtracts nlineCount from it.
        /// </summary>
        int i;//读取的行数
        /// <summary>
        /// Also the index of the next picture for Page_Next; Page_Last keeps it at least 1 after
        /// showing the first picture.
        /// </summary>
        int iCoverflg;//覆盖图片的个数
        /// <summary>
        /// Lines per page from TextBlock_Show; each panel holds this many TextBlocks, plus a
        /// picture at index 0 while one is shown.
        /// </summary>
        int nlineCount;
        /// <summary>
        /// Body text of the current chapter as collected by CheckFile, before LastPage cuts it;
        /// set_font keeps it and cuts it again at the new size.
        /// </summary>
        string s1;
        Encoding ECurr;
        public IsolatedStorageFileStream is4;
        /// <summary>
        /// Store opened when the page is built; CheckFile opens its own store in a local of the
        /// same name.
        /// </summary>
        public IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication();
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;//实现app互动
        /// <summary>
        /// Saved under the book's file name: the snapshot place from AutoSaveBookStates and the
        /// bookmark list Ep_List.
        /// </summary>
        SaveSchedult currSt = new SaveSchedult();//保存进度结构体
        Setting set;
        BookMarker BMer;
        /// <summary>
        /// Index into lCalog of the chapter loaded now.
        /// </summary>
        int Ipageflg;//储存页面的编号
        List<EpubSign> lSign = new List<EpubSign>();
        //储存目录结构体
        List<Epubcatalog> lCalog = new List<Epubcatalog>();
        //储存图片
        List<WriteableBitmap> lPicPath = new List<WriteableBitmap>();
        /// <summary>
        /// Transform of the picture on screen; panning and pinching change it, and NextOrLastPage
        /// resets it before each turn.
        /// </summary>
        CompositeTransform comitemporary;
        ProgressIndicator _progressIndicator;
        Thread thread;
        /// <summary>
        /// Snapshot of the page on screen (pictures counted, chapter, first line), as described at
        /// NextOrLastPage.
        /// </summary>
        int Last_iCoverflg, Last_Ipageflg, Last_i;
        Point po;
        /// <summary>
        /// Finger distance and scales taken when a pinch began; Touch_FrameReported scales relative
        /// to them.
        /// </summary>
        double initialSize;
        double initialSizeX, initialSizeY;
        /// <summary>
        /// Keeps the screen from locking while reading, hides the application bar until the
        /// settings menu shows it, and enables only flick gestures for one_two_Completed to read.
        /// </summary>
        public Epuber()
        {
            InitializeComponent();
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            ApplicationBar.IsVisible = false;
            TouchPanel.EnabledGestures = GestureType.Flick;
        }

        void  BK_Waiter()
        {
            popup.Child = new BK_Latter();
            popup.IsOpen = true;
        }

        /// <summary>
        /// The clock is refreshed every 60,000 ms. "hh" is a 12-hour clock with no AM or PM.
        /// Each load starts a new clock, so the one of an earlier load is stopped first.
        /// </summary>
        private void Event_Setting()
        {
            Timerg.Text = strT = System.DateTime.Now.ToString("hh:mm");
            if (dt != null)
            {
                dt.Stop();
            }
            dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 0, 0, 1000 * 60);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            // A new Setting control and popup are built on every load, and its events call this
            // page's handlers. PopSetting must exist before the tap handlers run, since they read
            // PopSetting.IsOpen.
            PopSetting = new Popup();
             set = new Setting();
             set.Ep = true;
            PopSetting.Child = set;
            set.ScheduleOne += ScheduleEvent;
            set.u1 += UnderlineEvent;
            set.f1 += FontColor;
            set.line_h += LineHeightEvery;
            set.bk += Background_Image;
            set.font += set_font;//设置字体
            set.go += set_go;
            set.menu_reader += Epop_menu_reader;
            set.lig_t += set_lig_t;
        }

        /// <summary>
        /// Lights the page through the canvas opacity and keeps the value for AutoSaveBookStates to
        /// store.
        /// </summary>
        void  set_lig_t(double li)
        {
            this.canvas1.Opacity = li;
            setS.Dlight = li;
        }

        void dt_Tick(object sender, EventArgs e)
        {
            Timerg.Text = strT = System.DateTime.Now.ToString("hh:mm");
        }

        /// <summary>
        /// Closes the settings popup when the Setting control asks.
        /// </summary>
        void  set_go()
        {
            PopSetting.IsOpen = false;
        }

        /// <summary>
        /// Applies the stored underline and colour to freshly built TextBlocks. A default Color
        /// prints as "#00000000", so an unset colour is skipped and the lines stay white as
        /// TextBlock_Show made them.
        /// </summary>
        private void SettingStatesUnderLineAndColor()
        {
            if (setS.Underline)
            {
                UnderlineEvent(true);
            }
            if (setS.FontColor.ToString() != "#00000000")
            {
                FontColor(setS.FontColor);
            }
        }

        /// <summary>
        /// Loaded handler that opens the book. The order matters: look settings first, then
        /// TextBlock_Show so nlineCount exists, then the saved place, the catalog and finally the
        /// chapter.
        /// </summary>
        private void bgin(object sender, RoutedEventArgs e)
        {
            // With a "Usings" setting whose isForce is not 0 and no book name, only the BK_Latter
            // notice is shown and nothing else is set up, not even PopSetting.
            if (settings.Contains("Usings"))
            {
                if (App.sBookName == null)
                {
                    Usings us = (Usings)settings["Usings"];
                    if (us.isForce != 0)
                    {
                        popup = new Popup();
                        BK_Latter b = new BK_Latter();
                        popup.Child = b;
                        b.changel();
                        popup.IsOpen = true;
                        return;
                    }
                }
            }
            if (settings.Contains("shadowOrnone"))
            {
                bReadStyle = (bool)settings["shadowOrnone"];
            }
            // A missing BookName_Start key throws and is ignored, so the book name of an earlier
            // visit is kept.
            try
            {
                App.sBookName = NavigationContext.QueryString["BookName_Start"];
            }
            catch
            {
            }

            Event_Setting();
            if (settings.Contains("SettingALLBook"))
            {
                this.setS = (SettingStates)settings["SettingALLBook"];
                canvas1.Opacity = this.setS.Dlight;
                // Zero in FontSize or lineH means never set, so the defaults stay.
                if (this.setS.FontSize != 0)
                {
                    FontSize = setS.FontSize;
                }
                if (this.setS.lineH != 0)
                {
                    LineHeight = this.setS.lineH;
                }
                // Night mode puts the sun icon on the fourth application bar button, the bg5
                // background and grey text.
                if (setS.Moonmode == true)
                {
                    ApplicationBarIconButton ss = (ApplicationBarIconButton)this.ApplicationBar.Buttons[3];
                    ss.IconUri = new Uri("StaticImage/setting_sun.png", UriKind.Relative);
                    ss.Text = "切换到日间模式";
                    string pp1 = "Bk_Image/";
                    BitmapImage sp1 = new BitmapImage(new Uri(pp1 + "bg5.png", UriKind.Relative));
                    this.BackImage.Source = sp1;
                    this.FontColor(Color.FromArgb(255, 102, 102, 102));
                }
                else if (setS.BK_Path != null)
                {
                    string pp = "Bk_Image/";
                    BitmapImage sp = new BitmapImage(new Uri(pp + setS.BK_Path + ".png", UriKind.Relative));

                    if (setS.BK_Path == "b1")
                    {
                        setS.FontColor = Color.FromArgb(255, 0, 51, 51);
                    }
                    if (setS.BK_Path == "bg1")
                    {
                        setS.FontColor = Color.FromArgb(255, 153, 51, 102);
                    }
                    if (setS.BK_Path == "bg3")
                    {
                        setS.FontColor = Color.FromArgb(255, 153, 204, 255);
                    }
                    if (setS.BK_Path == "bg4")
                    {
                        setS.FontColor = Colors.Black;
                    }
                    if (setS.BK_Path == "bg5")
                    {
                        setS.FontColor = Color.FromArgb(255, 102, 102, 102);
                    }
                    if (setS.BK_Path == "bg6")
                    {
                        setS.FontColor = Color.FromArgb(255, 253, 244, 219);
                    }
                    if (setS.BK_Path == "bg7")
                    {
                        setS.FontColor = Colors.White;
                    }
                    this.BackImage.Source = sp;
                }
            }
            TextBlock_Show();
            // The saved place goes into both the live counters and the snapshot, so leaving at
            // once saves the same place.
            if (settings.Contains(App.sBookName))
            {
                currSt = (SaveSchedult)settings[App.sBookName];
                iCoverflg = currSt.iCoverflg;
                Ipageflg = currSt.Ipageflg;
                i = currSt.i;
                Last_iCoverflg = currSt.iCoverflg;
                Last_Ipageflg = currSt.Ipageflg;
                Last_i = currSt.i;
            }

            // The catalog is cached per book under "lCalog" plus the name; without it, CheckFile
            // with no name reads the NCX. A book with no catalog entries shows nothing.
            if (settings.Contains("lCalog" + App.sBookName))
            {
                lCalog = (List<Epubcatalog>)settings["lCalog" + App.sBookName];
            }
            else
            {
               
                CheckFile();
            }
            if (this.lCalog.Count == 0)
            {
                return;
            }
            // Loaded runs again when the page is shown again, e.g. back from EpubReader: the
            // chapter read on the earlier visit goes first.
            s1 = null;
            lstring.Clear();
            lPicPath.Clear();
             // Page_Next draws from the restored i and iCoverflg, or from the chapter start when
             // nothing was saved.
             CheckFile(lCalog[Ipageflg].Path);
            Page_Next();
            ScheAllPer();
        }

        /// <summary>
        /// Empties the text of every line but keeps the TextBlocks. It walks two over the index
        /// range of one, so both panels are expected to hold the same count.
        /// </summary>
        private void ClearPageText()
        {
            for (int i = 0; i < one.Children.Count; i++)
            {
                TextBlock tb = one.Children[i] as TextBlock;
                tb.Text = null;
                tb = two.Children[i] as TextBlock;
                tb.Text = null;
            }
        }
         //书页向左滑   
        private void stackpanel1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // While the settings popup is open a tap only starts its Goout storyboard and brings
            // back the settings button; the page does not turn.
            if (PopSetting.IsOpen == true)
            {
                this.set.Goout.Begin();
                ApplicationBar.IsVisible = false;
                settingmenu.Opacity = 1;
                return;
            }
            // stackpanel1 draws into panel two. The position is taken relative to the page root
            // for the 240 split in NextOrLastPage.
            iWhichPage = 2;
            System.Windows.Point p = e.GetPosition(null);
            NextOrLastPage(p);
        }
        //书页向右滑  
        private void stackpanel2(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (PopSetting.IsOpen == true)
            {
                this.set.Goout.Begin();
                ApplicationBar.IsVisible = false;
                settingmenu.Opacity = 1;
                return;
            }
            iWhichPage = 1;
            System.Windows.Point p = e.GetPosition(null);
            NextOrLastPage(p);
        }
        /// <summary>
        /// Taps right of x = 240 turn forward and taps left of it turn back. A tap exactly at 240
        /// does nothing. The Last_ fields are a snapshot from which Page_Next draws the page shown:
        /// taken before a forward turn, of the page Page_Last draws on a back turn, and of the first
        /// page of a chapter that Page_Next opens; a turn that is refused leaves them.
        /// AutoSaveBookStates, bookmarks and the font and line height changes restore from that
        /// snapshot, not from the live counters.
        /// </summary>
        private void NextOrLastPage(Point p1)
        {
            // A picture left zoomed or panned is reset before it is replaced.
            if (comitemporary != null)
            {
                comitemporary.TranslateX = 0;
                comitemporary.TranslateY = 0;
                comitemporary.ScaleX = 1;
                comitemporary.ScaleY = 1;
            }

            if (p1.X > 240)
            {
                // Forward stops on the last chapter once all its lines are past.
                if (lCalog.Count - 1 == Ipageflg && i >= lstring.Count)
                {
                    return;
                }
                Last_iCoverflg = iCoverflg;
                Last_Ipageflg = Ipageflg;
                Last_i = i;
                Page_Next();
                // iWhichPage picks which panel's storyboard runs, and bReadStyle picks the _new
                // set.
                if (iWhichPage == 1)
                {
                    if (bReadStyle)
                    {
                        two_nt_new.Begin();
                    }
                    else
                    {
                        two_nt.Begin();
                    }
                }
                else if (iWhichPage == 2)
                {
                    if (bReadStyle)
                    {
                        one_nt_new.Begin();
                    }
                    else
                    {
                        one_nt.Begin();
                    }
                }
            }
            else if (p1.X < 240)
            {
                if (lPicPath.Count == 0 && i == nlineCount && Ipageflg == 0)
                {
                    return;
                }
                // It also stops on the first chapter's first picture, where iCoverflg is 1 and no
                // text line has been passed.
                if (Ipageflg == 0 && iCoverflg == 1 && i <= 0)
                {
                    return;
                }
                i -= nlineCount;
                Page_Last();
                if (iWhichPage == 1)
                {
                    if (bReadStyle)
                    {
                        two_last_new.Begin();
                    }
                    else
                    {
                        two_lt.Begin();
                    }
                }
                else if (iWhichPage == 2)
                {
                    if (bReadStyle)
                    {
                        one_last_new.Begin();
                    }
                    else
                    {
                        one_lt.Begin();
                    }
                }
            }
        }
        /// <summary>
        /// Draws the page that ends just before line i, or the previous picture, or moves to the
        /// previous chapter's end. Slots are filled from the bottom up with lines i-1, i-2 and so
        /// on.
        /// </summary>
        private void Page_Last()
        {
            SystemTray.IsVisible = false;
            if ((i == 0 && lPicPath.Count == 0) || (i < 0 && lPicPath.Count != 0 && iCoverflg == 1))
            {
                lstring.Clear();
                s1 = null;
                iCoverflg = 0;
                lPicPath.Clear();
                bar_power();
                CheckFile(lCalog[--Ipageflg].Path);
                i = lstring.Count;
                iCoverflg = lPicPath.Count();
                Page_Last();
                ScheAllPer();
                return;
            }
            // A picture on this panel sits at index 0 on top of the nlineCount TextBlocks;
            // removing the first extra children leaves only the lines.
            if (iWhichPage == 1)
            {
                if (nlineCount < one.Children.Count)
                {
                    int t = one.Children.Count - nlineCount;
                    if (t > 0)
                    {
                        for (int j = t; j - 1 >= 0; j--)
                        {
                            one.Children.RemoveAt(j - 1);
                        }
                    }
                }
            }
            else if (iWhichPage == 2)
            {
                if (nlineCount < two.Children.Count)
                {
                    int t = two.Children.Count - nlineCount;
                    if (t > 0)
                    {
                        for (int j = t; j - 1 >= 0; j--)
                        {
                            two.Children.RemoveAt(j - 1);
                        }
                    }
                }
            }
            // With pictures and no text line before i, the previous picture is shown instead of
            // text.
            if ((lPicPath.Count != 0) && (i <= 0) && (iCoverflg != 0))
            {

                --iCoverflg;
                // The snapshot names this picture, so Page_Next draws it again.
                Last_iCoverflg = iCoverflg;
                Last_Ipageflg = Ipageflg;
                Last_i = 0;
                Image img = new Image();
                img.Width = one.Width;
                img.Height = one.Height;
                img.Stretch = Stretch.Fill;
                Thickness tk = new Thickness(0, 0, 0, 0);
                img.Margin = tk;
                img.Source = lPicPath[iCoverflg];
                comitemporary = new CompositeTransform();
                Point point = new System.Windows.Point(.5, .5);
                img.RenderTransform = comitemporary;
                img.RenderTransformOrigin = point;
                img.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(i1_ManipulationDelta);
                // Touch is static and the back key removes the handler once, so it is added once.
                Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
                Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
                // Once picture 0 is drawn the counter is raised to 1, so it still reads as one
                // picture shown: a further back turn then meets the chapter-change test above or
                // the refusal in NextOrLastPage on the first chapter. The snapshot was taken
                // before this, so it still names picture 0.
                if (iCoverflg == 0)
                {
                    iCoverflg = 1;
                }
                if (iWhichPage == 2)
                {
                    two.Children.Insert(0, img);
                }
                else if (iWhichPage == 1)
                {
                    one.Children.Insert(0, img);
                }
                return;
            }
            // Slot nlineCount-1 gets line i-1 and slot 0 gets the page's first line, whose
            // position becomes DSchedule.
            int iLine = i - 1;
            for (var j = nlineCount - 1; j >= 0; j--)
            {
                if (j == 0)
                {
                    DSchedule = Schedule(iLine);
                }

                if (iWhichPage == 2)
                {
                    TextBlock t3 = two.Children[j] as TextBlock;
                    t3.Text = lstring[iLine];
                }
                else if (iWhichPage == 1)
                {
                    TextBlock t3 = one.Children[j] as TextBlock;
                    t3.Text = lstring[iLine];
                }
                if (iLine == 0 && j > 0)
                {
                    DSchedule = Schedule(iLine);
                    i = nlineCount;
                    for (int s = j - 1; s >= 0; s--)
                    {
                        if (iWhichPage == 1)
                        {
                            TextBlock F1 = one.Children[s] as TextBlock;
                            F1.Text = null;
                        }
                        else if (iWhichPage == 2)
                        {
                            TextBlock F1 = two.Children[s] as TextBlock;
                            F1.Text = null;
                        }
                    }
                    break;
                }
                iLine--;
            }
            // The snapshot names this page by its first line, so Page_Next draws it again.
            Last_iCoverflg = iCoverflg;
            Last_Ipageflg = Ipageflg;
            Last_i = i - nlineCount;
        }
        /// <summary>
        /// Shows the chapter number, count and title, such as "3/12(title)" for index 2 of 12
        /// chapters.
        /// </summary>
        private void ScheAllPer()
        {
            Curretitle.Text = ((Ipageflg + 1).ToString()) + "/" + lCalog.Count + "(" + lCalog[Ipageflg].Everycatalog + ")";
        }
        private string Schedule(int LstringPosition = 0)
        {
            return (SChed_text.Text = ((double)LstringPosition / lstring.Count * 100).ToString("0.00") + "%");
        }

        /// <summary>
        /// Loads a chapter on the calling thread, draws its page from the current counters and
        /// closes the loading popup; the object parameter carries the chapter path.
        /// </summary>
        void Next_unZip(object o1)
        {
            CheckFile((string)o1);
            Page_Next();
            PopLoading.IsOpen = false;
        }

        /// <summary>
        /// The same load for going back, queued on the dispatcher: it counts all lines and pictures
        /// as passed so that Page_Last draws the chapter's last page.
        /// </summary>
        void Last_unZip(object o1)
        {
            Dispatcher.BeginInvoke(() =>
            {
                CheckFile((string)o1);
                i = lstring.Count;
                iCoverflg = lPicPath.Count();
                Page_Last();
                PopLoading.IsOpen = false;
            });
        }
        /// <summary>
        /// Draws the page that starts at line i, or the next picture while any remain, or moves on
        /// to the next chapter. All of a chapter's pictures come before its first text page.
        /// </summary>
        private void Page_Next()
        {
            SystemTray.IsVisible = false;
            int i1 = 0;
            // With pictures loaded, the panel is first trimmed back to its TextBlocks, dropping a
            // picture left at index 0 by the previous page.
            if (lPicPath.Count != 0)
            {
                int count1 = one.Children.Count;
                if (iWhichPage == 2 && nlineCount != two.Children.Count)
                {
                    int scount = two.Children.Count - nlineCount;
                    for (int i2 = 0; i2 < scount; i2++)
                    {
                        two.Children.RemoveAt(i2);
                    }
                }
                if (iWhichPage == 1 && nlineCount != one.Children.Count)
                {
                    int scount = one.Children.Count - nlineCount;
                    for (int i2 = 0; i2 < scount; i2++)
                    {
                        one.Children.RemoveAt(i2);
                    }
                }
                // iCoverflg counts pictures shown; while it is below the picture count the next
                // picture is drawn over the lines and counted.
                if (iCoverflg < lPicPath.Count)
                {
                    Image img = new Image();
                    img.HorizontalAlignment = HorizontalAlignment.Center;
                    img.VerticalAlignment = VerticalAlignment.Center;
                    img.Width = one.Width;
                    img.Height = one.Height;
                    img.Stretch = Stretch.Fill;
                    Thickness tk = new Thickness(0, 0, 0, 0);
                    img.Margin = tk;
                    img.Source = lPicPath[iCoverflg];
                    comitemporary = new CompositeTransform();
                    Point point = new System.Windows.Point(.5, .5);
                    img.RenderTransform = comitemporary;
                    img.RenderTransformOrigin = point;
                    img.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(i1_ManipulationDelta);
                    // Touch is static and the back key removes the handler once, so it is added once.
                    Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
                    Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
                    if (iWhichPage == 2)
                    {
                        two.Children.Insert(0, img);
                    }
                    else if (iWhichPage == 1)
                    {
                        one.Children.Insert(0, img);
                    }
                    // The pictures come before the chapter's text, so the place shown is its start;
                    // a font change starts from it.
                    DSchedule = Schedule(0);
                    ++iCoverflg;
                    return;
                }
            }
            // At the end of the chapter, or for a chapter with no text once all its pictures are
            // shown, the state is cleared and the next chapter is loaded. Next_unZip then calls
            // Page_Next again to draw its first page, and the snapshot names that page. On the last
            // chapter nothing more is drawn and the state is kept, so a back turn still finds its
            // lines.
            if (i >= lstring.Count || (lstring.Count == 0 && iCoverflg == lPicPath.Count))
            {
                if (Ipageflg + 1 >= lCalog.Count)
                {
                    SystemTray.IsVisible = false;
                    return;
                }
                i = 0;
                s1 = null;
                lstring.Clear(); lPicPath.Clear();
                iCoverflg = 0;
                bar_power();
                 Next_unZip(lCalog[++Ipageflg].Path);
                Last_iCoverflg = 0;
                Last_Ipageflg = Ipageflg;
                Last_i = 0;
                ScheAllPer();
                return;
            }
            else if (i < 0)
            {
                i = 0;
            }
            // Each slot gets line i and i then advances; a negative i has been set to 0 first. The
            // panel is trimmed to nlineCount children inside the loop, so a picture still at index
            // 0 from a back turn is gone before slot 0 is written.
            for (; i1 < nlineCount; i1++)
            {
                if (iWhichPage == 2)
                {
                    if (nlineCount != two.Children.Count)
                    {
                        int count = two.Children.Count - nlineCount;
                        for (int i2 = 0; i2 < count; i2++)
                        {
                            two.Children.RemoveAt(i2);
                        }
                    }
                }
                if (iWhichPage == 1)
                {
                    if (nlineCount != one.Children.Count)
                    {
                        int count = one.Children.Count - nlineCount;
                        for (int i2 = 0; i2 < count; i2++)
                        {
                            one.Children.RemoveAt(i2);
                        }
                    }
                }
                if (iWhichPage == 2)
                {
                    TextBlock t3 = two.Children[i1] as TextBlock;
                    t3.Text = lstring[i];
                }
                else if (iWhichPage == 1)
                {
                    TextBlock t3 = one.Children[i1] as TextBlock;
                    t3.Text = lstring[i];
                }

                if (i1 == 0)
                {
                    DSchedule = Schedule(i);
                }
                if (lstring.Count - 1 == i)
                {
                    if (i1 < (nlineCount - 1))
                    {
                        for (int s = i1 + 1; s < nlineCount; s++)
                        {
                            if (iWhichPage == 1)
                            {
                                TextBlock F1 = one.Children[s] as TextBlock;
                                F1.Text = null;
                            }
                            else if (iWhichPage == 2)
                            {
                                TextBlock F1 = two.Children[s] as TextBlock;
                                F1.Text = null;
                            }
                        }
                        i += (-i1) + nlineCount;
                        DSchedule = Schedule(lstring.Count);
                        break;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Puts a new indeterminate loading indicator in the system tray; Page_Next and Page_Last
        /// hide the tray again when they start drawing.
        /// </summary>
        private void bar_power()
        {
            //系统状态栏显示进度
            _progressIndicator = new ProgressIndicator();
            SystemTray.IsVisible = true;
            SystemTray.ProgressIndicator = _progressIndicator;
            _progressIndicator.Text = "加载中...";
            _progressIndicator.IsIndeterminate = true;
            _progressIndicator.IsVisible = true;
        }

        /// <summary>
        /// Pans the picture by the finger's movement plus 2 pixels in its direction on each axis: a
        /// move of 5 becomes 7 and -5 becomes -7. A move of 0 takes the else branch and shifts by
        /// -2.
        /// </summary>
        private void i1_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (e.DeltaManipulation.Translation.X > 0)
                comitemporary.TranslateX += e.DeltaManipulation.Translation.X + 2;
            else
                comitemporary.TranslateX += e.DeltaManipulation.Translation.X - 2;
            if (e.DeltaManipulation.Translation.Y > 0)
                comitemporary.TranslateY += e.DeltaManipulation.Translation.Y + 2;
            else
                comitemporary.TranslateY += e.DeltaManipulation.Translation.Y - 2;
        }

        /// <summary>
        /// Pinch zoom on the picture, fed by the static Touch frame event, so touches anywhere on
        /// the page count. When either of the first two points goes down, the distance and scale
        /// are taken; later frames scale by current distance over that start. Fingers 100 apart at
        /// scale 1 moving to 150 give 1.5.
        /// </summary>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Any exception in a frame is swallowed by the empty catch and that frame is skipped.
            try
            {
                if (e.GetTouchPoints(LayoutRoot).Count() > 1)
                {
                    if (e.GetTouchPoints(LayoutRoot)[0].Action == TouchAction.Down || e.GetTouchPoints(LayoutRoot)[1].Action == TouchAction.Down)
                    {
                        initialSize = CalLength(e.GetTouchPoints(LayoutRoot)[0].Position, e.GetTouchPoints(LayoutRoot)[1].Position);
                        initialSizeX = comitemporary.ScaleX;
                        initialSizeY = comitemporary.ScaleY;
                    }
                    // initialSize stays 0 until a pinch starts, which keeps the division from
                    // running on 0.
                    if (initialSize > 0)
                    {
                        comitemporary.ScaleX = initialSizeX * CalLength(e.GetTouchPoints(LayoutRoot)[0].Position, e.GetTouchPoints(LayoutRoot)[1].Position) / initialSize;
                        comitemporary.ScaleY = initialSizeY * CalLength(e.GetTouchPoints(LayoutRoot)[0].Position, e.GetTouchPoints(LayoutRoot)[1].Position) / initialSize;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Straight-line distance between two points: (0,0) and (30,40) give 50.
        /// </summary>
        private double CalLength(Point point1, Point point2)
        {
            double x = Math.Abs(point2.X - point1.X);
            double y = Math.Abs(point2.Y - point1.Y);
            return Math.Sqrt(x * x + y * y);
        }

        private void TextBlock_Show()//确定每行字数和显示的行数
        {
            t1.FontSize = FontSize;
            t1.Text = "你";
            // The saved line height is used only when larger than the minimum FontSize * 1.2 + 10.
            // At size 25 the minimum is 40, so a saved 35 gives 40 and a saved 50 gives 50.
            if (LineHeight != 0 && LineHeight > (t1.FontSize + (t1.FontSize / 5) + 10))
            {
                t1.LineHeight = this.LineHeight;
            }
            else
            {
                t1.LineHeight = t1.FontSize + (t1.FontSize / 5) + 10;
            }
            ChineseWidth = t1.ActualWidth;
            nlineCount = (int)(one.Height / t1.ActualHeight);
            // Only one is emptied here; LineHeightEvery and set_font empty two before calling
            // this.
            one.Children.Clear();
            Brush b1 = new SolidColorBrush(Colors.White);
            for (int i = 0; i < nlineCount; i++)
            {
                TextBlock t = new TextBlock();
                TextBlock t2 = new TextBlock();
                t.FontSize = FontSize;
                t2.FontSize = FontSize;
                t.Foreground = b1;
                t2.Foreground = b1;
                FontFamily f3 = new FontFamily("DengXian");
                t.FontFamily = f3;
                t2.FontFamily = f3;
                // The 30 left margin matches the 30 LastPage takes off the line width.
                System.Windows.Thickness tk = new Thickness();
                tk.Left = 30;
                t.Margin = tk;
                t2.Margin = tk;
                t.LineHeight = t1.LineHeight;
                t2.LineHeight = t1.LineHeight;
                FontFamily f = new FontFamily("Font/SIMPLE_mao.TTF");
                t.FontFamily = f;
                t2.FontFamily = f;
                one.Children.Add(t);
                two.Children.Add(t2);
            }
            // New TextBlocks start white; the stored underline and colour are put back on them.
            SettingStatesUnderLineAndColor();
        }
        /// <summary>
        /// Picks the chunk that ends at EndPosition: up to LEventReadFileSize bytes, starting at
        /// Position. With 3000, an end of 10000 gives Position 7000 and 3000 bytes, and an end of
        /// 2000 gives Position 0 and 2000 bytes.
        /// </summary>
        private long ReadFileSize(long EndPosition, ref long Position)
        {

            if (EndPosition >= LEventReadFileSize)
            {
                Position = EndPosition - LEventReadFileSize;
                return LEventReadFileSize;
            }
            Position = 0;
            return EndPosition;
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Menu_Page.xaml", UriKind.Relative));
        }
        /// <summary>
        /// Jumps to a percentage of the chapter, for the settings and bookmark controls. Chapters
        /// with pictures refuse the jump.
        /// </summary>
        private void ScheduleEvent(double l1, int iFlg = 0)
        {
            PopBookMarker.IsOpen = false;
            if (lPicPath.Count != 0)
            {
                MessageBox.Show("包含图片，暂时无法跳转");
                return;
            }
            i = (int)((lstring.Count * (l1 / 100)));
            // As before a forward turn, the snapshot names the page about to be drawn.
            Last_iCoverflg = iCoverflg;
            Last_Ipageflg = Ipageflg;
            Last_i = i;
            Page_Next();
        }


        /// <summary>
        /// Resets the position and the lines but keeps s1, so LastPage can cut the same chapter
        /// text again.
        /// </summary>
        private void ClearPageFlag()
        {
            i = 0;
            lstring.Clear();
        }

        private void PhoneApplicationPage_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
        }

        /// <summary>
        /// Cuts s1 into display lines appended to lstring. Widths add up per character: characters
        /// below 127 and the characters 8220 and 8216 are measured one at a time in t1, all others
        /// count as ChineseWidth. A line ends at a newline or once the width reaches the panel
        /// width less the 30 margin.
        /// </summary>
        private void LastPage()
        {
            if (s1 == ""||s1==null)
            {
                return;
            }
            // Example: a panel 450 wide leaves 420; at a ChineseWidth of 25, 16 such characters
            // reach 400 and the 17th passes 420, so it moves to the next line.
            double dlineWidth = one.Width - 30;
            double fd = 0;
            int iNextEie = 0;
            long offset1 = 0;
            for (int s = 0; s < s1.Length; s++)
            {         
                if (s1[s] < 127 || s1[s] == 8220 || s1[s] == 8216)
                {
                    t1.Text = s1[s].ToString();
                    fd += t1.ActualWidth;
                }
                else
                {
                    fd += ChineseWidth;
                }
                    // offset1 keeps a running byte count in E1's encoding: 2 per character for the
                    // UTF-16 kinds, 1 or 3 for UTF-8 and 1 or 2 for GBK, split at 127.
                    if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                    {
                        offset1 += 2;
                    }
                if (E1 == EEncoding.Utf8)
                {
                    if (s1[s] < 127)
                    {
                        offset1 += 1;
                    }
                    else
                    {
                        offset1 += 3;
                    }
                }
                if (E1 == EEncoding.Gbk)
                {
                    if (s1[s] < 127)
                    {
                        offset1 += 1;
                    }
                    else
                    {
                        offset1 += 2;
                    }
                }
                // At the last character, the rest since iNextEie becomes the final line and the
                // chunk size is raised to 20000.
                if (s == s1.Length - 1)
                {
                    string s3 = s1.Substring(iNextEie, s - iNextEie + 1);
                    lstring.Add(s3);
                    if (EveryTimeReadPotion_End == offset1)
                    {
                        offsetLittle = offset1;
                    }
                    else
                    {
                        offsetLittle = EveryTimeReadPotion_End;
                    }//找到剩的部分
                    LEventReadFileSize = 20000;
                    break;
                }
                if (fd >= dlineWidth || s1[s] == '\n')
                {
                    string s2 = null;
                    // A newline within two characters after another newline makes an empty line.
                    // Otherwise the line runs from iNextEie to the newline, leaving out a carriage
                    // return just before it, and a carriage return just after it is stepped over
                    // for the next line's start.
                    if (s1[s] == '\n')
                    {
                        if (s > 2 && (s1[s - 1] == '\n' || s1[s - 2] == '\n'))
                        {
                            s2 = "";
                            if (s1[s - 1] != '\r' && s1[s + 1] != '\r')
                            {
                                iNextEie = s + 1;
                            }
                            else if (s1[(s - 1)] == '\r' && s1[s + 1] != '\r')
                            {
                                iNextEie = s + 1;
                            }
                            else if (s1[s + 1] == '\r')
                            {
                                iNextEie = s + 2;
                            }
                        }
                        else if (s > 0 && s1[s - 1] != '\r' && s1[s + 1] != '\r')
                        {
                            s2 = s1.Substring(iNextEie, s - iNextEie);
                            iNextEie = s + 1;
                        }
                        else if (s > 0 && s1[(s - 1)] == '\r')
                        {
                            s2 = s1.Substring(iNextEie, s - iNextEie - 1);
                            iNextEie = s + 1;
                        }
                        else if (s > 0 && s1[s + 1] == '\r')
                        {
                            s2 = s1.Substring(iNextEie, s - iNextEie);
                            iNextEie = s + 2;
                            s = s + 2;
                            if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                            {
                                offset1 += 4;
                            }
                            else if (E1 == EEncoding.Utf8)
                            {
                                if (s1[s] < 127)
                                {
                                    offset1 += 2;
                                }
                                else
                                {
                                    offset1 += 6;
                                }
                            }
                            if (E1 == EEncoding.Gbk)
                            {
                                if (s1[s] < 127)
                                {
                                    offset1 += 1;
                                }
                                else
                                {
                                    offset1 += 2;
                                }
                            }
                        }
                        else if (s == 0)
                        {
                            if (s1[s] == '\n')
                            {
                                s2 = "";
                                iNextEie = s + 1;
                            }
                        }
                    }
                    else
                    {
                        s2 = s1.Substring(iNextEie, s - iNextEie);
                        // When the width went past the limit rather than meeting it, the
                        // overflowing character is taken back: its bytes are subtracted, the next
                        // line starts at it, and --s makes the loop measure it again. Meeting the
                        // limit exactly keeps it on this line.
                        if (fd != dlineWidth)
                        {
                            if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                            {
                                offset1 -= 2;
                            }
                            else if (E1 == EEncoding.Utf8)
                            {
                                if (s1[s] < 127)
                                {
                                    offset1 -= 1;
                                }
                                else
                                {
                                    offset1 -= 3;
                                }
                            }
                            if (E1 == EEncoding.Gbk)
                            {
                                if (s1[s] < 127)
                                {
                                    offset1 -= 1;
                                }
                                else
                                {
                                    offset1 -= 2;
                                }
                            }
                            iNextEie = s;
                            --s;
                        }
                        else
                        {
                            s2 = s1.Substring(iNextEie, s - iNextEie + 1);
                            iNextEie = s + 1;
                        }
                    }
                    fd = 0;
                    lstring.Add(s2);
                }
            }
        }

        private void shiyan(object sender, System.Windows.Input.GestureEventArgs e)
        {
           
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Without a book name only the BK_Latter notice was shown, so there is nothing to save.
            if (App.sBookName == null)
            {
                return;
            }
            AutoSaveBookStates();//自动保存阅读状态
        }


        private void AutoSaveBookStates()//自动保存阅读状态
        {
            // The time the whole save takes is kept in App.ii.
            Stopwatch ss = new Stopwatch();
            ss.Start();
            currSt.Epubmode = true;
            currSt.iCoverflg = Last_iCoverflg;
            currSt.Ipageflg = Last_Ipageflg;
            currSt.i = Last_i;
            settings[App.sBookName] = currSt;
            settings.Save();
            // Reading history holds at most 5 names, newest first, without duplicates: [A,B,C,D,E]
            // reading C gives [C,A,B,D,E], and reading F gives [F,A,B,C,D].
            if (settings.Contains("READHISTORY_ALLBOOKNAME"))
            {
                App.LReadhiy = (List<string>)settings["READHISTORY_ALLBOOKNAME"];
            }
            int ii2 = App.LReadhiy.IndexOf(App.sBookName);
            if (ii2 != -1)
            {
                App.LReadhiy.RemoveAt(ii2);
            }
            App.LReadhiy.Insert(0, App.sBookName);
            if (App.LReadhiy.Count > 5)
            {
                App.LReadhiy.RemoveRange(5, App.LReadhiy.Count - 5);
            }
            settings["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
            // The catalog is stored once per book, so bgin can skip the NCX on later visits.
            if (!settings.Contains("lCalog" + App.sBookName))
            {
                settings["lCalog" + App.sBookName] = lCalog;
            }
            settings["SettingALLBook"] = setS;
            settings.Save();
            ss.Stop();
            App.ii = ss.ElapsedMilliseconds;
        }
        /// <summary>
        /// Moves start past the bytes of a character cut off at the head of a chunk read from
        /// Position, so decoding begins on a character boundary. For UTF-16, an odd Position is the
        /// second byte of a unit, so one byte is skipped.
        /// </summary>
        private void readFromPos(long Position, ref int start, EEncoding E1, byte[] by1)
        {
            switch (E1)
            {
                case EEncoding.Unicode:
                    if (Position % 2 != 0)
                    {
                        start += 1;
                    }
                    break;
                case EEncoding.BigUnicode:
                    if (Position % 2 != 0)
                    {
                        start += 1;
                    }
                    break;
                case EEncoding.Gbk:
                    // GBK: the bytes before the first byte below 127 are taken as two-byte pairs;
                    // if that byte's index is odd, the chunk began on a trail byte and one is
                    // skipped. [0xA1, 0x41] skips 1, [0xB0, 0xA1, 0x41] skips none.
                    for (int y = 0; y < by1.Length; y++)
                    {
                        if (by1[y] < 127)
                        {
                            if (y % 2 == 0)
                            {
                                break;
                            }
                            start += 1;
                            break;
                        }
                    }
                    break;
                case EEncoding.Utf8:
                    if (by1 != null)
                    {
                        // UTF-8: each leading byte from 0x80 to 0xBF (bit 0x40 clear) is a
                        // continuation byte and is skipped; a byte below 127 or with bit 0x40 set
                        // stops it. The bytes 8F A0 E4 skip 2.
                        for (int i = 0; i < by1.Length; i++)
                        {
                            int nChar = by1[i];

                            if (nChar < 127)
                            {
                                break;
                            }

                            if ((nChar & 0xBF) != nChar)
                            {
                                break;
                            }
                            start += 1;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        private void UnderlineEvent(bool b1)//下划线
        {
            setS.Underline = b1;
            // Switching the underline off clears it from the same lines.
            TextDecorationCollection decoration = b1 ? TextDecorations.Underline : null;
            // The loops start past any extra children, so a picture at index 0 is left alone: with
            // nlineCount 17 and 18 children they start at 1.
            for (int i = (two.Children.Count == nlineCount ? 0 : two.Children.Count - nlineCount); i < two.Children.Count; i++)
            {
                TextBlock t = two.Children[i] as TextBlock;
                t.TextDecorations = decoration;

            }
            for (int i = (one.Children.Count == nlineCount ? 0 : one.Children.Count - nlineCount); i < one.Children.Count; i++)
            {
                TextBlock t = one.Children[i] as TextBlock;
                t.TextDecorations = decoration;

            }
        }
        /// <summary>
        /// Colours the lines, progress, clock and title and keeps the colour in setS; the settings
        /// button is set back to black.
        /// </summary>
        private void FontColor(Color c1)//字体颜色
        {
            setS.FontColor = c1;
            TextBlock t;
            Brush bb = new SolidColorBrush(c1);
            for (int i = (two.Children.Count == nlineCount ? 0 : two.Children.Count - nlineCount); i < two.Children.Count; i++)
            {
                t = two.Children[i] as TextBlock;
                t.Foreground = bb;
            }
            for (int i = (one.Children.Count == nlineCount ? 0 : one.Children.Count - nlineCount); i < one.Children.Count; i++)
            {
                t = one.Children[i] as TextBlock;
                t.Foreground = bb;
            }
            SChed_text.Foreground = bb;
            Timerg.Foreground = bb;
            Curretitle.Foreground = bb;
            bb = new SolidColorBrush(Colors.Black);//恢复菜单的颜色
            settingmenu.Foreground = bb;
        }
        private void LineHeightEvery(double dLineHe)//设置行高
        {
            // Line height changes how many lines fit but not their width, so lstring is kept and
            // the page is only rebuilt with the new nlineCount and redrawn from the snapshot.
            LEventReadFileSize = 3000;
            setS.lineH = dLineHe;
            one.Children.Clear();
            two.Children.Clear();
            ClearPageText();
            iCoverflg = Last_iCoverflg;
            Ipageflg = Last_Ipageflg;
            i = Last_i;
            LineHeight = dLineHe;
            TextBlock_Show();
            Page_Next();
        }

        /// <summary>
        /// The Image's name is stored as the background name that bgin and moon_Click turn into
        /// Bk_Image/&lt;name&gt;.png, so each choice's name must match its file.
        /// </summary>
        private void Background_Image(Image i1)//背景
        {
            setS.BK_Path = i1.Name;
            this.BackImage.Source = i1.Source;
        }
        private void set_font(double ifont)
        {
            // DSchedule is set by the first drawn page; before that a font change is ignored.
            if (DSchedule == null)
            {
                return;
            }
            // Chapter and picture come from the snapshot; the line is found again from the
            // percentage, since a new size cuts the text into a different number of lines.
            iCoverflg = Last_iCoverflg;
            Ipageflg = Last_Ipageflg;
            setS.FontSize = ifont;
            one.Children.Clear();
            two.Children.Clear();
            ClearPageFlag();
            this.FontSize = ifont;
            TextBlock_Show();
            LastPage();
            int index1 = DSchedule.IndexOf('%');
            string sche = "0";
            if (index1 != -1)
            {
                sche = DSchedule.Substring(0, index1);
            }
            i = (int)(double.Parse(sche) * lstring.Count) / 100;
            // 100.00% is shown on the page that ends the chapter; it is drawn again from the
            // chapter's last line, not from past the end, which would open the next chapter.
            if (i > 0 && i >= lstring.Count)
            {
                i = lstring.Count - 1;
            }
            Page_Next();
        }
        private void SaveBookSigh(object sender, EventArgs e)
        {
            // An EPUB's place is its chapter, picture and line, which imageButton1_Click records.
            imageButton1_Click(sender, null);
            // The list with the new bookmark is stored at once. imageButton1_Click closed the
            // settings popup, and it is opened again here.
            settings[App.sBookName] = currSt;
            settings.Save();
            PopSetting.IsOpen = true;
            Event_BookMarker();
        }
        /// <summary>
        /// Builds a new BookMarker popup each time; the jumps it asks for go through ScheduleEvent.
        /// </summary>
        void Event_BookMarker()
        {
            PopBookMarker = new Popup();
            this.BMer = new BookMarker();
            PopBookMarker.Child = this.BMer;
            this.BMer.ScheduleOne += ScheduleEvent;
        }
        /// <summary>
        /// PopBookMarker is assigned by Event_BookMarker, which has to run before this.
        /// </summary>
        private void CheckBookMarker(object sender, EventArgs e)
        {
            PopSetting.IsOpen = false;
            this.ApplicationBar.IsVisible = false;
            PopBookMarker.IsOpen = true;
        }

        private void TxtReader_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back key first closes the shared popup, then the settings popup, and each of
            // these keeps the page. Otherwise the page is left: the pinch handler is unhooked and
            // a saving notice shows while OnNavigatingFrom saves.
            if (popup.IsOpen == true)
            {
                popup.IsOpen = false;
                e.Cancel = true;
                return;
            }
            if (PopSetting.IsOpen == true)
            {
                PopSetting.IsOpen = false;
                e.Cancel = true;
                settingmenu.Opacity = 1;
                this.ApplicationBar.IsVisible = false;
                return;
            }

            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
            // Leaving by the back key ends the page, so its clock stops too.
            if (dt != null)
            {
                dt.Stop();
            }
            bar_power();
            _progressIndicator.Text = "退出中，正在保存阅读进度 请稍等一下...";
        }
        private void Theme_Click(object sender, EventArgs e)
        {
            // Each of these buttons switches the Setting control to one of its panels and plays
            // its Comeon storyboard to show it.
            this.set.Theme();
            this.set.Comeon.Begin();
        }
        private void Schedule1_Click(object sender, EventArgs e)
        {

            this.set.Schedule();
            this.set.Comeon.Begin();
        }

        private void Font_Click(object sender, EventArgs e)
        {
            this.set.FontSizeAndSOon();
            this.set.Comeon.Begin();
        }

        private void Line_Click(object sender, EventArgs e)
        {
            this.set.LineHeigh();
            this.set.Comeon.Begin();
        }
        /// <summary>
        /// Toggles night mode from the stored look settings, which first replace setS in memory.
        /// Turning it on shows bg5 and grey text; turning it off brings back the chosen background
        /// and its paired colour. Without stored settings, night mode is only switched on.
        /// </summary>
        private void moon_Click(object sender, EventArgs e)
        {
            string pp = "Bk_Image/";
            if (settings.Contains("SettingALLBook"))
            {
                this.setS = (SettingStates)settings["SettingALLBook"];
                if (!setS.Moonmode)
                {
                    ApplicationBarIconButton ss = (ApplicationBarIconButton)this.ApplicationBar.Buttons[3];
                    ss.IconUri = new Uri("StaticImage/setting_sun.png", UriKind.Relative);
                    ss.Text = "切换到日间模式";
                    BitmapImage sp1 = new BitmapImage(new Uri(pp + "bg5.png", UriKind.Relative));
                    this.BackImage.Source = sp1;
                    this.FontColor(Color.FromArgb(255, 102, 102, 102));
                }
                else
                {
                    BitmapImage sp = new BitmapImage(new Uri(pp + setS.BK_Path + ".png", UriKind.Relative));
                    this.BackImage.Source = sp;
                    ApplicationBarIconButton ss = (ApplicationBarIconButton)this.ApplicationBar.Buttons[3];
                    ss.IconUri = new Uri("StaticImage/setting_moon.png", UriKind.Relative);
                    ss.Text = "切换到黑夜模式";
                    if (setS.BK_Path == "b1")
                    {
                        setS.FontColor = Color.FromArgb(255, 0, 51, 51);
                    }
                    if (setS.BK_Path == "bg1")
                    {
                        setS.FontColor = Color.FromArgb(255, 153, 51, 102);
                    }
                    if (setS.BK_Path == "bg3")
                    {
                        setS.FontColor = Color.FromArgb(255, 153, 204, 255);
                    }
                    if (setS.BK_Path == "bg4")
                    {
                        setS.FontColor = Colors.Black;
                    }
                    if (setS.BK_Path == "bg5")
                    {
                        setS.FontColor = Color.FromArgb(255, 102, 102, 102);
                    }
                    if (setS.BK_Path == "bg6")
                    {
                        setS.FontColor = Color.FromArgb(255, 253, 244, 219);
                    }
                    if (setS.BK_Path == "bg7")
                    {
                        setS.FontColor = Colors.White;
                    }
                    FontColor(setS.FontColor);
                }
                // The flag flips after the look is applied and is stored straight away.
                setS.Moonmode = !setS.Moonmode;
                settings["SettingALLBook"] = setS;
            }
            else
            {
                setS.Moonmode = true;
                BitmapImage sp1 = new BitmapImage(new Uri(pp + "bg5.png", UriKind.Relative));
                this.BackImage.Source = sp1;
                this.FontColor(Color.FromArgb(255, 102, 102, 102));
                settings["SettingALLBook"] = setS;
            }
            settings.Save();
        }
        /// <summary>
        /// Adds a bookmark for the page on screen from the snapshot, with the chapter's path and
        /// title and the percentage text; it is saved with currSt by SaveBookSigh or
        /// AutoSaveBookStates.
        /// </summary>
        private void imageButton1_Click(object sender, RoutedEventArgs e)
        {
            EpubSign epsign = new EpubSign();
            epsign.Path = lCalog[Ipageflg].Path;
            epsign.Title = lCalog[Ipageflg].Everycatalog;
            epsign.iCoverflg = Last_iCoverflg;
            epsign.i = Last_i;
            epsign.ipageflg = Last_Ipageflg;
            epsign.sched = "已阅读到当前章节的 ：" + DSchedule;
            currSt.Ep_List.Add(epsign);
            BitmapImage b = new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
            ToastPrompt toastpop = new ToastPrompt()
            {
                Title = "书签",
                Message = "保存成功",
                ImageSource = b,
            };
            PopSetting.IsOpen = false;
            toastpop.Show();
        }

        private void one_two_Completed(object sender, ManipulationCompletedEventArgs e)
        {
            // Reads every queued gesture so none is left waiting; flicks pass their horizontal
            // speed to GestureListener_Flick.
            while (TouchPanel.IsGestureAvailable)//swip事件
            {
                //读取手势
                GestureSample gs = TouchPanel.ReadGesture();
                if (gs.GestureType == GestureType.Flick)
                {
                    GestureListener_Flick(sender, gs.Delta.X);
                }
            }
        }
        private void GestureListener_Flick(object sender, float HorizontalVelocity)
        {
         
        }
        /// <summary>
        /// Queues a picture load on the dispatcher for the path carried by the argument; the local
        /// t1 hides the field of the same name.
        /// </summary>
        void uu_t(object o1)
        {
            Dispatcher.BeginInvoke(() =>
            {
                tt t1 = o1 as tt;
                CheckFile(t1.path, 1);
            });
        }
        void CheckFile(string sFileName=null,int spe=0)
        {
            // Only file names are compared, so folders in the zip are ignored. A null name stays
            // null, as Path.GetFileName returns null for null, and selects the NCX branch, since
            // string.Compare puts null before any name and never returns 0.
            sFileName = System.IO.Path.GetFileName(sFileName);
            using (IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A book file that cannot be opened ends the call with nothing loaded.
                try
                {
                    Stream Stream_epub = i1.OpenFile(App.sBookName, System.IO.FileMode.Open);
                    Stream_epub.Close();
                }
                catch
                {
                    return;
                }
               
                // Entries are read in zip order and every branch that matches returns, so only the
                // first entry with the name counts.
                using (ZipInputStream fsInput = new ZipInputStream(i1.OpenFile(App.sBookName, System.IO.FileMode.Open)))
                {
                    ZipEntry ze;
                    while ((ze = fsInput.GetNextEntry()) != null)
                    {
                        if (ze != null)
                        {
                            string sFilename = Path.GetFileName(ze.Name);
                            int i = string.Compare(sFileName, sFilename, StringComparison.CurrentCultureIgnoreCase);
                            // With spe 1, the matching entry is decoded as a picture and appended
                            // to lPicPath, then the search ends.
                            if (spe == 1 && i == 0)
                            {
                                spe = 0;
                                try
                                {
                                    lPicPath.Add(PictureDecoder.DecodeJpeg(fsInput));
                                }
                                catch
                                {
                                    // PictureDecoder reads JPEG only; a picture in another format
                                    // is left out and the chapter's text still loads.
                                }
                              return;
                            }
                            if (i == 0)//打开
                            {
                                StreamReader sr = new StreamReader(fsInput);
                                string tstr = null;
                                // If ReadToEnd fails, up to 1 MiB more is read from the entry and
                                // decoded as UTF-8.
                                try
                                {
                                     tstr = sr.ReadToEnd();
                                }
                                catch
                                {
                                    byte[] b1 = new byte[1048576];
                                    int r = fsInput.Read(b1, 0, b1.Length);
                                    tstr = Encoding.UTF8.GetString(b1, 0, r);
                                }
                                // FormatXml lowercases tags and removes the default namespace. That is
                                // what lets the element names "body", "img", "navpoint" and
                                // "navlabel" below match.
                                FormatXml(ref tstr);
                                try
                                {
                                    var bytests = System.Text.Encoding.Unicode.GetBytes(tstr);
                                    MemoryStream str = new MemoryStream(bytests);
                                    // Fragment conformance lets the reader take text and several
                                    // elements at top level; whitespace and comments are skipped.
                                    XmlReaderSettings settings = new XmlReaderSettings();
                                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                                    settings.IgnoreWhitespace = true;
                                    settings.IgnoreComments = true;
                                    XmlReader Reader = XmlReader.Create(str, settings);
                                    // Text under body is appended to s1, and a text node without a
                                    // newline gets one, so each becomes at least one line for
                                    // LastPage.
                                    while (Reader.Read())
                                    {
                                        if (Reader.Name == "body")
                                        {
                                            XmlReader body = Reader.ReadSubtree();
                                            while (body.Read())
                                            {
                                                if (body.Name == "IMG")
                                                {
                                                    s1 += body.GetAttribute("SRC") + '\n' + '\n';
                                                }
                                                if (body.NodeType == XmlNodeType.Text)
                                                {
                                                    int addEnter = body.Value.IndexOf('\n');
                                                    if (addEnter == -1)
                                                    {
                                                        s1 += body.Value + '\n';
                                                    }
                                                    else
                                                    {
                                                        s1 += body.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Pictures load after the text, in the order of the img
                                    // elements. Their src values were lowercased by FormatXml, and
                                    // the case-insensitive compare still finds the entries. Each
                                    // CheckFile call opens its own zip stream.
                                    XElement xe1 = XElement.Parse(tstr);
                                    var imgvv = xe1.Descendants("img").Select(c => Path.GetFileName(c.Attribute("src").Value));
                                    foreach (string s in imgvv)
                                    {
                                        fsInput.Close();
                                        CheckFile(s, 1);
                                    }


                                    // The chapter is cut into lines only once its text is
                                    // complete.
                                    LastPage();
                                    return;
                                }
                                catch
                                {
                                    // Markup that does not parse as XML is first rewritten by
                                    // HtmlAgilityPack as XML, then parsed the same way. The text
                                    // the failed parse had already added is dropped first.
                                    s1 = null;
                                    HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                                    hd.LoadHtml(tstr);
                                    hd.OptionOutputAsXml = true;
                                    System.Text.StringBuilder s = new System.Text.StringBuilder();
                                    System.IO.StringWriter sw = new System.IO.StringWriter(s);
                                    hd.Save(sw);
                                    tstr = sw.ToString();
                                    // Everything from the first "//<!" through the end of the
                                    // first "//]]>//" after it is cut out before the second parse.
                                    int ik = tstr.IndexOf("//<!");
                                    int ik1 = tstr.IndexOf("//]]>//");
                                    if (ik != -1 && ik1 != -1 && ik < ik1)
                                    {
                                        tstr = tstr.Substring(0, ik) + tstr.Substring(ik1 + 7);
                                    }
                                    FormatXml(ref tstr);
                                    var bytests = System.Text.Encoding.Unicode.GetBytes(tstr);
                                    MemoryStream str = new MemoryStream(bytests);
                                    XmlReaderSettings settings = new XmlReaderSettings();
                                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                                    settings.IgnoreWhitespace = true;
                                    settings.IgnoreComments = true;
                                    XmlReader Reader = XmlReader.Create(str, settings);
                                    while (Reader.Read())
                                    {
                                        if (Reader.Name == "body")
                                        {
                                            XmlReader body = Reader.ReadSubtree();
                                            while (body.Read())
                                            {
                                                if (body.Name == "IMG")
                                                {
                                                    s1 += body.GetAttribute("SRC") + '\n' + '\n';
                                                }
                                                if (body.NodeType == XmlNodeType.Text)
                                                {
                                                    int addEnter = body.Value.IndexOf('\n');
                                                    if (addEnter == -1)
                                                    {
                                                        s1 += body.Value + '\n';
                                                    }
                                                    else
                                                    {
                                                        s1 += body.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    XElement xe1 = XElement.Parse(tstr);
                                    var imgvv = xe1.Descendants("img").Select(c => Path.GetFileName(c.Attribute("src").Value));
                                    foreach (string imgName in imgvv)
                                    {
                                        fsInput.Close();
                                        CheckFile(imgName, 1);
                                    }
                                    LastPage();
                                    return;
                                }
                            }
                            else if (sFileName == null && (sFilename == "fb.ncx" || sFilename == "toc.ncx"))
                            {
                                // Table-of-contents mode: only with no name, for an entry named
                                // fb.ncx or toc.ncx in exactly this case.
                                StreamReader sr = new StreamReader(fsInput);
                                string tstr = null;
                                try
                                {
                                     tstr = sr.ReadToEnd();
                                }
                                catch
                                {
                                    byte[] b1 = new byte[1048576];
                                    int r = fsInput.Read(b1, 0, b1.Length);
                                    tstr = Encoding.UTF8.GetString(b1, 0, r);
                                }
                                FormatXml(ref tstr);
                                try
                                {
                                    var bytests = System.Text.Encoding.Unicode.GetBytes(tstr);
                                    MemoryStream str = new MemoryStream(bytests);
                                    XmlReaderSettings settings = new XmlReaderSettings();
                                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                                    settings.IgnoreWhitespace = true;
                                    settings.IgnoreComments = true;
                                    XmlReader Reader = XmlReader.Create(str, settings);
                                    while (Reader.Read())
                                    {
                                        // Each navpoint gives one catalog entry: the last text
                                        // inside its navlabel is the title, and content's src cut
                                        // at any '#' is the chapter path, so "text/ch2.html#p4"
                                        // becomes "text/ch2.html".
                                        if (Reader.Name == "navpoint")
                                        {
                                            Epubcatalog epcg1 = new Epubcatalog();
                                            XmlReader body = Reader.ReadSubtree();
                                            while (body.Read())
                                            {
                                                if (body.Name == "navlabel")
                                                {
                                                    XmlReader text = body.ReadSubtree();
                                                    while (text.Read())
                                                    {
                                                        if (XmlNodeType.Text == text.NodeType)
                                                        {
                                                            epcg1.Everycatalog = text.Value;
                                                        }
                                                    }
                                                }
                                                if (body.Name == "content" && body.HasAttributes)
                                                {
                                                    epcg1.Path = body.GetAttribute("src");
                                                    int iindex = epcg1.Path.IndexOf('#');
                                                    if (iindex != -1)
                                                    {
                                                        epcg1.Path = epcg1.Path.Substring(0, iindex);
                                                    }
                                                }
                                            }
                                            lCalog.Add(epcg1);
                                        }
                                    }
                                    // The first NCX found ends the search.
                                    return;
                                }
                                catch
                                {
                                    // The entries the failed parse had already added are dropped.
                                    lCalog.Clear();
                                    HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                                    hd.LoadHtml(tstr);
                                    hd.OptionOutputAsXml = true;
                                    System.Text.StringBuilder s = new System.Text.StringBuilder();
                                    System.IO.StringWriter sw = new System.IO.StringWriter(s);
                                    hd.Save(sw);
                                    tstr = sw.ToString();
                                    int ik = tstr.IndexOf("//<!");
                                    int ik1 = tstr.IndexOf("//]]>//");
                                    if (ik != -1 && ik1 != -1 && ik < ik1)
                                    {
                                        tstr = tstr.Substring(0, ik) + tstr.Substring(ik1 + 7);
                                    }
                                    FormatXml(ref tstr);
                                    var bytests = System.Text.Encoding.Unicode.GetBytes(tstr);
                                    MemoryStream str = new MemoryStream(bytests);
                                    XmlReaderSettings settings = new XmlReaderSettings();
                                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                                    settings.IgnoreWhitespace = true;
                                    settings.IgnoreComments = true;
                                    XmlReader Reader = XmlReader.Create(str, settings);
                                    while (Reader.Read())
                                    {

                                        if (Reader.Name == "navpoint")
                                        {
                                            Epubcatalog epcg1 = new Epubcatalog();
                                            XmlReader body = Reader.ReadSubtree();
                                            while (body.Read())
                                            {
                                                if (body.Name == "navlabel")
                                                {
                                                    XmlReader text = body.ReadSubtree();
                                                    while (text.Read())
                                                    {
                                                        if (XmlNodeType.Text == text.NodeType)
                                                        {
                                                            epcg1.Everycatalog = text.Value;
                                                        }
                                                    }
                                                }
                                                if (body.Name == "content" && body.HasAttributes)
                                                {
                                                    epcg1.Path = body.GetAttribute("src");
                                                    int iindex = epcg1.Path.IndexOf('#');
                                                    if (iindex != -1)
                                                    {
                                                        epcg1.Path = epcg1.Path.Substring(0, iindex);
                                                    }
                                                }
                                            }
                                            lCalog.Add(epcg1);
                                        }
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prepares chapter or NCX markup for XmlReader and XElement. It removes the first XML
        /// declaration and the first DOCTYPE, and lowercases the tags; the text, and markup that
        /// starts with "<!" such as CDATA, keep their case.
        /// </summary>
        private void FormatXml(ref string xml)
        {


            var iindex = xml.IndexOf("<?xml");
            if (iindex != -1)
            {
                var iindex1 = xml.IndexOf(">", iindex);
                xml = xml.Substring(0, iindex) + xml.Substring(iindex1 + 1);
            }
            var iindex2 = xml.IndexOf("<!DOCTYPE");
            if (iindex2 != -1)
            {
                var iindex3 = xml.IndexOf(">", iindex2);
                xml = xml.Substring(0, iindex2) + xml.Substring(iindex3 + 1);
            }
            xml = System.Text.RegularExpressions.Regex.Replace(xml, "<[^!>][^>]*>", m => m.Value.ToLower());
            // "xmlns" becomes "XMLNS" everywhere and "XMLNS:" goes back, so prefixed declarations
            // still declare prefixes while a default declaration becomes an ordinary XMLNS
            // attribute. Attribute values were lowercased along with their tags.
            xml = xml.Replace("xmlns", "XMLNS");
            xml = xml.Replace("XMLNS:", "xmlns:");
            // Anything before the first '<', such as whitespace, is dropped so the text starts
            // with markup.
            var iindex4 = xml.IndexOf('<');
            if (iindex4 != 0)
            {
                xml = xml.Substring(iindex4);
            }
        }
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/EpubReader.xaml", UriKind.Relative));
        }
        private void BookMenu_Click(object sender, RoutedEventArgs e)
        {
            Event_BookMenu();
        }

        EpubMemu_Pop Epop;
        private void Event_BookMenu()
        {
            // A new menu control fills the shared popup each time with the catalog and the
            // bookmark list; selections are reset to -1 and the title is the book's file name
            // without its extension.
            Epop = new EpubMemu_Pop();
            popup.Child = Epop;
            this.Epop.Menu_list.ItemsSource = lCalog;
            this.Epop.BookSign_list.ItemsSource = currSt.Ep_List;
            this.Epop.BookSign_list.SelectedIndex = -1;
            this.Epop.Menu_list.SelectedIndex = -1;
            this.Epop.pivot1.Title = Path.GetFileNameWithoutExtension(App.sBookName);
            popup.IsOpen = true;
            Epop.menu_reader += Epop_menu_reader;
            Epop.sine_reader += Epop_sine_reader;
            Epop.delete_booksign += Epop_delete_booksign;
        }

        void  Epop_delete_booksign(int n1)
        {
            // List<T> raises no change notice, so the source is unset and set again for the list
            // to show the removal; the change is saved with currSt later.
            Epop.BookSign_list.ItemsSource=null;
            currSt.Ep_List.RemoveAt(n1);
            Epop.BookSign_list.ItemsSource = currSt.Ep_List;
        }

        void  Epop_sine_reader(int n1)
        {
            // Opens a bookmark: lines and pictures are cleared, its chapter, picture and line
            // become both the live counters and the snapshot, and Next_unZip loads that chapter
            // and draws from there.
            i = 0;
            s1 = null;
            lstring.Clear();
            lPicPath.Clear();
            iCoverflg = 0;
            iCoverflg = currSt.Ep_List[n1].iCoverflg;
            i = currSt.Ep_List[n1].i;
            Ipageflg = currSt.Ep_List[n1].ipageflg;
            Last_iCoverflg = currSt.Ep_List[n1].iCoverflg;
            Last_Ipageflg = currSt.Ep_List[n1].ipageflg;
            Last_i = currSt.Ep_List[n1].i;
            Next_unZip(lCalog[Ipageflg].Path);
            ScheAllPer();
            popup.IsOpen = false;
        }

        /// <summary>
        /// Opens a chapter from its start. Picture children left on the panels are removed first.
        /// The snapshot is set to that start too, so leaving or changing the font keeps the chapter.
        /// </summary>
        void Epop_menu_reader(int n1)
        {
            i = 0;
            s1 = null;
            lstring.Clear();
            lPicPath.Clear();
            iCoverflg = 0;
            if (nlineCount != two.Children.Count)
            {
                int ss = two.Children.Count - nlineCount;
                for (int i = 0; i < ss; i++)
                {
                    two.Children.RemoveAt(i);
                }
            }
            if (nlineCount != one.Children.Count)
            {
                int ss = one.Children.Count - nlineCount;
                for (int i = 0; i < ss; i++)
                {
                    one.Children.RemoveAt(i);
                }
            }
            Ipageflg = n1;
            Last_iCoverflg = 0;
            Last_Ipageflg = n1;
            Last_i = 0;
            // Next_unZip draws the chosen chapter's first page from i and iCoverflg at 0.
            Next_unZip(lCalog[n1].Path);

            ScheAllPer();
            popup.IsOpen = false;
        }

        //储存目录结构体
        public List<Epubcatalog> Ecalg { get; set; }

        private void Settingmenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings popup with the chapter count, shows the application bar and hides
            // the settings button; the next page tap closes it again.
            this.PopSetting.IsOpen = true;
            this.set.All_menu_cout(this.lCalog.Count);
            this.set.Comeon.Begin();
            this.ApplicationBar.IsVisible = true;
            settingmenu.Opacity = 0;
        }
    }
}
