// Stand-in for the phone's shell: it starts text2 as the phone does (the app's folder is the current
// directory, App.xaml loads, Launching is raised, the root frame opens the manifest's page), then
// takes typed touches, one command a line, and after each prints the screen. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneHost
{
    /// <summary>
    /// The book taps on this line are never checked against the screen position: Tap finds its
    /// element by name and then through Hit. The point only goes into the Tap event's arguments,
    /// and it is 240,400 when no point is given. On a phone, the element hit is whatever lies under
    /// the finger.
    /// </summary>
    public static class Program
    {
        const int QuietMs = 300;
        static readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        static bool ended;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            DeviceNetworkInformation.IsNetworkAvailable = !args.Contains("--offline");
            dispatcher.Attach();
            try
            {
                dispatcher.BeginInvoke(Start);
                Settle();
                Print();
                string line;
                while (!ended && (line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    Console.WriteLine("> " + line);
                    string[] words = line.Split(' ');
                    dispatcher.BeginInvoke(() => Execute(words[0], words.Skip(1).ToArray()));
                    Settle();
                    if (!ended)
                    {
                        Print();
                    }
                }
                if (!ended)
                {
                    Quit();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("The app ended on an unhandled exception: " + ex);
                return 1;
            }
        }

        /// <summary>Creates App, raises Launching and opens the manifest's first page.</summary>
        static void Start()
        {
            Assembly app = Assembly.Load("text2");
            Activator.CreateInstance(app.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)));
            PhoneApplicationService.Current.Launch();
            XDocument manifest;
            using (Stream s = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
            {
                manifest = XDocument.Load(s);
            }
            string page = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            PhoneApplicationFrame.Root.Navigate(new Uri("/" + page, UriKind.Relative));
        }

        /// <summary>Runs the queued work until the queue stays empty for a moment and no web request is out.</summary>
        static void Settle()
        {
            DateTime giveUp = DateTime.UtcNow.AddSeconds(60);
            while (!ended && (dispatcher.RunOne(QuietMs) || (dispatcher.Pending > 0 && DateTime.UtcNow < giveUp)))
            {
            }
        }

        static void Quit()
        {
            PhoneApplicationService.Current.Close();
            IsolatedStorageSettings.ApplicationSettings.Save();
            ended = true;
            Console.WriteLine("The app has closed.");
        }

        static PhoneApplicationPage Page { get { return (PhoneApplicationPage)PhoneApplicationFrame.Root.Content; } }

        /// <summary>A command the shell cannot carry out: it says so, and the app goes on.</summary>
        class ShellError : Exception
        {
            public ShellError(string message) : base(message) { }
        }

        static void Execute(string command, string[] a)
        {
            try
            {
                Do(command, a);
            }
            catch (ShellError ex)
            {
                Console.WriteLine("shell: " + ex.Message);
            }
        }

        static void Do(string command, string[] a)
        {
            switch (command)
            {
                case "show":
                    break;
                case "tap":
                    Tap(Find<FrameworkElement>(a, 0), a.Length > 2 ? new Point(Number(a, 1), Number(a, 2)) : new Point(240, 400));
                    break;
                case "hold":
                    Press(Hit(Find<FrameworkElement>(a, 0)), "Hold");
                    break;
                case "select":
                    Selector selector = Find<Selector>(a, 0);
                    int index = (int)Number(a, 1);
                    if (index < 0 || index >= selector.Containers.Count)
                    {
                        throw new ShellError(a[0] + " has no row " + index);
                    }
                    selector.SelectedIndex = index;
                    break;
                case "menu":
                    Menu(a);
                    break;
                case "type":
                    TextBox box = Find<TextBox>(a, 0);
                    box.RaiseRouted("GotFocus", new RoutedEventArgs());
                    // The whole text is set in one assignment after GotFocus. Typing on a phone
                    // changes the text one key at a time.
                    box.Text = string.Join(" ", a.Skip(1));
                    break;
                case "slide":
                    RangeBase slider = Find<RangeBase>(a, 0);
                    // The value jumps straight to its target, then one MouseMove and the end
                    // events follow. On a phone, a slide moves the thumb through the values in
                    // between.
                    slider.Value = Number(a, 1);
                    slider.RaiseRouted("MouseMove", new MouseEventArgs());
                    slider.RaiseRouted("ManipulationCompleted", new ManipulationCompletedEventArgs());
                    slider.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs());
                    break;
                case "scroll":
                    Find<ListBox>(a, 0).VerticalBar.Value = Number(a, 1);
                    break;
                case "flick":
                    Vector2 flick = new Vector2((float)Number(a, 1), (float)Number(a, 2));
                    TouchPanel.Queue(GestureType.Flick, flick);
                    Hit(Find<FrameworkElement>(a, 0)).RaiseRouted("ManipulationCompleted", new ManipulationCompletedEventArgs());
                    break;
                case "drag":
                    Drag(Find<FrameworkElement>(a, 0), new Point(Number(a, 1), Number(a, 2)));
                    break;
                case "pinch":
                    FrameworkElement pinched = Find<FrameworkElement>(a, 0);
                    Pinch(Number(a, 1));
                    Hit(pinched).RaiseRouted("ManipulationCompleted", new ManipulationCompletedEventArgs());
                    break;
                case "appbar":
                    AppBar(string.Join(" ", a));
                    break;
                case "back":
                    if (!Page.BackKey())
                    {
                        if (PhoneApplicationFrame.Root.BackStack.Count > 0)
                        {
                            PhoneApplicationFrame.Root.GoBack();
                        }
                        else
                        {
                            Quit();
                        }
                    }
                    break;
                case "open":
                    PhoneApplicationFrame.Root.Navigate(new Uri(Arg(a, 0), UriKind.Relative));
                    break;
                case "answer":
                    MessageBox.Answers.Enqueue(Arg(a, 0) == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK);
                    break;
                case "wait":
                    DateTime until = DateTime.UtcNow.AddMilliseconds(Number(a, 0));
                    while (DateTime.UtcNow < until && !ended)
                    {
                        dispatcher.RunOne((int)Math.Max(1, (until - DateTime.UtcNow).TotalMilliseconds));
                    }
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    throw new ShellError("unknown command " + command);
            }
        }

        static string Arg(string[] a, int i)
        {
            if (i >= a.Length)
            {
                throw new ShellError("the command wants more words");
            }
            return a[i];
        }

        static double Number(string[] a, int i)
        {
            double n;
            if (!double.TryParse(Arg(a, i), NumberStyles.Float, CultureInfo.InvariantCulture, out n))
            {
                throw new ShellError(a[i] + " is not a number");
            }
            return n;
        }

        static T Find<T>(string[] a, int i) where T : class
        {
            T found = Find(Arg(a, i)) as T;
            if (found == null)
            {
                throw new ShellError(a[i] + " is not a " + typeof(T).Name);
            }
            return found;
        }

        static void Press(UIElement target, string gesture)
        {
            target.RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs());
            target.RaiseRouted(gesture, new GestureEventArgs());
            target.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs());
        }

        /// <summary>The element under the finger: the innermost shown element at the start of the one named.</summary>
        static FrameworkElement Hit(FrameworkElement e)
        {
            FrameworkElement inner = e.VisualChildren.OfType<FrameworkElement>().FirstOrDefault(Shown);
            return inner == null ? e : Hit(inner);
        }

        static void Tap(FrameworkElement target, Point at)
        {
            FrameworkElement hit = Hit(target);
            hit.RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs());
            hit.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs());
            hit.RaiseRouted("Tap", new GestureEventArgs { Position = at });
            ToggleButton toggle = target as ToggleButton;
            if (toggle != null)
            {
                toggle.IsChecked = toggle is RadioButton || toggle.IsChecked != true;
            }
            if (target is ButtonBase)
            {
                target.Raise("Click", new RoutedEventArgs());
            }
        }

        /// <summary>Holds the element (or the list's item) to open its context menu, then chooses the entry.</summary>
        static void Menu(string[] a)
        {
            FrameworkElement target = Find<FrameworkElement>(a, 0);
            string header = Arg(a, 1 + (a.Length > 2 ? 1 : 0));
            if (a.Length > 2)
            {
                target = Find<ItemsControl>(a, 0).ItemContainerGenerator.ContainerFromIndex((int)Number(a, 1)) as FrameworkElement
                    ?? throw new ShellError(a[0] + " has no item " + a[1]);
            }
            FrameworkElement owner = Walk(target).FirstOrDefault(e => e.Attached.ContainsKey("ContextMenuService.ContextMenu"));
            if (owner == null)
            {
                throw new ShellError(a[0] + " has no context menu");
            }
            Press(owner, "Hold");
            ContextMenu menu = (ContextMenu)owner.Attached["ContextMenuService.ContextMenu"];
            MenuItem item = menu.Items.OfType<MenuItem>().FirstOrDefault(m => (m.Header as string) == header)
                ?? throw new ShellError("the menu has no " + header);
            item.Raise("Click", new RoutedEventArgs());
        }

        static void Drag(FrameworkElement target, Point by)
        {
            target = Hit(target);
            target.RaiseRouted("MouseLeftButtonDown", new MouseButtonEventArgs());
            // A single ManipulationDelta carries the whole move. The gesture listener gets one
            // DragDelta and one DragCompleted, both with empty arguments. A drag on a phone
            // reports many small deltas.
            target.RaiseRouted("ManipulationDelta", new ManipulationDeltaEventArgs { DeltaManipulation = new ManipulationDelta { Translation = by } });
            for (DependencyObject o = target; o != null; o = (o as FrameworkElement)?.Parent)
            {
                object listener;
                if (o.Attached.TryGetValue("GestureService.GestureListener", out listener))
                {
                    ((GestureListener)listener).Raise("DragDelta", new DragDeltaGestureEventArgs());
                    ((GestureListener)listener).Raise("DragCompleted", new DragCompletedGestureEventArgs());
                    break;
                }
            }
            target.RaiseRouted("ManipulationCompleted", new ManipulationCompletedEventArgs());
            target.RaiseRouted("MouseLeftButtonUp", new MouseButtonEventArgs());
        }

        /// <summary>Two fingers go down 200 apart and move to 200 times the factor apart.</summary>
        static void Pinch(double factor)
        {
            // Only two touch frames are reported, with both fingers on y=400 and centred on x=240.
            // For factor 2 the fingers go down at 140 and 340, then move to 40 and 440. A pinch on
            // a phone reports many frames.
            foreach (var frame in new[] { Tuple.Create(TouchAction.Down, 100.0), Tuple.Create(TouchAction.Move, 100 * factor) })
            {
                var e = new TouchFrameEventArgs();
                e.Points.Add(new TouchPoint { Action = frame.Item1, Position = new Point(240 - frame.Item2, 400) });
                e.Points.Add(new TouchPoint { Action = frame.Item1, Position = new Point(240 + frame.Item2, 400) });
                Touch.Report(e);
            }
        }

        static void AppBar(string text)
        {
            IApplicationBar bar = Page.ApplicationBar;
            if (bar == null || !bar.IsVisible)
            {
                throw new ShellError("the application bar is not shown");
            }
            ApplicationBarMenuItem item = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>())
                .FirstOrDefault(b => b.Text == text) ?? throw new ShellError("the application bar has no " + text);
            item.OnClick();
        }

        /// <summary>
        /// The shown element with that x:Name or text, open popups first; then any element of that name. A popup
        /// as large as the screen leaves nothing under it to touch.
        /// </summary>
        static FrameworkElement Find(string name)
        {
            var layers = new List<FrameworkElement>();
            foreach (FrameworkElement layer in Popups().Reverse().Select(p => p.Child).Concat(new[] { Page }).OfType<FrameworkElement>())
            {
                layers.Add(layer);
                if (layer != Page && Walk(layer).Any(e => e.ActualWidth >= 480 && e.ActualHeight >= 800))
                {
                    break;
                }
            }
            List<FrameworkElement> all = layers.SelectMany(Walk).ToList();
            FrameworkElement found = all.FirstOrDefault(e => Shown(e) && (e.Name == name || Text(e) == name))
                ?? all.FirstOrDefault(e => e.Name == name);
            if (found == null)
            {
                throw new ShellError("nothing is named or shows " + name);
            }
            return found;
        }

        /// <summary>The open popups on screen: the app's own, and those opened on the page shown.</summary>
        static IEnumerable<Popup> Popups()
        {
            return Popup.Open.Where(popup => popup.Owner == null || popup.Owner == Page);
        }

        static IEnumerable<FrameworkElement> Walk(FrameworkElement root)
        {
            yield return root;
            foreach (FrameworkElement child in root.VisualChildren.OfType<FrameworkElement>())
            {
                foreach (FrameworkElement e in Walk(child))
                {
                    yield return e;
                }
            }
        }

        static bool Shown(FrameworkElement e)
        {
            for (DependencyObject o = e; o != null; o = (o as FrameworkElement)?.Parent)
            {
                UIElement u = o as UIElement;
                if (u != null && (u.Visibility != Visibility.Visible || u.Opacity <= 0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>What the element shows as text, or null.</summary>
        static string Text(FrameworkElement e)
        {
            if (e is TextBlock) return ((TextBlock)e).Text ?? "";
            if (e is TextBox) return ((TextBox)e).Text;
            if (e is HubTile) return ((HubTile)e).Title;
            if (e is PanoramaItem) return ((PanoramaItem)e).Header as string;
            if (e is PivotItem) return ((PivotItem)e).Header as string;
            if (e is ContentControl && !(((ContentControl)e).Content is UIElement)) return ((ContentControl)e).Content?.ToString();
            return null;
        }

        static void Print()
        {
            Page page = Page;
            Console.WriteLine("== " + page.Source.OriginalString);
            Print(page);
            foreach (Popup popup in Popups().ToList())
            {
                Console.WriteLine("-- popup " + (popup.Child?.GetType().Name ?? ""));
                if (popup.Child is FrameworkElement)
                {
                    Print((FrameworkElement)popup.Child);
                }
            }
            IApplicationBar bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                Console.WriteLine("-- app bar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text))
                    + " ; menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
            }
            if (SystemTray.IsVisible && SystemTray.ProgressIndicator != null && SystemTray.ProgressIndicator.IsVisible)
            {
                Console.WriteLine("-- tray: " + SystemTray.ProgressIndicator.Text);
            }
        }

        static void Print(FrameworkElement e)
        {
            if (e.Visibility != Visibility.Visible || e.Opacity <= 0 || e is Popup)
            {
                return;
            }
            string label = e.Name + "(" + e.GetType().Name + "): ";
            ListBox list = e as ListBox;
            if (list != null)
            {
                int top = (int)list.VerticalBar.Value, count = list.Containers.Count;
                int last = Math.Min(count, top + list.Fit);
                Console.WriteLine(label + (count == 0 ? "empty" : "items " + (top + 1) + "-" + last + " of " + count));
                for (int i = top; i < last; i++)
                {
                    FrameworkElement item = (FrameworkElement)list.Containers[i];
                    Console.WriteLine("  [" + i + "] " + string.Join(" | ", Walk(item).Where(Shown).Select(Describe).Where(s => !string.IsNullOrEmpty(s))));
                }
                return;
            }
            string shown = e is ListPicker ? Text((FrameworkElement)((ListPicker)e).ItemContainerGenerator.ContainerFromIndex(((ListPicker)e).SelectedIndex) ?? e)
                : e is Pivot ? ((Pivot)e).Title as string
                : Describe(e);
            string look = Look(e);
            if (!string.IsNullOrEmpty(shown) || (shown != null && e is Image) || (shown == null && look != ""))
            {
                Console.WriteLine(label + shown + look);
            }
            if (e is ListPicker)
            {
                return;
            }
            // A stack of fixed height shows the children that start inside it; the rest lie below its edge.
            double room = e is StackPanel && ((StackPanel)e).Orientation == Orientation.Vertical ? e.Height : double.NaN;
            foreach (FrameworkElement child in e.VisualChildren.OfType<FrameworkElement>())
            {
                if (room < 0.5)
                {
                    break;
                }
                Print(child);
                if (child.Visibility == Visibility.Visible)
                {
                    room -= child.ActualHeight + child.Margin.Top + child.Margin.Bottom;
                }
            }
        }

        /// <summary>What differs from the theme's look: the text's colour (white by default), underline, dimming.</summary>
        static string Look(FrameworkElement e)
        {
            var look = new List<string>();
            object brush = e.GetType().GetProperty("Foreground")?.GetValue(e);
            if (brush is SolidColorBrush && ((SolidColorBrush)brush).Color != Colors.White)
            {
                look.Add(((SolidColorBrush)brush).Color.ToString());
            }
            if (e is TextBlock && ((TextBlock)e).TextDecorations != null)
            {
                look.Add("underline");
            }
            if (e.Opacity < 1)
            {
                look.Add("opacity " + e.Opacity.ToString("0.##", CultureInfo.InvariantCulture));
            }
            return look.Count == 0 ? "" : " {" + string.Join(", ", look) + "}";
        }

        static string Describe(FrameworkElement e)
        {
            if (e is HubTile)
            {
                HubTile tile = (HubTile)e;
                return tile.Title + " | " + tile.Message + " | " + Describe(tile.Source, null);
            }
            if (e is Image) return Describe(((Image)e).Source, e.RenderTransform as CompositeTransform) ?? (e.Name != null ? "" : null);
            if (e is ToggleButton) return Text(e) + (((ToggleButton)e).IsChecked == true ? " [x]" : " [ ]");
            if (e is ProgressBar && ((ProgressBar)e).IsIndeterminate) return "...";
            if (e is RangeBase && !(e is ScrollBar)) return ((RangeBase)e).Value.ToString("0.##", CultureInfo.InvariantCulture);
            return Text(e);
        }

        static string Describe(ImageSource source, CompositeTransform t)
        {
            string what = source is BitmapImage && ((BitmapImage)source).UriSource != null ? ((BitmapImage)source).UriSource.OriginalString
                : source is BitmapSource ? "picture " + ((BitmapSource)source).PixelWidth + "x" + ((BitmapSource)source).PixelHeight
                : null;
            if (what != null && t != null && (t.ScaleX != 1 || t.TranslateX != 0 || t.TranslateY != 0))
            {
                what += string.Format(CultureInfo.InvariantCulture, " zoom {0:0.##} moved {1},{2}", t.ScaleX, t.TranslateX, t.TranslateY);
            }
            return what;
        }
    }
}
