/*
 * Pages a plain-text book from isolated storage across two alternating panels, one and two, each
 * holding the same number of TextBlock rows. JumpAnyPosition and JumpForwardPosition read a byte
 * chunk at a file offset and use readFromPos to start decoding on a character boundary. LastPage
 * wraps the decoded text into rows in lstring and records each row's starting byte offset in
 * loffset. Page_Next and Page_Last copy nlineCount rows into the panel named by iWhichPage, and
 * read a fresh chunk when the index i runs off either end of the buffer. Taps, flicks and the
 * settings popup drive these calls, and leaving the page saves position, history and settings
 * before the stream is released.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Controls;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace text2
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Width of one "你" glyph at the current font size, measured in TextBlock_Show; LastPage
        /// charges it to every character it does not measure one by one.
        /// </summary>
        private double ChineseWidth;
        /// <summary>
        /// Wrapped rows of the current chunk, built by LastPage. loffset holds, at the same index,
        /// the file byte offset where each row starts, so both lists keep the same count and are
        /// cleared together.
        /// </summary>
        private List<string> lstring = new System.Collections.Generic.List<string>();
        private List<long> loffset = new List<long>();

        /// <summary>
        /// Bytes read per chunk. It starts at 3000, LastPage raises it to 20000 after each layout,
        /// and the font, line-height and jump handlers drop it back to 3000 so the first read after
        /// a change stays small.
        /// </summary>
        private long LEventReadFileSize = 3000;
        /// <summary>
        /// Set by LastPage to the stream position just past the chunk last read. Page_Next resumes
        /// reading here, and it equals the file length once the final chunk is buffered, which is
        /// half of the end-of-book test.
        /// </summary>
        private long offsetLittle;//上页阅读的起点
        /// <summary>
        /// Byte offset of the first row on the page in view, taken from loffset; it is what gets
        /// saved, bookmarked and reread after a font or line-height change, and backward reads end
        /// here.
        /// </summary>
        private long DPagestartOffset = -1;//每页的起始点
        private string DSchedule;//每页的进度
        /// <summary>
        /// Stream position right after the last Read, before the stream is rewound to the first
        /// decoded byte.
        /// </summary>
        private long EveryTimeReadPotion_End;//每次阅读的一段字符串的偏移量终点
        private bool bReadStyle; //阅读的风格，淘宝风格或者单纯是阴影风格
        /// <summary>
        /// Index into lstring one past the last row shown, so i - nlineCount is the first row of
        /// the page in view. Page_Next fills from i, and NextOrLastPage subtracts nlineCount before
        /// Page_Last.
        /// </summary>
        private int i;//字符串数组做标记用的
        /// <summary>
        /// Rows per panel, from the panel height and the measured row height in TextBlock_Show.
        /// </summary>
        private int nlineCount;//每页的个数
        /// <summary>
        /// Panel that Page_Next or Page_Last fills: 1 is one, 2 is two. Tap and flick handlers flip
        /// it before a turn and flip it back when the turn is refused, so after a turn it names the
        /// panel in view.
        /// </summary>
        private int iWhichPage = 1;
        private Popup popup = new Popup();//电量显示框
        /// <summary>
        /// Decoded text of the chunk last read, which LastPage wraps; it stays null until the first
        /// read, and OnNavigatingFrom saves nothing in that case.
        /// </summary>
        private string s1;//存储current 章节
        /// <summary>
        /// TextBlock used only to measure glyph widths and the row height; it is never added to a
        /// panel.
        /// </summary>
        private TextBlock t1 = new TextBlock();//实验用的小框
        private string strT;//记录时间的字符串
        private System.Windows.Threading.DispatcherTimer dt;
        /// <summary>
        /// ECurr decodes the bytes, while E1 tells readFromPos and LastPage how many bytes each
        /// character takes.
        /// </summary>
        private Encoding ECurr;//记录编码格式，知识为了确定偏移量

        private SettingStates setS = new SettingStates();//记录设置
        public IsolatedStorageFileStream is4;

        private static EEncoding E1;//记录编码格式，知识为了确定偏移量
        private double FontSize = 25;
         /// <summary>
         /// Row height chosen in the settings; 0 means unset, and TextBlock_Show then uses its own
         /// minimum.
         /// </summary>
         double LineHeight;
        private Setting set;//设置栏
        private BookMarker BMer;//书签栏
        private ProgressIndicator _progressIndicator;

        public IsolatedStorageFile i1 = IsolatedStorageFile.GetUserStoreForApplication();
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Reading state of the current book, stored in settings under the book name: page offset,
        /// bookmarks, first row and progress text.
        /// </summary>
        SaveSchedult currSt = new SaveSchedult();




        public MainPage()
        {
            // Keeps the screen from locking while reading, hides the app bar until the settings
            // menu opens, and lets TouchPanel report only flicks, which one_two_Completed reads.
            InitializeComponent();
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            ApplicationBar.IsVisible = false;
            TouchPanel.EnabledGestures = GestureType.Flick;
        }

        /**********************电量统计**************************************/
        private void BK_Waiter()
        {
            popup.Child = new BK_Latter();
            popup.IsOpen = true;
        }

        /******************设置界面的事件初始化************************************************************/
        private void Event_Setting()
        {
            // Starts a clock that rewrites the time in Timerg, builds the settings popup and
            // routes each Setting event to the handler that applies the option and records it in
            // setS. It runs on every Loaded, so each visit makes a new timer and a new Setting
            // control.
            Timerg.Text = strT = DateTime.Now.ToString("hh:mm");

            #region setclock
            dt = new DispatcherTimer();
            // 60 * 1000 milliseconds is one minute; "hh" is the 12-hour hour, so the shown time
            // carries no AM/PM marker.
            dt.Interval = new TimeSpan(0, 0, 0, 0, 60 * 1000);
            dt.Tick += new EventHandler(dt_Tick); 
            dt.Start();   
            #endregion
            PopSetting = new Popup();
            set = new Setting();
            PopSetting.Child = set;


            set.ScheduleOne += ScheduleEvent;    //进度条委托
            set.u1 += UnderlineEvent;
            set.f1 += FontColor;
            set.line_h +=LineHeightEvery;
            set.bk += Background_Image;
            set.font += set_font;
            set.go += set_go;
            set.lig_t+= set_lig_t;
        }
        void set_lig_t(double li)
        {
            // Brightness is set through the opacity of canvas1 and kept in setS.Dlight, which bgin
            // restores.
            this.canvas1.Opacity = li;
            this.setS.Dlight = li;
        }
        void dt_Tick(object sender, EventArgs e)
        {
            Timerg.Text = strT = DateTime.Now.ToString("hh:mm");
        }

        private void set_go()
        {
            PopSetting.IsOpen = false;
        }
        private void SettingStatesUnderLineAndColor()
        {

            // Reapplies the saved underline and text color to freshly built rows. A Color never
            // chosen is the default value, which prints as "#00000000", so it leaves the white
            // text that TextBlock_Show set.
            if (setS.Underline)
            {
               UnderlineEvent(true);
            }
            if (setS.FontColor.ToString() != "#00000000")
            {
                FontColor(setS.FontColor);
            }
        }

        private void bgin(object sender, RoutedEventArgs e)
        {

            #region 获取数据通过查询字符串
            // A stored Usings record with a non-zero isForce, on a launch with no book chosen yet,
            // shows the BK_Latter popup instead of a book and ends loading here.
            if (settings.Contains("Usings"))
            {
                if (App.sBookName == null)
                {
                    Usings u1 = (Usings)settings["Usings"];
                    if (u1.isForce != 0)
                    {
                        popup = new Popup();
                        BK_Latter bk1 = new BK_Latter();
                        popup.Child = bk1;
                        bk1.changel();
                        popup.IsOpen = true;
                        return;
                    }
                }
            }
            // This flag picks between the two storyboard sets in NextOrLastPage.
            if (settings.Contains("shadowOrnone"))
            {
                bReadStyle = (bool)settings["shadowOrnone"];
            }
            long Position=0;
            try
            {
                // Without a BookName_Start query value the lookup throws, the exception is
                // ignored, and App.sBookName keeps its earlier value.
                App.sBookName = this.NavigationContext.QueryString["BookName_Start"];
            }
            catch
            {
            }

            #endregion

            #region EventSettingAndGetSetting
            Event_Setting();
            //检测是否存在记录
            //判断是否有书签
            if (settings.Contains(App.sBookName))
            {
                // The saved position is the byte offset of the page start at the last save; a book
                // without a record starts at offset 0.
                currSt = (SaveSchedult)settings[App.sBookName];
                Position = currSt.iPosition;
            }
            #region getSetting
            if (settings.Contains("SettingALLBook"))
            {
                setS = (SettingStates)settings["SettingALLBook"];
                this.canvas1.Opacity = setS.Dlight;
                // Zero in the saved font size or line height means never set, so the default font
                // size 25 or the computed minimum row height stays.
                if (setS.FontSize != 0)
                {
                    this.FontSize = setS.FontSize;
                }
                if (setS.lineH != 0)
                {
                    this.LineHeight = setS.lineH;
                }
                if (setS.Moonmode)
                {
                    // Night mode shows bg5 with grey text and makes the fourth app bar button
                    // offer day mode instead.
                    ApplicationBarIconButton ABlast = this.ApplicationBar.Buttons[3] as ApplicationBarIconButton;
                    ABlast.IconUri = new Uri("StaticImage/setting_sun.png", UriKind.Relative);
                    ABlast.Text = "切换到日间模式";
                    string strImage = "Bk_Image/";
                    BitmapImage bki = new BitmapImage(new Uri(strImage + "bg5.png", UriKind.Relative));
                    this.BackImage.Source = bki;
                    FontColor(Color.FromArgb(255, 102, 102, 102));
                }
                else  if (setS.BK_Path != null)
                {
                    string strImage = "Bk_Image/";
                    BitmapImage bki = new BitmapImage(new Uri(strImage + setS.BK_Path + ".png", UriKind.Relative));
                    // Each known background has a fixed text color. It is only recorded in setS
                    // here and reaches the rows when TextBlock_Show calls
                    // SettingStatesUnderLineAndColor.
                    if (setS.BK_Path == "b1") { setS.FontColor = Color.FromArgb(255, 0, 51, 51); }
                    if (setS.BK_Path == "bg1") { setS.FontColor = Color.FromArgb(255, 153, 51, 102); }
                    if (setS.BK_Path == "bg3") { setS.FontColor = Color.FromArgb(255, 153, 204, 255); }
                    if (setS.BK_Path == "bg4") { setS.FontColor = Colors.Black; }
                    if (setS.BK_Path == "bg5") { setS.FontColor = Color.FromArgb(255, 102, 102, 102); }
                    if (setS.BK_Path == "bg6") { setS.FontColor = Color.FromArgb(255, 253, 244, 219); }
                    if (setS.BK_Path == "bg7") { setS.FontColor = Colors.White; }

                    this.BackImage.Source = bki;
                }
            }
            #endregion

            #endregion

            #region GetEncoding,TextBlockAndUI
            // Rows must exist before the first read, because layout uses their width and count.
            // Loaded runs again when the page is shown again, e.g. back from the shelf: the rows
            // and lines of the earlier visit go first.
            two.Children.Clear();
            ClearPageFlag();
            TextBlock_Show();
            
            // Position is a byte offset here, since the second argument is 0. Page_Next then fills
            // panel one on a first visit, or whichever panel iWhichPage still names on a later
            // one.
            JumpAnyPosition(Position, 0);
            Page_Next();
            #endregion
        }
        //清空page1和page2上面的所有字符
        private void ClearPageText()
        {
            // Empties every row of both panels; two is indexed by the count of one, so both panels
            // must hold the same number of rows.
            for (int i = 0; i < one.Children.Count; i++)
            {
                TextBlock t = one.Children[i] as TextBlock;
                t.Text = null;
                t = two.Children[i] as TextBlock;
                t.Text = null;
            }
        }
        /***************************进度条***************************************************/
        private string Schedule(double l1)
        {
            // Turns a byte offset into a percentage of the file with two decimals, shows it and
            // returns it; offset 12345 in a 1,000,000-byte file gives "1.23%". is4 must be open.
            double per = l1 / is4.Length * 100;
            string strs = per.ToString("0.00") + "%";
            this.SChed_text.Text = strs;
            return strs;
        }

        /**********************************stackpanelEvent***************************************************/

        private void stackpanel1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A tap while the settings popup is open only closes it. Otherwise panel two is filled
            // next; a tap right of x = 240 turns forward and a tap left of it turns back.
            if (PopSetting.IsOpen)
            {
                set.Goout.Begin();
                this.ApplicationBar.IsVisible = false;
                settingmenu.Opacity = 1;
            }
            else
            {
                iWhichPage = 2;
                Point p1 = e.GetPosition(null);
                if (p1.X > 240)
                {
                    // At the end of the book (last chunk buffered and i past its rows) or at the
                    // start (stream at 0 with the first page shown), iWhichPage is restored so the
                    // panels do not swap and no page turns.
                    if (offsetLittle == is4.Length && i >= lstring.Count)
                    {
                        iWhichPage = 1;
                        return;
                    }
                }
                if (p1.X < 240)
                {
                    if (is4.Position == 0 && i == nlineCount)
                    {
                        iWhichPage = 1;
                        return;
                    }
                }
                NextOrLastPage(p1);
            }
        }
        private void stackpanel2(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (PopSetting.IsOpen)
            {
                set.Goout.Begin();
                this.ApplicationBar.IsVisible = false;
                settingmenu.Opacity = 1;
            }
            else
            {
                // Same as stackpanel1 for taps on panel two, which refill panel one.
                iWhichPage = 1;
                Point p1 = e.GetPosition(null);
                if (p1.X > 240)
                {
                    if (offsetLittle == is4.Length && i >= lstring.Count)
                    {
                        iWhichPage = 2;
                        return;
                    }
                }
                if (p1.X < 240)
                {
                    if (is4.Position == 0 && i == nlineCount)
                    {
                        iWhichPage = 2;
                        return;
                    }
                }
                NextOrLastPage(p1);
            }
        }

        private void NextOrLastPage(Point p1)
        {
            #region//NextPageOrLastPage
            // The x value only picks the direction. After the target panel is filled, the
            // storyboard of the panel being left starts: two's when one was filled, one's when two
            // was filled, in the plain or shadow set chosen by bReadStyle.
            if (p1.X > 240)
            {
                if (offsetLittle == is4.Length && i >= lstring.Count)
                {
                    return;
                }
                Page_Next();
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
                if (is4.Position == 0 && i == nlineCount)
                {
                    return;
                }
                // i pointed one past the page in view; minus nlineCount it points at that page's
                // first row, so Page_Last fills the rows just before it.
                i = i - nlineCount;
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
            #endregion
        }
        private void Page_Last()
        {
            #region //paging...................................
            // With no rows before i, the chunk ending at DPagestartOffset is read and wrapped, i
            // is set past its last row, and the call repeats to fill the page from that end.
            if (i == 0)
            {
                lstring.Clear();
                loffset.Clear();
                long l1 = -1;
                long newReadFileSize = ReadFileSize(DPagestartOffset, ref l1);
                JumpForwardPosition(l1, newReadFileSize);
                i = lstring.Count;
                Page_Last();
                return;
            }
            // Fills the panel bottom-up: slot nlineCount-1 gets row i-1 and slot 0 gets row
            // i-nlineCount, whose offset becomes the page start. i stays as it is, since it is
            // already one past the last row now shown.
            int j = i - 1;
            for (int k = nlineCount - 1; k >= 0; k--)
            {
                if (k == 0)
                {
                    DPagestartOffset = loffset[j];
                    DSchedule = Schedule(DPagestartOffset);
                }
                if (iWhichPage == 2)
                {
                    TextBlock tp = two.Children[k] as TextBlock;
                    tp.Text = lstring[j];
                }
                else
                    if (iWhichPage == 1)
                    {
                        TextBlock tp = one.Children[k] as TextBlock;
                        tp.Text = lstring[j];
                    }
                // The buffer ran out before the top slot. If it began at file offset 0 there is
                // nothing earlier, so the first page is shown from 0; otherwise a chunk ending at
                // DPagestartOffset, still the start of the page being left, is read and the fill
                // restarts.
                if (j == 0 && k > 0)
                {
                    i = 0;
                    lstring.Clear();
                    loffset.Clear();
                    if (is4.Position == 0)
                    {
                        JumpAnyPosition(is4.Position);
                        Page_Next();
                        return;
                    }
                    long l1 = -1;
                    long newReadFileSize = ReadFileSize(DPagestartOffset, ref l1);
                    JumpForwardPosition(l1, newReadFileSize);
                    i = lstring.Count;
                    Page_Last();
                    return;
                }
                j--;
            }
            #endregion
        }
        private void Page_Next()
        {
            #region//paging
            // Fills slots 0 to nlineCount-1 from lstring starting at i, moving i along, so i ends
            // one past the last row shown. Slot 0's offset becomes DPagestartOffset and updates
            // the progress text.
            int j = 0;
            while (j < nlineCount)
            {
                // An exhausted buffer is refilled from offsetLittle, where the last chunk stopped,
                // and the fill restarts. This only happens at slot 0, because the check below
                // catches the buffer's last row in any earlier slot.
                if (i == lstring.Count)
                {
                    i = 0;
                    lstring.Clear();
                    loffset.Clear();
                    JumpAnyPosition(offsetLittle);
                    Page_Next();
                    return;
                }
                if (iWhichPage == 2)
                {
                    TextBlock tp1 = two.Children[j] as TextBlock;
                    tp1.Text = lstring[i];
                }
                else
                    if (iWhichPage == 1)
                    {
                        TextBlock tp2 = one.Children[j] as TextBlock;
                        tp2.Text = lstring[i];
                    }
                if (j == 0)
                {
                    DPagestartOffset = loffset[i];
                    DSchedule = Schedule(DPagestartOffset);
                }
                // The buffer's last row lands before the final slot. That row may be cut off at
                // the chunk end, so unless this is the end of the file the page is rebuilt from a
                // chunk read at its own start offset.
                if (lstring.Count - 1 == i && j < nlineCount - 1)
                {
                    if (offsetLittle == is4.Length)
                    {
                        // At the end of the file the slots below the last row are blanked in both
                        // panels.
                        for (int p = j + 1; p < one.Children.Count; p++)
                        {
                            TextBlock tp1 = one.Children[p] as TextBlock;
                            tp1.Text = null;
                            tp1 = two.Children[p] as TextBlock;
                            tp1.Text = null;
                        }
                        // i is set so that i - nlineCount is this page's first row and i >=
                        // lstring.Count, which the handlers read as the end of the book. With 20
                        // rows, a page starting at row 50 and ending at row 57 in slot 7 gives i =
                        // 57 - 7 + 20 = 70.
                        i = i - j + nlineCount;
                        DSchedule = Schedule(is4.Length);
                        return;
                    }
                    i = 0;
                    lstring.Clear();
                    loffset.Clear();
                    JumpAnyPosition(DPagestartOffset);
                    Page_Next();
                    return;
                }
                j++;
                i++;
            }
            #endregion
        }
        private void TextBlock_Show()
        {
            #region TextBlock_Show
            // Measures one "你" at the current font size for the width unit and row height. The row
            // height is the saved one when it is above the minimum FontSize * 1.2 + 10, else that
            // minimum; font 25 gives 25 + 5 + 10 = 40.
            t1.FontSize = this.FontSize;
            t1.Text = "你";
            if (LineHeight != 0 && LineHeight > (t1.FontSize + t1.FontSize / 5 + 10))
            {
                t1.LineHeight = LineHeight;
            }
            else
            {
                t1.LineHeight = t1.FontSize + t1.FontSize / 5 + 10;
            }
            this.ChineseWidth = t1.ActualWidth;
            // Rows per panel is the panel height over the measured height, truncated; if the
            // measured height were 40, a 700-high panel would take 17 rows.
            this.nlineCount = (int)(one.Height / t1.ActualHeight);
            // Only one is cleared here; each caller clears two first, since both panels must end
            // with the same nlineCount rows.
            one.Children.Clear();//通过界面的高度来控制行数
            Brush white = new SolidColorBrush(Colors.White);
            for (int i = 0; i < nlineCount; i++)
            {
                TextBlock t2 = new TextBlock();
                TextBlock t3 = new TextBlock();
                t2.FontSize = this.FontSize;
                t3.FontSize = this.FontSize;
                t2.Foreground = white;
                t3.Foreground = white;
                Thickness thick = new Thickness();
                // This 30-pixel left margin matches the 30 that LastPage subtracts from the panel
                // width when wrapping.
                thick.Left = 30;
                t2.Margin = thick;
                t3.Margin = thick;
                t2.LineHeight = t1.LineHeight;
                t3.LineHeight = t1.LineHeight;
                // Rows show their index until the first page is written over them.
                t2.Text = i.ToString();
                t3.Text = i.ToString();
                FontFamily fm1 = new FontFamily("Font/SIMPLE_mao.TTF");
                t2.FontFamily = fm1;
                t3.FontFamily = fm1;
                one.Children.Add(t2);
                two.Children.Add(t3);
            }
            // Rows exist now, so the saved underline and color can be applied to them.
            SettingStatesUnderLineAndColor();
            #endregion TextBlock_Show
        }
        //获取每次读多少
        private long ReadFileSize(long EndPosition, ref long Position)
        {
            // Picks a backward chunk ending at EndPosition: Position gets its start, the return
            // value its length, clamped at the file start. With 20000-byte chunks, end 50000 gives
            // start 30000 and length 20000; end 1200 gives start 0 and length 1200.
            if (EndPosition >= LEventReadFileSize)
            {
                Position = EndPosition - LEventReadFileSize;
                return LEventReadFileSize;
            }
            else
            {
                Position = 0;
                return EndPosition;
            }
        }
        private void JumpForwardPosition(long Position, long size)
        {
            #region
            // Reads size bytes from Position and wraps them as JumpAnyPosition does; callers then
            // set i to the row count so Page_Last works backward from the chunk's end.
            int start = 0;
            is4.Position = Position;
            byte[] by1 = new byte[size];
            is4.Read(by1, 0, by1.Length);
            readFromPos(Position, ref start, E1, by1);
            s1 = ECurr.GetString(by1, start, by1.Length - start);
            
            EveryTimeReadPotion_End = is4.Position;
            // Rewinds to the first decoded byte, Position + start, which LastPage takes as the
            // first row's offset.
            is4.Position = is4.Position - by1.Length+start;
            textBlock1.Text = s1;
            LastPage();
            #endregion
        }

        private void JumpAnyPosition(double Position=0,int iJustEjump=0)
        {
            #region
            // Position is a byte offset, or with iJustEjump 1 a percentage of the file. The first
            // call opens the book and sets E1 from the encoding Encod.GetEncoding returns;
            // anything other than the two UTF-16 forms and UTF-8 is counted as GBK.
            int start = 0;

            if (is4 == null)
            {
                is4 = i1.OpenFile(App.sBookName, FileMode.Open, FileAccess.Read);
                ECurr = Encod.GetEncoding(is4);
                if (ECurr == Encoding.BigEndianUnicode)
                {
                    E1 = EEncoding.BigUnicode;
                    is4.Position = 2;
                }
                else if (ECurr == Encoding.Unicode)
                {
                    E1 = EEncoding.Unicode;
                    is4.Position = 3;
                }
                else if (ECurr == Encoding.UTF8)
                {
                    E1 = EEncoding.Utf8;
                }
                else
                {
                    E1 = EEncoding.Gbk;
                }
                is4.Position = (long)Position;
            }
            else
            {
                is4.Position = (long)Position;
            }
            if (iJustEjump == 1)
            {
                // A percentage becomes a byte offset by scaling the file length: 37 on a
                // 1,000,000-byte file gives 370000, which may land inside a character until
                // readFromPos aligns it.
                long lPosition = (long)(is4.Length * Position / 100);
                is4.Seek(0, SeekOrigin.Begin);
                is4.Seek(lPosition, SeekOrigin.Begin);
                Position = lPosition;
            }
            byte[] by1;
            // Reads one chunk of LEventReadFileSize bytes, or whatever remains when less is left.
            if ((int)(is4.Length - is4.Position) > LEventReadFileSize)
            {
                by1 = new Byte[LEventReadFileSize];
            }
            else
            {
                by1 = new byte[is4.Length - is4.Position];
            }
            is4.Read(by1, 0, by1.Length);

            #region checkfirst?开头一个字符为某编码的引导字符则跳越一个字节？？？，？？
            // start counts the leading bytes to skip so decoding begins on a character boundary.
            readFromPos((long)Position, ref start, E1, by1);
            #endregion
            s1 = ECurr.GetString(by1, start, by1.Length - start);
            // The end of this read becomes offsetLittle in LastPage, where the next forward read
            // starts.
            EveryTimeReadPotion_End = is4.Position;
            //回退多读的字符
            is4.Position = is4.Position - by1.Length + start;
            textBlock1.Text = s1;
            // LastPage appends to lstring and loffset, so every caller clears both lists before
            // reading.
            LastPage();
            #endregion
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
                NavigationService.Navigate(new Uri("/Menu_Page.xaml", UriKind.Relative));
        }
       
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            long l2 = -1;
            try
            {
                // Jumps to a percentage typed into textBox1. Text that is not a whole number is
                // parsed as a double and truncated, so "37.8" goes to 37 percent; empty or
                // unparsable text only shows a message.
                if (textBox1.Text == "")
                {
                    MessageBox.Show("请输入一个具体的数值");
                    return;
                }
                l2 = long.Parse(textBox1.Text);  
            }
            catch
            { 
                double a1;
                if (!Double.TryParse(textBox1.Text, out a1))
                {
                    MessageBox.Show("请输入一个具体的数值");
                    return;
                }
                l2=(long)a1;
            }
            // Only 0 to 100 names a place in the file.
            if (l2 < 0 || l2 > 100)
            {
                MessageBox.Show("请输入范围在0--100的数字,不然我没法知道你想到哪里啊");
                return;
            }
            ClearPageFlag();
            // 100 percent shows the last page: the final chunk is read backward from the file end,
            // Page_Last fills from its last row, and progress reads 100%.
            if (l2 == 100)
            {
                long a1 = -1;
                long newReadFileSize = ReadFileSize(is4.Length, ref a1);
                JumpForwardPosition(a1, newReadFileSize);
                i = lstring.Count;
                Page_Last();
                DSchedule = Schedule(is4.Length);
                return;
            }
            JumpAnyPosition(l2, 1);
            Page_Next();
        }

        void ScheduleEvent(double l1, int iFlg = 0)
        {
            // Called by the setting progress bar and the bookmark list. With iFlg 1 the value is a
            // percentage, otherwise a byte offset such as a stored bookmark; the value 100 goes to
            // the last page in either case.
            settingmenu.Opacity = 1;
            PopBookMarker.IsOpen = false;
            LEventReadFileSize = 3000;
            ClearPageFlag();
            if (l1 == 100)
            {
                long a1 = -1;
                long newReadFileSize = ReadFileSize(is4.Length, ref a1);
                JumpForwardPosition(a1, newReadFileSize);
                i = lstring.Count;
                Page_Last();
                DSchedule = Schedule(is4.Length);
                return;
            }
            if (iFlg == 1)
            {
                JumpAnyPosition(l1, 1);
            }
            else
            {
                JumpAnyPosition(l1);
            }
            Page_Next();
        }
        private void ClearPageFlag()
        {
            // Forgets the wrapped rows and resets i; a read must follow before any page is filled.
            i = 0;
            lstring.Clear();
            loffset.Clear();
        }
       

        private void PhoneApplicationPage_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        { 
        
        }
       /**************************排列文字，重新写tp1*****************************************************/
        private void LastPage()
        {
            #region//write
            // Wraps s1 into rows no wider than one.Width - 30, also breaking at line feeds.
            // readposition starts at the stream position, which callers leave on the first decoded
            // byte, and grows by each character's byte count, so loffset holds file offsets. j
            // walks the characters, l2 marks where the open row starts, l1 is its width.
            double l1 = 0;
            int j = 0;
            int l2 = 0;

            long readposition = this.is4.Position;
            loffset.Add(readposition);
            for (; ; )
            {
                // ASCII and the two opening curly quotes are measured one by one; every other
                // character counts as one ChineseWidth.
                if (s1[j] < 127|| s1[j]==0x201C ||s1[j]==0x2018)
                {
                    t1.Text = s1[j].ToString();
                    l1 += t1.ActualWidth;
                }
                else
                {
                    l1 += ChineseWidth;
                }
                // Bytes per character: 2 for either UTF-16; for UTF-8, 1 below 127 and 3
                // otherwise; for GBK, 1 below 127 and 2 otherwise.
                if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                {
                    readposition = readposition + 2;
                }
                else if (E1 == EEncoding.Utf8)
                {
                    if (s1[j] < 127)
                    {
                        readposition = readposition + 1;
                    }
                    else
                    {
                        readposition = readposition + 3;
                    }
                }
                else if (E1 == EEncoding.Gbk)
                {
                    if (s1[j] < 127)
                    {
                        readposition = readposition + 1;
                    }
                    else
                    {
                        readposition = readposition + 2;
                    }
                }                
                // The last character closes the chunk: the rest becomes the final row, which may
                // be cut mid-line, and in both branches offsetLittle ends equal to
                // EveryTimeReadPotion_End. Later reads use 20000-byte chunks.
                if (j == s1.Length - 1)
                {
                    string s2 = s1.Substring(l2,j-l2+1);
                    lstring.Add(s2);
                    if (EveryTimeReadPotion_End == readposition)
                    {//小于渲染读取的字节数
                        offsetLittle = readposition;
                    }
                    else
                    {//大于渲染读取的字节数
                        offsetLittle = EveryTimeReadPotion_End;
                    }
                    LEventReadFileSize = 20000;
                    return;
                }
                // Closes a row when it is full or at a line feed. This check follows the
                // end-of-chunk return, so s1[j + 1] below is always in range.
                if (l1 >= one.Width - 30 || s1[j].ToString() == "\n")
                {
                    string s2 = null;
                    if (s1[j].ToString() == "\n")
                    {
                        // A line feed one or two characters after another one gives an empty row;
                        // the next row starts after this line feed, or after a carriage return
                        // right after it.
                        if (j > 2 && (s1[j - 1].ToString() == "\n" || s1[j - 2].ToString() == "\n"))
                        {
                            s2 = "";
                            if ((s1[j - 1].ToString() != "\r" && s1[j + 1].ToString() != "\r") || (s1[j - 1].ToString() == "\r" && s1[j + 1].ToString() != "\r"))
                            {
                                l2 = j + 1;
                            }
                            else
                                if (s1[j + 1].ToString() == "\r")
                                {
                                    l2 = j + 2;
                                }
                        }
                        else if (j > 0 && (s1[j - 1].ToString() != "\r" && s1[j + 1].ToString() != "\r"))
                        {
                            // A bare line feed ends the row just before it.
                            s2 = s1.Substring(l2, j - l2);
                            l2 = j + 1;
                        }
                        else if (j > 0 && s1[j - 1].ToString() == "\r")
                        {
                            // After a carriage return the row drops the \r as well as the \n.
                            s2 = s1.Substring(l2, j - l2 - 1);
                            l2 = j + 1;
                        }
                        else if (j > 0 && j + 2 == s1.Length)
                        {
                            // The following \r ends the chunk, so the loop step reaches it and
                            // closes the chunk.
                            s2 = s1.Substring(l2, j - l2);
                            l2 = j + 2;
                        }
                        else if (j > 0 && s1[j + 1].ToString() == "\r")
                        {
                            s2 = s1.Substring(l2, j - l2);
                            l2 = j + 2;
                            // Moves past the following \r. Its width is not added to the next line,
                            // and its byte count is added here instead of by the loop step.
                            j = j + 1;
                            if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                            {
                                readposition = readposition + 2;
                            }
                            else if (E1 == EEncoding.Utf8)
                            {
                                if (s1[j] < 127)
                                {
                                    readposition = readposition + 1;
                                }
                                else
                                {
                                    readposition = readposition + 3;
                                }
                            }
                            else if (E1 == EEncoding.Gbk)
                            {
                                if (s1[j] < 127)
                                {
                                    readposition = readposition + 1;
                                }
                                else
                                {
                                    readposition = readposition + 2;
                                }
                            }
                        }
                        else if (j == 0)
                        {
                            if (s1[j].ToString() == "\n")
                            {
                                // A line feed at the very start of the chunk gives an empty row.
                                s2 = "";
                                l2 = j + 1;
                            }
                        }
                    }
                    else
                    {
                        // Width overflow ends the row before the current character. Unless the
                        // width hit the limit exactly, that character's bytes are taken back and j
                        // steps back, so the loop step revisits it as the next row's first
                        // character. With 25-pixel glyphs and a 420 limit, the 17th reaches 425
                        // and moves down, leaving 16.
                        s2 = s1.Substring(l2, j - l2);
                        if (l1 != one.Width - 30)
                        {

                            if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                            {
                                readposition = readposition - 2;
                            }
                            else 
                                if (E1 == EEncoding.Utf8)
                                {
                                    if (s1[j] < 127)
                                    {
                                        readposition = readposition - 1;
                                    }
                                    else
                                    {
                                        readposition = readposition - 3;
                                    }
                                }                           
                                else if (E1 == EEncoding.Gbk)
                            {
                                if (s1[j] < 127)
                                {
                                    readposition = readposition - 1;
                                }
                                else
                                {
                                    readposition = readposition - 2;
                                }
                            }
                            l2 = j;
                            j--;
                        }
                        else
                        {
                            // An exact fit keeps the current character on this row.
                            s2 = s1.Substring(l2, j - l2 + 1);
                            l2 = j + 1;
                        }
                    }
                    // readposition now points just past the closed row, which is the new row's
                    // starting offset.
                    l1 = 0;
                    lstring.Add(s2);
                    loffset.Add(readposition);
                }
                j++;
            }
            #endregion
        }

        private void shiyan(object sender, System.Windows.Input.GestureEventArgs e)
        { 

        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Nothing has been read yet, so there is no position to save.
            if (s1 == null)
            {
                return;
            }
            // The worker thread only queues the save onto the UI thread through the Dispatcher, so
            // it runs there after this handler returns.
            Thread t1 = new Thread(new ThreadStart(AutoSaveBookStates));
            t1.IsBackground = true;
            t1.Start();
        }
        /// <summary>
        /// 保存阅读状态
        /// </summary>
        private void AutoSaveBookStates()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                #region 退出的时候保存阅读进度
                try
                {
                    // Saves the page start offset, the file size, the first row of the panel in
                    // view, the progress text, and resets iLast_20_iPotion to 0.
                    currSt.iPosition = DPagestartOffset;
                    currSt.filesize = is4.Length;
                    TextBlock t1 = new TextBlock();
                    if (iWhichPage == 2)
                    {
                        t1 = two.Children[0] as TextBlock;
                        currSt.FirstLine = t1.Text;
                    }
                    else
                        if (iWhichPage == 1)
                        {
                            t1 = one.Children[0] as TextBlock;
                            currSt.FirstLine = t1.Text;
                        }
                    currSt.SSchedule = DSchedule;
                    currSt.iLast_20_iPotion = 0;

                    #region //保存最近阅读书籍记录
                    if (settings.Contains("READHISTORY_ALLBOOKNAME"))
                    {
                        App.LReadhiy = (List<string>)settings["READHISTORY_ALLBOOKNAME"];
                    }
                    // Recent books: this book moves to the front and the list is cut to 5 names.
                    // Reading C with [A, B, C, D, E] gives [C, A, B, D, E]; a new book F gives [F,
                    // A, B, C, D].
                    int i1 = App.LReadhiy.IndexOf(App.sBookName);
                    if (i1 != -1)
                    {
                        App.LReadhiy.RemoveAt(i1);
                    }
                    App.LReadhiy.Insert(0, App.sBookName);
                    if (App.LReadhiy.Count > 5)
                    {
                        App.LReadhiy.RemoveRange(5, App.LReadhiy.Count - 5);
                    }
                    settings["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
                    #endregion
                    settings[App.sBookName] = currSt;
                    settings["SettingALLBook"] = setS;
                    settings.Save();
                }
                catch
                {
                    // A failure above only shows a message; the clock and the stream below are
                    // released either way.
                    MessageBox.Show("保存出错");
                }
                #endregion
                // The page is being left: the clock stops and the book file is released. bgin
                // starts and opens both again if the page is shown again.
                dt.Stop();
                is4.Dispose();
                is4 = null;
            });
        }

        /// <summary>
        ///el判断是否是奇数，如果是奇数则代表小尾字节序，否则相反
        ///utf8和GBK判断是否为ascii吗
        /// </summary>
        /// <param name="position"></param>
        /// <param name="start"></param>
        /// <param name="E1"></param>
        /// <param name="by1"></param>
        private void readFromPos(long Position,  ref int start, EEncoding E1, byte[] by1)
        {
            // Sets start to the number of leading bytes of by1 to skip so decoding starts on a
            // character. Both UTF-16 forms skip one byte when Position is odd.
            switch (E1)
            {
                case EEncoding.Unicode:
                    {
                        if (Position % 2 != 0)
                        {
                            start = start + 1;
                        }
                        break;
                    }
                case EEncoding.BigUnicode:
                    {
                        if (Position % 2 != 0)
                        {
                            start = start + 1;
                        }
                        break;
                    }
                case EEncoding.Gbk:
                    {
                        // GBK: finds the first byte below 127 and skips one byte when its index is
                        // odd. Bytes X Y Z 'a' give index 3, so X is skipped and Y Z decode as one
                        // character; with no such byte start stays 0.
                        for (int i = 0; i < by1.Length; i++)
                        {
                            if (by1[i] < 127)
                            {
                                if (i % 2 == 0)
                                {
                                }
                                else
                                {
                                    start = start + 1;
                                }
                                break;
                            }
                        }
                        break;
                    }
                case EEncoding.Utf8:
                    {
                        if (by1 != null)
                        {
                            for (int i = 0; i < by1.Length; i++)
                            {
                                int a1 = by1[i];
                                a1 = a1 & 0xFF;
                                if (a1 < 127)
                                {
                                    break;
                                }
                                // A clear 0x40 bit together with a value of at least 127 picks the
                                // UTF-8 continuation bytes 0x80 to 0xBF, which are skipped up to
                                // the first ASCII or lead byte; 0x80 0xA0 0xE4 gives start 2.
                                if ((a1 & 0xBF) != a1)
                                {
                                    break;
                                }
                                start++;
                            }
                        }
                        break;
                    }
            }
        }


  
    /*********************功能实现**********************************/
        /**********************下划线事件添加*****************************************************/
        void UnderlineEvent(bool b1)
        {
            // Records the choice in setS and applies it to every row of both panels.
            setS.Underline=b1;
            if (b1)
            {
                TextBlock t1;
                for (int i = 0; i < one.Children.Count; i++)
                {
                    t1 = one.Children[i] as TextBlock;
                    t1.TextDecorations = TextDecorations.Underline;
                    t1 = two.Children[i] as TextBlock;
                    t1.TextDecorations = TextDecorations.Underline;
                }
            }
            else
            {
                TextBlock t1;
                for (int i = 0; i < one.Children.Count; i++)
                {
                    t1 = one.Children[i] as TextBlock;
                    t1.TextDecorations = null;
                    t1 = two.Children[i] as TextBlock;
                    t1.TextDecorations = null;
                }
            }
        }

        /******************更该字体颜色*******************************************************/
        void FontColor(Color c1)
        {
             // Records the color in setS, so rows built later by TextBlock_Show get it too, and
             // paints both panels' rows plus the progress and clock texts.
             setS.FontColor= c1;
            TextBlock t1;
            Brush b1 = new SolidColorBrush(c1);
            for (int i = 0; i < one.Children.Count; i++)
            {
                t1 = one.Children[i] as TextBlock;
                t1.Foreground = b1;
                t1 = two.Children[i] as TextBlock;
                t1.Foreground = b1;
            }
            SChed_text.Foreground = b1;
            Timerg.Foreground = b1;
        }

        /**********************行间距*****************************************/
        void LineHeightEvery(double dLineHe)
        {
            // Rebuilds the rows for the new height and rewraps from DPagestartOffset, so the page
            // keeps its first row. LineHeight must be set before TextBlock_Show measures.
            this.LEventReadFileSize = 3000;
            setS.lineH = dLineHe;
            one.Children.Clear();
            two.Children.Clear();
            ClearPageFlag();
            ClearPageText();
            this.LineHeight = dLineHe;
            this.TextBlock_Show();
            this.JumpAnyPosition(DPagestartOffset);
            this.Page_Next();
        }
        /*****************换背景***************************************/
        void Background_Image(Image i1)
        { 
            // The image's Name is saved as BK_Path; bgin and moon_Click rebuild "Bk_Image/" + name
            // + ".png" and the matching text color from it.
            setS.BK_Path = i1.Name;
            this.BackImage.Source =  i1.Source;
        }
        /*****************修改字体大小等等******************************/
        void set_font(double ifont)
        { 
            // Same relayout as LineHeightEvery, with FontSize set before TextBlock_Show measures
            // the new glyph size.
            this.LEventReadFileSize = 3000;
            setS.FontSize = ifont;
            one.Children.Clear();
            two.Children.Clear();
            ClearPageFlag();
            ClearPageText();
            this.FontSize = ifont;
            this.TextBlock_Show();
            this.JumpAnyPosition(DPagestartOffset);
            Page_Next();
        }
        /**************书签*保存记录设置断点*********************/
        void SaveBookSigh(object sender, EventArgs e)
        {
            // Adds the page start offset to this book's bookmarks and saves settings at once. The
            // settings popup closes while the toast shows and then reopens, and a new bookmark
            // popup is built.
            currSt.Bookm.Add(DPagestartOffset);
            currSt.filesize=is4.Length;
            settings[App.sBookName] = currSt;
            settings.Save();
            BitmapImage bk1 = new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
            ToastPrompt t1 = new ToastPrompt
            {
                Title = "书签",
                Message = "保存成功",
                ImageSource = bk1,
            };
            this.PopSetting.IsOpen = false;
            t1.Show();
            this.PopSetting.IsOpen = true;
            this.Event_BookMarker();
        }
        private void Event_BookMarker()
        {
            // Builds a new bookmark popup each time and routes its ScheduleOne event to
            // ScheduleEvent.
            PopBookMarker = new Popup();
            BMer = new BookMarker();
            PopBookMarker.Child = BMer;

            BMer.ScheduleOne += ScheduleEvent;    //进度条委托
        }

        void CheckBookMarker(object sender, EventArgs e)
        {
            this.PopSetting.IsOpen = false;
            this.ApplicationBar.IsVisible = false;
            this.PopBookMarker.IsOpen = true;
        }

        #region BackKeyPress
        private void TxtReader_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back closes the bookmark popup first, then the settings panel, cancelling navigation
            // each time; only with both closed does the page leave, with a tray progress text
            // while OnNavigatingFrom saves.
            if (this.PopBookMarker.IsOpen)
            {
                e.Cancel = true;
                this.PopBookMarker.IsOpen = false;
                this.settingmenu.Opacity = 1;
                return;
            }
            if (this.PopSetting.IsOpen)
            {
                set.Goout.Begin();   
                this.ApplicationBar.IsVisible = false;
                e.Cancel = true;
                settingmenu.Opacity = 1;
            }
            else
            {
                bar_power();
                _progressIndicator.Text = "退出中，正在保存阅读进度 请稍等一下...";
            }
        }
        #endregion

        void Theme_Click(object sender, EventArgs e)
        {
            // Theme_Click, Schedule1_Click, Font_Click and Line_Click each switch the setting
            // panel to one section and play its Comeon storyboard.
            this.set.Theme();
            set.Comeon.Begin();
        }
        void Schedule1_Click(object sender, EventArgs e)
        {
            this.set.Schedule();
            set.Comeon.Begin();
        }
        private void Font_Click(object sender, EventArgs e)
        {
            this.set.FontSizeAndSOon();
            set.Comeon.Begin();

        }
         private void Line_Click(object sender,EventArgs e)
         {
             this.set.LineHeigh();
             set.Comeon.Begin();
         }
        private void moon_Click(object sender, EventArgs e)
        {
            // Toggles night mode. With saved settings, setS is reloaded, then either bg5 with grey
            // text is shown or the saved background and its text color return, and Moonmode flips.
            // Without saved settings night mode is only turned on. Settings are saved in both
            // cases.
            string strImage = "Bk_Image/";
            if (settings.Contains("SettingALLBook"))
            {
                setS = (SettingStates)settings["SettingALLBook"];
                if (!setS.Moonmode)
                {
                    ApplicationBarIconButton ABlast = this.ApplicationBar.Buttons[3] as ApplicationBarIconButton;
                    ABlast.IconUri = new Uri("StaticImage/setting_sun.png", UriKind.Relative);
                    ABlast.Text = "切换到日间模式";

                    BitmapImage bki = new BitmapImage(new Uri(strImage + "bg5.png", UriKind.Relative));
                    this.BackImage.Source = bki;
                    FontColor(Color.FromArgb(255, 102, 102, 102));
                }
                else
                {
                    BitmapImage bki = new BitmapImage(new Uri(strImage + setS.BK_Path + ".png", UriKind.Relative));
                    this.BackImage.Source = bki;
                    ApplicationBarIconButton ABlast = this.ApplicationBar.Buttons[3] as ApplicationBarIconButton;
                    ABlast.IconUri = new Uri("StaticImage/setting_moon.png", UriKind.Relative);
                    ABlast.Text = "切换到黑夜模式";

                    if (setS.BK_Path == "b1") { setS.FontColor = Color.FromArgb(255, 0, 51, 51); }
                    if (setS.BK_Path == "bg1") { setS.FontColor = Color.FromArgb(255, 153, 51, 102); }
                    if (setS.BK_Path == "bg3") { setS.FontColor = Color.FromArgb(255, 153, 204, 255); }
                    if (setS.BK_Path == "bg4") { setS.FontColor = Colors.Black; }
                    if (setS.BK_Path == "bg5") { setS.FontColor = Color.FromArgb(255, 102, 102, 102); }
                    if (setS.BK_Path == "bg6") { setS.FontColor = Color.FromArgb(255, 253, 244, 219); }
                    if (setS.BK_Path == "bg7") { setS.FontColor = Colors.White; }
                    FontColor(setS.FontColor);
                }
                setS.Moonmode = !setS.Moonmode;
                settings["SettingALLBook"] = setS;
            }
            else
            {
                setS.Moonmode = true;
                BitmapImage bki = new BitmapImage(new Uri(strImage + "bg5.png", UriKind.Relative));
                this.BackImage.Source = bki;
                FontColor(Color.FromArgb(255, 102, 102, 102));
                settings["SettingALLBook"] = setS;
            }
            this.settings.Save();
        }
        private void imageButton1_Click(object sender, RoutedEventArgs e)
        {
            // Same bookmark save as SaveBookSigh, but the settings popup stays closed afterward.
            currSt.Bookm.Add(DPagestartOffset);
            currSt.filesize = is4.Length;
            settings[App.sBookName] = currSt;
            settings.Save();
            BitmapImage bk1 = new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
            ToastPrompt t1 = new ToastPrompt
            {
                Title = "书签",
                Message = "保存成功",
                ImageSource = bk1,
            };
            this.PopSetting.IsOpen = false;
            t1.Show();
            Event_BookMarker();
        }
        private void one_two_Completed(object sender, ManipulationCompletedEventArgs e)
        {
            // Drains all queued gestures when a manipulation ends and passes each flick's
            // horizontal delta on.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample g = TouchPanel.ReadGesture();
                if (g.GestureType == GestureType.Flick)
                {
                    GestureListener_Flick(sender, g.Delta.X);
                }
            }
        }

        private void GestureListener_Flick(object sender, float HorizontalVelocity)
        {


            // A negative delta (leftward flick) turns forward and a positive one back, by handing
            // NextOrLastPage x 300 or 100. As with taps, flicking one fills two and the reverse,
            // with the same end and start refusals.
            StackPanel s1 = sender as StackPanel;
            if (s1.Name == "one")
            {
                if (PopSetting.IsOpen)
                {
                    set.Goout.Begin();
                    this.ApplicationBar.IsVisible = false;
                    return;
                }
                iWhichPage = 2;
                Point p1 = new Point();
                if (HorizontalVelocity < 0)
                {
                    if (offsetLittle == is4.Length && i >= lstring.Count)
                    {
                        iWhichPage = 1;
                        return;
                    }
                    p1.X = 300;
                }
                else if (HorizontalVelocity > 0)
                {
                    if (is4.Position == 0 && i == nlineCount)
                    {
                        iWhichPage = 1;
                        return;
                    }
                    p1.X = 100;
                }
                NextOrLastPage(p1);
            }
            else if (s1.Name == "two")
            {
                if (PopSetting.IsOpen)
                {
                    set.Goout.Begin();
                    this.ApplicationBar.IsVisible = false;
                    return;
                }
                iWhichPage = 1;
                Point p1 = new Point();
                if (HorizontalVelocity < 0)
                {
                    if (offsetLittle == is4.Length && i >= lstring.Count)
                    {
                        iWhichPage = 2;
                        return;
                    }
                    p1.X = 300;
                }
                else if (HorizontalVelocity > 0)
                {
                    if (is4.Position == 0 && i == nlineCount)
                    {
                        iWhichPage = 2;
                        return;
                    }
                    p1.X = 100;
                }
                NextOrLastPage(p1);
            }
        }
        private void settingmenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings popup with the app bar and builds a new bookmark popup; the close
            // paths set settingmenu.Opacity back to 1.
            this.Event_BookMarker();
            this.PopSetting.IsOpen = true;
            set.Comeon.Begin();
            ApplicationBar.IsVisible = true;
            Set_me_Dis.Begin();
        }
        private void bar_power()
        {
            // Shows an indeterminate progress indicator in the system tray; the Back handler
            // replaces its text after this call.
            _progressIndicator = new ProgressIndicator();
            SystemTray.IsVisible = true;
            SystemTray.ProgressIndicator = _progressIndicator;
            _progressIndicator.Text = "加载中...";
            _progressIndicator.IsIndeterminate = true;
            _progressIndicator.IsVisible = true;
        }

    }
   
}
