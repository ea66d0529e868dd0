// Stand-in for the Windows Phone SDK and Toolkit (Microsoft.Phone.*, Microsoft.Devices): the page
// and the frame that navigates between the app's XAML pages, the application bar, the system tray,
// start tiles, the application service's lifetime events, and the device's facts. The frame
// finds a page by its embedded XAML and creates the class its x:Class names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>The back key: true when the page cancelled it.</summary>
        internal bool BackKey()
        {
            var e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            return e.Cancel;
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>The app's root frame: the first one created.</summary>
        internal static PhoneApplicationFrame Root;
        internal readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();
        readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
            if (Root == null)
            {
                Root = this;
            }
        }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Navigation happens on the queue, after the caller's handler returns.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage old = (PhoneApplicationPage)Content;
                PhoneApplicationPage back = BackStack.Peek();
                var leaving = new NavigatingCancelEventArgs();
                old.NavigatingFrom(leaving);
                if (leaving.Cancel)
                {
                    return;
                }
                BackStack.Pop();
                old.NavigatedFrom(new NavigationEventArgs());
                Show(back, new NavigationEventArgs());
            });
        }

        void NavigateNow(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            XDocument doc = XamlLoader.Read(XamlLoader.AppAssembly, parts[0]);
            if (doc == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return;
            }
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            if (old != null)
            {
                var leaving = new NavigatingCancelEventArgs();
                old.NavigatingFrom(leaving);
                if (leaving.Cancel)
                {
                    return;
                }
            }
            var query = new Dictionary<string, string>();
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            string cls = doc.Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value;
            PhoneApplicationPage page;
            Popup.PageMaking = true;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader.AppAssembly.GetType(cls));
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            finally
            {
                Popup.PageMaking = false;
            }
            page.Source = source;
            page.NavigationService = service;
            page.NavigationContext = new NavigationContext(query);
            if (old != null)
            {
                BackStack.Push(old);
                old.NavigatedFrom(new NavigationEventArgs());
            }
            Show(page, new NavigationEventArgs());
        }

        void Show(PhoneApplicationPage page, NavigationEventArgs e)
        {
            Content = page;
            page.NavigatedTo(e);
            Navigated?.Invoke(this, e);
            page.Raise("Loaded", new RoutedEventArgs());
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public class HubTile : Control
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public ImageSource Source { get; set; }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;
    }

    public class Separator : Control { }

    public class ContextMenu : ItemsControl
    {
        public bool IsFadeEnabled { get; set; }
        public bool IsZoomEnabled { get; set; }
    }

    public static class ContextMenuService
    {
        /// <summary>The menu belongs to its element, whose data context its items see.</summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.Attached["ContextMenuService.ContextMenu"] = value;
            value.Parent = element;
        }
    }

    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty = new DependencyProperty(false);
    }

    /// <summary>A picker always has a choice: the first item until another is chosen.</summary>
    public class ListPicker : Selector
    {
        internal override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
    }
    public class ListPickerItem : ContentControl { }
    public class Panorama : Selector { }
    public class PanoramaItem : ContentControl { public object Header { get; set; } }
    public class Pivot : Selector { public object Title { get; set; } }
    public class PivotItem : ContentControl { public object Header { get; set; } }

    public class GestureListener : DependencyObject
    {
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<DragCompletedGestureEventArgs> DragCompleted;
    }

    public class DragDeltaGestureEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class DragCompletedGestureEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void Launch() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void Close() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public IList Buttons { get; } = new ArrayList();
        public IList MenuItems { get; } = new ArrayList();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        internal void OnClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    /// <summary>The tray of the page shown: each page keeps its own, as set in its XAML or code.</summary>
    public static class SystemTray
    {
        static Dictionary<string, object> Page { get { return ((DependencyObject)Microsoft.Phone.Controls.PhoneApplicationFrame.Root.Content).Attached; } }

        public static bool IsVisible
        {
            get { object v; return Page.TryGetValue("SystemTray.IsVisible", out v) && bool.Parse(v.ToString()); }
            set { Page["SystemTray.IsVisible"] = value; }
        }

        public static ProgressIndicator ProgressIndicator
        {
            get { object v; Page.TryGetValue("SystemTray.ProgressIndicator", out v); return (ProgressIndicator)v; }
            set { Page["SystemTray.ProgressIndicator"] = value; }
        }
    }

    public class ProgressIndicator
    {
        public string Text { get; set; }
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class StandardTileData : ShellTileData { }

    /// <summary>The start screen's tiles of this app; the first is the app's own.</summary>
    public class ShellTile
    {
        /// <summary>
        /// Held only in memory, so tiles pinned in one run are gone in the next, unlike the phone's
        /// start screen, which keeps them.
        /// </summary>
        static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };
        ShellTile(Uri uri) { NavigationUri = uri; }

        public Uri NavigationUri { get; private set; }
        public static IEnumerable<ShellTile> ActiveTiles { get { return tiles.ToArray(); } }

        /// <summary>
        /// The tile is only listed and printed, with its background image ignored, and the app
        /// stays in front, unlike the phone, which pins it and shows the start screen.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
            {
                throw new InvalidOperationException("A tile with this navigation URI is pinned already.");
            }
            tiles.Add(new ShellTile(navigationUri));
            Console.WriteLine("Tile: " + initialData.Title + " " + navigationUri.OriginalString);
        }

        public void Delete()
        {
            tiles.Remove(this);
            Console.WriteLine("Tile removed: " + NavigationUri.OriginalString);
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        /// <summary>
        /// Returns a blank bitmap sized like the JPEG, unlike the phone's decoder, which fills the
        /// bitmap with the decoded pixels.
        /// </summary>
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var data = new MemoryStream();
            source.CopyTo(data);
            int width, height;
            if (!JpegSize(data.ToArray(), out width, out height))
            {
                throw new ArgumentException("The stream is not a JPEG image.");
            }
            return new WriteableBitmap(width, height);
        }

        /// <summary>Reads the size from a JPEG's start-of-frame segment.</summary>
        internal static bool JpegSize(byte[] b, out int width, out int height)
        {
            width = height = 0;
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
            {
                return false;
            }
            for (int i = 2; i + 9 < b.Length;)
            {
                if (b[i] != 0xFF)
                {
                    return false;
                }
                byte marker = b[i + 1];
                int length = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (b[i + 5] << 8) | b[i + 6];
                    width = (b[i + 7] << 8) | b[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>This machine stands for the phone: its name, and an id derived from it.</summary>
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }
            return value;
        }

        /// <summary>
        /// Only DeviceName and DeviceUniqueId give a value; other names the phone answers, such as
        /// DeviceManufacturer or ApplicationCurrentMemoryUsage, give false here.
        /// </summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = propertyName == "DeviceName" ? Environment.MachineName
                : propertyName == "DeviceUniqueId" ? SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))
                : null;
            return propertyValue != null;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        /// <summary>True unless the host starts the phone offline.</summary>
        public static bool IsNetworkAvailable { get; internal set; } = true;
    }
}

namespace Microsoft.Devices
{
    /// <summary>The phone's vibration motor; there is none here.</summary>
    public class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();
        /// <summary>
        /// Does nothing, unlike the phone's controller, which runs the motor for the given
        /// duration.
        /// </summary>
        public void Start(TimeSpan duration) { }
    }
}
