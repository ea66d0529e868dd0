// Stand-in for Silverlight's media types (System.Windows.Media, .Imaging, .Animation): brushes,
// colours and transforms hold what is set; a bitmap knows its size (read from the JPEG header or from
// the element it is made of); a storyboard sets each animation's end value on its target and then
// reports Completed. Nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }

        public static bool operator ==(Color a, Color b) { return a.ToString() == b.ToString(); }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return ToString().GetHashCode(); }
    }

    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        /// <summary>
        /// The family name is dropped here, unlike Silverlight's FontFamily, which keeps it in its
        /// Source property.
        /// </summary>
        public FontFamily(string familyName) { }
    }

    public class ImageSource : DependencyObject { }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return (reference as UIElement)?.VisualChildren.Count ?? 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren[childIndex];
        }
    }

    public class Transform : DependencyObject { }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>
        /// Only a JPEG's size is read here; a PNG or any other stream leaves PixelWidth and
        /// PixelHeight as they were and no pixels are decoded, unlike Silverlight, which decodes
        /// both JPEG and PNG.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            int width, height;
            if (Microsoft.Phone.PictureDecoder.JpegSize(data.ToArray(), out width, out height))
            {
                PixelWidth = width;
                PixelHeight = height;
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// The image is never fetched here, so its size stays zero, unlike Silverlight, which loads
        /// the URI and learns the size on opening.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        internal WriteableBitmap(int width, int height) { PixelWidth = width; PixelHeight = height; }

        /// <summary>A snapshot of the element, as large as the element.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)((FrameworkElement)element).ActualWidth, (int)((FrameworkElement)element).ActualHeight) { }

        /// <summary>
        /// Draws nothing, unlike Silverlight, which renders the element into the bitmap's pixels.
        /// </summary>
        public void Render(UIElement element, Transform transform) { }
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject { }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    public class Storyboard : Timeline
    {
        /// <summary>The root whose names the animations target.</summary>
        internal FrameworkElement Scope;
        public List<Timeline> Children { get; } = new List<Timeline>();
        public event EventHandler Completed;

        /// <summary>
        /// Sets each animation's end value at once and posts Completed, unlike Silverlight, which
        /// animates over each timeline's duration.
        /// </summary>
        public void Begin()
        {
            foreach (DoubleAnimation a in Children)
            {
                object name, property;
                a.Attached.TryGetValue("Storyboard.TargetName", out name);
                a.Attached.TryGetValue("Storyboard.TargetProperty", out property);
                object target = Scope.FindName((string)name);
                if (a.To != null)
                {
                    target.GetType().GetProperty((string)property).SetValue(target, a.To.Value);
                }
            }
            Dispatcher.BeginInvoke(() => Completed?.Invoke(this, EventArgs.Empty));
        }
    }
}
