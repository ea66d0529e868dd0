/*
 * Adds a bindable ImageSource property to Button so that XAML or a control template can supply the
 * button's image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace text2
{
    public class ImageButton : Button
    {
        /// <summary>
        /// Registered with null metadata, so the default value is null and no callback runs on
        /// change.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), null);

        /// <summary>
        /// Gets/sets  the image source.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)this.GetValue(ImageSourceProperty);
            }
            set
            {
                this.SetValue(ImageSourceProperty, value);
            }
        }
    }
}
