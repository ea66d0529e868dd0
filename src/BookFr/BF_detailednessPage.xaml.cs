/*
 * Shows one book's details. On load it requests the record for App.bookdetail.id from the book
 * API. When the JSON arrives it fills the name, author and intro text blocks. The cover is not
 * downloaded again: it is the bitmap that BookfridMenu decoded and stored in App.bookdetail.wr
 * before navigating here.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Microsoft.Phone.Shell;

namespace text2.BookFr
{
    public partial class BF_detailednessPage : PhoneApplicationPage
    {
        public BF_detailednessPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            WebClient wb = new WebClient();
            WebHeaderCollection wcollction = new WebHeaderCollection();

            // The API request carries the app identifier in the User-Agent header, as every
            // request in BookfridMenu does.
            wcollction[HttpRequestHeader.UserAgent] = "YOUR_APP_ID";


            wb.Headers = wcollction;

            wb.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wb_detailed_DownloadStringCompleted);

            // With an id of 0 no request is sent, so the completion handler never runs and the
            // fields stay blank.
            if(App.bookdetail.id!=0)
            wb.DownloadStringAsync(new Uri("http://api.shupeng.com/book?id=" + App.bookdetail.id));

        }
        private void wb_detailed_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A request that fails, e.g. with no network, leaves the page empty.
            if (e.Error != null)
                return;
            BookDetail Obookdetial = (BookDetail)JsonConvert.DeserializeObject(e.Result, typeof(BookDetail));
            // The cover is null when its download failed on the list page, so the image stays
            // empty then.
            image1.Source = App.bookdetail.wr;
            Bookname.Text = Obookdetial.result.name;
            anthor.Text = Obookdetial.result.author;
            intro.Text = Obookdetial.result.intro;
        }
    }
}
