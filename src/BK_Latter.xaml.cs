/*
 * Keeps the page in a loading state until changel swaps the progress bar for the text block, shows
 * a background image from the app's resources and starts the exitd animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
namespace text2
{
	public partial class BK_Latter : PhoneApplicationPage
    {
        private void completed(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
        }
        public BK_Latter()
        {
            InitializeComponent();
            // The text block is detached here so it stays hidden until changel adds it back, so
            // changel expects it not to be a child yet.
            LayoutRoot.Children.Remove(textBlock1);
           
        }
        public void changel()
        {
            LayoutRoot.Children.Remove(progressBar1);
            LayoutRoot.Children.Add(textBlock1);
            BitmapImage mybtm = new BitmapImage(new Uri("/text2;component/Images/bg.jpg",UriKind.Relative));
            image1.Source = mybtm;
            exitd.Begin();
        }
     }
}
