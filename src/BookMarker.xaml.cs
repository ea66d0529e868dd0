/*
 * Shows the bookmarks saved for the current book (App.sBookName) as percentages of the file size,
 * reports a tapped bookmark's position through ScheduleOne, and deletes bookmarks from a context
 * menu. The SaveSchedult loaded from application settings is the shared state. Its Bookm list and
 * the ListBox rows are built in the same order, so a row index is also a Bookm index. Each
 * deletion writes the settings back before the list is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
namespace text2
{
    /// <summary>
    /// 标签页，记载有所有的标签。
    /// </summary>
    public partial class BookMarker : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        IsolatedStorageSettings setting = IsolatedStorageSettings.ApplicationSettings;
        long sBookMarker;//标签所存储的位置
        //标签的存储种类定义了一个自定义的类
        List<neirong> l1;
        SaveSchedult sa = new SaveSchedult();//存储标签的类
        int iSelectedIndex = -1;
        /// <summary>
        /// 返回所选定标签的位置事件
        /// </summary>
        public event Schedule2 ScheduleOne;
        public BookMarker()
        {
            InitializeComponent();
            ListSourceReLoading();
            listBox1.SetValue(Microsoft.Phone.Controls.TiltEffect.IsTiltEnabledProperty, true);
        }
        /// <summary>
        /// 重载数据源事件
        /// </summary>
        void ListSourceReLoading()
        {
            // A fresh list is made on each load; when no bookmarks are stored the early returns
            // leave ItemsSource unassigned.
            l1 = new List<neirong>();
            if (setting.Contains(App.sBookName))  //有存储的标签时调用设置的标签存储
            {
                sa = (SaveSchedult)setting[App.sBookName];
            }
            else
            {
                return;
            }
            if (sa.Bookm.Count == 0)  //标签个数为0
            {
                return;
            }
            //设置ListBox的数据源
            neirong m2;
            foreach (long i in sa.Bookm)
            {
                m2 = new neirong();
                // Position as a share of sa.filesize, with two decimals: position 2500 of 10000
                // gives "25.00%".
                m2.Mark = (i * 100.00 / sa.filesize).ToString("0.00") + "%";
                l1.Add(m2);
            }
            listBox1.ItemsSource = l1;
        }
        /// <summary>
        /// 当选中某一标签的时候，返回该标签所在的位置，跳转到对应的页面
        /// </summary>
        void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            // SelectedIndex is -1 when nothing is selected, which the check below ignores.
            int i = list.SelectedIndex;
            if (i < 0)
            {
                return;
            }
            sBookMarker = sa.Bookm[i];
            // Passes the stored position, with a second argument of 0, to whoever handles
            // ScheduleOne.
            ScheduleOne(sBookMarker,0);
        }
        /// <summary>
        /// 删除所选定的标签
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // The tapped menu item's DataContext is the row's neirong, which leads to its
            // container and from there to the row index.
            ListBoxItem lbi =
             listBox1.ItemContainerGenerator.
            ContainerFromItem((sender as Microsoft.Phone.Controls.MenuItem).DataContext)
            as ListBoxItem;
            int iIndex = listBox1.ItemContainerGenerator.
            IndexFromContainer(lbi);
            if (iIndex < 0)
            {
                return;
            }
            sa.Bookm.RemoveAt(iIndex);

            // Clearing first means that when the last bookmark goes, the early return in
            // ListSourceReLoading leaves the list empty rather than still showing the removed row.
            listBox1.ItemsSource = null;
            setting[App.sBookName] = sa;
            setting.Save();
            ListSourceReLoading();
        }
    }
    /// <summary>
    /// 标签的数据索引
    /// </summary>
    public class neirong
    {
        public string Mark { get; set; }
    }
}
