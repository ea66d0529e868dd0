// Stand-in for the Coding4Fun toolkit's prompts (Coding4Fun.Phone.Controls): showing one prints it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt : Control
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public ImageSource ImageSource { get; set; }
        /// <summary>
        /// Prints to the console instead of showing Coding4Fun's on-screen toast popup.
        /// </summary>
        public void Show() { Console.WriteLine("Toast: " + Title + " / " + Message); }
    }

    public class AboutPrompt : Control
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string VersionNumber { get; set; }
        public void Show() { Console.WriteLine("About: " + Title + " / " + Body + " / " + VersionNumber); }
    }
}
