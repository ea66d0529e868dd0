/*
 * Page whose single button opens the Epuber page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace text2
{
    public partial class textsssssss : PhoneApplicationPage
    {
        public textsssssss()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The relative URI resolves from the application root, so the leading slash targets
            // Epuber.xaml at the top level.
            NavigationService.Navigate(new Uri("/Epuber.xaml", UriKind.Relative));
        }
    }
}
