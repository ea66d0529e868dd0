/*
 * Builds three book tiles in code when the page loads, and when a tile is tapped it opens the
 * reader page with a book file name in the query string. The load handler adds the tiles to grid1
 * in a fixed order. The press handlers rely on that order: they reach the first tile through
 * grid1.Children[0] to shift it, fade it and put it back as press feedback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using Microsoft.Phone.Notification;
using Coding4Fun.Phone.Controls;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
namespace text2
{
    public partial class BookPage : PhoneApplicationPage
    {
      
        public BookPage()
        {
            InitializeComponent();
        }
        
       

   
      
       

        private void load(object sender, RoutedEventArgs e)
        {
            // Loaded fires again on every return to this page; the tiles are added once.
            if (grid1.Children.Count != 0)
                return;
            // Each tile gets a title, a message naming the text encoding of its book, a background
            // brush, its own margin, the same image and a pair of press handlers.
            HubTile h1 = new HubTile();
            h1.Title = "商海沉浮";
            h1.Message = "这本的编码是unicode";
            Brush b = new SolidColorBrush(Colors.DarkGray);
            h1.Background = b;
           // Thickness is a struct, so assigning p to Margin copies it, and reusing p for later
           // tiles does not move earlier ones. For example, h1 keeps Left -300 and Top -300 after
           // p.Left becomes 200 for h2; h3 then uses -300 and 300.
           Thickness p = new Thickness();
           p.Left=-300;
            p.Top=-300;
            h1.Margin = p;
            grid1.Children.Add(h1);
            BitmapImage bi = new BitmapImage(new Uri("StaticImage/12.jpg", UriKind.Relative));
            h1.Source = bi;
            h1.MouseLeftButtonDown+=new MouseButtonEventHandler(h1_MouseLeftButtonDown);
            h1.MouseLeftButtonUp+=new MouseButtonEventHandler(h1_MouseLeftButtonUp);
            HubTile h2 = new HubTile();
            h2.Title = "战争幻想";
            h2.Message = "这本的编码是gb2312";
              b=new SolidColorBrush(Colors.Blue);
            h2.Background = b;
          
           p.Left=200;
            p.Top=-300;
            h2.Margin = p;
            grid1.Children.Add(h2);
            bi = new BitmapImage(new Uri("StaticImage/12.jpg", UriKind.Relative));
            h2.Source = bi;
            h2.MouseLeftButtonDown += new MouseButtonEventHandler(h2_MouseLeftButtonDown);
            h2.MouseLeftButtonUp += new MouseButtonEventHandler(h2_MouseLeftButtonUp);
            HubTile h3 = new HubTile();
            h3.Title = "超级神医";
            h3.Message = "这本的编码是utf 无bom";
              b=new SolidColorBrush(Colors.Green);
            h3.Background = b;
            
           p.Left=-300;
            p.Top=300;
            h3.Margin = p;
            grid1.Children.Add(h3);
            bi = new BitmapImage(new Uri("StaticImage/12.jpg", UriKind.Relative));
            h3.Source = bi;
            h3.MouseLeftButtonDown += new MouseButtonEventHandler(h3_MouseLeftButtonDown);
            h3.MouseLeftButtonUp += new MouseButtonEventHandler(h3_MouseLeftButtonUp);
        }

        private void h2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// For h2, navigation happens on release, passing tahao.txt as BookName_Start for
        /// TxtReader.xaml to open.
        /// </summary>
        private void h2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/TxtReader.xaml?BookName_Start=tahao.txt", UriKind.Relative));
        }

        /// <summary>
        /// Releasing h3 moves the first tile, not h3, to Left 310 and Top -290 at 0.4 opacity; by
        /// then the press handler has already started navigation with made.txt.
        /// </summary>
        private void h3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HubTile h1 = grid1.Children[0] as HubTile;
            
           Thickness p = new Thickness();
            p.Left=310;
            p.Top=-290;
            h1.Margin = p;
            h1.Opacity = 0.4;
        }

        private void h3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            NavigationService.Navigate(new Uri("/TxtReader.xaml?BookName_Start=made.txt", UriKind.Relative));
        }

        /// <summary>
        /// Restores the load-time margin (-300, -300) and full opacity before opening nihao.txt, so
        /// the tile looks normal when the user comes back to this page.
        /// </summary>
        private void h1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HubTile h1 = grid1.Children[0] as HubTile;
            Thickness p = new Thickness();
            p.Left=-300;
            p.Top=-300;
            h1.Margin = p;
            h1.Opacity = 1;
            NavigationService.Navigate(new Uri("/TxtReader.xaml?BookName_Start=nihao.txt", UriKind.Relative));
        }

        /// <summary>
        /// Press feedback changes both margins of the first tile from -300 to -290 and fades it to
        /// 0.4; the release handler undoes both.
        /// </summary>
        private void h1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HubTile h1 = grid1.Children[0] as HubTile;
            Thickness p = new Thickness();
            p.Left = -290;
            p.Top = -290;
            h1.Margin = p;
            h1.Opacity = 0.4;
        }
       
    }
}
