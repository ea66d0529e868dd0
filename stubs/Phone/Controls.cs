// Stand-in for the Silverlight controls (System.Windows.Controls and its Primitives): properties hold
// what is set, collections hold what is added, and the figures the app reads back are computed: a
// TextBlock measures its text, a ListBox keeps item containers and a scroll bar that counts in items.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            FrameworkElement fe = item as FrameworkElement;
            if (fe != null && fe.Parent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            Orphan(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (UIElement item in this)
            {
                Orphan(item);
            }
            base.ClearItems();
        }

        static void Orphan(UIElement item)
        {
            FrameworkElement fe = item as FrameworkElement;
            if (fe != null)
            {
                fe.Parent = null;
            }
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IList<DependencyObject> VisualChildren { get { return Children.Cast<DependencyObject>().ToList(); } }
        internal override double MeasureWidth() { return Sizes(true).DefaultIfEmpty().Max(); }
        internal override double MeasureHeight() { return Sizes(false).DefaultIfEmpty().Max(); }

        internal IEnumerable<double> Sizes(bool width)
        {
            return Children.OfType<FrameworkElement>().Where(c => c.Visibility == Visibility.Visible).Select(c => width
                ? c.ActualWidth + c.Margin.Left + c.Margin.Right
                : c.ActualHeight + c.Margin.Top + c.Margin.Bottom);
        }
    }

    /// <summary>
    /// Grid sizes to its largest visible child as if all its children sat in one cell;
    /// Silverlight's Grid also places children by its rows and columns.
    /// </summary>
    public class Grid : Panel { }
    /// <summary>
    /// Canvas sizes here to its largest child, whereas Silverlight's Canvas asks no room for its
    /// children.
    /// </summary>
    public class Canvas : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
        internal override double MeasureWidth() { return Orientation == Orientation.Horizontal ? Sizes(true).Sum() : base.MeasureWidth(); }
        internal override double MeasureHeight() { return Orientation == Orientation.Vertical ? Sizes(false).Sum() : base.MeasureHeight(); }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class MediaElement : FrameworkElement { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
        public Brush Foreground { get; set; }
        public double LineHeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public TextDecorationCollection TextDecorations { get; set; }

        internal override double MeasureWidth() { int lines; return Layout(out lines); }
        internal override double MeasureHeight()
        {
            int lines;
            Layout(out lines);
            // Each line is FontSize × 4/3 high unless LineHeight is set (FontSize 20 gives about
            // 26.7), where Silverlight uses the font's own line spacing.
            return lines * (LineHeight > 0 ? LineHeight : FontSize * 4 / 3);
        }

        /// <summary>Width of the widest line and the line count, wrapping at Width when asked to.</summary>
        double Layout(out int lines)
        {
            double limit = TextWrapping == TextWrapping.Wrap && !double.IsNaN(Width) ? Width : double.PositiveInfinity;
            double line = 0, widest = 0;
            lines = 1;
            foreach (char c in Text ?? "")
            {
                if (c == '\r')
                {
                    continue;
                }
                if (c == '\n')
                {
                    widest = Math.Max(widest, line);
                    line = 0;
                    lines++;
                    continue;
                }
                // Widths are estimated here, an em for wide characters and half an em for others,
                // not taken from font metrics as in Silverlight; at FontSize 20, "中a" is 30 wide.
                double w = IsWide(c) ? FontSize : FontSize / 2;
                // Wrapping breaks between any two characters, not at word boundaries as
                // Silverlight does; with Width 30 and FontSize 20, "中中" gives two lines, each 20
                // wide.
                if (line > 0 && line + w > limit)
                {
                    widest = Math.Max(widest, line);
                    line = 0;
                    lines++;
                }
                line += w;
            }
            return Math.Max(widest, line);
        }

        /// <summary>CJK, Hangul, kana and full-width forms take a whole em.</summary>
        static bool IsWide(char c)
        {
            return (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF)
                || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);
        }
    }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public double FontSize { get; set; } = 20;
        public FontFamily FontFamily { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// Does nothing here; Silverlight's SelectAll selects the whole text.
        /// </summary>
        public void SelectAll() { }
    }

    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IList<DependencyObject> VisualChildren
        {
            get { return content is UIElement ? new DependencyObject[] { (UIElement)content } : Array.Empty<DependencyObject>(); }
        }
        internal override double MeasureWidth() { return Part(true); }
        internal override double MeasureHeight() { return Part(false); }

        double Part(bool width)
        {
            FrameworkElement fe = content as FrameworkElement;
            if (fe == null)
            {
                // Content that is not an element, such as a string, measures 0 here, while
                // Silverlight shows it as text.
                return 0;
            }
            return width ? fe.ActualWidth + fe.Margin.Left + fe.Margin.Right : fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom;
        }
    }

    public class Button : ButtonBase { }
    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        /// <summary>Checking one button unchecks the others of its group under the same root.</summary>
        internal override void OnChecked()
        {
            DependencyObject root = this;
            while ((root as FrameworkElement)?.Parent != null && !(((FrameworkElement)root).Parent is Popup))
            {
                root = ((FrameworkElement)root).Parent;
            }
            foreach (RadioButton other in Descendants(root).OfType<RadioButton>())
            {
                // A null GroupName matches any other null here, so ungrouped buttons anywhere
                // under the root uncheck each other; Silverlight groups unnamed buttons by their
                // shared parent.
                if (other != this && other.GroupName == GroupName && other.IsChecked == true)
                {
                    other.IsChecked = false;
                }
            }
        }

        static IEnumerable<DependencyObject> Descendants(DependencyObject o)
        {
            foreach (DependencyObject child in ((o as UIElement)?.VisualChildren ?? Array.Empty<DependencyObject>()))
            {
                yield return child;
                foreach (DependencyObject d in Descendants(child))
                {
                    yield return d;
                }
            }
        }
    }

    public class Slider : RangeBase
    {
        public Slider() { Maximum = 10; }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get; set; }
    }

    public class UserControl : Control
    {
        UIElement content;
        public UIElement Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IList<DependencyObject> VisualChildren
        {
            get { return content != null ? new DependencyObject[] { content } : Array.Empty<DependencyObject>(); }
        }
    }

    public class Page : UserControl
    {
        /// <summary>The address the page was opened by.</summary>
        internal Uri Source;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void NavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class ScrollViewer : ContentControl
    {
        double offset;
        /// <summary>The list this viewer scrolls, when it is a ListBox's own viewer.</summary>
        internal ListBox Owner;

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public double VerticalOffset { get { return Owner != null ? Owner.VerticalBar.Value : offset; } }

        /// <summary>Takes effect at the next layout pass, as on the phone.</summary>
        public void ScrollToVerticalOffset(double offset)
        {
            if (Owner == null)
            {
                // A viewer that belongs to no ListBox takes the offset at once and unclamped;
                // Silverlight applies it at the next layout, kept within the scrollable height.
                this.offset = offset;
                return;
            }
            Owner.PendingOffset = offset;
            Owner.InvalidateLayout();
        }

        internal override IList<DependencyObject> VisualChildren
        {
            get
            {
                if (Owner == null)
                {
                    return base.VisualChildren;
                }
                var children = new List<DependencyObject> { Owner.VerticalBar, Owner.HorizontalBar };
                children.AddRange(Owner.Containers);
                return children;
            }
        }
    }

    public class ItemCollection : ObservableCollection<object> { }

    public class ItemsControl : Control
    {
        IEnumerable itemsSource;
        internal readonly List<DependencyObject> Containers = new List<DependencyObject>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            // Changes to Items while ItemsSource is set are dropped silently here; Silverlight
            // throws an InvalidOperationException instead.
            Items.CollectionChanged += (s, e) => { if (itemsSource == null) ItemsChanged(e); };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; private set; }
        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged -= SourceChanged;
                }
                itemsSource = value;
                if (value is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)value).CollectionChanged += SourceChanged;
                }
                ItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>What the control shows: ItemsSource when set, else Items.</summary>
        internal List<object> View { get { return (itemsSource ?? Items).Cast<object>().ToList(); } }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { ItemsChanged(e); }

        void ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1 && e.NewStartingIndex >= 0)
            {
                Containers.Insert(e.NewStartingIndex, ContainerFor(e.NewItems[0]));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1 && e.OldStartingIndex >= 0)
            {
                Containers.RemoveAt(e.OldStartingIndex);
            }
            else
            {
                Containers.Clear();
                Containers.AddRange(View.Select(ContainerFor));
            }
            OnItemsChanged(e);
        }

        internal virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        /// <summary>An element is its own container; anything else is shown through the template.</summary>
        internal virtual DependencyObject ContainerFor(object item)
        {
            UIElement element = item as UIElement ?? ItemTemplate?.Build(item);
            Adopt(element);
            return element;
        }

        internal override IList<DependencyObject> VisualChildren { get { return Containers.Where(c => c != null).ToList(); } }
    }

    public class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        public DependencyObject ContainerFromItem(object item)
        {
            return ContainerFromIndex(owner.View.IndexOf(item));
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            // Every item keeps a container here, so an index in range never gives null; a
            // virtualizing Silverlight list returns null for items that are not realized.
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return container == null ? -1 : owner.Containers.IndexOf(container);
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBoxItem : ContentControl { }

    public class ListBox : Selector
    {
        internal readonly ScrollViewer Viewer;
        internal readonly ScrollBar VerticalBar = new ScrollBar { Orientation = Orientation.Vertical };
        internal readonly ScrollBar HorizontalBar = new ScrollBar { Orientation = Orientation.Horizontal };
        internal double? PendingOffset;
        bool layoutQueued;

        public ListBox()
        {
            Viewer = new ScrollViewer { Owner = this };
            Adopt(Viewer);
            Viewer.Adopt(VerticalBar);
            Viewer.Adopt(HorizontalBar);
        }

        internal override IList<DependencyObject> VisualChildren { get { return new DependencyObject[] { Viewer }; } }

        internal override DependencyObject ContainerFor(object item)
        {
            ListBoxItem container = item as ListBoxItem;
            if (container == null)
            {
                container = new ListBoxItem();
                // DisplayMemberPath is read as a single property name; a dotted path finds no
                // property and gives null content, though Silverlight follows the path.
                container.Content = item is UIElement ? item
                    : ItemTemplate != null ? ItemTemplate.Build(item)
                    : DisplayMemberPath != null ? item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)
                    : item;
                container.DataContext = item;
            }
            Viewer.Adopt(container);
            return container;
        }

        internal override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            InvalidateLayout();
        }

        internal void InvalidateLayout()
        {
            if (!layoutQueued)
            {
                layoutQueued = true;
                Dispatcher.BeginInvoke(Layout);
            }
        }

        /// <summary>Number of items the list shows at once.</summary>
        internal int Fit
        {
            get
            {
                FrameworkElement first = Containers.FirstOrDefault() as FrameworkElement;
                double item = first == null ? 0 : first.ActualHeight;
                // The viewport is taken as 800 high when Height is unset, and every item as tall
                // as the first, rather than measured as in Silverlight; Height 600 with 100-high
                // items fits 6.
                double viewport = double.IsNaN(Height) ? 800 : Height;
                return item > 0 ? Math.Max(1, (int)(viewport / item)) : Containers.Count;
            }
        }

        /// <summary>The layout pass: the bar's maximum follows the items, then a requested offset applies.</summary>
        void Layout()
        {
            layoutQueued = false;
            VerticalBar.Maximum = Math.Max(0, Containers.Count - Fit);
            if (PendingOffset != null)
            {
                double offset = PendingOffset.Value;
                PendingOffset = null;
                VerticalBar.Value = offset;
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        /// <summary>
        /// Nothing raises Click in this stub; Silverlight raises it when the button is pressed and
        /// released.
        /// </summary>
        public event RoutedEventHandler Click;
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public event RoutedEventHandler Checked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                // Only checking raises an event; setting false or null raises nothing, where
                // Silverlight raises Unchecked or Indeterminate.
                if (value == true)
                {
                    OnChecked();
                    Checked?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        internal virtual void OnChecked() { }
    }

    public class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = new DependencyProperty(0d);
        public static readonly DependencyProperty MinimumProperty = new DependencyProperty(0d);
        public static readonly DependencyProperty MaximumProperty = new DependencyProperty(1d);

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        /// <summary>The value is kept between the minimum and the maximum; a change raises ValueChanged.</summary>
        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            double coerced = Math.Max(Minimum, Math.Min(Maximum, Value));
            if (coerced != Value)
            {
                SetValue(ValueProperty, coerced);
                return;
            }
            if (dp == ValueProperty && (double)oldValue != Value)
            {
                ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
            }
        }
    }

    public class ScrollBar : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value)
                {
                    return;
                }
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        internal override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Only a reset clears the selection; removing or inserting items leaves SelectedIndex
            // as it was, while Silverlight keeps it on the selected item.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                SelectedIndex = -1;
            }
        }
    }

    public class Popup : FrameworkElement
    {
        /// <summary>The popups now open, in the order they opened.</summary>
        internal static readonly List<Popup> Open = new List<Popup>();
        /// <summary>True while the frame makes a page, before any page of it shows.</summary>
        internal static bool PageMaking;
        /// <summary>The page on screen when the popup opened, or null for the app's own.</summary>
        internal Page Owner;
        UIElement child;
        bool isOpen;

        public UIElement Child
        {
            get { return child; }
            set { child = value; Adopt(value); }
        }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                Open.Remove(this);
                if (value)
                {
                    Owner = PageMaking ? null : Microsoft.Phone.Controls.PhoneApplicationFrame.Root?.Content as Page;
                    Open.Add(this);
                }
            }
        }
    }
}
