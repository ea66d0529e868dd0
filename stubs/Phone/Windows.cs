// Stand-in for the Windows Phone Silverlight core (System.Windows): the element tree, dependency
// properties, routed events, the application object and the message box. Nothing is drawn; the
// figures the app reads back (sizes, names, parents, data contexts) are computed here.
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class PropertyMetadata { }

    public class DependencyProperty
    {
        internal readonly object Default;
        internal DependencyProperty(object defaultValue) { Default = defaultValue; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name, owner type and metadata are ignored, and the default is always the type's
            // zero value or null; in Silverlight, PropertyMetadata can carry a default value and a
            // changed callback, but this PropertyMetadata has neither.
            return new DependencyProperty(propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        /// <summary>Attached properties set from XAML or code ("Canvas.Top", "ContextMenuService.ContextMenu").</summary>
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : dp.Default;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            OnValueChanged(dp, old, value);
        }

        internal virtual void OnValueChanged(DependencyProperty dp, object oldValue, object newValue) { }

        /// <summary>Raises the event of that name on this object, as the object itself would.</summary>
        internal bool Raise(string name, EventArgs e)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null && typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    Delegate d = (Delegate)f.GetValue(this);
                    if (d != null)
                    {
                        try { d.DynamicInvoke(this, e); }
                        catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
                    }
                    return true;
                }
            }
            return false;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum TextTrimming { None, WordEllipsis }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        public event EventHandler<Input.GestureEventArgs> Tap;
        public event EventHandler<Input.GestureEventArgs> Hold;
        public event Input.MouseButtonEventHandler MouseLeftButtonDown;
        public event Input.MouseButtonEventHandler MouseLeftButtonUp;
        public event Input.MouseEventHandler MouseMove;
        public event EventHandler<Input.ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<Input.ManipulationCompletedEventArgs> ManipulationCompleted;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>The element's children as VisualTreeHelper walks them.</summary>
        internal virtual IList<DependencyObject> VisualChildren { get { return Array.Empty<DependencyObject>(); } }

        /// <summary>Raises a routed event here and on each parent until a handler marks it handled.</summary>
        internal void RaiseRouted(string name, RoutedEventArgs e)
        {
            PropertyInfo handled = e.GetType().GetProperty("Handled");
            for (DependencyObject o = this; o != null; o = (o as FrameworkElement)?.Parent)
            {
                o.Raise(name, e);
                if (handled != null && (bool)handled.GetValue(e))
                {
                    return;
                }
            }
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool dataContextSet;
        /// <summary>Names registered by the XAML this element is the root of.</summary>
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// No layout pass runs, so ActualWidth and ActualHeight give the set Width or Height, or
        /// else a measured figure that is zero on this class; in Silverlight they come from layout
        /// and stay zero until the element has been arranged.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? MeasureWidth() : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? MeasureHeight() : Height; } }
        internal virtual double MeasureWidth() { return 0; }
        internal virtual double MeasureHeight() { return 0; }

        /// <summary>Inherited from the parent unless set here.</summary>
        public object DataContext
        {
            get { return dataContextSet ? dataContext : (Parent as FrameworkElement)?.DataContext; }
            set { dataContext = value; dataContextSet = true; }
        }

        public object FindName(string name)
        {
            for (DependencyObject o = this; o != null; o = (o as FrameworkElement)?.Parent)
            {
                object found;
                FrameworkElement fe = o as FrameworkElement;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }

        internal void Adopt(object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe != null)
            {
                fe.Parent = this;
            }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Offers an exception to the app; false when the app leaves it unhandled.</summary>
        internal bool Handle(Exception ex)
        {
            // These arguments carry no ExceptionObject, unlike Silverlight's, so a handler learns
            // nothing about the exception and can only set Handled.
            var e = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        /// <summary>Answers the host queued for the next boxes; OK when none is queued.</summary>
        internal static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // No box is shown and nothing waits for a user: the text goes to the console, and the
            // answer is OK for an OK button or an empty queue, else the next queued answer;
            // Silverlight blocks until the user chooses.
            Console.WriteLine("MessageBox: " + caption + ": " + messageBoxText);
            lock (Answers)
            {
                return button == MessageBoxButton.OK || Answers.Count == 0 ? MessageBoxResult.OK : Answers.Dequeue();
            }
        }
    }

    /// <summary>The XAML a list copies once per item; the copy's data context is the item.</summary>
    public class DataTemplate
    {
        internal System.Xml.Linq.XElement Content;
        internal object Owner;

        internal FrameworkElement Build(object item)
        {
            FrameworkElement copy = (FrameworkElement)XamlLoader.Create(Content, Owner, item);
            copy.DataContext = item;
            return copy;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
