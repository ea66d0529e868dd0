// Stand-in for Silverlight's input, navigation and threading types (System.Windows.Input,
// .Documents, .Navigation, .Threading): the event data the host's typed touches carry, the frame's
// navigation events, and the one dispatcher queue that every piece of the app's work runs on.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.Phone.Controls;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        internal Point Position;
        public bool Handled { get; set; }
        /// <summary>
        /// Ignores relativeTo and gives the one stored point, unlike Silverlight, which gives the
        /// position relative to the element passed.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }

    public enum TouchAction { Down = 1, Move = 2, Up = 3 }

    public class TouchPoint
    {
        public TouchAction Action { get; internal set; }
        public Point Position { get; internal set; }
    }

    public class TouchPointCollection : Collection<TouchPoint> { }

    public class TouchFrameEventArgs : EventArgs
    {
        internal TouchPointCollection Points = new TouchPointCollection();
        /// <summary>
        /// Ignores relativeTo and hands out the same collection, unlike Silverlight, which gives
        /// each point relative to the element passed.
        /// </summary>
        public TouchPointCollection GetTouchPoints(UIElement relativeTo) { return Points; }
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;
        internal static void Report(TouchFrameEventArgs e) { FrameReported?.Invoke(null, e); }
    }
}

namespace System.Windows.Documents
{
    public sealed class TextDecorationCollection { }

    public static class TextDecorations
    {
        public static TextDecorationCollection Underline { get; } = new TextDecorationCollection();
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class NavigatingCancelEventArgs : CancelEventArgs { }
    public class NavigationFailedEventArgs : EventArgs { }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>A page's way to its frame.</summary>
    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>One queue of work, run on the host's thread.</summary>
    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        /// <summary>
        /// Returns nothing, unlike Silverlight's BeginInvoke, which returns a DispatcherOperation
        /// for the queued work.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
            }
            posted.Set();
        }

        /// <summary>Makes WebClient and other async completions on this thread come back through the queue.</summary>
        internal void Attach()
        {
            SynchronizationContext.SetSynchronizationContext(new Context(this));
        }

        /// <summary>Runs one due timer or queued item, waiting up to waitMs for one; false when none came.</summary>
        internal bool RunOne(int waitMs)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(waitMs);
            while (true)
            {
                DispatcherTimer due = Timers.FirstOrDefault(t => t.Due <= DateTime.UtcNow);
                if (due != null)
                {
                    due.Due = DateTime.UtcNow + due.Interval;
                    Run(due.Fire);
                    return true;
                }
                Action next = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                    }
                }
                if (next != null)
                {
                    Run(next);
                    return true;
                }
                int left = (int)(until - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                posted.WaitOne(Math.Min(left, 50));
            }
        }

        /// <summary>Runs app code; what it throws goes to Application.UnhandledException and, unhandled, ends the app.</summary>
        internal static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                if (Application.Current == null || !Application.Current.Handle(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>Asynchronous operations begun on this thread (a WebClient's request) and not yet come back.</summary>
        internal int Pending;

        class Context : SynchronizationContext
        {
            readonly Dispatcher dispatcher;
            public Context(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
            public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }
            public override SynchronizationContext CreateCopy() { return this; }
            public override void OperationStarted() { Interlocked.Increment(ref dispatcher.Pending); }
            public override void OperationCompleted() { Interlocked.Decrement(ref dispatcher.Pending); }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            Deployment.Current.Dispatcher.Timers.Add(this);
        }

        public void Stop() { Deployment.Current.Dispatcher.Timers.Remove(this); }

        internal void Fire() { Tick?.Invoke(this, EventArgs.Empty); }
    }
}
