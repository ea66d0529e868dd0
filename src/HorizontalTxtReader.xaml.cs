/*
 * Shows a text file from isolated storage as a scrolling list of display lines. It reads the file
 * in byte chunks and splits each chunk into lines by measuring characters with a hidden TextBlock.
 * Three lists run in step: lstring holds each line's text, loffset its starting byte offset in the
 * file, and BookView.Items its TextBlock, so the list's scroll value is used directly as an index
 * into all three. JumpAnyPosition and JumpForwardPosition read a chunk, align its start to a
 * character with readFromPos and decode it into s1; LastPage then appends the resulting lines, or
 * inserts them at the front when iReadWoard is -1 for reading backwards. Scrolling near the bottom
 * loads the next chunk, a drag at the very top loads the previous one, and taps move by a
 * screenful. Leaving the page saves the top line's offset, an offset 20 lines earlier, the reading
 * history and the display settings, then disposes the stream, which JumpAnyPosition reopens when
 * is4 is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Threading;
using Coding4Fun.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace text2
{
    public partial class HorizontalTxtReader : PhoneApplicationPage
    {
        /// <summary>
        /// Point size used both to measure characters in LastPage and to draw each line's
        /// TextBlock; bgin replaces it with a saved nonzero size.
        /// </summary>
        private double FontSize = 30;                                           
        /// <summary>
        /// Jumps, bookmark jumps and setting changes set this back to 3000, and every LastPage run
        /// raises it to 7000, so reads after the first layout take larger chunks.
        /// </summary>
        private long LEventReadFileSize = 3000;                                   //读取文本字节数的大小
        /// <summary>
        /// Index i here matches loffset[i] and BookView.Items[i], and the list's scroll value is
        /// used directly as that index.
        /// </summary>
        private List<string> lstring = new List<string>();                        //不同的屏页面list一句
        /// <summary>
        /// Starting byte offset of each display line, so reading again from loffset[i] lays out
        /// from lstring[i] onward; LastPage keeps this list the same length as lstring.
        /// </summary>
        private List<long> loffset = new List<long>();                            //List offset  
        private long DPagestartOffset = -1;                                       //点击空白处,左半边的那个屏幕初始位置 
        private int iWhichPage = 1;                                               //辨别是第几个页面
        private List<Cstring> lineS = new List<Cstring>();                        //（废弃）两个页面拼接用的
        private double ChineseWidth;                                               //中文的宽度
        private long offsetLittle;                                               
        /// <summary>
        /// Never shown on screen: LastPage sets its font and a single character as its text to read
        /// that character's ActualWidth and ActualHeight.
        /// </summary>
        private TextBlock t1 = new TextBlock();                                   //每一个text长度的比较用的 
        public IsolatedStorageFile i1 =  IsolatedStorageFile.GetUserStoreForApplication();                //申请IsolatedStorage空间
        private string DSchedule;                
        private int andorid = 10;                                                  
        /// <summary>
        /// Only JumpAnyPosition sets it; when it equals is4.Length, the scroll handler reads no
        /// further.
        /// </summary>
        private long EveryTimeReadPotion_End;                                    //每次读取本文最后一个字节的位置
        private double DlineHeight;                                              //每一个text的高度
        /// <summary>
        /// -1 makes LastPage and SetstringToList insert lines at the front for a backward read;
        /// LastPage sets it back to 0 when that chunk is done.
        /// </summary>
        private int iReadWoard = 0;                                              //翻到上一页，要在最后一行加上字
        /// <summary>
        /// LastPage sets -1 after a backward read; the next time the scroll value reaches the
        /// bottom zone, the handler skips one forward read and resets this to 0.
        /// </summary>
        private int iStopReaderfile = 0;                                          //上一页的时候，等于0的时候是第一次，当等于-1的时候是第二次
        /// <summary>
        /// Kept equal to the scroll value; AutoSaveBookStates and SaveBookSigh read
        /// loffset[FirstLine] and lstring[FirstLine], so it must stay below their count.
        /// </summary>
        private int FirstLine = 0;                                               //从0开始计算，是起始行.
        private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        private SaveSchedult currSt = new SaveSchedult();//章节
        private Popup popup = new Popup();
        private Setting set;                                                      //设置
        private SettingStates setS = new SettingStates();                        //设置
        private BookMarker BMer;                                                 //书签
        private Colors cListForg;
        private ScrollBar sc1;                                                 //实时的滚动条
        private System.ComponentModel.BackgroundWorker backroungWorker;           //后台线程
        string strT;
        DispatcherTimer dt = null;
        /// <summary>
        /// Chosen when the file is opened; LastPage uses it to count bytes per character, and
        /// readFromPos uses it to align a chunk's start.
        /// </summary>
        private static EEncoding E1;
        private ScrollBar scrollBar1;
        private double LineHeight;                                                //五行字，总的高度/5
        private int i;                                                            //总共的e行数
        private int nlineCount;                                                  //第一个屏幕，用了多少行
        /// <summary>
        /// LastPage splits this chunk text. A null value means nothing is loaded or the back key
        /// has already saved, which OnNavigatingFrom checks.
        /// </summary>
        private string s1;                                                       //得到的现有的内容
        /// <summary>
        /// Decodes every chunk read from is4.
        /// </summary>
        private Encoding ECurr;
        /// <summary>
        /// Null until JumpAnyPosition opens it and again after AutoSaveBookStates disposes it, so
        /// the next JumpAnyPosition reopens the file and sets the encoding again.
        /// </summary>
        public IsolatedStorageFileStream is4;                                    //读取已保存路径的 文本

        public HorizontalTxtReader()
        {
            InitializeComponent();
            // Turning off idle detection keeps the screen from locking while reading; the
            // application bar stays hidden until the settings popup opens.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            ApplicationBar.IsVisible = false;
        }
        
        /// <summary>
        /// Breadth-first search below root; root itself is not tested, and each node's children are
        /// taken from the highest index down. It returns the first T found at the shallowest depth,
        /// or null if there is none. BookView's ScrollViewer is found this way every time it is
        /// needed.
        /// </summary>
        private static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            //利用队列的先进先出，达到循环遍历
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                //while循环中，将队列头出队
                DependencyObject current = queue.Dequeue();
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)//通过传进来的父物体参数得到子元素集，进行循环
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    //因为传进来的是我们要取得父物体
                    var typedChild = child as T;
                    if (typedChild != null)//存在子对象是以前传参数中我要求的父对象类型
                    {
                        return typedChild;
                    }
                    //否则的话，入队，继续循环
                    queue.Enqueue(child);
                }
            }
            return null;
        }
        /// <summary>
        /// Gathers every T in parent's visual tree depth-first. The private overload does not look
        /// inside an element that already matched, so a T nested in another T is not returned.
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

        //响应滚动条变化事件
        private void verticalScrollBar_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The scroll value counts lines, not pixels: it becomes FirstLine and picks the
            // loffset entry whose share of the file is shown as progress.
            scrollBar1 = (ScrollBar)sender;
            //此处的sender是滚动条对象
            ScrollBar sc = (ScrollBar)sender;

            //获取滚动条当前值
            object o1 = sc.GetValue(RangeBase.ValueProperty);
            double d1 = (double)sc.GetValue(RangeBase.ValueProperty);
            FirstLine = (int)d1;

            //获取滚动条最大值
            object o2 = sc.GetValue(RangeBase.MaximumProperty);


            //如果滚动条当前没有消失
            if (o1 != null && o2 != null)
            {
                //得到滚动条的高度比例
                double o11 = (double)o1;
                // Reading ahead starts once the value is within 60 of the maximum. With Maximum
                // 150 that is any value from 90 on; with a Maximum under 60 nothing more is read.
                double ScheduleHeight = (double)o2 - 60;//这里的数字是五行文本的高度
                
                #region
                //进行一个数字转换
                int d3 = (int)o11;
                //获取起始数的数据流
                long l1 =  loffset[d3];


                //只修改定位信息
                this.Schedule(l1);
                if (ScheduleHeight < 0)
                {
                    return;
                }
                
                #endregion

                if (o11 >= ScheduleHeight)                                
                {
#region 
                    //翻到上一页、、此处要判断是否越界。
                    if (iStopReaderfile == -1)
                    {
                        iStopReaderfile = 0;
                        return ;
                    }
                    //以防万一交换回来
                    if (is4.Length == EveryTimeReadPotion_End)
                    {
                        // The last chunk already ended at the file's end, so progress is shown as
                        // 100% and nothing more is read.
                        this.Schedule(is4.Length);
                        return;
                    } 
#endregion

                    //开启线程
                    Thread thread = new Thread(new ThreadStart(ReadFileNext));
                    // The new thread does nothing but queue ReadFileNext's body on the dispatcher,
                    // so the next chunk is laid out on the UI thread after this handler returns.
                    thread.IsBackground = true;
                    thread.Start();
                    
                }
            }
        }
        /// <summary>
        /// 下一页滑动翻页
        /// </summary>
        private void ReadFileNext()
        {
            // Because iReadWoard is 0 and the lists are not cleared, JumpAnyPosition appends the
            // new chunk's lines after the remaining ones.
            this.Dispatcher.BeginInvoke(() =>
            {
                // The part's last line may stop short at the part's end; it is taken away and read
                // again whole as the next part's first line.
                long last = loffset[loffset.Count - 1];
                lstring.RemoveAt(lstring.Count - 1);
                loffset.RemoveAt(loffset.Count - 1);
                BookView.Items.RemoveAt(BookView.Items.Count - 1);
                 //并且跳转到指定位置
                JumpAnyPosition(last);
            });
        }
        /// <summary>
        /// 显示进度
        /// </summary>
        /// <param name="l1">单位总字节</param>
        /// <returns></returns>
        private string Schedule(long l1)
        {
            // Progress is the offset's share of the file length, to two decimals, kept in
            // DSchedule for saving and shown in SChed_text; offset 1500 of a 6000-byte file gives
            // 25.00%.
            double d1 = ((double)l1 / is4.Length) * 100;

            DSchedule = d1.ToString("0.00") + "%";
            return SChed_text.Text = d1.ToString("0.00") + "%";
        }
        /// <summary>
        /// 上一页滑动翻页
        /// </summary>
        ///
        private void GestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {//回到顶部的时候，显示上一页
            // A finished drag loads earlier text only when the list sits at its very top; any
            // other drag is left as an ordinary scroll.
            ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);

            if ((int)sc.VerticalOffset == 0)
            {
                // A first line that starts at offset 0 means the beginning of the file is already
                // shown.
                if (0 == is4.Position || loffset[0] == 0)
                {
                    return;
                }
                long l1 = -1;
                // -1 tells LastPage to insert the chunk's lines before the current first line and
                // then restore the scroll position.
                iReadWoard = -1;
                // The chunk ends where the current first line starts. With loffset[0] at 10000 and
                // a 7000-byte chunk size it covers bytes 3000 to 10000; with loffset[0] at 2000 it
                // covers 0 to 2000.
                long lg1 = ReadFileSize(loffset[0], out l1);
                //并且跳转到指定位置
                JumpForwardPosition(l1, lg1);
            }
            else
            {
                return;
            }

        }

        private void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // Marking each drag step handled stops it from bubbling to parent elements.
            e.Handled = true;
        }
        //页面跳转到最上方
        private void button2_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting the value raises verticalScrollBar_ValueChanged, which resets FirstLine and
            // the progress; scrollBar1 is assigned only in that handler, so the bar must have
            // moved once before this is used.
            scrollBar1.SetValue(ScrollBar.ValueProperty, 0D);

        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void WaitingListStates()
        {
            //得到列表元素中的滚动条
            List<ScrollBar> g1 = GetVisualChildCollection<ScrollBar>(BookView);
            // Every non-horizontal ScrollBar in BookView's tree gets the value handler, and the
            // last one found is kept in sc1 for BookView_Tap's maximum. The ScrollViewer's own bar
            // is only hidden, so its value still drives reading.
            ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
            //设置滚动条永久消失
            sc.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            //循环添加值更改事件
            foreach (var item in g1)
            {
                if (item.Orientation != Orientation.Horizontal)
                {
                    item.ValueChanged += verticalScrollBar_ValueChanged;
                    sc1 = item;
                }
            }
        }
        #region//点击的时候，所要触发的事情
        private void BookView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            var lb = sender as ListBox;
            if (lb.SelectedIndex == -1)
            {
                return;
            }
            // The tapped line's text turns white; if the settings popup is open, the same tap
            // plays its exit animation and hides the application bar.
            ListBoxItem c = lb.ItemContainerGenerator.ContainerFromIndex(lb.SelectedIndex) as ListBoxItem;
            Brush brush = new SolidColorBrush(Colors.White);
            c.Foreground = brush;
            if (PopSetting.IsOpen)
            {
                set.Goout.Begin();
                ApplicationBar.IsVisible = false;
            }
        }
        #endregion
            #region
        /// <summary>
        /// Order matters here: the font size and background name must be loaded before
        /// JumpAnyPosition, because LastPage measures with FontSize and SetstringToList picks text
        /// colour from BK_Path.
        /// </summary>
        private void bgin(object sender, RoutedEventArgs e)
        {
            //初始化
            WaitingListStates();
            long iJump = 0;
            
            //绑定所有事件
            Event_Setting();
            try
            {
                // A missing BookName_Start key is ignored, and App.sBookName keeps whatever value
                // it already had.
                App.sBookName = NavigationContext.QueryString["BookName_Start"];
            }
            catch
            {
            }
            //两种情况，一种是书中，另外一种是新书
            if (settings.Contains(App.sBookName))//如果之前有读过这本书
            {
                currSt = ((SaveSchedult)settings[App.sBookName]);//赋值保存的值

                if (currSt.iLast_20_iPotion == 0)//为了以防万以，首次进入的时候保存起始值
                {
                    iJump = currSt.iPosition;
                }
                else
                {
                    iJump = currSt.iLast_20_iPotion;//读取0-2o等于20行，fisrtline = 20
                }
            }



            //设置保存不保存的界面之前，
            if (settings.Contains("SettingALLBook"))
            {
                // Only a nonzero font size or line height replaces the defaults; the background
                // comes from Bk_Image/<BK_Path>.png.
                setS = ((SettingStates)settings["SettingALLBook"]);
                if (setS.FontSize != 0)
                {
                    FontSize = setS.FontSize;

                }
                if (setS.lineH != 0)
                {
                    //行高
                    LineHeight = setS.lineH;
                }
                if (setS.BK_Path != null)
                {
                    //获取背景
                    string fileDirectiory = "Bk_Image/";
                    BitmapImage bI = new BitmapImage(new Uri(fileDirectiory + setS.BK_Path + ".png", UriKind.Relative));
                    BackImage.Source = bI;
                }
            }
            //跳转到之前的位置,并且计算最后一页
            JumpAnyPosition(iJump);

            //更新滚动条的位置
            //获取listbox的滚动条值
            ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
            //是否保存过，如果保存过的话
            if (currSt.iLast_20_iPotion != currSt.iPosition && currSt.iLast_20_iPotion != 0)
            {
                #region 设定滚动条的位置
                sc.ScrollToVerticalOffset(20);
                FirstLine = 20;
                #endregion
            }


            // Progress is taken from the line at the current scroll offset.
            this.Schedule(loffset[(int)sc.VerticalOffset]);

        }
        #endregion
        #region//进度和背景和调色
        /// <summary>
        /// 事件绑定
        /// </summary>
        private void Event_Setting()
        {
            //显示时间
            Timerg.Text = strT = System.DateTime.Now.ToString("hh:mm");
            // The clock shows 12-hour hh:mm and refreshes every 60000 ms, one minute.
            // BookView_Hold stops it; set_go and CheckBookMarker start it again.
            dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 0, 0, 60000);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            //背景绑定
            PopSetting = new Popup();
            // A new Setting control fills the settings popup each time; its three events change
            // the background, jump to a percentage and close the popup.
            set = new Setting();
            set.ver = false;
            PopSetting.Child = set;
            set.bk += new BkGround(Background_Image);//设置背景
            set.ScheduleOne1 += new SchedulePercent(set_ScheduleOne1);//进度条拉动时候的显示。
            set.go += new GoOutStory(set_go);//页面的切换底部的按钮事件
        }
        /// <summary>
        /// 设定进度
        /// </summary>
        /// <param name="l1"></param>
        void set_ScheduleOne1(double l1)
        {
            // l1 is a percentage from the settings progress bar. All three parallel lists are
            // cleared together before the new layout so their indexes stay in step.
            ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
            lstring.Clear();
            loffset.Clear();
            BookView.Items.Clear();
            // At 100 the chunk ending at the file's end is laid out at the current chunk size,
            // which is 7000 after any earlier layout; a 50000-byte file shows bytes 43000 to
            // 50000, scrolled to the bottom.
            if (l1 == 100)
            {
                long ls = -1;
                long ls1 = ReadFileSize(is4.Length, out ls);
                //并且跳转到指定位置
                JumpForwardPosition(ls, ls1);
                sc.ScrollToVerticalOffset(lstring.Count);
                DSchedule = this.Schedule(is4.Length);
                return;
            }
            sc.ScrollToVerticalOffset(0);
            // Any other value is a percentage of the file: 25 of a 200000-byte file starts reading
            // at byte 50000.
            JumpAnyPosition(l1, 1);
            FirstLine = 0;
            this.Schedule(loffset[0]);
            return;
        }
        /// <summary>
        /// 设置背景
        /// </summary>
        /// <param name="i1"></param>
        void Background_Image(Image i1)
        {
            // The image's Name is saved as BK_Path, so bgin can load Bk_Image/<name>.png next
            // time, and SetstringToList picks the text colour from it.
            setS.BK_Path = i1.Name;
            BackImage.Source = i1.Source;
        }
        /// <summary>
        /// 简单的实时时间
        /// </summary>
        void dt_Tick(object sender, EventArgs e)
        {
            Timerg.Text = strT = System.DateTime.Now.ToString("hh:mm");
        }
        
        /// <summary>
        /// 隐藏拉动条事件
        /// </summary>
        void set_go()
        {
            PopSetting.IsOpen = false;
            // BookView_Hold stopped the clock while the settings were open.
            dt.Start();
        }
        #endregion
        #region//回调函数
        /// <summary>
        /// 拉进度所触发的事件
        /// </summary>
        /// <param name="l1">进度</param>
        /// <param name="iFlg">判断是不是拉拽下来，如果为0的话，就显示本页，否则就使用本文的大小来显示</param>
        private void ScheduleEvent(double l1, int iFlg = 0)
        {
            // Bookmark callback: the view is cleared, the bookmark popup closed and the chunk size
            // put back to 3000 before laying out from the chosen place.
            lstring.Clear();
            loffset.Clear();
            BookView.Items.Clear();
            ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
            sc.ScrollToVerticalOffset(0);
            PopBookMarker.IsOpen = false;
            LEventReadFileSize = 3000;//最开始默认为3000
            if (l1 == 100)
            {
                long ls = -1;
                long ls1 = ReadFileSize(is4.Length, out ls);
                //并且跳转到指定位置
                JumpForwardPosition(ls, ls1);
                i = lstring.Count;
                DSchedule = this.Schedule(is4.Length);
                return;
            }

            long ps = (long)l1;
            // With iFlg 1, l1 is a percentage of the file; otherwise it is taken as a byte offset,
            // such as the loffset values SaveBookSigh stores.
            if (iFlg == 1)
            {
                JumpAnyPosition(ps,1);
            }
            else
            {
                JumpAnyPosition(ps); 
            }
            this.Schedule(loffset[0]);


        }
        /// <summary>
        /// 设置是否保存下划线的值
        /// </summary>
        /// <param name="b1"></param>
        private void UnderlineEvent(bool b1)
        {
            setS.Underline = b1;
        }
        /// <summary>
        /// 设置行间折的高度和重新读取进来的值 
        /// </summary>
        /// <param name="dLineHe">行间距值</param>
        private void LineHeightEvery(double dLineHe)
        {
            // The chunk size goes back to 3000, and new lines are laid out from DPagestartOffset
            // with the new line height saved in setS.
            LEventReadFileSize = 3000;//最开始默认为3000
            setS.lineH = dLineHe;
            LineHeight = dLineHe;
            JumpAnyPosition(DPagestartOffset);
        }
        /// <summary>
        /// 设置字体的大小和重新读取进来的值 
        /// </summary>
        /// <param name="ifont"></param>
        private void set_font(double ifont)
        {
            // Same steps as LineHeightEvery but for the point size, which LastPage measures with
            // and SetstringToList draws with.
            LEventReadFileSize = 3000;//最开始默认为3000
            setS.FontSize = ifont;
            FontSize = ifont;
            JumpAnyPosition(DPagestartOffset);

        }
        #endregion
        /// <summary>
        /// 向前读取文件
        /// </summary>
        /// <param name="EndPosition">文件的结尾</param>
        /// <param name="Position">开始点</param>
        /// <returns></returns>
        private long ReadFileSize(long EndPosition, out long Position)
        {
            // Gives the start and length of a chunk that ends at EndPosition. With EndPosition
            // 10000 and size 7000 it returns 7000 and sets Position to 3000; with EndPosition 2000
            // it returns 2000 and sets Position to 0.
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
        /// <summary>
        /// 前进读取文件
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="size"></param>
        private void JumpForwardPosition(double Position, long size)
        {
            // Despite its name, this serves backward reads: it lays out size bytes starting at
            // Position, a chunk that ends where the loaded text begins, and leaves
            // EveryTimeReadPotion_End unchanged.
            int i = 0;                                                      //用来记录开始位置
            is4.Position = (long)Position;                                //获取Position开始位置，如果是前进的话，取三千个字节就可以了。
            byte[] by1 = new byte[size];                                //用来存储读取三千个字节 
            is4.Read(by1, 0, by1.Length);                                //开始读字节
            readFromPos((long)Position, ref i, E1, by1);                 //计算什么值得i-----重新计算起始位置
            s1 = ECurr.GetString(by1, i, by1.Length - i);               //获取起始位置到结束位置的子字符串
            // Moving the stream back to the first decoded byte lets LastPage record that byte as
            // the first line's offset.
            is4.Position = is4.Position - by1.Length + i;                //校正现在的游标
            LastPage();
        }
        /// <summary>
        /// 初始化或者跳转到指定位置KL)
        /// </summary>
        /// <param name="filesize">文件大小</param>
        private void JumpAnyPosition(double Position = 0, int iJustEjump = 0)
        {
            // Opens the book on first use, reads up to LEventReadFileSize bytes from Position, and
            // hands the decoded text to LastPage to add lines.
            try
            {
                int i = 0;
                if (is4 == null)                                //如果根本没有读过，或者说是重新进行的
                {
                    //打开保存进来的文件
                    is4 = i1.OpenFile(App.sBookName, FileMode.Open, FileAccess.Read);
                    ECurr = Encod.GetEncoding(is4);                     //有没有文件头，并且取出来编码格式
                    // The detected encoding is mapped to EEncoding, which sets how many bytes
                    // LastPage counts per character.
                    if (ECurr == Encoding.BigEndianUnicode)
                    {
                        E1 = EEncoding.BigUnicode;
                        is4.Position = 2;                              //如果是以2个字节开始，则前移2个字节
                    }
                    else if (ECurr == Encoding.Unicode)
                    {
                        E1 = EEncoding.Unicode;
                        is4.Position = 3;                              //如果是前移3个字节
                    }
                    else if (ECurr == Encoding.UTF8)
                    {
                        E1 = EEncoding.Utf8;
                    }
                    else
                    {
                        E1 = EEncoding.Gbk;
                    }
                    is4.Position = (long)Position;                     //把起始位置设置为e
                }
                else//如果不是直接读取
                {
                    is4.Position = (long)Position;
                }
                double iPosition;
                if (iJustEjump == 1)//处理整个拉进度
                {
                     // Here Position is a percentage: 25 in an 80000-byte file seeks to byte
                     // 20000, and that becomes the offset handed to readFromPos.
                     iPosition =  is4.Length * Position /100 ;
                    is4.Seek(0, SeekOrigin.Begin);
                    is4.Seek((long)iPosition, SeekOrigin.Begin);
                    Position = iPosition;
                }
                byte[] by1;
                //如果文件总长度，超过3000，就读3000个字节，如果没有，那末久读出3000以内的字节数
                if ((is4.Length - is4.Position) > LEventReadFileSize)
                {
                    by1 = new byte[LEventReadFileSize];
                }
                else
                {
                    by1 = new byte[is4.Length - is4.Position];
                }
                is4.Read(by1, 0, by1.Length);                               
                readFromPos((long)Position, ref i, E1, by1);                //重新计算起始位置
                s1 = ECurr.GetString(by1, i, by1.Length - i);               //获取起始位置到结束位置的子字符串
                EveryTimeReadPotion_End = is4.Position;                        //获取已经读取到的文件的索引
                // The stream goes back to the chunk's first decoded byte, and LastPage takes that as
                // the first line's offset.
                is4.Position = is4.Position - by1.Length + i;                //把读取的指针重新置为第一个解码字符的位置
                LastPage();                                                //首页
            }

            catch
            {
                // Only a percentage jump can fall outside the file; any other failure to open or lay
                // out the book is not hidden behind this message.
                if (iJustEjump != 1)
                {
                    throw;
                }
                MessageBox.Show("请输入范围在0--100的数字,不然我没法知道你想到哪里啊");
            }

        }
        
        /// <summary>
        /// 计算屏幕的页数目
        /// </summary>
        private void LastPage()
        {
            // Splits s1 into display lines. Each character adds its measured width to the line and
            // its encoded byte count to Length1, the running file offset. A line ends when the
            // width reaches 449 or a '\n' is met, and the end of s1 closes the last segment. s1
            // must hold at least one character, because the first step indexes s1[0].
            double Linewidth = 0f;                                                                      //一行的总宽度
            int kid = 0;                                                                                //开始的下标
            int b = 0;                                                                                  //计算换行所用的索引
            long Length1 = 0;                                                                           //父类流的当前位置，
            t1.FontSize = FontSize;//用于计算，预设的文本一行的最大容量
            this.BookView.FontSize = FontSize;//显示的内容设置为大的字体

            // The width of one CJK character is measured once and used for every non-ASCII
            // character; ASCII characters are measured one by one.
            t1.Text = "人";
            DlineHeight = t1.ActualHeight;
            ChineseWidth =t1.ActualWidth;
            Length1 = is4.Position;//本地变量
            int iInsert = 0;
            #region//赋值给list所存储的置
            // The chunk's first offset goes in front of the existing ones for a backward read, or
            // at the end for a forward read.
            if (iReadWoard == -1)
            {//倒着进行，一点一点的加
                loffset.Insert(iInsert, Length1);

            }
            else
            {
                loffset.Add(Length1);//正着进行，一点一点的加
            }
            #endregion
            while (true)//进入页面,计算本地的数据流指针
            {
                #region//判断哪吒地方再换行,注意这里是行数的变化点
                if (s1[b] < 127)//如果在128一下，就认为是asi的字符，否则就认为是汉字
                {
                    t1.Text = s1[b].ToString();
                    Linewidth += (float)t1.ActualWidth;//取ASI码的时候总长度加1
                }
                else
                {
                    Linewidth += ChineseWidth;//取汉字的时候总长度加2
                }
                // Byte counts assume UTF-16 is always 2 bytes, UTF-8 is 1 for ASCII and 3
                // otherwise, and GBK is 1 or 2, so loffset stays a file position without
                // re-encoding.
                if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)//确定都是2个字节的时候，每读一个字节Length1加2
                {
                    Length1 += 2;
                }
                if (E1 == EEncoding.Utf8)//
                {
                    if (s1[b] < 127)//如果时asi的字符就加1，否则就是汉字就加3 
                    {
                        Length1 += 1;
                    }
                    else
                    {
                        Length1 += 3;
                    }
                }
                if (E1 == EEncoding.Gbk)//如果是gbk的话
                {
                    if (s1[b] < 127)//如果时asi的字符就加1，否则就是汉字就加2 
                    {
                        Length1 += 1;
                    }
                    else
                    {
                        Length1 += 2;
                    }
                }
                #endregion

                #region//一行的大小已经计算出来了，装完之后，进行换行处理
                // The closing segment becomes a line with no width check. On a forward read,
                // ReadFileNext later removes it and lays it out again from its offset; on a
                // backward read it ends exactly at the old first line, whose offset is already
                // stored.
                if (b == ((s1.Length) - 1))//如果到了结尾，就添加，计算，换行，重新开始页面
                {
                    string str1 = s1.Substring(kid, b - kid + 1);
                    if (iReadWoard == -1)
                    {
                        lstring.Insert(iInsert, str1);//添加到一行的list字符串
                        // The new lines fill indexes 0 to iInsert, so scrolling to iInsert + 1
                        // keeps the line that was on top before the read at the top.
                        this.FirstLine = iInsert;
                        ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
                        //用于标记是不是往上走的标志，停止往下走
                        iStopReaderfile = -1;
                        //倒着进行由于重绘，所以要修改起始位置，为了让它不动到顶部
                        sc.ScrollToVerticalOffset(iInsert + 1);
                        SetstringToList(str1, iInsert);
                        iInsert = 0;
                        iReadWoard = 0;
                        offsetLittle = Length1;
                        LEventReadFileSize = 7000;//最开始默认为3000
                        return;
                    }
                    else
                    {
                        // offsetLittle records where the layout stopped: Length1 when the layout
                        // counted up to the chunk end, otherwise the chunk end itself.
                        lstring.Add(str1);
                        if (EveryTimeReadPotion_End == Length1)
                        {
                            offsetLittle = Length1;
                        }
                        else
                        {
                            offsetLittle = EveryTimeReadPotion_End;
                        }
                        
                    }
                    LEventReadFileSize = 7000;//最开始默认为3000
                    SetstringToList(str1);
                    return;
                }
                else//说明刚刚装满一行,换行,可是已经装满了，这一个字母还不行
                {
                    // b + 1 is always inside s1 in this branch, because the last character is
                    // handled by the branch above.
                    if (Linewidth >= 449 || s1[b].ToString() == "\n")//或者是报错换行符的点，
                    {
                        string str2 = null;                                             
                        #region//（13-10）或者（10-13）
                        if (s1[b].ToString() == "\n")//如果间隔两个\n直接换行
                        {
                            // A '\n' one or two characters after another '\n' marks an empty line,
                            // shown as two spaces. kid moves past the '\n', and past a following
                            // '\r' as well.
                            if (b > 2 && (s1[b - 1].ToString() == "\n" || s1[b - 2].ToString() == "\n"))
                            {
                                //缩进
                                str2 = "  ";
                                if (s1[b - 1].ToString() != "\r" && s1[b + 1].ToString() != "\r")
                                {
                                    kid = b + 1;
                                }
                                else if (s1[b - 1].ToString() == "\r" && s1[b + 1].ToString() != "\r")
                                {
                                    kid = b + 1;
                                }
                                else if (s1[b + 1].ToString() == "\r")//当前后两个\r中间正好\n的时候
                                {
                                    kid = b + 2;
                                }
                            }
                            else if (b > 0 && s1[b - 1].ToString() != "\r" && s1[b + 1].ToString() != "\r")
                            {
                                // A lone '\n' ends the line, and the newline itself is left out of
                                // the text.
                                str2 = s1.Substring(kid, b - kid);//一行的内容，因为要减去上一行的一个\n就要加上一个，所以整体的不变
                                kid = b + 1;
                            }
                            else if (b > 0 && s1[b - 1].ToString() == "\r")
                            {
                                //过滤换行符
                                str2 = s1.Substring(kid, b - kid - 1);//如果上一行是\r，则减去上一行的一个\r，这个为了过滤换行符号
                                // For "\r\n" the '\r' is also cut from the text; its bytes were
                                // already counted when it was visited.
                                kid = b + 1;

                            }
                            else if (b > 0 && b + 2 == s1.Length)
                            {
                                // The following '\r' ends the chunk, so the loop step reaches it
                                // and closes the chunk.
                                str2 = s1.Substring(kid, b - kid);
                                kid = b + 2;
                            }
                            else if (b > 0 && s1[b + 1].ToString() == "\r")
                            {
                                //过滤换行符
                                str2 = s1.Substring(kid, b - kid);//如果上一行是\r，则减去上一行的一个\r，这个为了过滤换行符号
                                // For "\n\r" the '\r' after the newline is skipped by advancing b,
                                // so its byte count is added here by hand.
                                kid = b + 2;
                                b += 1;
                                #region 增加偏移量
                                if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                                {
                                    Length1 += 2;
                                }
                                else if (E1 == EEncoding.Utf8)
                                {
                                    if (s1[b] < 127)
                                    {
                                        Length1 += 1;
                                    }
                                    else
                                    {
                                        Length1 += 3;
                                    }
                                }
                                else if (E1 == EEncoding.Gbk)
                                {
                                    if (s1[b] < 127)
                                    {
                                        Length1 += 1;
                                    }
                                    else
                                    {
                                        Length1 += 2;
                                    }
                                }
                                #endregion
                            }
                            else if (b == 0)
                            {
                                if (s1[b].ToString() == "\n")
                                {
                                    //缩进
                                    str2 = "  ";
                                    kid = b + 1;
                                }
                            }
                        }
                        #endregion
                        #region
                        else//说明以及装满一行了
                        {

                            // The character that overflowed is moved to the next line. For
                            // example, at width 440 a CJK character of width 30 makes 470; its
                            // bytes (2 in GBK) are taken off Length1, kid points at it, and b--
                            // makes the loop measure it again as the first character of the next
                            // line.
                            str2 = s1.Substring(kid, b - kid);
                            if (Linewidth != 449)
                            {
                                if (E1 == EEncoding.BigUnicode || E1 == EEncoding.Unicode)
                                {
                                    Length1 -= 2;
                                }
                                else if (E1 == EEncoding.Utf8)
                                {
                                    if (s1[b] < 127)
                                    {
                                        Length1 -= 1;
                                    }
                                    else
                                    {
                                        Length1 -= 3;
                                    }
                                }
                                else if (E1 == EEncoding.Gbk)
                                {
                                    if (s1[b] < 127)
                                    {
                                        Length1 -= 1;
                                    }
                                    else
                                    {
                                        Length1 -= 2;
                                    }
                                }
                                kid = b;//下标要抛回去
                                b--;// 最后的一个字母要抛回上一个行                        
                            }
                            else
                            {
                                kid = b + 1;
                            }
                        }
                        #endregion
                        // Width restarts for the next line, and the line's TextBlock is placed
                        // before lstring and loffset are updated, so all three use the same index.
                        Linewidth = 0;
                        SetstringToList(str2,iInsert);
                        if (iReadWoard == -1)//如果是跳转的
                        {
                            //倒过来的8
                            lstring.Insert(iInsert, str2);//添加到一行的list字符串

                            // Backward reads insert each line at iInsert and then the start of the
                            // following line at iInsert + 1, so loffset[i] stays the start of
                            // lstring[i].
                            loffset.Insert(iInsert = iInsert + 1, Length1);

                        }
                        else
                        {//正着读的进行
                            lstring.Add(str2);//添加到一行的list字符串
                            loffset.Add(Length1);//添加到一行的list字符串
                        }
                    }
                }
                #endregion
                b++;
            }
        }
        /// <summary>
        /// 把字符串保存在list里面
        /// </summary>
        /// <param name="st1">读取的字符段</param>
        private void SetstringToList(string st1, int InsertList = 0)
        {
            
            // Builds one line's TextBlock with a 30-pixel left margin. Each call also recolours
            // the list, progress text and clock to match the background.
            TextBlock tb2 = new TextBlock();
            
            tb2.Margin = new Thickness(30, 0, 0, 0);
            Brush brs2 = new SolidColorBrush(Colors.Black);
            //根据设置信息获取字体大小
            tb2.FontSize = FontSize;
            //根据背景色保存的值来设置前景色
            if (setS.BK_Path == "b1")
            {
                brs2 = new SolidColorBrush(Colors.Gray);
            }
            if (setS.BK_Path == "bg1")
            {
                brs2 = new SolidColorBrush(Colors.Black);
            }
            if (setS.BK_Path == "bg3")
            {
                brs2 = new SolidColorBrush(Colors.Black);
            }
            if (setS.BK_Path == "bg4")
            {
                brs2 = new SolidColorBrush(Colors.Black);
            }
            if (setS.BK_Path == "bg5")
            {
                brs2 = new SolidColorBrush(Colors.Gray);
            }
            this.BookView.Foreground = brs2;
            this.SChed_text.Foreground = brs2;
            this.Timerg.Foreground = brs2;
            tb2.Foreground = brs2;
            
            //加载预给字符
            tb2.Text = st1;
            //展示值
            if (iReadWoard == -1)
            {
                // Backward reads insert at the given index, and tt keeps the list's first
                // TextBlock; forward reads ignore InsertList and append.
                BookView.Items.Insert(InsertList ,tb2);
                this.tt = (TextBlock)BookView.Items[0];
            }
            else
            {
                BookView.Items.Add(tb2);
            }
        }
        /// <summary>
        /// 
        /// 读取的字符段的偏移量
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="start">重新计算和在0一样的基础上进行混乱</param>
        /// <param name="E1">不同的编码取不同的方式读取字符</param>
        /// <param name="by1">读取的字节</param>
        private void readFromPos(long Position, ref int start, EEncoding E1, byte[] by1)
        {
            // Sets start to the number of leading bytes of by1 to skip so that decoding begins on
            // a character boundary; Position is the file offset of by1[0].
            switch (E1)
            {
                case EEncoding.Unicode:
                     // UTF-16 characters start on even offsets, so a chunk read from offset 1001
                     // skips one byte.
                     if (Position % 2 != 0)
                    {
                        start = start + 1;
                    }
                    break;
                case EEncoding.BigUnicode:
                    if (Position % 2 != 0)
                    {
                        start = start + 1;
                    }
                    break;
                case EEncoding.Gbk:
                    // The first ASCII byte's index decides the start: bytes A1 41 put it at index
                    // 1, so one byte is skipped, while B0 A1 41 put it at index 2 and nothing is
                    // skipped. If no byte is below 127, nothing is skipped.
                    for (int i = 0; i < by1.Length; i++)
                    {
                        if (by1[i] < 127)
                        {
                            if (i % 2 == 0)
                            {
                                return;
                            }
                            else
                            {
                                start = start + 1;
                                return;
                            }
                        }
                    }
                    break;
                case EEncoding.Utf8:
                    if (by1 != null)
                    {
                        int i = 0;
                        int k, t;
                        // Leading bytes from 0x80 to 0xBF are skipped until an ASCII byte or a
                        // lead byte appears. For 88 E4 B8 AD, one byte is skipped and decoding
                        // starts at E4.
                        while (i < by1.Length)
                        {
                            k = by1[i];
                            t = k & 0x00ff; // 进行与运算
                            if (t < 127)
                            {
                                return;  //ASCII 码
                            }
                            if ((t & 0xbf) != t)
                            {
                                break; //不是 UTF8
                            }
                            start = start + 1;
                            i++;
                        }
                    }
                    break;
            }
        }
            
        /// <summary>
        /// 向前进行按钮 
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer sc2 = FindChildOfType<ScrollViewer>(BookView);
            //只调用跳转
            sc2.ScrollToVerticalOffset(3);

        }
        /// <summary>
        /// Next line index for button2_Click; each click scrolls to it and then moves it one line
        /// on, starting at 0.
        /// </summary>
        int kd = 0;
        
       


        /// <summary>
        /// 向前跳转的按钮 
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer sc2 = FindChildOfType<ScrollViewer>(BookView);
            //只调用跳转
            sc2.ScrollToVerticalOffset(kd++);

        }
        /// <summary>
        /// 长按时打开设置
        /// </summary>
        private void BookView_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A long press builds a fresh bookmark popup, stops the clock, vibrates briefly and
            // slides the settings in with the application bar.
            Event_BookMarker();
            dt.Stop();
            Microsoft.Devices.VibrateController vc = Microsoft.Devices.VibrateController.Default;

            // Vibrate the phone for 100 milliseconds.
            vc.Start(TimeSpan.FromMilliseconds(100));
            
            PopSetting.IsOpen = true;
            set.Comeon.Begin();
            ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// 页面跳转时的保存
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // A null s1 also covers the back key, which has already saved, closed the stream and
            // cleared s1, so nothing is saved twice.
            if (s1 == null) //如果根本没有读 取过，则不进行下面     
            {
                return;
            }
            AutoSaveBookStates();
        }
        /// <summary>
        /// 页面保存
        /// </summary>
        private void AutoSaveBookStates()
        {
           
            // The top line's offset is always saved, and so is the offset 20 lines above it when
            // FirstLine is 20 or more; bgin starts reading there and scrolls down 20 lines. Below
            // 20, both values are the same.
            currSt.iPosition = loffset[this.FirstLine];
            if (FirstLine >= 20)//如果跳转的为20，为了防止出错，以防为0
            {
                currSt.iLast_20_iPotion = loffset[FirstLine - 20];
            }
            else
            {
                currSt.iLast_20_iPotion =currSt.iPosition;
            }
            currSt.filesize = is4.Length;
            currSt.FirstLine = lstring[this.FirstLine];
            currSt.SSchedule = DSchedule;
            //读取最近看的
            if (settings.Contains("READHISTORY_ALLBOOKNAME"))
            {
                App.LReadhiy = ((List<string>)settings["READHISTORY_ALLBOOKNAME"]);
            }
            //获取保存的索引值
            int ifo = App.LReadhiy.IndexOf(App.sBookName);
            //为-1的时候就是没有，%0的时候就有
            if (ifo != -1)
            {
                App.LReadhiy.RemoveAt(ifo);
            }

            // The book moves to the front of the reading history, and any earlier entry for it is
            // removed first, so [A, B, C] read at B becomes [B, A, C].
            App.LReadhiy.Insert(0, App.sBookName);
            settings["READHISTORY_ALLBOOKNAME"] = App.LReadhiy;
            settings[App.sBookName] = currSt;
            
            settings["SettingALLBook"] = setS;//保存设置值
            settings.Save();
            // The page is being left: the clock stops and the book file is released. bgin starts
            // and opens both again if the page is shown again.
            dt.Stop();
            is4.Dispose();
            is4 = null;
            


        }
        //方便调用
        private TextBlock tt;
        /// <summary>
        /// 保存签
        /// </summary>
        private void SaveBookSigh(object sender, EventArgs e)
        {
            // The bookmark is the byte offset of the line at the top of the view, so a bookmark
            // jump lays out from that same line.
            currSt.Bookm.Add(loffset[this.FirstLine]);
            currSt.filesize = is4.Length;
            settings[App.sBookName] = currSt;
            settings.Save();
            BitmapImage bm = new BitmapImage(new Uri("Images/cover_unknown.png", UriKind.Relative));
            ToastPrompt toast =new ToastPrompt
            {
                Title = "书签",
                Message = "保存成功",
                ImageSource=bm
            };
            // The settings popup is closed while the toast is shown and then reopened, and a new
            // bookmark popup is built after the save.
            PopSetting.IsOpen = false;
            toast.Show();
            PopSetting.IsOpen = true;
            Event_BookMarker();
            
        }
        /// <summary>
        /// 书签实现
        /// </summary>
        private void Event_BookMarker()
        {
            PopBookMarker = new Popup();
            BMer = new BookMarker();
            PopBookMarker.Child = BMer;
            BMer.ScheduleOne += new Schedule2(ScheduleEvent);
        }
        /// <summary>
        /// 打开书签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBookMarker(object sender, EventArgs e)
        {
            // Opening bookmarks replaces the settings popup, restarts the clock and hides the
            // application bar.
            PopSetting.IsOpen = false;
            dt.Start();
            this.ApplicationBar.IsVisible = false;
            PopBookMarker.IsOpen = true;
        }
        /// <summary>
        /// 按返回键时收集信息
        /// </summary>
        private void HorizontalTxtReader_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back key first closes the bookmark popup, then the settings popup, cancelling
            // navigation each time; only when neither is open does it save and leave.
            if (PopBookMarker.IsOpen)
            {
                 e.Cancel = true;
                 PopBookMarker.IsOpen = false;
                 return;
            }
            if (PopSetting.IsOpen)
            {
                set.Goout.Begin();
                ApplicationBar.IsVisible = false;
                e.Cancel = true;
                return;
            }
            AutoSaveBookStates();
            s1 = null;
        }
        /// <summary>
        /// 单击程序主体的内容
        /// </summary>
        private void BookView_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Taps below y = 400 page forward and taps above page back; a tap at exactly 400, or
            // any tap while settings are open, does nothing.
            Point p = e.GetPosition(null);
            if (PopSetting.IsOpen)
            {
                return;
            }
            TextBlock t1 = (TextBlock)BookView.Items[0];
            // A page move is one line less than a screenful, so one line stays visible: a
            // 700-pixel list with 40-pixel lines moves 16 lines. Forward stops at the scrollbar
            // maximum and back stops at 0.
            int b = (int)(BookView.Height / t1.ActualHeight) - 1;
            //页面是在一个大的页面中的，大页面的小页面包含更多的小页面，
            if (p.Y > 400)
            {
                double h = (double)sc1.GetValue(RangeBase.MaximumProperty);
                
                ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
                if ((sc.VerticalOffset + b) > h)
                {
                    sc.ScrollToVerticalOffset(h);
                }
                else
                {

                    sc.ScrollToVerticalOffset(sc.VerticalOffset + b);
                }

            }
            else if (p.Y < 400)
            {
                ScrollViewer sc = FindChildOfType<ScrollViewer>(BookView);
                //计算现在的位置
                double offsetHeight = (sc.VerticalOffset - b);
                if (offsetHeight < 0)
                {
                    sc.ScrollToVerticalOffset(0);
                }
                else
                {
                    sc.ScrollToVerticalOffset(offsetHeight);
                }
            }
        }

        private void Theme_Click(object sender, EventArgs e)
        {
            // Each button switches the settings control to another panel and plays its entry
            // animation again.
            set.Theme();
            set.Comeon.Begin();
        }

        private void Schedule1_Click(object sender, EventArgs e)
        {
            set.ScheduleJump();
            set.Comeon.Begin();
        }
    }
}
