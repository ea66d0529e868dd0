/*
 * Holds app-wide static state that pages share (the current book name, the local book list, one
 * page-detail record, the all-books catalog and a read-history list) and sets up the phone frame.
 * The constructor hooks the unhandled-exception handler, loads the XAML and then builds a
 * TransitionFrame. That frame becomes the RootVisual on its first Navigated event and then
 * unsubscribes. With a debugger attached, failures break into the debugger, and the frame-rate
 * counter is shown and idle detection is disabled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using Microsoft.Phone.Info;
namespace text2
{
    /// <summary>
    /// Pairs a numeric id with a WriteableBitmap; App.bookdetail keeps one such record in a static
    /// so any page can read it.
    /// </summary>
    public class BookDetail_pageInformation_Page
    {
        public int id { get; set; }
        public System.Windows.Media.Imaging.WriteableBitmap wr { get; set; }
    }
    public partial class App : Application
    {
        public static string sBookName { get; set; }
        public static List<LocationBookList> lLocationBook { get; set; }
        public static BookDetail_pageInformation_Page bookdetail { get; set; }

        public static long ii;
        /// <summary>
        /// Created eagerly, so its ALLBookName list can be used before any page assigns a new
        /// catalog.
        /// </summary>
        public static AllBook C_allbook = new AllBook();
        /// <summary>
        /// Makes InitializePhoneApplication build the frame and attach its handlers only once, even
        /// if it is called again.
        /// </summary>
        private bool phoneApplicationInitialized = false;
        public PhoneApplicationFrame RootFrame { get; private set; }

        public static List<string> LReadhiy=new List<string>();
        public App()
        {

            this.UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
                // Disabling idle detection keeps the phone from locking the screen while a
                // debugger is attached.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Also disabled at every launch, debugger or not, so the screen does not lock while
            // the app runs.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }
        public static void  Quit()
		{
			int[] objs = new int[2];
			objs[2] = 0;
		}

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;
            // RootVisual is not set here; it is assigned only after the frame finishes its first
            // navigation.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs on the first Navigated event only, because removing the handler below means
            // later navigations skip this assignment.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
