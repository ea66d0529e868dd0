/*
 * A reading page with a menu list and a bookmark list that acts only by raising events. A tapped
 * menu item raises menu_reader with its index, and a tapped bookmark raises sine_reader. A
 * bookmark's context-menu item raises delete_booksign with that bookmark's index. The events are
 * invoked directly, so a subscriber must be attached before the lists are used. EpubSign and
 * Epubcatalog give the shapes of bookmark and catalog entries.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.IO;
using System.IO.IsolatedStorage;
using HtmlAgilityPack;

namespace text2
{
    //书签列表类
    public class EpubSign
    {
        public string Title { get; set; }//书签标题
        public string Path { get; set; }//html文件名称
        public int iCoverflg { get; set; }
        public int i { get; set; }
        public int ipageflg { get; set; }
        public string sched { get; set; }
     
    }

    //电子书目录类
    public class Epubcatalog
    {
        public string Everycatalog { get; set; }//目录名称
        public string Path { get; set; }//每个目录的路径
    }


    //删除列表传递的多个参数，为上下文关联准备
    public class tt
    {
        public string path { get; set; }
        public int ni { get; set; }
    }

    public partial class EpubMemu_Pop : PhoneApplicationPage
    {
        //删除书签事件，继续之前做保存动作
        public event delete_booksign delete_booksign;
        public event menu_reader menu_reader;
        //点击书签，用于跳转页面
        public event sine_reader sine_reader;

        private System.IO.IsolatedStorage.IsolatedStorageSettings setting = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
        SaveSchedult sa = new SaveSchedult();

        //构造函数，开启列表的倾斜效果。
        public EpubMemu_Pop()
        {
            InitializeComponent();
            

            // Both lists get the tilt effect on their items.
            this.Menu_list.SetValue(TiltEffect.IsTiltEnabledProperty, true);
            this.BookSign_list.SetValue(TiltEffect.IsTiltEnabledProperty, true);          
        }

        //点击阅读菜单的3个选项，并回掉
        private void Menu_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox l1 = sender as ListBox;
            int n1 = l1.SelectedIndex;
            // A cleared selection (-1) names no menu option, so nothing is raised.
            if (n1 == -1)
                return;

            // The receiver maps the index to one of the menu options.
            this.menu_reader(n1);
        }

        //点击书签，并回掉    
        private void BookSign_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox l1 = sender as ListBox;
            int n1 = l1.SelectedIndex;
            // As in Menu_list, a cleared selection (-1) names no bookmark.
            if (n1 == -1)
                return;

            sine_reader(n1);
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The context-menu item's DataContext is the bookmark entry itself. Mapping it to its
            // container gives its position in the list.
            ListBoxItem container = BookSign_list.ItemContainerGenerator.ContainerFromItem
            ((sender as Microsoft.Phone.Controls.MenuItem).DataContext) as ListBoxItem;
            int n1 = BookSign_list.ItemContainerGenerator.IndexFromContainer(container);
            // The index is -1 when no container is found for the entry, and then nothing is
            // deleted.
            if (n1 < 0)
                return;
            delete_booksign(n1);

        }
    }

}
